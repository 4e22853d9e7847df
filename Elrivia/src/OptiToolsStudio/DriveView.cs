/*
 * Wraps one DriveSupport Drive for the studio UI. The constructor always builds a parameter table
 * view and a description view, but builds the monitor and scope views only when the drive
 * definition has those sections. It subscribes to the drive's events and re-raises them with this
 * view as the sender, or passes their arguments straight through. Selecting the view while the
 * drive is online in Parameter mode uploads any parameters still needed. Turning the monitor off
 * can take the drive out of manual mode, after asking the user first when a digital input could
 * restart it.
 */
namespace Elrivia.OptiToolsStudio
{
    using System;
    using System.Linq;
    using DriveSupport;
    using Elrivia.OptiToolsStudio.Resources.StringResources;
    using Elrivia.Parameters;
    using Elrivia.Scope;

    public class DriveView
    {
        private bool isSelected;
        private ViewMode mode;
        private bool monitorIsEnabled;
        /// <summary>
        /// Starts true, and the constructor sets it false when the definition has no monitor
        /// section; MonitorVisible also needs the view to be in Monitor mode.
        /// </summary>
        private bool monitorIsVisible = true;

        internal string ScopeFileName
        {
            get;
            set;
        } = "";

        internal DriveView(global::DriveSupport.Drive drive)
        {
            this.Drive = drive;

            this.ParameterTable = new ParameterTableView(drive);
            this.Description = new DriveDescriptionView(drive);
            // Monitor is created only here, so without a monitor definition it stays null and
            // MonitorVisible is always false.
            if (drive.Definition.monitor != null)
            {
                this.Monitor = new Elrivia.Monitor.DriveView(new Elrivia.Monitor.Drive(drive));
            }
            else
            {
                this.monitorIsVisible = false;
            }

            // ScopeViews stays null when the definition has no scope section, so callers must
            // check it before use.
            if (drive.Definition.scope != null)
            {
                this.ScopeViews = new ScopeViews(drive);
            }

            drive.OnlineStateChanged += this.OnOnlineStateChanged;
            drive.UserParamStateChanged += this.OnUserParamStateChanged;
            drive.ConnectionStateChanged += this.OnConnectionStateChanged;
            drive.DriveCommsLossChanged += this.OnDriveCommsLossChanged;
            drive.Ex24VModeChanged += this.OnDriveEx24VModeChanged;
            drive.TriggerDataValidChanged += this.OnDriveTriggerDataValidChanged;
            // Group changes in the table start or stop the parameter timer and can trigger a group
            // 0 upload, through OnSelectedGroupChanged.
            this.ParameterTable.SelectedGroupChanged +=
                this.OnSelectedGroupChanged;
        }

