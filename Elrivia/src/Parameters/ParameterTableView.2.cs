using System;
using System.Collections.Generic;
using System.Windows;
using DriveSupport;
using DriveSupport.Notification;
using Elrivia.OptiToolsStudio;
using Elrivia.Utilities;
using Resources = Elrivia.OptiToolsStudio.Resources;

namespace Elrivia.Parameters
{
   /// <summary>
   /// A class with this name provides a logical view of the parameters associated with a drive.  Users may switch between groups.
   /// </summary>
   public class ParameterTableView
   {
      /// <summary>
      /// These are types of drive default as used in the related function.
      /// </summary>
      public enum DriveDefault
      {
         FactoryDefaultOffline = 0,
         FactoryDefaultOnline = 1,
         UserDefaultOffline = 3,
         UserDefaultOnline = 2
      }

      /// <remarks>The value of this is true the parameters have been changed; and an upload should have occurred.  When false it is not known if the drive contains the correct information (it may have changed the drive).</remarks>
      public bool ParameterHasChanged { get; set; }

      /// <summary>
      ///  The discription provided by this member allows external code to be informed when the selected group changes.
      /// </summary>
      public event SelectedGroupChangedEventHandler SelectedGroupChanged;

      /// <summary>
      /// The group argument is the index returned by GetGroupIndex for the new group name. It is
      /// not the name itself.
      /// </summary>
      public delegate void SelectedGroupChangedEventHandler(ParameterTableView parameterTable, int group);

      public event GroupsChangedEventHandler GroupsChanged;

      public delegate void GroupsChangedEventHandler(ParameterTableView parameterTable);

      /// <returns>The value returned identifies the id of the drive as output from the protocol</returns>
      public string DefaultFilename
      {
         get { return this.drive.DefaultFilename; }
      }

      /// <returns>The value returned takes the form of the equivalent of a 0PMSDFET string.</returns>
      public string SelectedParametersAsText
      {
         get { return this.drive.S0PMSDFET(); }
      }

      public Drive Drive
      {
         get { return this.drive; }
      }

      /// <summary>
      /// Provides the controlling interface by which progress of a long-running operation is described.
      /// </summary>
      /// <remarks>
      /// When an long-running operation commences this property must be set; it can be set to null when such an operation is not being performed.
      /// </remarks>
      public static IProgressFeedback ProgressIndicator { get; set; }

      /// <summary>
      /// Defines the filename of the parameters loaded into this.
      /// </summary>
      public string SourceFileName { get; set; }

      /// <returns>The value represents the group to which this value can switch.</returns>
      public IEnumerable<string> Groups
      {
         // The list is fetched from the drive on every read, so it reflects the current group
         // visibility.
         get { return Drive.GetGroups(); }
      }

      /// <returns>The returned value represents the group to which this value should be switched by default.</returns>
      public string DefaultGroup
      {
         get { return Drive.DefaultGroupName; }
      }

      public string SelectedGroup
      {
         get { return this.selectedGroupName; }

         set
         {
            selectedGroupName = value;
            // The views are rebuilt before SelectedGroupChanged is raised, so handlers already see
            // the new group's parameters. There is no equality check: assigning the current name
            // rebuilds the views and raises the event again.
            this.PopulateGroupParameterViews(this.drive.GetGroupParameters(this.selectedGroupName));
            if (this.SelectedGroupChanged != null)
            {
               this.SelectedGroupChanged(this, this.drive.GetGroupIndex(this.selectedGroupName));
            }
         }
      }

      public IEnumerable<ParameterView> SelectedParameters
      {
         get { return this.parameterViews; }
      }

      public IEnumerable<ParameterView> AllParameters
      {
         get { return this.allParameterViews; }
      }

      public bool IsConnected
      {
         get { return this.drive.IsConnected; }
      }

      #region Visualization Properties

      /// <returns>The returned value represents if restrictions apply to the ability to enable and disable parameter visibility</returns>
      public bool DisplayVisibilityEnableFlags
      {
         // Visibility enable flags are shown only while the drive is not connected.
         get { return !this.drive.IsConnected && this.drive.CheckVisibleSetEnable(); }
      }

      /// <returns>The returned value represents if the identifier of parameters will be displayed in the user interface.</returns>
      public bool DisplayIds
      {
         get { return true; }
      }

