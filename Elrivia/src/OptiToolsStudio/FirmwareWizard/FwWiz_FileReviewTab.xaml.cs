/*
 * Summarises the Ethernet device and file chosen earlier in the wizard. It shows both as displays
 * with their checkboxes hidden, so nothing can be changed here. Release notes are decoded from
 * Base64 as UTF-8, and the button appears only if decoding succeeds. User name and password fields
 * appear only for modules whose ProtocolVersion is above 1, and what the user types is kept in the
 * public UserName and Password fields for the caller. Another device type, or objects that are not
 * an EnetModuleInfo and an EnetFile, leave the displays empty and the credential fields hidden.
 */
using System;
using System.Drawing.Imaging;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ENET;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using static Elrivia.OptiToolsStudio.Firmware_ENET.Firmware_ENET;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_FileReviewTab.xaml
    /// </summary>
    /// 
    public partial class FwWiz_FileReviewTab
    {
        private readonly DeviceTypeSelection SelectedDeviceType;
        /// <summary>
        /// Typed as object; only the Ethernet branch below casts them, to EnetModuleInfo and
        /// EnetFile.
        /// </summary>
        private readonly object SelectedDevice, SelectedFile;
        private DriveSystemView DriveSystem;
        /// <summary>
        /// UserControl that should be shown when review the file
        /// </summary>
        /// <param name="selectedDeviceType"></param>
        /// <param name="selectedDevice"></param>
        /// <param name="selectedFile"></param>
        public FwWiz_FileReviewTab(DriveSystemView driveSystem, DeviceTypeSelection selectedDeviceType
            , object selectedDevice, object selectedFile)
        {
            DriveSystem = driveSystem;
            SelectedDeviceType = selectedDeviceType;
            SelectedDevice = selectedDevice;
            SelectedFile = selectedFile;

            InitializeComponent();
            // Hidden rather than Collapsed, so these fields keep their layout space when not
            // shown.
            UserName_Text.Visibility = UserName_Label.Visibility = Password_Label.Visibility = Password_Box.Visibility =  Visibility.Hidden; 
            HelpText.Visibility = Visibility.Hidden;
            if (SelectedDeviceType == DeviceTypeSelection.Ethernet)
            {//Ethernet selected
                var enetDevice=SelectedDevice as EnetModuleInfo;
                if (enetDevice != null)
                {
                    var enetFile=SelectedFile as EnetFile;
                    if (enetFile!= null)
                    {
                        DeviceDisplay.Content = new EnetDeviceDisplay(enetDevice, true) {deviceCheckBox = {Visibility = Visibility.Hidden}};
                        FileDisplay.Content = new EnetFileDisplay(enetFile){ fileCheckBox = { Visibility = Visibility.Hidden } };
                        try
                        {
                            // Any failure here, such as null notes, a missing Details or text that
                            // is not Base64, hides the button and leaves releaseNotes null. For
                            // example, "SGk=" decodes to "Hi".
                            releaseNotes=Encoding.UTF8.GetString(Convert.FromBase64String(enetFile.Details.ReleaseNotes));
                            ShowReleaseNotes_BTN.Visibility = Visibility.Visible;
                        }
                        catch
                        {
                            ShowReleaseNotes_BTN.Visibility = Visibility.Hidden;
                        }

                        // A module at version 1 keeps the credential fields hidden; version 2 or
                        // higher shows them with the help text.
                        if (enetDevice.ProtocolVersion > 1)
                        {
                            UserName_Text.Visibility = UserName_Label.Visibility = Password_Label.Visibility = Password_Box.Visibility = Visibility.Visible; 
                            HelpText.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Both start empty, so the caller reads "" when the fields are hidden or untouched.
        /// </summary>
        public string Password = "";
        public string UserName = "";

        private void UserName_Text_KeyUp(object sender, KeyEventArgs e)
        {
            // The user name is captured on each key release.
            UserName = UserName_Text.Text;
        }

        private readonly string releaseNotes;
        private void ShowReleaseNotes_BTN_Click(object sender, RoutedEventArgs e)
        {
            // The owner is the tab's parent only when that parent is a Window; otherwise Owner is
            // null and the popup has no owner.
            var popUp = new ReleaseNotesPopUp(releaseNotes) {Owner = this.Parent as Window};
            popUp.Show();
        }

        private void Password_Box_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = e.Source as PasswordBox;
            if (passwordBox != null)
            {
                // The password is always handed on; a TextBox named RevealedPassword in the box's
                // template, where there is one, is set to mirror it.
                Password = passwordBox.Password;
                // FindName returns null when the template has no element with this name, so the
                // mirror step is skipped.
                var passwordTextBox = passwordBox.Template.FindName("RevealedPassword", passwordBox) as TextBox;
                if (passwordTextBox != null)
                {
                    passwordTextBox.Text = passwordBox.Password;
                }
            }
        }
    }
}
