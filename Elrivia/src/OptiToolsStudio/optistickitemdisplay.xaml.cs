using System;
using System.Windows;
using System.Windows.Controls;


namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for OptiStickItemDisplay.xaml
    /// </summary>
    public partial class OptiStickItemDisplay : UserControl
    {
        /// <summary>
        /// Handler shape for both DeviceClick and DeviceUnchecked; sender is always this control
        /// and args are the checkbox's routed event data.
        /// </summary>
        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);


        #region PrivateVariables

        private bool isChecked;
        private bool isSelected;

        #endregion PrivateVariables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OptiStickItemDisplay"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="selected">if set to <c>true</c> [selected].</param>
        public OptiStickItemDisplay(DriveSupport.BleDeviceInformation device, bool selected)
        {
            InitializeComponent();
            Device = device;
            // Group header reads "Public: " or "Random: " followed by the address; any address
            // type other than Public shows as Random.
            mainGroup.Header = ((device.AddressType == DriveSupport.BleDeviceInformation.AddressTypeEnum.Public)
                ? "Public"
                : "Random") + ": " + device.Address;
            // Label text is the device name plus signal strength, for example "Stick  RSSI:
            // -67dBm".
            deviceNameTextBlock.Content = GetBluetoothID(device.Name, device.Rssi);
            // Setting IsChecked here runs before the handlers are attached below, so a preselected
            // item raises no DeviceClick while it is built.
            deviceCheckBox.IsChecked = selected;
            // A preselected item is locked so the user cannot uncheck the current device from the
            // list.
            deviceCheckBox.IsEnabled = !selected;
            deviceCheckBox.Checked += DeviceCheckBoxChecked;
            deviceCheckBox.Unchecked += DeviceCheckBoxUnchecked;
        }

        #endregion Constructors

        #region PublicProperties

        /// <summary>
        /// Gets a value indicating whether this instance is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // Only stores the flag; it does not change the checkbox or raise any event.
                if (!value.Equals(isChecked))
                {
                    isChecked = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                if (!isSelected)
                {
                    // Unchecking the box fires DeviceCheckBoxUnchecked, which clears isChecked and
                    // raises DeviceUnchecked.
                    deviceCheckBox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public DriveSupport.BleDeviceInformation Device { get; }

        #endregion PublicProperties

        #region EventHandlers

        /// <summary>
        /// Occurs when [device click].
        /// </summary>
        public event DeviceClickEventHandler DeviceClick;

        /// <summary>
        /// Occurs when [device unchecked].
        /// </summary>
        public event DeviceClickEventHandler DeviceUnchecked;

        #endregion EventHandlers

        #region EventHandlerMethods

        /// <summary>
        /// Devices the check box checked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DeviceCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // Kept in step with the checkbox so IsChecked matches what the user sees.
            isChecked = true;
            DeviceClick?.Invoke(this, e);
        }

        /// <summary>
        /// Devices the check box unchecked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DeviceCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            isChecked = false;
            DeviceUnchecked?.Invoke(this, e);
        }

        #endregion EventHandlerMethods

        #region PrivateMethods

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="rssi">The RSSI.</param>
        /// <returns>System.String.</returns>
        private string GetBluetoothID(string name, int rssi)
        {
            return name + "  RSSI: " + rssi + "dBm";
        }

        #endregion PrivateMethods
    }
}
