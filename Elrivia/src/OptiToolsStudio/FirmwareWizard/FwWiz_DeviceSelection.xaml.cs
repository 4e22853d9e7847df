using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Elrivia.OptiToolsStudio.Comms_Setting;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction bas for a User Control derived in the markup.
    /// </summary>
    public partial class FwWiz_DeviceSelection
    {
        /// <summary>
        /// Usercontrol for filtering out the devices that are suitable for transferring the selected file
        /// </summary>
        public FwWiz_DeviceSelection(DriveSystemView driveSystem, Firmware_ENET.Firmware_ENET.DeviceTypeSelection deviceTypeSelection)
        {
            DriveSystem = driveSystem;
            DeviceTypeSelection = deviceTypeSelection;
            InitializeComponent();
            
            // Subscribed before the first scan so the Rescan button is re-enabled when the initial
            // scan completes.
            ScanFinished += FwWiz_DeviceSelection_ScanFinished;
            RescanForDevice();
        }

        private readonly Firmware_ENET.Firmware_ENET.DeviceTypeSelection DeviceTypeSelection;
        private readonly DriveSystemView DriveSystem;
        private event EventHandler ScanFinished;
        /// <summary>
        /// Updated when the Device selection is changed. If null, there is no seletced device
        /// </summary>
        public event DeviceChangedEventHandler FwWiz_SelectedDeviceChanged;

        public Task EnetDiscoveryTask;

        private void FwWiz_DeviceSelection_ScanFinished(object sender, EventArgs e)
        {
            RescanBtn.IsEnabled = true;
        }
        /// <summary>
        /// Force a new rescan of possible devices
        /// </summary>
        private void RescanForDevice()
        {
            // The button stays disabled until ScanFinished fires, so a second scan cannot be
            // started from it while one is running.
            RescanBtn.IsEnabled = false;
            // The list is rebuilt from scratch; each found device is added again through
            // EnetDeviceFound.
            DeviceSelectionStackPanel.Children.Clear();
            //Add the specified devices to the list
            //----------------------------------------ENET----------------------------------------
            if (DeviceTypeSelection == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet )
            {
                // The manual panel lives in ManualSelectionPanel, not in
                // DeviceSelectionStackPanel, so the loops over that stack panel only reach scanned
                // devices. Its clicks, unchecks and IP edits go through the same selection
                // handlers.
                var enetFwPanel = new FwWiz_EnetManualSelect(new ENET.EnetModuleInfo(false, null), false);
                enetFwPanel.DeviceClick += OnDeviceClicked;
                enetFwPanel.DeviceUnchecked += OnDeviceUnchecked;
                enetFwPanel.IpAddressChanged += Item_IpAddressChanged;
                ManualSelectionPanel.Content = enetFwPanel;
               
                // Subscribed only for the length of a scan; the continuation removes it on the UI
                // thread after ScanFinished.
                DriveSystem.EnetDeviceFound += OnAvailableModulesChanged;
                bool isOk = true;
                using (new WaitCursor())
                {
                    // The scan runs on a worker thread; the continuation posts back through the
                    // application dispatcher because it touches the button, the event
                    // subscription and the error message of a scan that threw.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            DriveSystem.ScanEthernetNetwork(System.Net.IPAddress.Parse(DriveSystem.SelectedEthernetIpLocal));
                        }
                        catch
                        {
                            isOk = false;
                        }
                    }).ContinueWith(t1 =>
                    {
                        Application.Current.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            ScanFinished?.Invoke(null, null);
                            DriveSystem.EnetDeviceFound -= OnAvailableModulesChanged;
                            if (!isOk)
                            {
                                MainWindow.ShowErrorMessage(Strings.EnetError_CouldNotScanForDevices, "", null);
                            }
                        }));
                    });
                }
            }
        }
        /// <summary>
        /// Manual IP field is inputted something
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Item_IpAddressChanged(object sender, EventArgs e)
        {
            // Only the manual panel raises IpAddressChanged. Any edit of the typed address
            // deselects every scanned device.
            var manualEditor = sender as FwWiz_EnetManualSelect;
            if (manualEditor != null)
            {
                //there is a manual selection that could be seleceted
                //Deselect the other selected other stuff
                //unselect everything else
                foreach (EnetDeviceDisplay item in DeviceSelectionStackPanel.Children)
                {
                    item.IsSelected = false;
                }

                var _ManualSelection = ManualSelectionPanel.Content as FwWiz_EnetManualSelect;
                if (_ManualSelection != null)
                {
                    System.Net.IPAddress address;
                    // The manual device is reported only when its box is checked and the typed
                    // text parses as an IP address; otherwise null is reported, meaning no device
                    // is selected.
                    if ((_ManualSelection.IsChecked) && DriveSupport.DriveEthernet.IsIpAddressValid(_ManualSelection.IP_TextBox.Text, out address))
                    {
                        if (FwWiz_SelectedDeviceChanged != null)
                        {
                            FwWiz_SelectedDeviceChanged(manualEditor.CurrentDevice, true);
                        }
                    }
                    else
                    {
                        //ip inputted is not manual
                        if (FwWiz_SelectedDeviceChanged != null)
                        {
                            FwWiz_SelectedDeviceChanged(null, true);
                        }
                    }
                }
            }
        }        
        /// <summary>
        /// Found some unregistered device. It should be inputted to the display where the user can check it if it is suitable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAvailableModulesChanged(object sender,EventArgs e)
        {
            if (DeviceTypeSelection == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                // The device may be reported while the scan is running on the worker thread, so
                // the list update is posted to the dispatcher. The sender must be an
                // EnetModuleInfo or the cast throws.
                Application.Current.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    //Create the display for the device so it will be shown on the optiOptiT Studio
                    ENET.EnetModuleInfo deviceInfo = (ENET.EnetModuleInfo)sender;

                    // Candidate files are looked up in a per-user folder under
                    // LocalApplicationData; CreateDirectory does nothing when the folder already
                    // exists.
                    string saveLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + DriveSupport.DriveSupport.APP_NAME + "\\" + "optionFirmware\\" + "ENET\\";
                    System.IO.Directory.CreateDirectory(saveLocation);
                    var compatibleFiles = ENET.Enet_FileSelection.EnetFileFilter(deviceInfo, saveLocation);
                    if (compatibleFiles.Count > 0)
                    {
                        // Only the first filtered file is checked; the update mark is set when its
                        // rating is Preferred.
                        if (compatibleFiles[0].fileRating == ENET.EnetFile.FileRating.Preferred)
                        {//set the update available visible
                            deviceInfo.UpdateAvailble = true;
                        }
                    }

                    EnetDeviceDisplay newItem = new EnetDeviceDisplay(deviceInfo, false);
                    newItem.DeviceClick += OnDeviceClicked;
                    newItem.DeviceUnchecked += OnDeviceUnchecked;
                    DeviceSelectionStackPanel.Children.Add(newItem);
                }));
            }
        }
        /// <summary>
        /// Current checkbox for the device display is checked and the sender item
        /// can be used for data transfer. Please also uncheck all the other check boxes and 
        /// Set the selection to be transmitted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnDeviceClicked(object sender, RoutedEventArgs eventArguments)
        {
            if (DeviceTypeSelection == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                EnetDeviceDisplay clickedDevice = sender as EnetDeviceDisplay;
                if (clickedDevice != null)
                {
                    //unselect everything
                    foreach (EnetDeviceDisplay item in DeviceSelectionStackPanel.Children)
                    {
                        if (item == clickedDevice)
                        {
                            item.IsSelected = true;
                            //set information about the device
                            if (FwWiz_SelectedDeviceChanged != null)
                            {
                                FwWiz_SelectedDeviceChanged(item.CurrentDevice, true);
                            }
                        }
                        else
                        {
                            item.IsSelected = false;
                        }
                    }
                }
                // A click on the manual panel deselects every scanned device and reports the
                // manual device. Its IpAddress is changed only by valid typed text.
                var manualEditor = sender as FwWiz_EnetManualSelect;
                if (manualEditor != null)
                {
                    //there is a manual selection that could be seleceted
                    //Deselect the other selected other stuff
                    foreach (EnetDeviceDisplay item in DeviceSelectionStackPanel.Children)
                    {
                        item.IsSelected = false;
                    }

                    if (FwWiz_SelectedDeviceChanged != null)
                    {
                        FwWiz_SelectedDeviceChanged(manualEditor.CurrentDevice, true);
                    }
                }
            }
        }
        /// <summary>
        /// Current checkbox for device display is unchecked, this should indicate no device should be transmitted to.
        /// If any of the other items is checked, no action is needed to be taken. If not, set the selected item at nullptr
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnDeviceUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            // Null is reported only when no scanned device is checked; the manual panel's check
            // state is not counted here.
            bool areAllUnchecked = true;
            if (DeviceTypeSelection == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                foreach (EnetDeviceDisplay item in DeviceSelectionStackPanel.Children)
                {
                    if (item.IsChecked)
                    {
                        areAllUnchecked = false;
                        break;
                    }
                }
            }

            if (areAllUnchecked)
            {
                if (FwWiz_SelectedDeviceChanged != null)
                {
                    FwWiz_SelectedDeviceChanged(null, true);
                }
            }
        }
        
        private void RescanBtn_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            RescanForDevice();
            // The rescan empties the list, so listeners are told that nothing is selected.
            if (FwWiz_SelectedDeviceChanged != null)
            {
                FwWiz_SelectedDeviceChanged(null, true);
            }
        }
    }
}
