/*
 * Shows a warning before a parameter transfer, with the message built from resource strings, and
 * reports the user's choice through DialogResult: true from the download button, false from
 * cancel. The checkbox's Checked and Unchecked handlers keep SetUserDefaultParameter in step with
 * it, so the caller can read that flag after the dialog closes.
 */
using System.Windows;

namespace Elrivia.Parameters
{
    public partial class TransferToOSWarnDialog : Window
    {
        public TransferToOSWarnDialog()
        {
            InitializeComponent();

            // The format string's placeholder receives the branding name.
            WarnMessage.Text = string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.parameterTransferToOptiStickWarning,
                                             Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickName);
            DownloadButton.Click += OnDownloadButtonClick;
            CancelButton.Click += OnCancelButtonClick;

            UserDefault.Checked += UserDefaultChecked;
            UserDefault.Unchecked += UserDefaultUnChecked;
        }

        /// <summary>
        /// This stays false unless the checkbox raises Checked, and only this dialog can set it.
        /// </summary>
        internal bool SetUserDefaultParameter { get; private set; }

        private void UserDefaultChecked(object sender, RoutedEventArgs eventArguments)
        {
            SetUserDefaultParameter = true;
        }

        private void UserDefaultUnChecked(object sender, RoutedEventArgs eventArguments)
        {
            SetUserDefaultParameter = false;
        }

        private void OnDownloadButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            DialogResult = true;
            this.Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
