// Stand-in for the maker's drive-communication library (DriveSupport): monitor variables and the
// local-control block of a drive. The simulated drive answers commands at once.
using System;
using System.Globalization;

namespace DriveSupport
{
   public class MonitorVariable
   {
      internal Drive Owner { get; set; }
      internal string Source { get; set; }

      public int VariableIndex { get; set; }
      public string VariableDescription { get; set; }
      public string VariableTooltip { get; set; } = "";
      public bool IsUserConfigurable { get; set; }
      public bool IsEnabled { get; set; }
      public int DefaultColumnWidth { get; set; } = 6;

      /// <summary>
      /// The value is worked out from the simulated drive's state.
      /// </summary>
      internal double Value => Owner.SourceValue(Source);

      public string DisplayValue => Value.ToString("0.0", CultureInfo.InvariantCulture);
   }

   public class MonitorDriveControl
   {
      // Raw status codes as the program maps them.
      internal const int RawStopped = 0;
      internal const int RawRunning = 1;
      internal const int RawTripped = 2;
      internal const int RawStandby = 3;
      internal const int RawInhibit = 7;

      // Control modes and commands as the program writes them.
      private const int ModeTerminal = 0;
      private const int ModeLocal = 2;
      private const int CommandForward = 1;
      private const int CommandStop = 2;
      private const int CommandReset = 3;
      private const int CommandReverse = 4;

      internal event EventHandler Changed;

      public int DriveCurrentStatus { get; internal set; } = RawInhibit;
      public int DriveControlMode { get; internal set; } = ModeTerminal;
      public int DrivePreviousControlMode { get; internal set; }
      public bool DriveStartRequest { get; private set; }
      public bool SupportBiPolarSpeed { get; set; }
      public bool SupportKeypadSpeed { get; set; } = true;
      public bool ShowVariablesInPanel { get; set; } = true;
      public bool NewDriveMinSpeedRequest { get; set; }
      public bool NewRefSpeedSetting { get; set; }
      public int MaximumUserVariables { get; set; } = 4;
      /// <summary>
      /// The drive's digital input function (the parameter the program names by
      /// Branding.DriveMonitorDigitalParamIndex); the simulated drive has one set, so local control can be taken.
      /// </summary>
      public int DigitalInputParam { get; set; } = 1;
      public int ActualDigitalInput { get; set; }
      public string SpeedUnit { get; set; } = "Hz";
      public uint SpeedDecimal { get; set; } = 1;
      public double RealMinSpeed { get; set; }
      public double RealMaxSpeed { get; set; } = 50;
      public double PresetSpeedValue { get; private set; }

      /// <summary>
      /// Taking local control brings an inhibited drive to standby; giving it back inhibits it.
      /// </summary>
      public bool DriveInManualMode
      {
         set
         {
            DrivePreviousControlMode = DriveControlMode;
            DriveControlMode = value ? ModeLocal : ModeTerminal;
            if (value && DriveCurrentStatus == RawInhibit)
            {
               DriveCurrentStatus = RawStandby;
            }
            else if (!value && DriveCurrentStatus != RawTripped)
            {
               DriveCurrentStatus = RawInhibit;
               DriveStartRequest = false;
            }
            Changed?.Invoke(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// A speed outside the drive's limits (negative ones too when the drive runs both ways) is refused.
      /// </summary>
      public double SpeedSettingValue
      {
         get { return PresetSpeedValue; }
         set
         {
            var lowest = SupportBiPolarSpeed ? -RealMaxSpeed : RealMinSpeed;
            if (value < lowest || value > RealMaxSpeed)
            {
               throw new ArgumentOutOfRangeException(nameof(value), value, "The speed lies outside the drive's limits.");
            }
            PresetSpeedValue = value;
            Changed?.Invoke(this, EventArgs.Empty);
         }
      }

      public int DriveControlCommand
      {
         set
         {
            switch (value)
            {
               case CommandForward:
                  DriveCurrentStatus = RawRunning;
                  DriveStartRequest = true;
                  break;
               case CommandStop:
               case CommandReset:
                  DriveCurrentStatus = RawStandby;
                  DriveStartRequest = false;
                  break;
               case CommandReverse:
                  PresetSpeedValue = -PresetSpeedValue;
                  break;
            }
            Changed?.Invoke(this, EventArgs.Empty);
         }
      }
   }
}
