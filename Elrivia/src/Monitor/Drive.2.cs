/*
 * Wraps a DriveSupport drive so a monitor panel can read its status, speed limits and digital
 * inputs, send local start, stop, reverse and reset commands, and track which monitor variables
 * are shown. Almost every property reads or writes the drive's MonitorDriveControl object on each
 * access, so values are live rather than cached. The constructor copies the drive's monitor
 * variables into a DriveDefinition, which the address checks use, while FindVariableWithAddress
 * searches the drive's own list for values. Commands and speed changes need local control, and
 * drive notifications are passed on through StateUpdated and StateEnableUpdated.
 */
using System;
using System.Collections.Generic;
using DriveSupport;
using System.Windows.Media;

namespace Elrivia.Monitor
{
   public class Drive
   {
      /// <summary>
      /// Speed values relating to a drive can use different units.
      /// </summary>
      public enum SpeedUnits
      {
         RPM = 0,
         Hz = 1,
      }

      /// <summary>
      /// A variety of possibilities are available for the status of a drive.
      /// </summary>
      public enum Status
      {
         Stopped = 0,
         Running = 1,
         Standby = 2,

         Tripped = 3,
         Inhibit = 4,
         Foldback = 5,
         Overload = 6,
         Autotune = 7,
         Ext24V = 8,
      };

      public delegate void StateUpdatedEventHandler();
      public delegate void StateEnableUpdatedEventHandler(Boolean isEnable);

      public event StateUpdatedEventHandler StateUpdated;
      public event StateEnableUpdatedEventHandler StateEnableUpdated;

      /// <summary>
      /// This field contains the actual Drive object as defined by its use in the eParameterinterface libraes.
      /// </summary>
      /// <value>The actual Drive interface object which must be supplied to the constructor.</value>
      public DriveSupport.Drive ActualDrive { get; }

      public DriveDefinition Definition { get; }

      /// <summary>
      /// Translates the drive's raw status code with an explicit switch rather than a cast, because
      /// the numbering differs from this enum: raw 2 gives Tripped (enum value 3) and raw 3 gives
      /// Standby (enum value 2). Any code outside 0 to 8 throws ApplicationException, so every
      /// caller of this property, including Stop and MonitorVariableBrush, can throw it too.
      /// </summary>
      public Status CurrentStatus
      {
         get
         {
            switch (this.ActualDrive.MonitorDriveControl.DriveCurrentStatus)
            {
               case 0:
                  return Status.Stopped;
               case 1:
                  return Status.Running;
               case 2:
                  return Status.Tripped;
               case 3:
                  return Status.Standby;
               case 4:
                  return Status.Foldback;
               case 5:
                  return Status.Autotune;
               case 6:
                  return Status.Overload;
               case 7:
                  return Status.Inhibit;
               case 8:
                  return Status.Ext24V;
               default:
                  throw new ApplicationException("Unexpected drive status value.");
            }
         }
      }

      public Boolean DriveStartByOTS
      {
         get { return this.ActualDrive.MonitorDriveControl.DriveStartRequest; }
      }

      public Boolean SupportBiPolarSpeed
      {
         // Bipolar speed counts only in control mode 2; in mode 1, which IsUnderLocalControl also
         // accepts, this is false even if the drive reports support.
         get { return this.ActualDrive.MonitorDriveControl.DriveControlMode== 2 && this.ActualDrive.MonitorDriveControl.SupportBiPolarSpeed; }
      }

      public Boolean ShowVariablesInPanel
      {
         get { return this.ActualDrive.MonitorDriveControl.ShowVariablesInPanel; }
      }
      /// <summary>
      /// Write-only; it passes the flag to the drive control object and gives no way to read it
      /// back.
      /// </summary>
      public Boolean RequestMinSpeedFromDrive
      {
         set { this.ActualDrive.MonitorDriveControl.NewDriveMinSpeedRequest = value; }
      }

      public Int32 MaxUserVariablesCount
      {
         get { return this.ActualDrive.MonitorDriveControl.MaximumUserVariables; }
      }

      public Boolean IsMonitorEnabled
      {
         get { return this.ActualDrive.IsMonitorEnable; }
      }

      public Boolean IsLocalControlAllowed
      {
         get
         {
            // Control mode -1 (see DriveModeCtrlInReset) always blocks local control. Otherwise it
            // is allowed when the previous control mode is zero or more, or when the drive is not
            // in mode 1 or 2; for example, mode 1 with a previous mode of -1 gives false.
            return (this.ActualDrive.MonitorDriveControl.DrivePreviousControlMode >= 0 || !this.IsUnderLocalControl) && !DriveModeCtrlInReset;
         }
      }

      public Boolean IsDriveDigitalInputInUserDefined
      {
         get { return this.ActualDrive.MonitorDriveControl.DigitalInputParam != 0; }
      }

      public Int32 DigitalInputValue
      {
         get { return this.ActualDrive.MonitorDriveControl.DigitalInputParam; }
      }

      public Int32 DigitalInputStatus
      {
         get { return this.ActualDrive.MonitorDriveControl.ActualDigitalInput; }
      }

