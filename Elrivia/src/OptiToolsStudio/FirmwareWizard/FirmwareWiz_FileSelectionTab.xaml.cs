/*
 * Runs the firmware wizard's file-selection step for an Ethernet device. It shows the chosen
 * device, makes sure the device has been found on the network, and lists candidate firmware files
 * for the user to pick. A one-shot timer starts automatic mode shortly after construction.
 * StartAutoMode queues its UI work through the dispatcher, scans for the device first if it is not
 * yet discovered, and ends in EnetFileDiscovery, which fills FileSelectionStackPanel. Switching
 * the combo box to manual clears that list so the user can browse for one file instead. File
 * choices reach the owner through FwWiz_SelectedFileChanged, and a device replaced by a scan
 * reaches it through FwWiz_SelectedDeviceChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using ENET;
using Elrivia.OptiToolsStudio.Comms_Setting;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using DriveSupport;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    public partial class FwWiz_FileSelectionTab
    {
        // These variables are constructed at instantiation!
        private readonly DriveSystemView DriveSystem;
        /// <summary>
        /// Gates the Ethernet-only paths: for any other value StartAutoMode and OnFileClicked do
        /// nothing, and OnFileUnchecked always reports that no file is chosen.
        /// </summary>
        private readonly Firmware_ENET.Firmware_ENET.DeviceTypeSelection SelectedDeviceType;

        /// <summary>
        /// Its Elapsed handler runs on a thread-pool thread, so StartAutoMode, which it calls, may
        /// reach the controls only through the dispatcher.
        /// </summary>
        System.Timers.Timer autoStartTimer;
        
        public FwWiz_FileSelectionTab(DriveSystemView driveSystem, Firmware_ENET.Firmware_ENET.DeviceTypeSelection deviceTypeSelection, object selectedDevice)
        {
            #region Initialize Prerequisites

            DriveSystem = driveSystem;
            SelectedDeviceType = deviceTypeSelection;
            SelectedDevice = selectedDevice;

            #endregion

            #region Initialize Structure
            InitializeComponent();
            #endregion

            #region Initialize ComboBox and Variables
            // Index 0 is automatic and index 1 is manual, in the order added;
            // AutoManualComboBox_SelectionChanged relies on index 1 meaning manual.
            AutoManualComboBox.Items.Add(Strings.plcDriveStatusAuto);
            AutoManualComboBox.Items.Add(Strings.mannualupgradeMenuItem);
            // The index is set before the handler is attached, so construction does not raise
            // SelectionChanged, and only the timer starts auto mode the first time.
            AutoManualComboBox.SelectedIndex = 0;
            AutoManualComboBox.SelectionChanged += AutoManualComboBox_SelectionChanged;
            #endregion
            autoStartTimer = new System.Timers.Timer(50);
            autoStartTimer.Elapsed += AutoStartTimer_Elapsed;

            autoStartTimer.Start();
        }

        private void AutoStartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A System.Timers.Timer repeats by default, so it is stopped before the call to make
            // StartAutoMode run once, 50 ms after construction.
            autoStartTimer.Stop();
            StartAutoMode();
        }

        /// <summary>
        /// Set by the constructor and replaced by DriveSystem_EnetDeviceFound when a scan reports
        /// the matching device; EnetFileDiscovery and FileBrowse_Click read it as an
        /// EnetModuleInfo.
        /// </summary>
        public object SelectedDevice { get; private set; }

        public event DeviceChangedEventHandler FwWiz_SelectedDeviceChanged;

        public event EventHandler FwWiz_SelectedFileChanged;

        /// <summary>
        /// Called from the timer thread at start-up and from the UI thread when auto is chosen
        /// again; in both cases each UI step is queued with BeginInvoke, so the lambdas run later,
        /// in the order they were queued.
        /// </summary>
        private void StartAutoMode()
        {
            #region Discovery Procedure
            if (SelectedDeviceType == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                EnetModuleInfo currentDevice = SelectedDevice as EnetModuleInfo;
                // A device that is not an EnetModuleInfo, including null, stops here before
                // anything is shown or scanned.
                if (currentDevice == null)
                {
                    return;
                }

                // Shows the device with its checkbox hidden before any scan, so the display
                // appears even while the scan below is still pending.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    EnetDeviceDisplay deviceToDisplay = new EnetDeviceDisplay(currentDevice, true);
                    deviceToDisplay.deviceCheckBox.Visibility = Visibility.Hidden;
                    DeviceDisplay.Content = deviceToDisplay;

                    FileSelectionStackPanel.IsEnabled = true;
                    return;
                }));

                if (!currentDevice.Discovered)
                {
                    // Handled only during the scan: it is removed on the UI thread right after
                    // ScanEthernetNetwork returns or throws, so found-device reports outside that
                    // window are not handled here.
                    DriveSystem.EnetDeviceFound += DriveSystem_EnetDeviceFound;

                    // Captured by the queued lambda and written and read only inside it.
                    bool isOk = true;

                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        using (new WaitCursor()) //WaitCursor is only active INSIDE this using statement!
                        {
                            // Runs on the UI thread and blocks it for the length of the scan, which
                            // is aimed at the device's address. isOk is only read after the scan
                            // returns; a scan that throws leaves it false.
                            try
                            {
                                DriveSystem.ScanEthernetNetwork(System.Net.IPAddress.Parse(DriveSystem.SelectedEthernetIpLocal), System.Net.IPAddress.Parse(currentDevice.IpAddress));
                            }
                            catch
                            {
                                isOk = false;
                            }
                            DriveSystem.EnetDeviceFound -= DriveSystem_EnetDeviceFound;

                            FileSelectionStackPanel.IsEnabled = true;
                            // EnetFileDiscovery reads SelectedDevice after the scan, so a device
                            // adopted during the scan is the one listed; it runs even when the
                            // scan failed, before the error message is shown.
                            EnetFileDiscovery();
                        }
                        if (!isOk)
                        {
                            MainWindow.ShowErrorMessage(Strings.EnetError_CouldNotScanForDevices, "");
                        }
                        return;
                    }));
                }
                else
                {
                    // A device that is already discovered skips the scan and goes straight to the
                    // file list.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        FileSelectionStackPanel.IsEnabled = true;
                        EnetFileDiscovery();
                        return;
                    }));
                }
            }
            #endregion
        }

        /// <summary>
        /// Adopts a scanned device only if it is an EnetModuleInfo whose IpAddress equals the
        /// selected device's; when SelectedDevice is not an EnetModuleInfo, any found device is
        /// taken. The owner is told through FwWiz_SelectedDeviceChanged with false as the second
        /// argument.
        /// </summary>
        private void DriveSystem_EnetDeviceFound(object sender, EventArgs e)
        {
            if (sender is EnetModuleInfo)
            {
                EnetModuleInfo foundDevice = sender as EnetModuleInfo;
                EnetModuleInfo selectedEnetDevice = this.SelectedDevice as EnetModuleInfo;
                if (selectedEnetDevice != null && selectedEnetDevice.IpAddress != foundDevice.IpAddress)
                {
                    return;
                }
                this.SelectedDevice = foundDevice;
                FwWiz_SelectedDeviceChanged?.Invoke(foundDevice, false);
            }
        }
        /// <summary>
        /// Must run on the UI thread because it clears and fills FileSelectionStackPanel directly;
        /// both callers invoke it from dispatcher lambdas. A SelectedDevice that is not an
        /// EnetModuleInfo leaves the list as it was.
        /// </summary>
        private void EnetFileDiscovery()
        {
            EnetModuleInfo currentDevice = SelectedDevice as EnetModuleInfo;
            if (currentDevice != null)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    EnetDeviceDisplay deviceToDisplay = new EnetDeviceDisplay(currentDevice, true);
                    deviceToDisplay.deviceCheckBox.Visibility = Visibility.Hidden;
                    DeviceDisplay.Content = deviceToDisplay;
                    return;
                }));

                FileSelectionStackPanel.Children.Clear();

                String firmwareFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                        $"\\{DriveSupport.DriveSupport.APP_NAME}\\optionFirmware\\ENET\\";
                // Creates the folder if it is missing and does nothing if it exists, so
                // EnetFileFilter is given an existing folder even on first use.
                System.IO.Directory.CreateDirectory(firmwareFolder);

                // The same list feeds both the items added below and the status message queued
                // afterwards.
                List<EnetFile> files = Enet_FileSelection.EnetFileFilter(currentDevice, firmwareFolder);
                // Only files rated Preferred are listed. The other ratings only affect the status
                // text below.
                foreach (EnetFile file in files)
                {
                    if (file.fileRating == EnetFile.FileRating.Preferred)
                    {
                        EnetFileDisplay fileToDisplay = new EnetFileDisplay(file);
                        fileToDisplay.DeviceClick += OnFileClicked;
                        fileToDisplay.DeviceUnchecked += OnFileUnchecked;
                        FileSelectionStackPanel.Children.Add(fileToDisplay);
                    }
                }

                // Queued after the items are added. files.Count counts files of every rating,
                // while only Preferred ones were added to the panel, and the message is chosen
                // from files[0] alone.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    if (files.Count == 0)
                    {
                        Status_TextBlock.Text = Strings.fwWizNoFilesFound;
                        Status_TextBlock.Foreground = Brushes.Red;
                        return;
                    }
                    Status_TextBlock.Foreground = Brushes.Black;
                    // A rating not handled below keeps the earlier status text, now shown in
                    // black.
                    switch (files[0].fileRating)
                    {
                        case EnetFile.FileRating.Preferred:
                            Status_TextBlock.Text = Strings.fwWizUpdateFound;
                            FileBorder.Visibility = Visibility.Visible;
                            return;
                        // Unknown hides the list border and repeats the status in
                        // FirmwareInfoText; Older and Equal show the up-to-date text the same way
                        // but leave the border as it was.
                        case EnetFile.FileRating.Unknown:
                            Status_TextBlock.Text = Strings.fwWizManualSelectionRequired;
                            FileBorder.Visibility = Visibility.Hidden;
                            FirmwareInfoText.Visibility = Visibility.Visible;
                            FirmwareInfoText.Text = Status_TextBlock.Text;
                            return;
                        case EnetFile.FileRating.Older:
                        case EnetFile.FileRating.Equal:
                            Status_TextBlock.Text = Strings.fwWizUpToDate;
                            FirmwareInfoText.Visibility = Visibility.Visible;
                            FirmwareInfoText.Text = Status_TextBlock.Text;
                            return;
                    }
                    return;
                }));

            }
        }

        /// <summary>
        /// Makes the clicked item the only selected one and reports it through
        /// FwWiz_SelectedFileChanged, with that EnetFileDisplay as sender. A sender that is not an
        /// EnetFileDisplay in the panel deselects every item and reports nothing.
        /// </summary>
        private void OnFileClicked(object sender, RoutedEventArgs eventArguments)
        {
            if (SelectedDeviceType == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                EnetFileDisplay selectedFile = sender as EnetFileDisplay;
                foreach(EnetFileDisplay fileToDeselect in FileSelectionStackPanel.Children)
                {
                    if (fileToDeselect != selectedFile)
                    {
                        fileToDeselect.IsSelected = false;
                    }
                    else
                    {
                        if (fileToDeselect != null)
                        {
                            fileToDeselect.IsSelected = true;
                            FwWiz_SelectedFileChanged?.Invoke(fileToDeselect, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports "no file" (null sender) only when no item in the panel is still checked; an
        /// empty panel also counts as all unchecked.
        /// </summary>
        private void OnFileUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            bool allUnchecked = true;
            if (SelectedDeviceType == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                foreach (EnetFileDisplay fileDisplay in FileSelectionStackPanel.Children)
                {
                    if (fileDisplay.IsChecked)
                    {
                        allUnchecked = false;
                    }
                }
            }
            if (allUnchecked)
            {
                FwWiz_SelectedFileChanged?.Invoke(null, null);
            }
        }

        /// <summary>
        /// Manual path: lets the user pick one file and checks it against the selected device. If
        /// the file is accepted, it replaces the whole list as a single item, and nothing is
        /// reported until that item is clicked.
        /// </summary>
        private void FileBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog
            {
                AutoUpgradeEnabled = true, //this enable the modern style vista explorer dialog. For compatibility reason.
                Multiselect = false,
                Title = Strings.GenericSelectAFile,
                Filter = Strings.EthernetFirmwareFileFilter,
            };


            // Cancelling or closing the dialog leaves the current list unchanged.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            EnetModuleInfo currentDevice = SelectedDevice as EnetModuleInfo;

            // If SelectedDevice is not an EnetModuleInfo, the chosen file is ignored.
            if (currentDevice != null)
            {
                Enet_FileSelection.FileStatus fileStatus;
                EnetFile file = Enet_FileSelection.CheckFileIsOk(currentDevice, dlg.FileName, out fileStatus);
                // A null file with status Ok also enters this switch and reaches the default
                // branch, which throws, as does any status not listed.
                if (file == null || fileStatus != Enet_FileSelection.FileStatus.Ok)
                {
                    switch (fileStatus)
                    {
                        case Enet_FileSelection.FileStatus.ErrorOpeningFile:
                            MainWindow.ShowErrorMessage(Strings.firmwareWiz_invalidFile, "", Window.GetWindow(this));
                            return;
                        case Enet_FileSelection.FileStatus.IncorrectHardwareVersion:
                            // HW_Version is a hex string, and parsing then reformatting normalises
                            // it, e.g. "0a" -> 10 -> "A". A null file shows 0, a non-hex value as it is.
                            string fileHwVersion = file?.Details.HW_Version;
                            try
                            {
                                fileHwVersion = Convert.ToInt32(fileHwVersion, 16).ToString("X");
                            }
                            catch
                            {
                            }
                            // Both versions are shown as uppercase hex; the device's comes from
                            // its numeric HardwareVersion.
                            MainWindow.ShowErrorMessage(String.Format(Strings.FwWiz_IncorrectHardwareVersion,
                                fileHwVersion,
                                currentDevice.HardwareVersion.ToString("X")), "", Window.GetWindow(this));
                            return;
                        case Enet_FileSelection.FileStatus.IncorrectHardwareType:
                            MainWindow.ShowErrorMessage(String.Format(Strings.FwWiz_IncorrecetHardwareType,
                                file?.Details.type,
                                currentDevice.Fieldbus_Name), "", Window.GetWindow(this));
                            return;
                        case Enet_FileSelection.FileStatus.FirmwareOlderThanCurrent:
                            MainWindow.ShowErrorMessage(Strings.FwWiz_FirmwareOlderThanCurrent, "", Window.GetWindow(this));
                            return;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    EnetFileDisplay fileToDisplay = new EnetFileDisplay(file);
                    fileToDisplay.DeviceClick += OnFileClicked;
                    fileToDisplay.DeviceUnchecked += OnFileUnchecked;
                    // Clearing first leaves the browsed file as the panel's only item and drops
                    // any list built by auto mode.
                    FileSelectionStackPanel.Children.Clear();
                    FileSelectionStackPanel.Children.Add(fileToDisplay);
                }
            }
        }

        /// <summary>
        /// Index 1 (manual) shows the browse button and an empty list. Any other index, including 0
        /// (auto), hides the browse button and reruns StartAutoMode, which rebuilds the list and
        /// rescans if the device is still undiscovered.
        /// </summary>
        private void AutoManualComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedIndex == 1)
            {
                FileBrowse.Visibility = Visibility.Visible;
                FileBorder.Visibility = Visibility.Visible;
                FirmwareInfoText.Visibility = Visibility.Collapsed;
                FileSelectionStackPanel.Children.Clear();
            }
            else
            {
                FileBrowse.Visibility = Visibility.Collapsed;
                StartAutoMode();
            }
        }
    }
}
