/*
 * Shows a summary page before an Ethernet firmware transfer. It displays the chosen module and
 * file, a button for the file's release notes, and user name and password fields for modules whose
 * protocol version is above 1. The constructor builds everything from the selection it receives.
 * Other device types, or a device or file of the wrong type, leave the device and file areas empty
 * and the credential fields hidden. The two public text fields follow the credential boxes on each
 * key release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DriveSupport;
using ENET;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using System.Text;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_FileReviewTab.xaml
    /// </summary>
    public partial class FwWiz_FileReviewTab : UserControl
    {
        public string Password = "";
        public string UserName = "";
        readonly string releaseNotes;

        readonly object SelectedDevice;

        readonly Firmware_ENET.Firmware_ENET.DeviceTypeSelection SelectedDeviceType;

        readonly object SelectedFile;

        DriveSystemView DriveSystem;


        public FwWiz_FileReviewTab(DriveSystemView driveSystem, Firmware_ENET.Firmware_ENET.DeviceTypeSelection selectedDeviceType,
                                    object selectedDevice, object selectedFile)
        {
            DriveSystem = driveSystem;


            SelectedDeviceType = selectedDeviceType;
            SelectedDevice = selectedDevice;
            SelectedFile = selectedFile;

            InitializeComponent();

            // Hidden by default; only the Ethernet path with a valid device and file can show
            // them.
            UserName_Text.Visibility = UserName_Label.Visibility = Password_Text.Visibility = Password_Label.Visibility = Visibility.Hidden;
            HelpText.Visibility = Visibility.Hidden;
            switch (SelectedDeviceType)
            {

                case Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet:

                    var localDevice = SelectedDevice as EnetModuleInfo;

                    if (localDevice != null)
                    {
                        //Get the file information
                        var localFile = SelectedFile as EnetFile;
                        if (localFile != null)
                        {
                            //Display Device Information
                            var enetItem = new EnetDeviceDisplay(localDevice, true)
                                {deviceCheckBox = {Visibility = Visibility.Hidden}};
                            // The row controls are shown read-only here by hiding their
                            // checkboxes.
                            DeviceDisplay.Content = enetItem;

                            // Display File Information
                            var enetFile =
                                new EnetFileDisplay(localFile) { fileCheckBox = { Visibility = Visibility.Hidden } };
                            FileDisplay.Content = enetFile;


                            try
                            {
                                // Release notes are stored as Base64-encoded UTF-8 text. Any
                                // exception, such as null notes or malformed Base64, hides the
                                // button, so releaseNotes is read only when decoding worked.
                                releaseNotes = Encoding.UTF8.GetString(Convert.FromBase64String(localFile.Details.ReleaseNotes));
                                ShowReleaseNotes_BTN.Visibility = Visibility.Visible;
                            }
                            catch
                            {
                                ShowReleaseNotes_BTN.Visibility = Visibility.Hidden;
                            }
                        
                        // A protocol version of 2 or higher shows the credential fields; version 1
                        // keeps them hidden.
                        if (localDevice.ProtocolVersion > 1)
                        {
                            UserName_Text.Visibility = UserName_Label.Visibility = Password_Text.Visibility = Password_Label.Visibility = Visibility.Visible;

                            HelpText.Visibility = Visibility.Visible;

                        }
                    }
                }
                    break;
            }
        }


        private void UserName_Text_KeyUp(object sender, KeyEventArgs e)
        {
            // Updated on each key release, so UserName holds the box's text as of the last key.
            UserName = UserName_Text.Text;
        }

        private void Password_Text_KeyUp(object sender, KeyEventArgs e)
        {
            Password = Password_Text.Text;
        }

        private void ShowReleaseNotes_BTN_Click(object sender, RoutedEventArgs e)
        {
            // Owner is null when the parent is not a Window; Show opens the notes without blocking
            // this page.
            var dialog = new ReleaseNotesPopUp(releaseNotes) { Owner = Parent as Window };
            dialog.Show();
        }

    }
}
