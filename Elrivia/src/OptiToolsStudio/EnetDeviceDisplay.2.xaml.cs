/*
 * Shows one Ethernet module as a card with a checkbox. Assigning CurrentDevice rebuilds the header
 * and version labels; optional fields are collapsed when their values are zero or missing.
 * Checkbox changes update the checked flag and raise DeviceClick or DeviceUnchecked. Clearing
 * IsSelected unchecks the box, which in turn fires DeviceUnchecked through the checkbox handler
 * when the box was checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
/// <summary>
/// Interaction logic for EnetDeviceDisplay.xaml
/// </summary>
///

namespace Elrivia.OptiToolsStudio
{
    public partial class EnetDeviceDisplay : UserControl
    {
        /// <summary>
        /// Assigned through CurrentDevice so that every change redraws the labels.
        /// </summary>
        private ENET.EnetModuleInfo _currentDevice;
        private bool isChecked = false;
        private bool isSelected;

        public ENET.EnetModuleInfo CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                _currentDevice = value;
                UpdateUi();
            }
        }

        /// <summary>
        /// The setter only stores the flag. It neither changes the checkbox nor raises any event.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (!value.Equals(isChecked))
                {
                    this.isChecked = value;
                }
            }
        }

        /// <summary>
        /// Only a change to false touches the checkbox. Setting true just records the flag and
        /// leaves the box as it is.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected)
                    return;

                isSelected = value;
                if (!isSelected)
                {
                    deviceCheckBox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// ProductCode has CR and LF removed on the passed device object itself, so the caller's
        /// instance is changed too.
        /// </summary>
        public EnetDeviceDisplay(ENET.EnetModuleInfo device, bool selected)
        {
            InitializeComponent();

            // remove line breaks from code
            string code = device.ProductCode.Replace("\r", "");
            device.ProductCode = code.Replace("\n", "");

            CurrentDevice = device;
            UpdateUi();

            // The initial check state is set before the handlers are attached, so building a
            // pre-selected card raises no DeviceClick.
            deviceCheckBox.IsChecked = selected;
            isSelected = selected;
            deviceCheckBox.Checked += DeviceCheckBoxChecked;
            deviceCheckBox.Unchecked += DeviceCheckBoxUnchecked;
        }

        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);
        public event DeviceClickEventHandler DeviceClick;
        public event DeviceClickEventHandler DeviceUnchecked;

        /// <summary>
        /// Builds the header as MAC, address and product code. For example, MAC bytes 00 1A 2B with
        /// code X give "MAC: 00.1A.2B X".
        /// </summary>
        private void UpdateUi()
        {            
            // device info
            MainGroup.Header = "MAC: " + GetDisplayAddress(CurrentDevice.MacAddress) + " " + CurrentDevice.ProductCode;

            // Check if update available, and show in group header text if it is
            if (CurrentDevice.UpdateAvailble)
            {
                // The update notice is appended to the header rather than shown in a separate
                // label.
                MainGroup.Header += " [" + Elrivia.OptiToolsStudio.Resources.StringResources.Strings.applicationUpdateAvailableText + "]"; 
            }
                
                

            IP_TextBlock.Content = "IP: " + CurrentDevice.IpAddress;

            // - application
            if (CurrentDevice.SVN != 0)
            {
                // Version is stored in hundredths. For example, Version 123, Revision 5 and SVN 42
                // give "V1.23 R005 S0042".
                appVer_TextBlock.Content = String.Format(
                    "V{0,3:f2} R{1,3:d3} S{2,4:d4}", (CurrentDevice.Version / 100f), CurrentDevice.Revision, CurrentDevice.SVN);
            }
            else
            {
                // When SVN is 0 the S part is left out, giving "V1.23 R005".
                appVer_TextBlock.Content = String.Format(
                    "V{0,3:f2} R{1,3:d3}", (CurrentDevice.Version / 100f), CurrentDevice.Revision);
            }

            // HW version
            if (CurrentDevice.HardwareVersion != 0)
            {
                hwVersion_TextBlock.Visibility = Visibility.Visible;
                // Padded to four hex digits, so 0x12 shows as "HW: 0x0012".
                hwVersion_TextBlock.Content = String.Format("HW: 0x{0:X4}", CurrentDevice.HardwareVersion);
            }
            else
            {
                hwVersion_TextBlock.Visibility = Visibility.Collapsed;
                hwVersion_TextBlock.Content = "HW: ----";
            }


            // - protocol
            if (CurrentDevice.Fieldbus_Name != null)
            {
                Protocol_TextBlock.Visibility = Visibility.Visible;
                Protocol_TextBlock.Content = CurrentDevice.Fieldbus_Name;
            }
            else
            {
                // A missing name collapses the label. The placeholder text is kept only as
                // content.
                Protocol_TextBlock.Visibility = Visibility.Collapsed;
                Protocol_TextBlock.Content = "------";
            }
            // - protocol version
            if ((CurrentDevice.Fieldbus_Version != 0) &&
                (CurrentDevice.Fieldbus_Revision != 0))
            {
                ProtocolVersion_TextBlock.Visibility = Visibility.Visible;
                // Shown only when both parts are nonzero. For example, version 1 and revision 5
                // give "V01.05".
                ProtocolVersion_TextBlock.Content =
                    String.Format("V{0:d2}.{1:d2}", CurrentDevice.Fieldbus_Version,
                        CurrentDevice.Fieldbus_Revision);
            }
            else
            {
                ProtocolVersion_TextBlock.Visibility = Visibility.Collapsed;
                ProtocolVersion_TextBlock.Content = "V--.--";
            }

            // Protocol serial number
            if (CurrentDevice.EiPData != null)
            {
                ProtocolSerNo_TextBlock.Visibility = Visibility.Visible;
                // With EiPData present but an empty serial number, the label is made visible and
                // its content is left unchanged.
                if (!String.IsNullOrEmpty(CurrentDevice.EiPData.ProtocolSerialNumber))
                {
                    ProtocolSerNo_TextBlock.Content =
                        String.Format("SN: {0:d10}", CurrentDevice.EiPData.ProtocolSerialNumber);
                }
            }
            else
            {
                ProtocolSerNo_TextBlock.Visibility = Visibility.Collapsed;
                ProtocolSerNo_TextBlock.Content = "SN: ----------";
            }
        }

        /// <summary>
        /// Keeps isChecked in step with the box before notifying listeners, with this control as
        /// sender.
        /// </summary>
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

        /// <summary>
        /// Each byte becomes two uppercase hex digits, joined with dots. A null array gives "", and
        /// an empty array gives "" as well.
        /// </summary>
        private string GetDisplayAddress(byte[] address)
        {
            if (address == null)
                return "";
            string[] bytes = new string[address.Length];
            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = address[index].ToString("X2");
            }

            return string.Join(".", bytes);
        }
    }
}
