namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    #region Usings

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    #endregion Usings

    /// <summary>
    /// FirmwareUpgradeInfoMessage
    /// </summary>
    internal partial class FirmwareUpgradeInfoMessage : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        #region constructor/memberVariables

        /// <summary>
        /// The actual release notes to show to the user and connect to the button
        /// </summary>
        private readonly string rNotes;

        #endregion constructor/memberVariables

        #region Constructor

        public FirmwareUpgradeInfoMessage(string text1, string text2, string releaseNotes)
        {
            this.InitializeComponent();

            this.UpgradeInfoText1.Text = text1;
            // A null or empty second text hides both the separator and the second block, so no
            // separator line is shown alone.
            this.Separator.Visibility = string.IsNullOrEmpty(text2) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.UpgradeInfoText2.Visibility = string.IsNullOrEmpty(text2) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.UpgradeInfoText2.Text = text2;
            // The release notes button only appears when there are notes to show.
            this.ShowReleaseNotesButton.Visibility = string.IsNullOrEmpty(releaseNotes) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.rNotes = releaseNotes;
        }

        #endregion Constructor

        #region event handlers

        /// <summary>
        /// Handles the OnClick event of the OkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OkButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult is only valid on a window opened with ShowDialog. On a window
            // opened with Show it throws InvalidOperationException.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Handles the OnClick event of the ShowReleaseNotesButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ShowReleaseNotesButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // This guard repeats the check that already hid the button.
            if (string.IsNullOrEmpty(this.rNotes))
            {
                return;
            }

            new ReleaseNotesPopUp(this.rNotes)
            {
                // The notes window is owned by this dialog's owner, not by the dialog. It stays
                // open after the dialog closes and closes with the owner.
                Owner = this.Owner
            }.Show();
        }

        #endregion event handlers
    }
}
