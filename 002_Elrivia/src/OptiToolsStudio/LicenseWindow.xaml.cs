using System.ComponentModel;
using System.Windows;

namespace Elrivia.OptiToolsStudio
{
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
        internal ushort LicenseDialogResult;

        private void acceptButton_Click(
            object sender,
            RoutedEventArgs eventArguments)
        {
            // DialogResult becomes the value that ShowDialog returns to the caller.
            DialogResult = true;
            LicenseDialogResult = 0; // Accepted agreement
            Close();
        }

        private void declineButton_Click(
            object sender,
            RoutedEventArgs eventArguments)
        {
            DialogResult = false;
            LicenseDialogResult = 1; // Rejected agreement
            Close();
        }

        private void OnClosing(
            object sender,
            CancelEventArgs eventArguments)
        {
            LicenseDialogResult = 2; // Escape/other close not via OK button.
        }
    }
}
