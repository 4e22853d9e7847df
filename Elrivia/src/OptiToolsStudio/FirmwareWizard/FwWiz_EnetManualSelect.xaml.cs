/*
 * Lets the user enter an Ethernet module by IP address, with a checkbox to choose it. Checkbox
 * changes are raised as DeviceClick or DeviceUnchecked, with this control as the sender. Each key
 * release in the IP box writes the address into CurrentDevice when it is valid, then raises
 * IpAddressChanged either way. The isChecked field follows the checkbox through those two
 * handlers. Setting IsSelected to false clears the checkbox, which raises DeviceUnchecked if it
 * was checked.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using ENET;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using DriveSupport;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_EnetManualSelect.xaml
    /// </summary>
    public partial class FwWiz_EnetManualSelect
    {
        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);
        public event DeviceClickEventHandler DeviceClick;
        public event DeviceClickEventHandler DeviceUnchecked;

        private bool isChecked;
        private bool isSelected;
        public event EventHandler IpAddressChanged;

        public FwWiz_EnetManualSelect(EnetModuleInfo device, bool selected)
        {
            InitializeComponent();
            CurrentDevice = device;
            string name = device.ProductCode.Replace("\r", "").Replace("\n", "");
            // The initial check state is set before the Checked and Unchecked handlers are
            // attached below, so it raises no DeviceClick.
            deviceCheckBox.IsChecked = selected;
            isSelected = selected;
            IP_TextBox.KeyUp += IP_TextBox_KeyUp;
            deviceCheckBox.Checked += DeviceCheckBoxChecked;
            deviceCheckBox.Unchecked += DeviceCheckBoxUnchecked;
        }

        public EnetModuleInfo CurrentDevice { get; set; }

        

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // Stores the flag only; the checkbox on screen is not changed.
                if (value.Equals(isChecked)) return;
                isChecked = value;
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                // Only deselection reaches the checkbox; setting true leaves the box as the user
                // left it.
                if (!isSelected)
                {
                    deviceCheckBox.IsChecked = false;
                }
            }
        }

        private void DeviceCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            isChecked = true;
            if (DeviceClick != null)
            {
                // Passes this control rather than the checkbox as the sender, so listeners can
                // cast it to FwWiz_EnetManualSelect and read CurrentDevice.
                DeviceClick(this, e);
            }
        }

        private void DeviceCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            isChecked = false;
            if (DeviceUnchecked != null)
            {
                DeviceUnchecked(this, e);
            }
        }

        private void IP_TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            IPAddress tempAddress;
            //The manual checkbox was checked, update the information accordingly before calling the event
            if (DriveEthernet.IsIpAddressValid(IP_TextBox.Text, out tempAddress))
            {
                // Reading the module out, changing it and assigning it back keeps the update
                // whether EnetModuleInfo is a class or a struct.
                var module = CurrentDevice;
                module.IpAddress = IP_TextBox.Text;
                CurrentDevice = module;
                IPAddressFeedback.Content = "";
            }
            else
            {
                //Unable to scan if the address was invalid, prompt the user for a valid IP address
                IPAddressFeedback.Content = Strings.invalidIpAddress;
            }
            // Raised on every key release with null arguments. When the text is invalid,
            // CurrentDevice keeps the last valid address.
            if (IpAddressChanged != null)
            {
                IpAddressChanged(this, null);
            }
        }
    }
}