      /// <returns>The returned value represents if the description of parameters will be displayed in the user interface.</returns>
      public bool DisplayDescriptions
      {
         get { return true; }
      }

      /// <returns>The returned value represents if the (local) value of parameters will be displayed in the user interface.</returns>
      public bool DisplayValues
      {
         get { return true; }
      }

      /// <returns>The returned value represents if the range of parameters will be displayed in the user interface.</returns>
      public bool DisplayRanges
      {
         // This value depends on SelectedGroup, so it must be read again after the group changes.
         get { return this.drive.GroupSupportsRangeColumn(this.SelectedGroup); }
      }

      /// <returns>The returned value represents if the default value of parameters will be displayed in the user interface.</returns>
      public bool DisplayDefaults
      {
         get { return this.drive.GroupSupportsDefaultColumn(this.SelectedGroup); }
      }

      /// <returns>The returned value represents if the user default value of parameters will be displayed in the user interface.</returns>
      public bool DisplayUserDefaults
      {
         get { return this.drive.GroupSupportsUserDefaultColumn(this.SelectedGroup); }
      }

      /// <returns>The returned value represents if the visibility flags of the parameters will be displayed in the user interface.</returns>
      public bool DisplayVisibilityFlags
      {
         get
         {
            // Only the first entry of paramSet is consulted, and the list must hold at least one
            // entry. Both this flag and the group's column support must be true.
            return (this.Drive.Definition.paramSet[0].supportsVisible
                    && this.Drive.GroupSupportsVisibleColumn(this.SelectedGroup));
         }
      }

      /// <returns>The returned value represents if the update flags of the parameters will be displayed in the user interface.</returns>
      /// <remarks>If this value is true the value returned by <see cref="Drive.IsConnected"/> must also be true.</remarks>
      public bool DisplayUpdateFlags
      {
         get
         {
            // Update flags need a live connection, so this is false for any group while
            // disconnected.
            return (this.drive.GroupSupportsUpdateColumn(this.SelectedGroup)
                    && this.drive.IsConnected);
         }
      }
      #endregion /* Visualization Properties */

      /// <param name="drive">
      /// Determines the parameters which can be managed by the instance constructed.
      /// </param>
      public ParameterTableView(Drive drive)
      {
         this.drive = drive;
         this.SourceFileName = "";
         // The field is set directly rather than through SelectedGroup, so no SelectedGroupChanged
         // is raised during construction.
         this.selectedGroupName = drive.DefaultGroupName;

         this.PopulateGroupParameterViews(drive.GetGroupParameters(this.selectedGroupName));
         // Both view lists are filled before the visibility handler is attached, so the handler
         // never runs against empty lists.
         this.PopulateAllParameterViews();

         drive.GroupVisibilityChanged += OnGroupVisibilityChanged;
      }

      /// <summary>
      /// Function used to control the user default parameter configuration.
      /// </summary>
      /// <remarks>The index provided identifies the action required multiplexed with the physical environment using one-based indexing (0 is the physical environment which is the drive).</remarks>
      /// <param name="index">
      /// When the value of this is zero, the user default parameters are not modified.
      /// A value of one indicates that the user default configuration will be cleared.
      /// A value of two indicates that the user default configuration will be updated by writing the parameter values.
      /// </param>
      public void ControlUserDefaultParameter(Int32 index)
      {
         string error;
         // On failure only the error is shown. No success message follows.
         if (!drive.B0UEUDTCL(drive.Address, index, out error))
         {
            MainWindow.ShowErrorMessage(error);
            return;
         }

         // Index 1 reports a clear. Every other index, including 0, reports the set message.
         if (index == 1)
         {
            MainWindow.ShowInformationMessage(Resources.StringResources.Strings.parameterClearUserParameterSuccess);
            return;
         }

         MainWindow.ShowInformationMessage(Resources.StringResources.Strings.parameterSetUserParameterSuccess);
      }

