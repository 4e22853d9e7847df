/*
 * Lets the user choose how the tool talks to the drive system: a classic Bluetooth port, a wired
 * serial port, BLE through an adapter on a serial port or through the built-in adapter, or
 * Ethernet. The constructor fills the type, port and device lists from the drive system and
 * preselects the stored settings. Changing the type re-runs SetupVisibility and
 * UpdateCurrentDevice to swap grids. BLE and Ethernet scans report devices through drive-system
 * events whose handlers add rows, and clicking a row records the chosen device. OK runs
 * ConnectToNetwork, which applies the choice through Connect and closes the window only when every
 * step passes; most methods read or change currentCommunicationsType and
 * communicationsAllSerialPorts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BLE;
using BLE.Feature.Security;
using BLE.Feature.Security.Controllers;
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Ekc.Comp;
using ENET;
using MessageBox = System.Windows.MessageBox;
using Notification = DriveSupport.Notification;
using Timer = System.Windows.Forms.Timer;
using Enet_FileSelection = ENET.Enet_FileSelection;

namespace Elrivia.OptiToolsStudio.Comms_Setting
{
    /// <summary>
    /// Interaction logic for CommsSettingsDialog.xaml
    /// </summary>
    internal partial class CommsSettingsDialog
    {
        /// <summary>
        /// Port names by link: slot 0 holds the classic Bluetooth port, slot 1 the wired serial
        /// port and slot 2 the BLE serial-port adapter. Connect and ScanNetwork overwrite one slot
        /// and hand the whole array back to the drive system.
        /// </summary>
        private readonly string[] communicationsAllSerialPorts;
        private readonly DriveSystemView driveSystem;
        /// <summary>
        /// True when the helper reports built-in BLE. The BLE port list then gets an extra first
        /// entry for the built-in adapter, so index 0 of BLEComPorts means on-board BLE.
        /// </summary>
        private readonly bool hasInternalBtOption;
        /// <summary>
        /// Re-enables the scan button and BLE port list three seconds after a disconnect; see
        /// Disconnect and ScanButtonTimerOnTick.
        /// </summary>
        private readonly Timer scanButtonTimer;
        private readonly bool supportBle;
        private readonly bool supportBt;
        private readonly bool supportEthernet;

        /// <summary>
        /// BLE device picked in the device list. OnDeviceClicked sets it, OnDeviceUnchecked clears
        /// it, and Connect reads its name, pairing need and connection object from it.
        /// </summary>
        private BleDeviceInformation bleSelectedDevice;
        private CommsSettingsHelper commsHelper;
        /// <summary>
        /// The link the dialog is editing. It is copied to driveSystem.CommsType only in
        /// ConnectToNetwork, after Connect reports no failure, so Cancel never writes it back.
        /// </summary>
        private CommsType currentCommunicationsType;
        /// <summary>
        /// Ethernet module row currently ticked. Its IP becomes the peer address in Connect unless
        /// manual entry is checked.
        /// </summary>
        private EnetDeviceDisplay ethernetSelectedDevice;
        /// <summary>
        /// Local adapter addresses in the same order as the local IP combo box, so a combo box
        /// index maps straight into this list.
        /// </summary>
        private List<IPAddress> localIpList;
        /// <summary>
        /// Inverse of the "show all" check boxes; true asks the helper to filter the serial-port
        /// lists.
        /// </summary>
        private bool applyFilter = true;

        /// <summary>
        /// Devices already shown for the current scan, used to drop repeat reports of the same
        /// address. Each new scan replaces it with an empty list.
        /// </summary>
        private List<BleDeviceInformation> deviceList = new List<BleDeviceInformation>();

        internal CommsSettingsDialog(DriveSystemView driveSystem)
        {
            this.InitializeComponent();
            this.driveSystem = driveSystem;
            // The helper must exist before the internal-BLE check and the port and Ethernet setup
            // below, which all use it.
            commsHelper = new CommsSettingsHelper(driveSystem);
            supportBt = Branding.BTStandardSupported;
            supportEthernet = Branding.EthernetSupported;
            supportBle = Branding.BLESupported;
            currentCommunicationsType = driveSystem.CommsType;
            // Runs before the SelectionChanged handler is attached at the end of the constructor,
            // so preselecting the stored type here does not trigger
            // CommunicationTypes_OnSelectionChanged.
            AddOptionsToCommsTypes();

            // hasInternalBtOption must be set before RefreshCommports below, which uses it to
            // decide whether the built-in entry goes first in the BLE port list.
            if (commsHelper.IsInternalBleSupported())
            {
                hasInternalBtOption = true;
                bleWarningTextBlock.Text = Strings.commsBLETurnedOn;
            }
            else
            {
                // Without built-in BLE the warning shows the not-supported text on a second line.
                bleWarningTextBlock.Text = Strings.commsBLETurnedOn + "\r\n" + Strings.commsBLENotSupported;
            }

            communicationsAllSerialPorts = driveSystem.AllSerialPorts;
            SetupEthernet();
            RefreshCommports();
            UpdateCurrentDevice();

            // Subscribed for the dialog's lifetime; the handler itself ignores reports unless a
            // BLE type is active.
            driveSystem.BleDeviceFound += DriveSystem_BLEDeviceFound;
            // Rebuilds the Ethernet list from modules the drive system already knows. The module
            // whose IP matches the stored peer is ticked and remembered, so OK can reuse it
            // without a new scan.
            foreach (
                EnetModuleInfo device in
                    driveSystem.AvailableEthernetModules as List<EnetModuleInfo>)
            {
                var device1 = new EnetDeviceDisplay(device, driveSystem.SelectedEthernetIpPeer == device.IpAddress);
                ethernetDevicesStackPanel.Children.Add(device1);
                device1.DeviceClick += OnDeviceClicked;
                device1.DeviceUnchecked += OnDeviceUnchecked;
                if (driveSystem.SelectedEthernetIpPeer == device.IpAddress)
                {
                    ethernetSelectedDevice = device1;
                }
            }
            // The manual box starts with the stored peer but manual entry is off, so Connect uses
            // the ticked module unless the user ticks the box.
            ethernetIPTextBox.Text = driveSystem.SelectedEthernetIpPeer;
            ethernetManualCheckBox.IsChecked = false;

            SetupVisibility();

            BTShowAllComms.IsChecked = false;
            rs485ShowAllComms.IsChecked = false;

            BTShowAllComms.Click += ShowAllComms_OnClick;
            rs485ShowAllComms.Click += ShowAllComms_OnClick;
            BLEShowAllComms.Click += ShowAllComms_OnClick;
            // Attached only after the combo boxes are filled and preselected, so the initial setup
            // cannot change currentCommunicationsType.
            BLEComPorts.SelectionChanged += BLEComPorts_OnSelectionChanged;
            CommunicationTypes.SelectionChanged += CommunicationTypes_OnSelectionChanged;
            // Interval in milliseconds; only Disconnect starts this timer.
            scanButtonTimer = new Timer {Interval = 3000};
            scanButtonTimer.Tick += ScanButtonTimerOnTick;
        }

        /// <summary>
        /// Repopulates the three port combo boxes from the helper, honouring applyFilter, then
        /// restores each selection from communicationsAllSerialPorts.
        /// </summary>
        private void RefreshCommports()
        {
            // Detached while the BLE list is cleared and refilled, because those changes raise
            // SelectionChanged. With the handler attached, the cleared list (index -1) would
            // switch a BLE session to BluetoothLowEnergy even when the built-in adapter was
            // chosen.
            BLEComPorts.SelectionChanged -= BLEComPorts_OnSelectionChanged;
            BLEComPorts.Items.Clear();
            BTComPorts.Items.Clear();
            RS485ComPorts.Items.Clear();
            string[] bleFriendly, btFriendly, rs485Friendly;
            commsHelper.GetSerialPortInformation(applyFilter, out bleFriendly, out btFriendly, out rs485Friendly);

            // The built-in entry goes first so that index 0 means on-board BLE in
            // UpdateCommsPortSelection and BLEComPorts_OnSelectionChanged.
            if (hasInternalBtOption)
            {
                BLEComPorts.Items.Add(Strings.commsSetupInbuiltBLEText);
            }

            commsHelper.AddItemsToComboBox(BLEComPorts, bleFriendly);
            commsHelper.AddItemsToComboBox(BTComPorts, btFriendly);
            commsHelper.AddItemsToComboBox(RS485ComPorts, rs485Friendly);
            UpdateCommsPortSelection();
            BLEComPorts.SelectionChanged += BLEComPorts_OnSelectionChanged;
        }

        /// <summary>
        /// Fills the type combo box with only the links the branding supports, wired always
        /// included, then selects the entry for the stored type. IndexOf returns -1 when the
        /// matching entry was not added, for example a Bluetooth type with Bluetooth unsupported,
        /// and index -1 leaves nothing selected.
        /// </summary>
        private void AddOptionsToCommsTypes()
        {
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

            switch (currentCommunicationsType)
            {
                case CommsType.Bluetooth:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(BrandingStrings.optiStickBTMenuName);
                    break;
                case CommsType.Serial:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(Strings.commsTypeWired);
                    break;
                // Both BLE variants share one menu entry; which adapter is used is decided later
                // from the BLE port selection.
                case CommsType.BluetoothLowEnergy:
                case CommsType.OnBoardLowEnergy:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(BrandingStrings.optiStickBLEMenuName);
                    break;
                case CommsType.Ethernet:
                    CommunicationTypes.SelectedIndex = CommunicationTypes.Items.IndexOf(Strings.commsTypeEthernet);
                    break;
            }
        }

        /// <summary>
        /// Maps the chosen menu text back to a type. The BLE entry always starts as
        /// OnBoardLowEnergy; SetupVisibility then runs CheckBleSelection, which switches to
        /// BluetoothLowEnergy when the selected BLE port is not the built-in entry. Text that
        /// matches no entry leaves the type unchanged.
        /// </summary>
        private void CommunicationTypes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox typeComboBox = sender as ComboBox;
            string selectedType = typeComboBox?.SelectedItem as string;
            if (selectedType == BrandingStrings.optiStickBTMenuName)
            {
                currentCommunicationsType = CommsType.Bluetooth;
            }
            else if (selectedType == Strings.commsTypeWired)
            {
                currentCommunicationsType = CommsType.Serial;
            }
            else if (selectedType == BrandingStrings.optiStickBLEMenuName)
            {
                currentCommunicationsType = CommsType.OnBoardLowEnergy;
            }
            else if (selectedType == Strings.commsTypeEthernet)
            {
                currentCommunicationsType = CommsType.Ethernet;
                // Local addresses are re-read each time Ethernet is chosen, so adapters that
                // appear while the dialog is open are listed.
                SetupEthernet();
            }
            SetupVisibility();
            UpdateCurrentDevice();
        }

        /// <summary>
        /// Lists local adapter addresses and preselects the one stored in
        /// driveSystem.SelectedEthernetIpLocal; with no match nothing is preselected. It also shows
        /// the stored peer address, or a placeholder when that text does not parse as an IP.
        /// </summary>
        private void SetupEthernet()
        {
            localIpList = commsHelper.GetLocalIpAddress();
            // ItemsSource must be cleared before Items.Clear, since WPF does not allow changing
            // Items directly while a source is bound.
            ethernetLocalIPComboBox.ItemsSource = null;
            ethernetLocalIPComboBox.Items.Clear();
            // With no local addresses the box shows a warning text instead. localIpList stays
            // empty, so EthernetLocalIPComboBox_OnSelectionChanged ignores that entry.
            if (localIpList.Count == 0)
            {
                ethernetLocalIPComboBox.Items.Add(Strings.commsEthernetLocalIpNotFoundWarning);
                return;
            }

            ethernetLocalIPComboBox.ItemsSource = localIpList;
            // Counts positions in localIpList to find the stored local address. Example: with
            // addresses A, B, C and B stored, the loop stops at index 1.
            int indexOfSelectedLocalIp = 0;
            foreach (IPAddress ipAddress in localIpList)
            {
                if (ipAddress.ToString() == driveSystem.SelectedEthernetIpLocal)
                {
                    ethernetLocalIPComboBox.SelectedIndex = indexOfSelectedLocalIp;
                    break;
                }
                ++indexOfSelectedLocalIp;
            }

            IPAddress test;
            if (DriveEthernet.IsIpAddressValid(driveSystem.SelectedEthernetIpPeer, out test))
            {
                ethernetSelectedModuleIPLabel.Content = Strings.commsEthernetSelectedIPLabel + "  " +
                                                        driveSystem.SelectedEthernetIpPeer;
            }
            else
            {
                ethernetSelectedModuleIPLabel.Content = Strings.commsEthernetSelectedIPLabel + "  " + Strings.commsEthernetNoSelectedIP;
            }
        }

        /// <summary>
        /// Runs the OK action. Connect applies the chosen port or address and, for BLE, connects; a
        /// true result means it has already reported or the user cancelled, so the dialog stays
        /// open. Otherwise the type is stored and communication set up. Then, for a BLE device of
        /// OptiStick type with security enabled, the user must set a new pairing key and Connect
        /// runs again with it.
        /// </summary>
        private void ConnectToNetwork()
        {
            // The wait cursor is passed by ref because Connect disposes it before showing the PIN
            // dialog and creates a new one afterwards; disposing here then targets the current
            // one.
            var cursor = new WaitCursor();
            string optistickName = "";
            if (Connect("", ref cursor, ref optistickName))
            {
                cursor.Dispose();
                return;
            }

            driveSystem.CommsType = currentCommunicationsType;

            // If setup fails the dialog stays open, with the type already written to the drive
            // system.
            if (!driveSystem.SetupCommunication())
            {
                cursor.Dispose();
                cursor.Dispose();
                return;
            }

            if (currentCommunicationsType == CommsType.BluetoothLowEnergy ||
                currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                if (driveSystem.BluetoothLowEnergy.DeviceType == BleDeviceInformation.BleType.OptiStick)
                {
                    Thread.Sleep(250);
                    var optiStickProperties = driveSystem.CheckOptistickEnabledFeatures();
                    if (optiStickProperties.IsSecurityEnabled)
                    {
                        MainWindow.ShowInformationMessage(string.Format(Strings.OptistickSecurityInfoMessage, BrandingStrings.optiStickBLEMenuName), "", this);
                        // An empty key means the user dismissed the key dialog; the link is
                        // dropped and the dialog stays open.
                        string keyStringPair = ChangePairingKey(optistickName);
                        if (string.IsNullOrEmpty(keyStringPair))
                        {
                            Disconnect();
                            MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                            cursor.Dispose();
                            return;
                        }
                        // Reconnects using the new key; optistickName was filled by the first
                        // Connect call.
                        if (Connect(keyStringPair, ref cursor, ref optistickName))
                        {
                            cursor.Dispose();
                            return;
                        }
                    }
                }
            }

            Close();
            cursor.Dispose();
        }

        /// <summary>
        /// Applies the selection for currentCommunicationsType to the drive system and, for both
        /// BLE types, makes the connection with up to three attempts. Returns true when the caller
        /// must stop, after an error message or a cancelled PIN prompt; false means continue.
        /// pinCode is empty on the first call from ConnectToNetwork and carries the new key on the
        /// second. Serial and Bluetooth only record the port; SetupCommunication makes that
        /// connection later.
        /// </summary>
        private bool Connect(string pinCode, ref WaitCursor curs, ref string optistickName)
        {
            switch (currentCommunicationsType)
            {
                case CommsType.Bluetooth:
                    // Slot 0 takes the Bluetooth port; the friendly combo box text is converted to
                    // a port name before storing.
                    communicationsAllSerialPorts[0] =
                        driveSystem.ConvertRs485FriendlyNameToComPort((string) BTComPorts.SelectedItem);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[0];
                    break;
                case CommsType.Serial:
                    communicationsAllSerialPorts[1] =
                        driveSystem.ConvertRs485FriendlyNameToComPort((string) RS485ComPorts.SelectedItem);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[1];
                    break;
                // Manual entry wins when its box is ticked, and an unparsable address aborts with
                // a warning. Without manual entry the ticked module's address is used; with
                // neither, the stored peer is kept.
                case CommsType.Ethernet:
                    if (ethernetManualCheckBox.IsChecked != null)
                    {
                        if ((bool) ethernetManualCheckBox.IsChecked == true)
                        {
                            IPAddress ipAddress;
                            if (!DriveEthernet.IsIpAddressValid(ethernetIPTextBox.Text, out ipAddress))
                            {
                                MainWindow.ShowErrorMessage(Strings.commsEthernetWrongIPWarning, "", this);
                                curs.Dispose();
                                return true;
                            }
                            driveSystem.SelectedEthernetIpPeer = ethernetIPTextBox.Text;
                            break;
                        }
                    }
                    if (ethernetSelectedDevice != null)
                    {
                        driveSystem.SelectedEthernetIpPeer = ethernetSelectedDevice.CurrentDevice.IpAddress;
                    }
                    break;
                case CommsType.BluetoothLowEnergy:
                    // Drops any current link before reconnecting through the serial-port adapter
                    // on the selected port.
                    driveSystem.BLEDisconnectDevice();
                    communicationsAllSerialPorts[2] =
                        driveSystem.ConvertRs485FriendlyNameToComPort((string) BLEComPorts.SelectedItem);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[2];
                    optistickName = bleSelectedDevice.Name;

                    // Only devices the helper judges by full name to need pairing can trigger the
                    // PIN prompt.
                    bool connectElriviaDevice = false;
                    if (CommsSettingsHelper.IsPairingRequired(bleSelectedDevice.FullName))
                    {
                        connectElriviaDevice = true;
                    }

                    int failureCounter = 0;
                    bool firstRetryFlag = true;
                    // A bond value other than 255 counts as an existing bond and skips the PIN
                    // prompt. If the object is not a scan response, the null-conditional yields
                    // null, and null != 255 is true, so it also counts as bonded.
                    bool isBondStateUsed = (bleSelectedDevice.CommunicationObject 
                        as BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t)?.bond != 255;
                    DriveBLE.ConnectionStatus connectionStatus;
                    bool retryConnection;
                    // The PIN prompt appears at most once, on the first pass that needs it.
                    // Pairing and Timeout results clear the bond flag, so a device first treated
                    // as bonded gets the prompt on the next pass. Example: a bonded device's first
                    // attempt returns Pairing; failureCounter becomes 1, the flag clears and the
                    // second pass asks for the PIN. After three counted failures the loop ends
                    // with the last status.
                    do
                    {
                        if ((connectElriviaDevice && !isBondStateUsed) && firstRetryFlag)
                        {
                            // The wait cursor is released while the PIN dialog is open and
                            // recreated after; curs is by ref so the caller disposes the new one.
                            curs.Dispose();
                            pinCode = GetPairingKeyFromUser(bleSelectedDevice.Name.Trim());
                            if (string.IsNullOrEmpty(pinCode))
                            {
                                // Cancelling the PIN prompt aborts without an error message.
                                return true;
                            }
                            firstRetryFlag = false;
                            curs = new WaitCursor();
                        }
                        connectionStatus = driveSystem.BLEDConnectDevice(bleSelectedDevice.CommunicationObject 
                            as BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t, pinCode);
                        switch (connectionStatus)
                        {
                            case DriveBLE.ConnectionStatus.Pairing:
                                ++failureCounter;
                                isBondStateUsed = false;
                                retryConnection = true;
                                break;
                            case DriveBLE.ConnectionStatus.Bonding:
                                ++failureCounter;
                                retryConnection = true;
                                break;
                            case DriveBLE.ConnectionStatus.Timeout:
                                isBondStateUsed = false;
                                ++failureCounter;
                                retryConnection = true;
                                break;
                            default:
                                retryConnection = false;
                                break;
                        }
                    } while (retryConnection && failureCounter < 3);

                    // Maps the final status to a message. Pairing or Bonding left after three
                    // tries has no case of its own and falls to the generic error in default. Only
                    // Connected records the device on the drive system and continues.
                    switch (connectionStatus)
                    {
                        case DriveBLE.ConnectionStatus.Timeout:
                            MainWindow.ShowErrorMessage(Strings.IncorrectPinCode, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.CnfFailed:
                            MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.ComInvalid:
                        case DriveBLE.ConnectionStatus.ComAccessDenied:
                            MainWindow.ShowErrorMessage(Strings.BLEError_NoServices, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.DriverChars:
                        case DriveBLE.ConnectionStatus.SysFailed:
                        case DriveBLE.ConnectionStatus.Timedout:
                            MainWindow.ShowErrorMessage(Strings.BLEError_NoCharacteristics, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.ProgramUpdateRequired:
                            driveSystem.BLEDisconnectDevice();
                            MainWindow.ShowErrorMessage(string.Format(Strings.ErrorMessageForPreReleaseOptistick, BrandingStrings.optiStickBLEName), "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.Connected:
                            driveSystem.BluetoothLowEnergy = bleSelectedDevice;
                            break;
                        default:
                            MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                            curs.Dispose();
                            return true;
                    }
                    break;
                // The built-in adapter path uses no serial port. It connects to the
                // OptiStickProperty found by the scan and passes whether pairing is required.
                case CommsType.OnBoardLowEnergy:
                    driveSystem.BLEDisconnectDevice();
                    optistickName = bleSelectedDevice.Name;

                    bool connect = false;
                    if (CommsSettingsHelper.IsPairingRequired(bleSelectedDevice.FullName))
                    {
                        connect = true;
                    }

                    int failCounter = 0;
                    bool fistRetryFlag = true;

                    DriveBLE.ConnectionStatus pairingResult;
                    bool retryPairing;
                    do
                    {
                        // Prompts only on the first pass, and only when pairing is required and
                        // the device reports no existing pairing.
                        if ((connect && !((OptiStickProperty)bleSelectedDevice.CommunicationObject).IsPaired) && fistRetryFlag)
                        {
                            curs.Dispose();
                            pinCode = GetPairingKeyFromUser(bleSelectedDevice.Name.Trim());
                            if (string.IsNullOrEmpty(pinCode))
                            {
                                return true;
                            }
                            fistRetryFlag = false;
                            curs = new WaitCursor();
                        }
                        pairingResult = driveSystem.BleConnectDevice(bleSelectedDevice.CommunicationObject 
                            as OptiStickProperty, pinCode, connect);
                        // Only Pairing and Bonding are retried here; Timeout ends the loop at
                        // once, unlike the serial-port adapter path.
                        switch (pairingResult)
                        {
                            case DriveBLE.ConnectionStatus.Pairing:
                            case DriveBLE.ConnectionStatus.Bonding:
                                ++failCounter;
                                retryPairing = true;
                                break;
                            default:
                                retryPairing = false;
                                break;
                        }
                    } while (retryPairing && failCounter < 3);

                    switch (pairingResult)
                    {
                        case DriveBLE.ConnectionStatus.Pairing:
                        case DriveBLE.ConnectionStatus.Bonding:
                            MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.Connected:
                            driveSystem.BluetoothLowEnergy = bleSelectedDevice;
                            break;
                        case DriveBLE.ConnectionStatus.AuthenticationFailure:
                            MainWindow.ShowErrorMessage(Strings.IncorrectPinCode, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.ComInvalid:
                        case DriveBLE.ConnectionStatus.ComAccessDenied:

                            MainWindow.ShowErrorMessage(Strings.BLEError_NoServices, "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.ProgramUpdateRequired:
                            driveSystem.BLEDisconnectDevice();
                            MainWindow.ShowErrorMessage(string.Format(Strings.ErrorMessageForPreReleaseOptistick, BrandingStrings.optiStickBLEName), "", this);
                            curs.Dispose();
                            return true;
                        case DriveBLE.ConnectionStatus.DriverChars:
                        case DriveBLE.ConnectionStatus.SysFailed:
                        case DriveBLE.ConnectionStatus.Timedout:
                            MainWindow.ShowErrorMessage(Strings.BLEError_NoCharacteristics, "", this);
                            curs.Dispose();
                            return true;
                        default:
                            // Any status without its own case asks whether to unpair. When the
                            // answer compares equal to Yes, the device is unpaired and a new scan
                            // started; the dialog stays open either way.
                            if (MainWindow.ShowQuestionMessage("Unpair and retry?", "", Notification.NotificationButtons.OkCancel) == MessageBoxResult.Yes)
                            {
                                driveSystem.BLEUnpairDevice();
                                ScanNetwork();
                            }
                            curs.Dispose();
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Opens the PIN dialog in changing mode, used after a secured device has connected.
        /// </summary>
        private string ChangePairingKey(string name)
        {
            return GetPairingKeyFromUser(name, PinConfig.Changing);
        }

        /// <summary>
        /// Shows the PIN dialog modally over this window and returns its PIN, or an empty string
        /// when none was entered, so callers test with IsNullOrEmpty.
        /// </summary>
        private string GetPairingKeyFromUser(string name, PinConfig config = PinConfig.Entering)
        {
            var wizard = new EnterBlePin(name, config, driveSystem) { Owner = this };
            wizard.ShowDialog();
            if (!string.IsNullOrEmpty(wizard.PinCode))
            {
                return wizard.PinCode;
            }
            return "";
        }

        /// <summary>
        /// Selects each port combo box entry from communicationsAllSerialPorts, slot 1 for wired
        /// and slot 0 for Bluetooth. For on-board BLE the first entry is selected, which is the
        /// built-in entry when hasInternalBtOption is true; otherwise slot 2 picks the adapter
        /// port.
        /// </summary>
        private void UpdateCommsPortSelection()
        {
            string rs485PortName = communicationsAllSerialPorts[1];
            RS485ComPorts.SelectedIndex = commsHelper.GetIndexOfSerialPort(RS485ComPorts, rs485PortName);
            string btPortName = communicationsAllSerialPorts[0];
            BTComPorts.SelectedIndex = commsHelper.GetIndexOfSerialPort(BTComPorts, btPortName);

            if (currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                BLEComPorts.SelectedIndex = 0;
                return;
            }
            string bLEPortName = communicationsAllSerialPorts[2];
            BLEComPorts.SelectedIndex = commsHelper.GetIndexOfSerialPort(BLEComPorts, bLEPortName);
        }

        /// <summary>
        /// For BLE types only. With a connected device the list shows just that device and the scan
        /// button reads Disconnect; otherwise the list is emptied and the button reads Scan. Type
        /// and BLE port choices are locked while a device is connected, so the user must disconnect
        /// first.
        /// </summary>
        private void UpdateCurrentDevice()
        {
            if (currentCommunicationsType == CommsType.BluetoothLowEnergy ||
                currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                if (driveSystem.BluetoothLowEnergy != null)
                {
                    bleDevicesStackPanel.Children.Clear();
                    var okDevice = new OptiStickItemDisplay(driveSystem.BluetoothLowEnergy, true);
                    bleDevicesStackPanel.Children.Add(okDevice);
                    bleScanButton.Content = Strings.bleSettingDisconnectButton;
                }
                else
                {
                    bleDevicesStackPanel.Children.Clear();
                    bleScanButton.Content = Strings.bleSettingScanButton;
                }

                CommunicationTypes.IsEnabled = driveSystem.BluetoothLowEnergy == null;
                BLEComPorts.IsEnabled = driveSystem.BluetoothLowEnergy == null;
                BLEShowAllComms.IsEnabled = driveSystem.BluetoothLowEnergy == null;
            }
        }

        /// <summary>
        /// The timer stops itself on its first tick, three seconds after Disconnect started it.
        /// </summary>
        private void ScanButtonTimerOnTick(object sender, EventArgs e)
        {
            scanButtonTimer.Stop();
            bleScanButton.IsEnabled = true;
            BLEComPorts.IsEnabled = true;
        }

        /// <summary>
        /// Acts as Scan or Disconnect depending on whether a BLE device is connected. After a scan
        /// starts, the button and port list are disabled; a scan that fails to start leaves them as
        /// they were.
        /// </summary>
        private void BleScanButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceList = new List<BleDeviceInformation>();
            if (driveSystem.BluetoothLowEnergy == null)
            {
                if (!ScanNetwork())
                {
                    return;
                }
                bleScanButton.IsEnabled = false;
                BLEComPorts.IsEnabled = false;
                return;
            }
            Disconnect();
        }

        /// <summary>
        /// Disconnects the BLE device and refreshes the panel, which unlocks the type and port
        /// choices. SetupVisibility enables the scan button, so the last two lines disable it again
        /// and scanButtonTimer re-enables it three seconds later.
        /// </summary>
        private void Disconnect()
        {
            driveSystem.BLEDisconnectDevice();
            SetupVisibility();
            UpdateCurrentDevice();
            scanButtonTimer.Start();
            bleScanButton.IsEnabled = false;
            BLEComPorts.IsEnabled = false;
        }

        /// <summary>
        /// Starts a device scan for the active BLE type and returns false after showing an error.
        /// Found devices arrive later through DriveSystem_BLEDeviceFound, so the device list is
        /// emptied here and the panel only after the scan has started. For any other type nothing
        /// is scanned and true is returned.
        /// </summary>
        private bool ScanNetwork()
        {
            deviceList = new List<BleDeviceInformation>();
            using (new WaitCursor())
            {
                if (currentCommunicationsType == CommsType.BluetoothLowEnergy)
                {
                    // The adapter is reopened on the currently selected port before scanning, and
                    // that port is also stored in slot 2.
                    communicationsAllSerialPorts[2] =
                        driveSystem.ConvertRs485FriendlyNameToComPort((string) BLEComPorts.SelectedItem);
                    driveSystem.AllSerialPorts = communicationsAllSerialPorts;
                    driveSystem.SerialPort = communicationsAllSerialPorts[2];
                    if (!driveSystem.BledUpdateComms(communicationsAllSerialPorts[2], out string errorMessage))
                    {
                        // Shows the drive system's own error text when it gives one, otherwise a
                        // generic message.
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                        }
                        else
                        {
                            MainWindow.ShowErrorMessage(errorMessage, "", this);
                        }
                        return false;
                    }

                    if (!driveSystem.BledScanNetwork())
                    {
                        MainWindow.ShowErrorMessage(Strings.bleSettingCommsErrorMsg, "", this);
                        return false;
                    }
                    bleDevicesStackPanel.Children.Clear();
                }
                else if (currentCommunicationsType == CommsType.OnBoardLowEnergy)
                {
                    // Item1 reports success and Item2 a WMI error, which gets its own on-board
                    // message.
                    var result = driveSystem.BleScanNetwork(); // IsSuccessful, IsWmiError
                    bool isSuccessful = result.Item1;
                    bool isWmiError = result.Item2;
                    if (!isSuccessful)
                    {
                        if (isWmiError)
                        {
                            MainWindow.ShowErrorMessage(Strings.bleSettingOnBoardCommsErrorMsg, "", this);
                            return false;
                        }
                        MainWindow.ShowErrorMessage(Strings.commsBLEError, "", this);
                        return false;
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
        /// Shows the grid for the current type and hides the rest. Order matters for the OK button:
        /// wired and Bluetooth enable it, the BLE step disables it until a device is chosen, and
        /// the Ethernet step leaves it alone.
        /// </summary>
        private void SetupVisibility()
        {
            SetupVisibility_RS485();
            SetupVisibility_BT();
            SetupVisibility_BLE();
            SetupVisibility_Ethernet();
        }

        /// <summary>
        /// Handles a device report raised during a BLE scan; the sender is the raw device object. A
        /// report is kept only when its object type matches the active adapter, the device is valid
        /// and not Unfiltered, and its address is new in this scan. The row is built and added
        /// through Dispatcher.Invoke, so the controls are touched on the UI thread whichever thread
        /// raises the event.
        /// </summary>
        private void DriveSystem_BLEDeviceFound(object sender, EventArgs e)
        {
            if (currentCommunicationsType != CommsType.OnBoardLowEnergy &&
                currentCommunicationsType != CommsType.BluetoothLowEnergy)
            {
                return;
            }

            BleDeviceInformation deviceInfo = null;
            // Pattern matching picks the wrapper from the sender's runtime type; an
            // OptiStickProperty counts only for on-board BLE and a scan response only for the
            // serial-port adapter.
            if ((sender as OptiStickProperty) is OptiStickProperty device && currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                deviceInfo = new BleDeviceInformation(device);
            }
            else if ((sender as BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t) is 
                BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t boardDevice && 
                currentCommunicationsType == CommsType.BluetoothLowEnergy)
            {
                deviceInfo = new BleDeviceInformation(boardDevice);
            }
            if (deviceInfo == null)
            {
                return;
            }
            if (!deviceInfo.IsValid)
            {
                return;
            }
            if (deviceInfo.DeviceType == BleDeviceInformation.BleType.Unfiltered)
            {
                return;
            }
            // Duplicate check by address: a device that advertises twice in one scan gets one row.
            if (deviceList.Any(x => x.Address == deviceInfo.Address))
            {
                return;
            }
            // Recorded before the dispatcher call, so a second report of the same address is
            // filtered even before the first row is drawn.
            deviceList.Add(deviceInfo);

            Action del = delegate
            {
                var deviceToAdd = new OptiStickItemDisplay(deviceInfo, false);
                deviceToAdd.DeviceClick += OnDeviceClicked;
                deviceToAdd.DeviceUnchecked += OnDeviceUnchecked;

                Action addAction = delegate { bleDevicesStackPanel.Children.Add(deviceToAdd); };
                bleDevicesStackPanel.Dispatcher?.Invoke(addAction);
            };
            Dispatcher?.Invoke(del);
        }

        /// <summary>
        /// Makes the device lists behave as a single choice: the clicked row is selected, every
        /// other row in the same panel is deselected, and the matching field is updated.
        /// </summary>
        private void OnDeviceClicked(object sender, RoutedEventArgs eventArguments)
        {
            if (currentCommunicationsType == CommsType.BluetoothLowEnergy)
            {
                OptiStickItemDisplay thisOptistickDisplay = sender as OptiStickItemDisplay;
                foreach (OptiStickItemDisplay child in bleDevicesStackPanel.Children)
                {
                    if (child == thisOptistickDisplay)
                    {
                        child.IsSelected = true;
                        bleSelectedDevice = child.Device;
                    }
                    else
                    {
                        child.IsSelected = false;
                    }
                }
            }
            else if (currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                OptiStickItemDisplay thisOptistickDisplay = sender as OptiStickItemDisplay;
                foreach (OptiStickItemDisplay child in bleDevicesStackPanel.Children)
                {
                    if (child == thisOptistickDisplay)
                    {
                        child.IsSelected = true;
                        bleSelectedDevice = child.Device;
                    }
                    else
                    {
                        child.IsSelected = false;
                    }
                }
            }
            else if (currentCommunicationsType == CommsType.Ethernet)
            {
                EnetDeviceDisplay thisEnetDisplay = sender as EnetDeviceDisplay;
                foreach (EnetDeviceDisplay child in ethernetDevicesStackPanel.Children)
                {
                    if (child == thisEnetDisplay)
                    {
                        child.IsSelected = true;
                        ethernetSelectedDevice = child;
                    }
                    else
                    {
                        child.IsSelected = false;
                    }
                }
            }
            // OK is enabled when either a BLE or an Ethernet device is remembered, whichever type
            // is active.
            okButton.IsEnabled = bleSelectedDevice != null || ethernetSelectedDevice != null;
        }

        /// <summary>
        /// Runs when a row is unticked: the remembered device is cleared only when no row in the
        /// active panel is still ticked.
        /// </summary>
        private void OnDeviceUnchecked(object sender, RoutedEventArgs eventArguments)
        {
            bool noCheckedDevice = true;
            if (currentCommunicationsType == CommsType.BluetoothLowEnergy ||
                currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                foreach (OptiStickItemDisplay child in bleDevicesStackPanel.Children)
                {
                    if (child.IsChecked)
                    {
                        noCheckedDevice = false;
                        break;
                    }
                }
                if (noCheckedDevice)
                {
                    bleSelectedDevice = null;
                }
            }
            else if (currentCommunicationsType == CommsType.Ethernet)
            {
                foreach (EnetDeviceDisplay child in ethernetDevicesStackPanel.Children)
                {
                    if (child.IsChecked)
                    {
                        noCheckedDevice = false;
                        break;
                    }
                }

                if (noCheckedDevice)
                {
                    ethernetSelectedDevice = null;
                }
            }
            // The Ethernet device counts toward enabling OK only while Ethernet is active.
            okButton.IsEnabled = bleSelectedDevice != null ||
                                 (currentCommunicationsType == CommsType.Ethernet && ethernetSelectedDevice != null);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Scans for Ethernet modules on a worker task so the window stays responsive; the type
        /// selector and Ethernet controls are disabled meanwhile. The found-device handler is
        /// removed first so repeated refreshes never add it twice, then attached for the scan and
        /// removed again in the continuation. The continuation runs through the application
        /// dispatcher because it touches controls.
        /// </summary>
        private void EthernetRefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            driveSystem.EnetDeviceFound -= DriveSystem_EnetDeviceFound;
            ethernetRefreshButton.IsEnabled = false;
            EthernetGrid.IsEnabled = false;
            CommunicationTypes.IsEnabled = false;
            bool isOk = true;
            using (new WaitCursor())
            {
                ethernetDevicesStackPanel.Children.Clear();
                driveSystem.EnetDeviceFound += DriveSystem_EnetDeviceFound;
                using (new WaitCursor())
                {
                    // isOk is captured by both lambdas; the continuation runs after the scan task
                    // finishes, so it reads the final result.
                    Task.Factory.StartNew(() => { isOk = driveSystem.ScanEthernetNetwork(); }
                        ).ContinueWith(t1 => Application.Current.Dispatcher?.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal, (Action) (() =>
                            {
                                driveSystem.EnetDeviceFound -= DriveSystem_EnetDeviceFound;
                                ethernetRefreshButton.IsEnabled = true;
                                CommunicationTypes.IsEnabled = true;
                                EthernetGrid.IsEnabled = true;
                                if (!isOk)
                                {
                                    MainWindow.ShowErrorMessage(Strings.EnetError_CouldNotScanForDevices, "", null);
                                }
                            })));
                }
            }
        }

        /// <summary>
        /// Adds one row per module the Ethernet scan reports, ignored unless Ethernet is active.
        /// Before adding, it looks for firmware files in the optionFirmware\ENET folder under local
        /// application data, creating that folder if absent. The module is marked updatable when
        /// the first filtered file is rated updatable; any failure there is swallowed and the
        /// module is shown without the mark.
        /// </summary>
        private void DriveSystem_EnetDeviceFound(object sender, EventArgs e)
        {
            var device = sender as EnetModuleInfo;
            if (device == null || currentCommunicationsType != CommsType.Ethernet)
            {
                return;
            }

            // BeginInvoke queues the work on the UI thread without blocking the thread that raised
            // the report.
            Application.Current.Dispatcher?.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, (Action) (() =>
                {
                    EnetModuleInfo moduleToDisplay = device;
                    try
                    {
                        string appFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" +
                        DriveSupport.DriveSupport.APP_NAME + "\\optionFirmware\\ENET\\";
                        System.IO.Directory.CreateDirectory(appFolder);
                        var newestFile = Enet_FileSelection.EnetFileFilter(moduleToDisplay, appFolder);
                        // Only the first entry of the filtered list is checked, so
                        // EnetFileFilter's ordering decides which file that is.
                        if (newestFile.Count > 0 &&
                            newestFile[0].fileRating == EnetFile.FileRating.fileUpdatable)
                        {
                            moduleToDisplay.UpdateAvailble = true;
                        }
                    }
                    catch
                    {
                        // Indicates that files failed to read.
                        // For this reason we will not tell the user that we have updatable firmware.
                    }

                    var deviceToAdd = new EnetDeviceDisplay(moduleToDisplay, false);
                    deviceToAdd.DeviceClick += OnDeviceClicked;
                    deviceToAdd.DeviceUnchecked += OnDeviceUnchecked;
                    ethernetDevicesStackPanel.Children.Add(deviceToAdd);
                }));
        }

        /// <summary>
        /// Stores the chosen local address. The bounds check matters when no addresses were found:
        /// the box then holds only the warning text at index 0 while localIpList has zero entries,
        /// so 0 &gt;= 0 and nothing is stored.
        /// </summary>
        void EthernetLocalIPComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (localIpList == null || ethernetLocalIPComboBox.SelectedIndex < 0 ||
                ethernetLocalIPComboBox.SelectedIndex >= localIpList.Count)
            {
                return;
            }
            driveSystem.SelectedEthernetIpLocal = localIpList[ethernetLocalIPComboBox.SelectedIndex].ToString();
        }

        /// <summary>
        /// Enables OK when a device is remembered or manual IP entry is ticked; the typed address
        /// is checked only later, in Connect.
        /// </summary>
        void EthernetManualCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            if (ethernetManualCheckBox.IsChecked != null)
            {
                okButton.IsEnabled = bleSelectedDevice != null || ethernetSelectedDevice != null || (bool)ethernetManualCheckBox.IsChecked;
            }
        }

        /// <summary>
        /// On close, stops the scan for the active BLE adapter or detaches the Ethernet
        /// found-device handler. The title switches to the closing text first.
        /// </summary>
        private void CommsSettingsDialog_OnClosed(object sender, EventArgs e)
        {
            Title = Strings.commsSetupTitle + " - " + Strings.commsSetupWindowClosingText;
            if (currentCommunicationsType == CommsType.BluetoothLowEnergy)
            {
                driveSystem.BledEndScanning();
            }
            else if (currentCommunicationsType == CommsType.OnBoardLowEnergy)
            {
                driveSystem.BleEndScanning();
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

        /// <summary>
        /// Switches between the two BLE types from the port choice. Index 0 is the built-in adapter
        /// only when hasInternalBtOption is true; any other index means the serial-port adapter.
        /// Ignored when no BLE type is active.
        /// </summary>
        private void BLEComPorts_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentCommunicationsType != CommsType.OnBoardLowEnergy &&
                currentCommunicationsType !=
                CommsType.BluetoothLowEnergy)
            {
                return;
            }
            if ((BLEComPorts.SelectedIndex == 0) && hasInternalBtOption)
            {
                currentCommunicationsType = CommsType.OnBoardLowEnergy;
            }
            else
            {
                currentCommunicationsType = CommsType.BluetoothLowEnergy;
            }
        }

        /// <summary>
        /// Keeps the three "show all" boxes in step: the other two copy the clicked box's state,
        /// applyFilter becomes its inverse, and the port lists are rebuilt. The sender is
        /// identified by control name, so these strings must match the names in the XAML. A null
        /// IsChecked leaves applyFilter unchanged.
        /// </summary>
        private void ShowAllComms_OnClick(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox)?.Name == "rs485ShowAllComms")
            {
                BLEShowAllComms.IsChecked = rs485ShowAllComms.IsChecked;
                BTShowAllComms.IsChecked = rs485ShowAllComms.IsChecked;
                if (rs485ShowAllComms.IsChecked != null)
                {
                    applyFilter = !(bool) rs485ShowAllComms.IsChecked;
                }
            }
            else if ((sender as CheckBox)?.Name == "BTShowAllComms")
            {
                BLEShowAllComms.IsChecked = BTShowAllComms.IsChecked;
                rs485ShowAllComms.IsChecked = BTShowAllComms.IsChecked;
                if (BTShowAllComms.IsChecked != null)
                {
                    applyFilter = !(bool) BTShowAllComms.IsChecked;
                }
            }
            else if ((sender as CheckBox)?.Name == "BLEShowAllComms")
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

        /// <summary>
        /// Wired is always offered, so its grid is only hidden, never collapsed.
        /// </summary>
        private void SetupVisibility_RS485()
        {
            if (currentCommunicationsType == CommsType.Serial)
            {
                RS485Grid.Visibility = Visibility.Visible;
                okButton.IsEnabled = true;
                return;
            }
            RS485Grid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hidden keeps the layout space for a supported but inactive link; Collapsed removes it
        /// when the branding does not support Bluetooth.
        /// </summary>
        private void SetupVisibility_BT()
        {
            if (supportBt)
            {
                if (currentCommunicationsType == CommsType.Bluetooth)
                {
                    BTClassicGrid.Visibility = Visibility.Visible;
                    okButton.IsEnabled = true;
                    return;
                }
                BTClassicGrid.Visibility = Visibility.Hidden;
                return;
            }
            BTClassicGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// For an active BLE type the grid is made visible before CheckBleSelection, which returns
        /// early unless the grid is visible. OK stays disabled until a device is clicked, and port
        /// choice is locked while a device is connected.
        /// </summary>
        private void SetupVisibility_BLE()
        {
            if (supportBle)
            {
                if (currentCommunicationsType == CommsType.BluetoothLowEnergy ||
                    currentCommunicationsType == CommsType.OnBoardLowEnergy)
                {
                    BLEGrid.Visibility = Visibility.Visible;
                    CheckBleSelection();
                    okButton.IsEnabled = false;
                    bleScanButton.IsEnabled = true;
                    BLEComPorts.IsEnabled = driveSystem.BluetoothLowEnergy == null;
                    return;
                }
                BLEGrid.Visibility = Visibility.Hidden;
                return;
            }
            BLEGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resolves the BLE type from the selected port text: the built-in entry means
        /// OnBoardLowEnergy, and any other port means BluetoothLowEnergy. With no port selected the
        /// type is left as it is.
        /// </summary>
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
            currentCommunicationsType = (string)BLEComPorts.SelectedItem == Strings.commsSetupInbuiltBLEText ?
                CommsType.OnBoardLowEnergy : CommsType.BluetoothLowEnergy;
        }

        /// <summary>
        /// Uses the same Visible, Hidden and Collapsed pattern as the other grids but leaves the OK
        /// button alone.
        /// </summary>
        private void SetupVisibility_Ethernet()
        {
            if (supportEthernet)
            {
                EthernetGrid.Visibility = currentCommunicationsType == CommsType.Ethernet
                    ? Visibility.Visible
                    : Visibility.Hidden;
                return;
            }
            EthernetGrid.Visibility = Visibility.Collapsed;
        }
    }
}
