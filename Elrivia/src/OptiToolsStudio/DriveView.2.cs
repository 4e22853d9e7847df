/*
 * Wraps one drive for the studio UI. The constructor builds a parameter table, a description view,
 * and, when the drive definition has them, monitor and scope views. It then subscribes to the
 * drive's events and re-raises them as this class's own events, so listeners receive a DriveView
 * rather than the drive. Selection, mode and monitor settings are held here and, where needed,
 * pushed to the drive. Becoming selected while online in Parameter mode can start parameter
 * uploads over a communication session that is opened and then closed again.
 */
using Elrivia.Scope;
using System.Windows;
using DriveSupport;
using Drive = DriveSupport.Drive;

namespace Elrivia.OptiToolsStudio
{
	public class DriveView
	{
		private bool isSelected;
		private ViewMode mode;
		private bool monitorIsEnabled;
		/// <summary>
		/// Starts true and is cleared in the constructor when the drive definition has no monitor
		/// section, so MonitorVisible is false for such drives.
		/// </summary>
		private bool monitorIsVisible = true;

		#region Constructors

		/// <summary>
		/// Monitor is created only when Definition.monitor is present and ScopeViews only when
		/// Definition.scope is present, so either may stay null. Handlers are attached last, after
		/// every child view exists.
		/// </summary>
		internal DriveView(Drive drive)
		{
			Drive = drive;
            ParameterTable = new Parameters.ParameterTableView(drive);
            Description = new DriveDescriptionView(drive);

		    if (drive.Definition.monitor != null)
		    {
                Monitor = new Monitor.DriveView(new Monitor.Drive(drive));
            }
		    else
		    {
		        monitorIsVisible = false;
            }

		    if (drive.Definition.scope != null)
		    {
		        ScopeViews = new ScopeViews(drive);
		    }

            // register event handlers.
		    drive.OnlineStateChanged += OnOnlineStateChanged;
		    drive.UserParamStateChanged += OnUserParamStateChanged;
			drive.ConnectionStateChanged += OnConnectionStateChanged;
			drive.DriveCommsLossChanged += OnDriveCommsLossChanged;
            drive.Ex24VModeChanged += OnDriveEx24VModeChanged;
		    drive.TriggerDataValidChanged += OnDriveTriggerDataValidChanged;
            ParameterTable.SelectedGroupChanged += OnSelectedGroupChanged;
        }
        #endregion
        #region Internal Properties
        /// <summary>
        /// The setter raises its notifications even when the value is unchanged, because
        /// MonitorVisible is derived from Mode and listeners re-read it.
        /// </summary>
        internal ViewMode Mode
		{
			get { return mode; }
			set
			{
				mode = value;
				RaiseModeChanged();
			}
		}

		/// <summary>
		/// Static, so one indicator is shared by every DriveView rather than held per drive.
		/// </summary>
		internal static IProgressFeedback ProgressIndicator { get; set; }

	    internal Drive Drive { get; }

	    internal Parameters.ParameterTableView ParameterTable { get; }

	    internal DriveDescriptionView Description { get; }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        internal string ScopeFileName { get; set; } = "";

        /// <summary>
        /// Setting false closes the monitor's drive and sets Monitor to null. Setting true again
        /// does not recreate Monitor, since it is only built in the constructor.
        /// </summary>
        bool MonitorIsVisible
		{
			get
			{
				return monitorIsVisible;
			}
			set
			{
				monitorIsVisible = value;

                if (!monitorIsVisible && Monitor != null)
                {
                    Monitor.Drive.Close();
                    Monitor = null;
                }

				RaiseMonitorVisibilityChanged();
			}
		}