      /// <summary>
      /// This function is used to restore the default values of a drive.
      /// </summary>
      /// <remarks>It is similar to the Accept Menu Selection Changes (from within a drive) for the Drive Default Select menu.</remarks>
      /// <param name="index">
      /// When the value of this parameter is 0 the choice of which defaults will be set based on the online status of the selected drive.
      /// When the value is 1, the factory defaults will be set by making the appropriate call in the communication protocol.
      /// When the value is 2, the user default for the drive (which is held in the drive's non-volatile memory) will be loaded.
      /// This has no effect when the drive is offline.
      /// </param>
      /// <param name="restoreAddress">
      /// As a side-effect the RestoreDefaults may require that the drive is reset.
      /// RestoreDefaults may disable the communications link associated with a drive and hence should not be called unless the selected drive is associated with a full communication.
      /// When the value of this parameter is true, the Address of the drive will be restored to the value that it had before the function was called.
      /// </param>
      public void RestoreDefaults(DriveDefault index, Boolean restoreAddress)
      {
         // This starts true so that the offline factory path, which makes no drive call, still
         // reaches the local restore below.
         Boolean isBulkVisibilitySet = true;
         var previousDriveAddress = this.drive.Address;

         // The offline members do not call the drive. For 1 and 2 the value is passed to the drive
         // as an integer.
         if ( index == DriveDefault.FactoryDefaultOnline || index == DriveDefault.UserDefaultOnline )
         {
            isBulkVisibilitySet = this.drive.B0STDTDM2DE(previousDriveAddress, (Int32)index);
         }

         // This branch handles the factory defaults, the next the user defaults. A failed drive
         // call skips both branches, so nothing is restored locally.
         if ( isBulkVisibilitySet
              && (index == DriveDefault.FactoryDefaultOffline
              ||  index == DriveDefault.FactoryDefaultOnline))
         {
            this.drive.V0REDTS();
         }
         else if ( isBulkVisibilitySet
                   && (  index == DriveDefault.UserDefaultOffline
                      || index == DriveDefault.UserDefaultOnline))
         {
            this.drive.V0RSURDFS();
         }

         // Restoring defaults may change the drive's address. This puts back the address captured
         // before any call was made.
         if (restoreAddress)
         {
            this.drive.Address = previousDriveAddress;
         }
      }

      /// <summary>
      /// A function provided to fill the this instance with the parameters contained in a given file.
      /// </summary>
      /// <param name="fileName">
      /// Defines the file which will be loaded.
      /// If this is the empty string or the file does not exist an exception will be thrown.
      /// Relative paths to files MAY be supplied.
      /// </param>
      public void Load(String fileName)
      {
         String error;

         // A failed load is reported only through the exception, which carries the error text from
         // the loader.
         if (!this.drive.DriveSupport.B32LDPASTFMFE(fileName, out error, this.drive))
         {
            throw new ParameterFileAccessException(error);
         }
      }

      /// <summary>
      /// This function is used to save the current contents of the current instance to a given file.
      /// </summary>
      /// <remarks>
      /// The behavior of this function is conditional.
      /// By design we would like this instance to contain the parameters for all groups as would be loaded by performing 0ULEFO.
      /// Since 0PMSDFET only supports saving the current group else some extra steps must be taken to load parameters:
      /// (1) When this function is called and an existing ParameterTable contains no information about ALL groups; the function will ask if it should load group 0 prior to saving; i.e. perform a0ULEFO.
      /// (2) When needed this function automatically performs a manual connection to upload parameters from the selected drive.
      /// </remarks>
      /// <param name="fileName">
      /// Provides the file to be used to store the parameters managed by this instance.
      /// Existing files will be overwritten (no warnings are issued).
      /// Relative paths to files MAY be supplied.
      /// </param>
      public void Save(String fileName)
      {
         String error = null;

         // The conditions are evaluated left to right. The user is asked only when group 0 has not
         // been read and no data is loaded. The question comes last so it never appears
         // needlessly.
         if ( !this.drive.B0RDGPZR
              && DriveDataSource.NoDataLoaded == this.drive.DriveDataSource
              && MessageBoxResult.Yes == MainWindow.ShowQuestionMessage(Resources.StringResources.Strings.parameterTableViewLoadGroup0BeforeSave))
         {
            var attempts = 0;

            // ProgressIndicator is static and must be non-null here, otherwise this line throws.
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;
            if ( this.drive.DriveSupport.SetupCommunication(ProgressIndicator, out error))
            {
               var comms = this.drive.GetNewComms();
               // The read is tried at most twice. The first failure sets attempts to 1 and
               // retries; the second sets it to 2, shows the error and stops.
               while (!this.drive.B0RPMGZRFDV(this.drive.Address, ProgressIndicator, comms))
               {
                  ++attempts;
                  if ( attempts > 1)
                  {
                     MainWindow.ShowErrorMessage(Resources.StringResources.Strings.parameterTableGroup0ErrorText);
                     break;
                  }
               }
               // The comms object is closed before the shared communication setup is closed.
               comms.Close();
               this.drive.DriveSupport.CloseCommunication();
            }
            else
            {
               MainWindow.ShowErrorMessage(error);
            }
            // Progress is disabled whether or not communication could be set up.
            ProgressIndicator.IsEnabled = false;
         }

         // The file is written even if the user declined the question or the group 0 read failed.
         if (!this.drive.B0SAPASET(fileName, ref error))
         {
            throw new ParameterFileAccessException(error);
         }
      }

