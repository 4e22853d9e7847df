/*
 * Shows a dialog with up to three optional text lines and an optional release-notes button, with
 * separators only between lines that are both shown. The constructor sets every visibility once
 * from which strings are non-empty. It keeps the release notes in rNotes so the button handler can
 * open them in a separate window.
 */
using System.Windows;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    internal partial class FirmwareUpgradeInfoMessage
    {
        public FirmwareUpgradeInfoMessage(string text1, string text2, string text3, string releaseNotes)
        {
            InitializeComponent();

            UpgradeInfoText1.Visibility = App.BoolToVisibility(!string.IsNullOrEmpty(text1));
            UpgradeInfoText1.Text = text1;
            // Separator sits between text1 and text2, so it is shown only when both are present.
            Separator.Visibility = App.BoolToVisibility(!string.IsNullOrEmpty(text2) 
                && !string.IsNullOrEmpty(text1));
            UpgradeInfoText2.Visibility = App.BoolToVisibility(!string.IsNullOrEmpty(text2));
            UpgradeInfoText2.Text = text2;

            // This reads Separator's visibility, so it must run after Separator is set above. For
            // example, text1 "A", text2 empty and text3 "C" gives a collapsed Separator and a
            // visible Separator1, so one divider sits between A and C.
            Separator1.Visibility = App.BoolToVisibility(!string.IsNullOrEmpty(text3) 
                && (!string.IsNullOrEmpty(text2) 
                    || ((Separator.Visibility == Visibility.Collapsed) 
                        && !string.IsNullOrEmpty(text1))));
            UpgradeInfoText3.Visibility = App.BoolToVisibility(!string.IsNullOrEmpty(text3));
            UpgradeInfoText3.Text = text3;

            ShowReleaseNotesButton.Visibility = string.IsNullOrEmpty(releaseNotes) 
                ? Visibility.Collapsed 
                : Visibility.Visible;
            rNotes = releaseNotes;
        }

        private readonly string rNotes;

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Marks the dialog as accepted before closing it.
            DialogResult = true;
            Close();
        }

        private void ShowReleaseNotesButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(rNotes))
            {
                return;
            }

            // The notes window is opened without blocking and is owned by this dialog's owner
            // rather than by the dialog itself.
            var popUp = new ReleaseNotesPopUp(rNotes) {Owner = this.Owner};
            popUp.Show();
        }
    }
}
