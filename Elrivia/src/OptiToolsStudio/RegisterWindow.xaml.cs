namespace Elrivia.OptiToolsStudio
{
    using Elrivia.OptiToolsStudio.Properties;
    using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
    using Elrivia.OptiToolsStudio.Resources.StringResources;

    using System;
    using System.Diagnostics;
    using System.IO;

    using System.Windows;

    using Ekc;

    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// The activation key.
        /// </summary>
        private readonly KeyCheck activationKey;

        /// <summary>
        /// True selects the service-centre layout. That layout shows an extra ID row, keeps
        /// Register disabled until a valid service ID is typed, and offers no evaluation option.
        /// </summary>
        private readonly bool serviceLicense;

        /// <summary>
        /// Initializes a new instance of the RegisterWindow class.
        /// </summary>
        /// <param name="activationKey">
        /// The activation key.
        /// </param>
        public RegisterWindow(KeyCheck activationKey, bool isServiceLicense)
        {
            this.activationKey = activationKey;
            this.serviceLicense = isServiceLicense;
            this.InitializeComponent();

            if (this.serviceLicense)
            {
                serviceIDRow.Height = new GridLength(35);
                registerButton.IsEnabled = false;
                Title = Strings.LicenseServiceRegisterWindowTitle;

                checkEvaluation.Visibility = Visibility.Collapsed;
                descriptionLabel.Visibility = Visibility.Visible;
                dallatiaWarning.Visibility = Visibility.Collapsed;
                registerInstruction.Visibility = Visibility.Collapsed;
                spaceRow.Height = new GridLength(0);
            }
            else
            {
                // Hide the service centre ID row if this is not the service licensing method
                serviceIDRow.Height = new GridLength(0);
                registerButton.IsEnabled = true;
                Title = Strings.LicenseRegisterWindowTitle;


                // For these error codes, a zero code or a licence error, the evaluation flag is
                // set and saved at once, which disables the evaluation checkbox below. Nothing in
                // this window clears the flag again.
                if ((this.activationKey.ErrCode == 37) || (this.activationKey.ErrCode == 42) || (this.activationKey.ErrCode == 0) || (this.activationKey.ErrType == KeyCheck.TErrType.KeyCheckLicenceError))
                {
                    Settings.Default.EvaluationTickBox = true;
                    Settings.Default.Save();
                }

                if (Settings.Default.EvaluationTickBox)
                {
                    // If the user has previously requested an evaluation key, don't allow them to try again.
                    checkEvaluation.IsChecked = false;
                    checkEvaluation.IsEnabled = false;
                }
                else
                {
                    checkEvaluation.IsEnabled = true;
                }

                // Check if the application type should display the evaluation request checkbox
                if (Branding.showEvaluationRequestBox == false)
                {
                    // If the checkbox is hidden, ensure to not automatically issue an evaluation key
                    checkEvaluation.IsChecked = false;
                    checkEvaluation.Visibility = Visibility.Collapsed;
                }

                // Check if the branding requires the special unlicense warning instead of the description
                if (Branding.showSpecialUnlicenseWarning)
                {
                    descriptionLabel.Visibility = Visibility.Collapsed;
                    dallatiaWarning.Visibility = Visibility.Visible;
                    registerInstruction.Visibility = Visibility.Visible;
                    spaceRow.Height = new GridLength(0);
                }
                else
                {
                    descriptionLabel.Visibility = Visibility.Visible;
                    dallatiaWarning.Visibility = Visibility.Collapsed;
                    registerInstruction.Visibility = Visibility.Collapsed;
                    spaceRow.Height = new GridLength(35);
                }

                registerFileLink.Text = Strings.BadgeRegisterMethodLabel;
            }

            // Runs after the layout choices above and before the handlers are attached. It may
            // regenerate the licence when the registration ID is empty, and it fills the read-only
            // ID box.
            this.OnShow();

            this.registerButton.Click += this.OnRegisterButtonClick;
            this.cancelButton.Click += this.OnCancelButtonClick;
            registerFile.MouseLeftButtonUp += this.RegisterFileClick;

            this.serviceIdTextBox.TextChanged += this.OnServiceCentreIdChanged;
        }

        /// <summary>
        /// OnShow method
        /// </summary>
        private void OnShow()
        {
            if (this.serviceLicense)
            {
                descriptionLabel.Text = string.Format(Strings.ServiceLicensingInfo, BrandingStrings.fullCompanyName, BrandingStrings.applicationName);
            }
            else
            {
                string descriptionText = string.Format(Strings.LicensingInfo1, BrandingStrings.applicationName, BrandingStrings.companyName, BrandingStrings.fullCompanyName);

                // Check if the application type should display the evaluation request checkbox
                if (Branding.showEvaluationRequestBox)
                {
                    descriptionText += string.Format(Strings.LicensingInfo2, BrandingStrings.applicationName);
                }

                descriptionText += Strings.LicensingInfo3;

                descriptionLabel.Text = descriptionText;
            }

            // The comparison is against an empty string only, so a null ID does not trigger
            // regeneration.
            if (this.activationKey.RegistrationID == string.Empty)
            {
                // If there is no registration ID, regenerate the license
                this.activationKey.RemakeLicense();
            }

            this.idTextBox.Text = this.activationKey.RegistrationID;
        }

        /// <summary>
        /// OnClose method
        /// </summary>
        /// <param name="sender">
        /// The sender parameter.
        /// </param>
        /// <param name="eventArguments">
        /// The event Arguments parameter.
        /// </param>
        private void OnClose(object sender, RoutedEventArgs eventArguments)
        {
            this.Close();
        }

        /// <summary>
        /// RegisterFileClick method
        /// </summary>
        /// <param name="sender">
        /// The sender parameter.
        /// </param>
        /// <param name="eventArguments">
        /// The event Arguments parameter.
        /// </param>
        private void RegisterFileClick(object sender, RoutedEventArgs eventArguments)
        {
            try
            {
                // Writes the embedded guide under the working directory on every click, then opens
                // it. Failures are shown as an error message.
                string path = Path.Combine(Directory.GetCurrentDirectory() + "\\Resources\\Branding Resources\\", "register.pdf");
                File.WriteAllBytes(path, Properties.Resources.register);
                
                System.Diagnostics.Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                MainWindow.ShowErrorMessage(e.Message, string.Empty, null);
            }
        }

        /// <summary>
        /// OnRegisterButtonClick method
        /// </summary>
        /// <param name="sender">
        /// The sender parameter.
        /// </param>
        /// <param name="eventArguments">
        /// The event Arguments parameter.
        /// </param>
        private void OnRegisterButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Any exception, such as an ID shorter than ten characters or a failed launch, is
            // swallowed, and the click then does nothing visible.
            try
            {
                if (this.serviceLicense)
                {
                    // Service licensing may require a longer key. This will result in a different validation string.
                    this.activationKey.GetRegID(32768);

                    // Check the 10th letter - register ID - to set evaluation or full software mode
                    byte the10thLetter = Convert.ToByte(this.activationKey.RegistrationID.Substring(9, 1)[0]);

                    // RegistrationID is read after each GetRegID call, so this first ID belongs to
                    // 32768 and the next to 0. The key is left in the state set by the last call.
                    the10thLetter = this.EncodeRegisterID(false, the10thLetter);

                    // Inserting at index 10 puts the encoded copy right after the original tenth
                    // character, so the sent ID is one character longer than RegistrationID.
                    string fileRegID = this.activationKey.RegistrationID.Insert(10, Convert.ToString(Convert.ToChar(the10thLetter)));

                    this.activationKey.GetRegID(0);
                    // Check the 10th letter - register ID - to set evaluation or full software mode
                    the10thLetter = Convert.ToByte(this.activationKey.RegistrationID.Substring(9, 1)[0]);

                    the10thLetter = this.EncodeRegisterID(false, the10thLetter);

                    string validationString = this.activationKey.RegistrationID.Insert(10, Convert.ToString(Convert.ToChar(the10thLetter)));

                    // The URL ends with the validation ID, then "+", then the file ID.
                    Process.Start(new ProcessStartInfo(Branding.serviceRegistrationUrl + validationString + "+" + fileRegID) { UseShellExecute = true });
                }
                else
                {
                    // Attachment is the registration ID, to request a standard license.
                    string attachment = string.Empty;

                    // Check the 10th letter - register ID - to set evaluation or full software mode
                    byte the10thLetter = Convert.ToByte(this.activationKey.RegistrationID.Substring(9, 1)[0]);

                    // Comparing with true treats a null checkbox state as a full-licence request.
                    the10thLetter = this.EncodeRegisterID(checkEvaluation.IsChecked == true, the10thLetter);

                    attachment = this.activationKey.RegistrationID.Insert(10, Convert.ToString(Convert.ToChar(the10thLetter)));

                    Process.Start(new ProcessStartInfo(Branding.registrationUrl + attachment) { UseShellExecute = true });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// OnCancelButtonClick method
        /// </summary>
        /// <param name="sender">
        /// The sender parameter.
        /// </param>
        /// <param name="eventArguments">
        /// The event Arguments parameter.
        /// </param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            this.OnClose(sender, eventArguments);
        }

        /// <summary>
        /// Encodes the 10th character in the registration ID, to request evaluation OR full software keys.
        /// </summary>
        /// <param name="isEvaluation">If false, it is a full software license, otherwise it is an evaluation license</param>
        /// <param name="the10thLetter">The character to encode.</param>
        /// <returns>A byte for the encoded 10th character.</returns>
        private byte EncodeRegisterID(bool isEvaluation, byte the10thLetter)
        {
            // Parity marks the request: odd for evaluation, even for full. The wrap steps subtract
            // 42 or add 8, both even, so the parity survives. For a digit or uppercase letter, the
            // result is also a digit or uppercase letter. Examples: evaluation 'A' 65+7=72, even,
            // becomes 73 'I'. Full 'A' 65+3=68 'D' is kept. Full 'Z' 90+3=93 becomes 94, then 52
            // '4'.
            if (isEvaluation)
            {
                // Check for evaluation key, change 10th digit to odd...
                the10thLetter = Convert.ToByte(the10thLetter + 7);

                if ((the10thLetter % 2) == 0)
                {
                    // If the character is even in case of an evaluation license, generate an odd character instead
                    the10thLetter = Convert.ToByte(the10thLetter + 1);
                }

                if (the10thLetter > 90)
                {
                    // Handle the case of passing 'Z'
                    the10thLetter = Convert.ToByte(the10thLetter - 42);
                }
                else if ((the10thLetter > 57) && (the10thLetter < 65))
                {
                    // Handle the case of just passing '9'
                    the10thLetter = Convert.ToByte(the10thLetter + 8);
                }
            }
            else
            {
                // Full key, change 10th digit to even...
                the10thLetter = Convert.ToByte(the10thLetter + 3);

                if ((the10thLetter % 2) == 1)
                {
                    // If the character is odd in case of a full key, generate an even character instead
                    the10thLetter = Convert.ToByte(the10thLetter + 1);
                }

                if (the10thLetter > 90)
                {
                    // Handle the case of passing 'Z'
                    the10thLetter = Convert.ToByte(the10thLetter - 42);
                }
                else if ((the10thLetter > 57) && (the10thLetter < 65))
                {
                    // Handle the case of just passing '9'
                    the10thLetter = Convert.ToByte(the10thLetter + 8);
                }
            }

            return the10thLetter;
        }

        // Service center related
        private void OnServiceCentreIdChanged(object sender, RoutedEventArgs eventArguments)
        {
            try
            {
                // Disabled first, so a length other than six, a wrong sum or an exception all
                // leave Register off.
                this.registerButton.IsEnabled = false;

                string serviceCentreId = this.serviceIdTextBox.Text;

                int[] serviceIdInt = new int[6];

                if (serviceCentreId.Length == 6)
                {
                    for (int i = 0; i < serviceCentreId.Length; i++)
                    {
                        // Subtracting 48 maps '0'–'9' to 0–9. Other characters give other values
                        // and are rejected only if the sum misses. Example: "999400" sums to 31
                        // and enables Register.
                        serviceIdInt[i] = Convert.ToInt16(serviceCentreId[i]) - 48;
                    }

                    // Check if the sum of all the digits is valid
                    int sumOfIdDigits = 0;

                    foreach (int serviceIdDigit in serviceIdInt)
                    {
                        sumOfIdDigits += serviceIdDigit;
                    }

                    if (sumOfIdDigits == 31)
                    {
                        this.registerButton.IsEnabled = true;
                    }
                }
            }
            catch
            {
                this.registerButton.IsEnabled = false;
            }
        }
    }
}
