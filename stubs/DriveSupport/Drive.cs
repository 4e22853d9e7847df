// Stand-in for the maker's drive-communication library (DriveSupport): one drive, its parameters
// and monitor values kept in memory. An online drive is the simulated device itself; reading from
// it reads that memory, writing to it copies values into it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DriveSupport
{
   public delegate void MonitorEnableChangedEventHandler(bool isEnable);
   public delegate void DriveEventHandler(Drive drive);
   public delegate void DriveStateEventHandler(Drive sender, bool state);
   public delegate void DriveNameChangedEventHandler(Drive drive, string name);
   public delegate void IntValueChangedEventHandler(int value);
   public delegate void BoolValueChangedEventHandler(bool value);
   public delegate void MessageChangedEventHandler(string message);
   public delegate void TriggerDataValidChangedEventHandler(bool hasData, bool hasSetting);

   public partial class Drive
   {
      private readonly List<ParameterGroup> groups;
      private bool isMonitorEnable;
      // A new drive has the first drive address (the program's address lists start at 1); the
      // program moves it where it wants it.
      private int address = 1;
      private string driveName;

      /// <summary>
      /// A new drive of the definition; it joins the drive list of the given DriveSupport.
      /// </summary>
      public Drive(DriveDefinition definition, int driveCode, DriveSupport driveSupport, PowerType powerUnits, int subCode)
         : this(definition, driveCode, driveSupport, powerUnits, subCode, true)
      {
      }

      /// <summary>
      /// A new drive of the definition; it joins the drive list only when joinList is set.
      /// </summary>
      internal Drive(DriveDefinition definition, int driveCode, DriveSupport driveSupport, PowerType powerUnits, int subCode, bool joinList)
      {
         Definition = definition;
         DriveSupport = driveSupport;
         DriveCode = driveCode;
         SubCode = subCode;
         DrivePowerUnits = powerUnits;
         DriveDataSource = DriveDataSource.Offline;
         driveName = definition.DriveName;
         groups = definition.CreateGroups();
         MonitorVariables = definition.CreateMonitorVariables(this);
         MonitorDriveControl = new MonitorDriveControl
         {
            SpeedUnit = definition.Attribute("speedUnit"),
            SpeedDecimal = (uint)definition.Number("speedDecimal"),
            RealMinSpeed = definition.Number("minSpeed"),
            RealMaxSpeed = definition.Number("maxSpeed"),
            SupportBiPolarSpeed = definition.Attribute("bipolar") == "true",
            MaximumUserVariables = (int)definition.Number("userVariables")
         };
         MonitorDriveControl.Changed += (sender, e) => RaiseMonitorDataChanged();
         if (joinList)
         {
            driveSupport?.Add(this);
         }
      }

      public event EventHandler MonitorDataChanged;
      public event MonitorEnableChangedEventHandler MonitorEnableChanged;
      public event DriveEventHandler AddressChanged;
      public event DriveNameChangedEventHandler DriveNameChanged;
      public event IntValueChangedEventHandler SpeedUnitChanged;
      public event BoolValueChangedEventHandler DriveCommsLossChanged;
      public event MessageChangedEventHandler ErrorMsgChanged;
      public event EventHandler GroupVisibilityChanged;
      public event DriveStateEventHandler ConnectionStateChanged;
      public event DriveStateEventHandler OnlineStateChanged;
      public event DriveEventHandler Ex24VModeChanged;
      public event DriveStateEventHandler UserParamStateChanged;
      public event TriggerDataValidChangedEventHandler TriggerDataValidChanged;

      public DriveDefinition Definition { get; }
      public DriveSupport DriveSupport { get; }
      public DriveDataSource DriveDataSource { get; set; }
      public int DriveCode { get; set; }
      internal int SubCode { get; }
      internal UInt16 DriveSetting { get; set; }
      public PowerType DrivePowerUnits { get; set; }
      private bool isConnected;

      /// <summary>
      /// Connect mode; only a drive found online can be in it.
      /// </summary>
      public bool IsConnected
      {
         get { return isConnected && IsOnline; }
         set { isConnected = value; }
      }
      /// <summary>
      /// Bit 0: the drive is enabled (running).
      /// </summary>
      public int TerminalStatus => MonitorDriveControl.DriveCurrentStatus == MonitorDriveControl.RawRunning ? 1 : 0;
      public bool ShowUserParam { get; set; }
      public bool IsCopiedParam { get; set; }
      public bool IsDriveCtrlModeHandled { get; set; }
      public bool CommsDown { get; set; }
      public bool IsRealtimeCommsOngoing { get; set; }
      public int CurrentGroupIndex { get; set; }
      public bool B0CMTDOG { get; set; }
      public bool DummyDrive { get; set; }
      public bool IsDriveInExt24V { get; set; }
      public bool IsDriveStatusChecked { get; set; }
      public bool SupportChangeDriveNameRT => IsOnline;
      public MonitorDriveControl MonitorDriveControl { get; }
      public List<MonitorVariable> MonitorVariables { get; }

      public string DriveType => Definition.driveID;
      public string DriveCommsProtocol => Definition.driveCommsProtocol;
      public int DriveTypeCode => DriveCode;
      public double DriveFirmwareVersion => (double)Definition.firmwareVersion;
      /// <summary>
      /// An online drive has a PLC program when one was downloaded to its address.
      /// </summary>
      public bool DriveHasPlc
      {
         get { lock (plcMemory) return IsOnline && plcMemory.ContainsKey(Address); }
      }
      public bool DriveHasLockedPlc
      {
         get { lock (plcMemory) return IsOnline && plcMemory.TryGetValue(Address, out byte[] code) && IsLocked(code); }
      }
      public bool IsOnline => DriveDataSource == DriveDataSource.Online;
      public bool SupportVisible => false;
      public bool SupportsPlcParam => false;
      /// <summary>
      /// The user defaults are there once they were read from the drive.
      /// </summary>
      public bool ReadUserParam { get; private set; }
      public int GroupCount => groups.Count;
      public string DefaultGroupName => groups.Count > 1 ? groups[1].GroupName : groups[0].GroupName;
      public string DefaultFilename => DriveType + "_" + Address.ToString("D2", CultureInfo.InvariantCulture);

      /// <summary>
      /// Group 0 holds the drive's live values: they are there once the drive was read.
      /// </summary>
      public bool B0RDGPZR { get; private set; }

      /// <summary>
      /// Groups 1 to 9 are there once the drive was read.
      /// </summary>
      public bool ReadGroup1To9 { get; private set; }

      public int Address
      {
         get { return address; }
         set
         {
            address = value;
            AddressChanged?.Invoke(this);
         }
      }

      public string DriveName
      {
         get { return driveName; }
         set
         {
            driveName = value;
            DriveNameChanged?.Invoke(this, value);
         }
      }

      public bool IsMonitorEnable
      {
         get { return isMonitorEnable; }
         set
         {
            isMonitorEnable = value;
            MonitorEnableChanged?.Invoke(value);
         }
      }

      internal void SetConnected(bool value)
      {
         IsConnected = value;
         ConnectionStateChanged?.Invoke(this, IsConnected);
      }

      internal void RaiseMonitorDataChanged()
      {
         MonitorDataChanged?.Invoke(this, EventArgs.Empty);
      }

      internal IEnumerable<Parameter> AllParameters => groups.SelectMany(group => group.Parameters);

      /// <summary>
      /// Takes every parameter value (or only those of group 0) of another drive of the same definition.
      /// </summary>
      internal void CopyValuesFrom(Drive source, bool group0Only = false)
      {
         var mine = group0Only ? groups[0].Parameters : AllParameters;
         foreach (var pair in mine.Zip(group0Only ? source.groups[0].Parameters : source.AllParameters, (own, theirs) => new { mine = own, theirs }))
         {
            pair.mine.InternalValue = pair.theirs.InternalValue;
         }
      }

      /// <summary>
      /// The simulated device at this drive's address.
      /// </summary>
      private Drive Device => DriveSupport?.DeviceAt(Address);

      public string DriveTypeText() => Definition.DriveName;

      /// <summary>
      /// Reads the drive's status bytes; byte 5 bit 7 tells an external 24 V supply (never here).
      /// </summary>
      public bool B0RDSAR(int driveAddress, out int[] status)
      {
         status = new int[8];
         IsDriveStatusChecked = Device != null;
         return IsDriveStatusChecked;
      }

      /// <summary>
      /// The definition is held in memory: nothing to reload.
      /// </summary>
      public void ReloadDriveSupportFile()
      {
      }

      /// <summary>
      /// Leaving local control: the drive goes back to its own control and its speed to zero.
      /// </summary>
      public void V7RECRLMD()
      {
         MonitorDriveControl.SpeedSettingValue = 0;
      }

      public string DriveRatingText() => DrivePowerUnits == PowerType.HP ? "HP" : "kW";

      public string DriveDescriptionWithVersion() => DriveName + "\r\n" + DriveType + " V" + DriveFirmwareVersion.ToString("0.00", CultureInfo.InvariantCulture);

      public string DriveDescriptionWithVersionSingleLine() => DriveDescriptionWithVersion().Replace("\r\n", " ");

      /// <summary>
      /// The simulated drive has no icon of its own.
      /// </summary>
      public byte[] DriveIcon() => null;

      public bool CheckValidSerialNumber() => IsOnline;

      public bool CheckVisibleSetEnable() => false;

      public List<string> GetGroups() => groups.Select(group => group.GroupName).ToList();

      public IEnumerable<string> GetAllGroups() => GetGroups();

      public int GetGroupIndex(string groupName) => groups.FindIndex(group => group.GroupName == groupName);

      public Parameter[] GetGroupParameters(string groupName) => groups.First(group => group.GroupName == groupName).Parameters.ToArray();

      public Parameter[] GetGroupParametersByIndex(int index) => groups[index].Parameters.ToArray();

      /// <summary>
      /// The parameters of the group that differ from their defaults (or user defaults).
      /// </summary>
      public List<Parameter> GetGroupDiffParameters(string groupName, bool againstUserDefault)
      {
         return GetGroupParameters(groupName).Where(parameter => parameter.InternalValue != (againstUserDefault ? parameter.UserDefaultInternalValue : parameter.DefaultInternalValue)).ToList();
      }

      public bool GroupSupportsRangeColumn(string groupName) => true;

      public bool GroupSupportsDefaultColumn(string groupName) => true;

      public bool GroupSupportsUserDefaultColumn(string groupName) => false;

      public bool GroupSupportsVisibleColumn(string groupName) => false;

      public bool GroupSupportsUpdateColumn(string groupName) => false;

      /// <summary>
      /// The parameters of the drive as text: one line per parameter.
      /// </summary>
      public string S0PMSDFET()
      {
         return string.Join("\r\n", groups.SelectMany(group => group.Parameters.Select(parameter => group.GroupIndexName + parameter.ParamNum.ToString("D2", CultureInfo.InvariantCulture) + "\t" + parameter.ShortDescription + "\t" + DisplayText(parameter))));
      }

      private static string DisplayText(Parameter parameter)
      {
         var range = parameter as RangeParameter;
         if (range != null)
         {
            return range.GetDisplayCurrent() + " " + range.Units;
         }
         var list = parameter as ListParameter;
         return list != null ? list.DisplayValue : parameter.InternalValue.ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Restores the defaults in the device (index 1 factory, 2 user defaults).
      /// </summary>
      public bool B0STDTDM2DE(int driveAddress, int index)
      {
         var device = Device;
         if (device == null)
         {
            return false;
         }
         foreach (var parameter in device.AllParameters)
         {
            parameter.InternalValue = index == 2 ? parameter.UserDefaultInternalValue : parameter.DefaultInternalValue;
         }
         if (device != this)
         {
            CopyValuesFrom(device);
         }
         return true;
      }

      public void V0REDTS()
      {
         foreach (var parameter in AllParameters)
         {
            parameter.SetToDefault();
         }
      }

      public void V0RSURDFS()
      {
         foreach (var parameter in AllParameters)
         {
            parameter.InternalValue = parameter.UserDefaultInternalValue;
         }
      }

      /// <summary>
      /// Index 0 makes the current values the user defaults; index 1 clears them back to the factory defaults.
      /// </summary>
      public bool B0UEUDTCL(int driveAddress, int index, out string errorMessage)
      {
         errorMessage = "";
         foreach (var parameter in AllParameters)
         {
            parameter.UserDefaultInternalValue = index == 0 ? parameter.InternalValue : parameter.DefaultInternalValue;
         }
         UserParamStateChanged?.Invoke(this, true);
         return true;
      }

      public DriveComms GetNewComms() => new DriveComms(DriveSupport);

      private bool ReadFrom(int driveAddress, DriveComms comms, bool group0Only = false)
      {
         var device = DriveSupport?.DeviceAt(driveAddress);
         if (device == null || comms == null || !comms.IsOpen)
         {
            return false;
         }
         if (device != this)
         {
            CopyValuesFrom(device, group0Only);
         }
         return true;
      }

      public bool TriggerBulkParamGroup0Read(int driveAddress, DriveComms comms) => ReadFrom(driveAddress, comms, true);

      public bool ReadParameterListFromDrive(int driveAddress, IProgressFeedback progress, DriveComms comms) => ReadGroup1To9 = ReadFrom(driveAddress, comms);

      public bool ReadBulkParamGroup0FromDrive(int driveAddress, IProgressFeedback progress, DriveComms comms) => B0RDGPZR = ReadFrom(driveAddress, comms, true);

      public bool B0RPMGZRFDV(int driveAddress, IProgressFeedback progress, DriveComms comms) => B0RDGPZR = ReadFrom(driveAddress, comms, true);

      public bool B0RUPPMSFD(int driveAddress, IProgressFeedback progress, DriveComms comms) => ReadFrom(driveAddress, comms);

      public bool ReadUserDefaultParameterListFromDrive(DriveComms.TargetDevice target, int driveAddress, IProgressFeedback progress, DriveComms comms) => ReadUserParam = ReadFrom(driveAddress, comms);

      /// <summary>
      /// Writes every value into the device at the address (-1: at this drive's own address).
      /// </summary>
      public bool B0WEPASTDE(IProgressFeedback progress, int driveAddress)
      {
         var device = DriveSupport?.DeviceAt(driveAddress < 0 ? Address : driveAddress);
         if (device == null || !DriveSupport.IsCommsSetup)
         {
            return false;
         }
         if (device != this)
         {
            device.CopyValuesFrom(this);
         }
         return true;
      }

      /// <summary>
      /// Stores the drive's values in the stick while it answers, and tells the outcome through the
      /// program's notifications.
      /// </summary>
      public bool B0WEPMSTOP(IProgressFeedback progress, Drive drive, bool setAsUserDefault, int versionNumber)
      {
         if (!DriveSupport.StickLinked)
         {
            Notification.ShowDirectMessage(DriveSupport.NoStick, Notification.NotificationIcons.Error);
            return false;
         }
         DriveSupport.Stick.Parameters = drive.PP0SEPMT2XL();
         Notification.ShowDirectMessage("The parameter set was stored in " + DriveSupport.Stick.Name + ".", Notification.NotificationIcons.Information);
         return true;
      }

      /// <summary>
      /// Stores this drive's values in the stick on the NFC reader.
      /// </summary>
      public bool B0WEPMSTOPBC(IProgressFeedback progress, out NFC.NfcErrors errorCode)
      {
         errorCode = NFC.NfcErrors.None;
         DriveSupport.Stick.Parameters = PP0SEPMT2XL();
         return true;
      }

      /// <summary>
      /// Writes this drive's values into the device at the address; the message tells the result.
      /// </summary>
      public string C78CEPASPLTDE(IProgressFeedback progress, int driveAddress, bool licensed)
      {
         return B0WEPASTDE(progress, driveAddress) ? "" : "No drive answers at address " + driveAddress + ".";
      }

      public bool B0SAPASET(string fileName, out string errorMessage) => ParameterFile.Save(this, fileName, out errorMessage);

      public bool S60COESETG(string fileName, out string errorMessage) => ParameterFile.Save(this, fileName, out errorMessage);

      public bool B0EPTPRS2FE(string fileName, out string errorMessage)
      {
         errorMessage = "";
         try
         {
            System.IO.File.WriteAllText(fileName, S0PMSDFET());
            return true;
         }
         catch (Exception exception)
         {
            errorMessage = exception.Message;
            return false;
         }
      }
   }
}
