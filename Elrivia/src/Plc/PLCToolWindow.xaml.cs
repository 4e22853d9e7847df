/*
 * Edits one Modbus read poll held by a ReadModbusPropertyView: the dialog picks a poll number and
 * register length, takes slave and start-address text, and shades eight memory tiles for the
 * register slots the poll would occupy. The constructor calls InitiateChanges on the view, fills
 * the controls from it and only then wires the selection handlers, so setting the initial
 * selections does not trigger them. Changing the poll number shrinks the allowed length list, and
 * every selection change repaints the tiles. ApplyChanges is called only from the OK handler,
 * after validation and a successful write-back.
 */
using Elrivia.OptiToolsStudio;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Elrivia.Plc
{
    public partial class ReadModbusDialog : Window
    {
        private readonly ReadModbusPropertyView readModbusView;
        /// <summary>
        /// Both defaults are overwritten in the constructor from the view's MaxPollNumber and
        /// MaxRegisterLength.
        /// </summary>
        private readonly int maxPollNumber = 8;
        private readonly int totalRegisterLength = 8;

        public ReadModbusDialog(ReadModbusPropertyView readModbusView)
        {
            InitializeComponent();
            readModbusView.InitiateChanges();
            this.readModbusView = readModbusView;

            totalRegisterLength = readModbusView.MaxRegisterLength;
            maxPollNumber = readModbusView.MaxPollNumber;
            for (var i = 1; i <= maxPollNumber; i++)
            {
                pollNumber.Items.Add(i);
            }
            // Poll numbers are 1-based while combo indexes are 0-based, so poll 1 is index 0;
            // register length is shifted the same way, and SaveCurrentSetting reverses both
            // shifts.
            pollNumber.SelectedIndex = readModbusView.CurrentPollNumber - 1;

            // The length list depends on the selected poll index, so it has to be built after
            // pollNumber has its selection.
            LoadRegisterLengthList();
            pollLength.SelectedIndex = readModbusView.RegisterLength - 1;

            slaveAdr.Text = readModbusView.SlaveAddress;
            registerStartAdr.Text = readModbusView.RegisterStartAddress;

            UpdateMemoryStatus();

            KeyDown += OnKeyDown;
            okButton.Click += OnOkButtonClick;
            pollNumber.SelectionChanged += OnCurrentPollNumberChanged;
            pollLength.SelectionChanged += OnPollLengthChanged;
        }

        private void OnCurrentPollNumberChanged(object sender, RoutedEventArgs eventArguments)
        {
            // Rebuilding clears the items and with them the length selection, so the first length
            // is selected again after each poll change.
            LoadRegisterLengthList();
            if (pollLength.SelectedIndex == -1)
            {
                pollLength.SelectedIndex = 0;
            }

            if(pollLength.SelectedIndex >= pollLength.Items.Count)
            {
                pollLength.SelectedIndex = 0;
            }

            UpdateMemoryStatus();
            
        }

        private void OnPollLengthChanged(object sender, RoutedEventArgs eventArguments)
        {
            UpdateMemoryStatus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
     
            if (!AllValueValid())
            {
                // Both text boxes are checked before anything is written, so invalid text leaves
                // the view untouched.
                MainWindow.ShowErrorMessage(OptiToolsStudio.Resources.StringResources.Strings.plcModbusInvalidInput,
                    OptiToolsStudio.Resources.StringResources.Strings.plcInvalidValueHeader);
                return;
            }

            if (!SaveCurrentSetting())
            {
                // Reached when a property setter throws; the message is formatted with the view's
                // MaxSlaveAddress and MaxRegisterStartAddress, and ApplyChanges is not called.
                MainWindow.ShowErrorMessage(
                    string.Format(OptiToolsStudio.Resources.StringResources.Strings.plcModbusInvalidPropertySetting, readModbusView.MaxSlaveAddress,
                        readModbusView.MaxRegisterStartAddress), OptiToolsStudio.Resources.StringResources.Strings.plcInvalidValueHeader);
                return;
            }

            readModbusView.ApplyChanges();
            Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs eventArguments)
        {
            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Enter)
            {
                // Marks Enter as handled at the window so no later handler on its route reacts to
                // it.
                eventArguments.Handled = true;
            }
        }

        private void LoadRegisterLengthList()
        {
            pollLength.Items.Clear();

            // Lengths run from 1 to totalRegisterLength minus the poll index, so poll start plus
            // length never passes the last register slot; with 8 slots and poll 3 (index 2) the
            // list is 1 to 6.
            for (int i = 1; i <= totalRegisterLength - pollNumber.SelectedIndex; i++)
            {
                pollLength.Items.Add(i);
            }
        }

        private void UpdateMemoryStatus()
        {
            // One flag per tile; the eight tiles memory1 to memory8 are fixed regardless of
            // totalRegisterLength.
            bool[] memoryStatus = new bool[8];

            if (pollNumber.SelectedIndex >= 0 && pollLength.SelectedIndex >= 0)
            {
                // The poll index is the first slot and the length is the slot count: poll 3 with
                // length 4 marks slots 2 to 5, shading memory3 to memory6. While either list has
                // no selection, every tile is cleared.
                int pollBegin = pollNumber.SelectedIndex;
                int pollEnd = pollLength.SelectedIndex + 1;

                for (int i = 0; i < pollEnd; i++)
                {
                    memoryStatus[i + pollBegin] = true;
                }
            }
 
            // Marked tiles use the application resource blockBodyBrush; unmarked ones are
            // transparent.
            if (memoryStatus[0] == true)
            {
                memory1.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory1.Background = Brushes.Transparent;
            }
            if (memoryStatus[1] == true)
            {
                memory2.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory2.Background = Brushes.Transparent;
            }
            if (memoryStatus[2] == true)
            {
                memory3.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory3.Background = Brushes.Transparent;
            }
            if (memoryStatus[3] == true)
            {
                memory4.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory4.Background = Brushes.Transparent;
            }
            if (memoryStatus[4] == true)
            {
                memory5.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory5.Background = Brushes.Transparent;
            }
            if (memoryStatus[5] == true)
            {
                memory6.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory6.Background = Brushes.Transparent;
            }
            if (memoryStatus[6] == true)
            {
                memory7.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory7.Background = Brushes.Transparent;
            }
            if (memoryStatus[7] == true)
            {
                memory8.Background = (Brush)Application.Current.FindResource("blockBodyBrush");
            }
            else
            {
                memory8.Background = Brushes.Transparent;
            }
        }

        private bool SaveCurrentSetting()
        {
            try
            {
                readModbusView.SlaveAddress = slaveAdr.Text;
                readModbusView.RegisterStartAddress = registerStartAdr.Text;
                // Selected indexes become 1-based numbers again; PollMemoryStartAdr gets the same
                // value as CurrentPollNumber.
                readModbusView.RegisterLength = pollLength.SelectedIndex + 1;
                readModbusView.CurrentPollNumber = pollNumber.SelectedIndex + 1;
                readModbusView.PollMemoryStartAdr = pollNumber.SelectedIndex + 1;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private bool AllValueValid()
        {
            bool valid = true;
            string tip;

            // The &= runs both checks even when the first fails; the tip text from IsValueValid is
            // discarded.
            valid &= readModbusView.IsValueValid(slaveAdr.Text, out tip);
            valid &= readModbusView.IsValueValid(registerStartAdr.Text, out tip);

            return valid;
        }
    }
}
