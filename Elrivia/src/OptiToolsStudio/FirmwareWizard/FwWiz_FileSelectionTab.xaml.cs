/*
 * Builds the firmware wizard's file-selection step for an Ethernet module. In Auto mode it shows
 * the selected device and, if the device is not yet marked as discovered, first scans the network
 * for its address on a worker task. It then lists recommended firmware files from a per-user
 * folder. In Manual mode the user browses for one file, which is checked against the device.
 * Choices leave through FwWiz_SelectedDeviceChanged and FwWiz_SelectedFileChanged; the latter has
 * a null sender when no file display stays checked. UI work started off the UI thread is queued on
 * the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DriveSupport;
using ENET;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using BLE;
using static Elrivia.OptiToolsStudio.Firmware_ENET.Firmware_ENET;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// "File selection" tab, 
    /// </summary>
    public partial class FwWiz_FileSelectionTab : UserControl
    {
        /// <summary>
        /// Supplies the local Ethernet IP setting, the network scan and the EnetDeviceFound event
        /// that Auto mode relies on.
        /// </summary>
        private readonly DriveSystemView DriveSystem;
        /// <summary>
        /// Picks the branch taken in StartAutoMode, OnFileClicked and OnFileUnchecked; only
        /// Ethernet has one.
        /// </summary>
        private readonly DeviceTypeSelection SelectedDeviceType;

        public FwWiz_FileSelectionTab(DriveSystemView driveSystem, DeviceTypeSelection deviceTypeSelection, object selectedDevice)
        {
            DriveSystem = driveSystem;
            SelectedDeviceType = deviceTypeSelection;
            this.SelectedDevice = selectedDevice;

            this.InitializeComponent();

            // Index 0 is Auto and index 1 is Manual; AutoManualComboBox_SelectionChanged tests the
            // index, so this order must be kept.
            this.AutoManualComboBox.Items.Add("Auto");
            this.AutoManualComboBox.Items.Add("Manual");
            this.AutoManualComboBox.SelectedIndex = 0;

            this.StartAutoMode();
        }

        /// <summary>
        /// Starts as the device passed in and is replaced by the EnetModuleInfo reported during a
        /// rescan; EnetFileDiscovery and FileBrowse_Click both read it.
        /// </summary>
        public object SelectedDevice { get; private set; }

        // Event fire when a different device has been selected
        public event EventHandler FwWiz_SelectedDeviceChanged;

        // Event fire when a different file has been selected
        public event EventHandler FwWiz_SelectedFileChanged;

        /// <summary>
        /// Either runs the file discovery at once or, for an undiscovered device, runs it after a
        /// network scan, back on the UI thread.
        /// </summary>
        private void StartAutoMode()
        {
            // Start for the Auto mode
            switch (this.SelectedDeviceType)
            {
                case DeviceTypeSelection.Ethernet:
                    // Any device object that is not an EnetModuleInfo ends Auto mode without
                    // showing anything.
                    if (!(this.SelectedDevice is EnetModuleInfo selectedEnetDevice)) return;

                    // Queued on the dispatcher, so the display appears after the current UI work;
                    // the device check box is hidden because here the device is only shown, not
                    // picked.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        EnetDeviceDisplay deviceBox = new EnetDeviceDisplay(selectedEnetDevice, true);

                        // Disable control; 
                        deviceBox.deviceCheckBox.Visibility = Visibility.Collapsed;
                        this.DeviceDisplay.Content = deviceBox;
                    }));

                    this.FileSelectionStackPanel.IsEnabled = true;

                    // Discovered decides whether the device must be looked for on the network
                    // before its firmware files are matched.
                    if (!selectedEnetDevice.Discovered)
                    {
                        // Start the search for device: 
                        this.DriveSystem.EnetDeviceFound += this.DriveSystem_EnetDeviceFound;

                        // The handler is attached before the scan starts, so a reply during the
                        // scan can update SelectedDevice; the continuation removes it again.
                        using (new WaitCursor())
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // Scans from the chosen local address toward the device's stored
                                // address; IPAddress.Parse throws FormatException on an invalid
                                // string, which faults the task. ContinueWith is given no options,
                                // so the continuation runs whether the scan finishes or faults.
                                this.DriveSystem.ScanEthernetNetwork(
                                    IPAddress.Parse(this.DriveSystem.SelectedEthernetIpLocal),
                                    IPAddress.Parse(selectedEnetDevice.IpAddress)
                                );
                            }).ContinueWith(t1 =>
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    // Unsubscribing first stops later EnetDeviceFound events from
                                    // the shared DriveSystem from changing this tab's device.
                                    this.DriveSystem.EnetDeviceFound -= this.DriveSystem_EnetDeviceFound;

                                    this.FileSelectionStackPanel.IsEnabled = true;

                                    // Runs with SelectedDevice possibly replaced by
                                    // DriveSystem_EnetDeviceFound during the scan.
                                    this.EnetFileDiscovery();
                                }));
                            });
                        }
                    }
                    else
                    {
                        this.FileSelectionStackPanel.IsEnabled = true;
                        this.EnetFileDiscovery();
                    }

                    break;
            }
        }

        /// <summary>
        /// Takes the found module as the new SelectedDevice and passes it on as the event's sender;
        /// senders of any other type are ignored.
        /// </summary>
        private void DriveSystem_EnetDeviceFound(object sender, EventArgs e)
        {
            if (sender is EnetModuleInfo found)
            {
                this.SelectedDevice = found;
                this.FwWiz_SelectedDeviceChanged?.Invoke(found, null);
            }
        }

        /// <summary>
        /// Clears the list and makes sure the ENET firmware folder exists under local application
        /// data. It then asks Enet_FileSelection for files rated against the current device, adds a
        /// clickable display for each recommended upgrade and sets the status text.
        /// </summary>
        private void EnetFileDiscovery()
        {
            if (!(this.SelectedDevice is EnetModuleInfo CurrentDevice)) return;

            // Show the device
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                EnetDeviceDisplay deviceBox = new EnetDeviceDisplay(CurrentDevice, true);

                // Disable control; 
                deviceBox.deviceCheckBox.Visibility = Visibility.Collapsed;
                this.DeviceDisplay.Content = deviceBox;
            }));

            // Clearing first keeps repeated calls, such as switching from Manual back to Auto,
            // from piling up old entries.
            this.FileSelectionStackPanel.Children.Clear();

            // Check for suitable files and populate them
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + DriveSupport.DriveSupport.APP_NAME + "\\optionFirmware\\ENET\\";
            // CreateDirectory does nothing if the folder already exists, so the filter is never
            // handed a missing folder.
            System.IO.Directory.CreateDirectory(directory);

            List<EnetFile> files = Enet_FileSelection.EnetFileFilter(CurrentDevice, directory);

            foreach (EnetFile file in files)
            {
                // Only Recommand_Upgrade files become selectable; other ratings only affect the
                // status text below.
                if (file.fileRating == EnetFile.FileRating.Recommand_Upgrade)
                {
                    EnetFileDisplay newFile = new EnetFileDisplay(file);
                    // A click makes this file the single selection, and unchecking can clear the
                    // wizard's file choice.
                    newFile.DeviceClick += this.OnFileClicked;
                    newFile.DeviceUnchecked += this.OnFileUnchecked;
                    this.FileSelectionStackPanel.Children.Add(newFile);
                }
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The message follows the rating of files[0] alone, so the order of the filter's
                // result decides it; an empty list gives "No compatible files found".
                if (files.Count == 0)
                {
                    this.Status_TextBlock.Text = "No compatible files found";
                }
                else
                {
                    switch (files[0].fileRating)
                    {
                        case EnetFile.FileRating.Recommand_Upgrade:
                            this.Status_TextBlock.Text = "Update found";
                            this.FileBorder.Visibility = Visibility.Visible;
                            break;

                        // Hides the file border and repeats the status in FirmwareInfoText.
                        case EnetFile.FileRating.Manual_Selection_requested:
                            this.Status_TextBlock.Text = "Manual selection required";
                            this.FileBorder.Visibility = Visibility.Collapsed;
                            this.FirmwareInfoText.Visibility = Visibility.Visible;
                            this.FirmwareInfoText.Text = this.Status_TextBlock.Text;
                            break;
                        // Not_Compatible and Not_Needed both report the device as up to date.
                        case EnetFile.FileRating.Not_Compatible:
                        case EnetFile.FileRating.Not_Needed:
                            this.Status_TextBlock.Text = "Device up-to-date";
                            this.FirmwareInfoText.Visibility = Visibility.Visible;
                            this.FirmwareInfoText.Text = this.Status_TextBlock.Text;
                            break;
                    }
                }
            }));
        }

        // Select which file to load
        private void OnFileClicked(object sender, RoutedEventArgs eventArguments)
        {
            switch (this.SelectedDeviceType)
            {
                case DeviceTypeSelection.Ethernet:
                    // The as cast yields null for any other sender; then no box matches and every
                    // box is deselected.
                    EnetFileDisplay selectedFile = sender as EnetFileDisplay;

                    // Marks the clicked display selected and every other one deselected, giving a
                    // single selection, and raises FwWiz_SelectedFileChanged with the clicked
                    // display as sender.
                    foreach (EnetFileDisplay box in this.FileSelectionStackPanel.Children)
                    {
                        if (box == selectedFile)
                        {
                            if (box != null)
                            {
                                box.IsSelected = true;
                                this.FwWiz_SelectedFileChanged?.Invoke(box, null);
                            }
                        }
                        else
                        {
                            box.IsSelected = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        ///     Check if any other files are still checked, if not, disable the next button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnFileUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            // Stays true unless some display in the panel is still checked; an empty panel leaves
            // it true.
            bool allNone = true;

            switch (this.SelectedDeviceType)
            {
                case DeviceTypeSelection.Ethernet:
                    // Stops at the first checked display, since one is enough to keep a choice.
                    foreach (EnetFileDisplay device in this.FileSelectionStackPanel.Children)
                    {
                        if (device.IsChecked)
                        {
                            allNone = false;
                            break;
                        }
                    }

                    break;
            }

            // The null sender marks that no file is chosen any more.
            if (allNone) this.FwWiz_SelectedFileChanged?.Invoke(null, null);
        }

        private void FileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Allows one file only; the title and filter come from string resources.
            Forms.OpenFileDialog browseFile = new Forms.OpenFileDialog
            {
                AutoUpgradeEnabled = true,
                Multiselect = false,
                Title = Strings.GenericSelectAFile,
                Filter = Strings.EthernetFirmwareFileFilter
            };

            //create the dialog
            if (browseFile.ShowDialog() != Forms.DialogResult.OK) return;

            // The chosen file is checked only when the current device is an EnetModuleInfo;
            // otherwise the choice is dropped without a message.
            if (SelectedDevice is EnetModuleInfo device)
            {
                // A null result means the file does not suit the device; the error is shown over
                // this tab's window and the list is left as it was.
                EnetFile file = Enet_FileSelection.CheckFileIsOk(device, browseFile.FileName);

                if (file == null)
                {
                    MainWindow.ShowErrorMessage(Strings.firmwareWiz_invalidFile, "", Window.GetWindow(this));
                    return;
                }

                EnetFileDisplay selectedFile = new EnetFileDisplay(file);
                selectedFile.DeviceClick += this.OnFileClicked;
                selectedFile.DeviceUnchecked += this.OnFileUnchecked;

                // The browsed file replaces the whole list, so Manual mode shows at most one
                // entry, and it is selected only when the user clicks it.
                this.FileSelectionStackPanel.Children.Clear();
                this.FileSelectionStackPanel.Children.Add(selectedFile);
            }
        }

        private void AutoManualComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 (Manual) shows the browse button and empties the list; any other index hides
            // it and reruns the whole Auto discovery, including a rescan of an undiscovered
            // device.
            if (((ComboBox)sender).SelectedIndex == 1)
            {
                this.FileBrowse.Visibility = Visibility.Visible;
                this.FileBorder.Visibility = Visibility.Visible;
                this.FirmwareInfoText.Visibility = Visibility.Hidden;
                this.FileSelectionStackPanel.Children.Clear();
            }
            else
            {
                this.FileBrowse.Visibility = Visibility.Hidden;
                this.StartAutoMode();
            }
        }
    }
}
