/*
 * Wraps a DriveSupport instance for the user interface. It keeps one list of DriveView objects for
 * normal drives and a separate list for scope drives. Both lists are rebuilt by ConfigureDriveList
 * and ConfigureScopeDriveList whenever driveSupport reports a list, address or remove change, and
 * a selected view is tracked for each list. Communication settings, Bluetooth and Ethernet device
 * choice, file loads, uploads, clones and firmware or definition-file updates are passed on to
 * driveSupport. Those that talk to a drive are usually wrapped in SetupCommunication and
 * CloseCommunication, with the shared static ProgressIndicator switched on and off around them.
 * Events from driveSupport and from each view are raised again as this class's own events, and a
 * 2-second timer retries the Bluetooth link while it is reported lost.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using Elrivia.Parameters;
using Elrivia.Plc;
using Elrivia.OptiToolsStudio.Properties;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.Utilities;
using Microsoft.Win32;
using BLE;
using System.Printing;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System.Windows.Controls;
using DriveSupport;

namespace Elrivia.OptiToolsStudio
{
  /// <summary>
  /// Keeps selectedDrive either null or an element of drives, and selectedScopeDrive either null or
  /// an element of scopeDrives; the two setters enforce this. The view lists change only through
  /// ConfigureDriveList and ConfigureScopeDriveList, which run from the constructor, from
  /// driveSupport and drive events, and after explicit create, copy and remove calls.
  /// </summary>
  public class DriveSystemView
  {
    private readonly DriveSupport.DriveSupport driveSupport;
    private readonly bool supportScope;
    private readonly bool supportsMonitor;
    private readonly bool supportsPlcTool;
    /// <summary>
    /// Retries the Bluetooth connection every 2000 ms. It is created stopped and is started and
    /// stopped only by OnBleCommStatusChanged, apart from Timer_Tick stopping itself once
    /// bluetoothLowEnergy is null. System.Timers.Timer raises Elapsed on a thread-pool thread, so
    /// Timer_Tick does not run on the UI thread.
    /// </summary>
    private readonly System.Timers.Timer timer;
    /// <summary>
    /// Holds the device last chosen through BluetoothLowEnergy. Timer_Tick treats null as nothing
    /// to reconnect, and BLEDisconnectDevice sets it back to null.
    /// </summary>
    private BleDeviceInformation bluetoothLowEnergy;
    /// <summary>
    /// Views of the normal drives, kept sorted by DriveAddressComparer; a view is added only for a
    /// Drive that was not already shown.
    /// </summary>
    private readonly List<DriveView> drives = new List<DriveView>();
    /// <summary>
    /// Views of the scope drives, kept apart from drives and sorted by DriveComparer.
    /// </summary>
    private readonly List<DriveView> scopeDrives = new List<DriveView>();
    private int driveGeneration;
    /// <summary>
    /// The starting value 8 is replaced from Settings each time MaxScanAddress is read, so it only
    /// matters before the first read.
    /// </summary>
    private int maxScanAddress = 8;
    /// <summary>
    /// Current view mode; the Mode setter copies it onto every view in drives, and
    /// ConfigureDriveList gives new views the same mode.
    /// </summary>
    private ViewMode mode;
    private DriveView selectedDrive;
    private DriveView selectedScopeDrive;
   
    /// <summary>
    /// ProgressIndicator must already be assigned, because UpdateDriveSupport at the end can reach
    /// CheckForDefinitionFileUpdates, which writes to it, when a default drive cannot be created.
    /// </summary>
    internal DriveSystemView( DriveSupport.DriveSupport driveSupport,
                              bool supportsPlcTool,
                              bool supportsMonitor,
                              bool supportScope)
    {
      PlcData = null;
      
      selectedDrive = null;
      DoubleKeyPressed = null;
      ModeChanged = null;
      ScanningStateChanged = null;
      OnlineStateChanged = null;
      SelectedDriveChanged = null;

      // The timer is not started here; only a lost-link report from driveSupport starts it.
      timer = new System.Timers.Timer
              {
                Interval = 2000.0
              };
      timer.Elapsed  += new ElapsedEventHandler(Timer_Tick);
      
      this.driveSupport = driveSupport;
      this.supportsPlcTool = supportsPlcTool;
      this.supportsMonitor = supportsMonitor;
      this.supportScope = supportScope;

      // These subscriptions let driveSupport trigger rebuilds of both view lists and forward its
      // online, scanning, generation and Bluetooth state to this class.
      driveSupport.DriveListChanged += new DriveListChangedHandler(OnDriveListChanged);
      driveSupport.ScopeDriveListChanged += new ScopeDriveListChangedHandler(OnScopeDriveListChanged);
      driveSupport.OnlineStateChanged += new DriveSupport.DriveSupport.OnlineStateChangedEventHandler(OnOnlineStateChanged);
      driveSupport.DriveGenerationChanged += new DriveSupport.DriveGenerationChangedEventHandler(OnDriveGenerationChanged);
      driveSupport.ScanningStateChanged += new DriveSupport.DriveSupport.ScanningStateChangedEventHandler(OnScanningStateChanged);
      driveSupport.BLEStatusChanged += new BLE.BleStatusChangedEventHandler(OnBleCommStatusChanged);
      // Both the Bluetooth and the Ethernet device-found events go to one handler, which raises
      // both of this class's device-found events.
      driveSupport.BLEDeviceFound += new System.EventHandler(driveSupport_DeviceFound);
      driveSupport.EnetDeviceFound += new System.EventHandler(driveSupport_DeviceFound);
      
      // Builds the first drive, PLC, monitor and scope views now that all handlers are attached.
      UpdateDriveSupport();
    }

    /// <summary>
    /// Setting Mode always raises ModeChanged, even when the value is unchanged. Only views in
    /// Drives get the new mode; scope views keep ViewMode.Scope.
    /// </summary>
    internal ViewMode Mode
    {
      get
      {
        return mode;
      }
      set
      {
        mode = value;
        foreach (var drive in Drives)
        {
          drive.Mode = Mode;
        }
        RaiseModeChanged();
      }
    }

    /// <summary>
    /// Shared by every instance and set from outside; nearly every long-running method sets Message
    /// and IsEnabled on it without a null check.
    /// </summary>
    internal static IProgressFeedback ProgressIndicator
    {
      get; 
      set;
    }

    internal static string CompanyName
    {
      get; set;
    }

    /// <summary>
    /// Appends "10" to CompanyName only when Branding.hasWindowsXpVersion is set; the result is the
    /// name passed to the definition and firmware download checkers.
    /// </summary>
    private string CompanyNameForWebServices
    {
      get
      {
        var companyName = CompanyName;

        if (Branding.hasWindowsXpVersion)
        {
          companyName += "10";
        }

        return companyName;
      }
    }
    /// <summary>
    /// Together with MaxAddress this fixes the drive address range to 1..63, that is 63 addresses.
    /// The sort keys in the comparers depend on addresses staying below 100.
    /// </summary>
    internal int MinAddress
    {
      get
      {
        return 1;
      }
    }
    internal int MaxAddress
    {
      get
      {
        return 63;
      }
    }
    /// <summary>
    /// The getter reads Settings.Default.MaxScanDrives on every call, so a settings change made
    /// elsewhere is picked up. The setter stores the value and saves the settings at once.
    /// </summary>
    internal int MaxScanAddress
    {
      get
      {
        maxScanAddress = Settings.Default.MaxScanDrives;
        return maxScanAddress;
      }
      set
      {
        maxScanAddress = value;
        Settings.Default.MaxScanDrives = maxScanAddress;
        Settings.Default.Save();
      }
    }

    /// <summary>
    /// Every set raises DriveGenerationChanged with the new value, even when it equals the old one.
    /// </summary>
    private int DriveGeneration
    {
      get
      {
        return driveGeneration;
      }
      set
      {
        driveGeneration = value;

        if (DriveGenerationChanged != null)
        {
          DriveGenerationChanged(driveGeneration);
        }
      }
    }
    /// <summary>
    /// Reads and writes driveSupport.CommunicationType directly; the setter always raises
    /// CommsTypeChanged.
    /// </summary>
    internal DriveSupport.CommsType CommsType
    {
      get
      {
        return driveSupport.CommunicationType;
      }
      set
      {
        driveSupport.CommunicationType = value;
        if (CommsTypeChanged != null)
        {
          CommsTypeChanged();
        }
      }
    }

    internal IEnumerable<ComportDeviceInfo> AvailableSerialPorts
    {
      get
      {
        return driveSupport.GetSerialPortList();
      }
    }

    internal string[] AvailableSerialPortsOld
    {
      get
      {
        return driveSupport.GetSerialPortList_old();
      }
    }
    internal IEnumerable<ENET.EnetModuleInfo> AvailableEthernetModules
    {
      get
      {
        return driveSupport.GetEthernetModuleList();
      }
    }
    /// <summary>
    /// Changing the peer address raises SerialPortChanged, the same event as a serial port change,
    /// so listeners refresh on either kind of endpoint change.
    /// </summary>
    internal string SelectedEthernetIpPeer
    {
      get
      {
        return driveSupport.EthernetAddress_Peer;
      }
      set
      {
        driveSupport.EthernetAddress_Peer = value;
        if (SerialPortChanged != null)
        {
          SerialPortChanged();
        }
      }
    }

    /// <summary>
    /// Unlike the peer address, setting the local address raises no event.
    /// </summary>
    internal string SelectedEthernetIpLocal
    {
      get
      {
        return driveSupport.EthernetAddress_Local;
      }

      set
      {
        driveSupport.EthernetAddress_Local = value;
      }
    }
    /// <summary>
    /// Setting the port it already has does nothing. Otherwise SetCommPort is called and
    /// SerialPortChanged is raised.
    /// </summary>
    internal string SerialPort
    {
      get
      {
        return driveSupport.GetSelectedSerialPort();
      }
      set
      {
        if (driveSupport.GetSelectedSerialPort() == value)
        {
          return;
        }
        driveSupport.SetCommPort(value);
        if (SerialPortChanged != null)
        {
          SerialPortChanged();
        }
      }
    }
    #region Test
    /// <summary>
    /// The getter returns the raw port names that CommsSettingDescription searches; the setter
    /// hands a new array to UpdateCommPorts.
    /// </summary>
    internal string[] AllSerialPorts
    {
      get
      {
        return driveSupport.GetAllSerialPorts();
      }
      set
      {
        driveSupport.UpdateCommPorts(value);
      }
    }
    #endregion Test
    /// <summary>
    /// Reads the same driveSupport.BLEDSelectedDevice as BledSelectedDevice, but is read-only;
    /// Timer_Tick uses it to reconnect a dongle device.
    /// </summary>
    private BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t BledConnectedDevice
    {
      get
      {
        return driveSupport.BLEDSelectedDevice;
      }
    }

    private BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t BledSelectedDevice
    {
      get
      {
        return driveSupport.BLEDSelectedDevice;
      }
      set
      {
        driveSupport.BLEDSelectedDevice = value;
      }
    }
    /// <summary>
    /// The setter stores the value and then passes its CommunicationObject to driveSupport,
    /// choosing by runtime type. A BgApi scan response becomes the dongle selection, and an
    /// OptiStickProperty becomes the BLE selection. A null value or any other object type leaves
    /// driveSupport's selection untouched.
    /// </summary>
    internal BleDeviceInformation BluetoothLowEnergy
    {
      get
      {
        return bluetoothLowEnergy;
      }
      set
      {
        bluetoothLowEnergy = value;

        if (value != null)
        {
          var commObj = value.CommunicationObject;

          if (commObj is BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t)
          {
            BledSelectedDevice = (BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t) commObj;
          }
          else if (commObj is OptiStickProperty)
          {
            BleSelectedDevice = (OptiStickProperty)commObj;
          }
        }
      }
    }

    internal ChangeOptistickNameErrorCode ChangeOptistickSmartName(string optistickName)
    {
      return driveSupport.ChangeOptistickSmartName(optistickName);
    }

    /// <summary>
    /// Reads the same driveSupport.BLESelectedDevice as BleSelectedDevice; Timer_Tick uses it to
    /// reconnect.
    /// </summary>
    private  OptiStickProperty BleConnectedDevice
    {
      get
      {
        return driveSupport.BLESelectedDevice;
      }
    }
    private OptiStickProperty BleSelectedDevice
    {
      get
      {
        return driveSupport.BLESelectedDevice;
      }
      set
      {
        driveSupport.BLESelectedDevice = value;
      }
    }
    internal List<DriveDefinition> SupportedDriveDefinitions
    {
      get
      {
        return driveSupport.GetDriveDefinitions();
      }
    }

    /// <summary>
    /// Set only in UpdateDriveSupport and only when the PLC tool is supported. It stays null when
    /// CreatePlcDrive finds no PLC descriptions.
    /// </summary>
    internal PlcDataView PlcData
    {
      get; 
      private set;
    }

    internal IEnumerable<DriveView> Drives
    {
      get
      {
        return drives;
      }
    }

    /// <summary>
    /// True if at least one view has monitoring on; false for an empty list.
    /// </summary>
    internal bool IsMonitorOngoing
    {
      get
      {
        return Drives.Any(drive => drive.MonitorEnabled);
      }
    }
    
    /// <summary>
    /// True when every view has monitoring on; an empty list also gives true.
    /// </summary>
    internal bool IsMonitorAllOngoing
    {
      get
      {
        return Drives.All(drive => drive.MonitorEnabled);
      }
    }

    /// <summary>
    /// True when no view has monitoring on; an empty list also gives true.
    /// </summary>
    internal bool IsMonitorAllOff
    {
      get
      {
        return Drives.All(drive => !drive.MonitorEnabled);
      }
    }

    /// <summary>
    /// Stops at the first view with monitoring on, so the result is true only when online and at
    /// least one view is being monitored.
    /// </summary>
    internal bool IsAllowPopupCtrlPanel
    {
      get
      {
        var isFound = false;

        foreach (var driveView in Drives)
        {
          isFound |= driveView.MonitorEnabled;
          if (isFound)
          {
            break;
          }
        }

        return IsOnline && isFound;
      }
    }

    /// <summary>
    /// Set only in UpdateDriveSupport. It stays null when monitoring is not supported, when
    /// Branding.showMonitorVirtualDrive is off, or when CreateDefaultDrive returns null.
    /// </summary>
    internal DriveView MonitorDrive
    {
      get; 
      private set;
    }
    internal IEnumerable<DriveView> ScopeDrives
    {
      get
      {
        return scopeDrives;
      }
    }

    /// <summary>
    /// A drive that is not in scopeDrives is turned into null. A value equal to the current
    /// selection returns early, so no event fires. Otherwise the IsSelected flags are refreshed and
    /// SelectedDriveChanged is raised; this is the same event used for normal drives, but
    /// ConnectionStateChanged is not raised.
    /// </summary>
    internal DriveView SelectedScopeDrive
    {
      get
      {
        return selectedScopeDrive;
      }
      set
      {
        var newDrive = value;
        if (newDrive == null || !scopeDrives.Contains(newDrive))
        {
          newDrive = null;
        }
        if (newDrive == selectedScopeDrive)
        {
          return;
        }
        selectedScopeDrive = newDrive;
        UpdateSelectedScopeDrive();
        if (SelectedDriveChanged != null)
        {
          SelectedDriveChanged(selectedScopeDrive);
        }
      }
    }

    /// <summary>
    /// A drive that is not in drives is turned into null, and setting the current value again does
    /// nothing. A real change updates every view's IsSelected flag. It then raises
    /// ConnectionStateChanged, through UpdateSelectedDrive, and then SelectedDriveChanged, in that
    /// order.
    /// </summary>
    internal DriveView SelectedDrive
    {
      get
      {
        return selectedDrive;
      }
      set
      {
        var newDrive = value;
        if (newDrive == null || !drives.Contains(newDrive))
        {
          newDrive = null;
        }
        if (newDrive == selectedDrive)
        {
          return;
        }
        selectedDrive = newDrive;
        UpdateSelectedDrive();
        if (SelectedDriveChanged != null)
        {
          SelectedDriveChanged(selectedDrive);
        }
      }
    }
    internal bool IsOnline
    {
      get
      {
        return driveSupport.IsOnline;
      }
    }
    /// <summary>
    /// False whenever no drive is selected, whatever driveSupport reports.
    /// </summary>
    public bool IsGroup0Selected
    {
      get
      {
        return selectedDrive != null && driveSupport.IsGroup0Selected;
      }
    }
    internal bool IsConnected
    {
      get
      {
        return selectedDrive != null && selectedDrive.IsConnected;
      }
    }
    /// <summary>
    /// Gives PowerType.Unknown when nothing is selected; otherwise it gives the selected drive's
    /// own power units.
    /// </summary>
    public PowerType DefaultPowerUnits
    {
      get
      {
        return selectedDrive != null ? selectedDrive.Drive.DrivePowerUnits : PowerType.Unknown;
      }
    }
    public event SerialPortChangedEventHandler SerialPortChanged;
    public event CommsTypeChangedEventHandler CommsTypeChanged;
    public event DriveGenerationChangedEventHandler DriveGenerationChanged;
    public event DrivesChangedEventHandler DrivesChanged;
    public event ConnectedStateChangedEventHandler ConnectionStateChanged;
    public event SelectedDriveChangedEventHandler SelectedDriveChanged;
    public event OnlineStateChangedEventHandler OnlineStateChanged;
    public event ScanningStateChangedEventHandler ScanningStateChanged;
    public event ModeChangedEventHandler ModeChanged;
    public event SpeedUnitChangedEventHandler SpeedUnitChanged;
    public event DoubleKeyPressEventHandler DoubleKeyPressed;
    public event EventHandler BleDeviceFound;
    public event EventHandler EnetDeviceFound;

    /// <summary>
    /// Raises both BleDeviceFound and EnetDeviceFound for every source event, so listeners must
    /// check sender or the current comms type to tell which one fired.
    /// </summary>
    private void driveSupport_DeviceFound(object sender, EventArgs e)
    {
      if (BleDeviceFound != null)
        BleDeviceFound(sender, e);
      if (EnetDeviceFound != null)
        EnetDeviceFound(sender, e);
    }
    /// <summary>
    /// Order matters here. The normal drive list must be built before the address list. PLC and
    /// monitor views come next, and the scope list is built last. If ConfigureDriveList returns
    /// false (no drives and no default drive could be made), nothing after it runs.
    /// </summary>
    internal void UpdateDriveSupport()
    {
      if (!ConfigureDriveList())
      {
        return;
      }
      UpdateAvailableAddressList();
      if (supportsPlcTool)
      {
        PlcData = CreatePlcDrive();
      }
      // Created even when monitoring is not used; it is kept only when the condition below holds.
      var monitorDrive = CreateDefaultDrive();

      if (supportsMonitor && Branding.showMonitorVirtualDrive && monitorDrive != null)
      {
        // IsMonitorMode is true only while the monitor drive is added to driveSupport's list and
        // wrapped in a view, and is cleared right after.
        driveSupport.IsMonitorMode = true;

        // Adds the monitor drive to the list returned by LD3GTDVISLT; this view is not added to
        // drives, it is kept only in MonitorDrive.
        driveSupport.LD3GTDVISLT().Add(monitorDrive);
        
        MonitorDrive = new DriveView(monitorDrive)
        {
          Mode = ViewMode.Monitor
        };
        driveSupport.IsMonitorMode = false;
      }

      // Without scope support, scopeDrives stays empty and SelectedScopeDrive stays null.
      if (!supportScope)
      {
        return;
      }

      // IsScopeMode is set only around building the scope list and its address list, and is reset
      // afterwards.
      driveSupport.IsScopeMode = true;

      ConfigureScopeDriveList();
      UpdateScopeAvailableAddressList();

      driveSupport.IsScopeMode = false;
    }
 
    private void RaiseModeChanged()
    {
      if (ModeChanged != null)
      {
        ModeChanged();
      }
    }
    /// <summary>
    /// Lets an outside caller raise DoubleKeyPressed through this class, passing the pressed flag
    /// on unchanged.
    /// </summary>
    internal void DoubleKeyPressEvent(bool isPressed)
    {
      if (DoubleKeyPressed != null)
      {
        DoubleKeyPressed(isPressed);
      }
    }
    #region Test
    /// <summary>
    /// Maps a friendly port name to its port name by searching AvailableSerialPorts. The last
    /// matching entry wins. If no entry matches, or the enumeration throws, the input text comes
    /// back unchanged. For example, if "COM4" is passed in and no entry has that friendly name, the
    /// result is "COM4".
    /// </summary>
    internal string ConvertRs485FriendlyNameToComPort(string selectedItem)
    {
      string result = string.Empty;
      try
      {
        foreach (var value in AvailableSerialPorts)
        {
          if (value.FriendlyName == selectedItem)
          {
            result = value.ComPort;
          }
        }
      }
      catch { }
      try
      {
        if (result == string.Empty)
        {
          result = selectedItem;
        }
      }
      catch { }
      return result;
    }
    #endregion Test

    internal void ScanEthernetNetwork(System.Net.IPAddress localIp, System.Net.IPAddress broadcastAddress = null)
    {
      driveSupport.ScanEthernetIPList(localIp, broadcastAddress);
    }


    /// <summary>
    /// isSerialPortListed is true when the selected port appears in AllSerialPorts. Serial-based
    /// types get a description only in that case, and otherwise fall to the no-comms label.
    /// </summary>
    internal string CommsSettingDescription(bool longVersion)
    {
      string description;
      // Array.IndexOf returns -1 when SerialPort is not in AllSerialPorts, so any index of 0 or
      // more means the port is present.
      var isSerialPortListed = System.Array.IndexOf(AllSerialPorts, SerialPort) > -1;

      if (CommsType == CommsType.Bluetooth && isSerialPortListed && Branding.BTStandardSupported)
      {
        description = BrandingStrings.optiStickBTMenuName + " (" + SerialPort + ")";
      }
      else if (CommsType == CommsType.Wired && isSerialPortListed)
      {
        description = Strings.commsTypeWired + " (" + SerialPort + ")";
      }
      else if (CommsType == CommsType.Ethernet)
      {
        // Ethernet does not depend on the serial port list and always shows the peer address.
        description = Strings.commsTypeEthernet + " (" + SelectedEthernetIpPeer + ")";
      }
      else if (CommsType == CommsType.BLED && isSerialPortListed)
      {
        description = string.Format(Strings.commsTypeBLEDongle, BrandingStrings.optiStickBLEMenuName) + " (" + SerialPort + ")";
      }
      else if (CommsType == CommsType.BLES)
      {
        // BLES gets only the branded name, with no port suffix and no port check.
        description = BrandingStrings.optiStickBLEMenuName;
      }
      else
      {
        // Returning here skips the longVersion prefix, so the no-comms label is the same in both
        // forms.
        return Strings.statusBarNoCommsLabel;
      }

      // Example: Wired on a listed "COM3" with longVersion true gives statusBarCommsTypeLabel, a
      // space, then commsTypeWired followed by " (COM3)".
      if (longVersion)
      {
        description = Strings.statusBarCommsTypeLabel + " " + description;
      }
      return description;
    }
    
    /// <summary>
    /// The catch only rethrows with the original stack, so exceptions from driveSupport reach the
    /// caller unchanged; the next three wrappers do the same.
    /// </summary>
    internal bool BledUpdateComms(string comport, out string errorMessage)
    {
      try
      {
        return driveSupport.BLEDUpdateComms(comport, out errorMessage);
      }
      catch
      {
        throw;
      }            
    }
    internal bool BledScanNetwork()
    {
      try
      {
        return driveSupport.BLEDScanNetwork();
      }
      catch
      {
        throw;
      }
    }
    internal bool BledEndScanning()
    {
      try
      {
        return driveSupport.BLEDEndScanning();
      }
      catch
      {
        throw;
      }
    }
    
    internal bool BLEDConnectDevice(BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t selectedDevice, string pinCode)
    {
      try
      {
        return driveSupport.BLEDConnectDevice(selectedDevice, pinCode);  
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Any value above zero from ReadOptiStickInfo means the stick answered. Zero or less
    /// disconnects the Bluetooth device, shows a not-connected error and returns false.
    /// </summary>
    internal bool CheckIfOptistickIsStillThere()
    {
      //check whether optistick is getting disconnected or not.
      bool newFeatureSupported;
      if (driveSupport.ReadOptiStickInfo(ProgressIndicator, out newFeatureSupported) > 0)
        return true;
      else
      {
        BLEDisconnectDevice();
        MainWindow.ShowErrorMessage(
          string.Format(Strings.CreatePin_notConnected, BrandingStrings.optiStickBLEMenuName), "", null);
        return false;
      }

    }
    /// <summary>
    /// Passes the two flags from driveSupport.BLEScanNetwork straight back to the caller.
    /// </summary>
    internal Tuple<bool,bool> BleScanNetwork()
    {
      return driveSupport.BLEScanNetwork();
    }
    internal bool BleEndScanning()
    {
      try
      {
        return driveSupport.BLEEndScanning();
      }
      catch (Exception)
      {
        throw;
      }
    }

    internal DriveBLE.ConnectionStatus BleConnectDevice(OptiStickProperty selectedDevice, string pinCode, bool isPairingRequired)
    {      
      return driveSupport.BLEConnectDevice(selectedDevice, pinCode, isPairingRequired);
    }

    /// <summary>
    /// Chooses the dongle path only when the comms type is BLED and a dongle device is selected.
    /// Otherwise it disconnects a selected BLE device, if there is one. bluetoothLowEnergy is
    /// cleared in every case, which makes the next Timer_Tick stop the timer.
    /// </summary>
    internal void BLEDisconnectDevice()
    {
      if (CommsType == CommsType.BLED && BledSelectedDevice != null)
      {
        driveSupport.BLEDDisconnectDevice();
        BledSelectedDevice = null;
      }
      else if (BleSelectedDevice != null)
      {
        driveSupport.BLEDisconnectDevice(false);
        BleSelectedDevice = null;
      }
      bluetoothLowEnergy = null;

    }
    /// <summary>
    /// Does nothing when the comms type is BLED; unpairing goes through driveSupport only for the
    /// other types.
    /// </summary>
    internal void BLEUnpairDevice(string name)
    {
      if(!(CommsType == CommsType.BLED))
        driveSupport.BLEUnpairDevice(name);
    }
    /// <summary>
    /// Opens the link through driveSupport while ProgressIndicator shows the opening message. On
    /// failure the error text from driveSupport is shown, the indicator is switched off and false
    /// is returned. Callers that get true pair it with CloseCommunication.
    /// </summary>
    internal bool SetupCommunication()
    {
      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      ProgressIndicator.Message = Notification.FormatString("OpeningComPort", new object[0]);
      string errorMessage;
      if (!driveSupport.SetupCommunication(ProgressIndicator, out errorMessage))
      {
        MainWindow.ShowErrorMessage(errorMessage, "", null);
        ProgressIndicator.IsEnabled = false;
        return false;
      }

      ProgressIndicator.IsEnabled = false;

      return true;
    }

    internal void CloseCommunication()
    {
      driveSupport.CloseCommunication();
    }

    /// <summary>
    /// Reloads the support file of every drive view, the monitor drive, every scope drive and the
    /// PLC drive, and refreshes monitor variable descriptions where a monitor exists.
    /// </summary>
    internal void ForceToUpdateWindow()
    {
      foreach (var drive in Drives)
      {
        drive.Drive.ReloadDriveSupportFile();
        if (drive.Monitor != null)
          drive.Monitor.UpdateVariableDescription(drive.Drive);
      }

      if (MonitorDrive != null)
      {
        MonitorDrive.Drive.ReloadDriveSupportFile();
        if (MonitorDrive.Monitor != null)
          MonitorDrive.Monitor.UpdateVariableDescription(MonitorDrive.Drive);
      }

      foreach (var scope in ScopeDrives)
      {
        scope.Drive.ReloadDriveSupportFile();
      }

      if (PlcData != null)
        PlcData.PLCDrive.ReloadDriveSupportFileForPLC();

      // After the reload, the selection flags and PLC program are refreshed. SelectedDriveChanged,
      // OnlineStateChanged and DrivesChanged are then raised so listeners redraw from the reloaded
      // data.
      UpdateSelectedScopeDrive();
      UpdateSelectedDrive();

      if (PlcData != null)
        PlcData.UpdatePLCProgram();

      if (SelectedDriveChanged != null)
        SelectedDriveChanged(selectedDrive);

      if (OnlineStateChanged != null)
        OnlineStateChanged(IsOnline);

      if (DrivesChanged != null)
        DrivesChanged();
    }

    /// <summary>
    /// Does nothing outside parameter mode. Groups 1–9 are uploaded first; only if that returns
    /// true are PLC user parameters, group 0 and user parameters uploaded, in that order.
    /// </summary>
    internal void UpdateParameterSet()
    {
      if (Mode != ViewMode.Parameter)
      {
        return;
      }

      if (!SelectedDrive.ParameterTable.UploadGroups1To9IfRequired())
      {
        return;
      }

      SelectedDrive.ParameterTable.UploadPLCUserParametersIfRequired();
      SelectedDrive.ParameterTable.UploadGroup0IfRequired();
      SelectedDrive.ParameterTable.UploadUserParametersIfRequired();
    }

    /// <summary>
    /// Stops real-time mode first, then turns monitoring off in driveSupport.
    /// </summary>
    internal void GoOffline()
    {
      driveSupport.StopRealTimeMode();
      driveSupport.StartMonitor = false;
    }

    /// <summary>
    /// Does nothing when no drive is selected. Otherwise it marks the view connected, starts the
    /// parameter timer and sets IsConnect on that drive's DriveSupport, then clears B0CMTDOG.
    /// </summary>
    internal void Connect()
    {
      if (selectedDrive == null)
      {
        return;
      }

      selectedDrive.IsConnected = true;
      selectedDrive.Drive.DriveSupport.StartParameterTimer();
      selectedDrive.Drive.DriveSupport.IsConnect = true;

      selectedDrive.Drive.B0CMTDOG = false;
    }

    internal void ConnectMonitor()
    {
        if(driveSupport != null)
            driveSupport.StartMonitor = true;
    }

    internal void DisconnectMonitor()
    {
        if (driveSupport != null)
            driveSupport.StartMonitor = false;
    }
    /// <summary>
    /// Returns false when no drive is selected. Otherwise it returns the result of B0RDSAR for the
    /// selected drive's address; the values it reads are dropped.
    /// </summary>
    internal bool GetDriveInfo()
    {
      if (selectedDrive == null)
      {
        return false;
      }

      int[] para;
      return selectedDrive.Drive.B0RDSAR(selectedDrive.Drive.Address, out para);
    }

    /// <summary>
    /// Undoes Connect in reverse order: the view flag is cleared first, then IsConnect is cleared
    /// and the parameter timer stopped.
    /// </summary>
    internal void Disconnect()
    {
      if (selectedDrive == null)
      {
        return;
      }
      selectedDrive.IsConnected = false;
      selectedDrive.Drive.DriveSupport.IsConnect = false;
      selectedDrive.Drive.DriveSupport.StopParameterTimer();
    }

    /// <summary>
    /// Refuses to run while online. The code text is converted with ParseHexValue, and the scope or
    /// normal creator is chosen by the current Mode. A null result from either creator returns
    /// quietly.
    /// </summary>
    internal void CreateOfflineDrive (string code, DriveDefinition driveDefinition, PowerType powerUnits, int driveSubCode)
    {
      if (IsOnline)
      {
        throw new ApplicationException("Cannot scan while online");
      }

      int codeNumber;

      // In scope mode the new drive takes the first free scope address, and only the scope list is
      // rebuilt.
      if (Mode == ViewMode.Scope)
      {
        codeNumber = DriveSupport.DriveSupport.ParseHexValue(code);

        var newDrive = driveSupport.D9CTSPDRISN(driveDefinition, codeNumber, powerUnits, DriveDataSource.Offline,
                                                driveSubCode);
        if (newDrive == null)
        {
          return;
        }

        newDrive.Address = ScopeAvailableAddresses[0];
        ConfigureScopeDriveList();
      }
      else
      {
        // The normal path needs at least one free address among 1..63 and throws when all are
        // taken.
        if (AvailableAddresses.Count < 1)
        {
          throw new ApplicationException("No more drives allowed");
        }

        codeNumber = DriveSupport.DriveSupport.ParseHexValue(code);

        var newDrive = driveSupport.D4CTDVISN(driveDefinition, codeNumber, powerUnits, DriveDataSource.Offline, -1,
                                              driveSubCode);

        if (newDrive == null)
        {
          return;
        }

        // Takes the lowest free address; AvailableAddresses is in ascending order because it
        // starts as 1..63 and only has entries removed.
        newDrive.Address = AvailableAddresses[0];
        ConfigureDriveList();
      }
    }
    /// <summary>
    /// Does nothing unless a COM port is set. The scan runs with MaxScanAddress as its upper limit
    /// while ProgressIndicator is on.
    /// </summary>
    internal void CreateOnlineDrivesFromScan()
    {
      if (!driveSupport.IsCOMportSet)
      {
        return;
      }

      

      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      driveSupport.B1STTRLTMMD(ProgressIndicator, MaxScanAddress);

      ProgressIndicator.IsEnabled = false;

      // Outside parameter mode, only the selected drive's scope data and description are refreshed
      // and no parameters are uploaded.
      if (Mode != ViewMode.Parameter)
      {
          selectedDrive.ParameterTable.CheckForScopeData();
          selectedDrive.Description.NotifyChanged();
        return;
      }

      if (!IsOnline)
        return;

      if (selectedDrive == null)
      {
        return;
      }

        // Same upload order as UpdateParameterSet: groups 1–9 first, and the remaining uploads run
        // only if that step returns true.
        if (!selectedDrive.ParameterTable.UploadGroups1To9IfRequired())
        {
          return;
        }

        SelectedDrive.ParameterTable.UploadPLCUserParametersIfRequired();
        selectedDrive.ParameterTable.UploadGroup0IfRequired();
        selectedDrive.ParameterTable.UploadUserParametersIfRequired();
    }

    /// <summary>
    /// Acts on SelectedDrive. Online drives get a real factory reset over a freshly opened link,
    /// and offline drives are reset locally.
    /// </summary>
    void OnDriveFactoryDefParamRequest(DriveView driveView)
    {
      var commentArea = "";

      if (SelectedDrive.DataSource == DriveDataSource.Online)
      {
        // The extra warning is added only for an online drive whose address is above 1.
        if (SelectedDrive.Drive.Address > 1)
        {
          commentArea = string.Format(Strings.ResetFactoryParametersWarning, SelectedDrive.Drive.Address);
        }
      }

      // When a warning exists it is put after two line breaks, so it shows as a separate paragraph
      // below the question.
      commentArea = commentArea == "" ? "" : "\r\n\r\n" + commentArea;

      if (MainWindow.ShowQuestionMessage(Strings.ResetParameters + commentArea, "", Notification.NotificationButtons.YesNo) != MessageBoxResult.Yes)
      {
        return;
      }

      if (SelectedDrive.DataSource == DriveDataSource.Online)
      {
        if (!SetupCommunication())
        {
          return;
        }

        // The second argument tells RestoreDefaults whether an online drive exists at address 1;
        // the offline branch below always passes true.
        SelectedDrive.ParameterTable.RestoreDefaults(ParameterTableView.DriveDefault.FactoryDefaultOnline, IsNetworkDriveAtAddress1());

        CloseCommunication();
      }
      else
      {
        SelectedDrive.ParameterTable.RestoreDefaults(ParameterTableView.DriveDefault.FactoryDefaultOffline, true);
      }
    }

    /// <summary>
    /// Same flow as the factory reset, but every online drive gets the address warning, whatever
    /// its address.
    /// </summary>
    void OnDriveUserDefParamRequest(DriveView driveView)
    {
      var commentArea = "";

      if (SelectedDrive.DataSource == DriveDataSource.Online)
      {
        commentArea = string.Format(Strings.ResetUserParametersWarning, SelectedDrive.Drive.Address);
      }

      commentArea = commentArea == "" ? "" : "\r\n\r\n" + commentArea;

      if (MainWindow.ShowQuestionMessage(Strings.UserResetParameters + commentArea, "", Notification.NotificationButtons.YesNo) != MessageBoxResult.Yes)
      {
        return;
      }

      if (SelectedDrive.DataSource == DriveDataSource.Online)
      {
        if (!SetupCommunication())
        {
          return;
        }

        SelectedDrive.ParameterTable.RestoreDefaults(ParameterTableView.DriveDefault.UserDefaultOnline, IsNetworkDriveAtAddress1());

        CloseCommunication();
      }
      else
      {
        SelectedDrive.ParameterTable.RestoreDefaults(ParameterTableView.DriveDefault.UserDefaultOffline, true);
      }
    }

    /// <summary>
    /// True when at least one online view has address 1; offline and OptiStick views are ignored.
    /// </summary>
    internal bool IsNetworkDriveAtAddress1()
    {
        return drives.Where(drive => drive.DataSource == DriveDataSource.Online)
            .Any(drive => drive.Drive.Address == 1);
    }

    /// <summary>
    /// Refuses while the selected drive is connected. The dialog opens with the source drive's
    /// power units and definition, and the copy runs only if the dialog returns true and gives a
    /// code.
    /// </summary>
    void OnDriveCopyParamRequest(DriveView driveView)
    {
      if (IsConnected)
      {
        throw new ApplicationException("Cannot remove connected drives");
      }

      var dialog = new NewDriveDialog(driveView.Drive.DrivePowerUnits, SupportedDriveDefinitions, driveView.Drive)
      {
        Owner = Application.Current.MainWindow
      };

      if (dialog.ShowDialog() != true)
      {
        return;
      }

      if (dialog.Code != null)
      {
        CopyParameter(dialog.Code, dialog.Definition, dialog.PowerUnits, driveView.Drive, dialog.SubCode);
      }
    }

    /// <summary>
    /// Refuses while online or when no address is free. It builds a new Drive from the hex code and
    /// definition, then copies parameters from the source drive with progress shown.
    /// </summary>
    internal void CopyParameter(string code, DriveDefinition driveDefinition, PowerType powerUnits, Drive drive, int subCode)
    {
      if (IsOnline)
      {
        throw new ApplicationException("Cannot copy parameter while online");
      }

      if (AvailableAddresses.Count < 1)
      {
        throw new ApplicationException("No more drives allowed");
      }

      var codeNumber = DriveSupport.DriveSupport.ParseHexValue(code);

      var newDrive = new DriveSupport.Drive(driveDefinition, codeNumber, driveSupport, powerUnits, subCode)
      {
        IsDriveCtrlModeHandled = Branding.driveCtrlModeHandled
      };
      
      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      // IsCopiedParam is set before CopyParameters runs, and DriveDataSource is set to Offline
      // only after the copy is done.
      newDrive.IsCopiedParam = true;

      driveSupport.CopyParameters(newDrive, drive, ProgressIndicator);

      ProgressIndicator.IsEnabled = false;

      newDrive.DriveDataSource = DriveDataSource.Offline;

      // The free-address list is rebuilt just before index 0 is taken, so the address reflects the
      // drives shown right now. ConfigureDriveList then refreshes the views.
      UpdateAvailableAddressList();
      newDrive.Address = AvailableAddresses[0];
      ConfigureDriveList();
    }

    /// <summary>
    /// Turns a false result from driveSupport into a ParameterFileAccessException that carries its
    /// error text; otherwise it returns the address read from the file.
    /// </summary>
    internal int GetParameterFileAddress(string fileName)
    {
      string errorMessage;
      int address;

      if (!driveSupport.B10LDPRSTARFFL(fileName, out errorMessage, out address))
      {
        throw (new ParameterFileAccessException(errorMessage));
      }
      return address;
    }
    /// <summary>
    /// Same pattern for a project file, returning every address it contains.
    /// </summary>
    internal List<int> GetProjectParameterFileAddresses(string fileName)
    {
      string errorMessage;
      List<int> addresses;

      if (!driveSupport.B24LDPPSADFFE(fileName, out errorMessage, out addresses))
      {
        throw (new ParameterFileAccessException(errorMessage));
      }
      return addresses;
    }

    /// <summary>
    /// Refuses while a drive is connected. After loading, it returns the offline view with the
    /// given address, or null if no such view is in drives at that point.
    /// </summary>
    internal DriveView CreateOfflineDriveFromParameterFile(string fileName, int address)
    {
      if (IsConnected)
      {
        throw (new ApplicationException("Cannot load file while connected"));
      }

      string errorMessage;

      if (!driveSupport.B32LDPASTFMFE(fileName, out errorMessage))
      {
        throw (new ParameterFileAccessException(errorMessage));
      }

      return drives.FirstOrDefault(driveView => driveView.Description.Address == address &&
                                                driveView.DataSource == DriveDataSource.Offline);
    }

    /// <summary>
    /// Refuses while connected. error starts as empty and is passed by ref, so driveSupport may
    /// fill it in while the Drive is returned.
    /// </summary>
    internal Drive CreateDriveFromCloneFile(string fileName, out string error)
    {
        if (IsConnected)
        {
            throw (new ApplicationException("Cannot load file while connected"));
        }
        error = "";
        return driveSupport.D34LDPAPCFMCONEFE(fileName, ref error);
    }

    /// <summary>
    /// Refuses while online, and turns a load failure into a ParameterFileAccessException; the
    /// address list argument is not used by this method.
    /// </summary>
    internal void CreateOfflineDriveFromProjectParameterFile(string fileName, List<int> address)
    {
      if (IsOnline)
      {
        throw (new ApplicationException("Cannot load file while connected"));
      }

      string errorMessage;

      if (!driveSupport.B65LDPTPTSFFE(fileName, out errorMessage))
      {
        throw (new ParameterFileAccessException(errorMessage));
      }
    }

    /// <summary>
    /// Refuses while online. It returns null without reading when no COM port is set or the link
    /// cannot be opened. Otherwise it reads the drive at address, closes the link, and returns the
    /// matching online view, or null.
    /// </summary>
    internal DriveView CreateOfflineDriveFromParameterUpload(int address)
    {
      if (IsOnline)
      {
        throw (new ApplicationException("Cannot upload while online"));
      }

      if (!driveSupport.IsCOMportSet)
      {
        return null;
      }

      if (!SetupCommunication())
      {
        return null;
      }

      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      driveSupport.ReadFromDrive(address, ProgressIndicator, true);

      ProgressIndicator.IsEnabled = false;

      CloseCommunication();

      // Only a view whose source is Online matches, so an offline view at the same address is not
      // returned.
      return drives.FirstOrDefault(driveView => driveView.Description.Address == address &&
                                                driveView.DataSource == DriveDataSource.Online);
    }

    /// <summary>
    /// Returns null when no port is set or opening fails; in that second case SetupCommunication
    /// has already shown the error.
    /// </summary>
    internal Drive CloneDriveProperties(int address, int targetAddress, bool licensed)
    {
      if (IsOnline)
      {
        throw (new ApplicationException("Cannot upload while online"));
      }

      if (!driveSupport.IsCOMportSet)
      {
        return null;
      }

      if (!SetupCommunication())
      {
        return null;
      }

      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      // For some branding the plc can not be loaded without a license.
      var allowReadPLCFromDriveUnlicense = Branding.allowReadPLCFromDriveUnlicense;

      bool isLicenceNotObtained;
      // CloneFromDrive gets the branding permission for unlicensed PLC reads and reports through
      // isLicenceNotObtained whether a licence was missing.
      var currentDrive = driveSupport.CloneFromDrive(address, targetAddress, ProgressIndicator, licensed, allowReadPLCFromDriveUnlicense, out isLicenceNotObtained);

      ProgressIndicator.IsEnabled = false;

      CloseCommunication();

      // A missing licence is reported as information, not as an error, and the cloned drive is
      // still returned.
      if (isLicenceNotObtained)
      {
        MainWindow.ShowInformationMessage(
          string.Format(Strings.cloneDriveReadWithNoLicense, BrandingStrings.applicationName), "", null);
      }

      return currentDrive;
    }

    /// <summary>
    /// Returns a message string for the caller to show: a fixed text when no port is set, the
    /// literal "NOTEXT" when opening failed, or the message from the clone write.
    /// </summary>
    internal string ClonePropertiesToDrive(int address, bool licensed, Drive currentDrive)
    {
      if (IsOnline)
      {
        throw (new ApplicationException("Cannot upload while online"));
      }

      if (!driveSupport.IsCOMportSet)
      {
        return Strings.DriveCommsNotSelectedMsgBox;
      }

      if (!SetupCommunication())
      {
        // SetupCommunication has already shown its own error in this case, so the caller receives
        // "NOTEXT" instead of a second message.
        return "NOTEXT";
      }

      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      var cloningMessage = currentDrive.C78CEPASPLTDE(ProgressIndicator, address, licensed);

      ProgressIndicator.IsEnabled = false;

      CloseCommunication();

      return cloningMessage;
    }

    internal bool EraseParametersOrFormatOptistick(UInt16 command)
    {
      return driveSupport.EraseParametersOrFormatOptistick(command);
    }

    internal OptistickInfo_E906 CheckOptistickEnabledFeatures()
    {
      return driveSupport.CheckOptistickEnabledFeatures();
    }

    /// <summary>
    /// Shows an error when the read fails. It returns null on both success and failure, so callers
    /// must not expect a view from it.
    /// </summary>
    internal DriveView CreateDriveFromOptiStickUpload()
    {
      if (!driveSupport.IsCOMportSet)
      {
        return null;
      }

      ProgressIndicator.Message = "";

      if (!driveSupport.ReadFromOptiStick(ProgressIndicator))
      {
          MainWindow.ShowErrorMessage(
            string.Format(Strings.ReadOptistickFail, BrandingStrings.optiStickName), "", null);
      }

      ProgressIndicator.IsEnabled = false;

      return null;
    }

    /// <summary>
    /// errorMessage is filled from the NFC error code even when the erase returns true, so a
    /// success text can come back as well.
    /// </summary>
    internal bool EraseOptistickViaNfc(bool eraseE, bool eraseP, bool eraseV, bool erasePLC, out string errorMessage)
    {
      errorMessage = "";

      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      try
      {
        DriveSupport.NFC.NfcErrors errorCode;
        var retValue = driveSupport.EraseOptistickViaNfc(ProgressIndicator, eraseE, eraseP, eraseV, erasePLC, out errorCode);
        errorMessage = Resources.StringResources.EnumToString.NfcErrorToString.ParseErrorCode(errorCode);
        return retValue;
      }
      catch
      {
        throw;
      }
      finally
      {
        // Runs on success, on failure and on exceptions, so the indicator never stays on after
        // this call.
        ProgressIndicator.IsEnabled = false;
      }
    }

    /// <summary>
    /// Shows a branded success message when the read succeeds. Otherwise the error message chosen
    /// below is shown; the indicator is switched off in both cases.
    /// </summary>
    internal void CreateDriveFromNfcUpload()
    {
      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;

      string errorMessage;
      DriveSupport.NFC.NfcErrors errorCode;

      if (driveSupport.B9RAFMOTSCBN(ProgressIndicator, out errorMessage, out errorCode))
      {
        MainWindow.ShowInformationMessage(
            string.Format(Strings.NFCReadSuccess, 
            BrandingStrings.optiStickBLEMenuName), "", null);
      }
      else
      {
        // The fallback order is a read failure text, then the decoded NFC code when it is not
        // Success. A non-empty errorMessage is shown as the error itself.
        if (string.IsNullOrEmpty(errorMessage))
        {
          errorMessage = string.Format(Strings.ReadOptistickFail, BrandingStrings.optiStickName);
          if (errorCode != DriveSupport.NFC.NfcErrors.Success)
          {
            errorMessage = Resources.StringResources.EnumToString.NfcErrorToString.ParseErrorCode(errorCode);
          }
        }
        MainWindow.ShowErrorMessage(errorMessage, "", null);
      }

      ProgressIndicator.IsEnabled = false;

      return;
    }

    /// <summary>
    /// Reads the drive address stored in a scope file; a false result becomes a
    /// ParameterFileAccessException with driveSupport's text.
    /// </summary>
    internal int GetScopeFileAddress(string fileName)
    {
      string errorMessage;
      int address;

      if (!driveSupport.BLASPASFFE(fileName, out errorMessage, out address))
      {
        throw (new ParameterFileAccessException(errorMessage));
      }
      return address;
    }

    /// <summary>
    /// Refuses while connected. Every timing and channel setting comes back through the out
    /// parameters, and the matching offline view is looked up in scopeDrives, not in drives.
    /// </summary>
    internal DriveView CreateOfflineDriveFromScopeFile(string fileName, int address, out double interval, out double maxTime,
                                                         out bool isTrigger, out string registerName, out string channelSetting, out string loggingSetting, out string scopeData)
    {
      if (IsConnected)
      {
        throw (new ApplicationException("Cannot load file while connected"));
      }

      string errorMessage;

      if (!driveSupport.B85LSPDAFMFE(fileName, address, out errorMessage, out interval, out maxTime, out isTrigger, out registerName, out channelSetting, out loggingSetting, out scopeData))
      {
        throw (new ParameterFileAccessException(errorMessage));
      }

      return scopeDrives.FirstOrDefault(driveView => driveView.Description.Address == address &&
                                                driveView.DataSource == DriveDataSource.Offline);
    }

    /// <summary>
    /// All out values are set to empty or zero first, so the early return while connected still
    /// leaves them defined, with error set and false returned.
    /// </summary>
    public bool GetScopeSettingFromFile(string fileName, out string registerName, out string channelSetting, out string loggingSetting, out int driveCode, out string error)
    {
      error = "";
      registerName = "";
      channelSetting = "";
      loggingSetting = "";
      driveCode = 0;

      if (IsConnected)
      {
        error = "Cannot load file while connected";
        return false;
      }
      return driveSupport.B26LOSOSTFOFE(fileName, out error, out registerName, out channelSetting, out loggingSetting, out driveCode);
    }


    /// <summary>
    /// Downloads new definition files for the branded company name while ProgressIndicator is
    /// visible, then acts on the result.
    /// </summary>
    internal bool CheckForDefinitionFileUpdates(bool showError, out bool hasNewDdFs)
    {
      var updateChecker = new DefinitionFileUpdateChecker(driveSupport);
      hasNewDdFs = false;
      
      ProgressIndicator.Message = Strings.CheckingForDdfUpdates;
      ProgressIndicator.IsVisible = true;
      ProgressIndicator.IsEnabled = true;

      string errorMessage;
      var isPopupX = false;
      // Three results come back: whether the download worked, whether any new definition files
      // arrived, and a popup flag that is handled separately below.
      var successUpdated = updateChecker.DownLoadNewDefinitionFiles(CompanyNameForWebServices, driveSupport.GetDriveDefinitions(), ProgressIndicator,out errorMessage, out hasNewDdFs, out isPopupX);

      ProgressIndicator.IsEnabled = false;

      if (!successUpdated && showError)
      {
        MainWindow.ShowErrorMessage(Strings.DDFUpdateFailed + errorMessage, "", null);
      }
      else if (successUpdated && hasNewDdFs)
      {
        // On success with new files, driveSupport.B6UTSTDRLT is called; nothing is refreshed when
        // no new files arrived.
        driveSupport.B6UTSTDRLT();
      }

      // The stored NewDriveVersion is reset to 0 and saved whenever the download worked and the
      // popup flag is set, whether or not new files arrived.
      if (successUpdated && isPopupX)
      {
        Settings.Default.NewDriveVersion = 0;
        Settings.Default.Save();
      }

      // Forces a full garbage collection after the download work.
      GC.Collect();

      return successUpdated;
    }

    /// <summary>
    /// Shows an error only when the download failed and ddfStatus is true. hasNewFile is set by the
    /// checker.
    /// </summary>
    internal bool CheckForFirmwareFileUpdates(bool ddfStatus, out bool hasNewFile)
    {
      var updateChecker = new FileUpDateChecker(driveSupport);

      ProgressIndicator.Message = Strings.CheckingForFirmwareUpdates;
      ProgressIndicator.IsVisible = true;
      ProgressIndicator.IsEnabled = true;

      string errorMessage;
     
      var successUpdated = updateChecker.DownLoadNewFirmwareFiles(CompanyNameForWebServices, ProgressIndicator,
        out errorMessage, out hasNewFile);

      ProgressIndicator.IsEnabled = false;

      if (!successUpdated && ddfStatus)
      {
        MainWindow.ShowErrorMessage(Strings.DDFUpdateFailed + errorMessage, "", null);
      }

      return successUpdated;
    }

    /// <summary>
    /// Builds the option list from branding: the formatted stick server name when BLE sticks are
    /// supported, and "ENET" when Ethernet is supported. For example, with only Ethernet supported
    /// the list is just "ENET".
    /// </summary>
    internal bool CheckForSpecificOptionFirmwareFileUpdates(bool showMsg, out bool hasNewFile)
    {
      var updateChecker = new FileUpDateChecker(driveSupport);
      ProgressIndicator.Message = Strings.CheckingForFirmwareUpdates;
      ProgressIndicator.IsVisible = true;
      ProgressIndicator.IsEnabled = true;

      var availableOptions = new List<string>();


      if (Branding.BLEOptistickSupported)
      {
          availableOptions.Add("OptistickSmartServerName".GetFormattedString());
      }
      if (Branding.EthernetSupported)
      {
        availableOptions.Add("ENET");
      }
      hasNewFile = false;
      // With no supported options it returns false without contacting the checker, and hasNewFile
      // has already been set to false.
      if (!availableOptions.Any())
        return false;

      string errorMessage;
      
      var successUpdated = updateChecker.DownLoadNewOptionFirmwareFiles(CompanyNameForWebServices, ProgressIndicator, availableOptions,
        out errorMessage, out hasNewFile);
      
      ProgressIndicator.IsEnabled = false;

      // The single & on two bools gives the same result as && here; the error shows only when the
      // download failed and showMsg is set.
      if (!successUpdated & showMsg)
      {
        MainWindow.ShowErrorMessage(Strings.DDFUpdateFailed + errorMessage, "", null);
      }

      return successUpdated;
    }

    /// <summary>
    /// Same as the option-specific check, but without an option list, so the checker decides which
    /// option files to fetch.
    /// </summary>
    internal bool CheckForOptionFirmwareFileUpdates(bool showMsg, out bool hasNewFile)
    {
      var updateChecker = new FileUpDateChecker(driveSupport);
      ProgressIndicator.Message = Strings.CheckingForFirmwareUpdates;
      ProgressIndicator.IsVisible = true;
      ProgressIndicator.IsEnabled = true;

      string errorMessage;

      var successUpdated = updateChecker.DownLoadNewOptionFirmwareFiles(CompanyNameForWebServices, ProgressIndicator,
        out errorMessage, out hasNewFile);

      ProgressIndicator.IsEnabled = false;

      if (!successUpdated & showMsg)
      {
        MainWindow.ShowErrorMessage(Strings.DDFUpdateFailed + errorMessage, "", null);
      }

      return successUpdated;
    }
    internal void DeleteFirmwareFiles()
    {
      var updateChecker = new FileUpDateChecker(driveSupport);
      updateChecker.CleanFirmwareFiles();
    }

    public void ClearFlagOfDeleteFirmware()
    {
      var updateChecker = new FileUpDateChecker(driveSupport);
      updateChecker.PrepareDeleteFirmware();
    }

    /// <summary>
    /// Copies definition files from the installer instead of downloading them. Only when that works
    /// and the popup flag is set does it call B6UTSTDRLT and reset NewDriveVersion.
    /// </summary>
    public bool UpdateDefinitionFiles()
    {
        bool ifPopUpX;
      var updateChecker = new DefinitionFileUpdateChecker(driveSupport);

      var returnValue = updateChecker.CopyDDFsFromInstaller(null,out ifPopUpX);
      ProgressIndicator.IsEnabled = false;

     if (returnValue && ifPopUpX)
      {
        driveSupport.B6UTSTDRLT();
        Settings.Default.NewDriveVersion = 0;
        Settings.Default.Save();
      }

      return returnValue;
    }
    /// <summary>
    /// Passes the address and raw 16-bit value straight to driveSupport.V9CGDESTT with no checks.
    /// </summary>
    internal void ChangeDriveSetting(int driveAddress, UInt16 value)
    {
      driveSupport.V9CGDESTT(driveAddress, value);
    }

    internal void ChangeDriveUnit(int driveAddress, UInt16 unit)
    {
      driveSupport.V6CGEDVUT(driveAddress, unit);
    }

    /// <summary>
    /// Opens the link, asks for confirmation, then runs one of three upgrade paths chosen by
    /// updateMode. The finally block closes the link and resets the indicator on every exit,
    /// including a failed open, a declined warning or an exception.
    /// </summary>
    internal void UpdateFirmware(int driveAddress, bool isManual, UpdateMode updateMode, bool supportPLCReserve)
    {
      // The updater is built before the link opens, with the branding minimum version and
      // conversion flag; the firmware version check flag is read from branding at the same time.
      var updater = new DriveFirmwareUpdater(driveSupport, driveAddress, Branding.e3MinimumVersion, Branding.fwConvertEnable);
      var firmwareVersionCheck = Branding.FirmwareVersionCheck;

      try
      {
        if (!SetupCommunication())
        {
          return;
        }

        // Declining the warning returns here, and the finally block still runs CloseCommunication.
        if (!ShowUpgradeWarningMessage(updateMode))
        {
          return;
        }

        ProgressIndicator.Message = "";
        ProgressIndicator.IsEnabled = true;
        ProgressIndicator.IsVisible = true;

        // BLEModule is tested first, so it always takes the Optistick path, whatever its position
        // in the UpdateMode enum.
        if (updateMode == UpdateMode.BLEModule)
        {
          HandleOptstickUpdates(isManual, updater);
        }
        else if (updateMode >= UpdateMode.Ethernet)
        {
          // Every mode at or above UpdateMode.Ethernet in enum order is treated as an option
          // module, so the order of UpdateMode values decides this branch.
          ProgressIndicator.IsVisible = false;

          updater.PerformOLEDUpgradeIfPermitted(ProgressIndicator, isManual, updateMode);
        }
        else
        {
          ProgressIndicator.IsVisible = false;

          // Drive upgrades pass supportPLCReserve and the branding version check, with the
          // remaining flag false and three empty strings.
          updater.PerformDriveTestsAndUpgradeIfPermitted(ProgressIndicator, isManual, updateMode, supportPLCReserve, firmwareVersionCheck, false, "", "", "");
        }
      }
      finally
      {
        CloseCommunication();

        ProgressIndicator.Message = "";
        ProgressIndicator.IsVisible = false;
        ProgressIndicator.IsEnabled = false;
      }
    }

    /// <summary>
    /// Builds the warning from three parts, separated by blank lines: a generic line for options or
    /// drives, a comms-specific line, and the closing question. It returns true only when the
    /// dialog result is exactly true.
    /// </summary>
    private bool ShowUpgradeWarningMessage(UpdateMode updateMode)
    {
      var commentArea = "";

      // Uses the same enum-order rule as UpdateFirmware, so the warning text matches the path that
      // will run.
      var isEthernet = updateMode >= UpdateMode.Ethernet;

      if (isEthernet)
      {
        commentArea += Strings.FirmwareUpgradeWarningGenericOptions;
      }
      else
      {
        commentArea += Strings.FirmwareUpgradeWarningGenericDrives;
      }

      commentArea += "\r\n";
      commentArea += "\r\n";

      // Wired gets the RS485 text for options or drives, and all three Bluetooth types share one
      // text.
      switch (CommsType)
      {
        case CommsType.Wired:
          if (isEthernet)
          {
            commentArea += Strings.FirmwareUpgradeWarningRs485Options;
          }
          else
          {
            commentArea += Strings.FirmwareUpgradeWarningRs485Drives;
          }
          break;

        case CommsType.Bluetooth:
        case CommsType.BLED:
        case CommsType.BLES:
          commentArea += Strings.FirmwareUpgradeWarningBluetooth;
          break;

        // Ethernet adds no comms-specific line, so its two blank-line pairs end up next to each
        // other.
        case CommsType.Ethernet:
          break;

        // Any other comms type throws. In UpdateFirmware this happens inside the try block, so the
        // link is still closed before the exception propagates.
        default:
          throw new ArgumentOutOfRangeException();
      }

      commentArea += "\r\n";
      commentArea += "\r\n";
      commentArea += Strings.FirmwareUpgradeWarningQuestion;

      var confirmationWindow = new FirmwareUpgradeWarningWindow(Strings.OldPLCCompileStructureCaption, commentArea, "", false, true);
      confirmationWindow.ShowDialog();

      // DialogResult is a nullable bool, so closing the window without choosing counts as
      // declining.
      return confirmationWindow.DialogResult == true;
    }

    /// <summary>
    /// Manual mode works by comms type, and automatic mode leaves the whole check to
    /// OptiStickUpgradeAuto. In automatic mode the returned text is shown as information on success
    /// and as an error on failure.
    /// </summary>
    private void HandleOptstickUpdates(bool isManual, DriveFirmwareUpdater driveFirmwareUpdater)
    {
      if (isManual)
      {
        ProgressIndicator.IsVisible = false;

        // Only Wired, BLED and BLES are handled in manual mode; for any other comms type nothing
        // happens.
        switch (CommsType)
        {
          case CommsType.Wired:
            string connectionStatus;
            // connectionStatus is shown only when it is not empty; the success flag decides
            // whether it appears as information or as an error.
            var isSuccessFul = driveFirmwareUpdater.OptistickUpgradeManual(ProgressIndicator, out connectionStatus);

            if (!String.IsNullOrEmpty(connectionStatus))
            {
              if (isSuccessFul)
              {
                MainWindow.ShowInformationMessage(connectionStatus, "", null);
              }
              else
              {
                MainWindow.ShowErrorMessage(connectionStatus, "", null);
              }
            }
            break;

          case CommsType.BLED:
          case CommsType.BLES:
            {
              // The first call runs with an empty file path and returns bit flags that the checks
              // below test one by one.
              var result = driveFirmwareUpdater.PerformOptiStickUpgradeIfPermittedViaBluetooth(ProgressIndicator, true, true, "");
              // When bit 0 is set the upgrade stops here and the user is not asked for a file.
              if ((result & 0x01) != 0x00)
              {
                break;
              }

              ProgressIndicator.Message = Strings.OptionSelectFileTitle;

              // Asks for an upgrade file; cancelling makes the indicator visible again and ends
              // the upgrade.
              var filePath = MainWindow.ShowOpenFileNotification(".upgas", Strings.OptiStickFirmwareFileMsg);

              if (String.IsNullOrEmpty(filePath))
              {
                ProgressIndicator.IsVisible = true;
                break;
              }

              ProgressIndicator.Message = Strings.OptionPrepareUpgradeMsg;

              //if previous connection was lost, reconnect
              if ((result & 0x02) == 0x00)
              {
                // Both selections are copied before disconnecting, because BLEDisconnectDevice
                // sets them to null and they are needed to reconnect. The disconnect is followed
                // by a 7 s wait, the reconnect for the current comms type, and a 3 s wait.
                var bledDevice = BledSelectedDevice;
                var bleDevice = BleSelectedDevice;
                BLEDisconnectDevice();
                Thread.Sleep(7000);
                if (CommsType == CommsType.BLED)
                {
                  BLEDConnectDevice(bledDevice, "");
                }
                else
                {
                  BleConnectDevice(bleDevice, "", false);
                }
                Thread.Sleep(3000);
              }

              // The second call passes the chosen file; only a result of 0 counts as success.
              if (driveFirmwareUpdater.PerformOptiStickUpgradeIfPermittedViaBluetooth(ProgressIndicator, true, false, filePath) == 0)
              {
                // Waits 7 s and then drops the Bluetooth link before showing the success message;
                // Thread.Sleep blocks the calling thread for the whole wait.
                Thread.Sleep(7000);
                BLEDisconnectDevice();
                MainWindow.ShowInformationMessage(Strings.UpdateSuccess, Strings.UpdateSuccess, null);
              }
              break;
            }
        }
      }
      else
      {
        ProgressIndicator.IsVisible = false;
        ProgressIndicator.Message = Strings.OptionCheckFirmwareFile;
        string errorMessage;

        if (driveFirmwareUpdater.OptiStickUpgradeAuto(ProgressIndicator, out errorMessage))
        {
          MainWindow.ShowInformationMessage(errorMessage, "", null);
        }
        else
        {
          MainWindow.ShowErrorMessage(errorMessage, "", null);
        }
      }
    }

    /// <summary>
    /// Builds a fresh service controller for the drive and passes cmd to it unchanged.
    /// </summary>
    internal void ResetParameterCtrl(int driveAddress, int cmd)
    {
      var controller = new DriveServiceParamControl(driveSupport, driveAddress);

      controller.ResetControl(cmd);
    }

    /// <summary>
    /// Nothing is read until the user picks a file name, so cancelling the save dialog leaves the
    /// drive untouched.
    /// </summary>
    internal void ReadAllParameter(int driveAddress)
    {
      var saveFileDialog = new SaveFileDialog
      {
        FileName = Strings.ServiceParamSavedFileName,
        DefaultExt = ".rtf",
        Filter = Strings.parameterToolExportDialogFilterText + " (.rtf)|*.rtf"
      };

      // Show save file dialog box
      var result = saveFileDialog.ShowDialog();

      if (result == true)
      {
        var controller = new DriveServiceParamControl(driveSupport, driveAddress);

        ProgressIndicator.Message = Strings.ServiceParamReadProgress;
        ProgressIndicator.IsEnabled = true;

        string driveErrorCode;
        controller.ReadServiceParametersFromDrive(driveAddress, ProgressIndicator, out driveErrorCode);
        ProgressIndicator.IsEnabled = false;

        // A non-empty drive error code stops the export, so no file is written after a failed
        // read.
        if (driveErrorCode != "")
        {
          MainWindow.ShowErrorMessage(driveErrorCode, "", null);
          return;
        }

        // The formatter builds the RTF file from the values the controller has just read.
        var formatter = new ServiceParameterFormatter(controller);

        try
        {
          // Failures while writing are caught and shown as a cannot-save message with the
          // exception text, so they do not reach the caller.
          formatter.CreateRtfFile(saveFileDialog.FileName);
        }
        catch (Exception e)
        {
          MainWindow.ShowErrorMessage(
            (Strings.CannotSave + "\r\n\r\n" + e.Message),"", null);
        }
      }
    }

    /// <summary>
    /// Returns the value from ReadOptiStickInfo unchanged; CheckIfOptistickIsStillThere treats a
    /// value above zero as meaning the stick is present.
    /// </summary>
    internal Int32 ReadOptiStickVersion()
    {
      ProgressIndicator.Message = "";
      ProgressIndicator.IsEnabled = true;
      bool newFeatSupported;
      var retValue = driveSupport.ReadOptiStickInfo(ProgressIndicator, out newFeatSupported);
      ProgressIndicator.IsEnabled = false;
      return retValue;
    }

    /// <summary>
    /// Switches the indicator off before asking driveSupport, then returns its answer and release
    /// notes unchanged.
    /// </summary>
    internal bool IsOptistickUpToDate(DriveFirmwareUpdater.OptistickSmartInfo information, out string releaseNotes)
    {
        ProgressIndicator.Message = "";
        ProgressIndicator.IsEnabled = false;
        return driveSupport.IsOptistickUpToDate(ProgressIndicator, information,out releaseNotes);
    }

    internal void ReadOptistickSmartFullVersion(out DriveFirmwareUpdater.OptistickSmartInfo information)
    {
        driveSupport.ReadOptistickSmartVersionNumbers(out information);
    }
    private void OnOnlineStateChanged(bool isOnline)
    {
      if (OnlineStateChanged != null)
      {
        OnlineStateChanged(isOnline);
      }
    }

    private void OnScanningStateChanged(bool isScanningFinished)
    {
        if (ScanningStateChanged != null)
      {
        ScanningStateChanged(isScanningFinished);
      }
    }

    /// <summary>
    /// Goes through the DriveGeneration setter, so the stored value and this class's
    /// DriveGenerationChanged event change together.
    /// </summary>
    private void OnDriveGenerationChanged(int generation)
    {
      DriveGeneration = generation;
    }

    /// <summary>
    /// A lost link starts the reconnect timer and a restored link stops it.
    /// </summary>
    private void OnBleCommStatusChanged(bool isLost)
    {
      if (isLost)
      {
        if (timer != null)
          timer.Start();
      }
      else
      {
        if (timer != null)
          timer.Stop();
      }
    }
    /// <summary>
    /// Marks only the selected view as selected; when selectedDrive is null every flag is cleared.
    /// It then raises ConnectionStateChanged with the selected drive's connection state.
    /// </summary>
    private void UpdateSelectedDrive()
    {
      foreach (var drive in drives)
      {
        drive.IsSelected = (drive == selectedDrive);
      }

      if (ConnectionStateChanged != null)
      {
        ConnectionStateChanged(IsConnected);
      }
    }

    /// <summary>
    /// Same flag update for the scope list, but it raises no event.
    /// </summary>
    private void UpdateSelectedScopeDrive()
    {
      foreach (var drive in scopeDrives)
      {
        drive.IsSelected = (drive == selectedScopeDrive);
      }
    }

    /// <summary>
    /// Connection changes of views that are not selected are ignored, so ConnectionStateChanged
    /// always describes the selected drive.
    /// </summary>
    private void OnDriveConnectionStateChanged(DriveView drive, bool isConnected)
    {
      if (selectedDrive == null)
      {
        return;
      }

      if (drive != selectedDrive)
      {
        return;
      }

      if (ConnectionStateChanged != null)
      {
        ConnectionStateChanged(IsConnected);
      }
    }

    private void OnDriveListChanged()
    {
      ConfigureDriveList();
    }

    private void OnScopeDriveListChanged()
    {
      ConfigureScopeDriveList();
    }

    /// <summary>
    /// Brings drives in line with LD3GTDVISLT. It drops views whose Drive is gone, adds one view
    /// per new Drive, sorts, restores the selection and recomputes free addresses. It always
    /// returns true except in the empty case.
    /// </summary>
    private bool ConfigureDriveList()
    {
      List<Drive> driveList = driveSupport.LD3GTDVISLT();
      
      // An empty list only creates a default drive and returns whether that worked; no views are
      // built in this call.
      if (driveList.Count == 0)
      {
        return AddDefaultDrive() != null;
      }

      // The selection is cleared before the removed views go, so selectedDrive never points at a
      // view that is no longer in drives.
      var removedDrives = drives.Where(driveView => !driveList.Contains(driveView.Drive)).ToList();

      if (removedDrives.Contains(selectedDrive))
      {
        SelectedDrive = null;
      }

      foreach (var removedDrive in removedDrives)
      {
        drives.Remove(removedDrive);
      }

      // Starts from every Drive in the source list and removes those that already have a view;
      // whatever is left needs a new view.
      var newDrives = new List<Drive>(driveList);

      foreach (var driveView in drives.Where(driveView => driveList.Contains(driveView.Drive)))
      {
        newDrives.Remove(driveView.Drive);
      }

      // When new drives arrive, every existing view is unselected so that the first new view can
      // take the selection.
      if (newDrives.Count != 0)
      {
        foreach (var driveView in drives)
        {
          driveView.IsSelected = false;
        }
      }

      var selectedViewFlag = 0;
      
      // Each new view gets the current Mode. Handlers are attached on both the Drive and the view,
      // so name, address and unit changes and view requests come back here.
      foreach (var drive in newDrives)
      {
        var view = new DriveView(drive)
                     {
                       Mode = Mode
                     };
        drive.DriveNameChanged += OnDriveNameChanged;
        drive.AddressChanged += OnDriveAddressChanged;
        drive.SpeedUnitChanged += OnDriveSpeedUnitChanged;

        view.ConnectionStateChanged += OnDriveConnectionStateChanged;
        view.RemoveRequest += OnDriveRemoveRequest;
        view.CopyParamRequest += OnDriveCopyParamRequest;
        view.FactoryDefaultParamRequest += OnDriveFactoryDefParamRequest;
        view.UserDefaultParamRequest += OnDriveUserDefParamRequest;

        // Only the first new view is marked selected, for example the first of three drives found
        // in a scan.
        if (selectedViewFlag == 0)
        {
          selectedViewFlag = 1;
          view.IsSelected = true;
        }

        drives.Add(view);
      }

      // Sorting happens before the selection is read back, so the order shown is always address
      // order.
      drives.Sort(DriveAddressComparer);

      // In normal cases at most one view is marked. Each assignment goes through the SelectedDrive
      // setter, which updates the flags and raises the selection events.
      var selectedView = drives.Where(driveView => driveView.IsSelected).ToList();
     
      foreach (var driveView in selectedView)
      {
        SelectedDrive = driveView;
      }

      // Falls back to the first view after sorting when nothing ended up selected.
      if (selectedDrive == null && drives.Count > 0)
      {
        SelectedDrive = drives[0];
      }

      // Every description is refreshed, not only the new ones, because sorting and selection may
      // have changed how existing rows look.
      foreach (var view in drives)
      {
        view.Description.NotifyChanged();
      }

      // The free-address list is recomputed after every rebuild, so create and copy calls see the
      // current addresses.
      UpdateAvailableAddressList();

      if (DrivesChanged != null)
      {
        DrivesChanged();
      }

      return true;
    }

    /// <summary>
    /// Same rebuild as ConfigureDriveList but for scopeDrives. It also reads LD3GTDVISLT; the scope
    /// flag that UpdateDriveSupport sets on driveSupport is in place only during the initial build.
    /// </summary>
    private void ConfigureScopeDriveList()
    {
      List<Drive> driveList = driveSupport.LD3GTDVISLT();

      // With an empty list a default scope drive is requested and the method returns without
      // building views or raising DrivesChanged.
      if (driveList.Count == 0)
      {
        AddDefaultScopeDrive();
        return;
      }

      var removedDrives = scopeDrives.Where(driveView => !driveList.Contains(driveView.Drive)).ToList();

      if (removedDrives.Contains(selectedScopeDrive))
      {
        SelectedScopeDrive = null;
      }

      foreach (var removedDrive in removedDrives)
      {
        scopeDrives.Remove(removedDrive);
      }

      var newDrives = new List<Drive>(driveList);

      foreach (var driveView in scopeDrives.Where(driveView => driveList.Contains(driveView.Drive)))
      {
        newDrives.Remove(driveView.Drive);
      }

      if (newDrives.Count != 0)
      {
        foreach (var driveView in scopeDrives)
        {
          driveView.IsSelected = false;
        }
      }

      var selectedViewFlag = 0;

      foreach (var drive in newDrives)
      {
        // Scope views are always in ViewMode.Scope. Only name, address and remove handlers are
        // attached; connection and parameter requests are not.
        var view = new DriveView(drive)
                   {
                     Mode = ViewMode.Scope
                   };
        drive.DriveNameChanged += OnScopeDriveNameChanged;
        drive.AddressChanged += OnScopeDriveAddressChanged;

        view.RemoveRequest += OnScopeDriveRemoveRequest;

        if (selectedViewFlag == 0)
        {
          selectedViewFlag = 1;
          view.IsSelected = true;
        }

        scopeDrives.Add(view);
      }

      // Uses DriveComparer, which puts dummy drives last, instead of the data-source ordering used
      // for the normal list.
      scopeDrives.Sort(DriveComparer);

      var selectedView = scopeDrives.Where(driveView => driveView.IsSelected).ToList();
 
      foreach (var driveView in selectedView)
      {
        SelectedScopeDrive = driveView;
      }

      // Checks the property, not the field, but both give the same value; the first sorted scope
      // view is selected when none is.
      if (SelectedScopeDrive == null && scopeDrives.Count > 0)
      {
        SelectedScopeDrive = scopeDrives[0];
      }

      foreach (var view in scopeDrives)
      {
        view.Description.NotifyChanged();
      }

      UpdateScopeAvailableAddressList();

      if (DrivesChanged != null)
      {
        DrivesChanged();
      }
    }

    /// <summary>
    /// Refuses while the selected drive is connected and always keeps at least one drive, so a
    /// request for the last view is ignored.
    /// </summary>
    private void OnDriveRemoveRequest(DriveView driveView)
    {
      if (IsConnected)
      {
        throw new ApplicationException("Cannot remove connected drives");
      }

      if (drives.Count <= 1)
      {
        return;
      }

      Drive drive = driveView.Drive;
      // The drive is removed by reference through V2RMDRITE, and the list is then rebuilt from
      // driveSupport.
      driveSupport.V2RMDRITE(ref drive);

      ConfigureDriveList();
    }

    /// <summary>
    /// Scope removal has no connection check but keeps the same rule of leaving at least one view.
    /// </summary>
    private void OnScopeDriveRemoveRequest(DriveView driveView)
    {
      if (scopeDrives.Count <= 1)
      {
        return;
      }

      Drive drive = driveView.Drive;
      driveSupport.V2RMDRITE(ref drive);

      ConfigureScopeDriveList();
    }

    private void OnDriveSpeedUnitChanged(int unit)
    {
      if (SpeedUnitChanged != null)
      {
        SpeedUnitChanged(unit);
      }
    }

    /// <summary>
    /// Any address change rebuilds the whole list, so the sort order and free addresses follow the
    /// new address.
    /// </summary>
    private void OnDriveAddressChanged(Drive drive)
    {
      ConfigureDriveList();
    }

    private void OnScopeDriveAddressChanged(Drive drive)
    {
      ConfigureScopeDriveList();
    }

    /// <summary>
    /// Refreshes the description of every view that wraps the renamed drive; the name argument
    /// itself is not used.
    /// </summary>
    private void OnDriveNameChanged(Drive drive, string name)
    {
      var driveViews = drives.Where(driveView => driveView.Drive == drive).ToList();

      foreach (var driveView in driveViews)
      {
        driveView.Description.NotifyChanged();
      }
    }
    private void OnScopeDriveNameChanged(Drive drive, string name)
    {
      var driveViews = scopeDrives.Where(driveView => driveView.Drive == drive).ToList();

      foreach (var driveView in driveViews)
      {
        driveView.Description.NotifyChanged();
      }
    }
    /// <summary>
    /// AvailableAddresses becomes 1..63 minus the address of every view, whatever its source. Each
    /// view also gets a list of alternatives that excludes only addresses used by views of its own
    /// source.
    /// </summary>
    private void UpdateAvailableAddressList()
    {
      var addressList = new List<int>();

      int addr;
      for (addr = MinAddress; addr <= MaxAddress; addr++)
      {
        addressList.Add(addr);
      }

      // List.Remove drops the first match and ignores addresses that are not in the list, so two
      // views sharing an address remove it once.
      foreach (var view in drives)
      {
        addressList.Remove(view.Description.Address);
      }

      // A fresh list is made for each view so that no two views share the same alternatives list.
      foreach (var view in drives)
      {
        List<int> availableAddresses = new List<int>();
        for (addr = MinAddress; addr <= MaxAddress; addr++)
        {
          availableAddresses.Add(addr);
        }

        // Example: online views at 1 and 3 and an offline view at 1 give AvailableAddresses 2,
        // 4..63. The online views' network alternatives are 2, 4..63, and the offline view's
        // alternatives are 2..63.
        switch (view.DataSource)
        {
          case DriveDataSource.Online:
            view.Description.AlternativeAddressesNetWork = availableAddresses;
            foreach (DriveView availableView in drives.Where(driveViews => driveViews.DataSource == DriveDataSource.Online))
            {
              view.Description.AlternativeAddressesNetWork.Remove(availableView.Description.Address);
            }
            break;

          case DriveDataSource.Offline:
            view.Description.AlternativeAddressesNonNetWork = availableAddresses;
            foreach (DriveView availableView in drives.Where(driveViews => driveViews.DataSource == DriveDataSource.Offline))
            {
              view.Description.AlternativeAddressesNonNetWork.Remove(availableView.Description.Address);
            }
            break;
          
          case DriveDataSource.OptiStick:
            view.Description.AlternativeAddressesOptiStick = availableAddresses;
            foreach (DriveView availableView in drives.Where(driveViews => driveViews.DataSource == DriveDataSource.OptiStick))
            {
              view.Description.AlternativeAddressesOptiStick.Remove(availableView.Description.Address);
            }
            break;

          // Clone and UNDEFINED_3 views get no alternatives list, but their addresses are still
          // removed from AvailableAddresses above.
          case DriveDataSource.Clone:
            break;
          case DriveDataSource.UNDEFINED_3:
            break;
          // Any other data source throws, which also stops ConfigureDriveList before DrivesChanged
          // is raised.
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      // Replaced as a whole list, never changed in place, so ascending order is kept.
      AvailableAddresses = addressList;
    }

    /// <summary>
    /// Same calculation for scopeDrives, except that only offline scope views get an alternatives
    /// list.
    /// </summary>
    private void UpdateScopeAvailableAddressList()
    {
      var addressList = new List<int>();

      int addr;
      for (addr = MinAddress; addr <= MaxAddress; addr++)
      {
        addressList.Add(addr);
      }

      foreach (var view in scopeDrives)
      {
        addressList.Remove(view.Description.Address);
      }

      foreach (var view in scopeDrives)
      {
        var availableAddresses = new List<int>();
        for (addr = MinAddress; addr <= MaxAddress; addr++)
        {
          availableAddresses.Add(addr);
        }

        if (view.DataSource == DriveDataSource.Offline)
        {
          view.Description.AlternativeAddressesNonNetWork = availableAddresses;
          foreach (var availableView in scopeDrives.Where(driveViews => driveViews.DataSource == DriveDataSource.Offline))
          {
            view.Description.AlternativeAddressesNonNetWork.Remove(availableView.Description.Address);
          }
        }
      }

      ScopeAvailableAddresses = addressList;
    }

    /// <summary>
    /// Rebuilt only by UpdateAvailableAddressList; starts empty, so CreateOfflineDrive throws until
    /// a first build has run.
    /// </summary>
    private List<int> AvailableAddresses
    {
      get;
      set;
    } = new List<int>();
    private List<int> ScopeAvailableAddresses
    {
      get;
      set;
    } = new List<int>();

    /// <summary>
    /// Uses the saved default drive type, code and unit when a type is stored, and the branding
    /// default type otherwise.
    /// </summary>
    private Drive AddDefaultDrive()
    {
      var driveType = BrandingStrings.defaultDriveType;

      Drive newDrive;

      if (string.IsNullOrEmpty(Settings.Default.DefaultDriveType))
      {
        if (string.IsNullOrEmpty(driveType))
        {
          driveType = BrandingStrings.defaultDriveType;
        }

        newDrive = driveSupport.D2CTDTDVISN(driveType, 0, -1);
      }
      else
      {
        newDrive = driveSupport.D2CTDTDVISN(Settings.Default.DefaultDriveType, Settings.Default.DefaultDriveCode, Settings.Default.DefaultDriveUnit);
      }

      // When creation fails, it downloads definition updates with errors shown and clears the
      // saved default so later starts use the branding type. It then tries once more with the
      // branding default, code 0 and unit -1, and returns null if that also fails.
      if (newDrive != null)
      {
        return newDrive;
      }

      bool hasNewDdFs;
      CheckForDefinitionFileUpdates(true, out hasNewDdFs);

      Settings.Default.DefaultDriveType = "";
      Settings.Default.DefaultDriveCode = 0;
      Settings.Default.DefaultDriveUnit = 0;
      Settings.Default.Save();

      newDrive = driveSupport.D2CTDTDVISN(driveType, 0, -1);

      return newDrive;
    }

    /// <summary>
    /// Same retry pattern with the branding default type and zeros, but no stored settings are read
    /// or cleared.
    /// </summary>
    private Drive AddDefaultScopeDrive()
    {
      var driveType = BrandingStrings.defaultDriveType;

      if (string.IsNullOrEmpty(driveType))
      {
        driveType = BrandingStrings.defaultDriveType;
      }

      Drive newDrive = driveSupport.D1CTDTSPDRIAE(driveType, 0, 0);
      if (newDrive != null)
      {
        return newDrive;
      }

      bool hasNewDdFs;
      CheckForDefinitionFileUpdates(true, out hasNewDdFs);

      newDrive = driveSupport.D1CTDTSPDRIAE(driveType, 0, 0);

      return newDrive;
    }

    /// <summary>
    /// Builds the PLC view from the branding PLC drive type and retries once after a definition
    /// update. The result is null whenever the drive or its plcDescriptions is missing.
    /// </summary>
    private PlcDataView CreatePlcDrive()
    {
      var driveType = BrandingStrings.defaultPLCDriveType;

      if (string.IsNullOrEmpty(driveType))
      {
        driveType = BrandingStrings.defaultPLCDriveType;
      }

      Drive newDrive = driveSupport.D7CRDTDVISCFPC(driveType, null);
      if (newDrive != null)
      {
        return newDrive.Definition.plcDescriptions == null ? null : new PlcDataView(newDrive);
      }

      bool hasNewDdFs;
      CheckForDefinitionFileUpdates(true, out hasNewDdFs);

      newDrive = driveSupport.D7CRDTDVISCFPC(driveType, null);

      return newDrive == null || newDrive.Definition.plcDescriptions == null ? null : new PlcDataView(newDrive);
    }

    /// <summary>
    /// Creates the drive that UpdateDriveSupport wraps as the monitor view, using the same creator
    /// as CreatePlcDrive but the branding default type, with the same retry.
    /// </summary>
    private Drive CreateDefaultDrive()
    {
      var driveType = BrandingStrings.defaultDriveType;

      if (string.IsNullOrEmpty(driveType))
      {
        driveType = BrandingStrings.defaultDriveType;
      }

      Drive newDrive = driveSupport.D7CRDTDVISCFPC(driveType, null);
      if (newDrive != null)
      {
        return newDrive;
      }

      bool hasNewDdFs;
      CheckForDefinitionFileUpdates(true, out hasNewDdFs);

      newDrive = driveSupport.D7CRDTDVISCFPC(driveType, null);

      return newDrive;
    }

    /// <summary>
    /// Index 0 hides and clears the indicator, index 1 shows the Ethernet scanning message, and any
    /// other index changes nothing.
    /// </summary>
    public void UpdateProgressBarOfEthernetModuleScan(int index)
    {
      switch (index)
      {
        case 0:
          ProgressIndicator.Message = "";
          ProgressIndicator.IsVisible = false;
          ProgressIndicator.IsEnabled = false;
          break;
        case 1:
          ProgressIndicator.Message = Strings.ethernetScanningOngoing;
          ProgressIndicator.IsVisible = true;
          ProgressIndicator.IsEnabled = true;
          break;
      }
    }

    /// <summary>
    /// On each tick, reconnects the device chosen through BluetoothLowEnergy using the path for the
    /// current comms type. It stops the timer once that choice has been cleared.
    /// </summary>
    private void Timer_Tick(object sender, ElapsedEventArgs e)
    {
      if (bluetoothLowEnergy == null)
      {
        timer.Stop();
        return;
      }

      try
      {
        // Comms types other than BLES and BLED make the tick do nothing, and the timer keeps
        // running.
        if (driveSupport.CommunicationType == CommsType.BLES)
        {
          driveSupport.BLEConnectDevice(BleConnectedDevice, "", false);
        }
        else if (driveSupport.CommunicationType == CommsType.BLED)
        {
          driveSupport.BLEDConnectDevice(BledConnectedDevice, "");
        }

      }
      catch
      {
      }
    }


    /// <summary>
    /// Sorts by data source first and then by address. The key is 100 times the rank plus the
    /// address: 0 for online and other sources, 1 for offline, 2 for OptiStick. For example, online
    /// at 5 gives 5, offline at 3 gives 103 and OptiStick at 1 gives 201, so online views come
    /// first.
    /// </summary>
    private static int DriveAddressComparer(DriveView driveViewA, DriveView driveViewB)
    {
      var addressA = 0;
      switch (driveViewA.DataSource)
      {
        case DriveDataSource.Offline:
          addressA = 1;
          break;
        case DriveDataSource.OptiStick:
          addressA = 2;
          break;
      }

      var addressB = 0;
      switch (driveViewB.DataSource)
      {
        case DriveDataSource.Offline:
          addressB = 1;
          break;
        case DriveDataSource.OptiStick:
          addressB = 2;
          break;
      }

      // This works only because addresses stay below 100; equal keys give 0, and List.Sort is
      // unstable, so such views may come back in any order.
      addressA = (100 * addressA) + driveViewA.Description.Address;
      addressB = (100 * addressB) + driveViewB.Description.Address;

      if (addressA > addressB)
      {
        return 1;
      }

      if (addressA < addressB)
      {
        return -1;
      }

      return 0;
    }

    /// <summary>
    /// Scope ordering: a dummy drive ranks 2 whatever its source, offline ranks 1 and all others
    /// rank 0, with the same 100-times key as DriveAddressComparer.
    /// </summary>
    private static int DriveComparer(DriveView driveViewA, DriveView driveViewB)
    {
      var addressA = 0;
      if (driveViewA.Drive.DummyDrive)
      {
        addressA = 2;
      }
      else if (driveViewA.DataSource == DriveDataSource.Offline)
      {
        addressA = 1;
      }

      var addressB = 0;
      if (driveViewB.Drive.DummyDrive)
      {
        addressB = 2;
      }
      else if (driveViewB.DataSource == DriveDataSource.Offline)
      {
        addressB = 1;
      }

      addressA = (100 * addressA) + driveViewA.Description.Address;
      addressB = (100 * addressB) + driveViewB.Description.Address;

      if (addressA > addressB)
      {
        return 1;
      }

      if (addressA < addressB)
      {
        return -1;
      }

      return 0;
    }

    #region types
    /// <summary>
    /// Handler types for the events above; each one passes only the changed value, or nothing at
    /// all.
    /// </summary>
    public delegate void CommsTypeChangedEventHandler();
    public delegate void ConnectedStateChangedEventHandler(bool isConnected);
    public delegate void DoubleKeyPressEventHandler(bool isPress);
    public delegate void DriveGenerationChangedEventHandler(int type);
    public delegate void DrivesChangedEventHandler();
    public delegate void ModeChangedEventHandler();
    public delegate void OnlineStateChangedEventHandler(bool isOnline);
    public delegate void ScanningStateChangedEventHandler(bool isScanningFinished);
    public delegate void SelectedDriveChangedEventHandler(DriveView drive);
    public delegate void SerialPortChangedEventHandler();
    public delegate void SpeedUnitChangedEventHandler(int unit);
    #endregion types
  }
}
