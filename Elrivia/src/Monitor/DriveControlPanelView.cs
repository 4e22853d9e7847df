/*
 * Adapts a Drive into the state a local control panel needs. Boolean properties decide which
 * buttons and inputs are enabled, based on the drive's status, its local-control flag and its
 * monitor flag. The StartSelected, StopSelected and EnterTargetMotorSpeed commands recheck those
 * same properties and throw InvalidOperationException when they are false. The drive's
 * StateUpdated event is forwarded as DriveStateUpdated so a UI can re-read every property.
 * DriveIsStopping is the only panel-side state: StopSelected sets it, and a later start or a state
 * update whose status is not Running clears it.
 */
using System;
using DriveSupport;

namespace Elrivia.Monitor {
    public class DriveControlPanelView
    {
        #region Delegates

        public delegate void DriveStateUpdatedEventHandler();

        #endregion

        #region Events

        public event DriveStateUpdatedEventHandler DriveStateUpdated;

        #endregion

        #region Fields

        private readonly Drive drive;

        #endregion

        #region Constructors and Finalizers

        internal DriveControlPanelView(Drive drive)
        {
            this.drive = drive ?? throw new ArgumentNullException("Null drive supplied.");

            // From here on every drive state change reaches DriveStateUpdated subscribers through
            // ReactToDriveStateUpdated.
            drive.StateUpdated += this.ReactToDriveStateUpdated;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Local control can only be chosen while the drive is in Standby, Inhibit or Tripped with
        /// monitoring enabled, and even then the drive's IsLocalControlAllowed decides. Any other
        /// status, such as Running, gives false.
        /// </summary>
        public bool CanSelectLocalControl {
            get
            {
                if (this.drive.CurrentStatus == Drive.Status.Standby ||
                    this.drive.CurrentStatus == Drive.Status.Inhibit ||
                    this.drive.CurrentStatus == Drive.Status.Tripped) {
                    if (this.drive.IsMonitorEnabled) {
                        return this.drive.IsLocalControlAllowed;
                    }
                }

                return false;
            }
        }

        public bool CanSetLocalControl {
            get
            {
                return drive.IsDriveDigitalInputInUserDefined;
            }
        }

        public bool IsLocalControlSelected {
            get
            {
                return this.drive.IsUnderLocalControl;
            }
            // Only selecting is guarded; clearing local control is passed through in any status.
            set
            {
                if (value && !this.CanSelectLocalControl) {
                    throw new InvalidOperationException("Local control may not be selected.");
                }

                this.drive.IsUnderLocalControl = value;
            }
        }

        public int DigitalInputParam
        {
            get
            {
                return drive.DigitalInputValue;
            }
        }

        public int ActualDigitalInputStatus
        {
            get
            {
                return drive.DigitalInputStatus;
            }
        }

        /// <summary>
        /// Start is offered under local control with monitoring enabled. It is allowed from Standby
        /// or, on a drive that supports bipolar speed, while Running, where it can act as a
        /// reverse.
        /// </summary>
        public bool CanSelectStart {
            get
            {
                return this.drive.IsUnderLocalControl && this.drive.IsMonitorEnabled && (
                    this.drive.CurrentStatus == Drive.Status.Standby ||
                    (this.drive.CurrentStatus == Drive.Status.Running && this.drive.SupportBiPolarSpeed));
            }
        }

        /// <summary>
        /// True while Running on a bipolar drive unless a stop has just been requested. During a
        /// pending stop the start button restarts instead of reversing, as StartSelected shows.
        /// </summary>
        public bool StartButtonReversesMotor {
            get
            {
                return this.drive.CurrentStatus == Drive.Status.Running && this.SupportBiPolarSpeed && !this.DriveIsStopping;
            }
        }

        /// <summary>
        /// Stop stays available in every status other than Standby, Inhibit and Ext24V. That
        /// includes Tripped, where StopSelected turns it into a reset.
        /// </summary>
        public bool CanSelectStop {
            get
            {
                return this.drive.IsUnderLocalControl && this.drive.IsMonitorEnabled && this.drive.CurrentStatus != Drive.Status.Standby &&
                    this.drive.CurrentStatus != Drive.Status.Inhibit && this.drive.CurrentStatus != Drive.Status.Ext24V;
            }
        }

        public bool StopButtonResetsTrip {
            get
            {
                return this.drive.CurrentStatus == Drive.Status.Tripped;
            }
        }

        public bool DriveStartCmdFromOTS
        {
            get
            {
                return drive.DriveStartByOTS;
            }
        }

        /// <summary>
        /// Speed entry needs local control and monitoring. Keypad-speed support lifts the status
        /// check; otherwise only Running and Standby qualify.
        /// </summary>
        public bool CanEnterTargetMotorSpeed {
            get
            {
                return this.drive.IsUnderLocalControl && this.drive.IsMonitorEnabled &&
                    (this.drive.SupportKeypadSpeed || this.drive.CurrentStatus == Drive.Status.Running || this.drive.CurrentStatus == Drive.Status.Standby);
            }
        }

        public bool SupportBiPolarSpeed
        {
            get
            {
                return this.drive.SupportBiPolarSpeed;
            }
        }

        public bool ShowVariablesInPanel
        {
            get
            {
                return drive.ShowVariablesInPanel;
            }
        }

        /// <summary>
        /// Write-only: the value goes straight to the drive and cannot be read back through this
        /// property.
        /// </summary>
        public bool RequestMinSpeed
        {
            set
            {
                drive.RequestMinSpeedFromDrive = value;
            }
        }

        /// <summary>
        /// Set by StopSelected and cleared by StartSelected or by a state update with a non-Running
        /// status. StartSelected and StartButtonReversesMotor read it.
        /// </summary>
        public bool DriveIsStopping { get; set; }
        public bool TargetSpeedGetFocus { get; set; }
        public bool DriveCtrlPanelTargetSpeedGetFocus { get; set; }
        public bool SpeedSliderGetFocus { get; set; }

        public double TargetMotorSpeed
        {
            get
            {
                return this.drive.TargetMotorSpeed;
            }
        }

        public string MotorSpeedUnits
        {
            get
            {
                return this.drive.MotorSpeedUnits;
            }
        }

        public UInt32 MotorSpeedDecimalPlaces
        {
            get
            {
                return this.drive.MotorSpeedDecimalPlace;
            }
        }

        public double MinimumTargetMotorSpeed
        {
            get
            {
                return this.drive.MinimumMotorSpeed;
            }
        }

        public double MaximumTargetMotorSpeed
        {
            get
            {
                return this.drive.MaximumMotorSpeed;
            }
        }

        #endregion

        #region Methods

        private void RaiseDriveStateUpdated()
        {
            this.DriveStateUpdated?.Invoke();
        }

        private void ReactToDriveStateUpdated()
        {
            // Subscribers are notified before DriveIsStopping is cleared, so during the event they
            // still see the flag from the previous stop request.
            this.RaiseDriveStateUpdated();

            // Once the status is anything but Running, the pending stop no longer applies, so the
            // flag is dropped.
            if (this.drive.CurrentStatus != Drive.Status.Running) {
                this.DriveIsStopping = false;
            }
        }

        public void StartSelected()
        {
            if (!this.CanSelectStart) {
                throw new InvalidOperationException("The start button may not be selected.");
            }

            // A start from Standby, or one pressed while DriveIsStopping is set, calls Start. Only
            // a Running, non-stopping bipolar drive is reversed. Example: Running, bipolar,
            // DriveIsStopping true gives Start, not Reverse.
            if (this.drive.CurrentStatus == Drive.Status.Standby || DriveIsStopping) {
                this.drive.Start();
            } else if (this.StartButtonReversesMotor) {
                this.drive.Reverse();
            }
            // Cleared after every branch, since any accepted start cancels the pending stop.
            DriveIsStopping = false;
        }

        public void StopSelected()
        {
            if (!this.CanSelectStop) {
                throw new InvalidOperationException("The stop button may not be selected.");
            }

            // A tripped drive is reset rather than stopped, and DriveIsStopping is left unchanged
            // in that case.
            if (this.StopButtonResetsTrip) {
                this.drive.Reset();
            } else {
                this.drive.Stop();
                this.DriveIsStopping = true;
            }
        }

        public void EnterTargetMotorSpeed(double speed)
        {
            if (!this.CanEnterTargetMotorSpeed) {
                throw new InvalidOperationException("The target motor speed may not be entered.");
            }

            this.drive.TargetMotorSpeed = speed;
        }

        /// <summary>
        /// Reads the same value as TargetMotorSpeed, fetched from the drive at call time.
        /// </summary>
        public double RestoreTargetMotorSpeed()
        {
            return this.drive.TargetMotorSpeed;
        }
        #endregion
    }
}
