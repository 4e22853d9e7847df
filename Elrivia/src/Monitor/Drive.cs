/*
 * Wraps a DriveSupport drive for the monitor panel. The constructor copies the drive's monitor
 * variables into a DriveDefinition, splitting them into optional and mandatory by
 * IsUserConfigurable, and relays the drive's two change events as StateUpdated and
 * StateEnableUpdated. Status, speed and control properties read or write the drive's
 * MonitorDriveControl directly, so every read reflects the drive at that moment. Commands and
 * speed writes first require local control. Per-variable reads require the address to exist in
 * Definition and to have been passed to StartMonitoringVariable.
 */
namespace Elrivia.Monitor
{ 
	using System;
	using System.Collections.Generic;
	using System.Windows.Media;
	using DriveSupport;

	public class Drive
	{
		#region Definitions

		public enum SpeedUnits : int
		{
			RPM,
			Hz
		}

		/// <summary>
		/// Values are this enum's own numbering, not the drive's raw codes, and CurrentStatus
		/// translates between them: raw 3 is Standby here while Status.Standby is 2, so casting a
		/// raw code straight to Status would give the wrong state.
		/// </summary>
		public enum Status : int
		{
			Stopped = 0,
			Running = 1,
			Standby = 2,
			Tripped = 3,
			Inhibit = 4,
			Foldback = 5,
			Overload = 6,
			Autotune = 7,
			Ext24V = 8
		}

		/// <summary>
		/// Carries no data; handlers re-read the properties, and each property queries the drive
		/// again.
		/// </summary>
		public delegate void StateUpdatedEventHandler();

		public delegate void StateEnableUpdatedEventHandler(bool isEnable);
		#endregion

		#region Construction, destruction and cloning

		public Drive(global::DriveSupport.Drive drive)
		{
			// The null check runs before drive.Definition is touched, so a null argument raises
			// ArgumentNullException rather than NullReferenceException.
			ActualDrive = drive ?? throw new ArgumentNullException("Null drive support supplied.");
			Definition = new DriveDefinition(drive.Definition.driveID, drive.Definition.driveCommsProtocol);
			foreach (global::DriveSupport.MonitorVariable monitorVar in drive.MonitorVariables)
			{
				// VariableIndex is narrowed to byte, so an index above 255 does not keep its value
				// as the address. Two monitor variables that land on the same address make the Add
				// call below throw ArgumentOutOfRangeException from DriveDefinition.
				DriveVariable variable = new DriveVariable((byte)monitorVar.VariableIndex, monitorVar.VariableDescription, monitorVar.VariableTooltip);

				// User-configurable variables become optional and all others mandatory; both kinds
				// share the one address table in DriveDefinition, so addresses must be unique
				// across both.
				if (monitorVar.IsUserConfigurable)
				{
					Definition.AddOptionalVariable(variable);
				}
				else
				{
					Definition.AddMandatoryVariable(variable);
				}
			}
			// Both handlers stay attached as long as the DriveSupport drive holds them; Close only
			// turns monitoring off and does not detach them.
			drive.MonitorDataChanged += OnMonitorDataUpdated;
			drive.MonitorEnableChanged += OnMonitorEnabledUpdated;
		}

		#endregion

		#region Public members

		public DriveDefinition Definition { get; }

		public global::DriveSupport.Drive ActualDrive { get; }

		public Status CurrentStatus
		{
			get
			{
				// Example: raw 2 gives Tripped and raw 3 gives Standby, the reverse of the enum's
				// own values. Any raw value outside 0 to 8 throws ApplicationException, so every
				// use of CurrentStatus, including the setter and commands below, can throw it.
				switch (ActualDrive.MonitorDriveControl.DriveCurrentStatus)
				{
					case 0: return Status.Stopped;
					case 1: return Status.Running;
					case 3: return Status.Standby;
					case 2: return Status.Tripped;
					case 4: return Status.Foldback;
					case 5: return Status.Autotune;
					case 6: return Status.Overload;
					case 7: return Status.Inhibit;
					case 8: return Status.Ext24V;
					default: throw new ApplicationException("Unexpected drive status value.");
				}
			}
		}
		/// <summary>
		/// Returns True if OTS had start the drive.
		/// </summary>
		public bool DriveStartByOTS => ActualDrive.MonitorDriveControl.DriveStartRequest;