      /// <summary>
      /// This function is used to save the current contents of the current instance to a given TXT file.
      /// </summary>
      /// <remarks>
      /// The behavior of this function is conditional.
      /// By design we would like this instance to contain the parameters for all groups as would be loaded by performing 0ULEFO.
      /// Since 0PMSDFET only supports saving the current group else some extra steps must be taken to load parameters:
      /// (1) When this function is called and an existing ParameterTable contains no information about ALL groups; the function will ask if it should load group 0 prior to saving; i.e. perform a0ULEFO.
      /// (2) When needed this function automatically performs a manual connection to upload parameters from the selected drive.
      /// </remarks>
      /// <param name="fileName">
      /// Provides the file to be used to store the parameters managed by this instance.
      /// Existing files will be overwritten (no warnings are issued).
      /// Relative paths to files MAY be supplied.
      /// </param>
      /// <exception cref="ParameterFileAccessException">Thrown when the file cannot be saved.</exception>
      public void SaveAsText(String fileName)
      {
         String error = null;

         // This is the same group 0 preparation as in Save; the two copies must be changed
         // together.
         if (!this.drive.B0RDGPZR
             && DriveDataSource.NoDataLoaded == this.drive.DriveDataSource
             && MessageBoxResult.Yes == MainWindow.ShowQuestionMessage(Resources.StringResources.Strings.parameterTableViewLoadGroup0BeforeSave))
         {
            var attempts = 0;

            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;
            if (this.drive.DriveSupport.SetupCommunication(ProgressIndicator, out error))
            {
               var comms = this.drive.GetNewComms();
               while (!this.drive.B0RPMGZRFDV(this.drive.Address, ProgressIndicator, comms))
               {
                  ++attempts;
                  if (attempts > 1)
                  {
                     MainWindow.ShowErrorMessage(Resources.StringResources.Strings.parameterTableGroup0ErrorText);
                     break;
                  }
               }
               comms.Close();
               this.drive.DriveSupport.CloseCommunication();
            }
            else
            {
               MainWindow.ShowErrorMessage(error);
            }
            ProgressIndicator.IsEnabled = false;
         }

         // Only the output call differs from Save. Failure is reported through the same exception
         // type.
         if (!this.drive.B0EPTPRS2FE(fileName, ref error))
         {
            throw new ParameterFileAccessException(error);
         }
      }

      public Boolean DownloadToDrive(int driveAddress)
      {
         // Without a COM port this returns false at once, leaving ProgressIndicator untouched.
         if (!this.drive.DriveSupport.IsCOMportSet)
         {
            return false;
         }

         ProgressIndicator.IsEnabled = true;
         string errorMessage;
         if (!this.drive.DriveSupport.SetupCommunication(ProgressIndicator, out errorMessage))
         {
            ProgressIndicator.IsEnabled = false;
            MainWindow.ShowErrorMessage(errorMessage);
            return false;
         }

         ProgressIndicator.Message = "";

         Boolean isSuccessful = this.drive.B0WEPASTDE(ProgressIndicator, driveAddress);
         ProgressIndicator.IsEnabled = false;

         // Communication is closed after the write whatever its result.
         this.drive.DriveSupport.CloseCommunication();
         return (isSuccessful);
      }

