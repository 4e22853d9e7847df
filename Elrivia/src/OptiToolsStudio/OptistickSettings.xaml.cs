/*
 * Shows settings for a BLE-connected optistick: its name, firmware versions, serial number and
 * supported features. It also lets the user rename the stick and create, change or erase its
 * pairing key. The constructor reads the stick's version information once. If none comes back, the
 * firmware and feature groups are collapsed and the name box is not filled from the device. Input
 * to the name box is filtered twice, in the preview-input handler and the text-changed handler,
 * using a regex for characters outside printable ASCII and the DriveComms length limit. A
 * successful rename or pairing-key dialog closes the window.
 */
using DriveSupport;
using static DriveSupport.DriveFirmwareUpdater;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Elrivia.OptiToolsStudio
{
    internal partial class OptistickSettings
    {
        private readonly DriveSystemView driveSystem;
        /// <summary>
        /// The class [^ -~] covers every character outside space through tilde, the printable ASCII
        /// range. A match therefore means the text holds a disallowed character.
        /// </summary>
        private readonly Regex regex = new Regex("[^ -~]+");

        public OptistickSettings(DriveSystemView driveSystem)
        {
            this.driveSystem = driveSystem;

            InitializeComponent();
            SetupStaticText();
            // Pairing status is looked up by the device's full name. The same flag hides both
            // pairing-key buttons and, further on, sets the remote-unlock label.
            var pairingrequired = Comms_Setting.CommsSettingsHelper.IsPairingRequired(this.driveSystem.BluetoothLowEnergy.FullName);
            EnterNewPairingKeyButton.Visibility = App.BoolToVisibility(pairingrequired);
            ErasePairingKeyButton.Visibility = App.BoolToVisibility(pairingrequired);

            OptistickSmartInfo info;
            // A null info means the version could not be read. The window then shows only its
            // static parts.
            this.driveSystem.ReadOptistickSmartFullVersion(out info);
            if (info != null)
            {
                SetupLabelsWithOptistickData(info, pairingrequired);
            }
            else
            {
                FirmwareGroupBox.Visibility = Visibility.Collapsed;
                SupportedFeaturesGroupBox.Visibility = Visibility.Collapsed;
            }
        }

        private void SetupLabelsWithOptistickData(OptistickSmartInfo info, bool isPairingSupported)
        {
            CheckOptistickIsUpToDate(info);

            OptistickNameLabel.Text = driveSystem.BluetoothLowEnergy.Name?.Trim() ?? "";
            OptistickNameLabel.Tag = OptistickNameLabel.Text;

            // Application and bootloader versions share one formatter, so both show the same
            // layout.
            OptistickAppVersionNumbers.Text = GetVersionString(info.AppVersion, info.AppRevision, info.AppSvn);

            OptistickPblVersionNumbers.Text = GetVersionString(info.PblVersion, info.PblRevision, info.PblSvn);

            var enableSettings = driveSystem.CheckOptistickEnabledFeatures();
            SetupSupportedLabels(RemoteUnlockSupportedStatus, isPairingSupported);
            // Forced pairing is shown as Required when the app SVN is above 238 or security is
            // enabled. For example, SVN 238 with security off shows Optional, and SVN 239 shows
            // Required.
            SetupRequiredLabels(ForcedPairingkSupportedStatus, (info.AppSvn > 238) || (enableSettings.IsSecurityEnabled));

            SetupSupportedLabels(EraseSupportedStatus, enableSettings.IsEraseSupported);
            SetupSupportedLabels(DriveFirmwareUpgradeStatus, enableSettings.IsDriveFirmwareUpgradeSupported);

            // The serial-number line is hidden when the serial is null or empty. Its text is still
            // set, with just the label and a space.
            var serialNumberSupport = !string.IsNullOrEmpty(info.SerialNumber);
            SerialNumberTextBlock.Visibility = App.BoolToVisibility(serialNumberSupport);
            SerialNumberTextBlock.Text = OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_serialNumber + " " + info.SerialNumber;
        }

        private void CheckOptistickIsUpToDate(OptistickSmartInfo info)
        {
            string versionString;
            // The update icon appears whenever the stick is not up to date. The release-notes
            // click handler and the extra tooltip line are added only when a version string came
            // back and the main window is a MainWindow.
            var optistickUpToDate = driveSystem.IsOptistickUpToDate(info, out versionString);
            UpdateIcon.Visibility = App.BoolToVisibility(!optistickUpToDate);

            if (!optistickUpToDate && !string.IsNullOrEmpty(versionString))
            {
                var win = System.Windows.Application.Current.MainWindow as MainWindow;
                if (win != null)
                {
                    // Attached once, because this method runs only from the constructor.
                    UpdateIcon.MouseLeftButtonUp += delegate { win.ShowReleaseNotes(versionString); };
                    // Appends to whatever tooltip the icon already has.
                    UpdateIcon.ToolTip += "\r\n" + OptiToolsStudio.Resources.StringResources.Strings.OptistickSmartSettingsUpdateAvailableReleaseNotes;
                }
            }
        }

        /// <summary>
        /// The version is stored in hundredths. For example, version 123, revision 45 and SVN 7
        /// give "V1.23 R0045 S007". The decimal separator follows the current culture.
        /// </summary>
        private string GetVersionString(ushort version, ushort revision, ushort svn)
        {
            var versionParsed = ((float)version) / 100;
            return string.Format("V{0:F2} R{1:D4} S{2:D3}", versionParsed, revision, svn);
        }

        private void SetupStaticText()
        {
            Title = string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptistickSmartSettingsTitle, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
            ChangeOptistickSmartNameButton.ToolTip = string.Format(OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName) 
                + "\r\n" + string.Format(OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickNameInfo, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
            EnterNewPairingKeyButton.ToolTip = string.Format(OptiToolsStudio.Resources.StringResources.Strings.changePairingKeyToolTip, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
            ErasePairingKeyButton.ToolTip = string.Format(OptiToolsStudio.Resources.StringResources.Strings.erasePinCodeToolTip, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);

            OptistickNameGroupBox.Header = string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptistickSmartSettingsName, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
            SupportedFeaturesGroupBox.Header = string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_SupportedFeaturesHeader, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);

            EraseSupportText.Text = string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_EraseSupportedText, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
            DriveFirmwareUpgradeText.Text = string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_DriveFirmwareUpgradeText, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
        }

        private static void SetupRequiredLabels(TextBlock label, bool isRequired)
        {
            label.Text = isRequired ? OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_Required : OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_Optional;
            // Required shows in green and Optional in dark orange. Supported and not-supported
            // labels below use green and red instead.
            label.Foreground = isRequired ? Brushes.Green : Brushes.DarkOrange;
        }

        private static void SetupSupportedLabels(TextBlock label, bool isSupported)
        {
            label.Text = isSupported ? OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_Supported : OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_NotSupported;
            label.Foreground = isSupported ? Brushes.Green : Brushes.Red;
        }

        private void ChangeOptistickSmartNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Renaming first needs a Yes. Blank names are refused, and then each result code is
            // mapped to its own message.
            var result = MainWindow.ShowQuestionMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptistickSettings_changeNamePormpt, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName), "", Notification.NotificationButtons.YesNo);
            if (result != MessageBoxResult.Yes)
                return;

            var errorMessagePrefix = string.Format(OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName_failed_Generic, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName);
            if (string.IsNullOrEmpty(OptistickNameLabel.Text.Trim()))
            {
                // A whitespace-only name is trimmed to empty here, and the change handler then
                // disables the rename button.
                OptistickNameLabel.Text = OptistickNameLabel.Text.Trim();
                MainWindow.ShowErrorMessage(errorMessagePrefix + OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName_failed_MustHaveAName, "", this);
                return;
            }

            // The name is sent as typed. Only emptiness is checked after trimming, so leading and
            // trailing spaces are kept.
            switch (driveSystem.ChangeOptistickSmartName(OptistickNameLabel.Text))
            {
                case ChangeOptistickNameErrorCode.Success:
                    // On success the BLE link is dropped before the confirmation is shown and the
                    // window closes.
                    driveSystem.BLEDisconnectDevice();
                    MainWindow.ShowInformationMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName_Success, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName), "", this);
                    Close();
                    break;
                case ChangeOptistickNameErrorCode.OptiStickNameTooLong:
                    MainWindow.ShowErrorMessage(errorMessagePrefix + OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName_failed_NameTooLong, "", this);
                    break;
                case ChangeOptistickNameErrorCode.ConnectionNotActive:
                    MainWindow.ShowErrorMessage(errorMessagePrefix + OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName_failed_NoBleConnection, "", this);
                    break;
                case ChangeOptistickNameErrorCode.OptistickSecurityEnabled:
                    MainWindow.ShowErrorMessage(errorMessagePrefix + string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptionOptistickLocked, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEName), "", this);
                    break;
                case ChangeOptistickNameErrorCode.OptistickRejectedData:
                // These four codes show the generic prefix with no extra detail.
                case ChangeOptistickNameErrorCode.NotConnected:
                case ChangeOptistickNameErrorCode.OptistickResponseTimeOut:
                case ChangeOptistickNameErrorCode.OptistickTransmissionError:
                    MainWindow.ShowErrorMessage(errorMessagePrefix, "", this);
                    break;
                default:
                    MainWindow.ShowErrorMessage(errorMessagePrefix + OptiToolsStudio.Resources.StringResources.Strings.ChangeOptistickName_failed_Unknown, "", this);
                    break;
            }
        }

        private void EnterNewPairingKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The pin dialog opens in Creating mode unless pairing is already required, in which
            // case it opens in Changing mode.
            PinConfig pinConfig = PinConfig.Creating;
            if (Comms_Setting.CommsSettingsHelper.IsPairingRequired(driveSystem.BluetoothLowEnergy.FullName))
                pinConfig = PinConfig.Changing;

            EnterBlePin enterBlePin = new EnterBlePin(driveSystem.BluetoothLowEnergy.Name, pinConfig, driveSystem);
            enterBlePin.Owner = this;
            var result = enterBlePin.ShowDialog();
            // The window closes only when the pin dialog reports success. Cancelling it leaves
            // this window open.
            if (result == true)
            {
                Close();
            }
        }

        private void ErasePairingKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Pairing status is checked again at click time. With no pairing key set, an error is
            // shown and no erase dialog opens.
            if (!Comms_Setting.CommsSettingsHelper.IsPairingRequired(driveSystem.BluetoothLowEnergy.FullName))
            {
                MainWindow.ShowErrorMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.noPinCodeError, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName));
                return;
            }

            var result = new ErasePinCode(driveSystem) { Owner = this }.ShowDialog();
            if (result == true)
            {
                Close();
            }
        }

        private void OptstickNameLabel_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text containing a disallowed character is blocked. Otherwise input is blocked
            // once the box already holds the maximum number of characters.
            var match = regex.IsMatch(e.Text);
            e.Handled = match;
            if (!match)
            {
                e.Handled = OptistickNameLabel.Text.Length >= DriveComms.MaxOptistickSmartNameLength;
            }
        }

        private void OptiStickNameLabel_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs for pasted text as well, which PreviewTextInput does not see. Setting Text
            // inside this handler raises it again, so the last pass checks the shortened text.
            var match = regex.IsMatch(OptistickNameLabel.Text);
            if (OptistickNameLabel.Text.Length > DriveComms.MaxOptistickSmartNameLength)
            {
                // Over-long text is first trimmed of surrounding whitespace. If it is still too
                // long, it is cut to the maximum length below.
                OptistickNameLabel.Text = OptistickNameLabel.Text.Trim();
            }

            // Skips the button update if the event fires before the button has been created.
            if (ChangeOptistickSmartNameButton != null)
            {
                if (OptistickNameLabel.Text.Length > DriveComms.MaxOptistickSmartNameLength)
                {
                    OptistickNameLabel.Text = OptistickNameLabel.Text.Substring(0, DriveComms.MaxOptistickSmartNameLength);
                }
                // The rename button is enabled only for non-empty text within the length limit
                // that contains no disallowed character.
                this.ChangeOptistickSmartNameButton.IsEnabled = !string.IsNullOrEmpty(this.OptistickNameLabel.Text)
                    && OptistickNameLabel.Text.Length <= DriveComms.MaxOptistickSmartNameLength && !match;
            }
        }
    }
}
