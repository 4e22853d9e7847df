/*
 * Shows a firmware upgrade warning dialog with OK and Cancel, reporting the choice through
 * DialogResult. When the confirmation checkbox is shown, OK stays disabled until it is ticked.
 * When it is hidden, its grid row collapses to zero height and OK is enabled at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeWarningWindow.xaml
    /// </summary>
    public partial class FirmwareUpgradeWarningWindow : Window
    {

        /// <summary>
        /// With sizeToWidth set, the window sizes itself to its content in both directions instead
        /// of using its preset size.
        /// </summary>
        public FirmwareUpgradeWarningWindow(string title, string warning, string checkboxInfo, bool showCheckbox, bool sizeToWidth = false)
        {
            InitializeComponent();

            Title = title;
            descriptionLabel.Text = warning;
            checkConfirm.Content = checkboxInfo;

            if (showCheckbox)
            {
                checkConfirm.IsChecked = false;
                okButton.IsEnabled = false;
            }
            else
            {
                okButton.IsEnabled = true;
                checkboxRow.Height = new GridLength(0.0);
            }

            // Checked and Unchecked share one handler, so OK is re-enabled or disabled on every
            // toggle.
            checkConfirm.Checked += ConfirmChecked;
            checkConfirm.Unchecked += ConfirmChecked;

            okButton.Click += OnOkButtonClick;
            cancelButton.Click += OnCancelButtonClick;

            if (sizeToWidth)
            {
                SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        void ConfirmChecked(object sender, RoutedEventArgs eventArguments)
        {
            // IsChecked is nullable, so comparing with true treats the indeterminate state as
            // unconfirmed.
            okButton.IsEnabled = (checkConfirm.IsChecked == true);
        }

        void OnClose(object sender, RoutedEventArgs eventArguments)
        {
            Close();
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // DialogResult is set before closing so that the caller of ShowDialog receives false.
            DialogResult = false;
            OnClose(sender, eventArguments);
        }

        void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            DialogResult = true;
            Close();
        }
    }
}
