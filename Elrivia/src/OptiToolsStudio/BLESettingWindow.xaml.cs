/*
 * Dialog that picks the serial port of the BLE adapter, scans for devices, and connects to or
 * disconnects from one through DriveSystemView. The constructor lists the ports in numeric order
 * and preselects the saved BLE port. It shows any device already connected and sets the OK button
 * to connect or disconnect mode. The scan button saves the port, opens comms, starts the scan, and
 * starts a 500 ms timer. The timer polls the drive system's device list and adds an item control
 * for each new device that passes the filter. Item events keep a single selection in
 * bleSelectedDevice and switch the OK button between connect and disconnect modes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Elrivia.Drives;
using BgApiDriver;
using TwoWire;

using Timer = System.Windows.Forms.Timer;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for BLESettingWindow.xaml
    /// </summary>
    public partial class BLESettingWindow : Window
    {
        private DriveSystemView driveSystem;
        /// <summary>
        /// Indexed by PCCommsPorts.PCBLE to hold the BLE port. The constructor replaces it with the
        /// drive system's array.
        /// </summary>
        private string[] commsAllSerialPorts = new string[3];

        /// <summary>
        /// Every scan response already examined, including filtered ones, so each is handled only
        /// once per window.
        /// </summary>
        private List<BgApi.ble_msg_gap_scan_response_evt_t> bleDevices = new List<BgApi.ble_msg_gap_scan_response_evt_t>();
        private Timer realTimeTimer;

        private BgApi.ble_msg_gap_scan_response_evt_t bleSelectedDevice;

        /// <summary>
        /// True means the OK button connects bleSelectedDevice; false means it disconnects the
        /// current device.
        /// </summary>
        private bool connectedButtonFunc = true;

        public BLESettingWindow(DriveSystemView driveSystem)
        {
            InitializeComponent();

            this.driveSystem = driveSystem;
            commsAllSerialPorts = driveSystem.AllSerialPorts;

            try
            {
                // Fills the combobox with the available serial ports
                List<string> availableSerialPorts = (List<string>)driveSystem.AvailableSerialPorts;

                // Port names are read as a three-character prefix followed by a number, so "COM7"
                // gives 7, and ports below 255 are added in ascending order. A name without a
                // number there throws, and the empty catch leaves the list partly filled.
                for (int i = 1; i < 255; i++)
                {
                    foreach (string availablePort in availableSerialPorts)
                    {
                        if (Convert.ToInt16(availablePort.Substring(3, availablePort.Length - 3)) == i)
                        {
                            this.addressSelectComboBox.Items.Add(availablePort);
                        }
                    }
                }

                // Ports 256 and above
                foreach (string availablePort in availableSerialPorts)
                {
                    if (Convert.ToInt16(availablePort.Substring(3, availablePort.Length - 3)) > 255)
                    {
                        this.addressSelectComboBox.Items.Add(availablePort);
                    }
                }

                if (availableSerialPorts.Count > 0)
                {
                    // Reselects the BLE port saved in the drive system if it is still present;
                    // otherwise the first listed port is selected.
                    if (availableSerialPorts.Contains(commsAllSerialPorts[(int)PCCommsPorts.PCBLE]))
                    {
                        addressSelectComboBox.SelectedItem = commsAllSerialPorts[(int)PCCommsPorts.PCBLE];
                    }
                    else
                    {
                        addressSelectComboBox.SelectedIndex = 0;
                    }
                }
            }
            catch
            { }

            // Attached after the preselection, so the setup does not trigger it.
            addressSelectComboBox.SelectionChanged += OnAddressChanged;

            //Add the ble drive device to the current device list
            if (driveSystem.BLEDConnectedDevice != null)
            {
                selectDeviceLabel.Visibility = Visibility.Visible;
                // Created checked and disabled with no handlers attached, so it never takes part
                // in the selection logic below.
                BLEObjectItemDisplay obj = new BLEObjectItemDisplay(driveSystem.BLEDSelectedDevice, true);
                currentDeviceStackPanel.Children.Add(obj);

                okButton.Content = (string)this.FindResource("bleSettingDisconnectButton");
                okButton.IsEnabled = true;
                connectedButtonFunc = false;
            }
            else
            {
                selectDeviceLabel.Visibility = Visibility.Collapsed;
                currentDeviceStackPanel.Children.Clear();

                okButton.Content = (string)this.FindResource("bleSettingOKButton");
                okButton.IsEnabled = false;
                connectedButtonFunc = true;
            }

            //No comport availible, disable scan button
            if (addressSelectComboBox.Items.Count == 0)
            {
                scanButton.IsEnabled = false;
            }

            // A Windows Forms timer raises Tick on the UI thread, so it can add controls directly.
            // It starts only after a successful scan.
            realTimeTimer = new System.Windows.Forms.Timer();
            realTimeTimer.Interval = 500;
            realTimeTimer.Tick += new EventHandler(realTimeTimer_Tick);
        }

        void realTimeTimer_Tick(object sender, EventArgs e)
        {
            // This compares list references, not contents. The Contains check below is what skips
            // devices already seen.
            if (driveSystem.BLEDDevices != this.bleDevices)
            {
                for (int i = 0; i < driveSystem.BLEDDevices.Count; i++)
                {
                    if (!(bleDevices.Contains(driveSystem.BLEDDevices[i])))
                    {
                        // Recorded before the filter, so a rejected device is not checked again on
                        // later ticks.
                        bleDevices.Add(driveSystem.BLEDDevices[i]);
                        // Only select devices with public address, and excludes those who does not have a unique name.
                        if (driveSystem.BLEDDevices[i] != null && driveSystem.BLEDDevices[i].address_type == 0 && driveSystem.BLEDDevices[i].Data.Length != 0 && this.ValidDeviceName(driveSystem.BLEDDevices[i].Data))
                        {
                            BLEObjectItemDisplay obj = new BLEObjectItemDisplay(driveSystem.BLEDDevices[i], false);
                            devicesStackPanel.Children.Add(obj);
                            obj.DeviceClick += this.OnDeviceClicked;
                            obj.DeviceUnchecked += OnDeviceUnchecked;
                        }
                    }
                }
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (connectedButtonFunc)
            {
                // Polling stops and any existing link is dropped before the new port and device
                // are stored. If the connect fails, the window stays open with the timer stopped.
                realTimeTimer.Stop();

                driveSystem.BLEDDisconnectDevice();

                commsAllSerialPorts[(int)PCCommsPorts.PCBLE] = (string)addressSelectComboBox.SelectedItem;
                driveSystem.AllSerialPorts = commsAllSerialPorts;
                driveSystem.SerialPort = commsAllSerialPorts[(int)PCCommsPorts.PCBLE];
                driveSystem.BLEDSelectedDevice = bleSelectedDevice;

                if (!driveSystem.BLEDConnectDevice(bleSelectedDevice))
                {
                    System.Windows.MessageBox.Show((string)Application.Current.FindResource("bleSettingCommsErrorMsg"));
                    return;
                }

                this.Close();
            }
            else
            {
                // The current device item is dimmed rather than removed. OK stays disabled until a
                // scanned device is checked.
                driveSystem.BLEDDisconnectDevice();
                driveSystem.BLEDSelectedDevice = null;

                currentDeviceStackPanel.IsEnabled = false;
                currentDeviceStackPanel.Opacity = 0.5;

                okButton.Content = (string)this.FindResource("bleSettingOKButton");
                okButton.IsEnabled = false;
                connectedButtonFunc = true;
            }
        }

        /// <summary>
        /// Keeps one selection. Clearing IsSelected on the previously selected item unchecks it and
        /// runs OnDeviceUnchecked, which still finds this item checked and so leaves the button
        /// alone.
        /// </summary>
        private void OnDeviceClicked(object sender, RoutedEventArgs eventArguments)
        {
            BLEObjectItemDisplay obj = sender as BLEObjectItemDisplay;
            foreach (BLEObjectItemDisplay dis in devicesStackPanel.Children)
            {
                if (dis == obj)
                {
                    dis.IsSelected = true;
                    bleSelectedDevice = dis.Device;
                }
                else
                {
                    dis.IsSelected = false;
                }
            }

            okButton.Content = (string)this.FindResource("bleSettingOKButton");
            okButton.IsEnabled = true;
            connectedButtonFunc = true;
        }

        private void OnDeviceUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            // Starts true and is cleared when a checked item is found, so true here means no
            // scanned item is checked.
            bool anyItemChecked = true;

            foreach (BLEObjectItemDisplay dis in devicesStackPanel.Children)
            {
                if (dis.IsChecked == true)
                {
                    anyItemChecked = false;
                    break;
                }
            }

            if (anyItemChecked == true)
            {
                // With nothing checked, the button reverts to disconnect if a device is connected,
                // otherwise to a disabled OK.
                if (driveSystem.BLEDConnectedDevice != null)
                {
                    okButton.Content = (string)this.FindResource("bleSettingDisconnectButton");
                    okButton.IsEnabled = true;
                    connectedButtonFunc = false;
                }
                else
                {
                    okButton.Content = (string)this.FindResource("bleSettingOKButton");
                    okButton.IsEnabled = false;
                    connectedButtonFunc = true;
                }
            }
        }

        private void OnAddressChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
        }
        
        private void OnClosed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the drive system's scan when the dialog goes away.
            driveSystem.BLEDEndScanning();
        }

        private void scanButton_Click(object sender, RoutedEventArgs e)
        {
            // The chosen port is stored in the BLE slot and pushed back to the drive system before
            // comms are opened on it.
            commsAllSerialPorts[(int)PCCommsPorts.PCBLE] = (string)addressSelectComboBox.SelectedItem;
            driveSystem.AllSerialPorts = commsAllSerialPorts;
            driveSystem.SerialPort = commsAllSerialPorts[(int)PCCommsPorts.PCBLE];

            // Try connect all boards in the network
            if (!driveSystem.BLEDUpdateComms(commsAllSerialPorts[(int)PCCommsPorts.PCBLE]))
            {
                System.Windows.MessageBox.Show((string)Application.Current.FindResource("bleSettingCommsErrorMsg"));
            }

            // Scanning BLE devices
            if (!driveSystem.BLEDScanNetwork())
            {
                System.Windows.MessageBox.Show((string)Application.Current.FindResource("bleSettingCommsErrorMsg"));
                return;
            }

            realTimeTimer.Start();

            // Disabled after a successful scan, so the scan runs once per window.
            scanButton.IsEnabled = false;
        }

        /// <summary>
        /// Accepts data whose last 25 bytes end in a two-character check. The first 23 of those
        /// bytes are written as 46 uppercase hex characters, and their character codes are summed
        /// with byte wraparound. The sum, written as two hex characters, must equal bytes 23 and
        /// 24. For example, 23 bytes of 0x01 give "01" 23 times, 23×(48+49)=2231, which wraps to
        /// 183 = "B7". Bytes 23 and 24 must then be 'B' and '7'.
        /// </summary>
        private bool ValidDeviceName(byte[] data)
        {
            int dataLength = data.Length;

            if (data.Length < 25) { return false; }

            byte[] idArray = new byte[25];

            Array.Copy(data, dataLength - 25, idArray, 0, 25);

            string checksumString = BitConverter.ToString(idArray, 0, 23);
            checksumString = checksumString.Replace("-", "");

            byte checksum = 0;

            for (int i = 0; i < checksumString.Length; i++)
            {
                checksum += (byte)checksumString[i];
            }

            checksumString = BitConverter.ToString(new byte[] { checksum }, 0, 1);
            checksumString = checksumString.Replace("-", "");

            if (idArray[23] != (byte)checksumString[0] || idArray[24] != (byte)checksumString[1])
            {
                return false;
            }

            return true;
        }
    }
}