		/// <summary>
		/// The flag is written through to Drive.IsMonitorEnable. Disabling may also take the drive
		/// out of manual mode, possibly after asking the user. Visibility listeners are notified in
		/// every case.
		/// </summary>
		internal bool MonitorEnabled
		{
			get
			{
				return monitorIsEnabled;
			}
			set
			{
				monitorIsEnabled = value;
			    Drive.IsMonitorEnable = monitorIsEnabled;
			    if (!Drive.IsMonitorEnable)
			    {
			        // The exit from manual mode is considered only when DriveCurrentStatus is 0
			        // and DrivePreviousControlMode is non-negative. Otherwise disabling just
			        // updates the flag.
			        if (Drive.MonitorDriveControl.DriveCurrentStatus == 0 &&
			            Drive.MonitorDriveControl.DrivePreviousControlMode >= 0)
			        {
	                    // A warning is needed when DigitalInputParam is 11 to 20 and either of the
	                    // two low bits of ActualDigitalInput is set. It is also needed when
	                    // DigitalInputParam is any other nonzero value and bit 0 is set. For
	                    // example, param 15 with input 2 warns, while param 5 with input 2 does
	                    // not, because 2 & 1 is 0.
	                    bool warningRequired = false;
			            if (Drive.MonitorDriveControl.DigitalInputParam >= 11 &&
			                Drive.MonitorDriveControl.DigitalInputParam <= 20 &&
                            (Drive.MonitorDriveControl.ActualDigitalInput & 3) != 0)
                        {
                            warningRequired = true;
			            }
			            else if (Drive.MonitorDriveControl.DigitalInputParam != 0 &&
                            (Drive.MonitorDriveControl.ActualDigitalInput & 0x01) != 0)
                        {
                            warningRequired = true;
                        }

			            if (warningRequired)
			            {
			                // Ask the user if they are ok
			                bool retVal = (MainWindow.ShowQuestionMessage(Resources.StringResources.Strings.DriveMayRunBeforeDisableLocalCtrl, "") ==
			                               MessageBoxResult.Yes);
			                // If the user declines, DriveInManualMode and V7RECRLMD are left
			                // untouched, although IsMonitorEnable has already been set to false
			                // above.
			                if (retVal)
			                {
			                    Drive.MonitorDriveControl.DriveInManualMode = false;

			                    Drive.V7RECRLMD();
			                }
			            }
			            else
			            {
			                // With no warning needed, manual mode is left without asking the user.
			                Drive.MonitorDriveControl.DriveInManualMode = false;

			                Drive.V7RECRLMD();
			            }
                    }
                }

				// Raised whether or not the manual-mode branch ran.
				RaiseMonitorVisibilityChanged();
			}
		}

		/// <summary>
		/// True only when monitor visibility is on and Mode is Monitor, so a mode change alone can
		/// flip it.
		/// </summary>
		public bool MonitorVisible => MonitorIsVisible && Mode == ViewMode.Monitor;

	    internal Monitor.DriveView Monitor { get; private set; }

	    internal ScopeViews ScopeViews { get; }

	    internal DriveDataSource DataSource => Drive.DriveDataSource;

	    /// <summary>
	    /// The setter writes through to the drive and raises ConnectionStateChanged with the value
	    /// read back from the drive.
	    /// </summary>
	    internal bool IsConnected
		{
			get
			{
				return Drive.IsConnected;
			}
			set
			{
				Drive.IsConnected = value;
				ConnectionStateChanged?.Invoke(this, IsConnected);
			}
		}

		internal bool IsOnline => Drive.IsOnline;

	    internal bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				// Repeated values are ignored, so uploads and SelectionStateChanged run only on a
				// real change.
				if (value == isSelected)
					return;

				isSelected = value;

				// handle online entry
				if ((isSelected) && (IsOnline) && (Mode == ViewMode.Parameter) && (ParameterTable.UploadAllParametersNeeded()))
				{
					string errorMessage;
					if (ParameterTable.SetupCommunication(out errorMessage))
					{
						if (ParameterTable.UploadGroups1To9IfRequired())
						{
							ParameterTable.UploadPLCUserParametersIfRequired();
							ParameterTable.UploadGroup0IfRequired();
						    ParameterTable.UploadUserParametersIfRequired();
						}
						// Closed only when setup succeeded. A failed setup shows its message, and
						// no uploads are made.
						Drive.DriveSupport.CloseCommunication();
					}
					else
					{
						MainWindow.ShowErrorMessage(errorMessage, "");
					}
				}

