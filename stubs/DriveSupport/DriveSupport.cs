// Stand-in for the maker's drive-communication library (DriveSupport): the entry point that sets
// up comms, scans for drives and keeps the drive lists. The link is simulated: setting up comms
// succeeds on the chosen comms type and a scan finds the one simulated drive type at address 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DriveSupport
{
   public delegate void DriveListChangedHandler();
   public delegate void ScopeDriveListChangedHandler();
   public delegate void DriveGenerationChangedEventHandler(int type);

   public partial class DriveSupport
   {
      public const string APP_NAME = "DriveStudio";

      public delegate void OnlineStateChangedEventHandler(bool isOnline);
      public delegate void ScanningStateChangedEventHandler(bool isScanningFinished);

      public event DriveListChangedHandler DriveListChanged;
      public event ScopeDriveListChangedHandler ScopeDriveListChanged;
      public event OnlineStateChangedEventHandler OnlineStateChanged;
      public event DriveGenerationChangedEventHandler DriveGenerationChanged;
      public event ScanningStateChangedEventHandler ScanningStateChanged;
      public event EventHandler EnetDeviceFound;

      private readonly List<Drive> drives = new List<Drive>();
      private readonly List<Drive> scopeDrives = new List<Drive>();
      private List<DriveDefinition> definitions;
      /// <summary>
      /// The port chosen for each serial link: Bluetooth classic, RS485, BLE adapter.
      /// </summary>
      private string[] allSerialPorts = { "COM1", "COM1", "COM1" };
      private string selectedSerialPort = "COM1";
      private bool isOnline;
      private Drive device;
      private List<Drive> toldList;
      private bool addingScopeDrive;

      public DriveSupport()
      {
         definitions = DriveDefinition.LoadAll();
         comms = new DriveComms(this);
      }

      public DriveComms comms { get; }

      public static CultureInfo CurrentUiCulture { get; set; } = CultureInfo.CurrentUICulture;

      // Settings the program hands down from its branding.
      public string AppName { get; set; }
      public string DefaultDriveType { get; set; }
      public bool IsPDriveSupported { get; set; }
      public string S6SCKY { get; set; }
      public string FirmwareManf { get; set; }
      public int FirmwareBadge { get; set; }
      public int FirmwareBadgeE2Min { get; set; }
      public int FirmwareBadgeE2Max { get; set; }
      public int FirmwareBadgeC2 { get; set; }
      public bool IsDriveCtrlModeHandled { get; set; }
      public int KeyVersion { get; set; }
      public bool CheckDDFSBranding { get; set; }
      public bool SwapDefaultCommands_P2 { get; set; }

      public CommsType CommunicationType { get; set; } = CommsType.Wired;
      public string EthernetAddress_Peer { get; set; } = "";
      public string EthernetAddress_Local { get; set; } = System.Net.IPAddress.Any.ToString();
      public System.IO.Ports.SerialPort serialPort { get; private set; }
      private bool isConnect;

      /// <summary>
      /// Connect mode: the online drives take part in it.
      /// </summary>
      public bool IsConnect
      {
         get { return isConnect; }
         set
         {
            isConnect = value;
            drives.Where(drive => drive.IsOnline).ToList().ForEach(drive => drive.SetConnected(value));
         }
      }
      public bool IsCommsSetup { get; private set; }
      public bool CommsRelease { get; set; }
      public bool IsMonitorMode { get; set; }
      public bool IsScopeMode { get; set; }
      public bool StartMonitor { get; set; }
      public bool IsGroup0Selected { get; set; }
      public int CurrentSelectedGroup { get; set; }
      public System.Timers.Timer realTimeTimer { get; private set; }

      /// <summary>
      /// Online while the drive list holds a drive found by a scan.
      /// </summary>
      public bool IsOnline => drives.Any(drive => drive.IsOnline);

      private void UpdateOnlineState()
      {
         if (isOnline != IsOnline)
         {
            isOnline = IsOnline;
            OnlineStateChanged?.Invoke(isOnline);
         }
      }

      /// <summary>
      /// A link is chosen: a serial port for the wired and Bluetooth types, an address for Ethernet;
      /// the inbuilt BLE needs none.
      /// </summary>
      public bool IsCOMportSet
      {
         get
         {
            switch (CommunicationType)
            {
               case CommsType.Ethernet: return !string.IsNullOrEmpty(EthernetAddress_Peer);
               case CommsType.BLES: return true;
               default: return !string.IsNullOrEmpty(selectedSerialPort);
            }
         }
      }

      public static int ParseHexValue(string text)
      {
         text = (text ?? "").Trim();
         if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
         {
            text = text.Substring(2);
         }
         return int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Files of the stand-in carry no branding, so any branding a file names is accepted.
      /// </summary>
      public static bool CheckUserFileBranding(string branding) => true;

      public bool CheckP2EcoDDFs() => true;

      public List<DriveDefinition> GetDriveDefinitions() => definitions;

      /// <summary>
      /// Reads the definition files again (after an update put new ones in place).
      /// </summary>
      public void B6UTSTDRLT()
      {
         definitions = DriveDefinition.LoadAll();
      }

      /// <summary>
      /// The ports present: the simulated link offers one.
      /// </summary>
      public IEnumerable<ComportDeviceInfo> GetSerialPortList() => GetSerialPortList_old().Select(port => new ComportDeviceInfo(port)).ToList();

      public string[] GetSerialPortList_old() => new[] { "COM1" };

      public string[] GetAllSerialPorts() => allSerialPorts;

      public void UpdateCommPorts(string[] ports)
      {
         allSerialPorts = ports ?? new string[0];
      }

      public string GetSelectedSerialPort() => selectedSerialPort;

      public void SetCommPort(string port)
      {
         selectedSerialPort = port;
      }

      public bool SetupCommunication(IProgressFeedback progress, out string errorMessage)
      {
         errorMessage = "";
         if (!IsCOMportSet)
         {
            errorMessage = "No communication port is selected.";
            return false;
         }
         IsCommsSetup = true;
         return true;
      }

      public void CloseCommunication()
      {
         IsCommsSetup = false;
      }

      public void StartParameterTimer()
      {
         if (realTimeTimer == null)
         {
            realTimeTimer = new System.Timers.Timer(500);
            realTimeTimer.Elapsed += (sender, e) => drives.ForEach(drive => drive.RaiseMonitorDataChanged());
            realTimeTimer.Start();
         }
      }

      public void StopParameterTimer()
      {
         realTimeTimer?.Dispose();
         realTimeTimer = null;
      }

      /// <summary>
      /// Going offline: the simulated drive leaves the list and keeps its values for the next scan.
      /// </summary>
      public void StopRealTimeMode()
      {
         StopParameterTimer();
         StartMonitor = false;
         IsConnect = false;
         drives.RemoveAll(drive => drive.IsOnline);
         UpdateOnlineState();
         RaiseDriveListChanged();
      }

      /// <summary>
      /// Scans addresses 1 to maxAddress: the simulated drive answers at address 1. Online, the
      /// list holds the drives found alone: the offline drives leave it.
      /// </summary>
      public void B1STTRLTMMD(IProgressFeedback progress, int maxAddress)
      {
         drives.Clear();
         if (maxAddress >= 1)
         {
            drives.Add(DeviceAt(1) ?? device);
         }
         UpdateOnlineState();
         RaiseDriveListChanged();
         ScanningStateChanged?.Invoke(true);
      }

      private readonly List<ENET.EnetModuleInfo> ethernetModules = new List<ENET.EnetModuleInfo>();

      /// <summary>
      /// A scan aimed at one address finds a module there (the device stand-in answers for the address
      /// given); a broadcast finds none, as no module is on the simulated link.
      /// </summary>
      public void ScanEthernetIPList(System.Net.IPAddress localIp, System.Net.IPAddress broadcastAddress)
      {
         EthernetAddress_Local = localIp?.ToString() ?? "";
         ethernetModules.Clear();
         byte[] bytes = broadcastAddress?.GetAddressBytes();
         if (bytes == null || bytes[bytes.Length - 1] == 255 || broadcastAddress.Equals(System.Net.IPAddress.Broadcast))
         {
            return;
         }
         var module = new ENET.EnetModuleInfo(true, broadcastAddress.ToString());
         ethernetModules.Add(module);
         EnetDeviceFound?.Invoke(module, EventArgs.Empty);
      }

      public List<ENET.EnetModuleInfo> GetEthernetModuleList() => ethernetModules;

      /// <summary>
      /// The drive list of the program's mode: the scope's own list in scope mode, else the drives.
      /// While a change of one list is told, that list.
      /// </summary>
      public List<Drive> LD3GTDVISLT() => toldList ?? (IsScopeMode ? scopeDrives : drives);

      internal void Add(Drive drive)
      {
         if (addingScopeDrive)
         {
            scopeDrives.Add(drive);
            return;
         }
         drives.Add(drive);
         RaiseDriveListChanged();
      }

      private void RaiseDriveListChanged()
      {
         var told = toldList;
         toldList = drives;
         try
         {
            DriveListChanged?.Invoke();
         }
         finally
         {
            toldList = told;
         }
      }

      private void RaiseScopeDriveListChanged()
      {
         var told = toldList;
         toldList = scopeDrives;
         try
         {
            ScopeDriveListChanged?.Invoke();
         }
         finally
         {
            toldList = told;
         }
      }

      private DriveDefinition Find(string driveType) => definitions.FirstOrDefault(definition => definition.driveID == driveType) ?? definitions.First();

      private Drive CreateDrive(DriveDefinition definition, int code, PowerType power, DriveDataSource source, int subCode)
      {
         return new Drive(definition, code, this, power, subCode) { DriveDataSource = source };
      }

      public Drive D4CTDVISN(DriveDefinition definition, int code, PowerType power, DriveDataSource source, int address, int subCode)
      {
         var drive = CreateDrive(definition, code, power, source, subCode);
         if (address >= 0)
         {
            drive.Address = address;
         }
         return drive;
      }

      public Drive D2CTDTDVISN(string driveType, int code, int unit)
      {
         return CreateDrive(Find(driveType), code, unit == 1 ? PowerType.HP : PowerType.KW, DriveDataSource.Offline, 0);
      }

      /// <summary>
      /// A drive of the type alone (the PLC data drive, the monitor drive): it stays off the drive
      /// list; the caller adds it where it wants it.
      /// </summary>
      public Drive D7CRDTDVISCFPC(string driveType, string fileName)
      {
         var drive = CreateDrive(Find(driveType), 0, PowerType.KW, DriveDataSource.Offline, 0);
         drives.Remove(drive);
         RaiseDriveListChanged();
         return drive;
      }

      /// <summary>
      /// A drive for the scope's own list.
      /// </summary>
      public Drive D9CTSPDRISN(DriveDefinition definition, int code, PowerType power, DriveDataSource source, int subCode)
      {
         addingScopeDrive = true;
         var drive = CreateDrive(definition, code, power, source, subCode);
         addingScopeDrive = false;
         RaiseScopeDriveListChanged();
         return drive;
      }

      /// <summary>
      /// The scope's default drive: the dummy drive whose settings are set up offline.
      /// </summary>
      public Drive D1CTDTSPDRIAE(string driveType, int code, int unit)
      {
         var drive = D9CTSPDRISN(Find(driveType), code, unit == 1 ? PowerType.HP : PowerType.KW, DriveDataSource.Offline, 0);
         drive.DummyDrive = true;
         return drive;
      }

      public void V2RMDRITE(ref Drive drive)
      {
         if (drives.Remove(drive))
         {
            UpdateOnlineState();
            RaiseDriveListChanged();
         }
         else if (scopeDrives.Remove(drive))
         {
            RaiseScopeDriveListChanged();
         }
         drive = null;
      }

      public void CopyParameters(Drive target, Drive source, IProgressFeedback progress)
      {
         target.CopyValuesFrom(source);
      }

      private Drive DriveAt(int address) => drives.FirstOrDefault(drive => drive.Address == address);

      /// <summary>
      /// The simulated drive answers on the link at its address (1 at first), whether a scan put it on
      /// the drive list or not.
      /// </summary>
      internal Drive DeviceAt(int address)
      {
         if (device == null)
         {
            var definition = definitions.First();
            device = new Drive(definition, ParseHexValue(definition.paramSet[0].driveCode[0].code), this, PowerType.KW, 0, false)
            {
               Address = 1,
               DriveDataSource = DriveDataSource.Online
            };
         }
         return device.Address == address ? device : null;
      }

      /// <summary>
      /// Reads the drive at the address: an offline copy of it, with its values in place, takes the
      /// place of an offline drive at that address, as a loaded file does.
      /// </summary>
      public void ReadFromDrive(int address, IProgressFeedback progress, bool showProgress)
      {
         var source = IsCommsSetup ? DeviceAt(address) : null;
         if (source == null)
         {
            return;
         }
         var copy = source.PP0SEPMT2XL();
         copy.Address = address;
         CreateDrive(copy, DriveDataSource.Offline);
      }

      public Drive CloneFromDrive(int address, int targetAddress, IProgressFeedback progress, bool licensed, bool allowReadPlc, out bool isLicenceNotObtained)
      {
         isLicenceNotObtained = false;
         var source = IsCommsSetup ? DeviceAt(address) : null;
         if (source == null)
         {
            return null;
         }
         // The clone is the source of a clone job alone: it stays off the drive list.
         var clone = new Drive(source.Definition, source.DriveCode, this, source.DrivePowerUnits, source.SubCode, false) { DriveDataSource = DriveDataSource.Clone };
         clone.Address = targetAddress;
         clone.CopyValuesFrom(source);
         return clone;
      }

      public void V9CGDESTT(int address, UInt16 value)
      {
         var drive = DriveAt(address);
         if (drive != null)
         {
            drive.DriveSetting = value;
         }
      }

      public void V6CGEDVUT(int address, UInt16 unit)
      {
         var drive = DriveAt(address);
         if (drive != null)
         {
            drive.DrivePowerUnits = unit == 1 ? PowerType.HP : PowerType.KW;
         }
      }

      public int GetDriveCodeBasedOnName(string name)
      {
         var definition = definitions.FirstOrDefault(item => item.driveID == name || item.DriveName == name);
         return definition == null ? -1 : ParseHexValue(definition.paramSet[0].driveCode[0].code);
      }
   }
}