      public Boolean UploadFromDrive()
      {
         // An offline drive throws, whereas a missing COM port returns false. Callers must handle
         // both outcomes.
         if (!this.drive.IsOnline)
         {
            throw new System.ApplicationException("Drive must be online");
         }

         if (!this.drive.DriveSupport.IsCOMportSet)
         {
            return false;
         }

         ProgressIndicator.Message = "";
         ProgressIndicator.IsEnabled = true;
         var comms = this.drive.GetNewComms();
         // The bulk group 0 read is triggered first, but its data is only collected after the
         // parameter list has been read.
         var hasReadGroup0 = this.drive.TriggerBulkParamGroup0Read(this.drive.Address, comms);

         var success = this.drive.ReadParameterListFromDrive(this.drive.Address, ProgressIndicator, comms);
         // PLC user parameters are read only when the list read succeeded. Their result does not
         // affect the return value.
         if (this.drive.SupportsPlcParam && success)
         {
            this.drive.B0RUPPMSFD(this.drive.Address, ProgressIndicator, comms);
         }

         if (success)
         {
            if (hasReadGroup0)
            {
               // A triggered bulk read is tried first. If it fails or was never triggered, the
               // per-parameter group 0 read below runs instead.
               success = this.drive.ReadBulkParamGroup0FromDrive(this.drive.Address, ProgressIndicator, comms);
            }

            if (!hasReadGroup0 || !success)
            {
               success = this.drive.B0RPMGZRFDV(this.drive.Address, ProgressIndicator, comms);
            }
         }

         if (success)
         {
            // User defaults are read from the iStick target only after all earlier reads
            // succeeded. Their result is ignored.
            this.drive.ReadUserDefaultParameterListFromDrive(DriveSupport.DriveComms.TargetDevice.iStick, this.drive.Address, ProgressIndicator, comms, false);
         }
         // This is the only close for comms. An exception thrown in the reads above would skip it.
         comms.Close();

         ProgressIndicator.IsEnabled = false;

         return success;
      }

      /// <summary>
      /// Uploads user defaults from the drive for this instance's parameter table (depending on the implementation this may be a no-op).
      /// </summary>
      public Boolean UploadUserParametersIfRequired()
      {
         var hasUserDefaults = false;

         // An offline drive returns false, the same result as a failed read.
         if (this.drive.IsOnline)
         {
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;
            var comms = this.drive.GetNewComms();
            hasUserDefaults = this.drive.ReadUserDefaultParameterListFromDrive(DriveSupport.DriveComms.TargetDevice.iStick, drive.Address, ProgressIndicator, comms, false);
            comms.Close();
            ProgressIndicator.IsEnabled = false;
         }

         return hasUserDefaults;
      }

      /// <summary>
      /// Uploads the PLC user parameters from the drive for this instance's parameter table when the drive supports them.
      /// </summary>
      public Boolean UploadPLCUserParametersIfRequired()
      {
         Boolean hasUserDefaults = false;

         // Both conditions must hold; otherwise this returns false without any communication.
         if (this.drive.IsOnline && this.drive.SupportsPlcParam)
         {
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;
            var comms = this.drive.GetNewComms();
            hasUserDefaults = this.drive.B0RUPPMSFD(drive.Address, ProgressIndicator, comms);
            comms.Close();
            ProgressIndicator.IsEnabled = false;
         }

         return hasUserDefaults;
      }

      public Boolean UploadAllParametersNeeded()
      {
         // True only when the drive is online and groups 1 to 9 have not yet been read.
         if ( this.drive.IsOnline
              && !this.drive.ReadGroup1To9)
         {
            return true;
         }

         return false;
      }

      public Boolean SetupCommunication(out String error)
      {
         ProgressIndicator.Message = "";
         ProgressIndicator.IsEnabled = true;
         // Progress is disabled as soon as setup returns, whether it succeeded or not.
         Boolean retVal = drive.DriveSupport.SetupCommunication(ProgressIndicator, out error);
         ProgressIndicator.IsEnabled = false;
         return retVal;
      }
      
      /// <summary>
      /// Uploads the parameters for groups 1 - 9 from the drive if they have not been uploaded previously.
      /// </summary>
      public Boolean UploadGroups1To9IfRequired()
      {
         var success = false;

         // False is returned both when no upload was needed and when the read failed.
         if ( this.drive.IsOnline
              && !this.drive.ReadGroup1To9)
         {
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;
            var comms = this.drive.GetNewComms();
            success = this.drive.ReadParameterListFromDrive(this.drive.Address, ProgressIndicator, comms);
            comms.Close();
            ProgressIndicator.IsEnabled = false;
         }

         return success;
      }

