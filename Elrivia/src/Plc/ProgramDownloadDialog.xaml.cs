using System.Windows;
using System.Windows.Controls;

using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;

using Elrivia.OptiToolsStudio;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for ProgramDownloadDialog.xaml
    /// </summary>
    public partial class ProgramDownloadDialog : Window
    {
        #region Public Methods
        /// <summary>
        /// Constructor method for the Program Download Dialog Window Class
        /// </summary>
        /// <param name="licenseType">Indicates whether the Current Drive has Premium and/or Advanved License.</param>
        public ProgramDownloadDialog(int licenseType)
        {
            InitializeComponent();

            this.disclaimerLink.Text = Strings.plcSaveDisclaimerLink;
            // When licenseType is 0, protection is forced on and locked, so ProtectProgram always
            // returns true.
            if (licenseType == 0)
            {
                this.checkProtectProgram.IsChecked = true;
                this.checkProtectProgram.IsEnabled = false;
            }

            // Download stays disabled until the disclaimer box is checked. Both Checked and
            // Unchecked run the same handler so the button follows the box in both directions.
            this.downloadButton.IsEnabled = (this.checkDisclaimer.IsChecked == true);
            this.downloadButton.Click += OnDownloadButtonClick;
            // Clicking the link only shows the disclaimer text. It does not check the box.
            this.disclaimer.MouseLeftButtonUp += DisclaimerClick;
            this.checkDisclaimer.Checked += DisclaimerChecked;
            this.checkDisclaimer.Unchecked += DisclaimerChecked;
        }


        /// <summary>
        /// Indicates if the PLC Program should be protected on the drive
        /// </summary>
        /// <returns>True if the Program is to be protected</returns>
        public bool ProtectProgram
        {
            get
            {
                // IsChecked is nullable, and a null value counts as not protected.
                return checkProtectProgram.IsChecked == true;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Launches the PLC protect disclaimer window
        /// </summary>
        private void DisclaimerClick(object sender, RoutedEventArgs eventArguments)
        {
            // The format string takes the company, application and drive names, in that order.
            MainWindow.ShowInformationMessage(string.Format(Strings.Disclaimer, BrandingStrings.disclaimerCompanyName,
                BrandingStrings.disclaimerApplicationName, BrandingStrings.disclaimerDriveName), Strings.plcSaveDisclaimerLink, null);
        }

        /// <summary>
        /// Enables the download button when the disclaimer is checked
        /// </summary>
        private void DisclaimerChecked(object sender, RoutedEventArgs eventArguments)
        {
            this.downloadButton.IsEnabled = (this.checkDisclaimer.IsChecked == true);
        }

        /// <summary>
        /// Handles the mouse click on the Download Button
        /// </summary>
        private void OnDownloadButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // A true DialogResult tells the caller to download. Cancel, being IsCancel, yields
            // false.
            this.DialogResult = true;
            this.Close();
        }
        #endregion



    }
}
