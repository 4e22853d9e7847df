/*
 * Confirmation dialog that, on Erase, calls SetBLEPinCode with 0 on the selected drive. It shows
 * the returned message as an error or as information, then closes.
 */
using System.Windows;
using Elrivia.OptiToolsStudio.Comms_Setting;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio {

    internal partial class ErasePinCode : Window
    {
        #region Fields

        private readonly DriveSystemView driveSystemView;

        #endregion

        #region Constructors and Finalizers

        internal ErasePinCode(DriveSystemView dsv)
        {
            InitializeComponent();
            driveSystemView = dsv;
            EraseMsg.Text = string.Format(Strings.ErasePincodeMsg, BrandingStrings.optiStickBLEMenuName, Strings.Generic_Erase);
        }

        #endregion
        #region Event Handlers
        private void EraseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var waitCursor = new WaitCursor();
            // 0 is the value that EnterBlePin refuses as a new PIN.
            string message = driveSystemView.SelectedDrive.Drive.SetBLEPinCode(0, true, out var commsError);
            if (commsError)
            {
                MainWindow.ShowErrorMessage(message);
            }
            else
            {
                MainWindow.ShowInformationMessage(message);
                DialogResult = true;
            }
            // Unlike EnterBlePin, the BLE device is disconnected whether or not a comms error
            // occurred. DialogResult is true only on success.
            driveSystemView.BLEDisconnectDevice();
            waitCursor.Dispose();
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so the caller sees no success.
            Close();
        }
        #endregion
    }
}
