namespace Elrivia.OptiToolsStudio
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    using ENET;
    using Elrivia.OptiToolsStudio.Resources.StringResources;

    /// <summary>
    /// Interaction logic for EnetDeviceDisplay.xaml
    /// </summary>
    public partial class EnetDeviceDisplay : UserControl
    {
        /// <summary>
        /// True if the current device (row) is checked by the user.
        /// </summary>
        private bool isChecked;

        /// <summary>
        /// True if the current device (row) is selected for upgrade by the user.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Web page address of the current module.
        /// </summary>
        private Uri webpageUri;

        /// <summary>
        /// An event handler to process a device row checked by the user.
        /// </summary>
        /// <param name="sender">The device row calling this method.</param>
        /// <param name="args">Routed events arguments.</param>
        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);

        /// <summary>
        /// An event raised after the device row is checked by the user.
        /// </summary>
        public event DeviceClickEventHandler DeviceClick;

        /// <summary>
        /// An event raised after the device row is unchecked by the user.
        /// </summary>
        public event DeviceClickEventHandler DeviceUnchecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnetDeviceDisplay" /> class.
        /// </summary>
        /// <param name="device">The String information about the device</param>
        /// <param name="selected">If the device is selected for upgrade or not.</param>
        public EnetDeviceDisplay(EnetModuleInfo device, bool selected)
        {
            // One row of the firmware wizard's module list. A device off the local subnet shows an
            // error image in place of the checkbox and never starts checked.
            this.InitializeComponent();

            // TO remove trailing carriage return and control characters from the strings
            string productCodeClean = device.ProductCode.Replace("\r", "");
            // CR and LF are stripped and written back to device.ProductCode before the device is
            // stored, so the header shows the cleaned code. ProductCode must not be null, since
            // string.Replace is called on it.
            device.ProductCode = productCodeClean.Replace("\n", "");

            this.CurrentDevice = device;
            this.webpageUri = new Uri(
                    string.Format(
                        "http://{0}:{1}",
                        this.CurrentDevice.IpAddress, this.CurrentDevice.WebPagePort));

            // UpdateUi probes the module web page, so building each row can block for up to the
            // 1000 ms request timeout.
            this.UpdateUi();

            if (this.CurrentDevice.OnLocalSubnet)
            {
                // The checkbox is set before the handlers are attached, so the initial state
                // raises no DeviceClick and leaves the isChecked field false.
                this.deviceCheckBox.IsChecked = selected;
                this.isSelected = selected;
            }

            this.deviceCheckBox.Checked += this.DeviceCheckBox_Checked;
            this.deviceCheckBox.Unchecked += this.DeviceCheckBox_Unchecked;
        }

        /// <summary>
        /// Gets the FileOrDeviceInfo.
        /// </summary>
        public EnetModuleInfo CurrentDevice { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current device (row) is checked by the user.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            private set
            {
                if (value.Equals(this.isChecked))
                {
                    // Skip invoking the SelectionStateChanged handler if the new value is the same as the existing value
                    return;
                }

                this.isChecked = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current device (row) is selected for upgrade by the user.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (value == this.isSelected)
                {
                    // Skip invoking the SelectionStateChanged handler if the new value is the same as the existing value
                    return;
                }

                this.isSelected = value;
                // Unchecking the box runs DeviceCheckBox_Unchecked, so DeviceUnchecked is raised
                // for this change too. Setting true does not check the box.
                if (!this.isSelected)
                {
                    // if selection is false then the device checkbox needs to be unchecked
                    this.deviceCheckBox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Hide the checkbox and show '!' on conditions where the module needs
        /// to be connected to a local subnet.
        /// Hide the IP address link if the ip address is not available.
        /// Get the device firmware version and update it in the label.
        /// Get the Hardware version and update it in the label.
        /// Get the serial number and update it in the label.
        /// </summary>
        private void UpdateUi()
        {
            // The checkbox and the error image are always shown one at a time.
            this.deviceCheckBox.Visibility = App.BoolToVisibility(this.CurrentDevice.OnLocalSubnet);

            this.deviceError_img.Visibility = App.BoolToVisibility(!this.CurrentDevice.OnLocalSubnet);

            this.MainGroup.Header = "MAC: " + this.GetDisplayAddress(this.CurrentDevice.MacAddress) + " "
                + this.CurrentDevice.ProductCode;

            if (this.CurrentDevice.UpdateAvailble)
            {
                this.MainGroup.Header += @" [" + Strings.applicationUpdateAvailableText + @"]";
            }

            bool moduleAvailable = this.IsTheModuleWebPageIsAvailable();
            // The address appears either as link text or as a plain label, never both.
            this.IP_TextBlockHyperLink.Text = moduleAvailable ? "IP: " + this.CurrentDevice.IpAddress : "";
            this.IP_TextBlock.Content = moduleAvailable ? "" : "IP: " + this.CurrentDevice.IpAddress;

            // Show Ip address link or the label depending upon the data from the module.
            this.HyperLinkLabel.Visibility = App.BoolToVisibility(moduleAvailable);
            this.IP_TextBlock.Visibility = App.BoolToVisibility(!moduleAvailable);

            // Update the labels.
            this.appVer_TextBlock.Content = this.CurrentDevice.VersionString;
            // A hardware version of 0 hides the label. Hidden rather than Collapsed keeps its
            // space in the row. For 0x12 the label reads HW: 0x0012.
            if (this.CurrentDevice.HardwareVersion != 0)
            {
                this.hwVersion_TextBlock.Visibility = Visibility.Visible;
                this.hwVersion_TextBlock.Content = string.Format("HW: 0x{0:X4}", this.CurrentDevice.HardwareVersion);
            }
            else
            {
                this.hwVersion_TextBlock.Visibility = Visibility.Hidden;
                this.hwVersion_TextBlock.Content = "HW: ----";
            }

            // Module can have no fieldbus card.
            if (this.CurrentDevice.Fieldbus_Name != null)
            {
                this.Protocol_TextBlock.Visibility = Visibility.Visible;
                this.Protocol_TextBlock.Content = this.CurrentDevice.Fieldbus_Name;
            }
            else
            {
                this.Protocol_TextBlock.Visibility = Visibility.Hidden;
                this.Protocol_TextBlock.Content = "------";
            }

            // Both parts must be non-zero. Version 1 with revision 5 shows V01.05, while version 2
            // with revision 0 is hidden.
            if (this.CurrentDevice.Fieldbus_Version != 0 && this.CurrentDevice.Fieldbus_Revision != 0)
            {
                this.ProtocolVersion_TextBlock.Visibility = Visibility.Visible;
                this.ProtocolVersion_TextBlock.Content = string.Format("V{0:d2}.{1:d2}",
                    this.CurrentDevice.Fieldbus_Version,
                    this.CurrentDevice.Fieldbus_Revision);
            }
            else
            {
                this.ProtocolVersion_TextBlock.Visibility = Visibility.Hidden;
                this.ProtocolVersion_TextBlock.Content = "V--.--";
            }

            if (this.CurrentDevice.EiPData != null)
            {
                this.ProtocolSerNo_TextBlock.Visibility = Visibility.Visible;
                    // With EiPData present but an empty serial number, the label is shown with
                    // whatever content it already holds.
                    if (!string.IsNullOrEmpty(this.CurrentDevice.EiPData.ProtocolSerialNumber))
                    {
                        this.ProtocolSerNo_TextBlock.Content =
                            "SN: " + this.CurrentDevice.EiPData.ProtocolSerialNumber;
                    }
            }
            else
            {
                this.ProtocolSerNo_TextBlock.Visibility = Visibility.Hidden;
                this.ProtocolSerNo_TextBlock.Content = "SN: ----------";
            }
        }

        /// <summary>
        /// Process a device row checked by the user.
        /// </summary>
        /// <param name="sender">The device row calling this method.</param>
        /// <param name="e">Routed Events Arguments.</param>
        private void DeviceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.IsChecked = true;

            this.DeviceClick?.Invoke(this, e);
        }

        private void DeviceCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsChecked = false;

            this.DeviceUnchecked?.Invoke(this, e);
        }

        /// <summary>
        /// Get the Ip Address in the form of string from the byte array.
        /// </summary>
        /// <param name="address">IP Address in the form of array.</param>
        /// <returns>IP Address in the form of string.</returns>
        private string GetDisplayAddress(byte[] address)
        {
            if (address == null)
            {
                return "";
            }

            // Each byte becomes two hex digits joined by dots, so bytes 00 1A 2B give 00.1A.2B. A
            // null array gives an empty string.
            string[] idAddresses = new string[address.Length];
            for (int i = 0; i < idAddresses.Length; i++)
            {
                idAddresses[i] = address[i].ToString("X2");
            }

            return string.Join(".", idAddresses);
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The XAML NavigateUri is not used. The page opened is webpageUri, and availability is
            // checked again at click time.
            if (this.CurrentDevice.OnLocalSubnet)
            {
                if (this.IsTheModuleWebPageIsAvailable())
                {
                    Process.Start(new ProcessStartInfo(this.webpageUri.AbsoluteUri) { UseShellExecute = true });
                }
                else
                {
                    MainWindow.ShowErrorMessage(String.Format(
                                                Strings.EnetErrorNoWebpage,
                                                this.CurrentDevice.IpAddress,
                                                this.CurrentDevice.WebPagePort));
                }
            }
            else
            {
                MainWindow.ShowErrorMessage(Strings.EnetErrorCannotConnectWrongSubnet);
            }
        }

        private bool IsTheModuleWebPageIsAvailable()
        {
            if (this.CurrentDevice.OnLocalSubnet == false)
            {
                return false;
            }

            // Any HTTP response counts as available, even an error status. A timeout or refused
            // connection returns false. Exceptions other than WebException are not caught.
            var request = (HttpWebRequest)WebRequest.Create(this.webpageUri);
            request.Method = "HEAD";
            request.Timeout = 1000; // Timeout after 1 second

            try
            {
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                // We got a response (maybe it was a 404?), but the site is alive
                bool responded = e.Response is HttpWebResponse;
                // The error response is closed so its connection is released.
                e.Response?.Close();
                return responded;
            }
        }
    }
}
