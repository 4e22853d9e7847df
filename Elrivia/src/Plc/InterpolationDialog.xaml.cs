/*
 * Lets the user edit an interpolation table held by an InterpolationPropertyView through a grid of
 * index and value text boxes, one grid row per table row. The constructor calls InitiateChanges,
 * builds the grid and only then attaches the handlers. Focusing a cell stores its row in
 * editingRow and shows a highlight rectangle behind it. Enter or losing focus writes the text back
 * through SetIndex or SetValue and restores the shown text if the view throws. Row-count edits,
 * CSV import and sign changes rebuild the grid. OK calls ApplyChanges only after the indices are
 * found strictly ascending and every index and value lies in range.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;

using Microsoft.Win32;

using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
/// <summary>
/// The InterpolationDialog offers a user interface to edit the contents of an interpolation table. The view part of 
/// MVC, the InterpolationPropertyView, is the model. 
/// </summary>
public partial class InterpolationDialog : Window
{
	/// <summary>
	/// Highlight rectangles, one per row, in the same order as the grid rows. CreateTable rebuilds
	/// them, so the list position equals the row number.
	/// </summary>
	IList<Rectangle> backgroundIndexRectangles = new List<Rectangle>();
	IList<Rectangle> backgroundRectangles = new List<Rectangle>();
	/// <summary>
	/// The row of the focused cell, or -1 when no commit is pending. Index and value cells share
	/// this one field, so the column is known only from which handler runs.
	/// </summary>
	private int editingRow = -1;
	readonly InterpolationPropertyView interpolationView;
	readonly SelectionPropertyView flagSelectionView;
	readonly Brush evenRowBackgroundBrush;
	IList<TextBox> indexTextBoxes = new List<TextBox>();
	readonly Brush oddRowBackgroundBrush;
	IList<TextBox> valueTextBoxes = new List<TextBox>();

	/// <summary>
	/// Creates a new instance of the InterpolationDialog.
	/// </summary>
	/// <param name="interpolationView">The interpolation properties that are to be edited.</param>
	public InterpolationDialog(InterpolationPropertyView interpolationView, SelectionPropertyView flagSelectionView)
	{
		this.interpolationView = interpolationView;
		this.flagSelectionView = flagSelectionView;

		InitializeComponent();
		// The combo box is filled and preselected from the view's current sign label before
		// SelectionChanged is attached below, so this first selection does not run the clamping in
		// OnFlagComboxChanged.
		this.signFlag.Items.Add(Strings.unsignedLabel);
		this.signFlag.Items.Add(Strings.signedLabel);
		signFlag.SelectedItem = interpolationView.GetSignFlag();

		oddRowBackgroundBrush = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
		evenRowBackgroundBrush = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush");

		// Called before any table data is read. ApplyChanges in OnOkButtonClick is its
		// counterpart.
		interpolationView.InitiateChanges();

		string label = Strings.plcInterpolationRowsLabel;
		// The label text takes the minimum row count as {0} and the maximum as {1}.
		rowCountLabel.Content = String.Format(label, interpolationView.MinRowCount, interpolationView.MaxRowCount);
		rowCountTextBox.Text = interpolationView.RowCount.ToString();
		CreateTable();

		signFlag.SelectionChanged += new SelectionChangedEventHandler(OnFlagComboxChanged);
		this.KeyDown += OnKeyDown;
		okButton.Click += new RoutedEventHandler(OnOkButtonClick);
		importButton.Click += new RoutedEventHandler(OnImportButtonClick);
		rowCountTextBox.LostFocus += new RoutedEventHandler(OnRowCountTextBoxLostFocus);
		rowCountTextBox.KeyDown += new KeyEventHandler(OnRowCountTextBoxKeyDown);
	}

	/// <summary>
	/// Creates a table for the current number of rows. All components are stored in lists so that they can be accessed 
	/// in the event handlers.
	/// </summary>
	private void CreateTable()
	{
		// Clears the grid and all four lists together so that list position, Tag and grid row stay
		// equal after a rebuild; editingRow is not reset here.
		tableGrid.Children.Clear();
		tableGrid.RowDefinitions.Clear();

		valueTextBoxes.Clear();
		indexTextBoxes.Clear();
		backgroundRectangles.Clear();
		backgroundIndexRectangles.Clear();

		// Each row gets four children: a rectangle and a text box in column 0 for the index, and
		// the same pair in column 1 for the value. A row count of zero leaves the grid empty.
		for(int rowIndex = 0; rowIndex < interpolationView.RowCount; ++rowIndex)
		{
			RowDefinition row = new RowDefinition();
			row.Height = GridLength.Auto;
			tableGrid.RowDefinitions.Add(row);

			// Added before the text box so it sits beneath it. It ignores hit testing so clicks
			// reach the text box, and its opacity stays 0 until the cell gains focus.
			Rectangle backgroundIndexRectangle = new Rectangle();
			backgroundIndexRectangle.SetValue(Grid.ColumnProperty, 0);
			backgroundIndexRectangle.SetValue(Grid.RowProperty, rowIndex);
			backgroundIndexRectangle.Fill = (Brush)Application.Current.FindResource("editingParameterFillBrush");
			backgroundIndexRectangle.Stroke = (Brush)Application.Current.FindResource("editingParameterBorderBrush");
			backgroundIndexRectangle.StrokeThickness = 1d;
			backgroundIndexRectangle.RadiusX = 3d;
			backgroundIndexRectangle.RadiusY = 3d;
			backgroundIndexRectangle.IsHitTestVisible = false;
			backgroundIndexRectangle.Opacity = 0;
			tableGrid.Children.Add(backgroundIndexRectangle);
			backgroundIndexRectangles.Add(backgroundIndexRectangle);

			TextBox indexTextBox = new TextBox();
			indexTextBox.SetValue(Grid.ColumnProperty, 0);
			indexTextBox.SetValue(Grid.RowProperty, rowIndex);
			indexTextBox.Style = (Style)Application.Current.FindResource("transparenttextbox");
			indexTextBox.Background = Brushes.Transparent;
			indexTextBox.BorderThickness = new Thickness(0);
			indexTextBox.VerticalContentAlignment = VerticalAlignment.Center;
			indexTextBox.Text = interpolationView.GetIndex(rowIndex);
			// The row number stored in Tag is what the focus handlers read to set editingRow.
			indexTextBox.Tag = rowIndex;
			indexTextBox.KeyDown += new KeyEventHandler(OnIndexTextBoxKeyDown);
			indexTextBox.GotFocus += new RoutedEventHandler(OnIndexTextBoxGotFocus);
			indexTextBox.LostFocus += new RoutedEventHandler(OnIndexTextBoxLostFocus);
			tableGrid.Children.Add(indexTextBox);
			indexTextBoxes.Add(indexTextBox);

			Rectangle backgroundRectangle = new Rectangle();
			backgroundRectangle.SetValue(Grid.ColumnProperty, 1);
			backgroundRectangle.SetValue(Grid.RowProperty, rowIndex);
			backgroundRectangle.Fill = (Brush)Application.Current.FindResource("editingParameterFillBrush");
			backgroundRectangle.Stroke = (Brush)Application.Current.FindResource("editingParameterBorderBrush");
			backgroundRectangle.StrokeThickness = 1d;
			backgroundRectangle.RadiusX = 3d;
			backgroundRectangle.RadiusY = 3d;
			backgroundRectangle.IsHitTestVisible = false;
			backgroundRectangle.Opacity = 0;
			tableGrid.Children.Add(backgroundRectangle);
			backgroundRectangles.Add(backgroundRectangle);

			TextBox valueTextBox = new TextBox();
			valueTextBox.SetValue(Grid.ColumnProperty, 1);
			valueTextBox.SetValue(Grid.RowProperty, rowIndex);
			valueTextBox.Style = (Style)Application.Current.FindResource("transparenttextbox");
			valueTextBox.Background = Brushes.Transparent;
			valueTextBox.BorderThickness = new Thickness(0);
			valueTextBox.VerticalContentAlignment = VerticalAlignment.Center;
			valueTextBox.Text = interpolationView.GetValue(rowIndex);
			valueTextBox.Tag = rowIndex;
			valueTextBox.KeyDown += new KeyEventHandler(OnValueTextBoxKeyDown);
			valueTextBox.GotFocus += new RoutedEventHandler(OnValueTextBoxGotFocus);
			valueTextBox.LostFocus += new RoutedEventHandler(OnValueTextBoxLostFocus);
			tableGrid.Children.Add(valueTextBox);
			valueTextBoxes.Add(valueTextBox);
		}
	}


	/// <summary>
	/// Immediately sets the background of the edited row.
	/// </summary>
	private void StartValueEdit()
	{
		// Requires editingRow to be a valid row, which OnValueTextBoxGotFocus sets just before
		// calling this.
		backgroundRectangles[editingRow].Opacity = 1;
	}


	/// <summary>
	/// Immediately sets the background of the edited row.
	/// </summary>
	private void StartIndexEdit()
	{
		backgroundIndexRectangles[editingRow].Opacity = 1;
	}

	/// <summary>
	/// Attempts to set the changed value. It the value is invalid an error message is displayed and the old value is 
	/// restored. Background colours and focuses are changed accordingly.
	/// </summary>
	private void EndValueEdit()
	{
		try
		{
			// An exception from SetValue counts as invalid input. The catch shows the view's
			// current range and reloads the cell text from the view, so the grid never shows a
			// value the view rejected.
			interpolationView.SetValue(editingRow, valueTextBoxes[editingRow].Text);
		}
		catch
		{
			MainWindow.ShowErrorMessage(
				String.Format(Strings.plcInvalidValueLabel, interpolationView.GetMinValue(), interpolationView.GetMaxValue()),
				Strings.plcInvalidValueHeader);
			valueTextBoxes[editingRow].Text = interpolationView.GetValue(editingRow);
		}

		backgroundRectangles[editingRow].Opacity = 0;
		// Resetting to -1 makes a following Enter skip a second commit of the same cell; LostFocus
		// takes the row from its text box again.
		editingRow = -1;
	}

	/// <summary>
	/// Attempts to set the changed index. It the value is invalid an error message is displayed and the old value is 
	/// restored. Background colours and focuses are changed accordingly.
	/// </summary>
	private void EndIndexEdit()
	{
		try
		{
			// Same pattern as EndValueEdit, but for the index column, and it uses an information
			// message rather than an error message.
			interpolationView.SetIndex(editingRow, indexTextBoxes[editingRow].Text);
		}
		catch
		{
			MainWindow.ShowInformationMessage(
				String.Format(Strings.plcInvalidValueLabel, interpolationView.GetMinValue(), interpolationView.GetMaxValue()),
				Strings.plcInvalidValueHeader);
			indexTextBoxes[editingRow].Text = interpolationView.GetIndex(editingRow);
		}

		backgroundIndexRectangles[editingRow].Opacity = 0;
		editingRow = -1;
	}

	/// <summary>
	/// Attempts to set the new row count. If the new row count is invalid an error message is displayed and the old 
	/// value is restored.
	/// </summary>
	private void EndRowCountEdit()
	{
		try
		{
			// A non-numeric entry such as "abc" makes Convert.ToInt32 throw, and so does any
			// exception from the RowCount setter. The table is rebuilt only if both steps succeed.
			interpolationView.RowCount = Convert.ToInt32(rowCountTextBox.Text);
			CreateTable();
		}
		catch
		{
			MainWindow.ShowInformationMessage(
				Strings.plcInvalidRowCountLabel,
				Strings.plcInvalidRowCountHeader);
			rowCountTextBox.Text = Convert.ToString(interpolationView.RowCount);
			// Puts focus back on the row-count box after restoring its old value.
			rowCountTextBox.Focus();
		}
	}

	private void OnRowCountTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
	{
		EndRowCountEdit();
	}

	private void OnRowCountTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
	{
		// In WPF, Key.Enter and Key.Return are the same value, so this matches a single key.
		if(eventArguments.Key == Key.Enter || eventArguments.Key == Key.Return)
		{
			EndRowCountEdit();
		}
	}

	private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
	{
		bool toClose = true;
		// First check: each index must be greater than the one before it. For indices 0, 10, 10,
		// row 2 fails because 10 <= 10.
		int previousIndex = interpolationView.GetIndexNumber(0);
		for(int i = 1; i < interpolationView.RowCount; i++)
		{
			if(interpolationView.GetIndexNumber(i) <= previousIndex)
			{
				toClose = false;
				MainWindow.ShowErrorMessage(Strings.plcInterpolationIndexNotInOrder, "");
				break;
			}
			else
			{
				previousIndex = interpolationView.GetIndexNumber(i);
			}
		}
		// Second check: every index and every value must lie within the view's current minimum and
		// maximum. It runs even when the order check has failed, so two messages can appear. For
		// example, with the unsigned range 0..65535, a value of 70000 fails.
		for(int i = 0; i < interpolationView.RowCount; i++ )
		{
			if(interpolationView.GetIndexNumber(i) < interpolationView.GetMinValue() || interpolationView.GetIndexNumber(i) > interpolationView.GetMaxValue()
				|| Convert.ToInt32(interpolationView.GetValue(i)) < interpolationView.GetMinValue() || Convert.ToInt32(interpolationView.GetValue(i)) > interpolationView.GetMaxValue())
			{
				toClose = false;
				MainWindow.ShowErrorMessage((String.Format(Strings.plcInterpolationInvalidValueLabel, interpolationView.GetMinValue(), interpolationView.GetMaxValue())), "");
				break;
			}
		}
		if(toClose)
		{
			// Reached only when both checks pass. Setting DialogResult on the shown dialog closes
			// it with a true result.
			interpolationView.ApplyChanges();
			this.DialogResult = true;
			this.Close();
		}
	}

	private void OnImportButtonClick(object sender, RoutedEventArgs eventArguments)
	{
		OpenFileDialog openDialog = new OpenFileDialog();
		openDialog.DefaultExt = "*.csv";
		openDialog.Filter = Strings.plcLookupTableImportCsvFilter + " (*.csv)|*.csv";
		// ShowDialog returns a nullable bool, and only true means a file was chosen.
		bool? dialogState = openDialog.ShowDialog();
		if(dialogState == true)
		{
			try
			{
				// Only FileFormatException is caught and shown here. Any other exception from
				// loading leaves this handler.
				interpolationView.LoadCsvFile(openDialog.FileName);
			}
			catch(FileFormatException e)
			{
				MainWindow.ShowErrorMessage(e.Message, Strings.plcInvalidCsvFileHeader);
				return;
			}
			// The loaded file may change the row count, so the count box and the grid are
			// refreshed from the view.
			rowCountTextBox.Text = interpolationView.RowCount.ToString();
			CreateTable();
		}
	}

	private void OnKeyDown(object sender, KeyEventArgs eventArguments)
	{
		if(eventArguments.Key == Key.Enter || eventArguments.Key == Key.Return)
		{
			// KeyDown bubbles from the focused text box up to the window, so the cell handlers
			// have already run by the time Enter is marked handled here.
			eventArguments.Handled = true;
		}
	}

	private void OnValueTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
	{
		// Enter commits only while a cell edit is open. After the commit the cell keeps focus but
		// loses its highlight.
		if(editingRow != -1)
		{
			if(eventArguments.Key == Key.Enter || eventArguments.Key == Key.Return)
			{
				EndValueEdit();
			}
		}
	}

	private void OnIndexTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
	{
		if(editingRow != -1)
		{
			if(eventArguments.Key == Key.Enter || eventArguments.Key == Key.Return)
			{
				EndIndexEdit();
			}
		}
	}

	private void OnValueTextBoxGotFocus(object sender, RoutedEventArgs eventArguments) 
	{
		TextBox textBox = sender as TextBox;
		// The row comes from the Tag that CreateTable set, and the highlight is shown at once.
		editingRow = (int)textBox.Tag;
		StartValueEdit();
	}

	private void OnIndexTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
	{
		TextBox textBox = sender as TextBox;
		editingRow = (int)textBox.Tag;
		StartIndexEdit();
	}

	private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
	{
		// When Enter has already committed the cell, editingRow is -1. Leaving the cell then
		// commits its text a second time.
		if(editingRow == -1)
		{
			editingRow = (int)((TextBox)sender).Tag;
		}
		EndValueEdit();
	}

	private void OnIndexTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
	{
		if(editingRow == -1)
		{
			editingRow = (int)((TextBox)sender).Tag;
		}
		EndIndexEdit();
	}
	private void OnFlagComboxChanged(object sender, SelectionChangedEventArgs eventArguments)
	{
		// Any selection other than the unsigned label is handled as signed.
		if(signFlag.SelectedItem.ToString() == Strings.unsignedLabel)
		{
			interpolationView.SetSignFlag(Strings.unsignedLabel);
			// SetMaxAndMinValue takes the maximum first. Unsigned gives the range 0..65535, and
			// flagSelectionView is kept in step with the new label.
			interpolationView.SetMaxAndMinValue(65535, 0);
			flagSelectionView.Value = Strings.unsignedLabel;
			for(int i = 0; i < interpolationView.RowCount; i++)
			{
				// Negative values and indices are replaced with 0. Indices -10, -5, 3 become 0, 0,
				// 3, which the order check in OnOkButtonClick then rejects.
				if(Convert.ToInt32(interpolationView.GetValue(i)) < 0)
				{
					interpolationView.SetValue(i, Convert.ToString(0));
				}
			}
			for(int i = 0; i < interpolationView.RowCount; i++)
			{
				if(Convert.ToInt32(interpolationView.GetIndex(i)) < 0)
				{
					interpolationView.SetIndex(i, Convert.ToString(0));
				}
			}
			// The grid is rebuilt so the text boxes show the adjusted numbers.
			CreateTable();
		}
		else
		{
			interpolationView.SetSignFlag(Strings.signedLabel);
			// Signed gives the range -32768..32767.
			interpolationView.SetMaxAndMinValue(32767, -32768);
			flagSelectionView.Value = Strings.signedLabel;
			for(int i = 0; i < interpolationView.RowCount; i++)
			{
				// Entries above 32767 are set to 0 rather than to 32767. For example, a value of
				// 40000 becomes 0.
				if(Convert.ToInt32(interpolationView.GetValue(i)) > 32767)
				{
					interpolationView.SetValue(i, Convert.ToString(0));
				}
			}
			for(int i = 0; i < interpolationView.RowCount; i++)
			{
				if(Convert.ToInt32(interpolationView.GetIndex(i)) > 32767)
				{
					interpolationView.SetIndex(i, Convert.ToString(0));
				}
			}
			CreateTable();
		}
	}
}
}