      /// <summary>
      /// Provides a mechanism to check if the scope triggered since the last OTS check.
      /// If so OTS displays the scope viewer to the user
      /// </summary>
      public void CheckForScopeData()
      {
         ProgressIndicator.Message = "";
         ProgressIndicator.IsEnabled = true;
         // The comms object exists only for the duration of this single check.
         DriveSupport.DriveComms comms = this.Drive.GetNewComms();
         this.drive.CheckForScopeTriggerData(drive.Address, comms);
         comms.Close();
         ProgressIndicator.IsEnabled = false;
      }

      /// <summary>
      /// Uploads the parameters for group 0 from the drive if they have not been uploaded previously.
      /// </summary>
      public void UploadGroup0IfRequired()
      {
         if ( this.drive.IsOnline
              && !this.drive.B0RDGPZR)
         {
            // The parameter timer is stopped for the whole group 0 read and is started again only
            // after comms is closed.
            this.drive.DriveSupport.StopParameterTimer();
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;
            var comms = this.drive.GetNewComms();

            // This replaces the blank message set two lines above with the group 0 message for
            // this address.
            ProgressIndicator.Message = String.Format(Resources.StringResources.Strings.P2ReadBulkParamsG0ProgressMessage, drive.Address);
            var success = false;
            if ( this.drive.TriggerBulkParamGroup0Read(this.drive.Address, comms))
            {
               success = this.drive.ReadBulkParamGroup0FromDrive(this.drive.Address, ProgressIndicator, comms);
            }

            // This is a fallback to the per-parameter read when the bulk read was not triggered or
            // failed. Its result is not returned.
            if (!success)
            {
               success = this.drive.B0RPMGZRFDV(this.drive.Address, ProgressIndicator, comms);
            }
            comms.Close();
            this.drive.DriveSupport.StartParameterTimer();

            ProgressIndicator.IsEnabled = false;
         }
      }

      public Boolean DownloadToOptiStick(Boolean setAsUserDefault, Int32 versionNumber)
      {
         //don't do anything if the com port has not been set
         if (!this.drive.DriveSupport.IsCOMportSet)
         {
            return false;
         }

         //if group 0 is selected with a connected drive then stop the parameter timer before communicating
         if (this.drive.DriveSupport.IsGroup0Selected && this.drive.DriveSupport.IsConnect)
         {
            //stop the timer for now.  Restart after communication.
            this.drive.DriveSupport.StopParameterTimer();
         }

         ProgressIndicator.Message = "";
         ProgressIndicator.IsEnabled = true;
         Boolean isSuccessful = this.drive.B0WEPMSTOP(ProgressIndicator, this.drive, setAsUserDefault, versionNumber);
         ProgressIndicator.IsEnabled = false;

         // The restart depends only on IsConnect, so a connected drive has its timer started even
         // when it was not stopped above.
         if (this.drive.DriveSupport.IsConnect)
         {
            //Restart the timer.
            this.drive.DriveSupport.StartParameterTimer();
         }

         return (isSuccessful);
      }

      public Boolean DownloadToOptiStickbyNFC(out string errorMessage)
      {
         // On success errorMessage stays empty. On failure it holds the text mapped from the NFC
         // error.
         errorMessage = "";
         ProgressIndicator.Message = "";
         ProgressIndicator.IsEnabled = true;

         DriveSupport.NFC.NfcErrors nfcError;
         Boolean isSuccessful = this.drive.B0WEPMSTOPBC(ProgressIndicator, out nfcError);

         if (!isSuccessful)
         {
            errorMessage = Resources.StringResources.EnumToString.NfcErrorToString.ParseErrorCode(nfcError);
         }

         ProgressIndicator.IsEnabled = false;
         return (isSuccessful);
      }

