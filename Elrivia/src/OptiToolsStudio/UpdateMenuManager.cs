/*
 * Wires the main window's update, firmware, drive-conversion, unit, reset and export menu items to
 * handlers that act on one DriveSystemView. Most drive actions follow the same path: build the
 * list of addresses from MinAddress to MaxAddress, preselect the current drive, let the user
 * confirm with DriveAddressSelectionDialog, open communication, call one driveSystem method and
 * close communication. The "check for updates" path runs the application check, then the
 * definition file, firmware and option firmware checks in that order, and reports each step in an
 * UpdateWindow. The application check blocks its caller: it pumps UI messages until an
 * UpdateHelper event sets a shared finished flag.
 */
using DriveSupport;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using Elrivia.OptiToolsStudio.Properties;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace Elrivia.OptiToolsStudio
{
    public class UpdateMenuManager
    {
        /// <summary>
        /// Replaced by a new instance on each CheckForApplicationUpdates call, so the event
        /// handlers are attached only to the helper of the current check; that same instance is
        /// then passed to UpGradeVersion.
        /// </summary>
        internal UpdateHelper Update_helper = new UpdateHelper();
        /// <summary>
        /// Set by Update_helper_VersionAvailable when a newer version is reported and passed to
        /// UpGradeVersion; it keeps the last reported value between checks.
        /// </summary>
        public GetManifestCompletedEventArgs Manifest;
        public delegate void RestartWindowEventHandler(bool value);
        public event RestartWindowEventHandler RestartWindow;
        public delegate void UpdateWindowEventHandler(bool value);
        public event UpdateWindowEventHandler UpdateWindow;

        /// <summary>
        /// Stays null when the application's main window is not a MainWindow, and in that case the
        /// constructor attaches no handlers at all.
        /// </summary>
        private readonly MainWindow _mainWin;
        private readonly DriveSystemView driveSystem;
        /// <summary>
        /// Cleared at the start of each application check and set by either UpdateHelper event
        /// handler; CheckForApplicationUpdates loops until it becomes true.
        /// </summary>
        private bool isUpdaterCheckFinished;
        private bool isRestartingWindow;
        private bool isUpdatingWindow;

        public UpdateMenuManager(DriveSystemView driveSystem)
        {
            this.driveSystem = driveSystem;
            // The menu items belong to the main window, so that window must already exist when
            // this manager is constructed.
            MainWindow mainWin = Application.Current.MainWindow as MainWindow;

            if(mainWin == null)
            {
                return;
            }

            _mainWin = mainWin;

            mainWin.checkForUpdatesMenuItem.Click += OnCheckForUpdatesMenuItemClick;
            mainWin.autoUpgradeMenuItem.Click += OnAutoUpgradeMenuItemClick;
            mainWin.manualUpgradeMenuItem.Click += OnManualUpgradeMenuItemClick;
            mainWin.autoP2toP2EcoMenuItem.Click += OnAutoChangeP2ToP2EcoMenuItemClick;
            mainWin.manualP2toP2EcoMenuItem.Click += OnManualChangeP2ToP2EcoMenuItemClick;
            mainWin.autoP2EcotoP2MenuItem.Click += OnAutoChangeP2EcoToP2MenuItemClick;
            mainWin.manualP2EcotoP2MenuItem.Click += OnManualChangeP2EcoToP2MenuItemClick;
            mainWin.autoP2toSolarMenuItem.Click += OnAutoChangeP2ToSolarMenuItemClick;
            mainWin.manualP2toSolarMenuItem.Click += OnManualChangeP2ToSolarMenuItemClick;
            mainWin.autoSolartoP2MenuItem.Click += OnAutoChangeSolarToP2MenuItemClick;
            mainWin.manualSolartoP2MenuItem.Click += OnManualChangeSolarToP2MenuItemClick;

            mainWin.changeLifttoLiteMenuItem.Click += OnElevatorToLiteMenuItemClick;
            mainWin.changeLitetoLiftMenuItem.Click += OnLiteToElevatorMenuItemClick;

            mainWin.oledManualUpgradeMenuItem.Click += OnOLEDManualUpgradeMenuItemClick;
            mainWin.oledAutoUpgradeMenuItem.Click += OnOLEDAutoUpgradeMenuItemClick;

            mainWin.optipadManualUpgradeMenuItem.Click += OnOptipadManualUpgradeMenuItemClick;
            mainWin.optipadAutoUpgradeMenuItem.Click += OnOptipadAutoUpgradeMenuItemClick;

            mainWin.tftManualUpgradeMenuItem.Click += OnTFTNormalModeMenuItemClick;
            mainWin.tftAutoUpgradeMenuItem.Click += OnTFTAutoModeMenuItemClick;

            mainWin.optipadTFTManualUpgradeMenuItem.Click += OnOptipadTFTManualUpgradeMenuItemClick;
            mainWin.optipadTFTAutoUpgradeMenuItem.Click += OnOptipadTFTAutoUpgradeMenuItemClick;

            mainWin.optiportManualUpgradeMenuItem.Click += OnOptiportManualUpgradeMenuItemClick;
            mainWin.optiportAutoUpgradeMenuItem.Click += OnOptiportAutoUpgradeMenuItemClick;

            // Two BLE menu items share this auto-upgrade handler, so both start the same automatic
            // BLEModule upgrade.
            mainWin.bleAutoUpgradeMenuItem.Click += OnOptistickAutoUpgradeMenuItemClick;
            mainWin.bleManualUpgradeServiceMenuItem.Click += OnOptistickManualUpgradeMenuItemClick;
            mainWin.bleAutoUpgradeServiceMenuItem.Click += OnOptistickAutoUpgradeMenuItemClick;
            mainWin.EthernetModuleUpgradeMenuItem.Click += EthernetModuleUpgradeMenuItem_Click;

            mainWin.optionCheckforUpdateMenuItem.Click += OnOptionCheckForUpdatesMenuItemClick;

            mainWin.oledHelpMenuItem.Click += OnOLEDHelpMenuItemClick;

            mainWin.changeToKWMenuItem.Click += OnSetAsKWMenuItemClick;
            mainWin.changeToHPMenuItem.Click += OnSetAsHPMenuItemClick;
            mainWin.resetFanMenuItem.Click += OnResetFanTimerClick;
            mainWin.resetFireMenuItem.Click += OnResetFireTimerClick;
            mainWin.resetWhMeterMenuItem.Click += OnResetPowerMeterClick;
            mainWin.resetAllMenuItem.Click += OnResetAllClick;
            mainWin.exportAllViariablesMenuItem.Click += OnReadAllClick;

            // Sets the auto-upgrade item's first enabled state from the contents of the local
            // firmware folder.
            UpdateAutoUpgradeMenuItem();
        }

        /// <summary>
        /// Every set raises RestartWindow with the new value, even when the value does not change.
        /// </summary>
        public bool IsRestartingWindow
        {
            get
            {
                return isRestartingWindow;
            }
            set
            {
                isRestartingWindow = value;
                RestartWindow?.Invoke(isRestartingWindow);
            }
        }

        /// <summary>
        /// Every set raises UpdateWindow with the new value, even when the value does not change.
        /// </summary>
        public bool IsUpdatingWindow
        {
            get
            {
                return isUpdatingWindow;
            }
            set
            {
                isUpdatingWindow = value;
                this.UpdateWindow?.Invoke(isUpdatingWindow);
            }
        }

        /// <summary>
        /// Opens the Ethernet module firmware dialog modally for the current drive system and
        /// returns when it closes.
        /// </summary>
        private void EthernetModuleUpgradeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Firmware_ENET.Firmware_ENET module = new Firmware_ENET.Firmware_ENET(driveSystem);
            module.ShowDialog();
        }


        /// <summary>
        /// Enables automatic upgrade only when local firmware exists. The folder is
        /// LocalApplicationData\&lt;APP_NAME&gt;\firmware\; a missing folder, or one with no files
        /// directly inside it (subfolders are not counted), disables the item. It runs at startup
        /// and after each update check, because that check may download firmware.
        /// </summary>
        private void UpdateAutoUpgradeMenuItem()
        {
            try
            {
                DirectoryInfo FirmwarePath = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + DriveSupport.DriveSupport.APP_NAME + "\\firmware\\");

                if (!FirmwarePath.Exists || FirmwarePath.GetFiles().Length == 0)
                {
                    _mainWin.autoUpgradeMenuItem.IsEnabled = false;
                }
                else
                {
                    _mainWin.autoUpgradeMenuItem.IsEnabled = true;
                }
            }
            catch
            {
                // If the folder cannot be read, the item is left enabled rather than disabled.
                _mainWin.autoUpgradeMenuItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs the full update sequence and shows its progress in a modeless UpdateWindow.
        /// needProcessRestart starts true and is cleared only when the data checks are reached; if
        /// the user leaves the application upgrade dialog unfinished, every label shows cancelled.
        /// result is 1 for success and 0 for error, and once a step sets it to 0 it stays 0,
        /// because later successes set 1 only when it is not already 0.
        /// </summary>
        private void OnCheckForUpdatesMenuItemClick(Object sender, RoutedEventArgs e)
        {
            bool needProcessRestart = true;
            UpdateWindow updateWindow = new UpdateWindow { Owner = Application.Current.MainWindow };
            // Show rather than ShowDialog, so this method keeps running and can write the labels
            // while the checks proceed.
            updateWindow.Show();
            updateWindow.UpdateAppProcess(Strings.updateWindowUpdatingLabel);
            int result;
            bool continueDDFUpdate;

            // result comes out as 1 or 0 and starts the combined status; when an update is
            // available, the user decides in UpGradeVersion, which gets the helper and manifest
            // from this same check.
            if (CheckForApplicationUpdates(false, out result))
            {
                UpGradeVersion upgradeWindow = new UpGradeVersion(Update_helper, Manifest) { Owner = Application.Current.MainWindow };
                upgradeWindow.ShowDialog();
                // The data checks continue only when the upgrade dialog reports that the update
                // finished.
                continueDDFUpdate = upgradeWindow.IsUpdateFinished;
            }
            else
            {
                continueDDFUpdate = true;
            }

            if (continueDDFUpdate)
            {
                needProcessRestart = false;

                // Example: an empty update location returns false with result 1, so the label
                // reads "no update"; an exception during the check returns result 0 and the label
                // shows the error text.
                if (result == 1)
                {
                    updateWindow.UpdateAppProcess(Strings.updateWindowNoUpdateLabel);
                }
                else if (result == 0)
                {
                    updateWindow.UpdateAppProcess(Strings.updateWindowErrorLabel);
                }

                updateWindow.UpdateDDFProcess(Strings.updateWindowUpdatingLabel);
                bool isUpdated;

                try
                {
                    // Its success decides the definition file label and is then passed as the
                    // first argument of the firmware check.
                    continueDDFUpdate = driveSystem.CheckForDefinitionFileUpdates(true, out isUpdated);
                    if (continueDDFUpdate)
                    {
                        if (result != 0)
                        {
                            result = 1;
                        }
                        updateWindow.UpdateDDFProcess(isUpdated ? Strings.updateWindowUpdatedLabel : Strings.updateWindowNoUpdateLabel);
                    }
                    else
                    {
                        result = 0;
                        updateWindow.UpdateDDFProcess(Strings.updateWindowErrorLabel);
                    }

                    updateWindow.UpdateFirmwareProcess(Strings.updateWindowUpdatingLabel);
                    // The firmware check receives the definition file outcome as its first
                    // argument.
                    continueDDFUpdate = driveSystem.CheckForFirmwareFileUpdates(continueDDFUpdate, out isUpdated);

                    if (continueDDFUpdate)
                    {
                        if (result != 0)
                        {
                            result = 1;
                        }
                        updateWindow.UpdateFirmwareProcess(isUpdated ? Strings.updateWindowUpdatedLabel : Strings.updateWindowNoUpdateLabel);
                    }
                    else
                    {
                        result = 0;
                        updateWindow.UpdateFirmwareProcess(Strings.updateWindowErrorLabel);
                    }

                    // The option firmware check reports into the same firmware label, so its text
                    // replaces the text written just above.
                    continueDDFUpdate = driveSystem.CheckForSpecificOptionFirmwareFileUpdates(false, out isUpdated);

                    if (continueDDFUpdate)
                    {
                        if (result != 0)
                        {
                            result = 1;
                        }
                        updateWindow.UpdateFirmwareProcess(isUpdated ? Strings.updateWindowUpdatedLabel : Strings.updateWindowNoUpdateLabel);
                    }
                    else
                    {
                        result = 0;
                        updateWindow.UpdateFirmwareProcess(Strings.updateWindowErrorLabel);
                    }
                }
                catch
                {
                    // Any exception from the three checks shows a download failure; result keeps
                    // the value the earlier steps gave it, and that value decides the summary
                    // below.
                    MainWindow.ShowErrorMessage(Strings.DownloadFailed);
                }
            }

            // OK becomes usable only here, after every step has run or been skipped.
            updateWindow.UpdateButton(true);

            if (needProcessRestart)
            {
                updateWindow.UpdateAppProcess(Strings.updateWindowCancelLabel);
                updateWindow.UpdateDDFProcess(Strings.updateWindowCancelLabel);
                updateWindow.UpdateFirmwareProcess(Strings.updateWindowCancelLabel);
                updateWindow.UpdateResult(Strings.updateWindowHasCancelled);
            }
            else
            {
                // Example: the application check failed (0) and the definition file and firmware
                // checks succeeded, so result stays 0 and the error summary is shown.
                if (result == 0)
                {
                    updateWindow.UpdateResult(Strings.updateWindowHasError);
                }
                else
                {
                    updateWindow.UpdateResult(Strings.DownloadSuccessful);
                }
            }

            // Refreshed because the firmware checks above may have added files to the local
            // firmware folder.
            UpdateAutoUpgradeMenuItem();
        }

        /// <summary>
        /// This and the handlers below differ only in isManual (false for auto, true for manual)
        /// and the UpdateMode, and all go through OnUpdateFirmWare.
        /// </summary>
        private void OnAutoUpgradeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.Normal);
        }

        private void OnManualUpgradeMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.Normal);
        }

        private void OnAutoChangeP2ToP2EcoMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.P2ToP2Eco);
        }

        private void OnManualChangeP2ToP2EcoMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.P2ToP2Eco);
        }

        private void OnAutoChangeP2EcoToP2MenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.P2EcoToP2);
        }

        private void OnManualChangeP2EcoToP2MenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.P2EcoToP2);
        }

        private void OnAutoChangeP2ToSolarMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.P2ToAir);
        }

        private void OnManualChangeP2ToSolarMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.P2ToAir);
        }

        private void OnAutoChangeSolarToP2MenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.AirToP2);
        }

        private void OnManualChangeSolarToP2MenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.AirToP2);
        }
        
        /// <summary>
        /// Elevator-to-Lite passes 1 and Lite-to-Elevator passes 0 to OnChangeDriveSetting.
        /// </summary>
        private void OnElevatorToLiteMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnChangeDriveSetting(1);
        }

        private void OnLiteToElevatorMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnChangeDriveSetting(0);
        }

        private void OnOLEDManualUpgradeMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.OLEDDisplay);
        }

        private void OnOLEDAutoUpgradeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.OLEDDisplay);
        }

        private void OnOptipadManualUpgradeMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.Optipad);
        }

        private void OnOptipadAutoUpgradeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.Optipad);
        }

        /// <summary>
        /// The TFT "normal mode" item runs the manual upgrade, and the auto mode item below runs
        /// the automatic one.
        /// </summary>
        private void OnTFTNormalModeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.TFT);
        }

        private void OnTFTAutoModeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.TFT);
        }

        private void OnOptipadTFTManualUpgradeMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.Optipad_TFT);
        }

        private void OnOptipadTFTAutoUpgradeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.Optipad_TFT);
        }

        private void OnOptiportManualUpgradeMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.Optiport);
        }

        private void OnOptiportAutoUpgradeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.Optiport);
        }

        private void OnOptistickManualUpgradeMenuItemClick(Object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(true, UpdateMode.BLEModule);
        }

        private void OnOptistickAutoUpgradeMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnUpdateFirmWare(false, UpdateMode.BLEModule);
        }
        
        /// <summary>
        /// When the check succeeds, the out value chooses between the updated and no-update
        /// messages; a failed check shows an error message instead.
        /// </summary>
        private void OnOptionCheckForUpdatesMenuItemClick(Object sender, RoutedEventArgs e)
        {
            bool isDownloadSucceed;

            if (driveSystem.CheckForOptionFirmwareFileUpdates(false, out isDownloadSucceed))
            {
                MainWindow.ShowInformationMessage(isDownloadSucceed ? Strings.OptionCheckUpdateUpdated : Strings.OptionCheckUpdateNoUpdate, Strings.OptionCheckUpdateMenuItem);
            }
            else
            {
                MainWindow.ShowErrorMessage(Strings.OptionCheckUpdateFailed, Strings.OptionCheckUpdateMenuItem);
            }
        }

        /// <summary>
        /// Writes the embedded Instruction resource to Instruction.pdf under Resources\Branding
        /// Resources in the current working directory, replacing any existing file, then opens it
        /// with the shell's default handler. Any failure, including a missing folder, is shown as
        /// an error message.
        /// </summary>
        private void OnOLEDHelpMenuItemClick(Object sender, RoutedEventArgs eventArguments)
        {
            try
            {
                string instructionFile = Path.Combine(Directory.GetCurrentDirectory() + "\\Resources\\Branding Resources\\", "Instruction.pdf");
                File.WriteAllBytes(instructionFile, Properties.Resources.Instruction);
                Process.Start(new ProcessStartInfo(instructionFile) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                MainWindow.ShowErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// The kW item passes unit 0 and the HP item passes unit 1 to OnChangeDriveUnit.
        /// </summary>
        private void OnSetAsKWMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnChangeDriveUnit(0);
        }

        private void OnSetAsHPMenuItemClick(object sender, RoutedEventArgs e)
        {
            OnChangeDriveUnit(1);
        }

        /// <summary>
        /// Communication is opened before any dialog, and if that fails nothing else happens. Modes
        /// at or after OLEDDisplay in the enum's numeric order, except TFT, go straight to address
        /// 1 with isInKW false and show no address dialog.
        /// </summary>
        private void OnUpdateFirmWare(bool isManual, UpdateMode updateMode)
        {
            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            if (updateMode >= UpdateMode.OLEDDisplay && updateMode != UpdateMode.TFT)
            {
                driveSystem.UpdateFirmware(1, isManual, updateMode, false);
                return;
            }

            // Stays true for links that are not wired; on a wired link it is true only when
            // ReadOptiStickVersion returns more than 100, so 101 gives true and 100 gives false.
            bool isInKW = true;

            if (driveSystem.CommsType == CommsType.Wired)
            {
                isInKW = driveSystem.ReadOptiStickVersion() > 100;
            }

            // The preselected address is the selected scope drive's address in Scope mode while
            // offline, and the selected drive's address otherwise; it stays 1 when nothing is
            // selected or reading the address throws.
            int address = 1;

            try
            {
                if (driveSystem.Mode == ViewMode.Scope && !driveSystem.IsOnline)
                {
                    if (driveSystem.SelectedScopeDrive != null)
                    {
                        address = driveSystem.SelectedScopeDrive.Drive.Address;
                    }
                }
                else if (driveSystem.SelectedDrive != null)
                {
                    address = driveSystem.SelectedDrive.Drive.Address;
                }
            }
            catch
            { }

            // Both ends are inclusive, so MinAddress 1 and MaxAddress 3 give [1, 2, 3]; if
            // MinAddress is greater than MaxAddress the list is empty.
            var addressList = new List<int>();

            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; ++i)
            {
                addressList.Add(i);
            }

            var dialog = new DriveAddressSelectionDialog(addressList, address) { Owner = Application.Current.MainWindow };

            // ShowDialog returns a nullable bool, and only an explicit true starts the update;
            // false or null does nothing.
            if (dialog.ShowDialog() == true)
            {
                driveSystem.UpdateFirmware(dialog.Address, isManual, updateMode, isInKW);
            }
        }

        /// <summary>
        /// The address is chosen before communication is set up, so cancelling the dialog opens no
        /// connection; communication is closed once ChangeDriveUnit returns.
        /// </summary>
        private void OnChangeDriveUnit(ushort unit)
        {
            var addressList = new List<int>();

            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; ++i)
            {
                addressList.Add(i);
            }

            int address = 1;

            try
            {
                if (driveSystem.Mode == ViewMode.Scope && !driveSystem.IsOnline)
                {
                    if (driveSystem.SelectedScopeDrive != null)
                    {
                        address = driveSystem.SelectedScopeDrive.Drive.Address;
                    }
                }
                else if (driveSystem.SelectedDrive != null)
                {
                    address = driveSystem.SelectedDrive.Drive.Address;
                }
            }
            catch
            { }

            var dialog = new DriveAddressSelectionDialog(addressList, address) { Owner = Application.Current.MainWindow };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            driveSystem.ChangeDriveUnit(dialog.Address, unit);
            driveSystem.CloseCommunication();
        }

        /// <summary>
        /// Same order as OnChangeDriveUnit: choose the address, open communication, send the value
        /// with ChangeDriveSetting, then close communication.
        /// </summary>
        private void OnChangeDriveSetting(ushort value)
        {
            var addressList = new List<int>();

            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; ++i)
            {
                addressList.Add(i);
            }

            int address = 1;

            try
            {
                if (driveSystem.Mode == ViewMode.Scope && !driveSystem.IsOnline)
                {
                    if (driveSystem.SelectedScopeDrive != null)
                    {
                        address = driveSystem.SelectedScopeDrive.Drive.Address;
                    }
                }
                else if (driveSystem.SelectedDrive != null)
                {
                    address = driveSystem.SelectedDrive.Drive.Address;
                }
            }
            catch
            { }

            var dialog = new DriveAddressSelectionDialog(addressList, address) { Owner = Application.Current.MainWindow };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            driveSystem.ChangeDriveSetting(dialog.Address, value);
            driveSystem.CloseCommunication();
        }

        /// <summary>
        /// Returns true only when the helper reports an available update after the wait; quiet is
        /// passed on to the helper unchanged. Both event handlers are attached before the check
        /// starts, so neither result event can be missed.
        /// </summary>
        public bool CheckForApplicationUpdates(bool quiet, out int result)
        {

            // 1: no update location, or the check found no update; 0: the check failed.
            result = 1;

            // A previous helper keeps its own handlers; only this new instance drives the current
            // wait.
            Update_helper = new UpdateHelper();
            isUpdaterCheckFinished = false;
            Update_helper.NewVersionAvailable += Update_helper_VersionAvailable;
            Update_helper.NoUpdateFound += Update_helper_NoUpdateFound;

            // Get update manifest and wait for it to arrive.
            try
            {
                if (String.IsNullOrEmpty(Update_helper.UpdateLocation)) return false;
                Update_helper.CheckForApplicationUpdates(quiet, Update_helper.UpdateLocation);
            }
            catch
            {
                result = 0;
                return false;
            }

            // Blocks the caller but keeps the UI responsive: DoEvents processes pending messages,
            // including the helper's events, with a 50 ms sleep between passes. The loop ends only
            // when one of the two handlers sets the flag.
            while (!isUpdaterCheckFinished)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }

            // Read after the wait, so the helper's state reflects the finished check.
            return Update_helper.IsUpdateAvailable;
        }

        /// <summary>
        /// Sets the application label to "no update" in each UpdateWindow owned by the main window,
        /// then releases the wait loop; the flag is set even when there is no main window.
        /// </summary>
        private void Update_helper_NoUpdateFound(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow != null)
            {
                foreach (Window w in Application.Current.MainWindow.OwnedWindows)
                {
                    UpdateWindow uw = w as UpdateWindow;
                    if (uw != null)
                    {
                        uw.UpdateAppProcess(Strings.updateWindowNoUpdateLabel);
                    }
                }
            }
            isUpdaterCheckFinished = true;
        }

        /// <summary>
        /// Stores the manifest for UpGradeVersion before releasing the wait loop; no label is
        /// changed here.
        /// </summary>
        private void Update_helper_VersionAvailable(object sender, GetManifestCompletedEventArgs e)
        {
            Manifest = e;
            isUpdaterCheckFinished = true;
        }

        public bool CheckApplicationVersion(out Version ver)
        {
            ver = new Version(0, 0, 0, 0);

            // Do nothing is ClickOnce is not installed.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment currentDeployment = ApplicationDeployment.CurrentDeployment;
                UpdateCheckInfo updateInfo;

                try
                {
                    updateInfo = currentDeployment.CheckForDetailedUpdate(false);
                }
                catch
                {
                    return false;
                }

                ver = updateInfo.AvailableVersion;

            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads all parameters from the chosen drive; communication is opened only after the user
        /// confirms an address and is closed after ReadAllParameter.
        /// </summary>
        private void OnReadAllClick(object sender, RoutedEventArgs e)
        {
            var addressList = new List<int>();

            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; ++i)
            {
                addressList.Add(i);
            }

            int address = 1;

            try
            {
                if (driveSystem.Mode == ViewMode.Scope && !driveSystem.IsOnline)
                {
                    if (driveSystem.SelectedScopeDrive != null)
                    {
                        address = driveSystem.SelectedScopeDrive.Drive.Address;
                    }
                }
                else if (driveSystem.SelectedDrive != null)
                {
                    address = driveSystem.SelectedDrive.Drive.Address;
                }
            }
            catch
            { }

            var dialog = new DriveAddressSelectionDialog(addressList, address) { Owner = Application.Current.MainWindow };

            if (dialog.ShowDialog() == true)
            {
                if (!driveSystem.SetupCommunication())
                {
                    return;
                }

                driveSystem.ReadAllParameter(dialog.Address);

                driveSystem.CloseCommunication();
            }
        }

        /// <summary>
        /// Each reset handler passes one command value: 0x8000 for all, 0x0001 for the fan timer,
        /// 0x0004 for the fire timer and 0x0002 for the power meter; ResetParamsCtrl forwards it
        /// unchanged.
        /// </summary>
        private void OnResetAllClick(object sender, RoutedEventArgs e)
        {
            ResetParamsCtrl(0x8000);
        }

        private void OnResetFanTimerClick(object sender, RoutedEventArgs e)
        {
            ResetParamsCtrl(0x0001);
        }

        private void OnResetFireTimerClick(object sender, RoutedEventArgs e)
        {
            ResetParamsCtrl(0x0004);
        }

        private void OnResetPowerMeterClick(object sender, RoutedEventArgs e)
        {
            ResetParamsCtrl(0x0002);
        }

        /// <summary>
        /// Same select, confirm, connect and close order as OnReadAllClick, sending cmd to
        /// ResetParameterCtrl for the chosen address.
        /// </summary>
        private void ResetParamsCtrl(int cmd)
        {
            var addressList = new List<int>();

            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; ++i)
            {
                addressList.Add(i);
            }

            int address = 1;

            try
            {
                if (driveSystem.Mode == ViewMode.Scope && !driveSystem.IsOnline)
                {
                    if (driveSystem.SelectedScopeDrive != null)
                    {
                        address = driveSystem.SelectedScopeDrive.Drive.Address;
                    }
                }
                else if (driveSystem.SelectedDrive != null)
                {
                    address = driveSystem.SelectedDrive.Drive.Address;
                }
            }
            catch
            { }

            var dialog = new DriveAddressSelectionDialog(addressList, address)
            {
                Owner = Application.Current.MainWindow
            };

            if (dialog.ShowDialog() == true)
            {
                if (!driveSystem.SetupCommunication())
                {
                    return;
                }

                driveSystem.ResetParameterCtrl(dialog.Address, cmd);

                driveSystem.CloseCommunication();
            }
        }
    }
}
