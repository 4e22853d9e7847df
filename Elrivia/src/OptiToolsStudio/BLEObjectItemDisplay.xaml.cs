/*
 * WPF item control that shows one BLE scan response in the device list: a header with the address
 * type and the address in reversed hex, a label with the trailing 25 data bytes as text plus the
 * RSSI, and a checkbox. Checking or unchecking the box updates isChecked and raises DeviceClick or
 * DeviceUnchecked to the owning window. Setting IsSelected to false clears the box, which then
 * raises DeviceUnchecked through the same handler.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Elrivia.Drives;
using BgApiDriver;
using TwoWire;
namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for BLEObjectItemDisplay.xaml
    /// </summary>
    public partial class BLEObjectItemDisplay : UserControl
    {
        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);
        public event DeviceClickEventHandler DeviceClick;
        public event DeviceClickEventHandler DeviceUnchecked;

        /// <summary>
        /// The scan response this item represents, exposed read-only through Device so the window
        /// can take it as the chosen device.
        /// </summary>
        private BgApi.ble_msg_gap_scan_response_evt_t currentDevice;
        private bool isChecked = false;
        private bool isSelected = false;

        ///
        ///	Constructor
        ///
        public BLEObjectItemDisplay(BgApi.ble_msg_gap_scan_response_evt_t resp, bool selected)
        {
            InitializeComponent();
            this.currentDevice = resp;
            // An address_type of 0 is shown as "Public" and any other value as "Random".
            this.mainGroup.Header = (currentDevice.address_type == 0 ? "Public" : "Random") + ": " + this.GetDisplayAddress(currentDevice.sender.Address);
            this.deviceNameTextBlock.Content = this.GetBluetoothID(currentDevice.Data, currentDevice.rssi);
            // The handlers are attached after this, so the initial state raises neither event and
            // isChecked keeps its false default. A true selected also disables the box.
            this.deviceCheckBox.IsChecked = selected;
            this.deviceCheckBox.IsEnabled = (selected == true) ? false : true;
            this.deviceCheckBox.Checked += new System.Windows.RoutedEventHandler(this.DeviceCheckBoxChecked);
            this.deviceCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.DeviceCheckBoxUnchecked);
        }

        ///
        ///	Functional Properties
        ///

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                // Stores the flag only and leaves the checkbox unchanged.
                if (value != isChecked)
                {
                    isChecked = value;
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;

                    // Unchecking the box fires DeviceCheckBoxUnchecked, which notifies the window.
                    if (!isSelected)
                    {
                        this.deviceCheckBox.IsChecked = false;
                    }
                }
            }
        }

        public BgApi.ble_msg_gap_scan_response_evt_t Device
        {
            get
            {
                return this.currentDevice;
            }
        }

        ///
        ///	Events
        ///

        private void DeviceCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            isChecked = true;
            if (DeviceClick != null) DeviceClick(this, e);
        }

        private void DeviceCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            isChecked = false;
            if (DeviceUnchecked != null) DeviceUnchecked(this, e);
        }

        private string GetBluetoothID(byte[] data, int rssi)
        {
            string id = "";

            int dataLength = data.Length;

            // Data shorter than 25 bytes has no name slot, so a placeholder is shown.
            if (dataLength < 25)
            {
                id += "(noName)";
            }
            else
            {
                byte[] idArray = new byte[25];
                // The name is taken from the last 25 bytes of the data. These include the two
                // check characters that ValidDeviceName tests.
                Array.Copy(data, dataLength - 25, idArray, 0, 25);
                id += System.Text.Encoding.UTF8.GetString(idArray);
            }

            // For example, an rssi of -60 gives "(noName)  RSSI: -60dBm".
            id = id + "  RSSI: " + rssi.ToString() + "dBm";

            return id;
        }

        /// <summary>
        /// Writes the bytes in reverse order as two-digit uppercase hex joined by dots, so
        /// {0x01,0x02,0x0A} becomes "0A.02.01".
        /// </summary>
        public string GetDisplayAddress(byte[] address)
        {
            string[] stringOfBytes = new string[address.Length];

            for (int i = 0; i < stringOfBytes.Length; i++)
            {
                stringOfBytes[i] = address[address.Length - 1 - i].ToString("X2");
            }

            string account = String.Join(@".", stringOfBytes);

            return account;
        }
    }
}