      /// <summary>
      /// Composite parameters are flattened into their sub-parameters. Null entries and other
      /// top-level types are dropped in the first pass.
      /// </summary>
      private void PopulateGroupParameterViews(Parameter[] parameters)
      {
         var parameterList = new List<DriveSupport.Parameter>();
         // The old group's views are cleared first, so the list holds only the current group.
         this.parameterViews.Clear();

         foreach (var parameter in parameters)
         {
            if ( parameter != null )
            {
               if ( parameter is ListParameter || parameter is RangeParameter)
               {
                  parameterList.Add(parameter);
               }
               else if ( parameter is CompositeParameter )
               {
                  var composite = parameter as CompositeParameter;
                  parameterList.AddRange(composite.SubParams);
               }
            }
         }

         foreach (var parameter in parameterList)
         {
            ParameterView parameterView;

            if ( parameter != null )
            {
               var rangeParam = parameter as RangeParameter;
               var listParam = parameter as ListParameter;

               // Range is tested before list. A null or unknown sub-parameter from a composite
               // throws and stops the rebuild partway through.
               if (rangeParam != null)
               {
                  parameterView = new RangeParameterView(rangeParam, this.drive);
               }
               else if ( listParam != null )
               {
                  parameterView = new ListParameterView(listParam, this.drive);
               }
               else
               {
                  throw new System.ApplicationException("Unknown parameter type");
               }

               parameterView.UseNonDefaultHighlighting = !parameter.IsReadOnly;
               // Only the group views subscribe to changes, so ParameterHasChanged is set only by
               // edits made through them.
               parameter.ParameterDataChanged += OnParameterHasChanged;
            }
            else
            {
               throw new System.ApplicationException("Unknown parameter type");
            }

            parameterViews.Add(parameterView);
         }

         return;
      }

      /// <summary>
      /// This uses the same flattening and view rules as the group views, applied to every group
      /// the drive reports.
      /// </summary>
      private void PopulateAllParameterViews()
      {
         var parameterList = new List<DriveSupport.Parameter>();
         this.allParameterViews.Clear();

         foreach ( var group in drive.GetAllGroups())
         {
            foreach (var parameter in drive.GetGroupParameters(group))
            {
               if ( parameter != null )
               {
                  if ( parameter is ListParameter || parameter is RangeParameter)
                  {
                     parameterList.Add(parameter);
                  }
                  else if ( parameter is CompositeParameter )
                  {
                     var composite = parameter as CompositeParameter;
                     parameterList.AddRange(composite.SubParams);
                  }
               }
            }
         }

         foreach (var parameter in parameterList)
         {
            ParameterView parameterView;

            if ( parameter != null )
            {
               var rangeParam = parameter as RangeParameter;
               var listParam = parameter as ListParameter;

               if (rangeParam != null)
               {
                  parameterView = new RangeParameterView(rangeParam, this.drive);
               }
               else if ( listParam != null )
               {
                  parameterView = new ListParameterView(listParam, this.drive);
               }
               else
               {
                  throw new System.ApplicationException("Unknown parameter type");
               }

               // No change handler is attached here. Edits seen only through AllParameters do not
               // set ParameterHasChanged.
               parameterView.UseNonDefaultHighlighting = !parameter.IsReadOnly;
            }
            else
            {
               throw new System.ApplicationException("Unknown parameter type");
            }

            this.allParameterViews.Add(parameterView);
         }

         return;
      }

      private void OnParameterHasChanged(Object sender, EventArgs eventArguments)
      {
         this.ParameterHasChanged = true;
      }

      private void OnGroupVisibilityChanged(Object sender, EventArgs eventArguments)
      {
         // The full view list is rebuilt on every visibility change. The group view list is
         // rebuilt only if the selection changes below.
         this.PopulateAllParameterViews();
         var groupNames = this.drive.GetGroups();
         var currentGroupName = this.SelectedGroup;

         // A hidden selection falls back to the default group, then to the first visible group.
         // With no visible group this throws.
         if (!groupNames.Contains(currentGroupName))
         {
            if ( groupNames.Contains(this.DefaultGroup))
            {
               // Assigning through the setter rebuilds the group views and raises
               // SelectedGroupChanged before GroupsChanged.
               this.SelectedGroup = DefaultGroup;
            }
            else if (groupNames.Count > 0)
            {
               this.SelectedGroup = groupNames[0];
            }
            else
            {
               throw new ApplicationException("No group selection possible");
            }
         }

         if (this.GroupsChanged != null)
         {
            this.GroupsChanged(this);
         }
      }

      //*******************************       Variables      *******************************
      private readonly DriveSupport.Drive drive;

      /// <summary>
      /// This covers every group; the list below covers only the selected group.
      /// </summary>
      private readonly List<ParameterView> allParameterViews = new List<ParameterView>();
      private readonly List<ParameterView> parameterViews = new List<ParameterView>();

      private string selectedGroupName;
   }
}
