namespace Elrivia.OptiToolsStudio
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for FirmwareUpgradeWarningWindow.xaml
    /// </summary>
    public partial class FirmwareUpgradeWarningWindow : Window
    {
        /// <summary>
        /// With showCheckbox, OK stays disabled until the user ticks the confirmation. Without it,
        /// the checkbox row collapses to zero height and OK is enabled at once. sizeToWidth
        /// replaces the fixed 450 width from the XAML with sizing to content.
        /// </summary>
        public FirmwareUpgradeWarningWindow(string title, string warning, string checkboxInfo, bool showCheckbox, bool sizeToWidth=false)
        {
            this.InitializeComponent();

            this.Title = title;
            this.descriptionLabel.Text = warning;
            this.checkConfirm.Content = checkboxInfo;

            if (showCheckbox)
            {
                this.checkConfirm.IsChecked = false;
                this.okButton.IsEnabled = false;
            }
            else
            {
                this.okButton.IsEnabled = true;
                this.checkboxRow.Height = new GridLength(0, GridUnitType.Pixel);
            }

            this.checkConfirm.Checked += this.ConfirmChecked;
            this.checkConfirm.Unchecked += this.ConfirmChecked;

            this.okButton.Click += this.OnOkButtonClick;
            this.cancelButton.Click += this.OnCancelButtonClick;

            if (sizeToWidth)
            {
                this.SizeToContent = SizeToContent.WidthAndHeight;
            }  
        }

        private void ConfirmChecked(object sender, RoutedEventArgs eventArguments)
        {
            // IsChecked is bool?, so an indeterminate (null) state keeps OK disabled.
            this.okButton.IsEnabled = this.checkConfirm.IsChecked == true;
        }

        /// <summary>
        ///     Called when the close button is pressed before closing the window
        /// </summary>
        /// <param name="sender">Event originator.</param>
        /// <param name="eventArguments">Extended event arguments.</param>
        private void OnClose(object sender, RoutedEventArgs eventArguments)
        {
            this.Close();
        }

        /// <summary>
        ///     Called when the user cancels the dialog
        /// </summary>
        /// <param name="sender">Event originator.</param>
        /// <param name="eventArguments">Extended event arguments.</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Setting DialogResult needs the window to have been opened with ShowDialog, otherwise
            // WPF throws.
            this.DialogResult = false;
            this.OnClose(sender, eventArguments);
        }

        /// <summary>
        ///     Called when the user clicks the OK button to confirm the warning.
        /// </summary>
        /// <param name="sender">The object calling this method.</param>
        /// <param name="eventArguments">Extended event arguments.</param>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
