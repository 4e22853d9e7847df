/*
 * Lets the user enter an activation key for the KeyCheck object passed in and shows its
 * registration id. On construction, the window records an evaluation flag in user settings for
 * certain key states. It shows a placeholder when a key is already installed and wires the
 * Activate and Cancel buttons. Activation hands the typed key to PutLicKey. On success the window
 * confirms and closes. On failure it picks a message from the key's ErrCode and still closes. A
 * separate handler writes the embedded register.pdf next to the working directory and opens it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Ekc;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Properties;

namespace Elrivia.OptiToolsStudio
{
    public partial class ActivationWindow : Window
    {
        /// <summary>
        /// Placeholder shown instead of an installed key; OnKeyChanged ignores it, so it alone
        /// never enables activation.
        /// </summary>
        private readonly string defaultKey = "*****";
        private readonly KeyCheck activationKey;

        /// <summary>
        /// Creates the window and tries to display some (registration) information.
        /// </summary>
        /// <param name="activationKey">The KeyCheck object.</param>
        public ActivationWindow(KeyCheck activationKey, bool isLicensed)
        {

            this.activationKey = activationKey;
            InitializeComponent();


            // Starts disabled; OnKeyChanged enables it once non-placeholder text is entered.
            activationButton.IsEnabled = false;
            // Show key message or evaluation mode value in settings object
            if ((activationKey.ErrCode == 37) || (activationKey.ErrCode == 42) || (activationKey.ErrCode == 0) || (activationKey.ErrType == KeyCheck.TErrType.Evaluation))
            {
                // The evaluation flag is stored for error codes 37, 42 or 0, or for an Evaluation
                // error type, and Save persists it at once.
                Elrivia.OptiToolsStudio.Properties.Settings.Default.EvaluationTickBox = true;
                Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
            }
            // Set the defaults when a key is already present on the system
            this.keyTextBox.Text = isLicensed ? this.defaultKey : "";

            // Must run after InitializeComponent, because it writes to the XAML controls.
            this.OnShow();
            this.activationButton.Click += this.OnActivationButtonClick;
            this.cancelButton.Click += this.OnCancelButtonClick;
        }

        /// <summary>
        /// Sets the information.
        /// </summary>
        private void OnShow()
        {
            descriptionLabel.Text = Strings.LicenseActivationInfo;
            // An empty id triggers RemakeLicense before RegistrationID is read again for display.
            if (this.activationKey.RegistrationID == "")
            { this.activationKey.RemakeLicense(); }
            this.idTextBox.Text = this.activationKey.RegistrationID;
        }

        /// <summary>
        /// Handles the activation key changed event.
        /// </summary>
        /// <remarks>Enables or disables the activation button.</remarks>
        private void OnKeyChanged(object sender, TextChangedEventArgs eventArguments)
        {
            // Example: a licensed install opens with "*****", so this branch is skipped and the
            // button stays disabled; typing "A" enables it, and clearing the box disables it.
            if (this.keyTextBox.Text != this.defaultKey)
            {
                this.activationButton.IsEnabled = this.keyTextBox.Text.Length > 0;
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs eventArguments)
        {
            Close();
        }

        /// <summary>
        /// Opens the 'register.pdf' file.
        /// </summary>
        private void RegisterFileClick(object sender, RoutedEventArgs eventArguments)
        {
            try
            {
                // Example: with a working directory of C:\App the file becomes
                // C:\App\Resources\Branding Resources\register.pdf, so the result depends on the
                // current directory.
                String HTMLFileName = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory() + @"\Resources\Branding Resources\", @"register.pdf");
                // The embedded PDF is written on every click, replacing any earlier copy.
                System.IO.File.WriteAllBytes(HTMLFileName, Properties.Resources.register);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(HTMLFileName) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                // Failures such as a missing folder or a denied write are shown to the user
                // instead of propagating.
                MainWindow.ShowErrorMessage(exception.Message, "");
            }
        }

        /// <summary>
        /// Tries to activate the application by putting the key in the license file.
        /// </summary>
        private void OnActivationButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // PutLicKey reports success as a bool; on failure, ErrCode holds the code used to
            // choose the message below.
            bool putOk = this.activationKey.PutLicKey(this.keyTextBox.Text);
            if (putOk)
            {
                MainWindow.ShowInformationMessage(string.Format(Strings.LicenseActivated, BrandingStrings.applicationName), "");
				this.Close();
                return;
            }
			switch (this.activationKey.ErrCode)
			{
				// Codes 37 and 42 format both the application and company names into their
				// messages.
				case 37:
					MainWindow.ShowErrorMessage(string.Format(Strings.LicenseErrorCode37, BrandingStrings.applicationName, BrandingStrings.companyName), "");
					break;
                case 38:
                    MainWindow.ShowErrorMessage(string.Format(Strings.LicenseErrorCode38, BrandingStrings.applicationName), "");
                    break;
                case 42:
                    MainWindow.ShowErrorMessage(string.Format(Strings.LicenseErrorCode42, BrandingStrings.applicationName, BrandingStrings.companyName), "");
                    break;
                case 63:
                    MainWindow.ShowErrorMessage(Strings.LicenseErrorCode63, "");
                    break;
                // Code 74 and the default case act the same: a branding flag chooses between the
                // special warning dialog, owned by the main window, and the evaluation-mode
                // message.
                case 74:
                    if (Branding.showSpecialUnlicenseWarning)
                    {
                        var unlicenseWarningDialog = new UnlicenseWarningDialog();
                        unlicenseWarningDialog.Owner = Application.Current.MainWindow;
                        unlicenseWarningDialog.ShowDialog();
                    }
                    else
                    {
                        MainWindow.ShowErrorMessage(string.Format(Strings.EvaluationModeText, BrandingStrings.applicationName), "");
                    }
					break;
                default:
                    if (Branding.showSpecialUnlicenseWarning)
                    {
                        var unlicenseWarningDialog = new UnlicenseWarningDialog();
                        unlicenseWarningDialog.Owner = System.Windows.Application.Current.MainWindow;
                        unlicenseWarningDialog.ShowDialog();
                    }
                    else
                    {
                        MainWindow.ShowErrorMessage(string.Format(Strings.EvaluationModeText, BrandingStrings.applicationName), "");
                    }
                    break;
            }
			// The window closes after a failed attempt as well, so a retry means opening it again.
			this.Close();
        }

        /// <summary>
        /// Handles a cancel of the dialog.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            OnClose(sender, eventArguments);
        }
    }
}
