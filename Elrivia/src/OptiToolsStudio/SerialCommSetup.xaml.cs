/*
 * Dialog for editing a DriveSystemView's communications type, serial port and baud rate. OnLoaded
 * fills the combo boxes from the view, the change handlers set settingChanged, and OnOkButtonClick
 * writes the three values back only when that flag is set. The combo index plus one gives the
 * communications type number, so type 1 is the first entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for SerialCommSetup.xaml
    /// </summary>
    public partial class SerialCommSetup : Window
    {
        #region - fields -
        private DriveSystemView driveSystemView;
        /// <summary>
        /// Last baud index seen, so a handler call for the same index does not mark the settings as
        /// changed.
        /// </summary>
        private int localBaudRateIndex;
        string serialPortCommsTimeout;
        private bool settingChanged = false;

        #endregion

        #region - Constructors -

        public SerialCommSetup(DriveSystemView driveSystemView)
        {
            InitializeComponent();
            this.driveSystemView = driveSystemView;
        }

       #endregion

        #region - Events -
        void OnLoaded(object sender, RoutedEventArgs eventArguments)
        {
            // Comms Setup
            CommsTypeComboBox.Items.Add(Strings.commsSerialStick);
            CommsTypeComboBox.Items.Add(Strings.commsRS485);
            CommsTypeComboBox.Items.Add(Strings.commsRS232);

            CommsTypeComboBox.SelectedIndex = driveSystemView.CommunicationsType - 1;

            SerialPortComboBox.Items.Clear();
            // Non-serial types such as USB or TCP/IP leave the port list empty and disabled;
            // OnCommsTypeChanged fills it later if a serial type is picked.
            if (IsSerialModbus(driveSystemView.CommunicationsType))
            {
                // only list available serial ports if using serial modbus comms

                SerialPortComboBox.Items.Add("");
                string[] ports = SerialPort.GetPortNames();
                foreach (string port in ports)
                {
                    SerialPortComboBox.Items.Add(port);
                }
                // The saved port is selected only if it appears in the list; otherwise no item is
                // selected.
                SerialPortComboBox.SelectedItem = driveSystemView.SerialPort;
            }
            else
            {
                SerialPortComboBox.IsEnabled = false;
            }

            // baudrate
            BaudRateComboBox.SelectedIndex = driveSystemView.BaudRateIndex;
            localBaudRateIndex = driveSystemView.BaudRateIndex;


            // read back Time out
            serialPortCommsTimeout = driveSystemView.CommsTimeout.ToString();

            // Cleared last, because the programmatic selections above can raise the change
            // handlers, which would otherwise mark untouched settings as changed.
            settingChanged = false;
        }

        private void OnBaudRateChanged(object sender, EventArgs eventArgs)
        {
            // The baud index is written to the view immediately, not only on OK, so closing
            // without OK still keeps a new baud rate.
            driveSystemView.BaudRateIndex = BaudRateComboBox.SelectedIndex;
            if (localBaudRateIndex != BaudRateComboBox.SelectedIndex)
            {
                localBaudRateIndex = BaudRateComboBox.SelectedIndex;
                settingChanged = true;
            }
        }

        private void OnCommsTypeChanged(object sender, EventArgs eventArguments)
        {
           bool isSerial = IsSerialModbus(CommsTypeComboBox.SelectedIndex + 1);
            // The list is filled only while it is still empty, so a list built in OnLoaded is not
            // duplicated.
            if (isSerial && SerialPortComboBox.Items.Count == 0)
            {
                SerialPortComboBox.Items.Add("");
                foreach (string port in SerialPort.GetPortNames())
                {
                    SerialPortComboBox.Items.Add(port);
                }
            }
            SerialPortComboBox.IsEnabled = isSerial;
            BaudRateLabel.IsEnabled = isSerial;
            BaudRateComboBox.IsEnabled = isSerial;
            settingChanged = true;
        }
        private void OnSerialPortSelected(object sender, EventArgs eventArgs)
        {
            settingChanged = true;
        }

        /// <summary>
        /// ok button clicked.
        /// - update properties in driveSystemView if any setting changed
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (settingChanged)
            {
                settingChanged = false;

                driveSystemView.CommunicationsType = CommsTypeComboBox.SelectedIndex + 1;
                // SelectedItem is cast to string; with nothing selected the cast yields null.
                driveSystemView.SerialPort = (string)SerialPortComboBox.SelectedItem;
                driveSystemView.BaudRateIndex = BaudRateComboBox.SelectedIndex;
            }
            Close();
        }

        #endregion

        #region - Methods -
        static private bool IsSerialModbus(int commsType)
        {
                // Every type other than USB and TCP/IP counts as serial Modbus.
                return commsType != (int)EthernetType.USB && commsType != (int)EthernetType.TCPIP;
        }

        #endregion

    }
}
