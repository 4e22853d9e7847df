/*
 * Lets the user either erase chosen parameter sets from an optistick or format it, then sends that
 * request over BLE or NFC. The radio buttons set cmdSelection and the check boxes copy their
 * states into the four bool fields, and both then call SetupGuiState so that OK is enabled only
 * for a usable choice. OkButton_OnClick reads the same fields: on BLE it packs them into a ushort
 * through GetCommandValue, and on NFC it passes the four flags directly. The window is disabled
 * while a request runs and is enabled again on every path that does not close it.
 */
using DriveSupport;
using System;
using System.Windows;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for OptistickEraseParameters.xaml
    /// </summary>
    internal partial class OptistickEraseParameters
    {
        #region Private Enumerations

        /// <summary>
        /// The chosen command. NoneSelected is the state when a checked radio button has a name
        /// that the handler does not recognise.
        /// </summary>
        private enum CommandSelectionEnum
        {
            Erase,
            Format,
            NoneSelected
        }

        #endregion

        #region Private Fields

        private CommandSelectionEnum cmdSelection;
        private readonly DriveSystemView driveSystem;
        private readonly bool isBle;
        /// <summary>
        /// These flags mirror the check boxes and are refreshed together in CheckButton_OnChecked.
        /// They start false, so in Erase mode OK stays disabled until a box is ticked.
        /// </summary>
        private bool isEDriveCheckBox;
        private bool isPDriveCheckBox;
        private bool isPlcCheckBox;
        private bool isVDriveCheckBox;

        #endregion

        #region Internal Constructors

        internal OptistickEraseParameters(DriveSystemView dSystem, bool isBle)
        {
            driveSystem = dSystem;
            this.isBle = isBle;
            // InitializeComponent must run first because SetupStrings, SetupGuiState and
            // ConfigureGuiToBranding all use the named controls it creates.
            InitializeComponent();
            SetupStrings();

            // Erase is set after the controls are loaded, so any value that a Checked handler
            // wrote during loading is replaced.
            cmdSelection = CommandSelectionEnum.Erase;
            SetupGuiState();
            ConfigureGuiToBranding();
        }

        #endregion

        #region Private Methods

        private void SetupStrings()
        {
            Title = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmartTitle, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
            TitleText.Text = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_ToolTip, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
            OptistickSelectionGroup.Header = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_EraseGroupTitle, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
            FormatInfo.Text = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_FormatInfo, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);

            PDriveCheckBox.Content = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_EraseOptions, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.P2DriveNameInOptiStick);
            VDriveCheckBox.Content = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_EraseOptions, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.EcoDriveNameInOptiStick);
            EDriveCheckBox.Content = string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_EraseOptions, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.E2DriveNameInOptiStick);
        }

        /// <summary>
        /// Serves both radio buttons. Events from a button that is not checked are ignored, so only
        /// the newly checked button decides the selection.
        /// </summary>
        private void RadioButtonSelection_OnChecked(object sender, RoutedEventArgs e)
        {
            var selectBtn = sender as System.Windows.Controls.RadioButton;
            if (selectBtn == null || selectBtn.IsChecked != true)
                return;

            switch (selectBtn.Name)
            {
                case "FormatRadioButton":
                    cmdSelection = CommandSelectionEnum.Format;
                    break;
                case "EraseRadioButton":
                    cmdSelection = CommandSelectionEnum.Erase;
                    break;
                default:
                    cmdSelection = CommandSelectionEnum.NoneSelected;
                    break;
            }
            SetupGuiState();
        }

        private void SetupGuiState()
        {
            // Returns early while the group box or the OK button does not exist yet, for example
            // if a Checked event fires during InitializeComponent.
            if (OptistickSelectionGroup == null || OkButton == null)
                return;
            switch (cmdSelection)
            {
                case CommandSelectionEnum.Erase:
                    // Erase needs at least one ticked box. With all four flags false, OK is
                    // disabled.
                    OkButton.IsEnabled = (isEDriveCheckBox || isPDriveCheckBox || isVDriveCheckBox || isPlcCheckBox);
                    OptistickSelectionGroup.IsEnabled = true;
                    break;
                case CommandSelectionEnum.Format:
                    OkButton.IsEnabled = true;
                    // Format ignores the drive check boxes, so their group is disabled.
                    OptistickSelectionGroup.IsEnabled = false;
                    break;
                default:
                    // NoneSelected only disables OK and leaves the group's enabled state as it
                    // was.
                    OkButton.IsEnabled = false;
                    break;
            }
        }

        private void ConfigureGuiToBranding()
        {
            PlcCheckBox.Visibility = App.BoolToVisibility(Branding.enablePlcTool);
            VDriveCheckBox.Visibility = App.BoolToVisibility(Branding.IsEcoDriveSupported);
            PDriveCheckBox.Visibility = App.BoolToVisibility(Branding.IsP2DriveSupported);
            EDriveCheckBox.Visibility = App.BoolToVisibility(Branding.IsEDriveSupported);

            // Format can be chosen only over BLE. The NFC path in OkButton_OnClick has no format
            // request.
            FormatRadioButton.IsEnabled = isBle;
        }

        /// <summary>
        /// Re-reads all four boxes, whichever box raised the event. Hidden boxes stay unchecked and
        /// so add nothing.
        /// </summary>
        private void CheckButton_OnChecked(object sender, RoutedEventArgs e)
        {
            isEDriveCheckBox = EDriveCheckBox.IsChecked == true;
            isPDriveCheckBox = PDriveCheckBox.IsChecked == true;
            isVDriveCheckBox = VDriveCheckBox.IsChecked == true;
            isPlcCheckBox = PlcCheckBox.IsChecked == true;

            SetupGuiState();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Disables the window so that OK cannot be clicked again while the request is in
            // progress.
            IsEnabled = false;

            if (cmdSelection == CommandSelectionEnum.Format)
            {
                // Only Format asks for confirmation. Any answer other than Yes enables the window
                // again and sends nothing.
                var result = MainWindow.ShowQuestionMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_FormatQuestion, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName), "", Notification.NotificationButtons.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    IsEnabled = true;
                    return;
                }
            }

            try
            {
                bool internalRes;

                if (isBle)
                {
                    // The locked notice appears only when operations are not allowed and the stick
                    // reports itself locked. In that case the request below is not sent.
                    if (!driveSystem.SelectedDrive.Drive.DriveSupport.comms.IsOperationAllowed() && driveSystem.SelectedDrive.Drive.DriveSupport.BLEStickLocked())
                    {
                        MainWindow.ShowInformationMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.OptionOptistickLocked, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName), "", null);
                        IsEnabled = true;
                        return;
                    }

                    // One call covers both commands. The ushort from GetCommandValue tells the
                    // device whether to erase or to format.
                    internalRes = driveSystem.EraseParametersOrFormatOptistick(GetCommandValue());

                    // After any format request the BLE connection is dropped, whether or not the
                    // request reported success.
                    if (cmdSelection == CommandSelectionEnum.Format)
                        driveSystem.BLEDisconnectDevice();
                }
                else
                {
                    string msg;
                    // The NFC erase returns its own failure text through msg. That text is shown
                    // here instead of the generic failure message.
                    internalRes = driveSystem.EraseOptistickViaNfc(isEDriveCheckBox, isPDriveCheckBox, isVDriveCheckBox, isPlcCheckBox, out msg);
                    if (!internalRes)
                    {
                        MainWindow.ShowErrorMessage(msg);
                        IsEnabled = true;
                        return;
                    }
                }

                // Only the BLE path can reach this point with false, and it then falls through to
                // the generic failure message.
                if (internalRes)
                {
                    MainWindow.ShowInformationMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_EraseSuccess, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName));
                    Close();
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Reached when the BLE request returns false or when anything in the try block throws.
            // Exceptions are swallowed and reported the same way.
            MainWindow.ShowErrorMessage(string.Format(OptiToolsStudio.Resources.StringResources.Strings.EraseOptistickSmart_EraseFail, OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName));
            IsEnabled = true;
        }

        /// <summary>
        /// Packs the selection into a bit mask: E drive = 1, P drive = 2, V drive = 4, PLC = 8. For
        /// example, E and PLC ticked gives 1 + 8 = 9. Format is the single bit 32768 with no drive
        /// bits, and NoneSelected gives 0.
        /// </summary>
        private ushort GetCommandValue()
        {
            ushort res = 0;

            switch (cmdSelection)
            {
                case CommandSelectionEnum.Erase:
                    if (isEDriveCheckBox)
                        res += 1;
                    if (isPDriveCheckBox)
                        res += 2;
                    if (isVDriveCheckBox)
                        res += 4;
                    if (isPlcCheckBox)
                        res += 8;
                    break;
                case CommandSelectionEnum.Format:
                    res = 32768;
                    break;
                case CommandSelectionEnum.NoneSelected:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return res;

        }

        /// <summary>
        /// Closes without sending anything to the device.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
