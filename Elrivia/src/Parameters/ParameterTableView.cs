/*
 * Presents a drive's parameters as view objects for a table and carries out the file and
 * communication actions on them. The view keeps the selected group name and two lists.
 * parameterViews covers the selected group and is rebuilt whenever SelectedGroup is set.
 * allParameterViews covers every group and is rebuilt when the drive reports a visibility change.
 * The upload, download and save helpers clear and enable the shared static ProgressIndicator while
 * they talk to the drive and disable it afterwards, so it must be assigned before any of them
 * runs.
 */
namespace Elrivia.Parameters
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using DriveSupport;
	using static DriveSupport.Notification;
	using Elrivia.Utilities;
    using Elrivia.OptiToolsStudio;
    using StringResources = Elrivia.OptiToolsStudio.Resources.StringResources;


    public class ParameterTableView
	{
		#region Definitions

		/// <summary>
		/// The online values 1 and 2 are the indexes the drive takes.
		/// </summary>
		public enum DriveDefault : int
		{
			FactoryDefaultOffline = 0,
			FactoryDefaultOnline = 1,
			/// <summary>
			/// The offline values 0 and 3 never reach the drive; UserDefaultOffline is 3 rather
			/// than 2, so the numbers don't pair up by kind.
			/// </summary>
			UserDefaultOffline = 3,
			UserDefaultOnline = 2
		}

		/// <summary>
		/// The int is the index Drive.GetGroupIndex gives for the newly selected name.
		/// </summary>
		public delegate void SelectedGroupChangedEventHandler(ParameterTableView parameterTable, int group);

		public delegate void GroupsChangedEventHandler(ParameterTableView parameterTable);

		#endregion

		#region Construction and destruction

		public ParameterTableView(Drive drive)
		{
			Drive = drive;
			SourceFileName = "";
			// The field is set directly, so the constructor raises no SelectedGroupChanged.
			selectedGroupName = drive.DefaultGroupName;

			PopulateGroupParameterViews(drive.GetGroupParameters(selectedGroupName));
			PopulateAllParameterViews();

			// From here on, visibility changes rebuild allParameterViews and may move the
			// selection; see OnGroupVisibilityChanged.
			drive.GroupVisibilityChanged += OnGroupVisibilityChanged;
		}

		#endregion

		#region Public members

		/// <summary>
		/// Static and shared by every instance; it is not assigned in this class, and the
		/// communication methods dereference it without a null check.
		/// </summary>
		public static IProgressFeedback ProgressIndicator { get; set; }

		public Drive Drive { get; }

		public bool IsConnected => Drive.IsConnected;

        public string SourceFileName { get; set; }

		/// <summary>
		/// Set true by any ParameterDataChanged from the selected group's parameters; nothing here
		/// clears it, so callers must reset it through the setter.
		/// </summary>
		public bool ParameterHasChanged { get; set; }

		public string DefaultFilename => Drive.DefaultFilename;

		public IEnumerable<string> Groups => Drive.GetGroups();

        public string DefaultGroup => Drive.DefaultGroupName;

        public string SelectedGroup
		{
			get { return selectedGroupName; }
			set
			{
				// The name is not checked. The views are rebuilt before SelectedGroupChanged
				// fires, so handlers see the new list.
				selectedGroupName = value;
				PopulateGroupParameterViews(Drive.GetGroupParameters(selectedGroupName));
				SelectedGroupChanged?.Invoke(this, Drive.GetGroupIndex(selectedGroupName));
			}
		}

		public IEnumerable<ParameterView> SelectedParameters => parameterViews;

        public IEnumerable<ParameterView> AllParameters => allParameterViews;

        public string SelectedParametersAsText => Drive.S0PMSDFET();

        /// <summary>
        /// DisplayIds, DisplayDescriptions and DisplayValues are constant true; the other Display
        /// flags depend on the selected group or the connection.
        /// </summary>
        public bool DisplayIds => true;

        public bool DisplayDescriptions => true;

        public bool DisplayValues => true;

        public bool DisplayRanges => Drive.GroupSupportsRangeColumn(SelectedGroup);

        public bool DisplayDefaults => Drive.GroupSupportsDefaultColumn(SelectedGroup);

        public bool DisplayUserDefaults => Drive.GroupSupportsUserDefaultColumn(SelectedGroup);

        /// <summary>
        /// Tests only the first paramSet entry for visibility support, whatever group is selected.
        /// </summary>
        public bool DisplayVisibilityFlags => (Drive.Definition.paramSet[0].supportsVisible && Drive.GroupSupportsVisibleColumn(SelectedGroup));

        /// <summary>
        /// Visibility flags can be edited only while disconnected.
        /// </summary>
        public bool DisplayVisibilityEnableFlags => (!Drive.IsConnected && Drive.CheckVisibleSetEnable());

        public bool DisplayUpdateFlags => Drive.GroupSupportsUpdateColumn(SelectedGroup) && Drive.IsConnected;

        public event SelectedGroupChangedEventHandler SelectedGroupChanged;

        public event GroupsChangedEventHandler GroupsChanged;

        /// <summary>
        /// The offline values never touch the drive, so restoreSucceded stays true. Online values 1
        /// and 2 are passed to the drive as plain ints, and a false result skips both refreshes.
        /// </summary>
        public void RestoreDefaults(DriveDefault index, bool restoreAddress)
		{
			bool restoreSucceded = true;
			int address = Drive.Address;
			if (index == DriveDefault.FactoryDefaultOnline || index == DriveDefault.UserDefaultOnline)
			{
				// Example: UserDefaultOnline passes 2 with the saved address. If that returns
				// false, neither refresh below runs, but the address is still restored when asked.
				restoreSucceded = Drive.B0STDTDM2DE(address, (int)index);
			}
			if (restoreSucceded && (index == DriveDefault.FactoryDefaultOffline || index == DriveDefault.FactoryDefaultOnline))
			{
				Drive.V0REDTS();
			}
			else if (restoreSucceded && (index == DriveDefault.UserDefaultOffline || index == DriveDefault.UserDefaultOnline))
			{
				Drive.V0RSURDFS();
			}
			if (restoreAddress)
			{
				// Writes back the address read before the restore, undoing any change made to
				// Drive.Address in between.
				Drive.Address = address;
			}
		}

		public void ControlUserDefaultParameter(int index)
		{
            if (Drive.B0UEUDTCL(Drive.Address, index, out string errorMessage) == false)
			{
				MainWindow.ShowErrorMessage(errorMessage);
			}
            else
			{
				// Index 1 reports the clear message and any other index the set message; failures
				// are shown to the user, not thrown.
				if (index == 1)
				{
					MainWindow.ShowInformationMessage(StringResources.Strings.parameterClearUserParameterSuccess);
				}
				else
				{
					MainWindow.ShowInformationMessage(StringResources.Strings.parameterSetUserParameterSuccess);
				}
			}
		}

		public void Load(string fileName)
		{
			// Drive passes itself as the last argument; a false result becomes
			// ParameterFileAccessException carrying the library's description.
			if (!Drive.DriveSupport.B32LDPASTFMFE(fileName, out string errorDescription, Drive))
			{
				throw new ParameterFileAccessException(errorDescription);
			}
		}

        public void Save(string fileName)
        {
            string errorDescription;
            // The read is offered only when Drive.B0RDGPZR is false, the data source is Offline,
            // and the user answers Yes; otherwise the file is written straight away.
            if (Drive.B0RDGPZR == false && 
                Drive.DriveDataSource == DriveDataSource.Offline && 
                MessageBoxResult.Yes == MainWindow.ShowQuestionMessage(StringResources.Strings.parameterTableViewLoadGroup0BeforeSave))
            {
                int tryCount = 0;
                ProgressIndicator.Message = "";
                ProgressIndicator.IsEnabled = true;
                // If setup fails, the error is shown and the save still goes ahead with the data
                // already held.
                if (Drive.DriveSupport.SetupCommunication(ProgressIndicator, out errorDescription))
                {
                    var comms = Drive.GetNewComms();
                    // At most two attempts. The first failure makes tryCount 1 and loops; the
                    // second makes it 2, shows the error and breaks. The save below runs in both
                    // cases.
                    while (Drive.B0RPMGZRFDV(Drive.Address, ProgressIndicator, comms) == false)
                    {
                        ++tryCount;
                        if (tryCount > 1)
                        {
                            MainWindow.ShowErrorMessage(StringResources.Strings.parameterTableGroup0ErrorText);
                            break;
                        }
                    }
                    comms.Close();
                    Drive.DriveSupport.CloseCommunication();
                }
                else
                {
                    MainWindow.ShowErrorMessage(errorDescription);
                }
                ProgressIndicator.IsEnabled = false;
            }
            // Runs whether or not the read above was offered or succeeded.
            if (!Drive.B0SAPASET(fileName, out errorDescription))
            {
                throw new ParameterFileAccessException(errorDescription);
            }
        }

        /// <summary>
        /// Same optional pre-read as Save; only the final writer differs.
        /// </summary>
        public void SaveAsText(string fileName)
        {
            string errorDescription;
            if (Drive.B0RDGPZR == false &&
                Drive.DriveDataSource == DriveDataSource.Offline &&
                MessageBoxResult.Yes == MainWindow.ShowQuestionMessage(StringResources.Strings.parameterTableViewLoadGroup0BeforeSave))
            {
                int tryCount = 0;
                ProgressIndicator.Message = "";
                ProgressIndicator.IsEnabled = true;
                if (Drive.DriveSupport.SetupCommunication(ProgressIndicator, out errorDescription))
                {
                    var comms = Drive.GetNewComms();
                    while (Drive.B0RPMGZRFDV(Drive.Address, ProgressIndicator, comms) == false)
                    {
                        ++tryCount;
                        if (tryCount > 1)
                        {
                            MainWindow.ShowErrorMessage(StringResources.Strings.parameterTableGroup0ErrorText);
                            break;
                        }
                    }
                    comms.Close();
                    Drive.DriveSupport.CloseCommunication();
                }
                else
                {
                    MainWindow.ShowErrorMessage(errorDescription);
                }
                ProgressIndicator.IsEnabled = false;
            }
            if (!Drive.B0EPTPRS2FE(fileName, out errorDescription))
            {
                throw new ParameterFileAccessException(errorDescription);
            }
        }

		public bool DownloadToDrive(int driveAddress)
		{
			// With no COM port this returns a plain false, with no message and the indicator
			// untouched.
			if (!Drive.DriveSupport.IsCOMportSet)
			{
				return false;
			}
			ProgressIndicator.IsEnabled = true;
			bool success = Drive.DriveSupport.SetupCommunication(ProgressIndicator, out string errorDescription);
			if (!success)
			{
				// On setup failure only the indicator is reset; CloseCommunication is not called.
				ProgressIndicator.IsEnabled = false;
				return false;
			}
			// Cleared after setup, so messages written during setup are replaced by the write's
			// own.
			ProgressIndicator.Message = "";
			success = Drive.B0WEPASTDE(ProgressIndicator, driveAddress);
			ProgressIndicator.IsEnabled = false;
			Drive.DriveSupport.CloseCommunication();
			return success;
		}

		public bool UploadFromDrive()
		{
			// Unlike the other upload helpers, this throws when offline instead of returning
			// false.
			if (!Drive.IsOnline)
			{
				throw new ApplicationException("Drive must be online");
			}
			if (!Drive.DriveSupport.IsCOMportSet)
			{
				return false;
			}
			ProgressIndicator.Message = "";
			ProgressIndicator.IsEnabled = true;
			// Uses Drive.GetNewComms rather than DriveSupport.SetupCommunication, and closes only
			// this comms object at the end.
			var comms = Drive.GetNewComms();			
			// Call the trigger bulk param read first. This means that when we read the parameters
			// in the parameter table dataset, we only need to send a single command (page request) for
			// the bulk params each time.
			bool bulkParam0Triggered = Drive.TriggerBulkParamGroup0Read(Drive.Address, comms);
			bool success = Drive.ReadParameterListFromDrive(Drive.Address, ProgressIndicator, comms);
			if (Drive.SupportsPlcParam && success)
			{
				// Its result is ignored, so a failed PLC read does not change success.
				Drive.B0RUPPMSFD(Drive.Address, ProgressIndicator, comms);
			}
			if (success)
			{
				// B0RPMGZRFDV runs when the bulk trigger fails or when a triggered bulk read
				// returns false.
				if (bulkParam0Triggered)
				{
					success = Drive.ReadBulkParamGroup0FromDrive(Drive.Address, ProgressIndicator, comms);
				}
				if (!bulkParam0Triggered || !success)
				{
					success = Drive.B0RPMGZRFDV(Drive.Address, ProgressIndicator, comms);
				}
			}
			if (success)
			{
				// User defaults are read only after the group reads succeed, and their result does
				// not affect the return value.
				Drive.ReadUserDefaultParameterListFromDrive(DriveComms.TargetDevice.Drive, Drive.Address, ProgressIndicator, comms);
			}
			comms.Close();
			ProgressIndicator.IsEnabled = false;
			return success;
		}

		public bool UploadUserParametersIfRequired()
		{
			bool success = false;
			if (Drive.IsOnline)
			{
				ProgressIndicator.Message = "";
				ProgressIndicator.IsEnabled = true;
				var comms = Drive.GetNewComms();
				// Only the online check gates this read, so it runs on every call while the drive
				// is online.
				success = Drive.ReadUserDefaultParameterListFromDrive(DriveComms.TargetDevice.Drive, Drive.Address, ProgressIndicator, comms);
				comms.Close();
				ProgressIndicator.IsEnabled = false;
			}
			return success;
		}

		public bool UploadPLCUserParametersIfRequired()
		{
			bool success = false;
			if (Drive.IsOnline && Drive.SupportsPlcParam)
			{
				ProgressIndicator.Message = "";
				ProgressIndicator.IsEnabled = true;
				var comms = Drive.GetNewComms();
				// Returns false without any read when offline or when the drive lacks PLC
				// parameters.
				success = Drive.B0RUPPMSFD(Drive.Address, ProgressIndicator, comms);
				comms.Close();
				ProgressIndicator.IsEnabled = false;
			}
			return success;
		}

		public bool UploadAllParametersNeeded()
		{
			// No communication here; true under the same condition that makes
			// UploadGroups1To9IfRequired read.
			if (Drive.IsOnline && !Drive.ReadGroup1To9)
				return true;
			else
				return false;
		}

		public bool SetupCommunication(out string error)
		{
			ProgressIndicator.Message = "";
			ProgressIndicator.IsEnabled = true;
			// Opens communication but closes nothing; the indicator is disabled as soon as setup
			// returns.
			var success = Drive.DriveSupport.SetupCommunication(ProgressIndicator, out error);
			ProgressIndicator.IsEnabled = false;
			return success;
		}

		public bool UploadGroups1To9IfRequired()
		{
			bool output = false;
			if (Drive.IsOnline && !Drive.ReadGroup1To9)
			{
				ProgressIndicator.Message = "";
				ProgressIndicator.IsEnabled = true;
				var comms = Drive.GetNewComms();
				output = Drive.ReadParameterListFromDrive(Drive.Address, ProgressIndicator, comms);
				comms.Close();
				ProgressIndicator.IsEnabled = false;
			}
			return output;
		}

		public void CheckForScopeData()
		{
			// No online check here, unlike the upload helpers.
			ProgressIndicator.Message = "";
			ProgressIndicator.IsEnabled = true;
			var comms = Drive.GetNewComms();
			Drive.CheckForScopeTriggerData(Drive.Address, comms);
			comms.Close();
			ProgressIndicator.IsEnabled = false;
		}

		public void UploadGroup0IfRequired()
		{
			if (Drive.IsOnline && !Drive.B0RDGPZR)
			{
				// The parameter timer is stopped for the read and restarted afterwards, whether or
				// not the read succeeded.
				Drive.DriveSupport.StopParameterTimer();
				ProgressIndicator.Message = "";
				ProgressIndicator.IsEnabled = true;
				var comms = Drive.GetNewComms();
				// Overwrites the cleared message with one naming the drive address.
				ProgressIndicator.Message = string.Format(StringResources.Strings.P2ReadBulkParamsG0ProgressMessage, Drive.Address);
				bool success = false;
				if (Drive.TriggerBulkParamGroup0Read(Drive.Address, comms))
				{
					success = Drive.ReadBulkParamGroup0FromDrive(Drive.Address, ProgressIndicator, comms);
				}
				if (!success)
				{
					// Fallback when the trigger or the bulk read fails; its result is discarded,
					// so the method reports nothing.
					success = Drive.B0RPMGZRFDV(Drive.Address, ProgressIndicator, comms);
				}
				comms.Close();
				Drive.DriveSupport.StartParameterTimer();
				ProgressIndicator.IsEnabled = false;
			}
		}

		public bool DownloadToOptiStick(bool setAsUserDefault, int versionNumber)
		{
			if (!Drive.DriveSupport.IsCOMportSet)
			{
				return false;
			}

			// The timer is stopped only when group 0 is selected and the drive is connected, but
			// it is restarted below whenever IsConnect is true, even if it was not stopped here.
			if (Drive.DriveSupport.IsGroup0Selected && Drive.DriveSupport.IsConnect)
            {
				Drive.DriveSupport.StopParameterTimer();
			}

			ProgressIndicator.Message = "";
			ProgressIndicator.IsEnabled = true;

			bool success = Drive.B0WEPMSTOP(ProgressIndicator, Drive, setAsUserDefault, versionNumber);
			ProgressIndicator.IsEnabled = false;

			if (Drive.DriveSupport.IsConnect)
            {
				Drive.DriveSupport.StartParameterTimer();
			}

			return success;
		}

		public bool DownloadToOptiStickbyNFC(out string errorMessage)
		{
			ProgressIndicator.Message = "";
			ProgressIndicator.IsEnabled = true;

			NFC.NfcErrors returnCode;
			var success = Drive.B0WEPMSTOPBC(ProgressIndicator, out returnCode);

			// Interpret NFC error code
			errorMessage = StringResources.EnumToString.NfcErrorToString.ParseErrorCode(returnCode);

			ProgressIndicator.IsEnabled = false;

			return success;
		}

		#endregion

		#region Private members

		#region Members

		private string selectedGroupName;
		/// <summary>
		/// Views for every group; unlike parameterViews, these do not subscribe to
		/// ParameterDataChanged.
		/// </summary>
		private readonly List<ParameterView> allParameterViews = new List<ParameterView>();
		/// <summary>
		/// Views for the selected group only; replaced on each SelectedGroup change.
		/// </summary>
		private readonly List<ParameterView> parameterViews = new List<ParameterView>();
		#endregion

		#region Methods

		private void PopulateGroupParameterViews(Parameter[] parameters)
		{
			// The first pass flattens one level: composite parameters contribute their SubParams,
			// and parameters of any other type are dropped silently.
			var targetList = new List<Parameter>();

			parameterViews.Clear();

			foreach (var parameter in parameters)
			{
				if ((parameter is ListParameter) || (parameter is RangeParameter))
				{
					targetList.Add(parameter);
				}
				else if (parameter is CompositeParameter compositeParameter)
				{
					targetList.AddRange(compositeParameter.SubParams);
				}
			}

			foreach (Parameter parameter in targetList)
			{
				ParameterView newParameterView;
				if (parameter is RangeParameter)
				{
					newParameterView = new RangeParameterView(parameter as RangeParameter, this.Drive);
				}
				else if (parameter is ListParameter)
				{
					newParameterView = new ListParameterView(parameter as ListParameter, this.Drive);
				}
				else
				{
					// Reached only by a composite sub-parameter that is neither RangeParameter nor
					// ListParameter.
					throw new ApplicationException("Unknown parameter type");
				}
				// Read-only parameters get no non-default highlighting.
				newParameterView.UseNonDefaultHighlighting = parameter.IsReadOnly == false;
                // A handler is added every time the group is rebuilt and none is removed here, so
                // a parameter can hold several; each call only sets the same flag.
                parameter.ParameterDataChanged += OnParameterHasChanged;
				parameterViews.Add(newParameterView);
			}
		}



		private void PopulateAllParameterViews()
		{
			var targetList = new List<Parameter>();

			allParameterViews.Clear();

			// Uses GetAllGroups, whereas Groups and OnGroupVisibilityChanged use GetGroups.
			foreach (var group in Drive.GetAllGroups())
			{
				Parameter[] parameters = Drive.GetGroupParameters(group);
				foreach (var parameter in parameters)
				{
					if ((parameter is ListParameter) || (parameter is RangeParameter))
					{
						targetList.Add(parameter);
					}
					else if (parameter is CompositeParameter compositeParameter)
					{
						targetList.AddRange(compositeParameter.SubParams);
					}
				}
			}

			foreach (Parameter parameter in targetList)
			{
				ParameterView newParameterView;
				if (parameter is RangeParameter)
				{
					newParameterView = new RangeParameterView(parameter as RangeParameter, this.Drive);
				}
				else if (parameter is ListParameter)
				{
					newParameterView = new ListParameterView(parameter as ListParameter, this.Drive);
				}
				else
				{
					throw new ApplicationException("Unknown parameter type");
				}
				newParameterView.UseNonDefaultHighlighting = parameter.IsReadOnly == false;
				allParameterViews.Add(newParameterView);
			}
		}

		private void OnParameterHasChanged(object sender, EventArgs eventArguments)
		{
			ParameterHasChanged = true;
		}

		private void OnGroupVisibilityChanged(object sender, EventArgs eventArguments)
		{
			PopulateAllParameterViews();

			var changedGroups = Drive.GetGroups();

			// Example: if the selected group vanished, DefaultGroup is chosen when present,
			// otherwise the first remaining group; with no groups left, ApplicationException is
			// thrown. Setting SelectedGroup raises SelectedGroupChanged before GroupsChanged.
			if (!changedGroups.Contains(SelectedGroup))
			{
				if (changedGroups.Contains(DefaultGroup))
				{
					SelectedGroup = DefaultGroup;
				}
				else if (changedGroups.Count > 0)
				{
					SelectedGroup = changedGroups[0];
				}
				else
				{
					throw new ApplicationException("No group selection possible");
				}
			}

			GroupsChanged?.Invoke(this);
		}

		#endregion

		#endregion
	}
}
