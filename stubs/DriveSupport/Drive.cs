// Stand-in for the maker's drive-communication library (DriveSupport): one drive, its parameters
// and monitor values kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DriveSupport
{
   public delegate void MonitorEnableChangedEventHandler(bool isEnable);

   public partial class Drive
   {
      private readonly List<ParameterGroup> groups;
      private bool isMonitorEnable;

      internal Drive(DriveDefinition definition, int address, DriveDataSource dataSource)
      {
         Definition = definition;
         Address = address;
         DriveDataSource = dataSource;
         DriveCode = definition.paramSet[0].driveCode[0].code;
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
         MonitorDriveControl.Changed += (sender, e) => MonitorDataChanged?.Invoke(this, EventArgs.Empty);
      }

      public event EventHandler MonitorDataChanged;
      public event MonitorEnableChangedEventHandler MonitorEnableChanged;

      public DriveDefinition Definition { get; }
      public int Address { get; set; }
      public DriveDataSource DriveDataSource { get; set; }
      public string DriveCode { get; set; }
      public PowerType DrivePowerUnits { get; set; } = PowerType.KW;
      public bool IsConnected { get; internal set; }
      public int TerminalStatus { get; set; }
      public bool ShowUserParam { get; set; }
      public bool IsCopiedParam { get; set; }
      public MonitorDriveControl MonitorDriveControl { get; }
      public List<MonitorVariable> MonitorVariables { get; }

      public bool IsMonitorEnable
      {
         get { return isMonitorEnable; }
         set
         {
            isMonitorEnable = value;
            MonitorEnableChanged?.Invoke(value);
         }
      }

      internal IEnumerable<ParameterGroup> Groups => groups;

      internal IEnumerable<Parameter> AllParameters => groups.SelectMany(group => group.Parameters);
   }
}