		/// <summary>
		/// True only in Local mode; under Keypad control bipolar speed reads as unsupported even
		/// when the drive reports support.
		/// </summary>
		public bool SupportBiPolarSpeed => ActualDrive.MonitorDriveControl.DriveControlMode == (int)DriveControlMode.Local && ActualDrive.MonitorDriveControl.SupportBiPolarSpeed;

		public bool ShowVariablesInPanel => ActualDrive.MonitorDriveControl.ShowVariablesInPanel;

		/// <summary>
		/// Write-only: the value goes straight to the drive's request flag and can't be read back
		/// through this class.
		/// </summary>
		public bool RequestMinSpeedFromDrive { set => ActualDrive.MonitorDriveControl.NewDriveMinSpeedRequest = value; }

		public int MaxUserVariablesCount => ActualDrive.MonitorDriveControl.MaximumUserVariables;

		public bool IsMonitorEnabled => ActualDrive.IsMonitorEnable;

		/// <summary>
		/// Example: with DrivePreviousControlMode at -1 and the drive under Local or Keypad
		/// control, local control is not allowed. In any mode, InReset forbids it regardless of the
		/// first test.
		/// </summary>
		public bool IsLocalControlAllowed => (ActualDrive.MonitorDriveControl.DrivePreviousControlMode >= 0 || !IsUnderLocalControl) && (!DriveModeCtrlInReset);

		public bool IsDriveDigitalInputInUserDefined => (ActualDrive.MonitorDriveControl.DigitalInputParam != 0);

		public int DigitalInputValue => ActualDrive.MonitorDriveControl.DigitalInputParam;

		public int DigitalInputStatus => ActualDrive.MonitorDriveControl.ActualDigitalInput;

		/// <summary>
		/// Enable / disable control of the drive.
		/// Can only be enabled when drive is stopped, inhibited, tripped or on external 24V.
		/// </summary>
		public bool IsUnderLocalControl
		{
			get
			{
				// Keypad mode counts as local control too, so commands and speed writes are
				// accepted in either mode.
				return ((ActualDrive.MonitorDriveControl.DriveControlMode == (int)DriveControlMode.Local) || (ActualDrive.MonitorDriveControl.DriveControlMode == (int)DriveControlMode.Keypad));
			}
			set
			{
				// Only turning control on is guarded; passing false always reaches the drive.
				// CurrentStatus is read up to four times here, and each read is a fresh query that
				// can throw on an unknown code.
				if (value && CurrentStatus != Status.Stopped && CurrentStatus != Status.Inhibit && CurrentStatus != Status.Tripped && CurrentStatus != Status.Ext24V)
				{
					throw new InvalidOperationException("The drive is not stopped.");
				}
				ActualDrive.MonitorDriveControl.DriveInManualMode = value;
			}
		}

		public bool DriveModeCtrlInReset => (ActualDrive.MonitorDriveControl.DriveControlMode == (int)DriveControlMode.InReset);

		public bool SupportKeypadSpeed => ActualDrive.MonitorDriveControl.SupportKeypadSpeed;

		public string MotorSpeedUnits => ActualDrive.MonitorDriveControl.SpeedUnit;

		public uint MotorSpeedDecimalPlace => ActualDrive.MonitorDriveControl.SpeedDecimal;

		public double MinimumMotorSpeed => ActualDrive.MonitorDriveControl.RealMinSpeed;

		public double MaximumMotorSpeed => ActualDrive.MonitorDriveControl.RealMaxSpeed;