        internal ViewMode Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                // Unlike IsSelected, this setter has no equality check, so assigning the current
                // mode still raises the change events.
                this.mode = value;
                this.RaiseModeChanged();
            }
        }

        internal static IProgressFeedback ProgressIndicator
        {
            get;
            set;
        }

        internal global::DriveSupport.Drive Drive
        {
            get;
        }

        internal ParameterTableView ParameterTable
        {
            get;
        }

        internal DriveDescriptionView Description
        {
            get;
        }

        private bool MonitorIsVisible
        {
            get
            {
                return this.monitorIsVisible;
            }

            set
            {
                // Hiding the monitor closes its drive and drops the view. Only the constructor
                // creates Monitor, so after this it stays null even if visibility is set true
                // again.
                this.monitorIsVisible = value;

                if (!this.monitorIsVisible && this.Monitor != null)
                {
                    this.Monitor.Drive.Close();
                    this.Monitor = null;
                }

                this.RaiseMonitorVisibilityChanged();
            }
        }

        internal bool MonitorEnabled
        {
            get
            {
                return this.monitorIsEnabled;
            }

            set
            {
                this.monitorIsEnabled = value;
                // The flag is copied to the drive before the checks below, so they see the new
                // value.
                this.Drive.IsMonitorEnable = this.monitorIsEnabled;

                // Runs only when disabling, while DriveCurrentStatus is 0 and
                // DrivePreviousControlMode is not negative; otherwise only the visibility event
                // below fires.
                if (!this.Drive.IsMonitorEnable &&
                    this.Drive.MonitorDriveControl.DriveCurrentStatus == 0 &&
                    this.Drive.MonitorDriveControl.DrivePreviousControlMode >= 0)
                {
                    bool checkUserConfirntionAdvice = false;

                    // Check to see if the Ex24vMode digital inputs are enabled/high
                    // if enabled then the drive might automatically go back into RUN mode
                    // so ask the user for confirmation
                    if (this.Drive.MonitorDriveControl.DigitalInputParam >= 11 &&
                        this.Drive.MonitorDriveControl.DigitalInputParam <= 20 &&
                        (this.Drive.MonitorDriveControl.ActualDigitalInput & 0x03) != 0)
                    {
                        checkUserConfirntionAdvice = true;
                    }
                    // Check to see if local digital input is enabled/high
                    else if (this.Drive.MonitorDriveControl.DigitalInputParam != 0 &&
                        (this.Drive.MonitorDriveControl.ActualDigitalInput & 0x01) != 0)
                    {
                        checkUserConfirntionAdvice = true;
                    }

                    if (checkUserConfirntionAdvice)
                    {
                        // If the user answers No, DriveInManualMode and the drive state are left
                        // unchanged.
                        if (MainWindow.ShowQuestionMessage(
                            Elrivia.OptiToolsStudio.Resources.StringResources.Strings.DriveMayRunBeforeDisableLocalCtrl,
                            "", global::DriveSupport.Notification.NotificationButtons.YesNo) == System.Windows.MessageBoxResult.Yes)
                        {
                            this.Drive.MonitorDriveControl.DriveInManualMode = false;
                            this.Drive.V7RECRLMD();
                        }
                    }
                    else
                    {
                        this.Drive.MonitorDriveControl.DriveInManualMode = false;
                        this.Drive.V7RECRLMD();
                    }
                }
                // Raised in every case, including when the user declined above.
                this.RaiseMonitorVisibilityChanged();
            }
        }

        public bool MonitorVisible
        {
            get
            {
                return this.MonitorIsVisible && this.Mode == ViewMode.Monitor;
            }
        }

        public delegate void ConnectionStateChangedEventHandler(DriveView drive, bool isConnected);

        public delegate void CopyRequestEventHandler(DriveView driveView);

        public delegate void FactoryDefRequestEventHandler(DriveView driveView);

        public delegate void ModeChangedEventHandler();

        public delegate void MonitorVisibilityChangedEventHandler();

        public delegate void OnlineStateChangedEventHandler(DriveView drive, bool isOnline);

        public delegate void RemoveRequestEventHandler(DriveView driveView);

        public delegate void SelectionStateChangedEventHandler(DriveView drive, bool isSelected);

        public delegate void UserDefRequestEventHandler(DriveView driveView);

        public event RemoveRequestEventHandler RemoveRequest;

        public event CopyRequestEventHandler CopyParamRequest;

        public event FactoryDefRequestEventHandler FactoryDefaultParamRequest;

        public event UserDefRequestEventHandler UserDefaultParamRequest;

        public event SelectionStateChangedEventHandler SelectionStateChanged;

        public event OnlineStateChangedEventHandler OnlineStateChanged;

        public event OnUserParamStateChangedEventHandler OnUserParameterChanged;

        public event ConnectionStateChangedEventHandler ConnectionStateChanged;

        public event DriveCommsLossHandler DriveCommsLossChanged;

        public event DriveEx24VModeChangedHandler DriveEx24VModeChanged;

        public event DriveTriggerDataValidChangeHandler DriveTriggerDataValidChanged;

        public event ModeChangedEventHandler ModeChanged;

        public event MonitorVisibilityChangedEventHandler MonitorVisibilityChanged;

        internal Elrivia.Monitor.DriveView Monitor
        {
            get;
            private set;
        }

        internal ScopeViews ScopeViews
        {
            get;
        }

        internal DriveDataSource DataSource
        {
            get
            {
                return this.Drive.DriveDataSource;
            }
        }

        internal bool IsConnected
        {
            get
            {
                return this.Drive.IsConnected;
            }

            set
            {
                this.Drive.IsConnected = value;
                // The event reports the value read back from the drive, not the value that was
                // assigned.
                this.ConnectionStateChanged?.Invoke(this, this.IsConnected);
            }
        }

        internal bool IsOnline
        {
            get
            {
                return this.Drive.IsOnline;
            }
        }

        internal bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (value == this.isSelected)
                {
                    // Skip invoking the SelectionStateChanged handler if the new value is the same as the existing value
                    return;
                }

                // The field is set before the upload, so if the upload fails the view stays
                // selected and the event below still fires.
                this.isSelected = value;
                // If the new value is TRUE and the drive is online
                // upload the parameters from the drive.
                if (this.isSelected && this.IsOnline && this.Mode == ViewMode.Parameter &&
                    this.ParameterTable.UploadAllParametersNeeded())
                {
                    string errorMessage;
                    if (this.ParameterTable.SetupCommunication(out errorMessage))
                    {
                        // The PLC user, group 0 and user parameter uploads run only when the group
                        // 1 to 9 step returns true.
                        if (this.ParameterTable.UploadGroups1To9IfRequired())
                        {
                            this.ParameterTable.UploadPLCUserParametersIfRequired();
                            this.ParameterTable.UploadGroup0IfRequired();
                            this.ParameterTable.UploadUserParametersIfRequired();
                        }

                        // The link opened for the upload is closed here unless real-time
                        // communication is running, so an active real-time session is not cut off.
                        if (!this.Drive.IsRealtimeCommsOngoing)
                        {
                            this.Drive.DriveSupport.CloseCommunication();
                        }
                    }
                    else
                    {
                        // When setup fails, the error is shown and no upload or close happens.
                        MainWindow.ShowErrorMessage(errorMessage);
                    }
                }

                this.SelectionStateChanged?.Invoke(this, this.isSelected);
            }
        }

        private void RaiseModeChanged()
        {
            // With no ModeChanged subscriber this returns early, so MonitorVisibilityChanged is
            // not raised for a mode change either.
            if (this.ModeChanged == null)
            {
                return;
            }

            this.ModeChanged.Invoke();
            this.RaiseMonitorVisibilityChanged();
        }

        private void RaiseMonitorVisibilityChanged()
        {
            this.MonitorVisibilityChanged?.Invoke();
        }

        internal bool MonitorStartCmdFromOts()
        {
            return this.Drive.MonitorDriveControl.DriveStartRequest;
        }

        private void OnSelectedGroupChanged(ParameterTableView parameterTable, int group)
        {
            // Group 0 is uploaded when it is selected, but only while this view is selected and
            // online.
            if (group == 0)
            {
                if (this.isSelected && this.IsOnline)
                {
                    parameterTable.UploadGroup0IfRequired();
                }
            }

            // Set for every group change, so any group other than 0 clears it.
            this.Drive.DriveSupport.IsGroup0Selected = (group == 0);

            // The parameter timer runs only while the drive is connected and is stopped on each
            // group change otherwise.
            if (this.IsConnected)
            {
                this.Drive.DriveSupport.StartParameterTimer();
            }
            else
            {
                this.Drive.DriveSupport.StopParameterTimer();
            }

            // CurrentGroupIndex is updated only while the real-time timer exists, so without it
            // the drive keeps the previous index.
            if (this.Drive.DriveSupport.realTimeTimer != null)
            {
                this.Drive.CurrentGroupIndex = group;
            }
        }

        internal void RequestRemoval()
        {
            this.RemoveRequest?.Invoke(this);
        }

        internal void RequestCopyParam()
        {
            this.CopyParamRequest?.Invoke(this);
        }

        internal void RequestFactoryDefaultParam()
        {
            this.FactoryDefaultParamRequest?.Invoke(this);
        }

        internal void RequestUserDefaultParam()
        {
            this.UserDefaultParamRequest?.Invoke(this);
        }

        /// <summary>
        /// These forwarding handlers swap the Drive sender for this view, or pass the arguments
        /// unchanged when the drive event has no sender.
        /// </summary>
        private void OnConnectionStateChanged(global::DriveSupport.Drive sender, bool isConnected)
        {
            this.ConnectionStateChanged?.Invoke(this, isConnected);
        }

        private void OnOnlineStateChanged(global::DriveSupport.Drive sender, bool isOnline)
        {
            this.OnlineStateChanged?.Invoke(this, isOnline);
        }

        private void OnDriveCommsLossChanged(bool isOngoing)
        {
            this.DriveCommsLossChanged?.Invoke(isOngoing);
        }

        private void OnDriveEx24VModeChanged(global::DriveSupport.Drive drive)
        {
            this.DriveEx24VModeChanged?.Invoke(this);
        }

        private void OnDriveTriggerDataValidChanged(Boolean hasData, Boolean hasSetting)
        {
            this.DriveTriggerDataValidChanged?.Invoke(hasData, hasSetting);
        }

        private void OnUserParamStateChanged(global::DriveSupport.Drive sender, bool isFinished)
        {
            this.OnUserParameterChanged?.Invoke(this, isFinished);
        }
    }
}
