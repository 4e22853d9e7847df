/*
 * Lets the user choose how the program talks to a drive: a Bluetooth classic serial port, a wired
 * RS485 port, BLE through the inbuilt adapter (BLES) or through an adapter on a serial port
 * (BLED), or Ethernet. The constructor builds the type list from branding flags, fills the port
 * and Ethernet lists from the DriveSystemView, and subscribes to its device-found events.
 * currentCommunicationsType is the shared state: the type combo, the BLE port combo and
 * CheckBleSelection change it, and visibility, device clicks, Connect and the closing handler
 * branch on it. OK runs ConnectToNetwork, which writes the chosen port or peer IP into the drive,
 * calls SetupCommunication, may ask for a new PIN, and then closes the dialog. Devices found by
 * scans arrive through events and are added as display items through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BLE;
using DriveSupport;
using Ekc;
using ENET;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Timer = System.Windows.Forms.Timer;
namespace Elrivia.OptiToolsStudio.Comms_Setting
{
    /// <summary>
    /// Opens for each communication's type with an enumerator. Will default to 
    /// what is tored as the most recently used comms type (held within program settings)
    /// Logic has been put i place that disables/enables items of the comms type upon opening
    /// e.g. Disable bluetooth type if it is not enabled/ not present.
    /// Greyed out options will remain until something becomes avaialbe e.g. if bluetooth on board
    /// is disabled then BT combo box remains empty.
    /// </summary>
    internal partial class CommsSettingsDialog : Window
    {
        // Holds copy of new/selected devices from default when dialog boxes opens 
        private readonly string[] communicationsAllSerialPorts;
        /// <summary>
        /// Drive model that the dialog reads its stored settings from and writes the chosen
        /// connection into. It also raises the BLE and Ethernet device-found events.
        /// </summary>
        private readonly DriveSystemView driveSystem;
        /// <summary>
        /// Set only in the constructor, when the helper reports inbuilt BLE support. When true,
        /// index 0 of BLEComPorts is the inbuilt entry, and BLEComPorts_OnSelectionChanged maps
        /// that index to BLES.
        /// </summary>
        private readonly bool hasInternalBtOption;
        /// <summary>
        /// Windows Forms timer with a 3000 ms interval. Disconnect starts it, and its tick
        /// re-enables the scan button and the BLE port box, so a new scan cannot begin within about
        /// three seconds of a disconnect.
        /// </summary>
        private readonly Timer scanButtonTimer;
        /// <summary>
        /// Branding flags read once in the constructor. They decide which entries
        /// AddOptionsToCommsTypes adds and whether a grid is Collapsed or Hidden when its type is
        /// not current.
        /// </summary>
        private readonly bool supportBle;
        private readonly bool supportBt;
        private readonly bool supportEthernet;
        /// <summary>
        /// BLE device picked in the device list. Connect reads its Name, FullName and
        /// CommunicationObject in both the BLED and BLES branches. OnDeviceUnchecked sets it to
        /// null once no BLE item stays checked.
        /// </summary>
        private BleDeviceInformation bleSelectedDevice;
        private readonly CommsSettingsHelper CommsHelper;
        /// <summary>
        /// Type as edited in the dialog. It starts from the drive's stored type and is written back
        /// to driveSystem.CommsType only in ConnectToNetwork, after Connect has succeeded.
        /// </summary>
        private CommsType currentCommunicationsType;
        /// <summary>
        /// Ethernet display item that is selected. Its CurrentDevice.IpAddress becomes the peer
        /// unless the manual IP box is checked.
        /// </summary>
        private EnetDeviceDisplay ethernetSelectedDevice;
        /// <summary>
        /// Local addresses from the last SetupEthernet call. The local IP combo uses this list as
        /// its ItemsSource, so the combo's selected index maps straight into it.
        /// </summary>
        private List<IPAddress> localIpList;
        /// <summary>
        /// When true, the helper leaves out ports it filters. The show-all check boxes set it to
        /// the negation of their checked state.
        /// </summary>
        private bool applyFilter = true;
        /// <summary>
        /// Devices reported during the current scan, used to drop repeated reports with the same
        /// Address. A new list replaces it on each scan button click and in each ScanNetwork call.
        /// </summary>
        private List<BleDeviceInformation> deviceList = new List<BleDeviceInformation>();

        /// <summary>
        /// Setup Comms settings dialog
        /// </summary>
        /// <param name="driveSystem">Access information about which options are supported
        ///  for which brand(se) of product we are using for the current drive</param>
        internal CommsSettingsDialog(DriveSystemView driveSystem)
        {
            InitializeComponent();
            this.driveSystem = driveSystem;
            // The helper is created before anything that asks it for BLE support, port lists or
            // local IPs.
            CommsHelper = new CommsSettingsHelper(driveSystem);
            supportBt = Branding.BTStandardSupported;
            supportEthernet = Branding.EthernetSupported;
            supportBle = Branding.BLESupported;
            // Must be set before AddOptionsToCommsTypes, which selects the combo entry for this
            // type. The SelectionChanged handler attached in code is added only near the end of
            // the constructor, so this first selection does not run that handler.
            currentCommunicationsType = driveSystem.CommsType;

            AddOptionsToCommsTypes();

            // With inbuilt support the warning shows only the turned-on text. Otherwise the
            // not-supported line is appended after a CRLF, and no inbuilt entry is offered in
            // BLEComPorts.
            if (CommsHelper.IsInternalBleSupported())
            {
                hasInternalBtOption = true;
                bleWarningTextBlock.Text = Strings.commsBLETurnedOn;
            }
            else
            {
                bleWarningTextBlock.Text = Strings.commsBLETurnedOn + "\r\n" + Strings.commsBLENotSupported;
            }

            // Port slots used throughout the dialog: index 0 is Bluetooth classic, 1 is RS485 and
            // 2 is the BLE adapter. This must come before RefreshCommports, whose
            // UpdateCommsPortSelection reads these slots.
            communicationsAllSerialPorts = driveSystem.AllSerialPorts;
            SetupEthernet();
            RefreshCommports();
            // Draws the BLE panel and scan button label from any BLE device the drive already
            // holds.
            UpdateCurrentDevice();
            // Stays subscribed while the dialog is open. The handler ignores reports while the
            // current type is not BLES or BLED.
            driveSystem.BleDeviceFound += DriveSystem_BLEDeviceFound;
            // Each known module is listed. The one whose IP equals the stored peer is shown
            // selected and becomes ethernetSelectedDevice; if several share that IP, the last one
            // in the list is kept.
            foreach (var e in driveSystem.AvailableEthernetModules)
            {
                var enetDisplayItem = new EnetDeviceDisplay(e, driveSystem.SelectedEthernetIpPeer == e.IpAddress);
                ethernetDevicesStackPanel.Children.Add(enetDisplayItem);
                enetDisplayItem.DeviceClick += OnDeviceClicked;
                enetDisplayItem.DeviceUnchecked += OnDeviceUnchecked;
                if (driveSystem.SelectedEthernetIpPeer == e.IpAddress)
                {
                    ethernetSelectedDevice = enetDisplayItem;
                }
            }

            ethernetIPTextBox.Text = driveSystem.SelectedEthernetIpPeer;
            ethernetManualCheckBox.IsChecked = false;
            // SetupVisibility enables OK for Wired and Bluetooth and disables it for BLE. For BLE
            // it also runs CheckBleSelection, which can turn the stored BLE type into BLES or BLED
            // according to the selected port entry.
            SetupVisibility();
            BTShowAllComms.IsChecked = false;
            rs485ShowAllComms.IsChecked = false;
            // All three show-all boxes share one handler, which keeps their states in step and
            // refreshes every port list.
            BTShowAllComms.Click += ShowAllComms_OnClick;
            rs485ShowAllComms.Click += ShowAllComms_OnClick;
            BLEShowAllComms.Click += ShowAllComms_OnClick;
            BLEComPorts.SelectionChanged += BLEComPorts_OnSelectionChanged;
            CommunicationTypes.SelectionChanged +=
                CommunicationTypes_OnSelectionChanged;
            // The timer is created last. It is only started by Disconnect, and its tick handler
            // stops it.
            scanButtonTimer = new Timer() { Interval = 3000 };
            scanButtonTimer.Tick += ScanButtonTimerOnTick;
        }

        private void RefreshCommports()
        {
            // The handler is detached while the list is cleared and refilled. Otherwise the
            // passing selection changes would switch currentCommunicationsType between BLES and
            // BLED.
            BLEComPorts.SelectionChanged -= BLEComPorts_OnSelectionChanged;
            BLEComPorts.Items.Clear();
            BTComPorts.Items.Clear();
            RS485ComPorts.Items.Clear();

            string[] bleComPorts, btComPorts, rs485ComPorts;

            // The helper splits the serial ports into BLE, Bluetooth classic and RS485 lists.
            // applyFilter decides whether the ports it filters are left out.
            CommsHelper.GetSerialPortInformation(applyFilter, out bleComPorts, out btComPorts, out rs485ComPorts);

            // The inbuilt entry is added before the ports so that it sits at index 0. Both
            // UpdateCommsPortSelection and BLEComPorts_OnSelectionChanged rely on that index.
            if (hasInternalBtOption)
            {
                BLEComPorts.Items.Add(Strings.commsSetupInbuiltBLEText);
            }

            CommsHelper.AddItemsToComboBox(BLEComPorts, bleComPorts);
            CommsHelper.AddItemsToComboBox(BTComPorts, btComPorts);
            CommsHelper.AddItemsToComboBox(RS485ComPorts, rs485ComPorts);
            // Restores each combo's selection from the stored port slots after the lists are
            // refilled.
            UpdateCommsPortSelection();

            BLEComPorts.SelectionChanged += BLEComPorts_OnSelectionChanged;
        }

        private void AddOptionsToCommsTypes()
        {
            // Wired is always added. The other three entries depend on branding, and the list
            // order is Bluetooth, Wired, BLE, Ethernet.
            if (supportBt)
            {
                CommunicationTypes.Items.Add(BrandingStrings.optiStickBTMenuName);
            }

            CommunicationTypes.Items.Add(Strings.commsTypeWired);

            if (supportBle)
            {
                CommunicationTypes.Items.Add(BrandingStrings.optiStickBLEMenuName);
            }

            if (supportEthernet)
            {
                CommunicationTypes.Items.Add(Strings.commsTypeEthernet);
            }

            // BLED and BLES share the one BLE entry. If the stored type's entry was not added,
            // IndexOf returns -1 and setting SelectedIndex to -1 leaves nothing selected.
            switch (currentCommunicationsType)
            {
                case CommsType.Bluetooth:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(
                        BrandingStrings.optiStickBTMenuName);
                    break;
                case CommsType.Wired:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(
                        Strings.commsTypeWired);
                    break;
                case CommsType.BLED:
                case CommsType.BLES:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(
                        BrandingStrings.optiStickBLEMenuName);
                    break;
                case CommsType.Ethernet:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(
                        Strings.commsTypeEthernet);
                    break;
            }
        }

        private void CommunicationTypes_OnSelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // The selected text is compared with the same strings that AddOptionsToCommsTypes
            // added. A null or unmatched item leaves the type unchanged.
            var selected = (sender as ComboBox)?.SelectedItem as string;
            if (selected == BrandingStrings.optiStickBTMenuName)
            {
                currentCommunicationsType = CommsType.Bluetooth;
            }
            else if (selected == Strings.commsTypeWired)
            {
                currentCommunicationsType = CommsType.Wired;
            }
            else if (selected == BrandingStrings.optiStickBLEMenuName)
            {
                // BLE starts as BLES. CheckBleSelection, reached through SetupVisibility,
                // switches it to BLED when an adapter port rather than the inbuilt entry is
                // selected.
                currentCommunicationsType = CommsType.BLES;
            }
            else if (selected == Strings.commsTypeEthernet)
            {
                currentCommunicationsType = CommsType.Ethernet;
                // Local addresses are read again each time Ethernet is chosen.
                SetupEthernet();
            }

            // Visibility is worked out before UpdateCurrentDevice, so CheckBleSelection has
            // settled BLES or BLED before the BLE panel is redrawn.
            SetupVisibility();
            UpdateCurrentDevice();
        }

        private void SetupEthernet()
        {
            localIpList = CommsHelper.GetLocalIpAddress();
            // ItemsSource is cleared first because WPF does not allow Items to be changed while
            // ItemsSource is in use.
            ethernetLocalIPComboBox.ItemsSource = null;
            ethernetLocalIPComboBox.Items.Clear();

            // With no local address the combo holds only a warning string. The method returns
            // early, so the selected-peer label keeps its previous text.
            if (localIpList.Count == 0)
            {
                ethernetLocalIPComboBox.Items.Add(Strings.commsEthernetLocalIpNotFoundWarning);
                return;
            }

            ethernetLocalIPComboBox.ItemsSource = localIpList;
            var index = 0;

            // Selects the address whose text equals the stored local IP. The counter tracks the
            // position, so a match at the second address gives index 1. With no match, nothing is
            // selected.
            foreach (var x in localIpList)
            {
                if (x.ToString() == driveSystem.SelectedEthernetIpLocal)
                {
                    ethernetLocalIPComboBox.SelectedIndex = index;
                    break;
                }

                index++;
            }

            // The label shows the stored peer when it parses as a valid IP, and the no-selection
            // text otherwise. Either value follows the label text and two spaces.
            ethernetSelectedModuleIPLabel.Content =  DriveEthernet.IsIpAddressValid(driveSystem.SelectedEthernetIpPeer, out _) ? Strings.commsEthernetSelectedIPLabel + "  " + driveSystem.SelectedEthernetIpPeer : Strings.commsEthernetSelectedIPLabel + "  " + Strings.commsEthernetNoSelectedIP;
        }

        private void ConnectToNetwork()
        {       
            // The wait cursor is passed by ref into Connect. The BLE branches there can dispose it
            // while a PIN dialog is open and create a new one afterwards.
            var curs = new WaitCursor();
            var optistickName = "";
            // The first attempt passes an empty PIN, so Connect asks the user for one when pairing
            // needs it. A true result means failure or cancellation, and the dialog stays open.
            if (Connect("", ref curs, ref optistickName))
            {
                curs.Dispose();
                return;
            }

            // The type is committed to the drive only after Connect has written the matching port
            // or peer settings.
            driveSystem.CommsType = currentCommunicationsType;

            // If SetupCommunication fails, the dialog stays open so the user can change the
            // settings.
            if (!driveSystem.SetupCommunication())
            {
                curs.Dispose();
                curs.Dispose();
                return;
            }
            
            //delay before reading ble features
            Thread.Sleep(250);
            // When the connected stick reports security enabled, the user is told, then asked for
            // a new PIN in Changing mode. An empty answer disconnects and shows an error.
            // Otherwise Connect runs again with that PIN before the dialog closes.
            if(driveSystem.CheckOptistickEnabledFeatures().IsSecurityEnabled)
            {
                MainWindow.ShowInformationMessage(string.Format(Strings.OptistickSecurityInfoMessage, BrandingStrings.optiStickBLEMenuName), "", this);

                var pinCode = ChangePairingKey(optistickName);
                if (string.IsNullOrEmpty(pinCode))
                {
                    Disconnect();
                    MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                    curs.Dispose();
                    return;
                }

                if(Connect(pinCode, ref curs, ref optistickName))
                {
                    curs.Dispose();
                    return;
                }
            }
            
            // Reached only after setup succeeded and, when security was enabled, after the second
            // Connect succeeded.
            Close();
            curs.Dispose();
        }

        /// <summary>
        /// Connects to selected communication type.
        /// </summary>
        /// <param name="pinCode">Skips if pin value is not emptfy.</param>
        /// <returns>If cannot connect, returns true.</returns>
        private bool Connect(string pinCode, ref WaitCursor curs, ref string optistickName)
        {
            // Each branch writes the user's choice into the drive. optistickName is passed by ref
            // so the BLE branches can hand the device name back to ConnectToNetwork for the PIN
            // change prompt.
            switch (currentCommunicationsType)
            {
                case CommsType.Bluetooth:
                    // The combo shows friendly names. The converted port name goes into slot 0,
                    // the whole array is written back, and that port becomes the active one.
                    communicationsAllSerialPorts[0] = driveSystem.ConvertRs485FriendlyNameToComPort(BTComPorts.SelectedItem as string);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[0];
                    break;
                case CommsType.Wired:
                    communicationsAllSerialPorts[1] = driveSystem.ConvertRs485FriendlyNameToComPort(RS485ComPorts.SelectedItem as string);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[1];
                    break;
                case CommsType.Ethernet:
                    // Manual entry takes priority over a device picked in the list. Text that is
                    // not a valid IP shows an error and reports failure.
                    if (ethernetManualCheckBox.IsChecked == true)
                    {
                        if (!DriveEthernet.IsIpAddressValid(ethernetIPTextBox.Text, out _))
                        {
                            MainWindow.ShowErrorMessage(Strings.commsEthernetWrongIPWarning, "", this);
                            curs.Dispose();
                            return true;
                        }
                        driveSystem.SelectedEthernetIpPeer = ethernetIPTextBox.Text;
                        break;
                    }

                    // With no manual entry and no selected device, the stored peer is left as it
                    // is and the connection goes ahead with it.
                    if (ethernetSelectedDevice != null)
                    {
                        driveSystem.SelectedEthernetIpPeer = ethernetSelectedDevice.CurrentDevice.IpAddress;
                    }

                    break;
				case CommsType.BLED:
                    // Any existing BLE link is dropped before the adapter port is changed.
                    driveSystem.BLEDisconnectDevice();

                    communicationsAllSerialPorts[2] = driveSystem.ConvertRs485FriendlyNameToComPort(BLEComPorts.SelectedItem as string);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[2];

                    optistickName = bleSelectedDevice.Name;

                    // The user is asked for a PIN only when the device needs pairing and no PIN
                    // was supplied. Cancelling the PIN dialog returns failure without an error
                    // message.
                    if (CommsSettingsHelper.IsPairingRequired(bleSelectedDevice.FullName) && string.IsNullOrEmpty(pinCode))
                    {
                        curs.Dispose();
                        pinCode = GetPairingKeyFromUser(bleSelectedDevice.Name);
                        if (string.IsNullOrEmpty(pinCode))
                            return true;
                        
                        curs = new WaitCursor();
                    }

                    // The adapter scan stored a scan-response object on the device, and it is
                    // passed to the drive together with the PIN.
                    if (!driveSystem.BLEDConnectDevice(
                            bleSelectedDevice.CommunicationObject as BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t, pinCode))
                    {
                        MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                        curs.Dispose();
                        return true;
                    }
                    // Recording the device on the drive is what UpdateCurrentDevice uses to show
                    // it as connected.
                    driveSystem.BluetoothLowEnergy = bleSelectedDevice;
                    break;
                case CommsType.BLES:
                    driveSystem.BLEDisconnectDevice();
                    
                    optistickName = bleSelectedDevice.Name;

                    // Worked out once from FullName and used for every attempt in the loop below.
                    var isPairingRequired = CommsSettingsHelper.IsPairingRequired(bleSelectedDevice.FullName);
                    
                    DriveBLE.ConnectionStatus connectionSuccessFlag;
                    var connectTryout = 0;
                    var firstPairing = true;
                    // IncorrectPinCode is the only status that leads to another try, each time with a
                    // PIN newly asked from the user. Any other status ends the loop at once, and
                    // the loop ends after three IncorrectPinCode results. The first prompt appears
                    // only when pairing is required and the device is not paired yet, and it is
                    // shown at most once per call.
                    do
                    {
                        // Example: pairing is required and the device is unpaired. The user enters
                        // a PIN, and the connect attempt returns IncorrectPinCode, so the count
                        // becomes 1 and the user is asked again. A later Success breaks out of the
                        // loop.
                        var optiStickProperty = bleSelectedDevice.CommunicationObject as BLE.OptiStickProperty;
                        if ((isPairingRequired && !optiStickProperty.IsPaired) && firstPairing)
                        {
                            curs.Dispose();
                            pinCode = GetPairingKeyFromUser(bleSelectedDevice.Name.Trim());
                            if (string.IsNullOrEmpty(pinCode))
                                return true;

                            firstPairing = false;
                            curs = new WaitCursor();
                        }

                        // The returned status is the only thing that decides whether the loop goes
                        // round again.
                        connectionSuccessFlag = driveSystem.BleConnectDevice(optiStickProperty, pinCode, isPairingRequired);
                        if(connectionSuccessFlag != DriveBLE.ConnectionStatus.IncorrectPinCode)
                            break;

                        connectTryout++;
                        pinCode = GetPairingKeyFromUser(bleSelectedDevice.Name);

                    } while (connectTryout < 3);
                    
                    // IncorrectPinCode on the last try falls to the default branch along with every
                    // other status that is not success or CannotPair, which offers to
                    // unpair and scan again.
                    switch (connectionSuccessFlag)
                    {
                        // On success the device is recorded on the drive and Connect returns false
                        // below.
                        case DriveBLE.ConnectionStatus.Success:
                            driveSystem.BluetoothLowEnergy = bleSelectedDevice;
                            break;
                        case DriveBLE.ConnectionStatus.CannotPair:
                            MainWindow.ShowErrorMessage(Strings.IncorrectPinCode, "", this);
                            curs.Dispose();
                            return true;
                        default:
                            // Asks the user whether to retry. On Yes the device is unpaired by
                            // name and a new scan starts, so it can be picked again. Either answer
                            // reports failure.
                            var result = MainWindow.ShowQuestionMessage("Unpair and retry?");
                            if(result == MessageBoxResult.Yes)
                            {
                                driveSystem.BLEUnpairDevice(bleSelectedDevice.Name);
                                ScanNetwork();
                            }

                            curs.Dispose();
                            return true;
                    }

                    break;
            }

            // False tells ConnectToNetwork that the settings were applied, so it goes on to
            // SetupCommunication.
            return false;
        }

        private string ChangePairingKey(string name)
        {
            // Opens the same PIN dialog in Changing mode. ConnectToNetwork uses it after a
            // connection when security is enabled.
            return GetPairingKeyFromUser(name, PinConfig.Changing);
        }
        
        private string GetPairingKeyFromUser(string name, PinConfig config = PinConfig.Entering)
        {
            // The PIN dialog is modal and owned by this window. A null or empty PIN becomes
            // string.Empty, so callers test the result with IsNullOrEmpty.
            var win = new EnterBlePin(name, config, driveSystem) {Owner = this};
            win.ShowDialog();
            return string.IsNullOrEmpty(win.PinCode) ? string.Empty : win.PinCode;
        }

        private void UpdateCommsPortSelection()
        {
            // The helper finds the combo entry for the port stored in slot 1 (RS485), then for
            // slot 0 (Bluetooth classic).
            string rsportStr = communicationsAllSerialPorts[1];
            RS485ComPorts.SelectedIndex = CommsHelper.GetIndexOfSerialPort(RS485ComPorts, rsportStr);
            string btportStr = communicationsAllSerialPorts[0];
            BTComPorts.SelectedIndex = CommsHelper.GetIndexOfSerialPort(BTComPorts, btportStr);

            // Under BLES the first entry is selected, which is the inbuilt option when
            // hasInternalBtOption is set.
            if (currentCommunicationsType == CommsType.BLES)
            {//Device uses inbuilt as default when drive gui first opens.
                BLEComPorts.SelectedIndex = 0;
                return;
            }

            // Under BLED, the entry for the adapter port stored in slot 2 is selected.
            string bleportsStr = communicationsAllSerialPorts[2];
            BLEComPorts.SelectedIndex = CommsHelper.GetIndexOfSerialPort(BLEComPorts, bleportsStr);
        }

        private void UpdateCurrentDevice()
        {
            // Only the BLE types change anything here; under other types the BLE panel is left as
            // it is.
            if (currentCommunicationsType == CommsType.BLED ||
                currentCommunicationsType == CommsType.BLES)
            {
                // With a connected BLE device, the panel shows only that device as connected and
                // the scan button becomes Disconnect. Otherwise the panel is emptied and the
                // button reads Scan.
                if (driveSystem.BluetoothLowEnergy != null)
                {
                    bleDevicesStackPanel.Children.Clear();
                    var bleDisplayItem = new OptiStickItemDisplay(driveSystem.BluetoothLowEnergy, true);
                    bleDevicesStackPanel.Children.Add(bleDisplayItem);
                    bleScanButton.Content = Strings.bleSettingDisconnectButton;
                }
                else
                {
                    bleDevicesStackPanel.Children.Clear();
                    bleScanButton.Content = Strings.bleSettingScanButton;
                }

                // The type combo is locked while a BLE device is connected, so the type cannot
                // change under a live link.
                CommunicationTypes.IsEnabled = driveSystem.BluetoothLowEnergy == null;

                //BLE ports for inbuilt BT or external adapter which will not scan while BLE is connected 
                BLEComPorts.IsEnabled = driveSystem.BluetoothLowEnergy == null;
                BLEShowAllComms.IsEnabled = driveSystem.BluetoothLowEnergy == null;
            }
        }

        /// <summary>
        /// Timer which count 3 seconds until enable button after disconnecting 
        /// </summary>
        private void ScanButtonTimerOnTick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the timer fire once per Disconnect.
            scanButtonTimer.Stop();
            bleScanButton.IsEnabled = true;

            BLEComPorts.IsEnabled = true;
        }

        private void BleScanButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Scan and Disconnect share one button. Its role follows whether the drive holds a BLE
            // device, as set up by UpdateCurrentDevice.
            deviceList = new List<BleDeviceInformation>();

            if (driveSystem.BluetoothLowEnergy == null)
            {
                // On failure ScanNetwork has already shown an error, and the controls stay enabled
                // so the user can try again.
                if (!ScanNetwork())
                {
                    return;
                }

                //No buttons allowed while scanning but leave enabled the close button if we want to cancel
                bleScanButton.IsEnabled = false;

                BLEComPorts.IsEnabled = false;
            }
            else
            {
                Disconnect();
            }
        }

        private void Disconnect()
        {
            // The scan button and port box are disabled after SetupVisibility and
            // UpdateCurrentDevice, because SetupVisibility_BLE enables them. The timer tick
            // enables them again.
            driveSystem.BLEDisconnectDevice();
            SetupVisibility();
            UpdateCurrentDevice();
            scanButtonTimer.Start();
            bleScanButton.IsEnabled = false;
            BLEComPorts.IsEnabled = false;
        }

        private bool ScanNetwork()
        {
            // Returns false after showing an error. It returns true when a scan started for the
            // current BLE type, and also when the type is neither BLES nor BLED, in which case
            // nothing is done.
            deviceList = new List<BleDeviceInformation>();
            using (new WaitCursor())
            {
                if (currentCommunicationsType == CommsType.BLED)
                {
                    // The selected adapter port goes into slot 2 and becomes the active port
                    // before the adapter is set up on it.
                    communicationsAllSerialPorts[2] = driveSystem.ConvertRs485FriendlyNameToComPort(BLEComPorts.SelectedItem as string);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[2];
                    // When setup fails, a non-empty blockedPort is itself shown as the error text.
                    // An empty one gets the generic message.
                    bool bledSetUp = driveSystem.BledUpdateComms(communicationsAllSerialPorts[2],
                        out var blockedPort);
                    if (!bledSetUp)
                    {
                        if (string.IsNullOrEmpty(blockedPort))
                        {
                            MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                            return false; // Other error
                        }

                        MainWindow.ShowErrorMessage(blockedPort, "", this);
                        return false;
                    }

                    if (!driveSystem.BledScanNetwork())
                    {
                        MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                        return false;
                    }

                    // The list is cleared only after the scan has started successfully.
                    bleDevicesStackPanel.Children.Clear();
                }
                else if (currentCommunicationsType == CommsType.BLES)
                {
                    // Item1 reports success. Item2 chooses between the on-board error message and
                    // the general BLE error.
                    var scanResult = driveSystem.BleScanNetwork();
                    var scanSuccess = scanResult.Item1;
                    var inbuildClicked = scanResult.Item2;
                    if (!scanSuccess)
                    {
                        if (inbuildClicked)
                        {
                            MainWindow.ShowErrorMessage(Strings.bleSettingOnBoardCommsErrorMsg, "", this);
                            return false; // Drives BT on board error
                        }

                        MainWindow.ShowErrorMessage(Strings.commsBLEError, "", this);
                        return false; // Other error
                    }

                    bleDevicesStackPanel.Children.Clear();
                }
            }

            return true;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            ConnectToNetwork();
        }

        /// <summary>
        /// Setup the visible options based on the selected communications type.
        /// </summary>
        private void SetupVisibility()
        {
            // Each sub-method shows or hides its own grid. Only Wired and Bluetooth enable OK, and
            // BLE disables it; Ethernet leaves OK as it was until a device is clicked or the
            // manual box is used.
            SetupVisibility_RS485();
            SetupVisibility_BT();
            SetupVisibility_BLE();
            SetupVisibility_Ethernet();
        }

        private void DriveSystem_BLEDeviceFound(object sender, EventArgs e)
        {
            // Reports are ignored unless the current type is BLES or BLED.
            if (!(currentCommunicationsType == CommsType.BLES ||
                  currentCommunicationsType == CommsType.BLED))
            {
                return;
            }

            BleDeviceInformation deviceInfo = null;

            // The sender type must match the BLE type: an OptiStickProperty under BLES, or an
            // adapter scan response under BLED. Any other pairing is dropped.
            if (sender is OptiStickProperty typeCore && currentCommunicationsType == CommsType.BLES)
            {
                deviceInfo = new BleDeviceInformation(typeCore);
            }
            else if (sender is BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t typePrevious && currentCommunicationsType == CommsType.BLED)
            {
                deviceInfo = new BleDeviceInformation(typePrevious);
            }

            if (deviceInfo == null)
            {
                return;
            }

            // Invalid devices and devices of unknown type are not listed.
            if (!deviceInfo.IsValid)
            {
                return;
            }

            if (deviceInfo.DeviceType == BleDeviceInformation.BleType.Unknown)
            {
                return;
            }

            // Duplicates are found by Address. deviceList is checked and updated on the calling
            // thread, before any dispatcher call.
            if (deviceList.Any(x => x.Address == deviceInfo.Address))
                return;

            deviceList.Add(deviceInfo);

            // The display item is created inside a dispatcher Invoke, since WPF controls belong to
            // the UI thread. A nested Invoke on the panel's dispatcher then adds it. Both calls
            // are synchronous, so the handler returns only after the item is shown.
            Action deviceRefreshMethodWrapper = delegate
            {
                var bleDisplayItem = new OptiStickItemDisplay(deviceInfo, false);
                bleDisplayItem.DeviceClick += OnDeviceClicked;
                bleDisplayItem.DeviceUnchecked += OnDeviceUnchecked;
                Action deviceRefreshMethod = () =>
                {
                    bleDevicesStackPanel.Children.Add(bleDisplayItem);
                };
                bleDevicesStackPanel.Dispatcher?.Invoke(deviceRefreshMethod);
            };
            Dispatcher?.Invoke(deviceRefreshMethodWrapper);
        }

        private void OnDeviceClicked(object sender, RoutedEventArgs eventArguments)
        {
            // Selection works like a radio group: the clicked item is marked selected and
            // remembered, and every other item in the same panel is deselected. The BLED and BLES
            // branches do the same thing.
            if (currentCommunicationsType == CommsType.BLED)
            {
                var optiStickItemDisplay = sender as OptiStickItemDisplay;
                foreach (OptiStickItemDisplay displayItem in bleDevicesStackPanel.Children)
                {
                    if (displayItem == optiStickItemDisplay)
                    {
                        if (displayItem != null)
                        {
                            displayItem.IsSelected = true;
                            bleSelectedDevice = displayItem.Device;
                        }
                        continue;
                    }

                    displayItem.IsSelected = false;
                }
            }
            else if (currentCommunicationsType == CommsType.BLES)
            {
                var optiStickItemDisplay = sender as OptiStickItemDisplay;
                foreach (OptiStickItemDisplay displayItem in bleDevicesStackPanel.Children)
                {
                    if (displayItem == optiStickItemDisplay)
                    {
                        if (displayItem != null)
                        {
                            displayItem.IsSelected = true;
                            bleSelectedDevice = displayItem.Device;
                        }
                        continue;
                    }

                    displayItem.IsSelected = false;
                }
            }
            else if (currentCommunicationsType == CommsType.Ethernet)
            {
                // Ethernet items use ethernetDevicesStackPanel and set ethernetSelectedDevice
                // instead of the BLE selection.
                var enetDeviceDisplay = sender as EnetDeviceDisplay;
                foreach (EnetDeviceDisplay displayItem in ethernetDevicesStackPanel.Children)
                {
                    if (displayItem == enetDeviceDisplay)
                    {
                        if (displayItem != null)
                        {
                            displayItem.IsSelected = true;
                            ethernetSelectedDevice = displayItem;
                        }
                        continue;
                    }

                    displayItem.IsSelected = false;
                }
            }

            // OK is enabled when a device of the current type is selected.
            okButton.IsEnabled = currentCommunicationsType == CommsType.Ethernet
                ? ethernetSelectedDevice != null
                : bleSelectedDevice != null;
        }

        private void OnDeviceUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            // The selection is cleared only when no item in the panel is still checked. The same
            // flag is also used for Ethernet items.
            var noBlesStillActive = true;
            if (currentCommunicationsType == CommsType.BLED ||
                currentCommunicationsType == CommsType.BLES)
            {
                foreach (OptiStickItemDisplay displayItem in bleDevicesStackPanel.Children)
                {
                    if (displayItem.IsChecked)
                    {
                        noBlesStillActive = false;
                        break;
                    }
                }

                if (noBlesStillActive)
                {
                    bleSelectedDevice = null;
                }
            }
            else if (currentCommunicationsType == CommsType.Ethernet)
            {
                foreach (EnetDeviceDisplay displayItem in ethernetDevicesStackPanel.Children)
                {
                    if (displayItem.IsChecked)
                    {
                        noBlesStillActive = false;
                        break;
                    }
                }

                if (noBlesStillActive)
                {
                    ethernetSelectedDevice = null;
                }
            }

            // OK is worked out the same way as in OnDeviceClicked, so unchecking the last item
            // disables it.
            okButton.IsEnabled = currentCommunicationsType == CommsType.Ethernet
                ? ethernetSelectedDevice != null
                : bleSelectedDevice != null;
        }

        /// <summary>
        /// Setups cancel button. Button: Cancel.
        /// Applies a cancel and closes the window
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void EthernetRefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first stops a repeated click from attaching the handler twice.
            driveSystem.EnetDeviceFound -= DriveSystem_EnetDeviceFound;

            // The refresh button, Ethernet grid and type combo stay disabled until the scan task
            // has finished.
            ethernetRefreshButton.IsEnabled = false;
            EthernetGrid.IsEnabled = false;
            CommunicationTypes.IsEnabled = false;

            using (new WaitCursor())
            {
                ethernetDevicesStackPanel.Children.Clear();
                driveSystem.EnetDeviceFound += DriveSystem_EnetDeviceFound;
                using (new WaitCursor())
                {
                    // The scan runs on a background task. IPAddress.Parse runs inside that task,
                    // so an unparsable stored local address faults the task. The continuation has
                    // no conditions, so it runs either way, and the wait cursors are disposed as
                    // soon as the task is started.
                    Task.Factory.StartNew(() =>
                        driveSystem.ScanEthernetNetwork(IPAddress.Parse(driveSystem.SelectedEthernetIpLocal), null))
                        .ContinueWith(t1 =>
                        {
                            // The continuation runs off the UI thread, so it posts back to the
                            // application dispatcher. It detaches the handler so later reports are
                            // not listed, then re-enables the controls.
                            Application.Current.Dispatcher?.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(() =>
                                {
                                    driveSystem.EnetDeviceFound -= DriveSystem_EnetDeviceFound;
                                    ethernetRefreshButton.IsEnabled = true;
                                    CommunicationTypes.IsEnabled = true;
                                    EthernetGrid.IsEnabled = true;
                                })
                            );
                        });
                }
            }
        }

        private void DriveSystem_EnetDeviceFound(object sender, EventArgs e)
        {
            // Modules are accepted only while the type is Ethernet. The UI work is posted
            // asynchronously with BeginInvoke.
            if (sender is EnetModuleInfo device && currentCommunicationsType == CommsType.Ethernet)
            {
                Application.Current.Dispatcher?.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        var localDev = device;
                        try
                        {
                            // Builds a folder under LocalApplicationData with the APP_NAME,
                            // optionFirmware and ENET levels. CreateDirectory does nothing if it
                            // already exists.
                            var tempDir = Environment.GetFolderPath(
                                                  Environment.SpecialFolder.LocalApplicationData) +
                                              "\\" + DriveSupport.DriveSupport.APP_NAME + "\\optionFirmware\\ENET\\";

                            Directory.CreateDirectory(tempDir);
                            var list = Enet_FileSelection.EnetFileFilter(localDev, tempDir);
                            // The module is flagged only when the first file returned is rated
                            // Preferred; an empty list leaves it unflagged.
                            if (list.Count > 0 && list[0].fileRating == EnetFile.FileRating.Preferred)
                            {
                                localDev.UpdateAvailble = true;
                            }
                        }
                        catch
                        {
                            // ignored
                        }

                        // Items found by a scan are added unselected.
                        var enetDisplayItem = new EnetDeviceDisplay(localDev, false);
                        enetDisplayItem.DeviceClick += OnDeviceClicked;
                        enetDisplayItem.DeviceUnchecked += OnDeviceUnchecked;
                        ethernetDevicesStackPanel.Children.Add(enetDisplayItem);
                    })
                );
            }
        }

        private void EthernetLocalIPComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards the index. When the combo holds only the warning string, index 0 is not below
            // localIpList.Count of 0, so nothing is written to the drive.
            if (ethernetLocalIPComboBox.SelectedIndex < 0 || ethernetLocalIPComboBox.SelectedIndex >= localIpList.Count)
            {
                return;
            }

            driveSystem.SelectedEthernetIpLocal = localIpList[ethernetLocalIPComboBox.SelectedIndex].ToString();
        }

        private void EthernetManualCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            if (ethernetManualCheckBox.IsChecked != null)
            {
                // OK is enabled when a BLE or Ethernet device is selected or the manual box is
                // checked. Unchecking it with nothing selected disables OK. A null check state
                // leaves OK unchanged.
                okButton.IsEnabled = bleSelectedDevice != null || ethernetSelectedDevice != null ||
                                     (bool) ethernetManualCheckBox.IsChecked;
            }
        }

        private void CommsSettingsDialog_OnClosed(object sender, EventArgs e)
        {
            Title = Strings.commsSetupTitle + " - " + Strings.commsSetupWindowClosingText;
            // Ends the scan that matches the current BLE type, or detaches the Ethernet handler
            // when the type is Ethernet.
            if (currentCommunicationsType == CommsType.BLES)
            {
                driveSystem.BleEndScanning();
            }
            else if (currentCommunicationsType == CommsType.BLED)
            {
                driveSystem.BledEndScanning();
            }
            else if (currentCommunicationsType == CommsType.Ethernet)
            {
                driveSystem.EnetDeviceFound -= DriveSystem_EnetDeviceFound;
            }
        }

        private void RefreshSerialPorts_OnClick(object sender, RoutedEventArgs e)
        {
            RefreshCommports();
        }

        private void BLEComPorts_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentCommunicationsType != CommsType.BLES &&
                currentCommunicationsType != CommsType.BLED)
            {
                return;
            }

            // Example: with the inbuilt entry present, index 0 gives BLES and index 2 gives BLED.
            // Without it, every index, including 0 and -1, gives BLED.
            if (BLEComPorts.SelectedIndex == 0 && hasInternalBtOption)
            {
                currentCommunicationsType = CommsType.BLES;
            }
            else
            {
                currentCommunicationsType = CommsType.BLED;
            }
        }

        private void ShowAllComms_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked box is identified by its control Name. It copies its state to the other
            // two boxes and sets applyFilter to its negation; a null state leaves applyFilter
            // unchanged. The ports are then listed again.
            var id = (sender as CheckBox)?.Name;
            if (id == "rs485ShowAllComms")
            {
                BLEShowAllComms.IsChecked = rs485ShowAllComms.IsChecked;
                BTShowAllComms.IsChecked = rs485ShowAllComms.IsChecked;
                if (rs485ShowAllComms.IsChecked != null)
                {
                    applyFilter = !(bool) rs485ShowAllComms.IsChecked;
                }
            }
            else if (id == "BTShowAllComms")
            {
                BLEShowAllComms.IsChecked = BTShowAllComms.IsChecked;
                rs485ShowAllComms.IsChecked = BTShowAllComms.IsChecked;
                if (BTShowAllComms.IsChecked != null)
                {
                    applyFilter = !(bool) BTShowAllComms.IsChecked;
                }
            }
            else if (id == "BLEShowAllComms")
            {
                BTShowAllComms.IsChecked = BLEShowAllComms.IsChecked;
                rs485ShowAllComms.IsChecked = BLEShowAllComms.IsChecked;
                if (BLEShowAllComms.IsChecked != null)
                {
                    applyFilter = !(bool) BLEShowAllComms.IsChecked;
                }
            }

            RefreshCommports();
        }

        private void SetupVisibility_RS485()
        {
            // Wired shows its grid and enables OK at once, since the port comes from the combo and
            // no device pick is needed.
            if (currentCommunicationsType == CommsType.Wired)
            {
                RS485Grid.Visibility = Visibility.Visible;
                okButton.IsEnabled = true;
            }
            else
            {
                RS485Grid.Visibility = Visibility.Collapsed;
            }
        }

        private void SetupVisibility_BT()
        {
            // When Bluetooth is unsupported the grid is Hidden, which keeps its layout space. When
            // it is supported but not current, the grid is Collapsed.
            if (supportBt)
            {
                if (currentCommunicationsType == CommsType.Bluetooth)
                {
                    BTClassicGrid.Visibility = Visibility.Visible;
                    okButton.IsEnabled = true;
                }
                else
                {
                    BTClassicGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                BTClassicGrid.Visibility = Visibility.Hidden;
            }
        }

        private void SetupVisibility_BLE()
        {
            if (supportBle)
            {
                if (currentCommunicationsType == CommsType.BLED ||
                    currentCommunicationsType == CommsType.BLES)
                {
                    BLEGrid.Visibility = Visibility.Visible;
                    // CheckBleSelection runs after the grid is made visible, because it returns
                    // early while the grid is not visible. OK stays disabled until a device is
                    // clicked.
                    CheckBleSelection();
                    okButton.IsEnabled = false;
                    bleScanButton.IsEnabled = true;
                    BLEComPorts.IsEnabled = driveSystem.BluetoothLowEnergy == null;
                }
                else
                {
                    BLEGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                BLEGrid.Visibility = Visibility.Hidden;
            }
        }

        private void CheckBleSelection()
        {
            if (BLEGrid.Visibility != Visibility.Visible)
            {
                return;
            }
            
            if (BLEComPorts.SelectedItem == null)
            {
                return;
            }

            // The choice goes by the entry's text, not its index: the inbuilt entry gives BLES,
            // and any port gives BLED.
            currentCommunicationsType = (string)BLEComPorts.SelectedItem == Strings.commsSetupInbuiltBLEText ? CommsType.BLES : CommsType.BLED;
        }

        private void SetupVisibility_Ethernet()
        {
            if (supportEthernet)
            {
                // The Ethernet grid is Hidden, not Collapsed, whenever Ethernet is not the current
                // type.
                EthernetGrid.Visibility = currentCommunicationsType == CommsType.Ethernet
                    ? Visibility.Visible
                    : Visibility.Hidden;
            }
            else
            {
                EthernetGrid.Visibility = Visibility.Hidden;
            }
        }
    }
}
