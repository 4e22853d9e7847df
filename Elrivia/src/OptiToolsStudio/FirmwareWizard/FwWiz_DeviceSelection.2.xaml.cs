/*
 * Builds the device-choice step of the firmware wizard for Ethernet. It shows a manual IP entry
 * panel and a list of modules found by a background network scan, and reports the chosen module
 * through FwWiz_SelectedDeviceChanged: the module is passed as sender, and a null sender means
 * nothing is chosen. A scan starts in the constructor and again on the rescan button.
 * DriveSystem.EnetDeviceFound feeds found modules into the list only while a scan runs, and
 * ScanFinished re-enables the button when it ends. The click, uncheck and IP-edit handlers keep at
 * most one list row selected and decide which module, if any, is reported.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DriveSupport;
using ENET;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using Microsoft.Win32;
using System.Windows.Threading;


namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_DeviceSelection.xaml
    /// </summary>
    public partial class FwWiz_DeviceSelection
    {
        /// <summary>
        /// Set once at construction; every handler switches on it, and only the Ethernet value has
        /// a case.
        /// </summary>
        private readonly Firmware_ENET.Firmware_ENET.DeviceTypeSelection DeviceTypeSelection;
        /// <summary>
        /// Completion signal raised on the UI thread after a scan task ends; its one handler
        /// re-enables the rescan button.
        /// </summary>
        private event EventHandler ScanFinished;

        private readonly DriveSystemView DriveSystem;

        /// <summary>
        /// Raised with the selected EnetModuleInfo as sender, or with a null sender when no device
        /// is selected; the event args are always null.
        /// </summary>
        public event EventHandler FwWiz_SelectedDeviceChanged;


        public Task EnetDiscoveryTask;


        #region Constructors



        public FwWiz_DeviceSelection(DriveSystemView driveSystem, Firmware_ENET.Firmware_ENET.DeviceTypeSelection deviceTypeSelection)
        {

            DriveSystem = driveSystem;

            DeviceTypeSelection = deviceTypeSelection;

            InitializeComponent();

            // Subscribed before the first scan starts, so the first scan's completion already
            // re-enables the button.
            ScanFinished += FwWiz_DeviceSelection_ScanFinished;

            // Runs after InitializeComponent because it uses RescanBtn and the panels built from
            // XAML.
            RescanForDevice();
        }

        private void FwWiz_DeviceSelection_ScanFinished(object sender, EventArgs e)
        {
            RescanBtn.IsEnabled = true;
        }

        #endregion

        #region Minor Functions

        private void RescanForDevice()
        {
            // Stays disabled for the whole scan, which keeps a second scan, and with it a second
            // EnetDeviceFound subscription, from starting until the first has ended.
            RescanBtn.IsEnabled = false;

            // Rows from a previous scan are dropped; the handlers below cast every child to
            // EnetDeviceDisplay, so only such rows are added here.
            DeviceSelectionStackPanel.Children.Clear();


            // Only Ethernet has a case; for any other type the list stays empty and the button
            // stays disabled, since ScanFinished is never raised.
            switch (DeviceTypeSelection)
            {

                case Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet:

                    // A new manual-entry panel replaces any earlier one, starting unchecked with
                    // an empty module that takes its IP from the text box.
                    var enetItem = new FwWiz_EnetManualSelect((new EnetModuleInfo(false, null)), false);
                    enetItem.DeviceClick += OnDeviceClicked;
                    enetItem.DeviceUnchecked += OnDeviceUnchecked;
                    enetItem.IpAddressChanged += Item_IpAddressChanged;
                    ManualSelectionPanel.Content = enetItem;

                    // Subscribed only for the length of the scan; the continuation below removes
                    // it.
                    DriveSystem.EnetDeviceFound += OnAvailableModulesChanged;

                    using (var cursor = new WaitCursor())
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Runs the blocking network scan on a pool thread, and found modules
                            // arrive through EnetDeviceFound. IPAddress.Parse throws on a
                            // malformed local address, which ends the task as faulted.
                            DriveSystem.ScanEthernetNetwork(IPAddress.Parse(DriveSystem.SelectedEthernetIpLocal), null);
                        }).ContinueWith((t1) =>
                          {
                              // ContinueWith with default options runs whether the scan ended
                              // normally or threw, so the button comes back in both cases. The
                              // work is posted to the UI thread because it touches UI state, and
                              // rows queued earlier at the same Normal priority are added before
                              // it runs.
                              if (System.Windows.Application.Current.Dispatcher != null)
                                  System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                              {
                                  if (ScanFinished != null)
                                      ScanFinished(null, null);
                                  DriveSystem.EnetDeviceFound -= OnAvailableModulesChanged;
                              }));
                          
                          });
                    }



                    break;
            }
        }

        /// <summary>
        /// Runs on every key release in the manual IP box. Typing there clears all list selections.
        /// The manual module is then reported only when its box is checked and the text is a valid
        /// IP; otherwise a null sender withdraws the selection.
        /// </summary>
        private void Item_IpAddressChanged(object sender, EventArgs e)
        {
            var selectedDevice = sender as FwWiz_EnetManualSelect;
            if (selectedDevice != null)
            {
                foreach (var child in DeviceSelectionStackPanel.Children)
                {
                    ((EnetDeviceDisplay)child).IsSelected = false;
                }
                var manualDevice = ManualSelectionPanel.Content as FwWiz_EnetManualSelect;
                if (manualDevice != null)
                {
                    if (manualDevice.IsChecked && DriveEthernet.IsIpAddressValid(manualDevice.IP_TextBox.Text))
                    {
                        if (FwWiz_SelectedDeviceChanged != null)
                            FwWiz_SelectedDeviceChanged(selectedDevice.CurrentDevice, null);
                    }
                    else
                    {
                        if (FwWiz_SelectedDeviceChanged != null)
                            FwWiz_SelectedDeviceChanged(null, null);
                    }
                }
            }
        }

        #endregion

        #region Event Handlers


        /// <summary>
        /// DriveSystem calls this once per module found, with the module as sender. The row is
        /// built through the dispatcher because it changes the UI.
        /// </summary>
        private void OnAvailableModulesChanged(object sender, EventArgs e)
        {
            switch (DeviceTypeSelection)
            {
                case Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet:


                    if (System.Windows.Application.Current.Dispatcher != null)
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        var ItemFound = (EnetModuleInfo)sender;





                        // Local firmware store under the user's local application data folder.
                        // CreateDirectory does nothing when the folder already exists, so the
                        // filter always has a folder to read.
                        string ENET_ImportDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + DriveSupport.DriveSupport.APP_NAME + "\\" + "optionFirmware\\ENET\\";

                        Directory.CreateDirectory(ENET_ImportDir);

                        var fileList = Enet_FileSelection.EnetFileFilter(ItemFound, ENET_ImportDir);

                        //Run a version check on the device firmware versus the existing files.
                        if (fileList.Count > 0 && fileList[0].fileRating == EnetFile.FileRating.UpdateDevice)
                        {
                            ItemFound.UpdateAvailble = true;

                        }

                        // Rows start unselected and share their click and uncheck handlers with
                        // the manual panel.
                        var newItem = new EnetDeviceDisplay(ItemFound, false);

                        newItem.DeviceClick += OnDeviceClicked;
                        newItem.DeviceUnchecked += OnDeviceUnchecked;


                        DeviceSelectionStackPanel.Children.Add(newItem);

                    }));
                    break;
            }
        }

        /// <summary>
        /// The sender is either a list row or the manual panel. For a row, that row becomes the
        /// only selected one and is reported. For the manual panel, all rows are deselected and the
        /// manual module is reported without checking its IP text.
        /// </summary>
        private void OnDeviceClicked(object sender, RoutedEventArgs eventArguments)
        {
            switch (DeviceTypeSelection)
            {
                case Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet:
                    var selectedDevice = sender as EnetDeviceDisplay;
                    if (selectedDevice != null)
                    {
                        foreach (EnetDeviceDisplay child in DeviceSelectionStackPanel.Children)
                        {
                            if (child == selectedDevice)
                            {
                                child.IsSelected = true;
                                if (FwWiz_SelectedDeviceChanged != null)
                                    FwWiz_SelectedDeviceChanged(child.CurrentDevice, null);
                            }
                            else
                            {
                                child.IsSelected = false;
                            }

                        }
                    }
                    var manualDevice = sender as FwWiz_EnetManualSelect;
                    if (manualDevice != null)
                    {
                        foreach (EnetDeviceDisplay child in DeviceSelectionStackPanel.Children)
                        {
                            child.IsSelected = false;
                        }
                        if (FwWiz_SelectedDeviceChanged != null)
                            FwWiz_SelectedDeviceChanged(manualDevice.CurrentDevice, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// The selection is withdrawn only when no list row is still checked. For a non-Ethernet
        /// type the loop is skipped and null is always reported.
        /// </summary>
        private void OnDeviceUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            bool deviceFound = true;

            switch (DeviceTypeSelection)
            {
                case Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet:
                    foreach (var child in DeviceSelectionStackPanel.Children)
                    {
                        if (((EnetDeviceDisplay)child).IsChecked)
                        {
                            deviceFound = false;
                            break;
                        }
                    }
                    break;
            }

            if (deviceFound && FwWiz_SelectedDeviceChanged != null)
                FwWiz_SelectedDeviceChanged(null, null);
        }

        #endregion

        /// <summary>
        /// The null report tells the host the previous choice is gone, since the rescan clears the
        /// list.
        /// </summary>
        private void RescanBtn_OnClick(object sender, RoutedEventArgs e)
        {
            RescanForDevice();
            if (FwWiz_SelectedDeviceChanged != null)
                FwWiz_SelectedDeviceChanged(null, null);
        }

    }
}
