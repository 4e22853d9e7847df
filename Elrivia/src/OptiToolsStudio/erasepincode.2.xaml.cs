/*
 * Confirmation dialog that erases the selected drive's Bluetooth PIN by sending 0 through
 * SetBLEPinCode, shows the returned message as an error or information box, and closes;
 * DialogResult is true only when no error is reported.
 */
using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for ErasePinCode.xaml
    /// </summary>
    internal partial class ErasePinCode : Window
    {
        private readonly DriveSystemView driveSystemView;

        internal ErasePinCode(DriveSystemView dsv)
        {
            InitializeComponent();
            driveSystemView = dsv;
            EraseMsg.Text = string.Format(Strings.ErasePincodeMsg, BrandingStrings.optiStickBLEMenuName, Strings.Generic_Erase);
        }

        private void EraseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var pleaseWait = new WaitCursor();
            // Passing 0 is what separates erasing from setting a code, since EnterBlePin refuses 0
            // for the same call.
            var message = driveSystemView.SelectedDrive.Drive.SetBLEPinCode(0, true, out var isError);
            if (isError)
            {
                MainWindow.ShowErrorMessage(message, "");
            }
            else
            {
                MainWindow.ShowInformationMessage(message, "");
                DialogResult = true;
            }
            pleaseWait.Dispose();
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
   
     
    }
}
