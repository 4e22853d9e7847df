/*
 * Provides a panel where the user types an Ethernet module's IP address by hand and ticks a
 * checkbox to choose it. Checkbox changes update isChecked and raise DeviceClick or
 * DeviceUnchecked with the panel as sender. Each key release in the IP box validates the text,
 * stores a valid address in CurrentDevice and raises IpAddressChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DriveSupport;
using ENET;
using System.Windows.Input;


namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    public partial class FwWiz_EnetManualSelect : UserControl
    {
        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);

        private bool isChecked;
        private bool isSelected;

        public FwWiz_EnetManualSelect(EnetModuleInfo device, bool selected)
        {
            InitializeComponent();
            CurrentDevice = device;
            string name = device.ProductCode.Replace("\r", "").Replace("\n", "");
            mainGroup.Header = "Manual Selection";


            // Set before the handlers are attached below, so the starting state raises no event.
            deviceCheckBox.IsChecked = selected;
            isSelected = selected;

            IP_TextBox.KeyUp += IP_TextBox_KeyUp;
            deviceCheckBox.Checked += DeviceCheckBoxChecked;
            deviceCheckBox.Unchecked += DeviceCheckBoxUnchecked;
		}

        // Device that the panel displays
        public EnetModuleInfo CurrentDevice { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (!value.Equals(isChecked))
                    isChecked = value;
            }
        }

        /// <summary>
        /// Clearing IsSelected while the box is ticked unticks it, which runs
        /// DeviceCheckBoxUnchecked and so raises DeviceUnchecked; setting it true leaves the box as
        /// it is.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    if (!isSelected)
                    {
                        deviceCheckBox.IsChecked = false;
                    }
                }
            }
        }


        public event DeviceClickEventHandler DeviceClick;
        public event DeviceClickEventHandler DeviceUnchecked;
        public event EventHandler IpAddressChanged;

        private void DeviceCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            isChecked = true;

            if (DeviceClick != null)
                DeviceClick(this, e);
        }

        private void DeviceCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            isChecked = false;

            if (DeviceUnchecked != null)
                DeviceUnchecked(this, e);
        }

        private void IP_TextBox_KeyUp(object sender, KeyEventArgs e)
        {

            // An invalid address leaves CurrentDevice with its last valid IP and shows a warning;
            // IpAddressChanged is raised either way, so listeners can re-check validity.
            if (DriveEthernet.IsIpAddressValid(IP_TextBox.Text))
            {
                var tmpModule = CurrentDevice;
                tmpModule.IpAddress = IP_TextBox.Text;
                CurrentDevice = tmpModule;
                IPAddressFeedback.Content = "";
            }
            else
            {
                IPAddressFeedback.Content = "Invalid IP Address";
            }
            if (IpAddressChanged != null) IpAddressChanged(this, null);
        }

    }
}
