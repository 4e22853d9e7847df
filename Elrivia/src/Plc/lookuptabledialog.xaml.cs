/*
 * Edits a lookup table held by a table property view as a grid with one row per entry, each row
 * holding an index label and an editable value. The dialog also has a row count box, a
 * signed/unsigned choice and CSV import. The constructor starts a change session on the view and
 * builds the grid, and each change of row count, sign or imported data rebuilds the grid from the
 * view. The field editingRow links the value text boxes' focus and key handlers to the edit
 * helpers, and OK applies the changes and closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System.IO;
using Microsoft.Win32;

namespace Elrivia.Plc
{
  /// <summary>
  /// Interaction logic for LookupTableDialog.xaml
  /// </summary>
  public partial class LookupTableDialog : Window
  {
    private readonly Brush evenRowBackgroundBrush;
    private readonly Brush oddRowBackgroundBrush;
    private readonly TablePropertyView tableView;
    /// <summary>
    /// The highlight rectangles and the value text boxes are both indexed by row number.
    /// CreateTable rebuilds the two lists together, so index n means the same row in each.
    /// </summary>
    private readonly List<Rectangle> backgroundRectangles = new List<Rectangle>();
    /// <summary>
    /// Row whose value is being edited, or -1 when none. StartValueEdit and EndValueEdit index both
    /// lists with it.
    /// </summary>
    private int editingRow = -1;
    private readonly List<TextBox> valueTextBoxes = new List<TextBox>();


    /// <summary>
    /// Initializes a new instance of the <see cref="LookupTableDialog" /> class.
    /// </summary>
    internal LookupTableDialog(TablePropertyView tableView)
    {
      this.tableView = tableView;

      InitializeComponent();
      
      signFlag.Items.Add(Strings.unsignedLabel);
      signFlag.Items.Add(Strings.signedLabel);
      signFlag.SelectedItem = tableView.GetSignFlag();
      
      oddRowBackgroundBrush = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
      evenRowBackgroundBrush = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush");

      // Begins the view's change session, which the OK handler ends with ApplyChanges. No other
      // path in this dialog calls ApplyChanges.
      tableView.InitiateChanges();

      string rowCountLabelString = Strings.plcLookupTableRowsLabel;
      
      // The label format takes the minimum and maximum row counts as its two arguments.
      rowCountLabel.Content = string.Format(rowCountLabelString, tableView.MinRowCount, tableView.MaxRowCount);
      rowCountTextBox.Text = tableView.RowCount.ToString();
      CreateTable();

      signFlag.SelectionChanged += OnFlagComboxChanged;
      this.KeyDown += OnKeyDown;
      okButton.Click += OnOkButtonClick;
      importButton.Click += OnImportButtonClick;
      rowCountTextBox.LostFocus += OnRowCountTextBoxLostFocus;
      rowCountTextBox.KeyDown += OnRowCountTextBoxKeyDown;
    }


    /// <summary>
    /// Create table.
    /// </summary>
    private void CreateTable()
    {
      // Clearing everything first keeps the grid rows and both lists equal in length to the view's
      // current row count.
      tableGrid.Children.Clear();
      tableGrid.RowDefinitions.Clear();
      valueTextBoxes.Clear();
      backgroundRectangles.Clear();

      for (int row = 0; row < tableView.RowCount; row++)
      {
        RowDefinition rowDefinition = new RowDefinition();
        rowDefinition.Height = GridLength.Auto;
        tableGrid.RowDefinitions.Add(rowDefinition);

        // Rows alternate brushes: rows 0, 2 and 4 use the even brush, and rows 1, 3 and 5 use the
        // odd one.
        var backgroundColor = ((row % 2) == 0) ? evenRowBackgroundBrush : oddRowBackgroundBrush;

        // Add index.
        Label label = new Label();
        label.Content = row.ToString();
        label.SetValue(Grid.ColumnSpanProperty, 2);
        label.SetValue(Grid.ColumnProperty, 0);
        label.SetValue(Grid.RowProperty, row);
        label.VerticalContentAlignment = VerticalAlignment.Center;
        label.Background = backgroundColor;
        tableGrid.Children.Add(label);

        // Add background rectangle.
        Rectangle rectangle = new Rectangle();
        rectangle.SetValue(Grid.ColumnProperty, 1);
        rectangle.SetValue(Grid.RowProperty, row);
        rectangle.Fill = (Brush)Application.Current.FindResource("editingParameterFillBrush");
        rectangle.Stroke = (Brush)Application.Current.FindResource("editingParameterBorderBrush");
        rectangle.StrokeThickness = 1;
        rectangle.RadiusX = 3;
        rectangle.RadiusY = 3;
        // The rectangle lies under the text box in column 1 and does not take clicks. It stays
        // invisible until StartValueEdit raises its opacity to mark the row being edited.
        rectangle.IsHitTestVisible = false;
        rectangle.Opacity = 0;
        tableGrid.Children.Add(rectangle);
        backgroundRectangles.Add(rectangle);

        // Add value.
        TextBox valueTextBox = new TextBox();
        valueTextBox.SetValue(Grid.ColumnProperty, 1);
        valueTextBox.SetValue(Grid.RowProperty, row);
        valueTextBox.Style = (Style)Application.Current.FindResource("transparenttextbox");
        valueTextBox.Background = Brushes.Transparent;
        valueTextBox.BorderThickness = new Thickness(0);
        valueTextBox.VerticalContentAlignment = VerticalAlignment.Center;
        valueTextBox.Text = tableView.GetValue(row);
        // Tag holds the row index so the shared focus handlers can tell which row a text box
        // belongs to.
        valueTextBox.Tag = row;

        valueTextBox.KeyDown += OnValueTextBoxKeyDown;
        valueTextBox.GotFocus += OnValueTextBoxGotFocus;
        valueTextBox.LostFocus += OnValueTextBoxLostFocus;

        tableGrid.Children.Add(valueTextBox);
        valueTextBoxes.Add(valueTextBox);
      }
    }

    /// <summary>
    /// Start value editing.
    /// </summary>
    private void StartValueEdit()
    {
      backgroundRectangles[editingRow].Opacity = 1;
    }

    /// <summary>
    /// End value editing.
    /// </summary>
    private void EndValueEdit()
    {
      try
      {
        // Any exception from SetValue counts as a rejected value. The message shows the allowed
        // range, and the text box goes back to the stored value.
        tableView.SetValue(editingRow, valueTextBoxes[editingRow].Text);
      }
      catch
      {
        MainWindow.ShowErrorMessage(string.Format(Strings.plcInvalidValueLabel, tableView.GetMinValue(), tableView.GetMaxValue()), Strings.plcInvalidValueHeader);
        valueTextBoxes[editingRow].Text = tableView.GetValue(editingRow);
      }
      
      backgroundRectangles[editingRow].Opacity = 0;
      // Resetting to -1 marks that no row is in edit; a later LostFocus takes the row from its text
      // box again.
      editingRow = -1;
    }

    /// <summary>
    /// End row count editing.
    /// </summary>
    private void EndRowCountEdit()
    {
      try
      {
        // A non-numeric entry makes Convert.ToInt32 throw. That or any exception from the setter
        // puts the stored count back and returns focus to the box. On success the grid is rebuilt
        // for the new count.
        tableView.RowCount = Convert.ToInt32(rowCountTextBox.Text);
        CreateTable();
      }
      catch
      {
        MainWindow.ShowErrorMessage(Strings.plcInvalidRowCountLabel, Strings.plcInvalidRowCountHeader);
        rowCountTextBox.Text = Convert.ToString(tableView.RowCount);
        rowCountTextBox.Focus();
      }
    }

    /// <summary>
    /// Called when row count text box lost focus.
    /// </summary>
    private void OnRowCountTextBoxLostFocus(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      EndRowCountEdit();
    }

    /// <summary>
    /// Called when row count text block got key pressed.
    /// </summary>
    private void OnRowCountTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs eventArguments)
    {
      if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
      {
        EndRowCountEdit();
      }
    }

    /// <summary>
    /// Called when OK button was clicked.
    /// </summary>
    private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
    {
      tableView.ApplyChanges();
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Called when import button was clicked.
    /// </summary>
    private void OnImportButtonClick(object sender, RoutedEventArgs eventArguments)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.DefaultExt = "*.csv";
      // The filter has the form description|pattern, so the dialog lists .csv files.
      dialog.Filter = Strings.plcLookupTableImportCsvFilter + " (*.csv)|*.csv";

      if (dialog.ShowDialog() == true)
      {
        try
        {
          // Only FileFormatException is caught, and it leaves the grid as it was. After a load,
          // both the row count box and the grid are refreshed from the view.
          tableView.LoadCsvFile(dialog.FileName);
        }
        catch (FileFormatException exception)
        {
          MainWindow.ShowErrorMessage(exception.Message, Strings.plcInvalidCsvFileHeader);
          return;
        }

        rowCountTextBox.Text = tableView.RowCount.ToString();
        CreateTable();
      }
    }

    /// <summary>
    /// Called when key was pressed.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs eventArguments)
    {
      if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
      {
        // KeyDown bubbles up, so this runs after the focused text box's own Return handling.
        // Marking Return handled ends its routing at the window.
        eventArguments.Handled = true;
      }
    }

    /// <summary>
    /// Called when key was pressed within a value text box.
    /// </summary>
    private void OnValueTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs eventArguments)
    {
      // After Return ends an edit, editingRow is -1, so further Return presses in the same box do
      // nothing until it gets focus again.
      if (editingRow == -1) return;

      if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
      {
        EndValueEdit();
      }
    }

    /// <summary>
    /// Called when a value text box got focus.
    /// </summary>
    private void OnValueTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
    {
      TextBox valueTextBox = sender as TextBox; if (valueTextBox != null) editingRow = (int)valueTextBox.Tag;
      StartValueEdit();
    }

    /// <summary>
    /// Called when a value text box lost focus.
    /// </summary>
    private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
    {
      // Tag holds the row index, so a value typed after Return is still stored.
      TextBox valueTextBox = sender as TextBox; if (valueTextBox != null) editingRow = (int)valueTextBox.Tag;
      if (editingRow == -1) return;
      EndValueEdit();
    }

    /// <summary>
    /// Called when sign flag combox changed.
    /// </summary>
    private void OnFlagComboxChanged(object sender, SelectionChangedEventArgs eventArguments)
    {
      // Switching sign sets the view's range and replaces out-of-range stored values with 0 rather
      // than capping them. Unsigned uses 0 to 65535, so -5 becomes 0; signed uses -32768 to 32767,
      // so 40000 becomes 0. The grid is then rebuilt to show the changed values.
      if (signFlag.SelectedItem.ToString() == Strings.unsignedLabel)
      {
        tableView.SetSignFlag(Strings.unsignedLabel);
        tableView.SetMaxAndMinValue(65535, 0);
        for (int i = 0; i < tableView.RowCount; i++)
        {
          if (Convert.ToInt32(tableView.GetValue(i)) < 0)
          {
            tableView.SetValue(i, Convert.ToString(0));
          }
        }
        CreateTable();
      }
      else
      {
        tableView.SetSignFlag(Strings.signedLabel);
        tableView.SetMaxAndMinValue(32767, -32768);
        for (int i = 0; i < tableView.RowCount; i++)
        {
          if (Convert.ToInt32(tableView.GetValue(i)) > 32767)
          {
            tableView.SetValue(i, Convert.ToString(0));
          }
        }
        CreateTable();
      }
    }
  }
}