      public Boolean IsUnderLocalControl
      {
         get
         {
            return this.ActualDrive.MonitorDriveControl.DriveControlMode == 1 || this.ActualDrive.MonitorDriveControl.DriveControlMode==2;
         }

         set
         {
            // Switching to local control needs the drive in Stopped, Inhibit, Tripped or Ext24V,
            // so Running, Standby, Foldback, Overload and Autotune throw; switching back with
            // false is written through without any status check.
            if (value && this.CurrentStatus != Status.Stopped && this.CurrentStatus != Status.Inhibit && this.CurrentStatus != Status.Tripped && this.CurrentStatus != Status.Ext24V)
            {
               throw new InvalidOperationException("The drive is not stopped.");
            }

            // The setter writes DriveInManualMode, while the getter derives its answer from
            // DriveControlMode.
            this.ActualDrive.MonitorDriveControl.DriveInManualMode = value;
         }
      }

      public Boolean DriveModeCtrlInReset
      {
         get
         {
            return ActualDrive.MonitorDriveControl.DriveControlMode == -1;
         }
      }

      

      public Boolean SupportKeypadSpeed
      {
         get { return this.ActualDrive.MonitorDriveControl.SupportKeypadSpeed; }
      }

      public String MotorSpeedUnits
      {
         get { return this.ActualDrive.MonitorDriveControl.SpeedUnit; }
      }

      public UInt32 MotorSpeedDecimalPlace
      {
         get { return this.ActualDrive.MonitorDriveControl.SpeedDecimal; }
      }

      public Double MinimumMotorSpeed
      {
         get { return this.ActualDrive.MonitorDriveControl.RealMinSpeed; }
      }

      public Double MaximumMotorSpeed
      {
         get { return this.ActualDrive.MonitorDriveControl.RealMaxSpeed; }
      }

      public Double TargetMotorSpeed
      {
         // The getter reads PresetSpeedValue but the setter writes SpeedSettingValue, and only the
         // setter requires local control.
         get { return this.ActualDrive.MonitorDriveControl.PresetSpeedValue; }

         set
         {
            this.CheckUnderLocalControl();
            this.ActualDrive.MonitorDriveControl.SpeedSettingValue = value;
         }
      }

      /// <summary>
      /// Initializes an instance of this class using the actual drive supplied.
      /// </summary>
      /// <param name="drive">The actual drive under monitoring; this cannot be null.</param>
      /// <exception cref="System.ArgumentNullException">
      /// If the actual drive supplied is null.
      /// </exception>
      public Drive(DriveSupport.Drive drive)
      {
         if (drive == null)
         {
            throw new ArgumentNullException("Null drive support supplied.");
         }

         ActualDrive = drive;
         // Definition is built before the loop so that each monitor variable can be sorted into
         // it: user-configurable ones become optional, the rest mandatory.
         Definition = new DriveDefinition(drive.Definition.driveID, drive.Definition.driveCommsProtocol);

         foreach (MonitorVariable monitorVariable in drive.MonitorVariables)
         {
            // VariableIndex is narrowed to Byte, the address type every lookup here uses; a
            // repeated address makes DriveDefinition throw ArgumentOutOfRangeException and ends
            // construction.
            var variable = new DriveVariable((Byte)monitorVariable.VariableIndex, monitorVariable.VariableDescription, monitorVariable.VariableTooltip);

            if (monitorVariable.IsUserConfigurable)
            {
               Definition.AddOptionalVariable(variable);
            }
            else
            {
               Definition.AddMandatoryVariable(variable);
            }
         }

         // Handlers are attached only after the definition is complete, so a constructor that
         // throws leaves no subscription on the supplied drive.
         drive.MonitorDataChanged += this.OnMonitorDataUpdated;
         drive.MonitorEnableChanged += this.OnMonitorEnabledUpdated;
      }

      private void RaiseStateUpdated()
      {
         if (this.StateUpdated != null)
         {
            this.StateUpdated();
         }
      }

      private void OnMonitorDataUpdated(Object sender, EventArgs e)
      {
         RaiseStateUpdated();
      }

      private void OnMonitorEnabledUpdated(Boolean isEnable)
      {
         if (this.StateEnableUpdated != null)
         {
            this.StateEnableUpdated(isEnable);
         }
      }

      /// <summary>
      /// Guard used by Start, Stop, Reverse, Reset and the TargetMotorSpeed setter; it throws
      /// InvalidOperationException unless the control mode is 1 or 2.
      /// </summary>
      private void CheckUnderLocalControl()
      {
         if (!this.IsUnderLocalControl)
         {
            throw new InvalidOperationException("The drive is not under local control.");
         }
      }

      /// <summary>
      /// The address must exist in Definition and be in the monitored list; only then is the width
      /// read from the drive's matching MonitorVariable.
      /// </summary>
      public Int32 GetDefaultColumnWidth(Byte address)
      {
         this.CheckVariableWithAddressExists(address);
         this.CheckVariableBeingMonitored(address);
         return this.FindVariableWithAddress(address).DefaultColumnWidth;
      }

