/*
 * Hosts the main application shell and runs the whole startup sequence in its constructor. It
 * fixes culture and branded visibility, handles the licence agreement, shows the splash screen and
 * routes the Notification callbacks here. It then configures DriveSupport from branding, builds
 * the shared DriveSystemView, runs update checks and exits when no definition files remain.
 * Finally it creates the available tools and picks the first one from a launch file or the splash
 * screen. LoadSelectedTool swaps one tool into toolAreaGrid, and SetMonitorMode moves the drive
 * selection parts. The menu handlers, close handling and message helpers all act on the same
 * driveSupport, driveSystemView and saved settings.
 */
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Microsoft.Win32;
using Elrivia.Parameters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom;
using System.Diagnostics;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region - Constants -
        /// <summary>
        /// Default window size, plus the margin left free when the primary screen is smaller;
        /// AdjustWindowSize uses all three.
        /// </summary>
        private const double DefaultHeight = 750;
        private const double DefaultWidth = 1000;
        private const double DefaultOffset = 50;
        #endregion

        #region - Fields -
        /// <summary>
        /// Created once. SetMonitorMode moves its inner borders into monitorGrid and
        /// monitorDriveGrid for monitor mode and back again afterwards.
        /// </summary>
        private readonly DriveSelectionControl driveSelectionControl;
        /// <summary>
        /// Two columns: the drive selection control in an auto-width column, and toolAreaGrid in
        /// the remaining width. It sits in mainWindowDockPanel for every tool except Monitor.
        /// </summary>
        private readonly Grid driveSelectionControlGrid = new Grid();
        /// <summary>
        /// Configured from branding in the constructor. LoadSelectedTool keeps its monitor and
        /// scope flags and its parameter timer in step with the selected tool.
        /// </summary>
        private readonly DriveSupport.DriveSupport driveSupport;
        /// <summary>
        /// Shared by all tools, dialogs and the update manager; built once in the constructor.
        /// </summary>
        private readonly DriveSystemView driveSystemView;
        /// <summary>
        /// Saved language setting. SetUiLanguage keeps this field and the saved setting equal, and
        /// the language click handlers compare against it to skip repeats.
        /// </summary>
        private LanguageEnum languageIndex;
        private readonly LicenseMenuManager licenseManager;
        /// <summary>
        /// Null unless the monitor tool is available, hence the null-conditional calls on it.
        /// </summary>
        private Elrivia.Monitor.MonitorToolControl monitorTool;
        /// <summary>
        /// Two columns: the drive stack panel border in monitor mode, and the monitor tool in
        /// column 1. This grid is the content of monitorScrollViewer.
        /// </summary>
        private readonly Grid monitorDriveGrid = new Grid();
        /// <summary>
        /// Replaces driveSelectionControlGrid in monitor mode. It has one column, with rows for the
        /// connection panel, the scrolling monitor area, and the drive buttons with the message
        /// text.
        /// </summary>
        private readonly Grid monitorGrid = new Grid();

        /// <summary>
        /// Handed to the monitor tool to write into. It is added to monitorGrid whenever monitor
        /// mode is entered without it, and removed again when monitor mode ends.
        /// </summary>
        private readonly TextBlock monitorMessageTextBlock = new TextBlock();
        private readonly ScrollViewer monitorScrollViewer = new ScrollViewer();

        /// <summary>
        /// The parameter, PLC and scope tools are created only when available, so each of these may
        /// stay null.
        /// </summary>
        private Elrivia.Parameters.ParameterToolControl parameterTool;
        private Elrivia.Plc.PlcToolControl plcTool;
        /// <summary>
        /// A single instance, shared through static properties with the drive and table classes and
        /// with the scope tool.
        /// </summary>
        private ProgressIndicator progressIndicator;
        private ProjectManager projectManager;
        private Elrivia.Scope.ScopeToolControl scopeTool;
        /// <summary>
        /// Shown from the constructor until the first tool is chosen. It also owns the startup
        /// update dialog and the BLE driver error box.
        /// </summary>
        private readonly SplashScreen splashScreen;
        /// <summary>
        /// Thread culture name captured before the saved language is applied; used when Auto is
        /// selected.
        /// </summary>
        private string systemLanguage;
        private readonly ToolSelector toolSelector;
        /// <summary>
        /// Holds at most one tool control; LoadSelectedTool clears it on every switch.
        /// </summary>
        private readonly Grid toolAreaGrid = new Grid();
        private readonly UpdateMenuManager updateMenuManager;
        /// <summary>
        /// Set only by UpdateLanguageChangeSetting and read by FormatString. Before the first
        /// SetUiLanguage call it is null, and ResourceManager.GetString treats a null culture as
        /// the thread's current UI culture.
        /// </summary>
        private System.Globalization.CultureInfo currentCultureInfo;

        #endregion

        #region - Constructors -
        public MainWindow()
        {
            // Setup the language and culture for the application UI and string resources.
            SetupLanguageAndCulture();

            // SetupLanguageAndCulture runs first so that string lookups made while the markup
            // loads already use the chosen culture. Every named control used below exists only
            // after this call.
            InitializeComponent();

            // Apply visibility settings based up the user's choice.
            SetupVisibility();

			// Needs monitorToolBar from InitializeComponent, and must exist before
			// CreateMonitorToolSpecificControls places it in a grid.
			driveSelectionControl = new DriveSelectionControl(monitorToolBar);

			CreateMonitorToolSpecificControls();

			toolSelectionToolBar.Visibility = App.BoolToVisibility(Branding.displaySelectorIcon);
			toolsMenuItem.Visibility = App.BoolToVisibility(Branding.displaySelectorIcon);
			// Availability starts from branding; PlcToolAvailable is narrowed further once the
			// drive system view reports whether PLC data exists.
			toolSelector = new ToolSelector
				               {
					               ParameterToolAvailable = Branding.enableParameterTool,
					               PlcToolAvailable = Branding.enablePlcTool,
					               ScopeToolAvailable = Branding.enableScopeTool,
					               MonitorToolAvailable = Branding.enableMonitorTool
				               };

			// The startup usage warning waits until the window has rendered.
			ContentRendered += MainWindow_ContentRendered;
            // show license agreement if checkFW is true and there is a fw upgrade.
            bool upgradeFW = false;
            // check already agreed on license or need new agreement
            bool showLicense = Branding.showLicenseAgreement;
            // A saved agreed version that differs from the running assembly's version marks the
            // first start of this build. upgradeFW then forces the update checks and the BLE
            // driver install further down.
            if (Elrivia.OptiToolsStudio.Properties.Settings.Default.LicenseVersionAgreed != Assembly.GetExecutingAssembly().GetName().Version.ToString())
            {
                upgradeFW = true;
                if (showLicense == true)
                {
                    // Shown before the main window exists, so the agreement window has no owner.
                    // Disagreeing or closing it shuts the application down.
                    ShowUserAgreementWindow(true);
                }
                else
                {
                    // Don't have a license agreement - store this fact!!
                    Elrivia.OptiToolsStudio.Properties.Settings.Default.LicenseVersionAgreed = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // When there is no agreement to show, the current version is recorded straight
                    // away so later starts see no change.
                    Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
                }
            }
            if (showLicense == false)
            {
                userAgreementMenuItem.Visibility = Visibility.Collapsed;
                thirdPartyMenuItem.Visibility = Visibility.Collapsed;
            }

            // Shows status for the rest of startup; its message changes at each stage below.
            splashScreen = new SplashScreen(Version);
            splashScreen.Show();
            splashScreen.StatusMessage = Strings.splashScreenLoadingApplicationText;

            // Assigned before DriveSupport and DriveSystemView are created, so calls back from the
            // support layer during their setup already reach this window's formatting, branding
            // lookup and dialog methods.
            Notification.FormatString = FormatString;
            Notification.ResourcedInt = ResourceInt;
            Notification.ResourcedBool = ResourceBool;
            Notification.ShowNotification = ShowNotification;
            Notification.ShowOpenFileNotification = ShowOpenFileNotification;
            Notification.ShowWarning = ShowFirmwareUpgradeWarningNotification;
            Notification.ShowReleaseNotes = ShowReleaseNotes;
            Notification.SelectNfcReader = SelectNfcReader;
            Notification.ShowFirmwareUpgradeInfo = ShowFirmwareUpgradeInfo;

           // Every setting is copied from branding before DriveSystemView wraps this instance.
           driveSupport = new DriveSupport.DriveSupport();
           driveSupport.AppName = BrandingStrings.applicationName;
           driveSupport.DefaultDriveType = BrandingStrings.defaultDriveType;
           driveSupport.IsPDriveSupported = Branding.PDriveSupported;
           driveSupport.S6SCKY = Branding.signingKeyPublic;
           driveSupport.FirmwareBadge = Branding.firmwareBadge;
           driveSupport.FirmwareManf = BrandingStrings.firmwareManufacturer;
           driveSupport.FirmwareBadgeE2Min = Branding.firmwareBadgeE2Min;
           driveSupport.FirmwareBadgeE2Max = Branding.firmwareBadgeE2Max;
           driveSupport.FirmwareBadgeC2 = Branding.firmwareBadgeC2;
		   driveSupport.IsDriveCtrlModeHandled = Branding.driveCtrlModeHandled;
		   driveSupport.KeyVersion = Branding.KeyVersion;
           driveSupport.CheckDDFSBranding = Branding.CheckDDFSBranding;
           driveSupport.SwapDefaultCommands_P2 = Branding.SwitchDefaultMessages_P2;

           if (driveSupport != null && !driveSupport.CheckP2EcoDDFs())
           {
               convertDriveTypeMenuItem.IsEnabled = false;
           }

           Title = BrandingStrings.applicationName;

            // The static progress hooks are set before DriveSystemView is constructed.
            SetupProgressIndicator();

            // The checking message appears only when automatic downloads are on, even though the
            // update block below can also run for a new version or for missing files.
            if (Elrivia.OptiToolsStudio.Properties.Settings.Default.DownloadDDFAuto)
                splashScreen.StatusMessage = Strings.splashScreenCheckingForUpdatesText;

            // Apply any global Drive Support configuration - to avoid static members!
            DriveSystemView.CompanyName = BrandingStrings.companyName;

            // Note that Opti Tools needs PLC data capability in order to read the base parameter set from the drive.
            driveSystemView = new DriveSystemView(driveSupport, toolSelector.PlcToolAvailable || Branding.allowDownloadPLCDataInParameterTool, toolSelector.MonitorToolAvailable, toolSelector.ScopeToolAvailable);
            // Taken before any update, so missing definition files force the update block below.
            bool anyDDF = driveSupport.LD3GTDVISLT().Any();
            if (toolSelector.PlcToolAvailable)
            {
                // The PLC tool stays available only when the view actually holds PLC data.
                toolSelector.PlcToolAvailable = driveSystemView.PlcData != null;
            }
            // Comms type and serial port changes refresh the status bar text through
            // UpdateStatusTextBlock.
            driveSystemView.SelectedDriveChanged += OnSelectedDriveChanged;
            driveSystemView.CommsTypeChanged += UpdateStatusTextBlock;
            driveSystemView.SerialPortChanged += UpdateStatusTextBlock;
            // By default, this should display the comms setting with the currently referenced drive.
            statusTextBlock.Text = driveSystemView.CommsSettingDescription(true);
            commsTextBlock.Text = Strings.statusBarCommsLabel + " - " + driveSystemView.CommsSettingDescription(false);
            commsTextBlock.Visibility = Visibility.Collapsed;
            commsLedControl.Visibility = Visibility.Collapsed;
            plcLedControl.Visibility = Visibility.Collapsed;
            // Its restart and update events only change the splash screen message.
            updateMenuManager = new UpdateMenuManager(driveSystemView);
            updateMenuManager.RestartWindow += RestartMainWindow;
            updateMenuManager.UpdateWindow += UpdateMainWindow;

            // Set only by CheckForOptitoolsUpdates; it stays false when the update block is
            // skipped.
            bool ddfUpdate = false;
            // delete update files even when new seb_ddfs is released and no need to download again since it has just updated.
            driveSystemView.DeleteFirmwareFiles();
            // The two auto-update menu items act as a pair: exactly one is checked, matching the
            // saved DownloadDDFAuto setting.
            if (Elrivia.OptiToolsStudio.Properties.Settings.Default.DownloadDDFAuto)
            {
                ddfAutoUpdateEnableMenuItem.IsChecked = true;
                ddfAutoUpdateDisableMenuItem.IsChecked = false;
            }
            else
            {
                ddfAutoUpdateEnableMenuItem.IsChecked = false;
                ddfAutoUpdateDisableMenuItem.IsChecked = true;
            }

            // Entered when auto-download is on, when this is a new version, or when no definition
            // files exist. For example, auto-download off, the same version and files present skip
            // all update work. The non-short-circuit operators evaluate every operand, none of
            // which has side effects here.
            if ( Elrivia.OptiToolsStudio.Properties.Settings.Default.DownloadDDFAuto | upgradeFW | !anyDDF)
            {
                try
                {
                    System.Version allowedVersion;
                    // When the server version check succeeds, allowedVersion is compared with the
                    // saved server version. A change clears NoOTSUpgrade so the application update
                    // check runs again.
                    if (updateMenuManager.CheckApplicationVersion(out allowedVersion))
                    {
                        if (!string.IsNullOrEmpty(Elrivia.OptiToolsStudio.Properties.Settings.Default.AppVersionOnServer))
                        {
                            // new Version throws on a malformed saved string; the catch below then
                            // leaves the saved settings as they were.
                            var appVersion = new System.Version(Elrivia.OptiToolsStudio.Properties.Settings.Default.AppVersionOnServer);
                            if (appVersion.CompareTo(allowedVersion) != 0)
                            {
                                Elrivia.OptiToolsStudio.Properties.Settings.Default.NoOTSUpgrade = false;
                                Elrivia.OptiToolsStudio.Properties.Settings.Default.AppVersionOnServer = allowedVersion.ToString();
                                Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
                            }
                        }
                        else
                        {
                            if (allowedVersion != new System.Version(0, 0, 0, 0))
                            {
                                Elrivia.OptiToolsStudio.Properties.Settings.Default.AppVersionOnServer = allowedVersion.ToString();
                                Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
                            }
                        }
                    }
                }
                catch
                {
                }

                // The application and definition file check is skipped when the user declined
                // application upgrades, unless ForceDDFFirmwareUpdate is set.
                // CheckForOptitoolsUpdates clears that flag.
                if (!Elrivia.OptiToolsStudio.Properties.Settings.Default.NoOTSUpgrade || Elrivia.OptiToolsStudio.Properties.Settings.Default.ForceDDFFirmwareUpdate) // Check for Opti Tools application updates.
                    ddfUpdate = CheckForOptitoolsUpdates();
            }
            if (ddfUpdate)
            {
                // Only a reported definition file update reloads the drive support data.
                driveSystemView.UpdateDriveSupport();
            }

            // Recounted after the updates. If there are still none, the error is shown and
            // Environment.Exit ends the process, so the constructor never continues without
            // definition files.
            anyDDF = driveSupport.LD3GTDVISLT().Any();
            if (!anyDDF)
            {
                ShowErrorMessage("No DDFs found, closing");
                System.Windows.Forms.Application.Exit();
                System.Windows.Application.Current.Shutdown();
                System.Environment.Exit(0);           
            }
            UpdateFirmwareVersionLabel();

            // Must exist before SetupTools, which passes it to the parameter and PLC tools, and
            // before SetupServiceMenu reads its user level.
            licenseManager = new LicenseMenuManager(DriveSystemView.CompanyName);

            driveSelectionControl.DriveSystem = driveSystemView;

            // Needs driveSystemView, licenseManager and progressIndicator, all created above.
            SetupTools();

			projectManager = new ProjectManager(driveSystemView);

			if (!Branding.showApplicationNotesMenuItem)
            {
                helpFileMenuItem.Visibility = Visibility.Collapsed;
                helpFileSeparator.Visibility = Visibility.Collapsed;
            }
			// Licence menu items are collapsed when branding hides them. SetupServiceMenu later
			// sets registerServiceLicenseMenuItem again by its own rules.
			if (!Branding.showLicensingMenuItems)
			{
				registerMenuItem.Visibility = Visibility.Collapsed;
                registerServiceLicenseMenuItem.Visibility = Visibility.Collapsed; 
				activationMenuItem.Visibility = Visibility.Collapsed;
				destroyLicenceMenuItem.Visibility = Visibility.Collapsed;
				licenseSeparator.Visibility = Visibility.Collapsed;
			}
			// Runs after SetupTools because UpdateLanguageChangeSetting refreshes driveSystemView
			// and the tools. It also sets currentCultureInfo and saves the language.
			SetUiLanguage(languageIndex);

			// Menu and window handlers are attached only now, once every object they use exists.
			SetupEvents();

			// Runs only on the first start of a new version, and only when branding enables BLE
			// support.
			if (Branding.BLESupported & upgradeFW)
			{
				// Do NOT call this method until the driveSystemView object has been instantiated!
				// Install BLE Dongle drivers
				InstallBLEDongleDrivers(splashScreen);
			}

			// Handle the file drop (from splash screen) whereby that changes the current Tool selection.
			bool showSplashScreen = false;
			// Stays true unless the launch file matched an available tool; true means the splash
			// screen asks the user to choose a tool.
			bool optitoolsFileDropped = true;

			string projectFilePath = "";
			string parameterFilePath = "";
			string plcProgramFilePath = "";
			string scopeCaptureFilePath = "";            
			string scopeSettingFilePath = "";

			// Set by App at startup when exactly one argument with a supported extension was
			// given.
			if (Application.Current.Properties["LaunchFilePath"] != null)
			{
				string filePath = Application.Current.Properties["LaunchFilePath"].ToString();
				// The first matching extension wins. A file whose tool is unavailable matches
				// nothing and leaves the splash selection path in place.
				if (toolSelector.ParameterToolAvailable && filePath.EndsWith(BrandingStrings.parameterFileExtension))
				{
					parameterFilePath = filePath;
					optitoolsFileDropped = false;
				}
				else if (toolSelector.ParameterToolAvailable && filePath.EndsWith(BrandingStrings.projectParameterFileExtension))
				{
					projectFilePath = filePath;
					optitoolsFileDropped = false;
				}
				else if (toolSelector.PlcToolAvailable && filePath.EndsWith(BrandingStrings.plcProgramFileExtension))
				{
					plcProgramFilePath = filePath;
					optitoolsFileDropped = false;
				}
				else if (toolSelector.ScopeToolAvailable && filePath.EndsWith(BrandingStrings.scopeFileExtension))
				{
					scopeCaptureFilePath = filePath;
					optitoolsFileDropped = false;
				}
				else if (toolSelector.ScopeToolAvailable && filePath.EndsWith(BrandingStrings.scopeSettingFileExtension))
				{
					scopeSettingFilePath = filePath;
					optitoolsFileDropped = false;
				}
			}
            if (optitoolsFileDropped)
			{
				splashScreen.EnableSelection();
				// Blocks the constructor until the splash screen reports a choice. It pumps
				// Windows Forms messages and sleeps 50 ms between checks so the splash screen
				// stays responsive.
				while (splashScreen.SelectedTool == Tools.None)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(50);
				}
                // None cannot reach this switch; any value other than the four tools ends the
                // process with exit code 1.
                switch (splashScreen.SelectedTool)
                {
                    case Tools.Parameter:
                    case Tools.Monitor:
                    case Tools.Scope:
                    case Tools.Plc:
                        toolSelector.Selection = splashScreen.SelectedTool;
                        break;

                    default:
                        Environment.Exit(1);
                        return;
                }
			}
            else
            {
			    try
			    {
				    // Files are loaded into the tool objects before LoadSelectedTool activates and
				    // places those tools.
				    if (parameterFilePath != "")
				    {
					    parameterTool.Initialise(parameterFilePath);
					    toolSelector.Selection = Tools.Parameter;
				    }
				    else if (projectFilePath != "")
				    {
					    parameterTool.InitialiseProject(projectFilePath);
					    toolSelector.Selection = Tools.Parameter;
				    }
				    else if (plcProgramFilePath != "")
				    {
					    plcTool.Initialise(plcProgramFilePath);
					    toolSelector.Selection = Tools.Plc;
				    }
				    else if (scopeCaptureFilePath != "")
				    {
					    toolSelector.Selection = Tools.Scope;
					    // showSplashScreen only marks that the capture file must be passed to the
					    // scope tool once that tool is loaded.
					    showSplashScreen = true;
				    }
				    else if (scopeSettingFilePath != "")
				    {
					    toolSelector.Selection = Tools.Scope;
				    }
				    else
				    {
					    toolSelector.Selection = Tools.Parameter;
				    }
			    }
			    catch
			    {
                    // Any load failure shows a generic message, and startup continues with
                    // whatever tool selection was already made.
                    ShowErrorMessage(Strings.failLoadFile);
			    }
            }

			// Close the splash screen / motif window.
			splashScreen.Close();

			// Shrinks the window to fit small screens before the tool is loaded.
			AdjustWindowSize();

			// false means the initial load does not set up drive communications; only later tool
			// switches do.
			LoadSelectedTool(false);

			// Events handler for ToolSelector must be declared after creation
			// to avoid buttons simulating a press while toolSelector hasn't
			// been created.
			toolSelector.SelectionChanged += OnSelectedToolChanged;

			if (showSplashScreen)
			{
				// The capture file is passed as a request that the scope tool acts on itself,
				// rather than being loaded directly.
				scopeTool.InitialiseRequest = true;
				scopeTool.InitialiseFilePath = scopeCaptureFilePath;
			}
			// A scope settings file is loaded as a dropped one is, once the Scope tool is active.
			if (scopeSettingFilePath != "")
			{
				scopeTool.DropConfigFile(scopeSettingFilePath);
			}
			UpdateStatusTextBlock();               
            // Runs last, so its service menu visibility overrides any earlier settings for the
            // same items.
            SetupServiceMenu();
		}
		#endregion

		#region - Events -
		#endregion

		#region - Properties -
		/// <summary>
		/// Status from the licence manager; SetupServiceMenu compares it with zero.
		/// </summary>
		private int LicenseType { get { return licenseManager.LicenseStatus; } }

		/// <summary>
		/// Informational version of the entry assembly. It is an empty string when there is no
		/// entry assembly, no such attribute, or an empty value. The splash screen and the About
		/// box both receive it.
		/// </summary>
		internal static string Version
		{
			get
			{
				Assembly asm = Assembly.GetEntryAssembly();
				if (asm == null) return "";
				object[] attributes = asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
				if (attributes.Length == 0) return "";
				string result = ((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion;
				if (string.IsNullOrEmpty(result)) result = "";
				return result;
			}
		}
		#endregion

		#region - Methods -
        /// <summary>
        /// Shown once the window first renders. Choosing Cancel in the warning shuts the
        /// application down, because ShowNotification returns true only for OK or Yes.
        /// </summary>
        void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // fw convert needs to be reminded.
            if (Branding.showsUsageAgreementEveryStartup)
            {
                if (ShowNotification(Strings.StartUpUsageAgreement, "", Notification.NotificationButtons.OKCancel, Notification.NotificationIcons.Warning) == false)
                {
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// If there's an update available and user wants to update, perform an OTS update and return false -> no update on DDFs.
        /// If there's no update available, process the DDF updates return false if not updates are available (no need to refresh as nothing changed) 
        /// or true if it could update DDFs.
        /// </summary>
        /// <returns>True if it should refresh (meaning updates on DDFs) or false if not (no DDFs update after OTS update, no DDFs updates, etc)</returns>
        private bool CheckForOptitoolsUpdates()
        {
            int updateResult;
            bool updateFinished = false;
            // An available application update is offered in a dialog owned by the splash screen.
            // The definition and firmware checks follow only if that dialog reports the update
            // finished.
            if (updateMenuManager.CheckForApplicationUpdates(true, out updateResult))
            {
                var upgradeVersion = new UpGradeVersion(updateMenuManager.Update_helper, updateMenuManager.Manifest) { Owner = splashScreen };
                upgradeVersion.ShowDialog();
                updateFinished = upgradeVersion.IsUpdateFinished;
            }
            else
            {
                // No application updates, so check for Drive definition file and firmware file updates.
                updateFinished = true;
            }
             // Only the definition file result is returned; the firmware checks run for their own
             // effect.
             bool resultDDF = false;
            if (updateFinished)
            {
                  try
                    {
                    splashScreen.StatusMessage = Strings.splashScreenCheckingDDFsText;
                    // An exception from any of the three checks skips the remaining ones and
                    // leaves resultDDF as set so far.
                    driveSystemView.CheckForDefinitionFileUpdates(false, out resultDDF);

                    splashScreen.StatusMessage = Strings.splashScreenCheckingFirmwareText;
                    bool resultFW;
                    driveSystemView.CheckForFirmwareFileUpdates(false, out resultFW);

                    bool resultOption;
                    driveSystemView.CheckForSpecificOptionFirmwareFileUpdates(false, out resultOption);
                }
                catch
                {
                }   
             }
           
            // Cleared whatever happened above, so a forced update runs on one start only.
            Elrivia.OptiToolsStudio.Properties.Settings.Default.ForceDDFFirmwareUpdate = false;
            Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();

            return resultDDF;
        }

        private bool ShowFirmwareUpgradeInfo(string text1, string text2, string text3, string releasenotes)
        {
            var wnd = new FirmwareWizard.FirmwareUpgradeInfoMessage(text1, text2, text3, releasenotes) { Owner = this };
            // ShowDialog returns a nullable bool; only true counts as acceptance.
            bool? result = wnd.ShowDialog();
            return result == true;
        }

        private string SelectNfcReader(IEnumerable listOfItems)
        {
            var wnd = new SelectionWindow(listOfItems) { Owner = this };
            var ret = wnd.ShowDialog();
            // Cancelling or closing the selection window returns an empty string rather than null.
            if (ret != true)
            {
                return "";
            }

            return wnd.SelectedItem;
        }

        /// <summary>
        /// Each visibility comes straight from a branding flag, so this must run after
        /// InitializeComponent has created the controls.
        /// </summary>
        private void SetupVisibility()
        {
            // Default is for the language option to be hidden.
            languageMenuItem.Visibility = App.BoolToVisibility(Branding.showLanguageMenu);
            languageSeparator.Visibility = App.BoolToVisibility(Branding.showLanguageMenu);

            // Visibility of toolbar buttons
            parameterUploadFromNFCButton.Visibility = App.BoolToVisibility(Branding.NFCSupported);
            parameterDownloadToNFCButton.Visibility = App.BoolToVisibility(Branding.NFCSupported);
            parameterTableUploadFromNFCMenuItem.Visibility = App.BoolToVisibility(Branding.NFCSupported);
            parameterTableDownloadToNFCMenuItem.Visibility = App.BoolToVisibility(Branding.NFCSupported);

            plcProgramDownloadToNFCMenuItem.Visibility = App.BoolToVisibility(Branding.NFCSupported);
            plcDownloadToNFCButton.Visibility = App.BoolToVisibility(Branding.NFCSupported);            
            EraseOptistickNFCButton.Visibility = App.BoolToVisibility(Branding.NFCSupported);
            EraseOptistickNFCMenuItem.Visibility = App.BoolToVisibility(Branding.NFCSupported);

            OptistickSmartSettingsButton.Visibility = App.BoolToVisibility(Branding.BLEOptistickSupported);
            OptistickSmartSettingsMenuItem.Visibility = App.BoolToVisibility(Branding.BLEOptistickSupported);
            optistickUpgradeMenuItem.Visibility = App.BoolToVisibility(Branding.BLEOptistickSupported);

            // The driver install item shows if any of NFC, BLE or the RS-485 drivers is supported.
            InstallDriversMenuItem.Visibility = App.BoolToVisibility(Branding.NFCSupported || Branding.BLESupported || Branding.IsSewRs485DriversSupported);
            SetupFireWallMenuItem.Visibility = App.BoolToVisibility(Branding.EthernetSupported);
            EthernetModuleUpgradeMenuItem.Visibility = App.BoolToVisibility(Branding.EthernetSupported);

            // The separator is hidden only when both the firewall item and the driver install item
            // are hidden.
            if (SetupFireWallMenuItem.Visibility == Visibility.Collapsed && InstallDriversMenuItem.Visibility == Visibility.Collapsed)
            {
                ExtraSetupSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies the saved language before any window content loads. English and German map to
        /// fixed cultures, and any other value keeps the system culture. The result is set on the
        /// thread's culture and UI culture, the string resources and the culture manager.
        /// </summary>
        private void SetupLanguageAndCulture()
        {
            // Captured before the culture is overridden, so Auto can later restore the system
            // culture.
            systemLanguage = Thread.CurrentThread.CurrentCulture.ToString();
            // The saved integer is cast without a range check; any value other than English or
            // German falls to the default branch.
            languageIndex = (LanguageEnum)Elrivia.OptiToolsStudio.Properties.Settings.Default.LanguageSetting;
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            switch (languageIndex)
            {
                case LanguageEnum.English:
                    cultureInfo = new CultureInfo("en-GB");
                    break;

                case LanguageEnum.German:
                    cultureInfo = new CultureInfo("de-DE");
                    break;

                default:
                    {
                        break;
                    }
            }
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Strings.Culture = cultureInfo;
            // The drive support culture is not set here; UpdateLanguageChangeSetting sets it when
            // SetUiLanguage runs later in the constructor.
            CultureManager.UICulture = Thread.CurrentThread.CurrentCulture;
        }

        private void AdjustWindowSize()
        {
            // Example: a screen 768 units high is below 750 + 50 = 800, so Height becomes 768 - 50
            // = 718. Reported sizes of 100 or less are ignored.
            if (SystemParameters.PrimaryScreenHeight < DefaultHeight + DefaultOffset && SystemParameters.PrimaryScreenHeight > 100)
            {
                Height = SystemParameters.PrimaryScreenHeight - DefaultOffset;
            }
            // Example: a screen 1024 units wide is below 1000 + 50 = 1050, so Width becomes 974.
            if (SystemParameters.PrimaryScreenWidth < DefaultWidth + DefaultOffset && SystemParameters.PrimaryScreenWidth > 100)
            {
                Width = SystemParameters.PrimaryScreenWidth - DefaultOffset;
            }
        }

        private void SetupProgressIndicator()
        {
            // The same indicator drives the status bar progress controls and, through the static
            // properties below, every class that reports progress.
            progressIndicator = new ProgressIndicator(progressTextBlock, progressBar, progressPercentageTextBlock);
            // Its two events disable the window while a tool needs exclusive communications, and
            // show or hide the progress bar column.
            progressIndicator.EnableStateChanged += OnProgressIndicatorStateChanged;
            progressIndicator.HideProgressBarStateChanged += OnProgressIndicatorHideStateChanged;
            DriveSystemView.ProgressIndicator = progressIndicator;
            DriveView.ProgressIndicator = progressIndicator;
            ParameterTableView.ProgressIndicator = progressIndicator;
            Elrivia.Plc.PlcDataView.ProgressIndicator = progressIndicator;
            Elrivia.Parameters.ParameterTableFormatter.ProgressIndicator = progressIndicator;
        }

        /// <summary>
        /// Closing, activation, drag-and-drop, key and power events are attached here together with
        /// the menu clicks, after startup has built every object they use.
        /// </summary>
        private void SetupEvents()
        {
            exitMenuItem.Click += OnExitClick;
            aboutMenuItem.Click += OnAboutBoxClick;
            userAgreementMenuItem.Click += OnUserAgreementClick;
            thirdPartyMenuItem.Click += OnThirdPartyComponentsClick;
            helpFileMenuItem.Click += OnHelpFileClick;
            languageAutoMenuItem.Click += OnLanguageAutoClick;
            languageEnglishMenuItem.Click += OnLanguageEnglishClick;
            languageGermanMenuItem.Click += OnLanguageGermanClick;
            commsTypeMenuItem.Click += OnCommsSetupClick;
            // The menu item and the toolbar button share one handler.
            commsSetupButton.Click += OnCommsSetupClick;
            InstallDriversMenuItem.Click += InstallDriversMenuItem_Click;
            SetupFireWallMenuItem.Click += SetupFireWallMenuItem_Click;
            Closing += OnClosing;
            Activated += OnApplicationActivated;
            Deactivated += OnApplicationDeactivated;
            Drop += OnDrop;
            DragEnter += OnDragEnter;
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            ddfAutoUpdateDisableMenuItem.Click += OnNotAutoDDFClick;
            ddfAutoUpdateEnableMenuItem.Click += OnAutoDDFClick;
            KeyDown += OnKeyDown;
        }

        private void SetupTools()
        {
            // Each tool is created only when available and the rest stay null, so later code
            // checks the availability flag or uses null-conditional calls first.
            if (toolSelector.ParameterToolAvailable)
            {
                parameterTool = new Elrivia.Parameters.ParameterToolControl(parameterToolBar, driveSystemView, licenseManager);
                parameterTool.SourceFileNameChanged += OnSourceFileNameChanged;
            }
            if (toolSelector.MonitorToolAvailable)
            {
                // The monitor tool goes into column 1 of monitorDriveGrid inside
                // monitorScrollViewer, not into toolAreaGrid; SetMonitorMode swaps that whole
                // arrangement in.
                monitorTool = new Elrivia.Monitor.MonitorToolControl(driveSystemView, monitorMessageTextBlock);
                monitorDriveGrid.Children.Add(monitorTool);
                Grid.SetColumn(monitorTool, 1);
                monitorScrollViewer.PanningMode = PanningMode.VerticalOnly;
                monitorScrollViewer.Content = monitorDriveGrid;
                monitorTool?.UpdateSystemInfo(Thread.CurrentThread.CurrentCulture.ToString());
            }
            if (toolSelector.PlcToolAvailable)
            {
                plcTool = new Elrivia.Plc.PlcToolControl(driveSystemView, licenseManager);
                plcTool.SourceFileNameChanged += OnSourceFileNameChanged;
            }

            if (toolSelector.ScopeToolAvailable)
            {
                // The scope tool's static progress hook is set before the tool is created.
                Elrivia.Scope.ScopeToolControl.ProgressIndicator = progressIndicator;
                scopeTool = new Elrivia.Scope.ScopeToolControl(driveSystemView);
                scopeTool.SourceFileNameChanged += OnSourceFileNameChanged;
            }
        }

        private void SetupServiceMenu()
        {
            // Service level from the licence manager. Level 1 unlocks the basic service items,
            // level 2 adds the solar conversions, and level 3 adds drive reset and variable
            // export.
            uint level = licenseManager.UserId;
            int licType = LicenseType;
            // With a debugger attached, level 3 and licence type 1 make every item eligible.
            if(Debugger.IsAttached)
            {
                level = 3;
                licType = 1;         
            }

            // This branding path shows a fixed set: the service menu with only the OLED program
            // and TFT upgrade items. It returns before any level check.
            if (Branding.IsDriveDisplayAllowedWithoutLicense)
            {
                serviceMenu.Visibility = App.BoolToVisibility(true);
                oledProgramMenuItem.Visibility = App.BoolToVisibility(true);
                tftUpgradeMenuItem.Visibility = App.BoolToVisibility(true);
                oledUpgradeMenuItem.Visibility = App.BoolToVisibility(false);
                optipadUpgradeMenuItem.Visibility = App.BoolToVisibility(false);
                optipadTFTUpgradeMenuItem.Visibility = App.BoolToVisibility(false);
                optiportUpgradeMenuItem.Visibility = App.BoolToVisibility(false);
                oledHelpMenuItem.Visibility = App.BoolToVisibility(false);
                OptionSeperator.Visibility = App.BoolToVisibility(false);
                registerServiceLicenseMenuItem.Visibility = App.BoolToVisibility(false);
                convertDriveTypeMenuItem.Visibility = App.BoolToVisibility(false);
                ChangeP2ToPmMenuItem.Visibility = App.BoolToVisibility(false);
                changePMtoP2MenuItem.Visibility = App.BoolToVisibility(false);
                optistickUpgradeServiceMenuItem.Visibility = App.BoolToVisibility(false);
                changeUnitMenuItem.Visibility = App.BoolToVisibility(false);
                changeP2toSolarMenuItem.Visibility = App.BoolToVisibility(false);
                changeSolartoP2MenuItem.Visibility = App.BoolToVisibility(false);
                resetDriveMenuItem.Visibility = App.BoolToVisibility(false);
                exportAllViariablesMenuItem.Visibility = App.BoolToVisibility(false);

                return;
            }
                
            bool result = level >= 1;
            bool result2 = level >= 2;
            bool result3 = level >= 3;

            serviceMenu.Visibility = App.BoolToVisibility(Branding.showServiceLicensingMenuItems && result);
            // This item depends on the licence type being above zero, not on the service level.
            registerServiceLicenseMenuItem.Visibility = App.BoolToVisibility(Branding.showServiceLicensingMenuItems && licType > 0);
            // Example: level 1 with conversion enabled and only the solar flag set shows this
            // item, but the solar conversion items below still need level 2.
            convertDriveTypeMenuItem.Visibility = App.BoolToVisibility(result && (Branding.fwConvertEnable && (Branding.fwConvertP2Eco || Branding.fwConvertP2Solar)));
            ChangeP2ToPmMenuItem.Visibility = App.BoolToVisibility(result && Branding.fwConvertP2Eco);
            changePMtoP2MenuItem.Visibility = App.BoolToVisibility(result && Branding.fwConvertP2Eco);
            oledProgramMenuItem.Visibility = App.BoolToVisibility(result);
            optistickUpgradeServiceMenuItem.Visibility = App.BoolToVisibility(result);
            changeUnitMenuItem.Visibility = App.BoolToVisibility(result && Branding.AllowPowerUnitChange);
            changeP2toSolarMenuItem.Visibility = App.BoolToVisibility(result2 && Branding.fwConvertP2Solar);
            changeSolartoP2MenuItem.Visibility = App.BoolToVisibility(result2 && Branding.fwConvertP2Solar);
            resetDriveMenuItem.Visibility = App.BoolToVisibility(result3);
            exportAllViariablesMenuItem.Visibility = App.BoolToVisibility(result3);
        }
        /// <summary>
        /// Create the tool specific controls that are based within the driveSelectionControl.
        /// </summary>
        private void CreateMonitorToolSpecificControls()
        {
            var controlColumnDefinition = new ColumnDefinition { Width = GridLength.Auto };
            driveSelectionControlGrid.ColumnDefinitions.Add(controlColumnDefinition);

            var contentColumnDefinition = new ColumnDefinition();
            driveSelectionControlGrid.ColumnDefinitions.Add(contentColumnDefinition);

            driveSelectionControlGrid.Children.Add(driveSelectionControl);
            Grid.SetColumn(driveSelectionControl, 0);

            driveSelectionControlGrid.Children.Add(toolAreaGrid);
            Grid.SetColumn(toolAreaGrid, 1);

            var monitorStackPanelColumnDefinition = new ColumnDefinition { Width = GridLength.Auto };
            monitorDriveGrid.ColumnDefinitions.Add(monitorStackPanelColumnDefinition);

            var monitorContentColumnDefinition = new ColumnDefinition();
            monitorDriveGrid.ColumnDefinitions.Add(monitorContentColumnDefinition);

            var monitorControlColumnDefinition = new ColumnDefinition();
            monitorGrid.ColumnDefinitions.Add(monitorControlColumnDefinition);

            // monitorGrid rows, as SetMonitorMode fills them: auto row 0 for the connection panel,
            // row 1 for the scrolling monitor area, and auto row 2 for the drive buttons and
            // message text.
            var monitorGridControlRowDefinition = new RowDefinition { Height = GridLength.Auto };
            monitorGrid.RowDefinitions.Add(monitorGridControlRowDefinition);

            var monitorGridContentRowDefinition = new RowDefinition();
            monitorGrid.RowDefinitions.Add(monitorGridContentRowDefinition);

            var monitorGridMessageRowDefinition = new RowDefinition { Height = GridLength.Auto };
            monitorGrid.RowDefinitions.Add(monitorGridMessageRowDefinition);

            // The scroll bar appears only when the monitor content is taller than the area.
            monitorScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            monitorGrid.Children.Add(monitorScrollViewer);
            Grid.SetColumn(monitorScrollViewer, 0);
            Grid.SetRow(monitorScrollViewer, 1);
        }

        internal void ShowReleaseNotes(string releaseNotes)
        {
            FirmwareWizard.ReleaseNotesPopUp notes = new FirmwareWizard.ReleaseNotesPopUp(releaseNotes) { Owner = this };
            // Show rather than ShowDialog: the notes window is modeless and this method returns at
            // once.
            notes.Show();
        }

        /// <summary>
        /// Shows the install drivers form in the splash screen position - driveSystemView need to be
        /// instantiated before calling this method
        /// </summary>
        private void InstallBLEDongleDrivers(Window screen)
        {
            var driverInstall = new Drivers.DriverInstallWizardCs();
            // Checked before any install attempt; nothing is shown when the drivers are not
            // needed.
            bool needInstall = Drivers.DriverInstallWizardCs.NeedToInstallBleDrivers();
            if (!needInstall)
            {
                return;
            }

            var status = driverInstall.Install_BLE();
            var message = "";
            switch (status)
            {
                case Drivers.DriverInstallStatus.MissingFile:
                    message = Strings.DriverInstallWizardText_Error_missingFiles;
                    break;

                case Drivers.DriverInstallStatus.NoPermission:
                    message = Strings.DriverInstallWizardText_Error_NoPermission;
                    break;

                case Drivers.DriverInstallStatus.UnknownError:
                    message = Strings.DriverInstallWizardText_Error_UnknownError;
                    break;

                // NotInstalled, and any status not listed, leaves the message empty, so no box
                // appears.
                case Drivers.DriverInstallStatus.NotInstalled:
                    break;
            }
            if ("" != message)
            {
                // The error box is shown over the given window, which at startup is the splash
                // screen.
                ShowMessageToUser(message, "", Notification.NotificationButtons.OK, Notification.NotificationIcons.Error, screen);
            }
        }

        /// <summary>
        /// Called whenever the selected drive is changed within either the particular tool or the driveSelectionControl to which it is bound.
        /// </summary>
        private void OnSelectedDriveChanged(DriveView drive)
        {
            // Refreshed for every change, including a null drive, before the scope-specific
            // checks.
            UpdateFirmwareVersionLabel();
            // if scope tool and drive isn't online
            if (drive == null || drive.Mode != ViewMode.Scope)
            {
                return;
            }
            // if scopeviews is null, regardless of any reason!. It has to be done like this in this event
            // otherwise it would crash.
            if (drive.ScopeViews == null)
            {
                return;
            }
            // first ocurrance when selecting a new drive when scope tool is activated, otherwise tool won't be shown.
            if (scopeTool != null)
            {
                scopeTool.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Called when the selected tool type is changed within the toolSelector.
        /// </summary>
        /// <param name="selection"></param>
        private void OnSelectedToolChanged(Tools selection)
        {
            // When changing from the monitor tool to the scope tool - turn off
            // monitoring and start scope sampling.
            LoadSelectedTool(true);
            // The label depends on the newly selected tool, so it is refreshed after the load.
            UpdateFirmwareVersionLabel();

            // The scope set-up below runs only when switching to Scope with an online selected
            // drive.
            if (driveSystemView.SelectedDrive == null || !driveSystemView.IsOnline || selection != Tools.Scope)
            {
                return;
            }

            // if scopeviews is null, regardless of any reason!. It has to be done like this in this event
            // otherwise it would crash.
            if (driveSystemView.SelectedDrive.ScopeViews == null)
            {
                return;
            }

            if (scopeTool == null)
            {
                return;
            }

            // Flag to the tool that it must not cache the current graph range settings
            // since it appears that it immediately received an event to update the graph as if the user had dragged it.
            scopeTool.DisableChannelOffsetUpdate = true;

            scopeTool.NewTriggerLevel = true;
            if (driveSystemView.SelectedDrive.ScopeViews.LoggingControllerView != null)
                scopeTool.SetTriggerLevel = driveSystemView.SelectedDrive.ScopeViews.LoggingControllerView.TriggerLevel;

            scopeTool.ScopeViews = driveSystemView.SelectedDrive.ScopeViews;

            scopeTool.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves the drive selection control's parts between its own dock panel and the monitor
        /// grids. The Contains checks let either direction be called again without adding an
        /// element twice; every non-monitor tool load calls this with false.
        /// </summary>
        private void SetMonitorMode(bool on)
        {
            if (on)
            {
                // The whole drive selection grid, tool area included, gives way to monitorGrid.
                mainWindowDockPanel.Children.Remove(driveSelectionControlGrid);
                mainWindowDockPanel.Children.Add(monitorGrid);

                // A WPF element can have only one parent, so each border is detached from its
                // current container before another one takes it; adding it first would throw.
                driveSelectionControl.drivesScrollViewer.Content = null;
                monitorDriveGrid.Children.Add(driveSelectionControl.driveStackPanelBorder);

                driveSelectionControl.drivesDockPanel.Children.Remove(driveSelectionControl.drivesConnectionStackPanelBorder);
                monitorGrid.Children.Add(driveSelectionControl.drivesConnectionStackPanelBorder);
                Grid.SetColumn(driveSelectionControl.drivesConnectionStackPanelBorder, 0);
                Grid.SetRow(driveSelectionControl.drivesConnectionStackPanelBorder, 0);

                driveSelectionControl.drivesDockPanel.Children.Remove(driveSelectionControl.driveButtonsStackPanelBorder);
                monitorGrid.Children.Add(driveSelectionControl.driveButtonsStackPanelBorder);
                Grid.SetColumn(driveSelectionControl.driveButtonsStackPanelBorder, 0);
                Grid.SetRow(driveSelectionControl.driveButtonsStackPanelBorder, 2);

                driveSelectionControl.drivesDockPanel.Children.Remove(driveSelectionControl.drivesScrollViewer);
                if (!monitorGrid.Children.Contains(monitorMessageTextBlock))
                {
                    // Styled and placed whenever it is missing from the grid; leaving monitor mode
                    // removes it again.
                    monitorMessageTextBlock.Visibility = Visibility.Collapsed;
                    monitorMessageTextBlock.FontSize = 20;
                    monitorMessageTextBlock.TextWrapping = TextWrapping.Wrap;
                    monitorMessageTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                    monitorMessageTextBlock.Margin = new Thickness(184, 10, 0, 0);
                    monitorGrid.Children.Add(monitorMessageTextBlock);
                    Grid.SetColumn(monitorMessageTextBlock, 1);
                    Grid.SetRow(monitorMessageTextBlock, 2);
                }
            }
            else
            {
                mainWindowDockPanel.Children.Remove(monitorGrid);
                if (!mainWindowDockPanel.Children.Contains(driveSelectionControlGrid))
                {
                    mainWindowDockPanel.Children.Add(driveSelectionControlGrid);
                }
                monitorDriveGrid.Children.Remove(driveSelectionControl.driveStackPanelBorder);
                driveSelectionControl.drivesScrollViewer.Content = driveSelectionControl.driveStackPanelBorder;

                monitorGrid.Children.Remove(driveSelectionControl.drivesConnectionStackPanelBorder);
                // Dock sides are set before the borders return: top for the connection panel and
                // bottom for the buttons, with the scroll viewer re-added after both.
                DockPanel.SetDock(driveSelectionControl.drivesConnectionStackPanelBorder, Dock.Top);
                if(!driveSelectionControl.drivesDockPanel.Children.Contains(driveSelectionControl.drivesConnectionStackPanelBorder))
                {
                    driveSelectionControl.drivesDockPanel.Children.Add(driveSelectionControl.drivesConnectionStackPanelBorder);
                }
                monitorGrid.Children.Remove(driveSelectionControl.driveButtonsStackPanelBorder);
                if (monitorGrid.Children.Contains(monitorMessageTextBlock))
                {
                    monitorGrid.Children.Remove(monitorMessageTextBlock);
                }
                DockPanel.SetDock(driveSelectionControl.driveButtonsStackPanelBorder, Dock.Bottom);
                if(!driveSelectionControl.drivesDockPanel.Children.Contains(driveSelectionControl.driveButtonsStackPanelBorder))
                {
                    driveSelectionControl.drivesDockPanel.Children.Add(driveSelectionControl.driveButtonsStackPanelBorder);
                }
                if(!driveSelectionControl.drivesDockPanel.Children.Contains(driveSelectionControl.drivesScrollViewer))
                {
                    driveSelectionControl.drivesDockPanel.Children.Add(driveSelectionControl.drivesScrollViewer);
                }
            }
        }

        /// <summary>
        /// Switches the visible tool. It clears the tool area, deactivates every created tool, then
        /// sets the view mode, activates and places the chosen tool, and aligns the monitor and
        /// scope flags on driveSupport. The title is updated at the end.
        /// </summary>
        private void LoadSelectedTool(bool setupComms)
        {
            toolAreaGrid.Children.Clear();

            if (toolSelector.ParameterToolAvailable)
            {
                parameterTool.Deactivate();
            }

            if (toolSelector.PlcToolAvailable)
            {
                plcTool.Deactivate();
            }

            if (toolSelector.ScopeToolAvailable)
            {
                scopeTool.Deactivate();
            }
            if (plcTool == null && toolSelector.Selection == Tools.Plc)
            {
                toolSelector.Selection = Tools.Parameter;
            }
            switch (toolSelector.Selection)
            {
                case Tools.Parameter:
                    driveSelectionControl.Visibility = Visibility.Visible;
                    // MinWidth is 168 only in monitor mode and 0 for the other tools.
                    driveSelectionControl.driveStackPanel.MinWidth = 0;
                    driveSystemView.Mode = ViewMode.Parameter;
                    parameterTool.Activate();
                    SetMonitorMode(false);
                    toolAreaGrid.Children.Add(parameterTool);
                    driveSupport.IsMonitorMode = false;
                    driveSupport.IsScopeMode = false;
                    // setupComms is true only for user tool changes, so the startup load never
                    // opens communications here.
                    if (setupComms)
                    {
                        // For an online or connected drive, communications are set up again. The
                        // parameter set is re-read only when no status text came back, and the
                        // link is closed again unless the drive is connected.
                        if (driveSupport.IsOnline || driveSupport.IsConnect)
                        {
                            string status;
                            if (!driveSupport.SetupCommunication(null, out status))
                            {
                                ShowErrorMessage(status);
                            }
                            if (driveSupport.IsConnect)
                            {
                                driveSupport.StartParameterTimer();
                            }
                            if (status == "")
                            {
                                driveSystemView.UpdateParameterSet();
                            }

                            if (!driveSupport.IsConnect)
                            {
                                driveSupport.CloseCommunication();
                            }
                        }
                    }
                    break;

                case Tools.Monitor:
                    driveSelectionControl.Visibility = Visibility.Visible;
                    driveSelectionControl.driveStackPanel.MinWidth = 168;
                    driveSystemView.Mode = ViewMode.Monitor;
                    SetMonitorMode(true);
                    driveSupport.IsMonitorMode = true;
                    driveSupport.IsScopeMode = false;
                    // The other tools stop the parameter polling timer that the parameter tool
                    // starts.
                    if (driveSupport.IsConnect)
                    {
                        driveSupport.StopParameterTimer();
                    }
                    break;

                case Tools.Scope:
                    driveSelectionControl.Visibility = Visibility.Visible;
                    driveSelectionControl.driveStackPanel.MinWidth = 0;
                    driveSystemView.Mode = ViewMode.Scope;
                    scopeTool.Activate();
                    SetMonitorMode(false);
                    toolAreaGrid.Children.Add(scopeTool);
                    driveSupport.IsMonitorMode = false;
                    driveSupport.IsScopeMode = true;
                    if (driveSupport.IsConnect)
                    {
                        driveSupport.StopParameterTimer();
                    }
                    break;

                case Tools.Plc:
                    // The PLC tool hides the drive selection column.
                    driveSelectionControl.Visibility = Visibility.Collapsed;
                    driveSystemView.Mode = ViewMode.PLC;
                    if (plcTool != null)
                    {
                        plcTool.Activate();
                    }
                    SetMonitorMode(false);
                    toolAreaGrid.Children.Add(plcTool);
                    driveSupport.IsMonitorMode = false;
                    driveSupport.IsScopeMode = false;
                    if (driveSupport.IsConnect)
                    {
                        driveSupport.StopParameterTimer();
                    }
                    break;

                default:
                    // Reached only for Tools.None or any other value outside the four tools.
                    throw new ApplicationException("Unknown tool type");
            }
            UpdateTitle();
        }

        /// <summary>
        /// Picks the firmware source by tool. PLC uses the PLC data with a V prefix. Scope uses the
        /// scope drive when offline and the selected drive when online. Every other tool uses the
        /// selected drive.
        /// </summary>
        private void UpdateFirmwareVersionLabel()
        {
            if (toolSelector.Selection == Tools.Plc)
            {
                // Without PLC data the previous label text stays.
                if (driveSystemView.PlcData != null)
                {
                    driveFirmwareVersionLabel.Content = string.Format(Strings.menuBarDriveFirmware, "V" + driveSystemView.PlcData.FirmwareVersion);
                }
            }
            else if (toolSelector.Selection == Tools.Scope)
            {
                if (driveSystemView.SelectedDrive == null)
                {
                    driveFirmwareVersionLabel.Content = "";
                    return;
                }
                if (!driveSystemView.IsOnline)
                {
                    // Offline without a scope drive also leaves the previous text.
                    if (driveSystemView.SelectedScopeDrive != null)
                    {
                        driveFirmwareVersionLabel.Content = string.Format(Strings.menuBarDriveFirmware, driveSystemView.SelectedScopeDrive.Description.FirmwareVersion);
                    }
                }
                else
                {
                    driveFirmwareVersionLabel.Content = string.Format(Strings.menuBarDriveFirmware, driveSystemView.SelectedDrive.Description.FirmwareVersion);
                }
            }
            else
            {
                driveFirmwareVersionLabel.Content = driveSystemView.SelectedDrive == null ? "" : string.Format(Strings.menuBarDriveFirmware, driveSystemView.SelectedDrive.Description.FirmwareVersion);
            }
        }

        private void OnSourceFileNameChanged(string name)
        {
            UpdateTitle();
        }

        /// <summary>
        /// Raised by updateMenuManager during startup updates; both handlers only write the splash
        /// screen's message.
        /// </summary>
        private void RestartMainWindow(bool value)
        {
            if (value)
            {
                splashScreen.StatusMessage = Strings.splashScreenClosingWindowText;
            }
        }

        private void UpdateMainWindow(bool value)
        {
            splashScreen.StatusMessage = Strings.splashScreenUpdatingText;
        }

        /// <summary>
        /// Update the title to include the name of the file being used by the current tool (if any.)
        /// </summary>
        private void UpdateTitle()
        {
            // Starts from the branded name and appends " - " and the tool's source file name when
            // it has one; a file a.b gives "name - a.b". Monitor has no file, so the bare name is
            // used.
            string title = BrandingStrings.applicationName;
            switch (toolSelector.Selection)
            {
                case Tools.Parameter:
                    {
                        if (parameterTool.SourceFileName != "")
                        {
                            title = title + " - " + parameterTool.SourceFileName;
                        }
                        break;
                    }
                case Tools.Plc:
                    {
                        if (plcTool.SourceFileName != "")
                        {
                            title = title + " - " + plcTool.SourceFileName;
                        }
                        break;
                    }
                case Tools.Scope:
                    {
                        if (scopeTool.SourceFileName != "")
                        {
                            title = title + " - " + scopeTool.SourceFileName;
                        }
                        break;
                    }
            }
            Title = title;
        }

        /// <summary>
        /// Event from the main menu bar to handle the File =&gt; Exit menu command.
        /// </summary>
        private void OnExitClick(object sender, RoutedEventArgs eventArguments)
        {
            // OnClosing closes the port once the close is not cancelled.
            Close();
        }

        /// <summary>
        /// Event triggered by the main window that is closing.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs eventArguments)
        {
            // Both CanClose checks run, so each tool can prompt. The steps after them run only
            // when Cancel was not set.
            if (toolSelector.PlcToolAvailable && !plcTool.CanClose())
            {
                eventArguments.Cancel = true;
            }

            if (toolSelector.ParameterToolAvailable && !parameterTool.CanClose())
            {
                eventArguments.Cancel = true;
            }

            if (eventArguments.Cancel)
            {
                return;
            }

            // The port is closed after the CanClose checks, so it stays open when the close is
            // cancelled.
            if ((driveSupport.serialPort != null) && (driveSupport.serialPort.IsOpen == true))
            {
                driveSupport.serialPort.Close();
            }

            if (toolSelector.MonitorToolAvailable)
            {
                // Monitor and BLE connections are released after the port, once the close is
                // certain.
                driveSystemView?.DisconnectMonitor();
            }

            if (toolSelector.ScopeToolAvailable)
            {
                scopeTool.CloseWindow();
            }

			driveSystemView?.BLEDisconnectDevice();
		}

        private void OnApplicationActivated(object sender, EventArgs eventArguments)
        {
            // Only when the parameter tool is active does activation clear CommsRelease and
            // restart polling; with other tools CommsRelease stays as deactivation left it.
            if (driveSupport.IsConnect && (toolSelector.Selection == Tools.Parameter))
            {
                driveSupport.CommsRelease = false;
                driveSupport.StartParameterTimer();
            }
        }

        private void OnApplicationDeactivated(object sender, EventArgs eventArguments)
        {
            if (driveSupport.IsConnect)
            {
                // While the window is inactive, CommsRelease is set for a connected drive,
                // whatever tool is selected.
                driveSupport.CommsRelease = true;
            }
        }

        private void OnHelpFileClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            try
            {
                // UseShellExecute opens the branded help address with the system's default
                // handler; failure to start it is ignored.
                Process.Start(new ProcessStartInfo(Branding.helpFileUrl) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the chosen UI language, updates the language menu checks and refreshes the branded menu texts and tooltips.
        /// </summary>
        private void SetUiLanguage(LanguageEnum language)
        {
            switch (language)
            {
                case LanguageEnum.English:
                    languageAutoMenuItem.IsChecked = false;
                    languageGermanMenuItem.IsChecked = false;
                    languageEnglishMenuItem.IsChecked = true;
                    UpdateLanguageChangeSetting("en-GB");
                    break;

                case LanguageEnum.German:
                    languageAutoMenuItem.IsChecked = false;
                    languageEnglishMenuItem.IsChecked = false;
                    languageGermanMenuItem.IsChecked = true;
                    UpdateLanguageChangeSetting("de-DE");
                    break;

                default:
                    languageEnglishMenuItem.IsChecked = false;
                    languageGermanMenuItem.IsChecked = false;
                    languageAutoMenuItem.IsChecked = true;
                    // Auto reapplies the culture name captured at startup; if none was captured,
                    // the culture is left as it is.
                    if (!string.IsNullOrEmpty(systemLanguage))
                    {
                        UpdateLanguageChangeSetting(systemLanguage);
                    }
                    break;
            }

            // The branded texts are rebuilt on every language change because they come from
            // culture-specific format strings.
            aboutMenuItem.Header = Strings.aboutMenuItemText + " " + BrandingStrings.applicationName;
            parameterTableUploadFromOptiStickMenuItem.Header = string.Format(Strings.parameterTableUploadFromOptiStickMenuItemText, BrandingStrings.optiStickName);
            parameterTableDownloadToOptiStickMenuItem.Header = string.Format(Strings.parameterTableDownloadToOptiStickMenuItemText, BrandingStrings.optiStickName);
            plcProgramDownloadToOptiStickMenuItem.Header = string.Format(Strings.plcProgramDownloadToOptiStickMenuItemText, BrandingStrings.optiStickName);
            plcDownloadToOptiStickButton.ToolTip = string.Format(Strings.plcDownloadToOptiStickButtonTooltip, BrandingStrings.optiStickName);
            parameterUploadFromOptiStickButton.ToolTip = string.Format(Strings.parameterStickUploadButtonTooltip, BrandingStrings.optiStickName);
            parameterDownloadToOptiStickButton.ToolTip = string.Format(Strings.parameterStickDownloadButtonTooltip, BrandingStrings.optiStickName);
            plcEraseInOptiStickMenuItem.Header = string.Format(Strings.plcEraseInOptiStickMenuItemText, BrandingStrings.optiStickName);
            plcEraseInOptiStickButton.ToolTip = string.Format(Strings.plcEraseInOptiStickButtonTooltip, BrandingStrings.optiStickName);
            EraseOptistickMenuItem.Header = string.Format(Strings.EraseOptistickSmart_ToolTip, BrandingStrings.optiStickBLEMenuName);
            EraseOptistickButton.ToolTip = string.Format(Strings.EraseOptistickSmart_ToolTip, BrandingStrings.optiStickBLEMenuName);
            OptistickSmartSettingsButton.ToolTip = string.Format(Strings.OpenOptistickSettingsToolTip, BrandingStrings.optiStickBLEMenuName);
            OptistickSmartSettingsMenuItem.Header = string.Format(Strings.OpenOptistickSettingsToolTip,BrandingStrings.optiStickBLEMenuName);
            SetOptistickPinCodeMenuItem.Header = string.Format(Strings.changePairingKeyToolTip, BrandingStrings.optiStickBLEMenuName);
            SetOptistickPinCodeButton.ToolTip = string.Format(Strings.changePairingKeyToolTip, BrandingStrings.optiStickBLEMenuName);
            EraseOptistickPinCodeMenuItem.Header = string.Format(Strings.erasePinCodeToolTip, BrandingStrings.optiStickBLEMenuName);
            EraseOptistickPinCodeBTN.ToolTip = string.Format(Strings.erasePinCodeToolTip, BrandingStrings.optiStickBLEMenuName);

            plcProgramDownloadToNFCMenuItem.Header = string.Format(Strings.plcProgramDownloadToNFCMenuItemText, BrandingStrings.optiStickName);
            plcDownloadToNFCButton.ToolTip = string.Format(Strings.plcDownloadToNFCButtonTooltip, BrandingStrings.optiStickName);
            parameterUploadFromNFCButton.ToolTip = string.Format(Strings.parameterNFCUploadButtonTooltip, BrandingStrings.optiStickName);
            parameterTableUploadFromNFCMenuItem.Header = string.Format(Strings.parameterTableUploadFromNFCMenuItemText, BrandingStrings.optiStickName);
            parameterTableDownloadToNFCMenuItem.Header = string.Format(Strings.parameterTableDownloadToNFCMenuItemText, BrandingStrings.optiStickName);
            parameterDownloadToNFCButton.ToolTip = string.Format(Strings.parameterNFCDownloadButtonTooltip, BrandingStrings.optiStickName);
            EraseOptistickNFCButton.ToolTip = string.Format(Strings.EraseOptistickSmart_ToolTipNFC, BrandingStrings.optiStickName);
            EraseOptistickNFCMenuItem.Header = string.Format(Strings.EraseOptistickSmart_ToolTipNFC, BrandingStrings.optiStickName);
            optistickUpgradeMenuItem.Header = string.Format(Strings.optistickUpdateMenuText, BrandingStrings.optiStickBLEMenuName);
            optistickUpgradeServiceMenuItem.Header = string.Format(Strings.optistickUpdateMenuText, BrandingStrings.optiStickBLEMenuName);
            ChangeP2ToPmMenuItem.Header = string.Format(Strings.driveFirmwareConvertText, BrandingStrings.FWConvertP2, BrandingStrings.FWConvertP2Eco);
            changePMtoP2MenuItem.Header = string.Format(Strings.driveFirmwareConvertText, BrandingStrings.FWConvertP2Eco, BrandingStrings.FWConvertP2);
            changeP2toSolarMenuItem.Header = string.Format(Strings.driveFirmwareConvertText, BrandingStrings.FWConvertP2, BrandingStrings.FWConvertSolar);
            changeSolartoP2MenuItem.Header = string.Format(Strings.driveFirmwareConvertText, BrandingStrings.FWConvertSolar, BrandingStrings.FWConvertP2);

            languageIndex = language;
            // Saved immediately, so SetupLanguageAndCulture picks the same language on the next
            // start.
            Elrivia.OptiToolsStudio.Properties.Settings.Default.LanguageSetting = (int)language;
            Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
        }

        private void OnLanguageAutoClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            // Reselecting the current language is ignored, which avoids the full window refresh in
            // UpdateLanguageChangeSetting.
            if (languageIndex == LanguageEnum.Auto)
            {
                return;
            }

            SetUiLanguage(LanguageEnum.Auto);
        }

        private void OnLanguageEnglishClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (languageIndex == LanguageEnum.English)
            {
                return;
            }

            SetUiLanguage(LanguageEnum.English);
        }

        private void OnLanguageGermanClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (languageIndex == LanguageEnum.German)
            {
                return;
            }

            SetUiLanguage(LanguageEnum.German);
        }

        private void OnCommsSetupClick(object sender, RoutedEventArgs eventArguments)
        {
            // This and the next two dialogs are modal and owned by the application's main window.
            var comms = new Comms_Setting.CommsSettingsDialog(driveSystemView) { Owner = Application.Current.MainWindow };
            comms.ShowDialog();
        }

        private void InstallDriversMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var wiz = new Drivers.DriverInstallWizard { Owner = Application.Current.MainWindow };
            wiz.ShowDialog();
        }

        private void SetupFireWallMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetupFireWall item = new SetupFireWall() { Owner = Application.Current.MainWindow };
            item.ShowDialog();
        }

        private void OnNotAutoDDFClick(object sender, RoutedEventArgs eventArguments)
        {
            // Only the saved setting and the check marks change; the constructor's update checks
            // read the setting on the next start.
            Elrivia.OptiToolsStudio.Properties.Settings.Default.DownloadDDFAuto = false;
            Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
            ddfAutoUpdateEnableMenuItem.IsChecked = false;
            ddfAutoUpdateDisableMenuItem.IsChecked = true;
        }

        private void OnAutoDDFClick(object sender, RoutedEventArgs eventArguments)
        {
            Elrivia.OptiToolsStudio.Properties.Settings.Default.DownloadDDFAuto = true;
            Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
            ddfAutoUpdateEnableMenuItem.IsChecked = true;
            ddfAutoUpdateDisableMenuItem.IsChecked = false;
        }

        private void OnUserAgreementClick(object sender, RoutedEventArgs eventArguments)
        {
            ShowUserAgreementWindow(false);
        }

        private void OnThirdPartyComponentsClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            var thirdPartyComponent = new ThirdPartyLicenseWindow { Owner = Application.Current.MainWindow };
            thirdPartyComponent.ShowDialog();
        }

        /// <summary>
        /// Event handler for when the 'About' menu item is selected.
        /// </summary>
        private void OnAboutBoxClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            // The licence description is shown only when the PLC tool is available.
            var aboutBox = new AboutBox(toolSelector.PlcToolAvailable ? licenseManager.LicenseDescription : "", Version) { Owner = Application.Current.MainWindow };
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// Event handler for when one of the tools starts / stops operations that require exclusive use of
        /// the drive communications. Use this method to disable / enable controls as appropriate.
        /// </summary>
        /// <param name="isEnabled"></param>
        private void OnProgressIndicatorStateChanged(bool isEnabled)
        {
            // While a tool holds the drive communications, the menu, toolbars and drive list are
            // disabled and the wait cursor is shown.
            if (isEnabled)
            {
                Cursor = Cursors.Wait;
                toolBarTray.IsEnabled = false;
                mainMenu.IsEnabled = false;
                driveSelectionControl.IsEnabled = false;
                // The tool area ignores input through IsHitTestVisible instead of IsEnabled, so
                // its controls keep their normal look.
                toolAreaGrid.IsHitTestVisible = false;
            }
            else
            {
                Cursor = Cursors.Arrow;
                toolBarTray.IsEnabled = true;
                mainMenu.IsEnabled = true;
                driveSelectionControl.IsEnabled = true;
                toolAreaGrid.IsHitTestVisible = true;
            }
        }

        //Eventhandler for toggling the progressbar visibility
        private void OnProgressIndicatorHideStateChanged(bool hideProgressBar)
        {
            // A width of 0 hides the progress bar column; 160 restores it.
            progressBarColumn.Width = hideProgressBar ? 0 : 160;
        }

        /// <summary>
        /// Global keyboard handler that will pass on some key events to the PLC tool.
        /// </summary>

        private void OnKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // Keys reach only the PLC tool, and only when it exists.
            plcTool?.NotifyKeyDown(eventArguments);
        }

        private void UpdateLanguageChangeSetting(string newLanguage)
        {
            try
            {
                // An unknown culture name makes the constructor throw, and en-GB is used instead.
                currentCultureInfo = new System.Globalization.CultureInfo(newLanguage);
            }
            catch
            {
                currentCultureInfo = new System.Globalization.CultureInfo("en-GB");
            }

            // The culture is pushed to the drive support layer, the thread, the string resources
            // and the culture manager together.
            DriveSupport.DriveSupport.CurrentUiCulture = currentCultureInfo;
            Thread.CurrentThread.CurrentCulture = currentCultureInfo;
            Thread.CurrentThread.CurrentUICulture = currentCultureInfo;
            Strings.Culture = currentCultureInfo;
            CultureManager.UICulture = currentCultureInfo;

            // Parameters can be edited so don't reload them from the drive, but it requires the
            // tool to use the version from its cache. (Scope can't be updated but should be validated.)
            if (driveSystemView.Mode == ViewMode.Scope)
            {
                // Reading from the drive is blocked only while the window refresh runs, then
                // allowed again.
                scopeTool.DisableReadFromDrive = true;
            }

            driveSystemView.ForceToUpdateWindow();

            if (driveSystemView.Mode == ViewMode.Scope)
            {
                scopeTool.DisableReadFromDrive = false;
            }

            UpdateTitle();

            // Force the PLC to update its strings.
            plcTool?.UpdatePlcTool();

            // The status bar shows the comms description, except in PLC mode, where the PLC tool
            // writes it.
            if (driveSystemView.Mode != ViewMode.PLC)
            {
                statusTextBlock.Text = driveSystemView.CommsSettingDescription(true);
            }
            else
            {
                plcTool?.UpdateStatusTextBlock();
            }

            // Force the monitor screen to be updated in case of language changes
            monitorTool?.UpdateSystemInfo(Thread.CurrentThread.CurrentCulture.ToString());
        }

        private void UpdateStatusTextBlock()
        {
            // Same rule as at the end of UpdateLanguageChangeSetting; this is also the handler for
            // comms type and serial port changes.
            if (driveSystemView.Mode != ViewMode.PLC)
            {
                statusTextBlock.Text = driveSystemView.CommsSettingDescription(true);
                return;
            }
            plcTool?.UpdateStatusTextBlock();
        }

        /// <summary>
        /// Format method for use by the Drives Connect Utility Support layer.
        ///
        /// @param resourceKey
        ///            The key in the resource properties file e.g. SBPKEY_FAIL
        /// @param objList
        ///            The list of Objects that are needed to construct the message
        ///            associated with the resourceKey
        /// @return The formatted string.
        ///
        /// Note: Patterned from the Java version used within the Drive Support libraries.
        /// </summary>
        private string FormatString(string resourceKey, params object[] objList)
        {
            // A null or empty key gives an empty result without any lookup.
            if (String.IsNullOrEmpty(resourceKey))
            {
                return "";
            }

            // Lookup order: Strings in currentCultureInfo, Strings in the thread's UI culture,
            // then the same two for BrandingStrings, and finally the key itself as the format. A
            // key missing from both is therefore returned as its own text, formatted with objList.
            var resourceManager = new ResourceManager(typeof(Strings));
            string format = "";

            try
            {
                format = resourceManager.GetString(resourceKey, currentCultureInfo);
                if (String.IsNullOrEmpty(format))
                {
                    format = resourceManager.GetString(resourceKey); 
                }
            }
            catch
            { }

            if (String.IsNullOrEmpty(format))
            {
                resourceManager = new ResourceManager(typeof(BrandingStrings));
                try
                {
                    format = resourceManager.GetString(resourceKey, currentCultureInfo);
                    if (String.IsNullOrEmpty(format))
                    {
                        format = resourceManager.GetString(resourceKey);
                    }
                }
                catch
                { }
            }

            if (String.IsNullOrEmpty(format))
            {
                format = resourceKey;
            }
            // string.Format throws FormatException when the format refers to more arguments than
            // objList holds.
            return string.Format(format, objList);
        }

        /// <summary>
        /// Reads a static Branding property, or else a public static field, by name. A non-int
        /// member throws InvalidCastException, and an unknown key throws EvaluateException.
        /// </summary>
        private int ResourceInt(string key)
        {
            // Until such time as we add a resource bundle class specific to the DDFC - delegate resource access to the Drives Connect Utility code.
            var item = typeof(Branding).GetProperty(key);
            if (item != null)
            {
                return (int)item.GetValue(null, null);
            }
            var field = typeof(Branding).GetField(key);
            if (field != null)
            {
                return (int)field.GetValue(null);
            }
            throw new System.Data.EvaluateException("Cannot find string resource: " + key);
        }

        private bool ResourceBool(string Key)
        {
            // As for ResourceInt, but for bool members.
            var item = typeof(Branding).GetProperty(Key);
            if (item != null)
            {
                return (bool)item.GetValue(null, null);
            }
            var field = typeof(Branding).GetField(Key);
            if (field != null)
            {
                return (bool)field.GetValue(null);
            }
            throw new System.Data.EvaluateException("Cannot find bool resource: " + Key);
        }

        /// <summary>
        /// Static adapter that matches the Notification.ShowNotification delegate. It passes no
        /// owner, so ShowMessageToUser falls back to the main window.
        /// </summary>
        private static bool ShowNotification(string message, string title, Notification.NotificationButtons buttons, Notification.NotificationIcons icons)
        {
            return ShowMessageToUser(message, title, buttons, icons, null);
        }

        /// <summary>
        /// Shows a message box owned by the given window, or otherwise by the main window when it
        /// is a MainWindow. The box is invoked synchronously on that window's dispatcher, so
        /// callers on other threads still get an answer. Returns true only for OK or Yes.
        /// </summary>
        private static bool ShowMessageToUser(string message, string title, Notification.NotificationButtons buttons, Notification.NotificationIcons icons, Window screenToShowOn)
        {
            System.Windows.MessageBoxButton button = GetButtonType(buttons);
            System.Windows.MessageBoxResult result = MessageBoxResult.None;

            System.Windows.MessageBoxImage image = GetImageType(icons);
            bool isMessageShow = false;

            try
            {
                if(screenToShowOn != null)
                {
                    screenToShowOn.Dispatcher?.Invoke(new Action(() =>
                    {
                        isMessageShow = true;
                        result = MessageBox.Show(screenToShowOn, message, title, button, image);
                    }));
                }
                else
                {
                    MainWindow mainWin = Application.Current.MainWindow as MainWindow;
                    if (mainWin != null)
                    {
                        mainWin.Dispatcher?.Invoke(new Action(() =>
                        {
                            isMessageShow = true;
                            result = MessageBox.Show(mainWin, message, title, button, image);
                        }));
                    }
                }
              
            }
            catch
            {
                // If showing the box through the dispatcher throws, an unowned box is shown
                // instead.
                result = System.Windows.MessageBox.Show(message, title, button, image);
                isMessageShow = true;
            }
            // isMessageShow stays false when no owner was found or its Dispatcher was null; an
            // unowned box is then shown on the calling thread.
            if(isMessageShow)
                return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
            else
            {
                result = MessageBox.Show(message, title, button, image);
                return (result == MessageBoxResult.OK || result == MessageBoxResult.Yes);
            }
        }

        private static MessageBoxImage GetImageType(Notification.NotificationIcons icons)
        {
            MessageBoxImage result;
            // Notice and Attention both map to the error icon, Exclamation maps to Warning, and
            // Asterisk maps to Information.
            switch (icons)
            {
                case Notification.NotificationIcons.None:
                    result = MessageBoxImage.None;
                    break;

                case Notification.NotificationIcons.Error:
                    result = MessageBoxImage.Error;
                    break;

                case Notification.NotificationIcons.Question:
                    result = MessageBoxImage.Question;
                    break;

                case Notification.NotificationIcons.Exclamation:
                    result = MessageBoxImage.Warning;
                    break;

                case Notification.NotificationIcons.Asterisk:
                    result = MessageBoxImage.Information;
                    break;

                case Notification.NotificationIcons.Notice:
                    result = MessageBoxImage.Error;
                    break;

                case Notification.NotificationIcons.Attention:
                    result = MessageBoxImage.Error;
                    break;

                case Notification.NotificationIcons.Warning:
                    result = MessageBoxImage.Warning;
                    break;

                case Notification.NotificationIcons.Information:
                    result = MessageBoxImage.Information;
                    break;

                default:
                    // Unlisted values throw ArgumentOutOfRangeException rather than falling back
                    // to a default.
                    throw new ArgumentOutOfRangeException("icons", icons, null);
            }
            return result;
        }

        private static MessageBoxButton GetButtonType(Notification.NotificationButtons buttons)
        {
            MessageBoxButton result;
            switch (buttons)
            {
                case Notification.NotificationButtons.OK:
                    result = MessageBoxButton.OK;
                    break;

                case Notification.NotificationButtons.OKCancel:
                    result = MessageBoxButton.OKCancel;
                    break;

                case Notification.NotificationButtons.YesNo:
                    result = MessageBoxButton.YesNo;
                    break;

                case Notification.NotificationButtons.YesNoCancel:
                    result = MessageBoxButton.YesNoCancel;
                    break;

                default:
                    // Only the four listed button sets are supported; anything else throws.
                    throw new ArgumentOutOfRangeException("buttons", buttons, null);
            }
            return result;
        }

        /// <summary>
        /// Show the message to the user.
        /// 
        /// return true if the OK or Yes button was selected by the user
        /// </summary>
        /// <param name="warningMessage"></param>
        /// <param name="title"></param>
        /// <param name="buttons">Defaults to the OK button.</param>
        /// <param name="icon"></param>
        /// <returns></returns>
        internal static bool ShowCustomMessage(string warningMessage, string title = "", Notification.NotificationButtons buttons = Notification.NotificationButtons.OK,
                                               Notification.NotificationIcons icon = Notification.NotificationIcons.None,
                                               Window screen = null)
        {
            return ShowMessageToUser(warningMessage, title, buttons, icon, screen);
        }

        internal static bool ShowErrorMessage(string errorMessage, string title = "", Window screen = null)
        {
            return ShowMessageToUser(errorMessage, title, Notification.NotificationButtons.OK,
                                     Notification.NotificationIcons.Error, screen);
        }

        internal static bool ShowInformationMessage(string message, string title = "", Window screen = null)
        {
            return ShowMessageToUser(message, title, Notification.NotificationButtons.OK, Notification.NotificationIcons.Information, screen);
        }

        internal static MessageBoxResult ShowQuestionMessage(string question, string title = "", Notification.NotificationButtons buttons = Notification.NotificationButtons.YesNo)
        {
            MessageBoxResult result;

            // Unlike the other helpers, this returns the raw MessageBoxResult and calls
            // MessageBox.Show on the calling thread, with no dispatcher marshalling.
            if (Application.Current.MainWindow != null)
            {
                result = MessageBox.Show(Application.Current.MainWindow, question, title, GetButtonType(buttons), MessageBoxImage.Question);
            }
            else
            {
                result = MessageBox.Show(question, title, GetButtonType(buttons), MessageBoxImage.Question);
            }

            return result;
        }

        private bool ShowFirmwareUpgradeWarningNotification(string title, string message, string checkBoxInfo, bool showCheckBox)
        {
            // Only an explicit true from ShowDialog counts as confirmation.
            var wnd = new FirmwareUpgradeWarningWindow(title, message, checkBoxInfo, showCheckBox, false) { Owner = Application.Current.MainWindow };
            bool? result = wnd.ShowDialog();
            return result == true;
        }

        internal static string ShowOpenFileNotification(string extension, string filterText)
        {
            // Example: extension .abc with filter text Files gives the filter "Files
            // (.abc)|*.abc".
            var fileDialog = new OpenFileDialog
            {
                FileName = "",
                DefaultExt = extension,
                Filter = filterText + @" (" + extension + @")|*" + extension,
                Title = Strings.GenericSelectAFile
            };

            // Null, not an empty string, is returned when the dialog is cancelled.
            string result = null;
            bool? dialogResult = fileDialog.ShowDialog();
            if (dialogResult == true)
            {
                result = fileDialog.FileName;
            }

            return result;
        }

        /// Event handler to setup the action to take during a drag.
        private void OnDragEnter(object sender, System.Windows.DragEventArgs eventArguments)
        {
            // Drags without a file list show the no-drop effect; file drags keep the default
            // effect.
            if (!eventArguments.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                eventArguments.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Event handler when a files was been dropped onto Opti Tools Studio.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnDrop(object sender, DragEventArgs eventArguments)
        {
            try
            {
                if (!eventArguments.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    return;
                }

                // The window is brought to the front before the file is loaded.
                Activate();

                var files = (Array)eventArguments.Data.GetData(DataFormats.FileDrop);
                if (files != null)
                {
                    // Only the first dropped file is used. The cast to a string array and the load
                    // itself both fall under the catch, which shows the generic load error.
                    DropFile(((string[])files)[0]);
                }
            }


            catch
            {
                ShowErrorMessage(Strings.failLoadFile);
            }
}

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Work is queued asynchronously on the window's dispatcher rather than run inside the
            // power event handler.
            if (e.Mode == PowerModes.Resume)
            {
                // if not do this the drive can not be scanned until you resize the window
                 Dispatcher?.BeginInvoke((Action)(UpdateLayout));
            }
        }

        private void DropFile(string filePath)
        {
            // Here the extension is compared exactly after Path.GetExtension, while the launch
            // path in the constructor uses EndsWith. An unsupported extension, or an extension
            // whose tool is unavailable, does nothing.
            var fileExtension = System.IO.Path.GetExtension(filePath);

			if (toolSelector.ParameterToolAvailable && fileExtension == BrandingStrings.parameterFileExtension)
			{
				toolSelector.Selection = Tools.Parameter;
				parameterTool.DropFile(filePath);
			}
			else if (toolSelector.ParameterToolAvailable && fileExtension == BrandingStrings.projectParameterFileExtension)
			{
				toolSelector.Selection = Tools.Parameter;
				parameterTool.DropProjectFile(filePath);
			}
			else if (toolSelector.PlcToolAvailable && fileExtension == BrandingStrings.plcProgramFileExtension)
			{
				toolSelector.Selection = Tools.Plc;
				plcTool.DropFile(filePath);
			}
			else if (toolSelector.ScopeToolAvailable && fileExtension == BrandingStrings.scopeFileExtension)
			{
				toolSelector.Selection = Tools.Scope;
				scopeTool.DropFile(filePath);
			}
			else if (toolSelector.ScopeToolAvailable && fileExtension == BrandingStrings.scopeSettingFileExtension)
			{
				toolSelector.Selection = Tools.Scope;
				scopeTool.DropConfigFile(filePath);
			}
		}

        private void ShowUserAgreementWindow(bool callAtStartup)
        {
            var licenseWindow = new LicenseWindow(BrandingStrings.licenseAgreement);
            // At startup the main window is not shown yet, so the agreement window is left without
            // an owner.
            if (!callAtStartup)
            {
                licenseWindow.Owner = Application.Current.MainWindow;
            }
            licenseWindow.ShowDialog();

            // Agreeing records the running assembly version, which the constructor compares on
            // later starts.
            if (licenseWindow.LicenseDialogResult == LicenseDialogResult.Agree)
            {
                Elrivia.OptiToolsStudio.Properties.Settings.Default.LicenseVersionAgreed = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Elrivia.OptiToolsStudio.Properties.Settings.Default.Save();
            }
            if (licenseWindow.LicenseDialogResult == LicenseDialogResult.Disagree)
            {
                Application.Current.Shutdown();
            }
            // Closing out ends the application only at startup; from the menu it just dismisses
            // the window.
            if ((licenseWindow.LicenseDialogResult == LicenseDialogResult.CloseOut) && callAtStartup)
            {
                Application.Current.Shutdown();
            }
        }
        #endregion
    }
}
