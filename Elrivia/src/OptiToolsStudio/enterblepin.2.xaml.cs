/*
 * Collects a numeric Bluetooth PIN of up to six digits in one of three modes fixed by PinConfig at
 * construction. In Entering mode it only stores the typed code, zero-padded to six digits, in
 * PinCode for the caller. In Changing and Creating modes it sends the value to the selected drive
 * through SetBLEPinCode and shows the returned message. Input filtering and the text-changed
 * handler keep the Connect button disabled until the text is acceptable, Return takes the same
 * path as the button, and Cancel leaves PinCode null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Globalization;
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for EnterBlePin.xaml
    /// </summary>
    public partial class EnterBlePin : Window
    {
        /// <summary>
        /// Used only in Changing and Creating mode, to reach the selected drive that receives the
        /// new code.
        /// </summary>
        private readonly DriveSystemView driveSystem;
        
        /// <summary>
        /// Chooses the prompt text, the length rule in the text-changed check and the branch taken
        /// in Connect.
        /// </summary>
        private readonly PinConfig pinConf;
        
        /// <summary>
        /// Regex for allowed characters
        /// </summary>
        private readonly Regex regex = new Regex("[^0-9]+");

        /// <summary>
        /// Starts empty, becomes a six-digit string when a code is accepted, and becomes null on
        /// Cancel.
        /// </summary>
        public string PinCode { get; private set; } = ""; 

        public EnterBlePin(string deviceName, PinConfig config, DriveSystemView dsv)
        {
            pinConf = config;
            driveSystem = dsv;
            InitializeComponent();
            
            // Stays disabled until PinCodeTextBox_OnTextChanged accepts the text.
            ConnectBtn.IsEnabled = false;
            
            switch (config)
            {
                case PinConfig.Entering:
                    // Only Entering mode shows the help image, and it keeps the window's default
                    // title.
                    HelpImage.Visibility = Visibility.Visible;
                    MessageText.Text = String.Format(Strings.EnterPinCode, BrandingStrings.applicationName, deviceName.Trim(), BrandingStrings.optiStickBLEMenuName);
                    break;
                
                case PinConfig.Changing:
                    Title = Strings.ChangePINCodeTitle;
                    MessageText.Text = String.Format(Strings.ChangingPinCode, BrandingStrings.optiStickBLEMenuName);
                    break;
                
                case PinConfig.Creating:
                    Title = Strings.CreatePINCodeTitle;
                    MessageText.Text = String.Format(Strings.CreatePinCodeMsg, BrandingStrings.optiStickBLEMenuName);
                    break;
               
                default:
                    throw new ArgumentOutOfRangeException(nameof(config), config, null);
            }
        }


        #region EventHandles

        /// <summary>
        /// Connect button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            Connect();
        }

        #endregion EventHandles


        #region PrivateMethods

        private void Connect()
        {
            // Both buttons are disabled while the drive call runs, and every early return below
            // enables them again.
            CancelBtn.IsEnabled = ConnectBtn.IsEnabled = false;
            var wc = new WaitCursor();

            switch (pinConf)
            {
                case PinConfig.Entering:
                    // Relies on the text-changed check having accepted four to six digits, for
                    // example "1234" becomes "001234".
                    PinCode = $"{int.Parse(PinCodeTextBox.Text):D6}";
                    break;
                
                case PinConfig.Changing:
                case PinConfig.Creating:
                    // Empty, unparsable or zero input leaves the dialog open with its buttons
                    // enabled again.
                    if (string.IsNullOrEmpty(PinCodeTextBox.Text))
                    {
                        wc.Dispose();
                        CancelBtn.IsEnabled = ConnectBtn.IsEnabled = true;
                        return;
                    }
                    if (!int.TryParse(PinCodeTextBox.Text.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var intValue))
                    {
                        wc.Dispose(); 
                        CancelBtn.IsEnabled = ConnectBtn.IsEnabled = true;
                        return;
                    }

                    // Zero is refused here because the erase dialog sends 0 through the same call.
                    if (intValue == 0)
                    {
                        wc.Dispose();
                        CancelBtn.IsEnabled = ConnectBtn.IsEnabled = true;
                        return;
                    }
                   
                    var message = driveSystem.SelectedDrive.Drive.SetBLEPinCode(intValue, true, out var isError);

                    // On error the message is shown and the dialog still closes, but without
                    // DialogResult true and with PinCode unchanged.
                    if (isError)
                    {
                        wc.Dispose();
                        MainWindow.ShowErrorMessage(message, "");
                        break;
                    }
                    // For example 42 is stored as "000042".
                    PinCode = $"{intValue:D6}";
                    wc.Dispose();
                    MainWindow.ShowInformationMessage(message, "");
                    DialogResult = true;
                    break;
                
                default:
                    wc.Dispose();
                    throw new ArgumentOutOfRangeException();
            }
            // Reached by Entering mode and by both outcomes of Changing and Creating, so each of
            // these closes the dialog.
            CancelBtn.IsEnabled = ConnectBtn.IsEnabled = true;
            wc.Dispose();
            Close();
        }

        /// <summary>
        /// Cancel button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Null lets the caller tell a cancel apart from the initial empty value.
            PinCode = null;
            Close();
        }
        

        /// <summary>
        /// Ensures that only numeric values are accepted in the text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinCodeTextBox_OnPreviewTextInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The regex matches any run of non-digits, so text containing one is rejected;
            // otherwise input is refused once six characters are present.
            e.Handled = regex.IsMatch(e.Text);
            if (e.Handled) return;
            e.Handled = PinCodeTextBox.Text.Length >= 6;
        }


        /// <summary>
        /// Text Box has changed - enable or disable the connect button based
        /// on the state of the contents of the text box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinCodeTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Entering accepts four to six characters, while Changing and Creating need exactly
            // six.
            if (PinCodeTextBox.Text.Length == 6 || (  PinCodeTextBox.Text.Length >= 4 && pinConf == PinConfig.Entering ))
             {
                 // NumberStyles.None allows digits only, with no sign or surrounding whitespace.
                 if (int.TryParse(PinCodeTextBox.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var intValue))
                 {
                     switch (pinConf)
                     {
                         case PinConfig.Entering:
                             ConnectBtn.IsEnabled = true;
                             return;
                             
                         case PinConfig.Changing:
                         case PinConfig.Creating:
                             if (intValue != 0)
                             {
                                 ConnectBtn.IsEnabled = true;
                                 return;
                             }
                             // Clearing the text raises this handler again with empty text, which
                             // disables the button, for example after "000000" in Creating mode.
                             PinCodeTextBox.Text = string.Empty;
                             break;
                             
                         default:
                             throw new ArgumentOutOfRangeException();
                     }
                 }
                 else
                 {
                     PinCodeTextBox.Text = string.Empty;
                 }
             }

            // Reached whenever the text is too short, unparsable or zero.
            ConnectBtn.IsEnabled = false;
            }
            
        private void HelpImage_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.ShowInformationMessage(String.Format(Strings.forgotPinHelp, BrandingStrings.optiStickBLEMenuName), "");
        }
        
        /// <summary>
        /// Allows the return key to connect enabling the keypad to be used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnterBlePin_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If Connect is disabled, Return is still marked handled but nothing happens.
            if (e.Key != Key.Return) return;
            
            e.Handled = true;
            if (ConnectBtn.IsEnabled) Connect(); 
        }
        #endregion PrivateMethods
    }
}
