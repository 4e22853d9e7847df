/*
 * A WPF panel that shows the drives of a DriveSystemView as clickable tiles. It keeps its own
 * connect, scan, add-drive and scan-range controls, plus a set of main-window buttons and menu
 * items it borrows, in step with the view's mode and its online and connected state. The
 * constructor collects the borrowed controls. Assigning DriveSystem then refreshes the UI and
 * subscribes to the view's events and the panel's buttons, so the property must be set before any
 * handler can run. Each view event fans out into Update methods that recompute text, enabled state
 * and visibility from the current state instead of tracking changes. Clicks on tiles, connect and
 * scan open communication, act on drives, and close communication once nothing needs it.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using DriveSupport;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Threading;
using Elrivia.Scope;


namespace Elrivia.OptiToolsStudio
{   
    internal partial class DriveSelectionControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Apart from monitorToolBar, which is passed in, and the two images, these readonly fields
        /// hold controls owned by the main window and copied in the constructor. This control only
        /// toggles their IsEnabled and Visibility and attaches Click handlers to the monitor-all
        /// pair.
        /// </summary>
        private readonly Button commsSetupButton;
        private readonly MenuItem commsTypeMenuItem;
        /// <summary>
        /// Written only through the DriveSystem property. Every handler and Update method
        /// dereferences it without a null check, so it must be assigned before any event or click
        /// reaches this control.
        /// </summary>
        private DriveSystemView driveSystemView;
        private readonly Button monitorDisableAllButton;
        private readonly MenuItem monitorDisableAllMenuItem;
        private readonly Button monitorEnableAllButton;
        private readonly MenuItem monitorEnableAllMenuItem;
        private readonly Button monitorPopupCtrlButton;
        private readonly ToolBar monitorToolBar;
        private readonly Button monitorToolButton;
        private readonly MenuItem monitorToolMenuItem;
        /// <summary>
        /// Loaded once in the constructor and reused by UpdateNetworkStatus, which only swaps which
        /// of the two images connectionImage shows.
        /// </summary>
        private readonly BitmapImage offlineImage;
        private readonly BitmapImage onlineImage;
        private readonly Button parameterToolButton;
        private readonly MenuItem parameterToolMenuItem;
        private readonly Button plcToolButton;
        private readonly MenuItem plcToolMenuItem;
        private readonly Button scopeToolButton;
        private readonly MenuItem scopeToolMenuItem;
        #endregion

        #region Constructors

        /// <summary>
        /// The toolbar argument is kept so that OnModeChanged can show it in Monitor mode and
        /// collapse it in every other mode.
        /// </summary>
        public DriveSelectionControl(ToolBar monitorToolBar)
        {
            InitializeComponent();    
                
            // If the application's main window is not a MainWindow, the constructor returns right
            // after InitializeComponent. Every readonly field assigned below then stays null and
            // the images stay unloaded.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if(mainWindow == null) return;

            // Relative URIs, so the images are resolved against the application's own resources
            // rather than a file path.
            Uri onlineImageLocation = new Uri("/Resources/Internal Resources/OnlineIcon.png", UriKind.Relative);
            Uri offlineImageLocation = new Uri("/Resources/Internal Resources/OfflineIcon.png", UriKind.Relative);

            onlineImage = new BitmapImage(onlineImageLocation);
            offlineImage = new BitmapImage(offlineImageLocation);

            // The button starts with the parameter-mode connect text; UpdateConnectionStatus
            // rewrites text and tooltip later according to the mode.
            connectButton.Content = Strings.connectButtonName;
            this.monitorToolBar = monitorToolBar; 
            parameterToolButton = mainWindow.parameterToolButton;
            monitorToolButton = mainWindow.monitorToolButton;
            plcToolButton = mainWindow.plcToolButton;
            scopeToolButton = mainWindow.scopeToolButton;
            monitorEnableAllButton = mainWindow.monitorAllOnButton;
            monitorDisableAllButton = mainWindow.monitorAllOffButton;
            monitorPopupCtrlButton = mainWindow.monitorPopupCtrlButton;
            commsSetupButton = mainWindow.commsSetupButton;

            // The monitor-all controls and the popup button start disabled. OnOnlineStateChanged,
            // OnMonitorVisibilityChanged and OnSelectedDriveChanged turn them on later from online
            // state, monitoring state and IsAllowPopupCtrlPanel.
            monitorEnableAllButton.IsEnabled = false;
            monitorDisableAllButton.IsEnabled = false;
            monitorPopupCtrlButton.IsEnabled = false;

            //Set up event handlers
            monitorEnableAllButton.Click += OnEnableGlobalMonitorButtonClick;
            // The toolbar buttons and the matching menu items share the same two handlers, so both
            // entry points go through the same Monitor-mode and confirmation checks.
            monitorDisableAllButton.Click += OnDisableGlobalMonitorButtonClick;

            parameterToolMenuItem = mainWindow.parameterToolMenuItem;
            monitorToolMenuItem = mainWindow.monitorToolMenuItem;
            scopeToolMenuItem = mainWindow.scopeToolMenuItem;
            plcToolMenuItem = mainWindow.plcToolMenuItem;
            monitorEnableAllMenuItem = mainWindow.monitorAllOnMenuItem;
            monitorDisableAllMenuItem = mainWindow.monitorAllOffMenuItem;
            commsTypeMenuItem = mainWindow.commsTypeMenuItem;

            // The menu items are later enabled from isOnline alone, while the toolbar buttons also
            // depend on the current monitoring state.
            monitorEnableAllMenuItem.IsEnabled = false;
            monitorDisableAllMenuItem.IsEnabled = false;

            monitorEnableAllMenuItem.Click += OnEnableGlobalMonitorButtonClick;
            monitorDisableAllMenuItem.Click += OnDisableGlobalMonitorButtonClick;


            
        }

        #endregion

        /// <summary>
        /// When EKC or BlueTooth connect, this property will set value.
        /// </summary>
        #region Property
        public DriveSystemView DriveSystem
        {

            get { return driveSystemView; }

            set
            {
                // Stored first because every Update call below reads driveSystemView.
                driveSystemView = value;

                // The four refreshes run before the subscriptions, so the panel reflects the new
                // view's current state even if that view never raises a change event.
                UpdateControlList();
                UpdateOnlineStatus();
                UpdateNetworkStatus();
                UpdateConnectionStatus();

                //Set up event handlers

                driveSystemView.DrivesChanged += OnAvailableDrivesChanged;
                // Each view event is routed to a handler that re-derives the affected controls
                // from the view's properties.
                driveSystemView.OnlineStateChanged += OnOnlineStateChanged;
                driveSystemView.ConnectionStateChanged += OnConnectionStateChanged;
                driveSystemView.DriveGenerationChanged += OnDriveGenerationChanged;
                driveSystemView.ModeChanged += OnModeChanged;
                driveSystemView.SelectedDriveChanged += OnSelectedDriveChanged;

                // The panel's own buttons are hooked here rather than in the constructor, so they
                // do nothing until a drive system has been assigned.
                connectButton.Click += OnConnectButtonClick;
                addDriveButton.Click += OnAddDriveButtonClick;
                scanButton.Click += OnScanButtonClick;
                maxAddressComboBox.SelectionChanged += OnMaxScanAddressChanged;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Reflect the change 
        /// </summary>
        /// <param name="isOnline"></param>
        private void OnOnlineStateChanged(bool isOnline)
        {
            // Refreshes the scan text, network label, scan and tool locks and the add-drive text,
            // all from the view's state. The monitor-all controls are adjusted afterwards from the
            // isOnline argument.
            UpdateOnlineStatus();
            UpdateNetworkStatus();
            UpdateScanButtonStatus();
            UpdateAddNewDriveButtonText();

            // The menu items follow the online state only; the toolbar buttons below also need
            // monitoring to be in the right state.
            monitorEnableAllMenuItem.IsEnabled = isOnline;
            monitorDisableAllMenuItem.IsEnabled = isOnline;

            // Enable-all needs at least one drive not yet monitoring, and disable-all needs at
            // least one drive monitoring. Example: online with every drive monitoring gives enable
            // false and disable true; offline gives false for both, whatever the monitoring state.
            monitorEnableAllButton.IsEnabled = !DriveSystem.IsMonitorAllOngoing && isOnline;
            monitorDisableAllButton.IsEnabled = !DriveSystem.IsMonitorAllOff && isOnline;
        }

        /// <summary>
        /// Reflect the change when EKC or BlueTooth connected
        /// </summary>
        /// <param name="isConnected"></param>
        private void OnConnectionStateChanged(bool isConnected)
        {
            // Connection changes affect the connect button text, the locked settings, the drive
            // list and the network label. Online-only refreshes are not repeated here.
            UpdateConnectionStatus();
            UpdateNetworkStatus();
        }
        
        private void OnDriveGenerationChanged(int driveGeneration)
        {
            // Any generation other than None disables connect outright. Only None falls back to
            // the usual rules in UpdateConnectButtonStatus.
            if (driveGeneration != (int)DriveGeneration.None)
            {
                connectButton.IsEnabled = false;
            }
            else
            {
                UpdateConnectButtonStatus();
            }
        }

        private void OnMaxScanAddressChanged(object sender, SelectionChangedEventArgs eventArguments)
        {

            // UpdateControlList clears and refills the items, and the selection can be null during
            // that. The check skips null, so only real int items, the addresses added by
            // UpdateControlList, are written back to MaxScanAddress.
            if (maxAddressComboBox.SelectedItem != null) //Changing baud rate in communication settings dialog, results in unhandled exception.
                driveSystemView.MaxScanAddress = (int)maxAddressComboBox.SelectedItem;
        }        

        /// <summary>
        /// A scan or rescan always runs from offline, so an online view is taken offline first. The
        /// method then opens communication, scans, checks the selected drive and closes the
        /// channel. If setup fails it returns before scanning, leaving the view offline.
        /// </summary>
        private void OnScanButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (driveSystemView.IsOnline) driveSystemView.GoOffline();

            if (!driveSystemView.SetupCommunication()) { return;}

            driveSystemView.CreateOnlineDrivesFromScan();

            // Runs while the channel is still open, because the status read inside it talks to the
            // drive.
            CheckSelectedDriveStatusAndUpdateButton();

            driveSystemView.CloseCommunication();
        }

        /// <summary>
        /// Reads the extra drive status only for a selected drive that is online and uses protocol
        /// "P2", and only once per drive. Any other selection returns without touching the connect
        /// button.
        /// </summary>
        private void CheckSelectedDriveStatusAndUpdateButton()
        {
            int[] bitmask;

            if ((driveSystemView.SelectedDrive != null) && driveSystemView.SelectedDrive.IsOnline && DriveSystem.SelectedDrive.Drive.DriveCommsProtocol == "P2")
            {
                if (!driveSystemView.SelectedDrive.Drive.IsDriveStatusChecked)
                {
                    // If the read fails, IsDriveStatusChecked stays false, so a later call
                    // retries. IsDriveInExt24V is set to false, which leaves connect available.
                    if (driveSystemView.SelectedDrive.Drive.B0RDSAR(driveSystemView.SelectedDrive.Drive.Address, out bitmask))
                    {
                        driveSystemView.SelectedDrive.Drive.IsDriveStatusChecked = true;
                        // Bit 0x80 of bitmask[5] sets IsDriveInExt24V. A successful read marks the
                        // drive checked so the read happens once per drive.
                        driveSystemView.SelectedDrive.Drive.IsDriveInExt24V = (bitmask[5] & 0x80) != 0;
                    }
                    else driveSystemView.SelectedDrive.Drive.IsDriveInExt24V = false;
                }
                // UpdateConnectButtonStatus disables connect when IsDriveInExt24V is true, so the
                // flag set above decides whether connect becomes available.
                UpdateConnectButtonStatus();
            }
        }

        /// <summary>
        /// Works only in Monitor mode. If any drive lacks a MonitorDriveControl, the method returns
        /// before any flag changes, so drives are enabled all together or not at all.
        /// </summary>
        private void OnEnableGlobalMonitorButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (driveSystemView.Mode != ViewMode.Monitor) return;

            // Check whether all the drives' have monitor flagvasliable(in V3.1.2 version , each drive has monitorflag 
            //which determines which drives should appear on the monitor page)
            foreach (DriveView driveView in driveSystemView.Drives)
            {
                if (driveView.Drive.MonitorDriveControl == null) return;
            }
            foreach (DriveView driveView in driveSystemView.Drives)
            {
                // Offline drives keep their current flag; only online drives are switched to
                // monitoring.
                if (driveView.IsOnline) driveView.MonitorEnabled = true;
            }

            // Check communication when monitoring
            if (driveSystemView.IsMonitorOngoing)
            {
                // When monitoring is now on but communication cannot be opened, the handler
                // returns early. The MonitorEnabled flags set above remain, and
                // UpdateMonitorControl and the refreshes are skipped.
                if (!driveSystemView.SetupCommunication()) return;
            }

            //Refresh view
            UpdateMonitorControl();
            // The refreshes run after the flags change, so the connect text, drive list and scan
            // locks all read the new monitoring state.
            UpdateConnectionStatus();
            UpdateScanButtonStatus();
        }

        private void OnDisableGlobalMonitorButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (driveSystemView.Mode != ViewMode.Monitor) return;
            // With true, the user is asked to confirm whenever any drive reports an OTS start,
            // however many drives are monitoring. A No answer cancels before any flag changes.
            if (!CheckDrivesStartSource(true)) return;

            foreach (DriveView driveView in driveSystemView.Drives)
            {
                // Unlike enable-all, every drive is cleared, whether online or not, and no
                // MonitorDriveControl check is made.
                driveView.MonitorEnabled = false;
            }

            UpdateMonitorControl();
            UpdateConnectionStatus();
            UpdateScanButtonStatus();

            // After all flags are cleared this is normally false, so communication is closed once
            // the monitor has been stopped.
            if (!driveSystemView.IsMonitorOngoing)
            {
                driveSystemView.CloseCommunication();
            }            
        }

        private void OnConnectButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            int[] BITMASK;
            // One button serves two roles. In Parameter mode it connects or disconnects the view;
            // in Monitor mode it toggles monitoring of the selected drive. Any other mode does
            // nothing.
            switch (driveSystemView.Mode)
            {
                case ViewMode.Parameter:
                {
                    //Try to connect/setup communications
                    if (driveSystemView.IsConnected)
                    {
                        // Toggles off an existing connection: disconnect first, then close the
                        // channel the connect path opened.
                        driveSystemView.Disconnect();
                        driveSystemView.CloseCommunication();
                    }
                    else
                    {
                        //Setup communications                    
                        if (!driveSystemView.SetupCommunication()) { return;}

                        //Get the drive information and connect
                        if (driveSystemView.GetDriveInfo())
                        {
                            // Connect runs only after GetDriveInfo succeeds, on the channel opened
                            // just above.
                            driveSystemView.Connect();

                            foreach (DriveView view in driveSystemView.Drives)
                            {
                                // Each online "P2" drive whose status is not yet checked gets the
                                // status read once, and only while the view reports itself
                                // connected.
                                if (!view.Drive.IsDriveStatusChecked && driveSystemView.IsConnected && view.Drive.DriveCommsProtocol == "P2" && view.IsOnline)
                                {
                                    if (view.Drive.B0RDSAR(view.Drive.Address, out BITMASK)) //Y-Kc Drive Status (new for V3.1)
                                    {
                                        view.Drive.IsDriveStatusChecked = true;
                                        // Example: BITMASK[5] of 0xC0 has bit 0x80 set and marks
                                        // the drive as IsDriveInExt24V; 0x40 clears it.
                                        view.Drive.IsDriveInExt24V = (BITMASK[5] & 0x80) != 0;
                                    }
                                    else view.Drive.IsDriveInExt24V = false;
                                }
                            }
                        }
                    }

                    // Runs on every Parameter path, including a failed setup. A drive whose
                    // Drive.IsConnected is true locks scanning and the tool buttons in
                    // UpdateScanButtonStatus.
                    UpdateScanButtonStatus();
                    return;
                }

                case ViewMode.Monitor:
                {
                    // With no selected drive, the button does nothing in Monitor mode.
                    if (driveSystemView.SelectedDrive != null)
                    {
                        //Check for monitoring start from comms
                        if (driveSystemView.SelectedDrive.MonitorEnabled)
                        {
                            // Checked only when switching monitoring off. With false, the question
                            // appears only when exactly one drive is monitoring and some drive
                            // reports an OTS start; No cancels the toggle.
                            if (!CheckDrivesStartSource(false)) return;
                        }

                        foreach (DriveView view in driveSystemView.Drives)
                        {
                            // Any drive without a MonitorDriveControl cancels the toggle before
                            // the flag is flipped.
                            if (view.Drive.MonitorDriveControl == null) return;
                        }

                        driveSystemView.SelectedDrive.MonitorEnabled = !driveSystemView.SelectedDrive.MonitorEnabled;

                        // Check communication when monitoring
                        if (driveSystemView.IsMonitorOngoing)
                        {
                            // If communication cannot be opened, the selected drive is switched
                            // back to not monitoring. The refresh below then stops the monitor and
                            // closes the channel when no other drive is monitoring.
                            if (!driveSystemView.SetupCommunication())
                            {
                                driveSystemView.SelectedDrive.MonitorEnabled = false;
                            }
                        }

                        //Refresh the display
                        UpdateMonitorControl();
                        UpdateConnectionStatus();
                        UpdateScanButtonStatus();

                        // The channel is closed only when no drive is still monitoring; otherwise
                        // it stays open for the remaining drives.
                        if (!driveSystemView.IsMonitorOngoing)
                        {
                            driveSystemView.CloseCommunication();
                        }
                    }

                    return;
                }
            }
        }

        private void OnAddDriveButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            //If we are online, this is a "go offline" button instead...
            if (driveSystemView.IsOnline)
            {
                // No dialog is shown in this case; the button acts only as go-offline while the
                // view is online.
                driveSystemView.GoOffline();
                return;
            }

            PowerType powerType = PowerType.KW;
            string culture = CultureInfo.CurrentCulture.ToString();
            // Only the exact culture names en-US and en-CA default the dialog to HP power.
            // Every other culture, including plain "en", gets KW.
            if (culture == "en-US" || culture == "en-CA")
            {
                powerType = PowerType.HP;
            }

            // A modal dialog owned by the main window, seeded with the default power unit and the
            // view's supported drive definitions.
            NewDriveDialog dialog = new NewDriveDialog(powerType, driveSystemView.SupportedDriveDefinitions, null) { Owner = Application.Current.MainWindow };

            // ShowDialog returns a nullable bool. Anything but true, such as cancel or closing the
            // window, leaves the drive list unchanged.
            if (dialog.ShowDialog() != true) return;

            // A confirmed dialog without a Code still adds nothing. Otherwise code, definition,
            // power units and sub-code go to the view to create an offline drive.
            if (dialog.Code != null)
            {
                driveSystemView.CreateOfflineDrive(dialog.Code, dialog.Definition, dialog.PowerUnits,dialog.SubCode);
            }
        }

        /// <summary>
        /// Counts the drives that have monitoring enabled and lists the addresses of drives whose
        /// monitoring reports an OTS start. It asks the user only when such a drive exists and
        /// either all drives are being turned off or exactly one drive is monitoring. It returns
        /// false only when the user answers No.
        /// </summary>
        private bool CheckDrivesStartSource(bool isAllDisabled)
        {
            bool isCmdFromOTS = false;
            int drivesStarted = 0;
            String offendingDrives = "";

            //Check the drive is running and cmd from OTS or not
            foreach (DriveView drivev in driveSystemView.Drives)
            {
                drivesStarted += drivev.MonitorEnabled ? 1 : 0;
                if (drivev.MonitorStartCmdFromOts())
                {
                    isCmdFromOTS = true;
                    // Builds a comma list: addresses 3 and 7 give "3, 7", because the separator is
                    // added only once the text is no longer empty.
                    if (offendingDrives != "") offendingDrives += ", ";
                    offendingDrives += drivev.Drive.Address;
                }
            }

            // Example: two drives monitoring and one reporting an OTS start. With isAllDisabled
            // false the count is 2, so no question is asked and the result is true. With true, the
            // question is shown.
            if (isCmdFromOTS && (isAllDisabled || (drivesStarted == 1)))
            {
                // The offending addresses fill the warning text. Only a No result stops the
                // caller; any other result lets it continue.
                return (MainWindow.ShowQuestionMessage(string.Format(Strings.monitorDriveRunningWarnMsg, offendingDrives), "") != MessageBoxResult.No);
            }

            return true;
        }

        private void OnAvailableDrivesChanged()
        {
            // Rebuilds the tiles for the new drive set. Then every current drive's visibility
            // event is hooked, so the monitor-all buttons follow later changes.
            UpdateControlList();

            //Check visible monitor status when a drive was removed.
            foreach (DriveView drivev in DriveSystem.Drives)
            {
                drivev.MonitorVisibilityChanged += OnMonitorVisibilityChanged;
            }            
        }

        private void OnMonitorVisibilityChanged()
        {
            // Same rule as in OnOnlineStateChanged, but based on the view's own IsOnline, and the
            // menu items are left unchanged.
            monitorEnableAllButton.IsEnabled = !DriveSystem.IsMonitorAllOngoing && DriveSystem.IsOnline;
            monitorDisableAllButton.IsEnabled = !DriveSystem.IsMonitorAllOff && DriveSystem.IsOnline;
        }

        /// <summary>
        /// Show pop up window in REAL TIME CONTROL mode
        /// </summary>
        /// <param name="drive"></param>
        private void OnSelectedDriveChanged(DriveView drive)
        {
            // Outside Monitor mode, a selection change needs no update from this control.
            if (driveSystemView.Mode != ViewMode.Monitor) return;

            UpdateConnectionStatus();

            // The popup button's enabled state is taken from the view's IsAllowPopupCtrlPanel each
            // time the selection changes.
            monitorPopupCtrlButton.IsEnabled = DriveSystem.IsAllowPopupCtrlPanel;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handling double click and single click events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnSelectionItemMouseDown(object sender, MouseButtonEventArgs eventArguments)
        {
            //When Double click
            if (eventArguments.ClickCount == 2)
            {
                // Offline double clicks in Scope or Monitor mode only tell the user to scan first;
                // nothing else happens.
                if (!driveSystemView.IsOnline)
                {
                    if ((driveSystemView.Mode == ViewMode.Scope) || (driveSystemView.Mode == ViewMode.Monitor))
                    {
                        MainWindow.ShowInformationMessage(Strings.DriveMonitorScanFirst, "");
                        return;
                    }
                }

                DriveSelectionItemControl driveControlDC = sender as DriveSelectionItemControl;

                // Only DriveSelectionItemControl tiles carry a DriveView, so any other sender is
                // ignored.
                if (driveControlDC == null) return;

                DriveView driveViewDC = driveControlDC.Drive;

                switch (driveSystemView.Mode)
                {
                    //Start monitoring
                    case ViewMode.Monitor:                            
                    {
                        // In Monitor mode, a double click on an offline drive does nothing.
                        if (driveViewDC.IsOnline)
                        {
                            // Confirmation is needed only when this drive is being switched off;
                            // turning it on never asks.
                            if (driveViewDC.MonitorEnabled)
                            {
                                if (!CheckDrivesStartSource(false)) return;
                            }

                            foreach (DriveView view in driveSystemView.Drives)
                            {
                                if (view.Drive.MonitorDriveControl == null) return;
                            }

                            // Same toggle as the Monitor-mode connect button, applied to the
                            // clicked tile rather than the selected drive.
                            driveViewDC.MonitorEnabled = !driveViewDC.MonitorEnabled;

                            // Check communication when monitoring
                            if (driveSystemView.IsMonitorOngoing)
                            {
                                // Unlike the connect button path, a failed setup here returns with
                                // the drive's flag already toggled and skips UpdateMonitorControl
                                // and the refreshes.
                                if (!driveSystemView.SetupCommunication()) return;
                            }

                            UpdateMonitorControl();
                            UpdateScanButtonStatus();
                            UpdateOnlineStatus();
                            UpdateConnectionStatus();

                            if (!driveSystemView.IsMonitorOngoing)
                            {
                                driveSystemView.CloseCommunication();
                            }                            
                        }

                        return;
                    }

                    //Upload file when double click
                    case ViewMode.Parameter:
                    {
                        // The drive's current group index is copied to its DriveSupport on every
                        // Parameter double click, whether or not an upload follows.
                        driveViewDC.Drive.DriveSupport.CurrentSelectedGroup = driveViewDC.Drive.CurrentGroupIndex;

                        // Uploads only for an online drive that is not connected. The channel is
                        // opened for the upload and closed afterwards, and a failed upload shows a
                        // no-reply error before closing.
                        if (driveViewDC.IsOnline && !driveViewDC.IsConnected)
                        {
                            if (!driveSystemView.SetupCommunication()) { return;}

                            if (!driveViewDC.ParameterTable.UploadFromDrive())
                            {
                                MainWindow.ShowErrorMessage(Strings.DriveSupportNoReplyFromDrive, "");
                            }

                            driveSystemView.CloseCommunication();
                        }
                        return;
                    }

                    //Trigger when double click
                    case ViewMode.Scope:
                    {
                        // Uses the view's SelectedDrive, not the clicked tile, and signals the
                        // double press only when that drive has trigger data.
                        if (driveSystemView.SelectedDrive.Drive.DriveHasTriggerData)
                        {
                            driveSystemView.DoubleKeyPressEvent(true);
                        }
                        return;
                    }

                    default:
                    {
                        return;
                    }
                }
            }


            // Single click: in Monitor mode nothing can be selected while offline.
            if(!driveSystemView.IsOnline && driveSystemView.Mode == ViewMode.Monitor) return; //cannot select when offline

            DriveSelectionItemControl driveControl = sender as DriveSelectionItemControl;
            if (driveControl != null)
            {
                // Offline in Scope mode, a click changes only the scope drive and leaves
                // SelectedDrive and the connection flags alone.
                if (!driveSystemView.IsOnline && driveSystemView.Mode == ViewMode.Scope) //can select only scope.
                {
                    driveSystemView.SelectedScopeDrive = driveControl.Drive;
                }
                else
                {                    
                    // At most one DriveView is expected to be connected. If one is, every
                    // connected flag is cleared here and set again on the new selection below, so
                    // the connection moves to the clicked tile.
                    bool switchIsConnect = false;
                    int[] BITMASK;

                    foreach (DriveView driveView in driveSystemView.Drives)
                    {
                        if (driveView.IsConnected)
                        {
                            switchIsConnect = true; //There is only one DriveView which is IsConnnect = true:
                            break;
                        }
                    }

                    if (switchIsConnect)
                    {
                        foreach (DriveView driveView in driveSystemView.Drives)
                        {
                            if (driveView.IsConnected)
                            {
                                driveView.IsConnected = false;
                            }
                        }
                    }

                    driveSystemView.SelectedDrive = driveControl.Drive;
                    // Same group-index copy as the Parameter double-click path, so the selection
                    // and a double click leave DriveSupport in the same state.
                    driveSystemView.SelectedDrive.Drive.DriveSupport.CurrentSelectedGroup = driveSystemView.SelectedDrive.Drive.CurrentGroupIndex;

                    #region readdrive status bug

                    // Status is read once per online "P2" drive, on a channel opened and closed
                    // just for this read. If setup fails the drive stays unchecked and
                    // IsDriveInExt24V is not changed.
                    if (!driveSystemView.SelectedDrive.Drive.IsDriveStatusChecked && driveSystemView.SelectedDrive.IsOnline && DriveSystem.SelectedDrive.Drive.DriveCommsProtocol == "P2")
                    {
                        if (driveSystemView.SetupCommunication())
                        {
                            if (driveSystemView.SelectedDrive.Drive.B0RDSAR(driveSystemView.SelectedDrive.Drive.Address, out BITMASK))
                            {
                                driveSystemView.SelectedDrive.Drive.IsDriveStatusChecked = true;
                                driveSystemView.SelectedDrive.Drive.IsDriveInExt24V = (BITMASK[5] & 0x80) != 0;
                            }
                            else driveSystemView.SelectedDrive.Drive.IsDriveInExt24V = false;
                            driveSystemView.CloseCommunication();
                        }
                    }

                    #endregion

                    // Refreshed after the status read, so a drive flagged IsDriveInExt24V is shown
                    // with connect disabled.
                    UpdateConnectButtonStatus();
                    UpdateScanButtonStatus();

                    // Restores the connection on the newly selected drive only if some drive was
                    // connected before the click.
                    if (switchIsConnect)
                    {
                        driveSystemView.SelectedDrive.IsConnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Tell the driveView to start monitoring or stop monitoring
        /// 2012年7月31日
        /// </summary>
        private void UpdateMonitorControl()
        {
            // Starts the view's monitoring when any drive is still flagged and stops it otherwise.
            // Every monitor toggle calls this after changing flags.
            if (driveSystemView.IsMonitorOngoing)
            {
                driveSystemView.ConnectMonitor();
            }
            else
            {
                driveSystemView.DisconnectMonitor();
            }
        }

        /// <summary>
        /// Create a single Control tile
        /// 2012年7月24日
        /// </summary>
        /// <param name="driveView"></param>
        /// <returns></returns>
        private DriveSelectionItemControl CreateSelectionItemControl(DriveView driveView)
        {
            DriveSelectionItemControl selectionItemControl = null;

            selectionItemControl = new DriveSelectionItemControl
            {
                Drive = driveView,
            };

            //Subscribe to the change of the logging control's status so we can act appropriately
            //when graphing is enabled by FBD project
            if (driveView.ScopeViews != null)
            {
                // Only drives with ScopeViews feed logging state changes into ScopeStateChanged,
                // which locks tiles while logging runs.
                driveView.ScopeViews.LoggingControllerView.StateChanged += ScopeStateChanged;
            }

            // The tile is appended to the panel, and its DriveClick goes to
            // OnSelectionItemMouseDown, which holds all selection logic.
            driveStackPanel.Children.Add(selectionItemControl);

            selectionItemControl.DriveClick += OnSelectionItemMouseDown;

            return selectionItemControl;
        }

        /// <summary>
        /// Update the drive selection list based on the mode and online status
        /// 2012年7月24日
        /// </summary>
        private void UpdateControlList()
        {
            // Example: MinAddress 1 and MaxAddress 4 fill the box with the ints 1, 2, 3 and 4. The
            // selection is then set back from MaxScanAddress.
            maxAddressComboBox.Items.Clear();
            for (int i = driveSystemView.MinAddress; i <= driveSystemView.MaxAddress; i++)
            {
                maxAddressComboBox.Items.Add(i);
            }

            maxAddressComboBox.SelectedItem = driveSystemView.MaxScanAddress;

            foreach (var child in driveStackPanel.Children)
            {
                // use as so we don't throw if the control is not a DriveSelectionItemControl
                ((Control)child as DriveSelectionItemControl)?.Cleanup();
            }
            // Old tiles get Cleanup before the panel is emptied, and the list is rebuilt from
            // scratch on every call.
            driveStackPanel.Children.Clear();

            // Not connected: online shows every drive. Offline shows only the monitor drive in
            // Monitor mode, only ScopeDrives in Scope mode, and every drive in other modes.
            if (!driveSystemView.IsConnected)
            {
                //Work out the list of items to show in the selection list
                if (driveSystemView.IsOnline)
                {
                    //If we are online, show any online drives
                    foreach (DriveView driveView in driveSystemView.Drives)
                    {
                        CreateSelectionItemControl(driveView);
                    }
                }
                else
                {
                    //we are offline, If we are in scope mode, only show drives with files loaded
                    //that have available trigger data...
                    if (driveSystemView.Mode == ViewMode.Monitor)
                    {
                        //Make sure the monitor drive is on the list...
                        if(driveSystemView.MonitorDrive != null)
                        {
                            CreateSelectionItemControl(driveSystemView.MonitorDrive);
                        }
                    }
                    else if (driveSystemView.Mode == ViewMode.Scope)
                    {
                        //If we are in scope mode, only show drives with files loaded
                        //that have available trigger data...
                        foreach (DriveView driveView in driveSystemView.ScopeDrives)
                        {
                            CreateSelectionItemControl(driveView);
                        }
                    }
                    else
                    {
                        foreach (DriveView driveView in driveSystemView.Drives)
                        {
                            CreateSelectionItemControl(driveView);
                        }
                    }
                }

                // The connect button is re-evaluated after the rebuild in the not-connected case.
                UpdateConnectButtonStatus();
            }
            else
            {
                //We are offline and hence connected...
                if (!driveSystemView.IsOnline)
                {
                    // While connected and online, the connect button keeps whatever state it
                    // already has.
                    UpdateConnectButtonStatus();
                }

                // While connected, only drives whose data source is Online get a tile.
                foreach (DriveView driveView in driveSystemView.Drives)
                {
                    // Because we are in a connected state we don't show any offline drive options
                    if (driveView.DataSource == DriveDataSource.Online)
                    {
                        // Show online drives

                        DriveSelectionItemControl control = CreateSelectionItemControl(driveView);
                        if (control != null)
                        {
                            // IsConnected is true in this branch, so this disables tiles whose
                            // drive is IsDriveInExt24V and enables all others.
                            control.IsEnabled = !control.Drive.Drive.IsDriveInExt24V ? true : !driveSystemView.IsConnected;
                        }
                    }                    
                }
            }
            
        }

        /// <summary>
        /// When a button should not appear in any condition,
        /// no matter connect or not, this function should be called instead of the Update function.
        /// 2012年12月10日
        /// </summary>
        private void UpdateConnectButtonVisibility()
        {
            // Connect is always visible in Parameter mode and visible in Monitor mode only while
            // online. Scope and other modes collapse it.
            if (driveSystemView.Mode == ViewMode.Parameter ||
                (driveSystemView.Mode == ViewMode.Monitor && driveSystemView.IsOnline))//v3.2
            {
                connectButton.Visibility = Visibility.Visible;
            }
            else
            { connectButton.Visibility = Visibility.Collapsed; }
        }

        /// <summary>
        /// Update the connect button status, based on the mode and the selected drive
        /// 2012年7月24日
        /// </summary>
        private void UpdateConnectButtonStatus()
        {
            // Visibility is refreshed first. Enabling then needs a selected drive, an Online data
            // source, an online view and IsDriveInExt24V false; the first failing check disables
            // the button.
            UpdateConnectButtonVisibility();
            if (driveSystemView.SelectedDrive != null)
            {
                //If the drive is offline, disable the button. Doesn't even make sense to have this enabled as a possibility.
                if (driveSystemView.SelectedDrive.DataSource != DriveDataSource.Online)
                {
                    connectButton.IsEnabled = false;
                }
                else if (!driveSystemView.IsOnline)
                {
                    connectButton.IsEnabled = false;
                }
                else if (driveSystemView.SelectedDrive.Drive.IsDriveInExt24V)
                {
                    connectButton.IsEnabled = false;
                }
                else
                {
                    connectButton.IsEnabled = true;
                }
            }
            else
            {
                connectButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reflect the online status on the UI.
        /// 2013年1月24日
        /// </summary>
        private void UpdateOnlineStatus()
        {
            // Online switches the scan button to its rescan text and enables connect without the
            // selected-drive checks of UpdateConnectButtonStatus. Offline disables connect.
            if (driveSystemView.IsOnline)
            {
                scanButton.Content = Strings.rescanButtonName;
                scanButton.ToolTip = Strings.rescanButtonTooltip;
                connectButton.IsEnabled = true; //when rescan, connect should reenable.
            }
            else
            {
                scanButton.Content = Strings.scanButtonName;
                scanButton.ToolTip = Strings.scanButtonTooltip;
                connectButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Update the connect button status, based on the mode and the selected drive
        /// 2012年7月24日
        /// </summary>
        private void UpdateConnectionStatus()
        {
            // Parameter mode: the text toggles between connect and disconnect. While connected,
            // the scan range and both comms controls are locked, and they are unlocked again on
            // disconnect.
            if ((driveSystemView.Mode == ViewMode.Parameter))
            {
                //Update status of connected state in Parameter mode
                if (driveSystemView.IsConnected)
                {
                    //Display the disconnect button
                    connectButton.Content = Strings.disconnectButtonName;
                    connectButton.ToolTip = Strings.disconnectButtonTooltip;

                    //Disable the ability to change the selected drives
                    maxAddressComboBox.IsEnabled = false;
                    scanRangeTextBlock.IsEnabled = false;
                    commsSetupButton.IsEnabled = false;
                    commsTypeMenuItem.IsEnabled = false;
                }
                else
                {                    
                    //Display the connect button
                    connectButton.Content = Strings.connectButtonName;
                    connectButton.ToolTip = Strings.connectButtonTooltip;

                    //Enable the ability to change the selected drives
                    maxAddressComboBox.IsEnabled = true;
                    scanRangeTextBlock.IsEnabled = true;
                    commsSetupButton.IsEnabled = true;
                    commsTypeMenuItem.IsEnabled = true;
                }
            }
            else if ((driveSystemView.Mode == ViewMode.Monitor) && driveSystemView.SelectedDrive != null)
            {
                //Update status of connected state in Monitor mode
                if (driveSystemView.SelectedDrive.MonitorEnabled)
                {
                    //Display the "Disconnect Monitor" button
                    connectButton.Content = Strings.disconnectMonitorButtonName;
                    connectButton.ToolTip = Strings.disconnectMonitorButtonTooltip;
                }
                else
                {
                    //Display the "Connect monitor" button
                    connectButton.Content = Strings.connectMonitorButtonName;
                    connectButton.ToolTip = Strings.connectMonitorButtonTooltip;
                }
            }

            // Every call ends by rebuilding the tiles, so any connection refresh also recreates
            // the whole drive list.
            UpdateControlList();
        }

        /// <summary>
        /// Update the status of the network connection label, based on whether we are
        /// online or connected
        /// 2012年7月24日
        /// </summary>
        private void UpdateNetworkStatus()
        {
            // Connected takes priority over online. Connected and online-only both use the online
            // image but different labels; offline uses the offline image.
            if (driveSystemView.IsConnected)
            {
                networkLabel.Content = Strings.networkConnectedLabelName;
                connectionImage.Source = onlineImage;
            }
            else
            {
                if (driveSystemView.IsOnline)
                {
                    networkLabel.Content = Strings.networkOnlineLabelName;
                    connectionImage.Source = onlineImage;
                }
                else
                {
                    networkLabel.Content = Strings.networkOfflineLabelName;
                    connectionImage.Source = offlineImage;
                }
            }

        }

        /// <summary>
        /// Update the UI based on the change of mode
        /// 2012年7月24日
        /// </summary>
        private void OnModeChanged()
        {
            // Parameter and Scope show and enable add-drive; every other mode, Monitor included,
            // collapses it.
            switch (driveSystemView.Mode)
            {
                //If parameter mode, the add/remove/rescan buttons should be visible
                case ViewMode.Parameter:
                    {
                        addDriveButton.Visibility = Visibility.Visible;
                        addDriveButton.IsEnabled = true;
                        break;
                    }

                //If scope mode, the rescan button should be invisible
                case ViewMode.Scope:
                    {
                        addDriveButton.Visibility = Visibility.Visible;
                        addDriveButton.IsEnabled = true;
                        break;
                    }

                //in monitor mode, rescan shouldn't disappear, only disable. (only used in monitor and scope mode)
                default:
                    {
                        addDriveButton.Visibility = Visibility.Collapsed;
                        break;
                    }
            }

            // Refreshes run in order: visibility, connection text (which rebuilds the list), the
            // list again, scan text, scan locks, then add-drive text.
            UpdateConnectButtonVisibility();
            UpdateConnectionStatus();
            UpdateControlList();
            UpdateOnlineStatus();
            UpdateScanButtonStatus();
            UpdateAddNewDriveButtonText();

            //We only need the toolbar in Monitor mode
            if (driveSystemView.Mode == ViewMode.Monitor)
            {
                monitorToolBar.Visibility = Visibility.Visible;                
                monitorEnableAllButton.Visibility = Visibility.Visible;
                monitorDisableAllButton.Visibility = Visibility.Visible;
                monitorEnableAllMenuItem.Visibility = Visibility.Visible;
                monitorDisableAllMenuItem.Visibility = Visibility.Visible;
                // In Monitor mode the popup button is shown only when the branding flag allows it;
                // its enabled state comes from OnSelectedDriveChanged.
                if (Branding.enablePopupCtrlButton)
                {
                    monitorPopupCtrlButton.Visibility = Visibility.Visible;
                }
                else
                {
                    monitorPopupCtrlButton.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                monitorToolBar.Visibility = Visibility.Collapsed;
                monitorEnableAllButton.Visibility = Visibility.Collapsed;
                monitorDisableAllButton.Visibility = Visibility.Collapsed;
                monitorEnableAllMenuItem.Visibility = Visibility.Collapsed;
                monitorDisableAllMenuItem.Visibility = Visibility.Collapsed;
                monitorPopupCtrlButton.Visibility = Visibility.Collapsed;
            }

            //avoid refresh error when during connecting a new device in paramter mode.
            CheckSelectedDriveStatusAndUpdateButton();

        }

        /// <summary>
        /// When Scope logging state changed, some items should be locked.
        /// </summary>
        /// <param name="state"></param>
        private void ScopeStateChanged(LoggingState state)
        {
            // Scan and tool locks are recomputed for every logging state before the tiles are
            // adjusted.
            UpdateScanButtonStatus();

            switch (state)
            {
                // Idle, waiting and pre-trigger states re-enable every tile's descriptor. Any
                // other state disables the descriptors of all tiles except the selected drive's.
                case LoggingState.Idle:
                case LoggingState.WaitingForTrigger:
                case LoggingState.PauseWaitingTrigger:
                case LoggingState.RecordingPreTrigger:
                    {
                        foreach (var child in driveStackPanel.Children)
                        {
                            // use as so we don't throw if the control is not a DriveSelectionItemControl
                            ((Control)child as DriveSelectionItemControl)?.EnableDescriptor();
                        }

                        break;
                    }

                default:
                    {
                        foreach (Control child in driveStackPanel.Children)
                        {
                            if (((DriveSelectionItemControl)child).Drive.IsSelected == false)
                            {
                                (child as DriveSelectionItemControl)?.DisableDescriptor();
                            }
                        }
                        break;                        
                    }
            }
        }

        /// <summary>
        /// Switch ADD NEW DRIVE and DISCONNECT button appearance
        /// 2012年12月14日
        /// </summary>
        private void UpdateAddNewDriveButtonText()
        {
            // Parameter and Scope label the button go-offline while online and add-drive while
            // offline, matching OnAddDriveButtonClick. Other modes leave it unchanged.
            switch (driveSystemView.Mode)
            {
                case ViewMode.Parameter:
                    {
                        addDriveButton.IsEnabled = true;
                        if (driveSystemView.IsOnline)
                        {
                            addDriveButton.Content = Strings.offlineButtonName;
                            addDriveButton.ToolTip = Strings.offlineButtonTooltip;
                        }
                        else
                        {
                            addDriveButton.Content = Strings.addDriveButtonName;
                            addDriveButton.ToolTip = Strings.addDriveButtonTooltip;
                        }
                        break;
                    }
                case ViewMode.Scope:
                    {
                        addDriveButton.IsEnabled = true;
                        if (driveSystemView.IsOnline)
                        {
                            addDriveButton.Content = Strings.offlineButtonName;
                            addDriveButton.ToolTip = Strings.offlineButtonTooltip;
                        }
                        else
                        {
                            addDriveButton.Content = Strings.addDriveButtonName;
                            addDriveButton.ToolTip = Strings.addDriveButtonTooltip;
                        }
                        break;
                    }
                
            }
        }

        /// <summary>
        /// Reflect the change at UI based on the scan status
        /// 2013年1月24日
        /// </summary>
        private void UpdateScanButtonStatus()
        {
            // Everything is unlocked first. In the current mode, the first active drive locks
            // scanning and disables all tool controls through UpdateMainMenu(0). With no active
            // drive, that mode's mask is applied instead.
            addDriveButton.IsEnabled = true; //Reappear the ADD DRIVE button
            scanButton.IsEnabled = true; //reset the button first
            maxAddressComboBox.IsEnabled = true;
            scanRangeTextBlock.IsEnabled = true;
            bool noDriveActive = true;
            

            if (driveSystemView.Mode == ViewMode.Monitor)
            {
                foreach (DriveView driveView in driveSystemView.Drives)
                {
                    if (driveView.MonitorEnabled) //If monitor status of a drive is not false
                    {
                        scanButton.IsEnabled = false;
                        maxAddressComboBox.IsEnabled = false;
                        scanRangeTextBlock.IsEnabled = false;

                        // 0 clears every bit, so all four tool buttons, their menu items and both
                        // comms controls are disabled while any drive is monitoring.
                        UpdateMainMenu(0);
                        noDriveActive = false;
                        break;
                    }
                }
                if (noDriveActive == true)
                {
                    // 61 is 32+16+8+4+1. Parameter, plc, scope and comms stay enabled, while the
                    // monitor tool is disabled because it is already the current mode.
                    UpdateMainMenu(61);
                }
            }
            else if (driveSystemView.Mode == ViewMode.Scope)
            {
                foreach (DriveView driveView in driveSystemView.Drives)
                {
                    // ScopeViews is null for some drives and is checked before its logging
                    // controller. In Scope mode, add-drive is locked as well.
                    if (driveView.ScopeViews != null && driveView.ScopeViews.LoggingControllerView.ScopeFunctionEnabled) //When the drive is running.
                    {
                        addDriveButton.IsEnabled = false;
                        scanButton.IsEnabled = false;
                        maxAddressComboBox.IsEnabled = false;
                        scanRangeTextBlock.IsEnabled = false;

                        UpdateMainMenu(0);
                        noDriveActive = false;
                        break;
                    }
                }
                if (noDriveActive == true)
                {
                    // 55 is 32+16+4+2+1. Parameter, monitor, plc and comms stay enabled, while the
                    // scope tool is disabled.
                    UpdateMainMenu(55);
                }
            }
            else if (driveSystemView.Mode == ViewMode.Parameter)
            {
                foreach (DriveView driveView in driveSystemView.Drives)
                {
                    // Reads the Drive object's IsConnected, not the DriveView flag that
                    // OnSelectionItemMouseDown moves between tiles.
                    if (driveView.Drive != null && driveView.Drive.IsConnected) //When a single drive(s) has become connected.
                    {
                        addDriveButton.IsEnabled = false;
                        scanButton.IsEnabled = false;
                        maxAddressComboBox.IsEnabled = false;
                        scanRangeTextBlock.IsEnabled = false;

                        UpdateMainMenu(0);
                        noDriveActive = false;
                        break;
                    }
                }
                if (noDriveActive == true)
                {
                    // 62 is 32+16+8+4+2. Monitor, plc, scope and comms stay enabled, while the
                    // parameter tool is disabled.
                    UpdateMainMenu(62);
                }
            }
        }

        /// <summary>
        /// Update enable status of main menu interface(scanningbutton)
        /// 2013年1月24日
        /// Parameter = 1, Monitor = 2, plc = 4, scope = 8.
        /// </summary>
        private void UpdateMainMenu(int mode)
        {
            // Each button and menu-item pair follows one bit of mode: 1 parameter, 2 monitor, 4
            // plc, 8 scope, and 32 the comms setup button and comms type menu item.
            parameterToolButton.IsEnabled = ((mode & 1) == 1);
            parameterToolMenuItem.IsEnabled = ((mode & 1) == 1);
            monitorToolButton.IsEnabled = ((mode & 2) == 2) ;
            monitorToolMenuItem.IsEnabled = ((mode & 2) == 2);
            plcToolButton.IsEnabled = ((mode & 4) == 4);
            plcToolMenuItem.IsEnabled = ((mode & 4) == 4);
            scopeToolButton.IsEnabled = ((mode & 8) == 8);
            scopeToolMenuItem.IsEnabled = ((mode & 8) == 8);
            commsSetupButton.IsEnabled = ((mode & 32) == 32);
            commsTypeMenuItem.IsEnabled = ((mode & 32) == 32);
        }

        #endregion
    }
}