      /// <summary>
      /// Unlike Stop, Reverse and Reset, Start checks only local control and not the current
      /// status.
      /// </summary>
      public void Start()
      {
         this.CheckUnderLocalControl();
         this.ActualDrive.MonitorDriveControl.DriveControlCommand = 1;
      }

      public void Stop()
      {
         this.CheckUnderLocalControl();

         // Stop is accepted from Running or Standby, whereas Reverse below accepts Running only.
         if (this.CurrentStatus != Status.Running && this.CurrentStatus != Status.Standby)
         {
            throw new InvalidOperationException("The drive is not running or on standby.");
         }

         this.ActualDrive.MonitorDriveControl.DriveControlCommand = 2;
      }

      public void Reverse()
      {
         this.CheckUnderLocalControl();

         if (this.CurrentStatus != Status.Running)
         {
            throw new InvalidOperationException("The drive is not running.");
         }

         this.ActualDrive.MonitorDriveControl.DriveControlCommand = 4;
      }

      public void Reset()
      {
         this.CheckUnderLocalControl();

         if (this.CurrentStatus != Status.Tripped)
         {
            throw new InvalidOperationException("The drive has not tripped.");
         }

         this.ActualDrive.MonitorDriveControl.DriveControlCommand = 3;
      }

      /// <summary>
      /// Checks Definition, which holds the variables copied at construction, not the drive's
      /// current list; FindVariableWithAddress searches the latter.
      /// </summary>
      private void CheckVariableWithAddressExists(Byte address)
      {
         if (!this.Definition.HasVariableWithAddress(address))
         {
            throw new ArgumentOutOfRangeException("A variable with the supplied address does not exist.");
         }
      }

      private void CheckVariableBeingMonitored(Byte address)
      {
         if (!this.monitoredVariableAddresses.Contains(address))
         {
            throw new InvalidOperationException("The variable with the supplied address is not being monitored.");
         }
      }

      private MonitorVariable FindVariableWithAddress(Byte address)
      {
         MonitorVariable matchingVariable = null;

         // Linear search of the drive's live MonitorVariables, where the first entry whose
         // VariableIndex equals the address wins. If none matches after the Definition check has
         // passed, ApplicationException is thrown.
         foreach (var variable in ActualDrive.MonitorVariables)
         {
            if (variable.VariableIndex == address)
            {
               matchingVariable = variable;
               break;
            }
         }

         if (matchingVariable == null)
         {
            throw new ApplicationException("Variablw with address should exist.");
         }

         return matchingVariable;
      }

      public void StartMonitoringVariable(Byte address)
      {
         this.CheckVariableWithAddressExists(address);
         // The address is added without a duplicate check, so starting twice stores it twice; one
         // StopMonitoringVariable call then removes a single copy, leaving the address counted as
         // monitored while the variable's IsEnabled is false.
         this.monitoredVariableAddresses.Add(address);
         var variable = this.FindVariableWithAddress(address);
         variable.IsEnabled = true;
      }

      public void StopMonitoringVariable(Byte address)
      {
         this.CheckVariableWithAddressExists(address);
         this.CheckVariableBeingMonitored(address);
         this.monitoredVariableAddresses.Remove(address);
         var variable = this.FindVariableWithAddress(address);
         variable.IsEnabled = false;
      }

      public String GetVariableValue(Byte address)
      {
         this.CheckVariableWithAddressExists(address);
         this.CheckVariableBeingMonitored(address);
         return this.FindVariableWithAddress(address).DisplayValue;
      }

      public UInt32 GetDefaultNumberOfVariableCharacters(Byte address)
      {
         this.CheckVariableWithAddressExists(address);
         this.CheckVariableBeingMonitored(address);
         // Returns the same DefaultColumnWidth as GetDefaultColumnWidth, cast to UInt32.
         return ((UInt32)this.FindVariableWithAddress(address).DefaultColumnWidth);
      }
      //*******************************   For HMI  *******************************
      public Brush MonitorVariableBrush(int address)
      {
         Brush returnBrush = Brushes.Black;

         // Only address 1 is coloured by status: Running green, Standby orange, and Stopped,
         // Tripped, Inhibit or Ext24V red; Foldback, Overload and Autotune fall through to black,
         // as does every other address.
         if (address == 1)
         {
            returnBrush = Brushes.Black;

            switch (this.CurrentStatus)
            {
               case Status.Running:
                  returnBrush = Brushes.Green;
                  break;
               case Status.Standby:
                  returnBrush = Brushes.Orange;
                  break;
               case Status.Stopped:
               case Status.Tripped:
               case Status.Inhibit:
               case Status.Ext24V:
                  returnBrush = Brushes.Red;
                  break;
            }
         }

         return returnBrush;
      }

      public void Close()
      {
         // Only switches monitoring off on the underlying drive; the handlers attached in the
         // constructor stay attached.
         this.ActualDrive.IsMonitorEnable = false;
      }

      //*******************************     Variables    *******************************
      private readonly List<Byte> monitoredVariableAddresses = new List<Byte>();
   }
}
