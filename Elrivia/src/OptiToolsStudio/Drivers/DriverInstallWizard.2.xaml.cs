/*
 * Drives a dialog where the user picks which driver installers to run, one for a BLE dongle and
 * one for an NFC reader. SetupGui reads which installers the helper found, so the helper is built
 * first. Ticking a checkbox enables the Install button only while at least one box is ticked.
 * Clicking Install runs each ticked installer in turn through the helper and shows an error text
 * for any that did not report Installed. The window closes only when every ticked option
 * succeeded.
 */
using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.StringResources;


namespace Elrivia.OptiToolsStudio.Drivers
{
    //  ************************************************************************
    /// <summary>
    /// Interaction logic for DriverInstallWizard.xaml
    /// </summary>
    internal partial class DriverInstallWizard : Window
    {
        //  ************************************************************************

        private readonly DriverInstallWizardCs wizard;

        //  ************************************************************************
        
        internal DriverInstallWizard()
        {
            InitializeComponent();
            wizard = new DriverInstallWizardCs();
            SetupGui();
        }

        //  ************************************************************************

        private void SetupGui()
        {
            bool isValidNFC = Branding.NFCSupported;
            if (Branding.BLESupported == false)
            {
                // A zero row height collapses the BLE checkbox row when branding does not offer
                // BLE; the checkbox is still set up below, only hidden from view.
                CheckBoxGridRow1.Height = new GridLength(0);
            }
            if (isValidNFC == false)
            {
                // The NFC row collapses the same way, driven by the branding NFC flag read above.
                CheckBoxGridRow2.Height = new GridLength(0);
            }
            // Both options start unticked, so the Install button stays disabled until
            // CheckBoxClicked sees a tick.
            Install_NFC.IsChecked = false;
            Install_BLED.IsChecked = false;
            // Set controls default
            Install_NFC.IsEnabled = wizard.IsValidInstallerNfc;
            Install_BLED.IsEnabled = wizard.IsValidInstallerBle;
            // A disabled checkbox means its installer file was not found beside the executable, so
            // the missing-files message is set in advance; this method does not change its
            // visibility.
            if (Install_NFC.IsEnabled == false)
            {
                NFCErrorTextBox.Text = Strings.DriverInstallWizardText_Error_missingFiles;
            }
            if (Install_BLED.IsEnabled == false)
            {
                BLEDongleErrorTextBox.Text = Strings.DriverInstallWizardText_Error_missingFiles;
            }
            InstallButton.IsEnabled = false;
        }

        //  ************************************************************************
        // Event_Handlers

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //  ************************************************************************

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Errors from an earlier attempt are hidden first; each install helper makes its own
            // box visible again only on a result other than Installed.
            BLEDongleErrorTextBox.Visibility = Visibility.Hidden;
            NFCErrorTextBox.Visibility = Visibility.Hidden;
            // NotInstalled stays the status of an unticked option, and CheckIfCanLeave treats an
            // unticked option as nothing to wait for.
            DriverInstallStatus bleStatus = DriverInstallStatus.NotInstalled;
            DriverInstallStatus nfcStatus = DriverInstallStatus.NotInstalled;
            if (Install_BLED.IsChecked != null)
            {
                if (Install_BLED.IsChecked.Value)
                {
                    // Each installer runs synchronously and blocks this handler until its process
                    // exits; BLE always runs before NFC.
                    bleStatus = Install_BLEDongle();
                }
            }
            if (Install_NFC.IsChecked != null)
            {
                if (Install_NFC.IsChecked.Value)
                {
                    nfcStatus = Install_NFCReader();
                }
            }
            // Example: BLE ticked and Installed, NFC unticked gives true and true, so the window
            // closes; if the BLE result was NoPermission, bledongle is false and the window stays
            // open with the error shown. A null IsChecked on either box also keeps the window
            // open.
            bool bledongle = false;
            if (Install_BLED.IsChecked != null)
                bledongle = CheckIfCanLeave(Install_BLED.IsChecked.Value, bleStatus);
            bool nfcreader = Install_NFC.IsChecked != null && CheckIfCanLeave(Install_NFC.IsChecked.Value, nfcStatus);
            if (bledongle && nfcreader) //if we can leave, close the window
            {
                Close();
            }
        }

        //  ************************************************************************
        
        private bool CheckIfCanLeave(bool isChecked, DriverInstallStatus installStatus)
        {
            // Ticked and Installed gives true, ticked with any other status gives false, and
            // unticked gives true whatever the status.
            if (isChecked &&
                installStatus == DriverInstallStatus.Installed)
                return true;
            if (isChecked)
                return false;
            return true;
        }
        
        //  ************************************************************************

        private DriverInstallStatus Install_BLEDongle()
        {
            // Installed returns at once, leaving the error box hidden as InstallButton_Click set
            // it.
            DriverInstallStatus bleInstallResult = wizard.Install_BLE();
            if (bleInstallResult == DriverInstallStatus.Installed) return bleInstallResult;
            BLEDongleErrorTextBox.Visibility = Visibility.Visible;
            // NoPermission and MissingFile get their own texts; UnknownError and any other status
            // fall through to the generic text.
            switch (bleInstallResult)
            {
                case DriverInstallStatus.NoPermission:
                    BLEDongleErrorTextBox.Text = Strings.DriverInstallWizardText_Error_NoPermission;
                    break;
                case DriverInstallStatus.MissingFile:
                    BLEDongleErrorTextBox.Text = Strings.DriverInstallWizardText_Error_missingFiles;
                    break;
                default:
                    BLEDongleErrorTextBox.Text = Strings.DriverInstallWizardText_Error_UnknownError;
                    break;
            }
            return bleInstallResult;
        }

        //  ************************************************************************

        private DriverInstallStatus Install_NFCReader()
        {
            // Works like Install_BLEDongle for the NFC reader, writing to the NFC error box
            // instead.
            DriverInstallStatus nfcInstallResult = wizard.Install_NFC();
            if (nfcInstallResult == DriverInstallStatus.Installed) return nfcInstallResult;

            NFCErrorTextBox.Visibility = Visibility.Visible;
            switch (nfcInstallResult)
            {
                case DriverInstallStatus.NoPermission:
                    NFCErrorTextBox.Text = Strings.DriverInstallWizardText_Error_NoPermission;
                    break;
                case DriverInstallStatus.MissingFile:
                    NFCErrorTextBox.Text = Strings.DriverInstallWizardText_Error_missingFiles;
                    break;
                default:
                    NFCErrorTextBox.Text = Strings.DriverInstallWizardText_Error_UnknownError;
                    break;
            }
            return nfcInstallResult;
        }

        //  ************************************************************************

        private void CheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unticked here.
            bool nfcChecked = Install_NFC.IsChecked != null && Install_NFC.IsChecked.Value;
            bool bleChecked = Install_BLED.IsChecked != null && Install_BLED.IsChecked.Value;
            InstallButton.IsEnabled = nfcChecked || bleChecked;
        }
    }
}
