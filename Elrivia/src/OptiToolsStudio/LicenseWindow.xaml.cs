using System.ComponentModel;
using System.Windows;

namespace Elrivia.OptiToolsStudio
{
    public enum LicenseDialogResult
    {
        Agree = 0,
        Disagree = 1,
        CloseOut = 2
    };

    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow
    {
        public LicenseWindow(string agreementText)
        {
            InitializeComponent();
            // The agreement goes into a Run inside a wrapping TextBlock, so long text scrolls
            // within the ScrollViewer.
            licenseText.Text = agreementText;
            Closing += OnClosing;
        }

        // This value is read back, to work out how the window was closed.        
        // e.LicenseDialogResult = 0 indicates the user agreed to the license
        // e.LocenseDialogResult = 1 indicates the user rejected the license
        // e.LocenseDialogResult = 2 indicates the user pressed escape
        internal LicenseDialogResult LicenseDialogResult;

        private void acceptButton_Click(
            object sender,
            RoutedEventArgs eventArguments)
        {
            // DialogResult becomes the value that ShowDialog returns to the caller.
            DialogResult = true;
            LicenseDialogResult = LicenseDialogResult.Agree; // Accepted agreement
            Close();
        }

        private void declineButton_Click(
            object sender,
            RoutedEventArgs eventArguments)
        {
            DialogResult = false;
            LicenseDialogResult = LicenseDialogResult.Disagree; // Rejected agreement
            Close();
        }

        private void OnClosing(
            object sender,
            CancelEventArgs eventArguments)
        {
            // A button has set DialogResult before the window closes; only another close is CloseOut.
            if (DialogResult == null)
            {
                LicenseDialogResult = LicenseDialogResult.CloseOut; // Escape/other close not via OK button.
            }
        }
    }
}