		/// <summary>
		/// Gets/Sets the target speed of the motor.
		/// </summary>
		/// <remarks>
		/// First start the motor with the Start() method.
		/// Then set the speed, preferably with a range checking widget such as a slider.
		/// Then stop the motor with the Stop() method if needed.
		/// </remarks>
		/// <exception cref="InvalidOperationException">When software is not in local control and speed setting is request.</exception>
		public double TargetMotorSpeed
		{
			// The getter reads PresetSpeedValue while the setter writes SpeedSettingValue, so a
			// read returns what the drive reports rather than necessarily the value last assigned.
			get { return ActualDrive.MonitorDriveControl.PresetSpeedValue; }
			set
			{
				// Throws before the drive sees the value when neither Local nor Keypad mode is
				// active; any range check on the speed is left to the drive object.
				CheckUnderLocalControl();
				ActualDrive.MonitorDriveControl.SpeedSettingValue = value;
			}
		}

		#endregion

		#region Events

		public event StateUpdatedEventHandler StateUpdated;
		public event StateEnableUpdatedEventHandler StateEnableUpdated;

		private void RaiseStateUpdated()
		{
			StateUpdated?.Invoke();
		}

		/// <summary>
		/// Drops sender and arguments; listeners only learn that something changed.
		/// </summary>
		private void OnMonitorDataUpdated(object sender, EventArgs e)
		{
			RaiseStateUpdated();
		}
		private void OnMonitorEnabledUpdated(bool isEnable)
		{
			StateEnableUpdated?.Invoke(isEnable);
		}
		#endregion

		#region Private members
		
		/// <summary>
		/// Addresses the caller has asked to monitor. List allows duplicates, so starting the same
		/// address twice stores it twice, and a single StopMonitoringVariable then leaves it listed
		/// while switching IsEnabled off.
		/// </summary>
		private readonly List<byte> monitoredVariableAddresses = new List<byte>();
		
		private void CheckUnderLocalControl()
		{
			if (IsUnderLocalControl == false)
			{
				throw new InvalidOperationException("The drive is not under local control.");
			}
		}

		#region Methods

		#region Public methods
		/// <summary>
		/// Gets the default number of characters to display for a monitored variable.
		/// </summary>
		/// <param name="address">Address of the variable.</param>
		/// <returns>Desired number of characters for display.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If there is no variable with the supplied address.</exception>
		/// <exception cref="InvalidOperationException">If the variable with the supplied address is not being monitored.</exception>
		public int GetDefaultColumnWidth(byte address)
		{
			// Order matters: the address must first exist in Definition and then be monitored, and
			// each failure throws its own exception type.
			CheckVariableWithAddressExists(address);
			CheckVariableBeingMonitored(address);
            // FindVariableWithAddress searches the DriveSupport variables, not Definition, so it
            // throws ApplicationException if the two ever disagree.
            return FindVariableWithAddress(address).DefaultColumnWidth;
		}

        public void Start()
		{
			CheckUnderLocalControl();
			// Start checks nothing beyond local control, unlike Stop, Reverse and Reset.
			ActualDrive.MonitorDriveControl.DriveControlCommand = (int)DriveControlMode.Forward;
		}

		public void Stop()
		{
			CheckUnderLocalControl();
			// Stop is accepted from Running or Standby only; a stopped, tripped or inhibited drive
			// throws.
			if ((CurrentStatus != Status.Running) && (CurrentStatus != Status.Standby))
			{
				throw new InvalidOperationException("The drive is not running or on standby.");
			}
			ActualDrive.MonitorDriveControl.DriveControlCommand = (int)DriveControlMode.Stop;
		}

		public void Reverse()
		{
			CheckUnderLocalControl();
			if (CurrentStatus != Status.Running)
			{
				throw new InvalidOperationException("The drive is not running.");
			}
			// Reverse needs Running; Standby is not enough.
			ActualDrive.MonitorDriveControl.DriveControlCommand = (int)DriveControlMode.Reverse;
		}

