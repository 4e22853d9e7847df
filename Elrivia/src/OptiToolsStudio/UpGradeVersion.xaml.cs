using System.Deployment.Application;
using System.Windows;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Offers the application version that UpdateHelper found and installs it on request.
    /// IsUpdateFinished tells the caller to go on with its own update steps: it stays true unless
    /// the new version was installed, which takes over only after a restart.
    /// </summary>
    public partial class UpGradeVersion : Window
    {
        private readonly UpdateHelper updateHelper;

        internal UpGradeVersion(UpdateHelper updateHelper, GetManifestCompletedEventArgs manifest)
        {
            InitializeComponent();
            this.updateHelper = updateHelper;
            IsUpdateFinished = true;

            messageTextBlock.Text = string.Format("{0}: {1} -> {2}", Strings.applicationUpdateAvailableText, MainWindow.Version, manifest.Version);

            installButton.Click += OnInstallButtonClick;
            laterButton.Click += OnLaterButtonClick;
        }

        public bool IsUpdateFinished { get; private set; }

        /// <summary>
        /// Starts the download. Later stays enabled, so the dialog can be left if the download
        /// does not start.
        /// </summary>
        private void OnInstallButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            installButton.IsEnabled = false;
            doNotAskAgainCheckBox.IsEnabled = false;
            downloadProgressBar.Visibility = Visibility.Visible;
            messageTextBlock.Text = Strings.updateWindowUpdatingLabel;

            updateHelper.Progress += OnDownloadProgressChanged;
            updateHelper.Finished += OnDownloadFinished;
            updateHelper.InstallNewVersion();
        }

        /// <summary>
        /// Declining with the box ticked stops the start-up check until the server has a newer
        /// version (UpdateHelper then clears NoOTSUpgrade again).
        /// </summary>
        private void OnLaterButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (doNotAskAgainCheckBox.IsChecked == true)
            {
                Properties.Settings.Default.NoOTSUpgrade = true;
                Properties.Settings.Default.Save();
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs eventArguments)
        {
            downloadProgressBar.Value = eventArguments.ProgressPercentage;
        }

        /// <summary>
        /// A failed or cancelled download leaves the program as it is and the dialog open.
        /// </summary>
        private void OnDownloadFinished(object sender, DownloadApplicationCompletedEventArgs eventArguments)
        {
            if (eventArguments.Error != null || eventArguments.Cancelled)
            {
                messageTextBlock.Text = eventArguments.Error != null
                    ? Strings.updateWindowErrorLabel + ": " + eventArguments.Error.Message
                    : Strings.updateWindowErrorLabel;
                return;
            }

            IsUpdateFinished = false;
            DialogResult = true;
        }
    }
}
