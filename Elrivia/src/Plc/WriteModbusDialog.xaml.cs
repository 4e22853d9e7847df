/*
 * Shows a window for editing a Modbus write property through a WriteModbusPropertyView. The
 * constructor stages the view's values with InitiateChanges, fills the poll selector with 1 to
 * MaxPollNumber and selects the current poll. It also shows the slave and register start addresses
 * and highlights the memory cell of the selected poll. On OK the text must parse as integers, then
 * pass the range checks while being stored in the view; only then does ApplyChanges commit it and
 * the window close. On failure an error message is shown and the window stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System.Windows.Controls.Primitives;
using Elrivia.OptiToolsStudio;


namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for WriteModbusDialog.xaml
    /// </summary>
    public partial class WriteModbusDialog : Window
    {
        readonly WriteModbusPropertyView writeModbusView;
        readonly int maxPollNumber = 8;
        int totalRegisterLength = 8;

        public WriteModbusDialog(WriteModbusPropertyView writeModbusView)
        {
            InitializeComponent();

            //initiate values
            writeModbusView.InitiateChanges();

            this.writeModbusView = writeModbusView;
            totalRegisterLength = writeModbusView.MaxRegisterLength;
            // Both limits come from the view, replacing the field initializers.
            maxPollNumber = writeModbusView.MaxPollNumber;

            for (int i = 1; i <= maxPollNumber; i++)
            {
                pollNumber.Items.Add(i);
            }
            // Poll numbers are 1-based and list indices 0-based, so poll 3 selects index 2. A poll
            // number of 0 gives index -1, which means no selection.
            pollNumber.SelectedIndex = writeModbusView.CurrentPollNumber - 1;

            //updating the start address text box
            slaveAdr.Text = writeModbusView.SlaveAddress;
            
            registerStartAdr.Text = writeModbusView.RegisterStartAddress;
           
            //update memory status
            UpdateMemoryStatus();

            // Handlers are attached only after the controls are filled, so setting SelectedIndex
            // above does not raise OnCurrentPollNumberChanged.
            KeyDown += new KeyEventHandler(OnKeyDown);
            okButton.Click += new RoutedEventHandler(OnOkButtonClick);
            pollNumber.SelectionChanged += new SelectionChangedEventHandler(OnCurrentPollNumberChanged);
        }

        private void OnCurrentPollNumberChanged(object sender, RoutedEventArgs eventArguments)
        {
            UpdateMemoryStatus();
        }

        private void OnPollLengthChanged(object sender, RoutedEventArgs eventArguments)
        {
            UpdateMemoryStatus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Text that does not parse gets the invalid-input message. Only parsable text reaches
            // SaveCurrentSetting, whose failure message names the slave and start address limits.
            if (!AllValueValid())
            {
                MainWindow.ShowErrorMessage(Strings.plcModbusInvalidInput, Strings.plcInvalidValueHeader);
                return;
            }

            //save settings
            if (!SaveCurrentSetting())
            {
                MainWindow.ShowErrorMessage(String.Format(Strings.plcModbusInvalidPropertySetting, writeModbusView.MaxSlaveAddress, writeModbusView.MaxRegisterStartAddress), Strings.plcInvalidValueHeader);
                return;
            }

            // Only here are the staged addresses and memory start copied to the instantiation.
            // Closing the window any other way leaves them uncommitted.
            writeModbusView.ApplyChanges(); // save changes
            Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // prevent the enter key to get to other controls to handle
            if (eventArguments.Key == Key.Return || eventArguments.Key == System.Windows.Input.Key.Return)
            {
                eventArguments.Handled = true;
            }
        }

        /// <summary>
        /// Fills the one memory cell that matches the selected poll with the blockBodyBrush
        /// resource and makes the other seven transparent. For example, poll 3 (index 2) fills
        /// memory3 only.
        /// </summary>
        private void UpdateMemoryStatus()
        {

            const int MODBUS_MEMORY_BLOCK_NUMBER = 8;

            int pollMemoryStartRow = 0;
            bool[] isCurrentRange = new bool[MODBUS_MEMORY_BLOCK_NUMBER];

            // isCurrentRange starts all false, so with no selection the marking is skipped and all
            // eight cells stay clear.
            if (pollNumber.SelectedIndex < 0)
            {
                pollMemoryStartRow = -1;
            }
            else
            {
                pollMemoryStartRow = pollNumber.SelectedIndex;
                isCurrentRange[pollMemoryStartRow] = true;
            }


            //Highlight the memory blocks

            if (isCurrentRange[0])
            {
                memory1.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory1.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[1])
            {
                memory2.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory2.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[2])
            {
                memory3.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory3.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[3])
            {
                memory4.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory4.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[4])
            {
                memory5.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory5.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[5])
            {
                memory6.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory6.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[6])
            {
                memory7.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory7.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }

            if (isCurrentRange[7])
            {
                memory8.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory8.Background = (Brush)System.Windows.Media.Brushes.Transparent;
            }
        }

        /// <summary>
        /// The view's string setters throw on unparsable or out-of-range text, and the catch turns
        /// that into false. Order matters: if the slave address is rejected, the start address,
        /// poll number and memory start are not set.
        /// </summary>
        private bool SaveCurrentSetting()
        {
            try
            {
                writeModbusView.SlaveAddress = slaveAdr.Text;
                writeModbusView.RegisterStartAddress = registerStartAdr.Text;
                // CurrentPollNumber writes the instantiation at once, while PollMemoryStartAdr is
                // staged until ApplyChanges. Both get the same 1-based value, so poll 3 also gives
                // memory start 3.
                writeModbusView.CurrentPollNumber = pollNumber.SelectedIndex + 1;
                writeModbusView.PollMemoryStartAdr = pollNumber.SelectedIndex + 1;
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// The non-short-circuit &amp; evaluates both fields. The error text from IsValueValid is
        /// discarded and only the combined result is returned.
        /// </summary>
        private bool AllValueValid()
        {
            bool valid = true;
            string message;
            valid = valid & writeModbusView.IsValueValid(slaveAdr.Text, out message);
            valid = valid & writeModbusView.IsValueValid(registerStartAdr.Text, out message);

            return valid;
        }

    }
}
