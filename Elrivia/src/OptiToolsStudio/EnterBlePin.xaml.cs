/*
 * Dialog that collects a BLE PIN in one of three PinConfig modes. In Entering mode it only records
 * a typed PIN of four to six digits, zero-padded to six, for the caller to read from PinCode. In
 * Changing and Creating modes it needs exactly six digits and rejects an all-zero PIN. It then
 * sends the PIN to the selected drive with SetBLEPinCode, shows the returned message and
 * disconnects the BLE device on success. Input filtering, text validation and the Enter key
 * together decide when Connect can run.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Elrivia.OptiToolsStudio.Comms_Setting;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio {
    public partial class EnterBlePin : Window
    {
        #region Fields

        private readonly Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
        private readonly DriveSystemView driveSystem;
        private readonly PinConfig pinConf;

        #endregion

        #region Properties

        public string PinCode { get; private set; } = "";

        #endregion

        #region Constructors

        public EnterBlePin(string deviceName, PinConfig config, DriveSystemView dsv)
        {
            pinConf = config;
            driveSystem = dsv;
            InitializeComponent();
            // Stays disabled until OnTextChanged accepts the text.
            ConnectBtn.IsEnabled = false;
            switch (config)
            {
                case PinConfig.Entering:
                    HelpImage.Visibility = Visibility.Visible;
                    MessageText.Text = string.Format(Strings.EnterPinCode, BrandingStrings.applicationName ,deviceName.Trim(), BrandingStrings.optiStickBLEMenuName);
                    break;

                case PinConfig.Changing:
                    Title = Strings.ChangePINCodeTitle;
                    MessageText.Text = string.Format(Strings.ChangingPinCode, BrandingStrings.optiStickBLEMenuName);
                    break;

                case PinConfig.Creating:
                    Title = Strings.CreatePINCodeTitle;
                    MessageText.Text = string.Format(Strings.CreatePinCodeMsg, BrandingStrings.optiStickBLEMenuName);
                    break;


                default:
                    throw new ArgumentOutOfRangeException("config", config, null);
            }
        }
        #endregion

        #region Methods

        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            Connect();
        }

        private void Connect()
        {
            ConnectBtn.IsEnabled = CancelBtn.IsEnabled = false;
            var waitCursor = new WaitCursor();
            switch (pinConf)
            {
                case PinConfig.Entering:
                    // Relies on OnTextChanged having accepted 4 to 6 digits, so Parse succeeds. D6
                    // pads with zeros, e.g. 1234 becomes 001234.
                    PinCode = $"{int.Parse(PinCodeTextBox.Text):D6}";
                    break;
                case PinConfig.Changing:
                case PinConfig.Creating: //set new pin
                    // These early returns leave the dialog open with its buttons re-enabled, so
                    // the user can edit the PIN.
                    if (string.IsNullOrEmpty(PinCodeTextBox.Text))
                    {
                        waitCursor.Dispose();
                        ConnectBtn.IsEnabled = CancelBtn.IsEnabled = true;
                        return;
                    }
                    if (!int.TryParse(PinCodeTextBox.Text.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var newPin))
                    {
                        waitCursor.Dispose();
                        ConnectBtn.IsEnabled = CancelBtn.IsEnabled = true;
                        return;
                    }
                    if (newPin == 0)
                    {
                        waitCursor.Dispose();
                        ConnectBtn.IsEnabled = CancelBtn.IsEnabled = true;
                        return;
                    }
                    // The returned message is shown in either outcome. Only success sets PinCode
                    // and DialogResult and drops the BLE connection.
                    string message = driveSystem.SelectedDrive.Drive.SetBLEPinCode(newPin, true, out var commsError);
                    if(commsError)
                    {
                        waitCursor.Dispose();
                        MainWindow.ShowErrorMessage(message, "", this);
                    }
                    else
                    {
                        PinCode = newPin.ToString("D6");
                        waitCursor.Dispose();
                        MainWindow.ShowInformationMessage(message, "", this);
                        DialogResult = true;
                        driveSystem.BLEDisconnectDevice();
                    }                    
                    break;
                default:
                    waitCursor.Dispose();
                    throw new ArgumentOutOfRangeException();
            }
            // Reached after both the error and the success branch, so a comms error still closes
            // the dialog with DialogResult unset.
            ConnectBtn.IsEnabled = CancelBtn.IsEnabled = true;
            waitCursor.Dispose();
            Close();
        }
        #endregion

        #region Event Handlers

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // PinCode becomes null and DialogResult is left unset.
            PinCode = null;
            Close();
        }

        private void PinCodeTextBox_OnPreviewTextInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            
            // The regex matches any run of non-digits, so any input containing one is rejected.
            // Digit input is also rejected once six characters are present. Example: typing 7 into
            // 123456 is blocked.
            bool matches = regex.IsMatch(e.Text);
            e.Handled = matches;
            if (!matches)
            {
                e.Handled = PinCodeTextBox.Text.Length >= 6;
            }
        }

        private void PinCodeTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            // && binds tighter than ||, so six characters always qualify and four or five only in
            // Entering mode. New PINs therefore need exactly six digits.
            if (PinCodeTextBox.Text.Length == 6 || (PinCodeTextBox.Text.Length >= 4 ) && pinConf == PinConfig.Entering)
            {
                // NumberStyles.None accepts only digits, with no sign or spaces. Text that fails
                // is cleared, which raises TextChanged again with empty text.
                if (int.TryParse(PinCodeTextBox.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var pin))
                {

                    switch (pinConf)
                    {
                        case PinConfig.Changing:
                        case PinConfig.Creating: //set new pin
                            // A new PIN of all zeros, such as 000000, parses to 0 and is cleared
                            // instead of enabling Connect.
                            if(pin != 000000)
                            {
                                ConnectBtn.IsEnabled = true;
                                return;
                            }
                            else
                            {
                                PinCodeTextBox.Text = string.Empty;
                            }
                            break;
                        case PinConfig.Entering:
                            ConnectBtn.IsEnabled = true;
                            return;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    PinCodeTextBox.Text = String.Empty;
                }
            }
            // Text that was too short, cleared or rejected always ends with Connect disabled.
            ConnectBtn.IsEnabled = false;
        }

        private void HelpImage_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.ShowInformationMessage(string.Format(Strings.forgotPinHelp, BrandingStrings.optiStickBLEMenuName));
        }

        private void EnterBlePin_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            
            // Return is always swallowed, and Connect only runs when the button is enabled, so
            // Enter cannot bypass the text checks.
            e.Handled = true;
            if (ConnectBtn.IsEnabled)
            {
                Connect();
            }
        }

        #endregion
    }
}
