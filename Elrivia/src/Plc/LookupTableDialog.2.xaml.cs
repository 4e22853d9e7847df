/*
 * Runs a modal editor for a lookup table held by a TablePropertyView. The constructor calls
 * InitiateChanges, then builds a grid with one row per entry: an index label, a hidden highlight
 * rectangle and a transparent text box tagged with its row index. A row's text is committed to the
 * table when its edit ends on Return or lost focus, and editingRow links the focus, key and commit
 * handlers. Changing the row count, importing a CSV file or switching the sign option rewrites the
 * table and rebuilds the grid. OK calls ApplyChanges and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for LookupTableDialog.xaml
    /// </summary>
    public partial class LookupTableDialog : Window
    {
        /// <summary>
        /// Alternating row brushes come from application resources. FindResource throws if a key is
        /// missing.
        /// </summary>
        private readonly Brush evenRowBackgroundBrush;
        private readonly Brush oddRowBackgroundBrush;
        private readonly List<Rectangle> backgroundRectangles = new List<Rectangle>();
        /// <summary>
        /// Row whose text box is being edited, or -1 when none is. StartValueEdit and EndValueEdit
        /// index the lists with it, so they need a valid row.
        /// </summary>
        private int editingRow = -1; 
        private readonly TablePropertyView tableView;
        private readonly List<TextBox> valueTextBoxes = new List<TextBox>();

        internal LookupTableDialog( TablePropertyView tableView )
        {
            this.tableView = tableView;
            InitializeComponent();
            signFlag.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.unsignedLabel);
            signFlag.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.signedLabel);
            // The combo box shows a selection only if the returned string equals one of the two
            // labels added above.
            signFlag.SelectedItem = tableView.GetSignFlag();
            oddRowBackgroundBrush = (Brush)Application.Current.FindResource( "tableOddEntryBackgroundBrush" );
            evenRowBackgroundBrush = (Brush)Application.Current.FindResource( "tableEvenEntryBackgroundBrush" );
            // InitiateChanges comes before any reads or writes made through the dialog, and
            // ApplyChanges is called on OK.
            tableView.InitiateChanges();
            string labelFormat = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcLookupTableRowsLabel;
            // The format string receives the minimum row count as argument 0 and the maximum as
            // argument 1.
            rowCountLabel.Content = string.Format( labelFormat, tableView.MinRowCount, tableView.MaxRowCount );
            rowCountTextBox.Text = tableView.RowCount.ToString();
            CreateTable();
            // This handler is attached after the initial SelectedItem is set, so opening the
            // dialog does not run the sign switch and rewrite values.
            signFlag.SelectionChanged += OnFlagComboxChanged;
            KeyDown += OnKeyDown;
            okButton.Click += OnOkButtonClick;
            importButton.Click += OnImportButtonClick;
            rowCountTextBox.LostFocus += OnRowCountTextBoxLostFocus;
            rowCountTextBox.KeyDown += OnRowCountTextBoxKeyDown;
        }
        
        private void CreateTable() {
            // Everything is cleared so that backgroundRectangles[row] and valueTextBoxes[row]
            // match grid row row after a rebuild.
            tableGrid.Children.Clear();
            tableGrid.RowDefinitions.Clear();
            valueTextBoxes.Clear();
            backgroundRectangles.Clear();
            for ( int row = 0; row < tableView.RowCount; ++row ) {
                var rowDefinition = new RowDefinition() {
                    Height = GridLength.Auto,
                };
                tableGrid.RowDefinitions.Add( rowDefinition );
                // Row 0 takes the even brush, row 1 the odd brush, and so on.
                Brush backgroundBrush = ( row % 2  ==  0 )  ?  evenRowBackgroundBrush  :  oddRowBackgroundBrush;
                // Index column.
                var indexLabel = new Label() {
                    Content = row.ToString(),
                };
                // The index label spans columns 0 and 1, so its background also fills behind the
                // value cell. The rectangle and text box are drawn over it in the order they are
                // added.
                indexLabel.SetValue( Grid.ColumnSpanProperty, 2 );
                indexLabel.SetValue( Grid.ColumnProperty, 0 );
                indexLabel.SetValue( Grid.RowProperty, row );
                indexLabel.VerticalContentAlignment = VerticalAlignment.Center;
                indexLabel.Background = backgroundBrush;
                tableGrid.Children.Add( indexLabel );
                // Value column.
                var backgroundRectangle = new Rectangle();
                backgroundRectangle.SetValue( Grid.ColumnProperty, 1 );
                backgroundRectangle.SetValue( Grid.RowProperty, row );
                backgroundRectangle.Fill = (Brush)Application.Current.FindResource( "editingParameterFillBrush" );
                backgroundRectangle.Stroke = (Brush)Application.Current.FindResource( "editingParameterBorderBrush" );
                backgroundRectangle.StrokeThickness = 1;
                backgroundRectangle.RadiusX = 3;
                backgroundRectangle.RadiusY = 3;
                // The highlight never takes mouse input, so clicks go to the text box in the same
                // cell.
                backgroundRectangle.IsHitTestVisible = false;
                // The highlight stays hidden until StartValueEdit shows it for the edited row.
                backgroundRectangle.Opacity = 0;
                tableGrid.Children.Add( backgroundRectangle ); 
                backgroundRectangles.Add( backgroundRectangle );
                var valueTextBox = new TextBox(); 
                valueTextBox.SetValue( Grid.ColumnProperty, 1 );
                valueTextBox.SetValue( Grid.RowProperty, row );
                valueTextBox.Style = (Style)Application.Current.FindResource( "transparenttextbox" );
                valueTextBox.Background = Brushes.Transparent;
                valueTextBox.BorderThickness = new Thickness( 0 );
                valueTextBox.VerticalContentAlignment = VerticalAlignment.Center;
                valueTextBox.Text = tableView.GetValue( row );
                valueTextBox.Tag = row;         // needed in order to be able to get the current row being edited ... 
                valueTextBox.KeyDown += OnValueTextBoxKeyDown;
                valueTextBox.GotFocus += OnValueTextBoxGotFocus;
                valueTextBox.LostFocus += OnValueTextBoxLostFocus;
                tableGrid.Children.Add( valueTextBox );    
                valueTextBoxes.Add( valueTextBox );
            }
        }
        
        // Called when the value box gets focus so we can highlight the row.
        private void StartValueEdit() {
            // Shows the highlight of the row in editingRow.
            backgroundRectangles[editingRow].Opacity = 1;
        }

        private void EndValueEdit() {
            try {
                // If SetValue throws, the error shows the table's current value range and the box
                // gets the stored value back.
                tableView.SetValue( editingRow, valueTextBoxes[editingRow].Text );
            } catch {
                Elrivia.OptiToolsStudio.MainWindow.ShowErrorMessage( string.Format( Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidValueLabel , tableView.GetMinValue() , tableView.GetMaxValue() ), Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidValueHeader, null );
                valueTextBoxes[editingRow].Text = tableView.GetValue( editingRow );
            }
            backgroundRectangles[editingRow].Opacity = 0;
            // Resetting to -1 stops a later LostFocus from committing the same row again.
            editingRow = -1;
        }

        private void EndRowCountEdit() {
            try {
                // Convert.ToInt32 throws on non-numeric or overflowing text, and any exception
                // from the setter is handled the same way. On success the grid is rebuilt,
                // replacing every value text box.
                tableView.RowCount = Convert.ToInt32( rowCountTextBox.Text );
                CreateTable();
            } catch {
                Elrivia.OptiToolsStudio.MainWindow.ShowErrorMessage( Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidRowCountLabel, Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidRowCountHeader, null );
                rowCountTextBox.Text = Convert.ToString( tableView.RowCount );
                // Focus goes back to the row count box so the restored number can be corrected.
                rowCountTextBox.Focus();
            }
        }

        private void OnRowCountTextBoxLostFocus(object sender, RoutedEventArgs eventArguments) {
            EndRowCountEdit();
        }

        private void OnRowCountTextBoxKeyDown(object sender, KeyEventArgs eventArguments) {
            if ( eventArguments.Key == Key.Return  ||  eventArguments.Key == Key.Return ) {
                EndRowCountEdit();
            }
        }

        private void OnOkButtonClick( object sender, RoutedEventArgs eventArguments ) {
            // Edits already committed row by row are applied together here.
            tableView.ApplyChanges(); 
            DialogResult = true;
            Close();
        }

        private void OnImportButtonClick(object sender, RoutedEventArgs eventArguments) {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = "*.csv";
            // The filter has the form "description (*.csv)|*.csv", so only .csv files are listed.
            openFileDialog.Filter = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcLookupTableImportCsvFilter + " (*.csv)|*.csv";
            bool? result = openFileDialog.ShowDialog();
            // Cancelling gives false or null, and nothing is loaded.
            if ( result != true ) {
                return;
            }
            try {
                // Only FileFormatException is caught here. Other exception types from loading are
                // not handled in this method.
                tableView.LoadCsvFile( openFileDialog.FileName );
            } catch( System.IO.FileFormatException exception ) {
                Elrivia.OptiToolsStudio.MainWindow.ShowErrorMessage( exception.Message, Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidCsvFileHeader, null );
                return;
            }
            // A load can change the row count, so the box is updated before the grid is rebuilt.
            rowCountTextBox.Text =   tableView.RowCount.ToString();
            CreateTable();
        }

        // Without this the OK button seems to take the focus from a TextBox and the LostFocus or KeyDown is not raised so we lose the edits.
        private void OnKeyDown( object sender, KeyEventArgs eventArguments ) {
            // KeyDown bubbles from the focused text box up to the window, so the text box handlers
            // run before this.
            if ( eventArguments.Key == Key.Return  ||  eventArguments.Key == Key.Return ) {
                eventArguments.Handled = true;
            }
        }

        private void OnValueTextBoxKeyDown(object sender, KeyEventArgs eventArguments) {
            // After Return commits a row, editingRow is -1. The next key press in the box starts
            // a new edit of that row, so text typed afterwards is committed as well.
            if ( editingRow == -1 ) {
                if ( !( sender is TextBox textBox ) ) {
                    return;
                }
                // The Tag set in CreateTable is unboxed to the row index.
                editingRow = (int)textBox.Tag;
                StartValueEdit();
            }
            if ( eventArguments.Key == Key.Return  ||  eventArguments.Key == Key.Return ) {
                EndValueEdit();
            }
        }

        private void OnValueTextBoxGotFocus( object sender, RoutedEventArgs eventArguments ) {
            if ( sender is TextBox textBox ) {
                // If the sender is not a TextBox, editingRow keeps its value and StartValueEdit
                // still uses it.
                editingRow = (int)textBox.Tag;
            }
            StartValueEdit();
        }

        private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs eventArguments) {
            if ( editingRow != -1 ) {
                EndValueEdit();    // We only end if we are editing to allow for tabbing from the OK button which shouldn't do anything.
            }
        }

        private void OnFlagComboxChanged(object sender, SelectionChangedEventArgs eventArguments) {
            // The choice is made by comparing the shown string with the localized unsigned label.
            if ( signFlag.SelectedItem.ToString() == Elrivia.OptiToolsStudio.Resources.StringResources.Strings.unsignedLabel ) { 
                tableView.SetSignFlag( Elrivia.OptiToolsStudio.Resources.StringResources.Strings.unsignedLabel );
                // The unsigned range is 0 to 65535, since 32767 * 2 + 1 = 65535.
                tableView.SetMaxAndMinValue( 32767 * 2 + 1 , 0 );
                for ( int row = 0; row < tableView.RowCount; ++row ) {
                    // Negative entries become 0, not the new minimum. For example, -5 is stored as
                    // 0.
                    if ( Convert.ToInt32( tableView.GetValue( row ) ) < 0 ) {
                        tableView.SetValue( row, Convert.ToString( 0 ) ); 
                    }
                }
                // The rebuild makes the text boxes show the rewritten values.
                CreateTable();
            } else { 
                tableView.SetSignFlag( Elrivia.OptiToolsStudio.Resources.StringResources.Strings.signedLabel );
                // The signed range is -32768 to 32767. Entries above 32767 become 0, so 40000 is
                // stored as 0 and 32767 stays.
                tableView.SetMaxAndMinValue( 32767 , -32768 );
                for ( int row = 0; row < tableView.RowCount; ++row ) {
                    if ( Convert.ToInt32( tableView.GetValue( row ) ) > 32767 ) {
                        tableView.SetValue( row, Convert.ToString( 0 ) );
                    }
                }
                CreateTable();
            }
        }
    }
}
