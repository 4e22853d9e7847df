namespace Elrivia.Plc
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using Elrivia.OptiToolsStudio;
	using Elrivia.OptiToolsStudio.Resources.StringResources;
	
	// Modbus read pooling dialog class
	public partial class ReadModbusDialog : Window
	{
		public ReadModbusDialog( ReadModbusPropertyView readModbusView )
		{
			InitializeComponent();

			readModbusView.InitiateChanges();

			this.readModbusView = readModbusView;

			//Set the range of poll value which shown on the dialog(1 - maximum poll number). And the maximum poll length.
			totalRegisterLength = readModbusView.MaxRegisterLength;

			maxPollNumber = readModbusView.MaxPollNumber;

			for ( int i = 1; i <= maxPollNumber; ++i )
			{
				pollNumber.Items.Add( i );
			}

			// Poll numbers are 1-based while combo box indexes are 0-based.
			pollNumber.SelectedIndex = readModbusView.CurrentPollNumber - 1;

			// This must follow the poll selection, because the length list depends on the selected
			// poll index.
			LoadRegisterLengthList();

			// The previous poll number has already be set during the constructor.
			pollLength.SelectedIndex = readModbusView.RegisterLength - 1;

			// display all the setted value
			slaveAdr.Text = readModbusView.SlaveAddress ;
			registerStartAdr.Text = readModbusView.RegisterStartAddress ;

			UpdateMemoryStatus();

			// Handlers are attached only after the initial selections are set, so filling the
			// combo boxes here does not fire them or overwrite the loaded register length.
			this.KeyDown += OnKeyDown;

			okButton.Click += OnOkButtonClick ;
			pollNumber.SelectionChanged += OnCurrentPollNumberChanged ;
			pollLength.SelectionChanged += OnPollLengthChanged ;
		}

		// Function: Called when the read pool number changed
		private void OnCurrentPollNumberChanged( Object sender , RoutedEventArgs eventArguments )
		{
			LoadRegisterLengthList();

			// Add special case to avoid the combo box refresh issue, if index = -1 (no selection) ; if the index > list length
			if ( pollLength.SelectedIndex == -1 )
			{
				// Clearing the items drops the selection, so the length falls back to 1.
				pollLength.SelectedIndex = 0;
			}

			if ( pollLength.SelectedIndex >= pollLength.Items.Count )
			{
				pollLength.SelectedIndex = 0;
			}

			UpdateMemoryStatus();
		}

		// Function: Called when the read length changed
		private void OnPollLengthChanged( Object sender , RoutedEventArgs eventArguments )
		{
			UpdateMemoryStatus() ;
		}

		// Function: Called when press the OK button
		private void OnOkButtonClick( Object sender , RoutedEventArgs eventArguments )
		{
			if (!AllValueValid())
			{
				// Pop up dialog box for invalid input value.
				MainWindow.ShowErrorMessage( Strings.plcModbusInvalidInput , Strings.plcInvalidValueHeader , null );
			}
			else
			{
				// Store the new setting.
				if ( SaveCurrentSetting() )
				{
					// Changes are applied only after a successful save; Cancel closes without
					// applying them.
					readModbusView.ApplyChanges() ;
					Close();
				}
				else
				{
					MainWindow.ShowErrorMessage( String.Format( Strings.plcModbusInvalidPropertySetting , readModbusView.MaxSlaveAddress , readModbusView.MaxRegisterStartAddress ) , Strings.plcInvalidValueHeader , null );
				}
			}
		}

		// Function: when the return key is pressed, mark the key as handled.
		private void OnKeyDown( Object sender , KeyEventArgs eventArguments )
		{
			if ( ( Key.Return == eventArguments.Key ) || ( Key.Return == eventArguments.Key ) )
			{
				eventArguments.Handled = true ;
			}
		}

		// Function: Update Data length list, 
		private void LoadRegisterLengthList()
		{
			pollLength.Items.Clear();

			// Offering only lengths up to totalRegisterLength minus the poll index keeps the poll
			// inside the cells; with 8 cells, poll 3 (index 2) offers lengths 1 to 6.
			for ( int i = 1; i <= ( totalRegisterLength - pollNumber.SelectedIndex ); ++i )
			{
				pollLength.Items.Add( i ) ;
			}
		}

		/* Function: Function to update the status of the memory including:
		 * 1. Background Color
		 */
		private void UpdateMemoryStatus()
		{
			// All cells start unmarked, so with no selection in either combo box all eight turn
			// transparent.
			Boolean[] memoryStatus = new Boolean[ 8 ];

			if (( pollNumber.SelectedIndex >= 0 ) && ( pollLength.SelectedIndex >= 0 ))
			{
				int pollStartPoint = pollNumber.SelectedIndex;
				int pollEndPoint = pollLength.SelectedIndex + 1 ; // Start from 0.
				for ( int i = 0; i < pollEndPoint ; ++i )
				{
					// The poll index is also the first cell used; poll 3 with length 2 marks cells
					// 3 and 4.
					memoryStatus[ i + pollStartPoint ] = true;
				}
			}

			// Memory 1
			if ( memoryStatus[ 0 ] == true )
			{
				memory1.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory1.Background = Brushes.Transparent;
			}
			//memory 2
			if ( memoryStatus[ 1 ] == true )
			{
				memory2.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory2.Background = Brushes.Transparent;
			}
			//memory 3
			if ( memoryStatus[ 2 ] == true )
			{
				memory3.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory3.Background = Brushes.Transparent;
			}
			//memory 4
			if ( memoryStatus[ 3 ] == true )
			{
				memory4.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory4.Background = Brushes.Transparent;
			}
			// memory5
			if ( memoryStatus[ 4 ] == true )
			{
				memory5.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory5.Background = Brushes.Transparent;
			}
			//memory 6
			if ( memoryStatus[ 5 ] == true )
			{
				memory6.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory6.Background = Brushes.Transparent;
			}
			//memory 7
			if ( memoryStatus[ 6 ] == true )
			{
				memory7.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory7.Background = Brushes.Transparent;
			}
			// meory 8
			if ( memoryStatus[ 7 ] == true )
			{
				memory8.Background = ( Brush )Application.Current.FindResource( "blockBodyBrush" ) ;
			}
			else
			{
				memory8.Background = Brushes.Transparent;
			}
		}

		// Function: Save the current setting into the view
		private Boolean SaveCurrentSetting()
		{
			try
			{
				readModbusView.SlaveAddress = slaveAdr.Text;
				readModbusView.RegisterStartAddress = registerStartAdr.Text;
				readModbusView.RegisterLength = pollLength.SelectedIndex + 1;
				readModbusView.CurrentPollNumber = pollNumber.SelectedIndex + 1;
				// The memory start cell is stored as the 1-based poll number, matching the cell
				// where UpdateMemoryStatus starts marking.
				readModbusView.PollMemoryStartAdr = pollNumber.SelectedIndex + 1 ;
			}
			catch
			{
				// Any setter exception reports failure and the dialog stays open; setters that ran
				// before it keep their new values.
				return false;
			}

			return true ;
		}

		// Function: Check if all setting is valid
		private Boolean AllValueValid()
		{
			Boolean valid = true ;
			String errorMessage = null ;

			// Both checks use &= so the second field is checked even when the first fails.
			valid &= readModbusView.IsValueValid( slaveAdr.Text , out errorMessage );
			valid &= readModbusView.IsValueValid( registerStartAdr.Text , out errorMessage );

			return valid ;
		}

		private readonly ReadModbusPropertyView readModbusView;

		private readonly int maxPollNumber = 8 ;
		private readonly int totalRegisterLength = 8 ;
	}
}