				SelectionStateChanged?.Invoke(this, isSelected);
			}
		}

		#endregion

		#region internal events
		public delegate void RemoveRequestEventHandler(DriveView driveView);
		public delegate void CopyRequestEventHandler(DriveView driveView);
		public delegate void FactoryDefRequestEventHandler(DriveView driveView);
		public delegate void UserDefRequestEventHandler(DriveView driveView);
		public delegate void SelectionStateChangedEventHandler(DriveView drive, bool isSelected);
		public delegate void OnlineStateChangedEventHandler(DriveView drive, bool isOnline);
		public delegate void ConnectionStateChangedEventHandler(DriveView drive, bool isConnected);
		public delegate void ModeChangedEventHandler();
	    public delegate void MonitorVisibilityChangedEventHandler();

	    #endregion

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

	    #region private methods
	    /// <summary>
	    /// With no ModeChanged subscribers this returns at once, and MonitorVisibilityChanged is
	    /// not raised here. Otherwise the mode listeners run first and visibility listeners second.
	    /// </summary>
	    private void RaiseModeChanged()
		{
		    if (ModeChanged == null)
		        return;

			ModeChanged();

		    RaiseMonitorVisibilityChanged();
		}

	    private void RaiseMonitorVisibilityChanged()
	    {
	        MonitorVisibilityChanged?.Invoke();
	    }


        /// <summary>
        /// Reads the drive's start request flag without changing it.
        /// </summary>
        internal bool MonitorStartCmdFromOts()
	    {
	        return Drive.MonitorDriveControl.DriveStartRequest;
        }

        /// <summary>
        /// Group 0 is uploaded here only if this view is selected and online. The group-0 flag,
        /// however, is updated on every group change.
        /// </summary>
        private void OnSelectedGroupChanged(Parameters.ParameterTableView parameterTable, int group)
		{
            if ((group == 0) && (isSelected) && (IsOnline))
			{
                parameterTable.UploadGroup0IfRequired();
            }

			// flag group zero selection and run the parameter timer while connected
			Drive.DriveSupport.IsGroup0Selected = (group == 0);
			// The parameter timer runs while connected and is stopped otherwise, so each group
			// change re-syncs the timer with the connection state.
			if (IsConnected)
			{
				Drive.DriveSupport.StartParameterTimer();
			}
			else
			{
				Drive.DriveSupport.StopParameterTimer();
			}

		    // also update monitor group if required
		    if (Drive.DriveSupport.realTimeTimer != null)
		    {
		        // The drive's current group index follows the table only while a realTimeTimer
		        // exists.
		        Drive.CurrentGroupIndex = group;
		    }
		}

        /// <summary>
        /// The request methods only raise events carrying this view. With no subscriber, each call
        /// does nothing.
        /// </summary>
        internal void RequestRemoval()
		{
            RemoveRequest?.Invoke(this);
		}

        internal void RequestCopyParam()
		{
            CopyParamRequest?.Invoke(this);
		}

        internal void RequestFactoryDefaultParam()
		{
            FactoryDefaultParamRequest?.Invoke(this);
		}

        internal void RequestUserDefaultParam()
		{
            UserDefaultParamRequest?.Invoke(this);
		}

        #endregion
        #region drive event handling

        /// <summary>
        /// Each drive handler re-raises its event with this view as sender when the event carries
        /// one. Comms-loss and trigger-data events pass their values only.
        /// </summary>
        void OnConnectionStateChanged(DriveSupport.Drive sender, bool isConnected)
		{
            ConnectionStateChanged?.Invoke(this, isConnected);
		}

        void OnOnlineStateChanged(DriveSupport.Drive sender, bool isOnline)
		{
            OnlineStateChanged?.Invoke(this, isOnline);
        }

		void OnDriveCommsLossChanged(bool isOngoing)
		{
		    DriveCommsLossChanged?.Invoke(isOngoing);
		}

        void OnDriveEx24VModeChanged(DriveSupport.Drive drive)
        {
            DriveEx24VModeChanged?.Invoke(this);            
        }

	    void OnDriveTriggerDataValidChanged(bool hasData, bool hasSetting)
	    {
	        DriveTriggerDataValidChanged?.Invoke(hasData, hasSetting);
	    }

        void OnUserParamStateChanged(DriveSupport.Drive sender, bool isFinished)
		{
            OnUserParameterChanged?.Invoke(this, isFinished); 
		}
        #endregion // Drive event handling

    }
}