		public void Reset()
		{
			CheckUnderLocalControl();
			if (CurrentStatus != Status.Tripped)
			{
				throw new InvalidOperationException("The drive has not tripped.");
			}
			// Reset is accepted only from Tripped.
			ActualDrive.MonitorDriveControl.DriveControlCommand = (int)DriveControlMode.Reset;
		}

		#endregion

		#region Private methods
		private void CheckVariableWithAddressExists(byte address)
		{
			if (Definition.HasVariableWithAddress(address) == false)
			{
				throw new ArgumentOutOfRangeException("A variable with the supplied address does not exist.");
			}
		}

		private void CheckVariableBeingMonitored(byte address)
		{
			if (!monitoredVariableAddresses.Contains(address))
			{
				throw new InvalidOperationException("The variable with the supplied address is not being monitored.");
			}
		}

        /// <summary>
        /// Linear search returning the first variable whose VariableIndex equals the address. The
        /// comparison is int against byte, so an index above 255 never matches.
        /// </summary>
        private MonitorVariable FindVariableWithAddress(byte address)
        {
            MonitorVariable monitorVar = null;
            foreach (MonitorVariable variable in ActualDrive.MonitorVariables)
            {
                if (variable.VariableIndex == address)
                {
                    monitorVar = variable;
                    break;
                }
            }
            if (monitorVar == null)
            {
                throw new ApplicationException("Variablw with address should exist.");
            }
            return monitorVar;
        }
		#endregion
		#endregion

		public void StartMonitoringVariable(byte address)
		{
			CheckVariableWithAddressExists(address);
			monitoredVariableAddresses.Add(address);
			FindVariableWithAddress(address).IsEnabled = true;
		}

		public void StopMonitoringVariable(byte address)
		{
			CheckVariableWithAddressExists(address);
			CheckVariableBeingMonitored(address);
			// List.Remove drops only the first occurrence of the address.
			monitoredVariableAddresses.Remove(address);
			FindVariableWithAddress(address).IsEnabled = false;
		}

		public string GetVariableValue(byte address)
		{
			CheckVariableWithAddressExists(address);
			CheckVariableBeingMonitored(address);
			// DisplayValue arrives as a string from DriveSupport; no formatting is applied here.
			return FindVariableWithAddress(address).DisplayValue;
		}

		public uint GetDefaultNumberOfVariableCharacters(byte address)
		{
			CheckVariableWithAddressExists(address);
			CheckVariableBeingMonitored(address);
            // Same lookup as GetDefaultColumnWidth, cast to uint, so a negative width would wrap
            // to a large number.
            return (uint)FindVariableWithAddress(address).DefaultColumnWidth;
		}

		/// <summary>
		/// Only address 1 is coloured by status: Running is green, Standby orange, and Stopped,
		/// Tripped, Inhibit and Ext24V red. Foldback, Overload and Autotune keep black, as does
		/// every other address. The int parameter is not checked against Definition the way the
		/// byte-based methods are.
		/// </summary>
		public Brush MonitorVariableBrush(int address)
		{
			if (address == 1)
			{
				Brush foreground = Brushes.Black;
				switch (CurrentStatus)
				{
					case Status.Running:
						foreground = Brushes.Green;
						break;

					case Status.Standby:
						foreground = Brushes.Orange;
						break;

					case Status.Stopped:
					case Status.Tripped:
					case Status.Inhibit:
					case Status.Ext24V:
						foreground = Brushes.Red;
						break;
				}
				return foreground;
			}
			return Brushes.Black;
		}

		public void Close()
		{
			// Only switches monitoring off on the DriveSupport drive; the object can still be
			// queried afterwards.
			ActualDrive.IsMonitorEnable = false;
		}

		#endregion
	}
}
