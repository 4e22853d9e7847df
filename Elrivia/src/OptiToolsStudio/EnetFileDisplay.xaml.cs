namespace Elrivia.OptiToolsStudio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using ENET;

    /// <summary>
    /// Interaction logic for EnetFileDisplay.xaml
    /// </summary>
    public partial class EnetFileDisplay : UserControl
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
        /// Initializes a new instance of the <see cref="EnetFileDisplay" /> class.
        /// </summary>
        /// <param name="file">The String information about the file.</param>
        public EnetFileDisplay(EnetFile file)
        {
            this.InitializeComponent();
            
            this.CurrentFile = file;

            // Only the file name is shown, without its directory.
            this.mainGroup.Header = System.IO.Path.GetFileName(file.filename);

            this.hwVersion_TextBlock.Visibility = Visibility.Visible;
            // HW_Version is appended as given, with no hex formatting applied here. In the version
            // line below, APP_Version is divided by 100, so 123 with revision 7 and SVN 42 gives
            // V1.23 R007 S0042.
            this.hwVersion_TextBlock.Content = "HW: 0x" + file.Details.HW_Version;

            // Update the device application firmware version
            this.appVersion_TextBlock.Content = string.Format(
                "V{0,3:f2} R{1,3:d3} S{2,4:d4}", file.APP_Version / 100f, file.APP_Revision, file.SVN);
            
            // Update tab Protocol version
            this.Protocol_TextBlock.Content = file.Details.type;

            // Set the current checked state.
            this.fileCheckBox.IsChecked = false;

            // Every file row starts unchecked and unselected, and the handlers are attached
            // afterwards, so that initial state raises no event.
            this.isSelected = false;

            // Device checkbox state change handlers.
            this.fileCheckBox.Checked += this.DeviceCheckBox_Checked;
            this.fileCheckBox.Unchecked += this.DeviceCheckBox_Unchecked;
        }

        /// <summary>
        /// Gets the FileOrDeviceInfo.
        /// </summary>
        public EnetFile CurrentFile { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current device (row) is checked by the user.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            // Setting IsChecked changes only the field. The checkbox is not updated and no event
            // is raised.
            set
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
                // Unchecking the box runs DeviceCheckBox_Unchecked, which raises DeviceUnchecked.
                // Setting true does not check the box.
                if (!this.isSelected)
                {
                    // if selection is false then the device checkbox needs to be unchecked
                    this.fileCheckBox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Process a device row checked by the user.
        /// </summary>
        /// <param name="sender">The device row calling this method.</param>
        /// <param name="e">Routed Events Arguments.</param>
        private void DeviceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The handlers write the field directly, so IsChecked follows the checkbox both ways.
            this.isChecked = true;

            this.DeviceClick?.Invoke(this, e);
        }

        private void DeviceCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.isChecked = false;

            this.DeviceUnchecked?.Invoke(this, e);
        }
    }
}
