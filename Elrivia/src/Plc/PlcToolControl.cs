/*
 * Drives a PLC block-diagram editor by borrowing menu items, toolbar buttons and status-bar blocks
 * that belong to the main window and wiring them to a PlcDataView taken from the drive system. The
 * constructor grabs those controls and subscribes every handler once. Activate and Deactivate then
 * show or hide the controls and flip isActive, which most click handlers check first because other
 * tools share the same window. Program, simulation, undo and selection events all lead into
 * UpdateMenuToolbarAndStatusBarStates, which sets the menu items and then copies their state onto
 * the buttons. Transfers to a drive pick an address, open communication, act, then close it.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;

using System.Globalization;
using System.IO;
using System.Threading;

using Microsoft.Win32;

using Elrivia.Utilities;
using Elrivia.OptiToolsStudio;
using DriveSupport;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for PlcToolControl.xaml
    /// </summary>
    public partial class PlcToolControl : UserControl
    {
        #region Public Events
        
        public delegate void SourceFileNameChangedEventHandler(string name);
        public event SourceFileNameChangedEventHandler SourceFileNameChanged;
        
        #endregion
        
        #region Constructor

        /// <summary>
        /// Create the Tool control to which this handler connects
        /// </summary>
        /// <param name="driveSystem">the Drive System View to access Drive class with DriveSupport</param>
        internal PlcToolControl(DriveSystemView driveSystem, LicenseMenuManager currentLicense)
        {
            // InitializeComponent must run first so that the XAML children used below, such as
            // blockLibraryControl, diagramSystemControl and simulationControl, exist before they
            // are assigned.
            InitializeComponent();

             // Every control this tool drives is a member of the main window. Without a MainWindow
             // instance the constructor stops here and all fields keep their default values,
             // including a null plcData, so Activate and Deactivate later return at once.
             MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
			if (null == mainWindow)
            {
                return;
            }
            
            // State is reset before the PLC support check, so an early return below still leaves
            // the control inactive and without PLC data.
            isActive = false;
            plcData = null;
            this.driveSystem = null;

            // retrieve main window components
            toolBar = mainWindow.plcToolBar;

            // The arguments are stored before the PLC data check, so the drive system and license
            // manager are kept even if the control ends up without PLC support.
            this.driveSystem = driveSystem;
            this.currentLicense = currentLicense;
            if (driveSystem != null)
            {
                plcData = driveSystem.PlcData;
            }
            // A drive system without PLC data, or no drive system at all, means PLC editing is
            // unsupported. The user is told, and the constructor returns before any handler is
            // attached, so Activate, Deactivate, Initialise and CanClose see a null plcData and
            // return early.
            if (plcData == null)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.NoDDFSupportPLC, "", null);
                return;
            }

            // Retrieve menu items and add handlers
            fileMenu = mainWindow.fileMenu;
            plcMenuItem = mainWindow.plcMenu;
            editMenuItem = mainWindow.editMenu;

            newProgramMenuItem = mainWindow.plcNewProgramMenuItem;
            loadProgramMenuItem = mainWindow.plcLoadProgramMenuItem;
            saveProgramMenuItem = mainWindow.plcSaveProgramMenuItem;
            saveProgramAsMenuItem = mainWindow.plcSaveProgramAsMenuItem;
            recentProgramsMenuItem = mainWindow.plcRecentProgramsMenuItem;
            loadDataFileMenuItem = mainWindow.plcLoadDataFileMenuItem;
            saveDataFileMenuItem = mainWindow.plcSaveDataFileMenuItem;
            saveDataFileFromDriveMenuItem = mainWindow.saveDataFileFromDriveMenuItem;
            programDownloadToDriveMenuItem = mainWindow.plcProgramDownloadToDriveMenuItem;
            programDownloadToOptiStickMenuItem = mainWindow.plcProgramDownloadToOptiStickMenuItem;
            programDownloadToNFCMenuItem = mainWindow.plcProgramDownloadToNFCMenuItem;
            eraseDrivePlcMenuItem = mainWindow.plcEraseInDriveMenuItem;
            eraseOptiStickPlcMenuItem = mainWindow.plcEraseInOptiStickMenuItem;
            addSheetMenuItem = mainWindow.plcAddSheetMenuItem;
            deleteSheetMenuItem = mainWindow.plcDeleteSheetMenuItem;
            showErrorsMenuItem = mainWindow.plcShowErrorsMenuItem;
            hideErrorsMenuItem = mainWindow.plcHideErrorsMenuItem;
            zoomInMenuItem = mainWindow.plcZoomInMenuItem;
            zoomOutMenuItem = mainWindow.plcZoomOutMenuItem;
            enterMenuItem = mainWindow.plcEnterMenuItem;
            startMenuItem = mainWindow.plcStartMenuItem;
            pauseMenuItem = mainWindow.plcPauseMenuItem;
            stopMenuItem = mainWindow.plcStopMenuItem;
            exitMenuItem = mainWindow.plcExitMenuItem;
            undoMenuItem = mainWindow.undoMenuItem;
            redoMenuItem = mainWindow.redoMenuItem;
            cutMenuItem = mainWindow.cutMenuItem;
            copyMenuItem = mainWindow.copyMenuItem;
            pasteMenuItem = mainWindow.pasteMenuItem;
            printMenuItem = mainWindow.printMenuItem;
            separator2 = mainWindow.separator2;
            separator3 = mainWindow.separator3;

            // Each menu item and its toolbar twin below share one handler, so both routes run the
            // same checks. The recent programs item gets no Click handler because its entries are
            // built each time the File menu opens.
            newProgramMenuItem.Click += OnNewProgramClick;
            loadProgramMenuItem.Click += OnLoadProgramClick;
            saveProgramMenuItem.Click += OnSaveProgramClick;
            loadDataFileMenuItem.Click += OnLoadDataFileClick;
            saveDataFileMenuItem.Click += OnSaveDataFileClick;
            saveDataFileFromDriveMenuItem.Click += OnSaveDataFileFromDriveClick;
            saveProgramAsMenuItem.Click += OnSaveProgramAsClick;
            programDownloadToDriveMenuItem.Click += OnProgramDownloadToDriveClick;
            programDownloadToOptiStickMenuItem.Click += OnProgramDownloadToOptiStickClick;
            programDownloadToNFCMenuItem.Click += OnProgramDownloadToNfcClick;
            eraseDrivePlcMenuItem.Click += OnEraseDrivePlcClick;
            eraseOptiStickPlcMenuItem.Click += OnEraseOptiStickPlcClick;
            addSheetMenuItem.Click += OnAddSheetClick;
            deleteSheetMenuItem.Click += OnDeleteSheetClick;
            showErrorsMenuItem.Click += OnShowErrorsClick;
            hideErrorsMenuItem.Click += OnHideErrorsClick;
            zoomInMenuItem.Click += OnZoomInClick;
            zoomOutMenuItem.Click += OnZoomOutClick;
            enterMenuItem.Click += OnEnterSimulationClick;
            startMenuItem.Click += OnStartSimulationClick;
            pauseMenuItem.Click += OnPauseSimulationClick;
            stopMenuItem.Click += OnStopSimulationClick;
            exitMenuItem.Click += OnExitSimulationClick;
            undoMenuItem.Click += OnUndoClick;
            redoMenuItem.Click += OnRedoClick;
            cutMenuItem.Click += OnCutClick;
            copyMenuItem.Click += OnCopyClick;
            pasteMenuItem.Click += OnPasteClick;
            printMenuItem.Click += OnPrintClick;

            //menu item has submenu,so the event is fire when the submenu is pressed
            fileMenu.SubmenuOpened += OnFileMenuOpened;
            // Retrieve toolbar buttons and add handlers  
            newButton = mainWindow.plcNewButton;
            // The buttons are stored so that UpdateMenuToolbarAndStatusBarStates can copy each
            // menu item's final state onto its matching button instead of computing the rules
            // twice.
            loadButton = mainWindow.plcLoadButton;
            saveButton = mainWindow.plcSaveButton;
            loadDataFileButton = mainWindow.plcOpenDataFileButton;
            saveDataFileButton = mainWindow.plcSaveDataFileButton;
            saveDataFileFromDriveButton = mainWindow.saveDataFileFromDriveButton;
            downloadToDriveButton = mainWindow.plcDownloadToDriveButton;
            downloadToOptiStickButton = mainWindow.plcDownloadToOptiStickButton;
            downloadToNfcButton = mainWindow.plcDownloadToNFCButton;
            eraseDrivePlcButton = mainWindow.plcEraseInDriveButton;
            eraseOptiStickPlcButton = mainWindow.plcEraseInOptiStickButton;
            undoButton = mainWindow.plcUndoButton;
            redoButton = mainWindow.plcRedoButton;
            copyButton = mainWindow.plcCopyButton;
            cutButton = mainWindow.plcCutButton;
            pasteButton = mainWindow.plcPasteButton;
            zoomInButton = mainWindow.plcZoomInButton;
            zoomOutButton = mainWindow.plcZoomOutButton;
            addNewSheetButton = mainWindow.plcNewSheetButton;
            deleteSheetButton = mainWindow.plcDeleteSheetButton;
            showErrorsButton = mainWindow.plcShowErrorsButton;
            hideErrorsButton = mainWindow.plcHideErrorsButton;
            exitButton = mainWindow.plcExitButton;
            stopButton = mainWindow.plcStopButton;
            pauseButton = mainWindow.plcPauseButton;
            startButton = mainWindow.plcStartButton;
            enterButton = mainWindow.plcEnterButton;
            printButton = mainWindow.plcPrintButton;
            paperSizeComboBox = mainWindow.plcPaperSizeComboBox;

            newButton.Click += OnNewProgramClick;
            loadButton.Click += OnLoadProgramClick;
            saveButton.Click += OnSaveProgramClick;
            loadDataFileButton.Click += OnLoadDataFileClick;
            saveDataFileButton.Click += OnSaveDataFileClick;
            saveDataFileFromDriveButton.Click += OnSaveDataFileFromDriveClick;
            downloadToDriveButton.Click += OnProgramDownloadToDriveClick;
            downloadToOptiStickButton.Click += OnProgramDownloadToOptiStickClick;
            downloadToNfcButton.Click += OnProgramDownloadToNfcClick;
            eraseDrivePlcButton.Click += OnEraseDrivePlcClick;
            eraseOptiStickPlcButton.Click += OnEraseOptiStickPlcClick;
            zoomInButton.Click += OnZoomInClick;
            zoomOutButton.Click += OnZoomOutClick;
            enterButton.Click += OnEnterSimulationClick;
            startButton.Click += OnStartSimulationClick;
            pauseButton.Click += OnPauseSimulationClick;
            stopButton.Click += OnStopSimulationClick;
            exitButton.Click += OnExitSimulationClick;
            undoButton.Click += OnUndoClick;
            redoButton.Click += OnRedoClick;
            printButton.Click += OnPrintClick;
            addNewSheetButton.Click += OnAddSheetClick;
            deleteSheetButton.Click += OnDeleteSheetClick;
            showErrorsButton.Click += OnShowErrorsClick;
            hideErrorsButton.Click += OnHideErrorsClick;
            copyButton.Click += OnCopyClick;
            cutButton.Click += OnCutClick;
            pasteButton.Click += OnPasteClick;
            
            // Get status bar text blocks
            statusTextBlock = mainWindow.statusTextBlock;
            // These status-bar blocks and the LED are shared with the rest of the window; this
            // control writes compile status and memory usage into them only while it is active.
            commsTextBlock = mainWindow.commsTextBlock;
            usageTextBlock = mainWindow.usageTextBlock;
            plcLedControl = mainWindow.plcLedControl;
            
            // The order of these four entries is a contract. The selected index is cast to and
            // from PaperSizes in OnPaperSizeSelectionChanged and
            // UpdateMenuToolbarAndStatusBarStates, so inserting or reordering items would map to
            // the wrong paper size.
            paperSizeComboBox.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcPaperSizeA4Portrait);
            paperSizeComboBox.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcPaperSizeA4Landscape);
            paperSizeComboBox.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcPaperSizeA3Portrait);
            paperSizeComboBox.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcPaperSizeA3Landscape);
            // Index 0 is selected before the handler is attached, so this first selection writes
            // no paper size to any diagram.
            paperSizeComboBox.SelectedIndex = 0;
            paperSizeComboBox.SelectionChanged += OnPaperSizeSelectionChanged;

            // Scaling is set through the BlockDiagramView type itself, so the value applies to
            // every diagram view rather than to one instance.
            BlockDiagramView.Scaling = 5;

            // Both panels are bound to objects owned by plcData; UpdatePlcTool repeats these two
            // assignments after a language change.
            blockLibraryControl.Library = plcData.BlockLibrary;
            diagramSystemControl.DiagramSystem = plcData.BlockDiagramSystemView;
            // Selection changes on the diagram system refresh the menus so that delete-sheet and
            // the paper-size box follow the selected diagram.
            diagramSystemControl.DiagramSystem.SelectionChanged += OnDiagramSelectionChanged;
            
            // A comms type change matters because the Opti-Stick download and erase items are
            // enabled only for wired or Bluetooth links.
            if (driveSystem != null)
            {
            	driveSystem.CommsTypeChanged += new DriveSystemView.CommsTypeChangedEventHandler(OnCommsTypeChanged);
            }
            // Each plcData event below ends in a UI refresh, so the menus, toolbar and status bar
            // track validity, memory use, simulation and error display without polling.
            plcData.ProgramValidStateChanged += new PlcDataView.ProgramValidStateChangedEventHandler(OnProgramValidStateChanged);
            plcData.ProgramMemoryUsageChanged += new PlcDataView.ProgramMemoryUsageChangedEventHandler(OnProgramMemoryUsageChanged);
            plcData.SimulationStateChanged += new PlcDataView.SimulationStateChangedEventHandler(OnSimulationStateChanged);
            plcData.SimulatorStateChanged += new PlcDataView.SimulatorStateChangedEventHandler(OnSimulatorStateChanged);
            plcData.SimulationErrorStatusChanged += new PlcDataView.SimulationErrorStatusChangedEventHandler(OnSimulationErrorStatusChanged);
            plcData.BlockDiagramSystemView.UndoRedoAvailabilityChanged += new BlockDiagramSystemView.UndoRedoAvailabilityChangedEventHandler(OnUndoRedoAvailabilityChanged);
            plcData.DisplayErrorStateChanged += new PlcDataView.DisplayErrorStateChangedEventHandler(OnDisplayErrorStateChanged);

            // The control starts hidden. The caller must call Activate to show the PLC menus and
            // toolbar and to let the click handlers act.
            Deactivate();
        }

        /// <summary>
        /// This is the raw license status code from the license manager. The code compares it with
        /// 0 to choose between a computed expiry date and the fixed zero date string, and to enable
        /// Opti-Stick download.
        /// </summary>
        int LicenseType
        {
            get
            {
                return currentLicense.LicenseStatus;
            }
        }
        /// <summary>
        /// This is read afresh from the license manager on each use. It is checked before saving
        /// programs or data files, printing, downloading and erasing; editing, simulating and
        /// loading programs do not test it.
        /// </summary>
        bool Licensed
        {
            get
            {
                return currentLicense.Licensed;
            }
        }
         /// <summary>
         /// Empty when licensed; otherwise it returns the manager's licence error text, which
         /// ShowUnlicenseMessage displays.
         /// </summary>
         string LicenseErrorMessage
        {
             get
             {
                 if (currentLicense.Licensed)
                     return "";
                 return currentLicense.LicenceErrorMessage;
             }
        }
        #endregion
         
        #region Public Properties
        
        /// <summary>
        /// Only the file name part is returned, so a path ending in folder\pump gives pump. An
        /// unsaved program has an empty path and yields an empty string.
        /// </summary>
        internal string SourceFileName
        {
            get
            {
                if (plcData != null)
                {
                    return Path.GetFileName(plcData.SourceFileName);
                }
                else
                {
                    return "";
                }
            }
        }
        
        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Shows the PLC menus and toolbar, warns about evaluation mode when unlicensed without
        /// blocking activation, and then refreshes every enabled state.
        /// </summary>
        internal void Activate()
        {
            if (plcData == null)
            {
                return;
            }
            if(!Licensed)
            {
                // Branding decides between a modal unlicensed dialog and an information message. A
                // formatted message equal to the literal BLANK is not shown.
                if (Branding.showSpecialUnlicenseWarning)
                {
                    ShowSpecialUnlicenseMessage();
                }
                else
                {
                    string message = string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.EvaluationModeText, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName);
                    if (message != @"BLANK")
                        MainWindow.ShowInformationMessage(message, "", null);
                }
            }
            plcMenuItem.Visibility = Visibility.Visible;
            editMenuItem.Visibility = Visibility.Visible;
            newProgramMenuItem.Visibility = Visibility.Visible;
            loadProgramMenuItem.Visibility = Visibility.Visible;
            saveProgramMenuItem.Visibility = Visibility.Visible;
            saveProgramAsMenuItem.Visibility = Visibility.Visible;
            loadDataFileMenuItem.Visibility = Visibility.Visible;
            saveDataFileMenuItem.Visibility = Visibility.Visible;
            saveDataFileFromDriveMenuItem.Visibility = Visibility.Visible;
            programDownloadToDriveMenuItem.Visibility = Visibility.Visible;
            programDownloadToOptiStickMenuItem.Visibility = Visibility.Visible;
            // The NFC download item appears only when the branding supports NFC; Deactivate hides
            // it unconditionally.
            programDownloadToNFCMenuItem.Visibility = Branding.NFCSupported ? Visibility.Visible : Visibility.Collapsed;
            eraseDrivePlcMenuItem.Visibility = Visibility.Visible;
            eraseOptiStickPlcMenuItem.Visibility = Visibility.Visible;
            addSheetMenuItem.Visibility = Visibility.Visible;
            zoomInMenuItem.Visibility = Visibility.Visible;
            zoomOutMenuItem.Visibility = Visibility.Visible;
            enterMenuItem.Visibility = Visibility.Visible;
            // Start, pause, stop and exit stay hidden until a simulation runs;
            // UpdateMenuToolbarAndStatusBarStates reveals them while IsSimulationRunning is true.
            startMenuItem.Visibility = Visibility.Hidden;
            pauseMenuItem.Visibility = Visibility.Hidden;
            stopMenuItem.Visibility = Visibility.Hidden;
            exitMenuItem.Visibility = Visibility.Hidden;
            printMenuItem.Visibility = Visibility.Visible;
            undoMenuItem.Visibility = Visibility.Visible;
            redoMenuItem.Visibility = Visibility.Visible;
            separator2.Visibility = Visibility.Visible;
            separator3.Visibility = Visibility.Visible;
            toolBar.Visibility = Visibility.Visible;

            UpdateSimulationControls();
            // isActive must be set before the refresh, because UpdateMenuToolbarAndStatusBarStates
            // writes the compile status and the LED only when active. Setting it afterwards would
            // leave the comms description in the status bar.
            isActive = true;
            UpdateMenuToolbarAndStatusBarStates();
        }


        /// <summary>
        /// Hides everything Activate showed and restores the drive's comms description in the
        /// status bar. Clearing isActive turns most click handlers and key forwarding into no-ops
        /// while another tool owns the window.
        /// </summary>
        internal void Deactivate()
        {
            if (plcData == null)
            {
                return;
            }
            // This runs even though the control is being hidden, so the choice between the library
            // and simulation panel is already right when Activate shows it again.
            UpdateSimulationControls();
            plcMenuItem.Visibility = Visibility.Hidden;
            editMenuItem.Visibility = Visibility.Hidden;
            newProgramMenuItem.Visibility = Visibility.Hidden;
            loadProgramMenuItem.Visibility = Visibility.Hidden;
            saveProgramMenuItem.Visibility = Visibility.Hidden;
            saveProgramAsMenuItem.Visibility = Visibility.Hidden;
            loadDataFileMenuItem.Visibility = Visibility.Hidden;
            saveDataFileMenuItem.Visibility = Visibility.Hidden;
            saveDataFileFromDriveMenuItem.Visibility = Visibility.Hidden;
            programDownloadToDriveMenuItem.Visibility = Visibility.Hidden;
            programDownloadToOptiStickMenuItem.Visibility = Visibility.Hidden;
            programDownloadToNFCMenuItem.Visibility = Visibility.Hidden;
            eraseDrivePlcMenuItem.Visibility = Visibility.Hidden;
            eraseOptiStickPlcMenuItem.Visibility = Visibility.Hidden;
            addSheetMenuItem.Visibility = Visibility.Hidden;
            zoomInMenuItem.Visibility = Visibility.Hidden;
            zoomOutMenuItem.Visibility = Visibility.Hidden;
            enterMenuItem.Visibility = Visibility.Hidden;
            startMenuItem.Visibility = Visibility.Hidden;
            pauseMenuItem.Visibility = Visibility.Hidden;
            stopMenuItem.Visibility = Visibility.Hidden;
            exitMenuItem.Visibility = Visibility.Hidden;
            printMenuItem.Visibility = Visibility.Hidden;
            undoMenuItem.Visibility = Visibility.Hidden;
            redoMenuItem.Visibility = Visibility.Hidden;
            separator2.Visibility = Visibility.Hidden;
            separator3.Visibility = Visibility.Hidden;
            toolBar.Visibility = Visibility.Hidden;
            // Usage text is cleared and the LED hidden, leaving only the comms setting; this
            // mirrors the inactive branch of UpdateMenuToolbarAndStatusBarStates.
            statusTextBlock.Text = driveSystem.CommsSettingDescription(true);
            usageTextBlock.Text = "";
            plcLedControl.Visibility = Visibility.Hidden;
            isActive = false;
        }
        
        /// <summary>
        /// Rebinds both panels to plcData and asks plcData to refresh the compiler and the block
        /// texts after a UI language change. plcData is dereferenced directly, so the caller may
        /// use this only when the control has PLC data.
        /// </summary>
        internal void UpdatePlcTool()
        {
            blockLibraryControl.Library = plcData.BlockLibrary;
            diagramSystemControl.DiagramSystem = plcData.BlockDiagramSystemView;
            plcData.UpdateComilerAfterLanguageChange();
            diagramSystemControl.DiagramSystem.UpdateBlockTexts();
        }

        /// <summary>
        /// Opens a program file passed in from outside the menus. It runs the same header, branding
        /// and firmware checks as LoadProgram, but it skips the isActive test and does not add the
        /// file to the recent list.
        /// </summary>
        internal void Initialise(string fileName)
        {
            if (plcData == null)
            {
                return;
            }

            decimal programFirmwareVersion;
            string programCompilerVersion;
            string driveSupportBranding;
            
            try
            {
                // Only the header details are read first. A branding mismatch or a declined
                // firmware prompt therefore rejects the file before a full load replaces the
                // current program.
                plcData.GetProgramDetails(fileName, out programFirmwareVersion, out programCompilerVersion, out driveSupportBranding);
            }
            catch(PlcFileLoadException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFileHeader, null);
                return;
            }

            // A null or empty branding string is accepted; any other value must pass the
            // DriveSupport branding check.
            if(!string.IsNullOrEmpty(driveSupportBranding) && !DriveSupport.DriveSupport.CheckUserFileBranding(driveSupportBranding))
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.DriveSupportFileBadgeNotMatch, "", null);
                return;
            }

            // The prompt appears only when the versions differ and branding enables the warning.
            // Answering No keeps the current program.
            if(plcData.FirmwareVersion != programFirmwareVersion && Branding.showPLCFirmwareVersionMisMatchWarning)
            {
                if(MainWindow.ShowQuestionMessage(
                       String.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcConfirmDriveLoad, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName),
                       Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcConfirmDriveLoadHeader, DriveSupport.Notification.NotificationButtons.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            
            try
            {
                plcData.LoadProgram(fileName);
            }
            catch(PlcFileLoadException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFileHeader, null);
                return;
            }
            // The source name is updated only after a successful load, so a failed load leaves the
            // old name and raises no SourceFileNameChanged.
            plcData.SourceFileName = fileName;
            if (SourceFileNameChanged != null)
            {
            	SourceFileNameChanged(SourceFileName);
            }
        }

        /// <summary>
        /// Returns false only when the user cancels. Missing PLC data, an unmodified program, No
        /// (which discards changes) and Yes all return true. Yes saves first through SaveProgram,
        /// which reports its own errors but returns no result.
        /// </summary>
        internal bool CanClose()
        {
            if (plcData == null)
            {
                return true;
            }
            if (plcData.BlockDiagramSystemView.IsModified == false)
            {
                return true;
            }

            switch (MainWindow.ShowQuestionMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.ResetPLC, "", DriveSupport.Notification.NotificationButtons.YesNoCancel))
            {
                case MessageBoxResult.Yes:
                    SaveProgram();
                    return true;
                case MessageBoxResult.Cancel:
                    return false;
            }
            // Answering No falls through to here, and the changes are discarded.
            return true;
        }
        
        /// <summary>
        /// Key presses are forwarded to the diagram system only while the tool is active, so keys
        /// typed in other tools do not reach the PLC diagram.
        /// </summary>
        internal void NotifyKeyDown(KeyEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.BlockDiagramSystemView.NotifyKeyPressed(eventArguments.Key);
        }
        
        /// <summary>
        /// Loads a dropped file after the same save-or-cancel prompt as the Load command. Choosing
        /// No discards the changes, and Yes calls SaveProgram directly rather than through the
        /// click handler.
        /// </summary>
        internal void DropFile(string filePath)
        {
            if (!isActive)
            {
                return;
            }
            
            // Check if user wants to save the current program first
            if (plcData.BlockDiagramSystemView.IsModified == true)
            {
                switch (MainWindow.ShowQuestionMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.ResetPLC, "", DriveSupport.Notification.NotificationButtons.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        this.SaveProgram();
                        break;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }
            
            // Load the selected file
            LoadProgram(filePath);
        }
        
        #endregion
        
        #region Private Members

        /// <summary>
        /// These are readonly references to controls owned by the main window, filled once in the
        /// constructor; they stay null when the constructor returns early.
        /// </summary>
        private readonly Button addNewSheetButton;
        private readonly MenuItem addSheetMenuItem;
        private readonly TextBlock commsTextBlock;
        private readonly Button copyButton;
        private readonly MenuItem copyMenuItem;
        /// <summary>
        /// The license manager is queried on every use through Licensed, LicenseType and
        /// LicenseErrorMessage, so a licence change takes effect at the next check.
        /// </summary>
        private readonly LicenseMenuManager currentLicense;
        private readonly Button cutButton;
        private readonly MenuItem cutMenuItem;
        private readonly Button deleteSheetButton;
        private readonly MenuItem deleteSheetMenuItem;
        private readonly Button downloadToDriveButton;
        private readonly Button downloadToNfcButton;
        private readonly Button downloadToOptiStickButton;
        /// <summary>
        /// Supplies the PLC data, the comms type, the drive address range, and the opening and
        /// closing of communication used by every drive transfer.
        /// </summary>
        private readonly DriveSystemView driveSystem;
        private readonly MenuItem editMenuItem;
        private readonly Button enterButton;
        private readonly MenuItem enterMenuItem;
        private readonly Button eraseDrivePlcButton;
        private readonly MenuItem eraseDrivePlcMenuItem;
        private readonly Button eraseOptiStickPlcButton;
        private readonly MenuItem eraseOptiStickPlcMenuItem;
        private readonly Button exitButton;
        private readonly MenuItem exitMenuItem;
        private readonly Button hideErrorsButton;
        private readonly MenuItem hideErrorsMenuItem;
        private readonly Button loadButton;
        private readonly Button loadDataFileButton;
        private readonly MenuItem loadDataFileMenuItem;
        private readonly MenuItem loadProgramMenuItem;
        private readonly Button newButton;
        private readonly MenuItem newProgramMenuItem;
        private readonly ComboBox paperSizeComboBox;
        private readonly Button pasteButton;
        private readonly MenuItem pasteMenuItem;
        private readonly Button pauseButton;
        private readonly MenuItem pauseMenuItem;
        /// <summary>
        /// The model for the program, simulator and file formats. It is null when the drive system
        /// has no PLC support, which is why the public entry points test it first.
        /// </summary>
        private readonly PlcDataView plcData;
        private readonly LedControl plcLedControl;
        private readonly MenuItem plcMenuItem;
        private readonly Button printButton;
        private readonly MenuItem printMenuItem;
        private readonly MenuItem programDownloadToDriveMenuItem;
        private readonly MenuItem programDownloadToNFCMenuItem;
        private readonly MenuItem programDownloadToOptiStickMenuItem;
        /// <summary>
        /// Holds the recent program entries rebuilt in OnFileMenuOpened; it has no Click handler of
        /// its own.
        /// </summary>
        private readonly MenuItem recentProgramsMenuItem;
        private readonly Button redoButton;
        private readonly MenuItem redoMenuItem;
        private readonly Button saveButton;
        private readonly Button saveDataFileButton;
        private readonly Button saveDataFileFromDriveButton;
        private readonly MenuItem saveDataFileFromDriveMenuItem;
        private readonly MenuItem saveDataFileMenuItem;
        private readonly MenuItem saveProgramAsMenuItem;
        private readonly MenuItem saveProgramMenuItem;
        private readonly Separator separator2;
        private readonly Separator separator3;
        private readonly Button showErrorsButton;
        private readonly MenuItem showErrorsMenuItem;
        private readonly Button startButton;
        private readonly MenuItem startMenuItem;
        private readonly TextBlock statusTextBlock;
        private readonly Button stopButton;
        private readonly MenuItem stopMenuItem;
        private readonly ToolBar toolBar;
        private readonly Button undoButton;
        private readonly MenuItem undoMenuItem;
        private readonly TextBlock usageTextBlock;
        private readonly Button zoomInButton;
        private readonly MenuItem zoomInMenuItem;
        private readonly Button zoomOutButton;
        private readonly MenuItem zoomOutMenuItem;
        private readonly MenuItem fileMenu;
        /// <summary>
        /// True between Activate and Deactivate. It gates most click handlers, key forwarding, and
        /// which text the status bar shows.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Passed as the license flag whenever a data file is written; OnLoadDataFileClick rejects
        /// a file whose stored flag is 1 as expired.
        /// </summary>
        int licenseInvalidFlag = 0;
        #endregion

        #region Private Methods
        /// <summary>
        /// Update the Menu, Tool bar and Status bar button, menu and text detail, it should be invoke every change.
        /// </summary>
        private void UpdateMenuToolbarAndStatusBarStates()
        {
            // Enable menu items and toolbar buttons based on program valid status
            if (plcData.IsProgramValid == true)
            {
                // Three exclusive states decide the menus. A valid program in simulation locks out
                // editing, file and transfer commands and shows the simulator controls. A valid
                // program outside simulation enables everything, subject to licence and comms
                // type. An invalid program allows editing and saving but blocks downloads,
                // data-file saves and entering simulation, and it offers show or hide errors.
                if (plcData.IsSimulationRunning == true)
                {
                    newProgramMenuItem.IsEnabled = false;
                    loadProgramMenuItem.IsEnabled = false;
                    saveProgramMenuItem.IsEnabled = false;
                    saveProgramAsMenuItem.IsEnabled = false;
                    recentProgramsMenuItem.IsEnabled = false;
                    saveDataFileMenuItem.IsEnabled = false;
                    programDownloadToDriveMenuItem.IsEnabled = false;
                    programDownloadToOptiStickMenuItem.IsEnabled = false;
                    programDownloadToNFCMenuItem.IsEnabled = false;
                    eraseDrivePlcMenuItem.IsEnabled = false;
                    eraseOptiStickPlcMenuItem.IsEnabled = false;
                    addSheetMenuItem.IsEnabled = false;
                    zoomInMenuItem.IsEnabled = true;
                    zoomOutMenuItem.IsEnabled = true;
                    enterMenuItem.Visibility = Visibility.Visible;
                    startMenuItem.Visibility = Visibility.Visible;
                    pauseMenuItem.Visibility = Visibility.Visible;
                    stopMenuItem.Visibility = Visibility.Visible;
                    exitMenuItem.Visibility = Visibility.Visible;
                    enterMenuItem.IsEnabled = false;
                    // The simulator status picks the transport items: Paused enables start and
                    // stop, Stopped enables only start, and any other status enables pause and
                    // stop.
                    switch (plcData.SimulatorStatus)
                    {
                        case SimulationStatusEnum.Paused:
                            {
                                startMenuItem.IsEnabled = true;
                                pauseMenuItem.IsEnabled = false;
                                stopMenuItem.IsEnabled = true;
                                break;
                            }
                        case SimulationStatusEnum.Stopped:
                            {
                                startMenuItem.IsEnabled = true;
                                pauseMenuItem.IsEnabled = false;
                                stopMenuItem.IsEnabled = false;
                                break;
                            }
                        default:
                            {
                                startMenuItem.IsEnabled = false;
                                pauseMenuItem.IsEnabled = true;
                                stopMenuItem.IsEnabled = true;
                                break;
                            }
                    }
                    // Print, clipboard, undo, redo, error display and paper size are all disabled
                    // for the whole simulation.
                    printMenuItem.IsEnabled = false;
                    undoMenuItem.IsEnabled = false;
                    redoMenuItem.IsEnabled = false;
                    copyMenuItem.IsEnabled = false;
                    pasteMenuItem.IsEnabled = false;
                    cutMenuItem.IsEnabled = false;
                    showErrorsMenuItem.IsEnabled = false;
                    hideErrorsMenuItem.IsEnabled = false;
                    paperSizeComboBox.IsEnabled = false;
                }
                else
                {
                    newProgramMenuItem.IsEnabled = true;
                    loadProgramMenuItem.IsEnabled = true;
                    saveProgramMenuItem.IsEnabled = Licensed; // no license, no save file
                    saveProgramAsMenuItem.IsEnabled = Licensed; // no license, no save file
                    recentProgramsMenuItem.IsEnabled = true;
                    saveDataFileMenuItem.IsEnabled = Licensed; // no license, no save data file
                    programDownloadToDriveMenuItem.IsEnabled = Licensed; // no license, no download
                    // Opti-Stick download needs three things at once: a wired or Bluetooth link, a
                    // non-zero license status and a valid licence. For example, Bluetooth with
                    // LicenseType 0 stays disabled even when Licensed is true.
                    programDownloadToOptiStickMenuItem.IsEnabled = ((driveSystem.CommsType == CommsType.Wired)
                                                                  || (driveSystem.CommsType == CommsType.Bluetooth))
                                                                  && (LicenseType != 0) && Licensed; // Trial mode, to be allow bluetooth because of BLE
                    programDownloadToNFCMenuItem.IsEnabled = Licensed; // no license, no download
                    eraseDrivePlcMenuItem.IsEnabled = Licensed; // no license, no save data file
                    // Erasing the Opti-Stick uses the same link rule but does not look at
                    // LicenseType.
                    eraseOptiStickPlcMenuItem.IsEnabled = ((driveSystem.CommsType == CommsType.Wired)
                                                                  || (driveSystem.CommsType == CommsType.Bluetooth))
                                                                  && Licensed; // Trial mode, to be allow bluetooth because of BLE
                    addSheetMenuItem.IsEnabled = true;
                    zoomInMenuItem.IsEnabled = true;
                    zoomOutMenuItem.IsEnabled = true;
                    enterMenuItem.Visibility = Visibility.Visible;
                    startMenuItem.Visibility = Visibility.Hidden;
                    pauseMenuItem.Visibility = Visibility.Hidden;
                    stopMenuItem.Visibility = Visibility.Hidden;
                    exitMenuItem.Visibility = Visibility.Hidden;
                    enterMenuItem.IsEnabled = true;
                    printMenuItem.IsEnabled = Licensed; // no license, no print
                    copyMenuItem.IsEnabled = true;
                    pasteMenuItem.IsEnabled = true;
                    cutMenuItem.IsEnabled = true;
                    undoMenuItem.IsEnabled = plcData.BlockDiagramSystemView.UndoAvailable;
                    redoMenuItem.IsEnabled = plcData.BlockDiagramSystemView.RedoAvailable;
                    showErrorsMenuItem.IsEnabled = false;
                    hideErrorsMenuItem.IsEnabled = false;
                    paperSizeComboBox.IsEnabled = true;
                }
            }
            else
            {
                // An invalid program can still be saved and erased, but nothing that sends or
                // simulates it is offered: data-file save, all three downloads and entering
                // simulation are disabled.
                newProgramMenuItem.IsEnabled = true;
                loadProgramMenuItem.IsEnabled = true;
                saveProgramMenuItem.IsEnabled = Licensed; // no license, no save file
                saveProgramAsMenuItem.IsEnabled = Licensed; // no license, no save file
                recentProgramsMenuItem.IsEnabled = true;
                saveDataFileMenuItem.IsEnabled = false;
                programDownloadToDriveMenuItem.IsEnabled = false;
                programDownloadToOptiStickMenuItem.IsEnabled = false;
                programDownloadToNFCMenuItem.IsEnabled = false;
                eraseDrivePlcMenuItem.IsEnabled = Licensed; // no license, no save data file
                eraseOptiStickPlcMenuItem.IsEnabled = ((driveSystem.CommsType == CommsType.Wired)
                                                                  || (driveSystem.CommsType == CommsType.Bluetooth))
                                                                  && Licensed; // Trial mode, to be allow bluetooth because of BLE
                addSheetMenuItem.IsEnabled = true;
                zoomInMenuItem.IsEnabled = true;
                zoomOutMenuItem.IsEnabled = true;
                enterMenuItem.Visibility = Visibility.Visible;
                startMenuItem.Visibility = Visibility.Hidden;
                pauseMenuItem.Visibility = Visibility.Hidden;
                stopMenuItem.Visibility = Visibility.Hidden;
                exitMenuItem.Visibility = Visibility.Hidden;
                enterMenuItem.IsEnabled = false;

                printMenuItem.IsEnabled = Licensed; // no license, no print
                copyMenuItem.IsEnabled = true;
                pasteMenuItem.IsEnabled = true;
                cutMenuItem.IsEnabled = true;
                undoMenuItem.IsEnabled = plcData.BlockDiagramSystemView.UndoAvailable;
                redoMenuItem.IsEnabled = plcData.BlockDiagramSystemView.RedoAvailable;
                // Show and hide errors are offered only in this branch and are set against each
                // other, so exactly one of them is enabled.
                showErrorsMenuItem.IsEnabled = !plcData.ShowErrors;
                hideErrorsMenuItem.IsEnabled = plcData.ShowErrors;
                paperSizeComboBox.IsEnabled = true;

            }

            // Reading a data file from the drive is always enabled here; SaveDataFileFromDrive
            // applies its own licence and branding test.
            saveDataFileFromDriveMenuItem.IsEnabled = true;
            // Only sheet diagrams may be deleted, and not during simulation. Any other diagram
            // type, or no selection, disables the command.
            if ((plcData.BlockDiagramSystemView.SelectedDiagram != null) && (plcData.BlockDiagramSystemView.SelectedDiagram.DiagramType == DiagramType.Sheet))
            {
                deleteSheetMenuItem.IsEnabled = !plcData.IsSimulationRunning;
            }
            else
            {
                deleteSheetMenuItem.IsEnabled = false;
            }

            // The handler is detached while the box is set from the diagram, so this programmatic
            // change does not run OnPaperSizeSelectionChanged. The cast relies on the item order
            // added in the constructor; for example, a PaperSize value of 2 selects the third
            // item.
            if (plcData.BlockDiagramSystemView.SelectedDiagram != null)
            {
                paperSizeComboBox.SelectionChanged -= OnPaperSizeSelectionChanged;
                paperSizeComboBox.SelectedIndex = (int)plcData.BlockDiagramSystemView.SelectedDiagram.PaperSize;
                paperSizeComboBox.SelectionChanged += OnPaperSizeSelectionChanged;
            }

            // Update status bar based on program valid status
            if (isActive == true)
            {
                // Usage is formatted with the flash percentage first and the RAM percentage
                // second, matching OnProgramMemoryUsageChanged. The LED is green for a valid
                // program and red otherwise.
                if (plcData.IsProgramValid == true)
                {
                    commsTextBlock.Visibility = Visibility.Hidden;
                    statusTextBlock.Visibility = Visibility.Visible;
                    statusTextBlock.Text = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcCompilationValidMessage;
                    string usageString = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcCompilationMemoryUsage;
                    usageTextBlock.Text = string.Format(usageString, plcData.FlashPercentageUsed, plcData.RamPercentageUsed);
                    plcLedControl.Visibility = Visibility.Visible;
                    plcLedControl.State = Elrivia.OptiToolsStudio.LedControl.States.Green;
                }
                else
                {
                    commsTextBlock.Visibility = Visibility.Hidden;
                    statusTextBlock.Visibility = Visibility.Visible;
                    statusTextBlock.Text = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcCompilationInvalidMessage;
                    usageTextBlock.Text = "";
                    plcLedControl.Visibility = Visibility.Visible;
                    plcLedControl.State = Elrivia.OptiToolsStudio.LedControl.States.Red;
                }
            }
            else
            {
                // When inactive, the status bar shows the comms setting, and the LED and usage
                // text are cleared as in Deactivate.
                commsTextBlock.Visibility = Visibility.Hidden;
                statusTextBlock.Visibility = Visibility.Visible;
                statusTextBlock.Text = driveSystem.CommsSettingDescription(true);
                plcLedControl.Visibility = Visibility.Hidden;
                usageTextBlock.Text = "";
            }

            // Enable toolbar buttons based on menu item enabled status
            newButton.IsEnabled = newProgramMenuItem.IsEnabled;
            // Buttons copy the menu items' final state, so this block must stay last, and any new
            // button rule belongs on its menu item above. The load data file button copies a menu
            // item whose enabled state this method does not set.
            loadButton.IsEnabled = loadProgramMenuItem.IsEnabled;
            saveButton.IsEnabled = saveProgramMenuItem.IsEnabled;
            saveDataFileButton.IsEnabled = saveDataFileMenuItem.IsEnabled;
            saveDataFileFromDriveButton.IsEnabled = saveDataFileFromDriveMenuItem.IsEnabled;
            loadDataFileButton.IsEnabled = loadDataFileMenuItem.IsEnabled;
            downloadToDriveButton.IsEnabled = programDownloadToDriveMenuItem.IsEnabled;
            downloadToOptiStickButton.IsEnabled = programDownloadToOptiStickMenuItem.IsEnabled;
            downloadToNfcButton.IsEnabled = programDownloadToNFCMenuItem.IsEnabled;
            eraseDrivePlcButton.IsEnabled = eraseDrivePlcMenuItem.IsEnabled;
            eraseOptiStickPlcButton.IsEnabled = eraseOptiStickPlcMenuItem.IsEnabled;
            zoomInButton.IsEnabled = zoomInMenuItem.IsEnabled;
            zoomOutButton.IsEnabled = zoomOutMenuItem.IsEnabled;
            // Visibility is copied as well for the simulation transport buttons, because they
            // appear and disappear with the simulation state.
            enterButton.Visibility = enterMenuItem.Visibility;
            startButton.Visibility = startMenuItem.Visibility;
            pauseButton.Visibility = pauseMenuItem.Visibility;
            stopButton.Visibility = stopMenuItem.Visibility;
            exitButton.Visibility = exitMenuItem.Visibility;
            enterButton.IsEnabled = enterMenuItem.IsEnabled;
            startButton.IsEnabled = startMenuItem.IsEnabled;
            pauseButton.IsEnabled = pauseMenuItem.IsEnabled;
            stopButton.IsEnabled = stopMenuItem.IsEnabled;
            exitButton.IsEnabled = exitMenuItem.IsEnabled;
            printButton.IsEnabled = printMenuItem.IsEnabled;
            undoButton.IsEnabled = undoMenuItem.IsEnabled;
            redoButton.IsEnabled = redoMenuItem.IsEnabled;
            copyButton.IsEnabled = copyMenuItem.IsEnabled;
            cutButton.IsEnabled = cutMenuItem.IsEnabled;
            pasteButton.IsEnabled = pasteMenuItem.IsEnabled;
            addNewSheetButton.IsEnabled = addSheetMenuItem.IsEnabled;
            deleteSheetButton.IsEnabled = deleteSheetMenuItem.IsEnabled;
            showErrorsButton.IsEnabled = showErrorsMenuItem.IsEnabled;
            hideErrorsButton.IsEnabled = hideErrorsMenuItem.IsEnabled;
        }
        /// <summary>
        /// Update the status text block, the text in 'line' updated when edit is invoked.
        /// </summary>
        internal void UpdateStatusTextBlock()
        {
            // This is lighter than the full refresh: only the status line is rewritten, with the
            // compile result when active or the comms description otherwise. Usage text, the LED
            // and the menu states are left alone.
            if (isActive)
            {
                statusTextBlock.Text = plcData.IsProgramValid ? Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcCompilationValidMessage : Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcCompilationInvalidMessage;
            }
            else
            {
                statusTextBlock.Text = driveSystem.CommsSettingDescription(true);
            }
        }

        /// <summary>
        /// Handler for change in communications type
        /// </summary>
        private void OnCommsTypeChanged()
        {
            // A comms type change can switch Opti-Stick download and erase availability, so the
            // full refresh runs.
            UpdateMenuToolbarAndStatusBarStates();
        }
        /// <summary>
        /// Handler for display error state change
        /// </summary>
        /// <param name="dataView"></param>
        /// <param name="displayErrors"></param>
        private void OnDisplayErrorStateChanged(PlcDataView dataView, bool displayErrors)
        {
            // Show and hide errors depend on plcData.ShowErrors, so the menus are recomputed; the
            // event arguments are not read.
            UpdateMenuToolbarAndStatusBarStates();
        }
        /// <summary>
        /// Handler for program valid state change
        /// </summary>
        /// <param name="dataView"></param>
        /// <param name="isValid"></param>
        private void OnProgramValidStateChanged(PlcDataView dataView, bool isValid)
        {
            // Events from any other PlcDataView instance are ignored, so only the bound program
            // drives this control's menus.
            if (plcData == dataView)
            {
                UpdateMenuToolbarAndStatusBarStates();
            }
        }
        /// <summary>
        /// Handler for program memory usage change
        /// </summary>
        /// <param name="dataView"></param>
        /// <param name="ramPercentage"></param>
        /// <param name="flashPercentage"></param>
        private void OnProgramMemoryUsageChanged(PlcDataView dataView, double ramPercentage, double flashPercentage)
        {
            // Usage text is written only when active with a valid program. The percentages come
            // from plcData properties rather than from the event arguments, with flash before RAM
            // in the format.
            if (isActive == true && plcData.IsProgramValid == true)
            {
                string usageString = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcCompilationMemoryUsage;
                usageTextBlock.Text = string.Format(usageString, plcData.FlashPercentageUsed, plcData.RamPercentageUsed);
            }
        }
        /// <summary>
        /// Make the block library visable on simulation
        /// </summary>
        private void UpdateSimulationControls()
        {
            // The simulation panel and the block library are shown one at a time: the simulation
            // panel while a simulation runs, and the library for editing otherwise.
            if (plcData.IsSimulationRunning == true)
            {
                simulationControl.Visibility = Visibility.Visible;
                blockLibraryControl.Visibility = Visibility.Hidden;
            }
            else
            {
                simulationControl.Visibility = Visibility.Hidden;
                blockLibraryControl.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Handled for simulation state changed
        /// </summary>
        /// <param name="dataView"></param>
        /// <param name="isRunning"></param>
        private void OnSimulationStateChanged(PlcDataView dataView, bool isRunning)
        {
            // The menus are refreshed before the panels swap. The simulation view is handed to the
            // panel only while running and set to null otherwise, so the panel releases it on
            // exit.
            UpdateMenuToolbarAndStatusBarStates();
            UpdateSimulationControls();
            simulationControl.SimulationView = isRunning ? dataView.SimulationView : null;
        }
        /// <summary>
        /// Handler for Simulator state changed
        /// </summary>
        /// <param name="dataView"></param>
        /// <param name="status"></param>
        private void OnSimulatorStateChanged(PlcDataView dataView, SimulationStatusEnum status)
        {
            // The status name goes to the simulation panel after the menus have taken on the new
            // status through the Paused and Stopped switch in UpdateMenuToolbarAndStatusBarStates.
            UpdateMenuToolbarAndStatusBarStates();
            UpdateSimulationControls();
            simulationControl.SimulatorStatusName(status);
        }
        /// <summary>
        /// Handler for Simulator error state changed
        /// </summary>
        /// <param name="dataView"></param>
        /// <param name="error"></param>
        private void OnSimulationErrorStatusChanged(PlcDataView dataView, bool error)
        {
            // An error forces the paused pattern: PLCHasPaused is set so that a later stop or exit
            // clears it, and the buttons change through the Dispatcher. With no error the normal
            // refresh runs. Any exception in either path is swallowed and not reported.
            try
            {
                if (error == true)
                {
                    plcData.PLCHasPaused = true;
                    // The array holds eight elements in the order ButtonStatusUpdate expects:
                    // start, pause and stop as button and menu pairs, then the simulation panel
                    // and the flag true. Dispatcher.Invoke passes the whole array as the
                    // delegate's single argument and blocks until it has run.
                    object[] dispatcherMethodParameters = new object[] { startButton, startMenuItem, pauseButton, pauseMenuItem, stopButton, stopMenuItem,simulationControl,true };
                    // Dispathch so simulator code isn't affected
                    if (this.Dispatcher != null)
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonsDelegate(ButtonStatusUpdate), dispatcherMethodParameters);
                }
                else
                {
                    UpdateMenuToolbarAndStatusBarStates();
                    UpdateSimulationControls();
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Undo and redo availability is read afresh from the diagram system during the refresh, so
        /// the event arguments are unused.
        /// </summary>
        private void OnUndoRedoAvailabilityChanged(BlockDiagramSystemView diagramSystem, bool undoAvailable, bool redoAvailable)
        {
            UpdateMenuToolbarAndStatusBarStates();
        }
        private void OnDiagramSelectionChanged(BlockDiagramView selectedDiagram)
        {
            UpdateMenuToolbarAndStatusBarStates();
        }
        /// <summary>
        /// Builds a print preview rather than printing directly. Each diagram becomes one fixed
        /// page, the pages are written to a temporary XPS file, and a modal window with a
        /// DocumentViewer displays them.
        /// </summary>
        private void OnPrintClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }

            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }

            // The dialog's PrintQueue and PrintTicket supply the printer capabilities used below.
            // MaxPage equals the diagram count, so no page number can pass the last diagram.
            PrintDialog printDialog = new PrintDialog();
            printDialog.PageRangeSelection = PageRangeSelection.AllPages;
            printDialog.UserPageRangeEnabled = true;
            printDialog.MinPage = 1;
            printDialog.MaxPage = (uint)plcData.BlockDiagramSystemView.Diagrams.Count;

            try
            {
                // The range is one-based and inclusive, and the loop below turns it into
                // zero-based indices; for example, pages 2 to 3 print Diagrams[1] and Diagrams[2].
                int pageFrom = 1;
                int pageTo = plcData.BlockDiagramSystemView.Diagrams.Count;
                if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
                {
                    pageFrom = printDialog.PageRange.PageFrom;
                    pageTo = printDialog.PageRange.PageTo;
                }

                // Without an imageable area there is no page geometry, so the preview is skipped
                // without a message.
                PrintCapabilities printCapabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
                if (printCapabilities.PageImageableArea == null)
                {
                    return;
                }

                // The printable size is the extent minus the origin on each axis, and the origin
                // becomes the drawing offset. For example, an extent width of 800 with an origin
                // of 20 gives a page 780 wide drawn 20 in from the edge.
                Size pageSize = new Size(printCapabilities.PageImageableArea.ExtentWidth - printCapabilities.PageImageableArea.OriginWidth,
                    printCapabilities.PageImageableArea.ExtentHeight - printCapabilities.PageImageableArea.OriginHeight);
                Point pageOffset = new Point(printCapabilities.PageImageableArea.OriginWidth, printCapabilities.PageImageableArea.OriginHeight);

                // An unsaved program has no file name, so the default program name titles the
                // preview window instead.
                string filename = Path.GetFileNameWithoutExtension(plcData.SourceFileName);
                if (filename == "")
                {
                    filename = plcData.DefaultFilename;
                }

                FixedDocument fixedDocument = new FixedDocument();
                fixedDocument.DocumentPaginator.PageSize = new Size(pageSize.Width, pageSize.Height);
                // Each diagram renders its own FixedPage. A FixedPage must be wrapped in a
                // PageContent through IAddChild before it can join the FixedDocument.
                for (int pageIndex = pageFrom - 1; pageIndex < pageTo; ++pageIndex)
                {
                    FixedPage fixedPage = plcData.BlockDiagramSystemView.Diagrams[pageIndex].CreatePrintPage(pageSize, pageOffset);

                    PageContent pageContent = new PageContent();
                    (pageContent as IAddChild).AddChild(fixedPage);
                    fixedDocument.Pages.Add(pageContent);
                }

                // GetTempFileName creates an empty file to reserve a unique name. That file is
                // deleted so XpsDocument can create a fresh package at the same path.
                String tempFile = System.IO.Path.GetTempFileName();

                System.IO.File.Delete(tempFile);

                // The preview opens inside the using block, so the package stays open while the
                // viewer displays it and is disposed once the window closes.
                using (XpsDocument xpsDocument = new XpsDocument(tempFile, System.IO.FileAccess.ReadWrite))
                {
                    XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(fixedDocument.DocumentPaginator);

                    DocumentViewer documentViewer = new DocumentViewer();
                    documentViewer.Document = xpsDocument.GetFixedDocumentSequence();
                    // The language follows the current culture's two-letter code, for example de
                    // for a German culture.
                    documentViewer.Language = XmlLanguage.GetLanguage((System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName));

                    // PART_FindToolBarHost names the find bar in the DocumentViewer template, and
                    // hiding it removes the search strip. The null test covers a template without
                    // that part.
                    var presenter = documentViewer.Template.FindName("PART_FindToolBarHost", documentViewer) as ContentControl;
                    if (presenter != null)
                        presenter.Visibility = Visibility.Collapsed;

                    Window window = new Window();
                    window.Content = documentViewer;
                    window.Owner = System.Windows.Application.Current.MainWindow;
                    window.Title = filename;
                    window.Language = XmlLanguage.GetLanguage((System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName));
                    // ShowDialog blocks until the preview closes, and the owner keeps the preview
                    // above the main window.
                    window.ShowDialog();
                }
            }
            catch (Exception)
            {
                // Any failure while building or showing the preview ends in one generic print
                // failure message.
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PrintFail, "", null);
            }
        }

        /// <summary>
        /// Starts an empty program after the usual prompt: Yes saves through OnSaveProgramClick, No
        /// discards the changes, and Cancel keeps the current program.
        /// </summary>
        private void OnNewProgramClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            
            if (plcData.BlockDiagramSystemView.IsModified)
            {
                switch (MainWindow.ShowQuestionMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.ResetPLC, "", DriveSupport.Notification.NotificationButtons.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        this.OnSaveProgramClick(sender, eventArguments);
                        break;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }
            
            // The empty source name marks the new program as unsaved, so the next Save goes to
            // Save As. The data file name is set to null so that SaveDataFileAs falls back to
            // DefaultDataFilename.
            plcData.NewProgram();
            plcData.SourceFileName = "";
            plcData.DataFileName = null;
            if (SourceFileNameChanged != null)
            {
            	SourceFileNameChanged(SourceFileName);
            }
        }
        
        /// <summary>
        /// Chooses and loads a program file after the same prompt as New. Cancelling the file
        /// dialog returns with the current program untouched, although anything saved on Yes stays
        /// saved.
        /// </summary>
        private void OnLoadProgramClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }

            if (plcData.BlockDiagramSystemView.IsModified)
            {
                switch (MainWindow.ShowQuestionMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.ResetPLC, "", DriveSupport.Notification.NotificationButtons.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        this.OnSaveProgramClick(sender, eventArguments);
                        break;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }

             // The filter is built as a label, the extension in brackets, a bar and a wildcard.
             // For an extension E it reads Label (E)|*E, so only files with that extension are
             // listed.
             OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.DefaultExt = Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramFileExtension; // Default file extension
            openFileDialog.Filter = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcProgramFileFilter + " (" + openFileDialog.DefaultExt + ")|*" + openFileDialog.DefaultExt; // Filter files by extension
            
            if (openFileDialog.ShowDialog() == false)
            {
                return;
            }

            LoadProgram(openFileDialog.FileName);
        }

        /// <summary>
        /// Loads a program in four steps. It reads only the header details, rejects a file whose
        /// branding fails the DriveSupport check, asks before loading a program from other firmware
        /// when branding wants that warning, and then loads in full. The source name,
        /// SourceFileNameChanged and the recent list are updated only after the full load succeeds.
        /// </summary>
        private void LoadProgram(string filePath)
        {
            decimal programFirmwareVersion;
            string programCompilerVersion;
            string driveSupportBranding;

            try
            {
                plcData.GetProgramDetails(filePath, out programFirmwareVersion, out programCompilerVersion, out driveSupportBranding);
            }
            catch (PlcFileLoadException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFileHeader, null);
                return;
            }

            // Null and empty branding are both accepted, the same rule Initialise applies.
            if (driveSupportBranding != null && driveSupportBranding != "" && !DriveSupport.DriveSupport.CheckUserFileBranding(driveSupportBranding))
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.DriveSupportFileBadgeNotMatch, "", null);
                return;
            }

            // The firmware versions are compared for inequality, so both an older and a newer
            // program version trigger the question.
            if (plcData.FirmwareVersion != programFirmwareVersion && Branding.showPLCFirmwareVersionMisMatchWarning)
            {
                if (MainWindow.ShowQuestionMessage(
                       String.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcConfirmDriveLoad, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName),
                       Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcConfirmDriveLoadHeader, DriveSupport.Notification.NotificationButtons.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // The full load runs only after every check has passed; a failure here leaves the
            // current source name in place.
            try
            {
                plcData.LoadProgram(filePath);
            }
            catch (PlcFileLoadException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFileHeader, null);
                return;
            }
            plcData.SourceFileName = filePath;
            if (SourceFileNameChanged != null)
            {
                SourceFileNameChanged(SourceFileName);
            }

            // A successful load adds the path to the recent list shown in the File menu, or moves
            // it up if it is already there.
            RecentFileManager.AddOrPromotePlcFile(filePath);
        }

        /// <summary>
        /// Runs each time the File menu opens, so the recent list reflects any change since the
        /// last opening. When inactive, or with no recent files, the item is hidden instead.
        /// </summary>
        private void OnFileMenuOpened(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (isActive == true && RecentFileManager.HasRecentPlcFiles == true)
            {
                //Remove earlier items since the file may have changed
                recentProgramsMenuItem.Items.Clear();

                // Each entry shows the full path and keeps it in Tag, which OnRecentFileClick
                // reads back to know which file to load.
                foreach (string path in RecentFileManager.RecentPlcFiles)
                {
                    MenuItem item = new MenuItem();
                    item.Header = path;
                    item.Tag = path;
                    item.Click += OnRecentFileClick;
                    recentProgramsMenuItem.Items.Add(item);
                }
                recentProgramsMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                recentProgramsMenuItem.Visibility = Visibility.Hidden;
            }
        }
        
        /// <summary>
        /// The chosen recent file goes straight to LoadProgram, with no unsaved-changes prompt such
        /// as the Load command shows.
        /// </summary>
        private void OnRecentFileClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
			MenuItem menuItem = sender as MenuItem;
			string filePath = menuItem.Tag as string;
			LoadProgram(filePath);
        }        
        
        private void OnSaveProgramClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            this.SaveProgram();
        }
        
        private void OnSaveProgramAsClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            this.SaveProgramAs();
        }
        
        /// <summary>
        /// Saves to the current source path, or falls through to Save As when the program has never
        /// been saved. A save failure shows an error and leaves the source name unchanged; callers
        /// get no result back.
        /// </summary>
        private void SaveProgram()
        {
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }
            // An empty source name is the marker New sets for a program that has no file yet.
            if (plcData.SourceFileName == "")
            {
                SaveProgramAs();
                return;
            }
            
            try
            {
                // The program is saved together with plcData.FirmwareVersion.
                plcData.SaveProgram(plcData.SourceFileName, plcData.FirmwareVersion);
            }
            catch (PlcFileSaveException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFileHeader, null);
            }
        }
        
        /// <summary>
        /// Asks for a path, forces the program extension and saves. Only after a successful save is
        /// the path adopted as the source name and added to the recent list.
        /// </summary>
        private void SaveProgramAs()
        {
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The dialog opens on the current path, or on the default program name when the
            // program is unsaved.
            saveFileDialog.FileName = plcData.SourceFileName == "" ? plcData.DefaultFilename : plcData.SourceFileName; // Set the default file name
            // Name validation is off, so the dialog accepts the typed name as it is; the extension
            // test below still runs.
            saveFileDialog.ValidateNames = false;
            saveFileDialog.DefaultExt = Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramFileExtension; // Default file extension
            saveFileDialog.Filter = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcProgramFileFilter + " (" + saveFileDialog.DefaultExt + ")|*" + saveFileDialog.DefaultExt; // Filter files by extension

            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            // Any name not already ending in the program extension gets it appended. For example,
            // pump becomes pump plus the extension, and pump.txt becomes pump.txt plus the
            // extension.
            string filePath = saveFileDialog.FileName;

            // if filePath has no extension, add the program file extension
            if (!filePath.EndsWith(Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramFileExtension))
            {
                filePath += Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramFileExtension;
            }

            try
            {
                plcData.SaveProgram(filePath, plcData.FirmwareVersion);
            }
            catch (PlcFileSaveException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFileHeader, null);
                return;
            }
            plcData.SourceFileName = filePath;

            if (SourceFileNameChanged != null)
            {
            	SourceFileNameChanged(SourceFileName);
            }
            
            RecentFileManager.AddOrPromotePlcFile(filePath);
        }
        
        /// <summary>
        /// Sends a data file to a drive after a chain of checks. The file must load, must carry
        /// neither the expired flag nor a past expiry date, must not be locked in an unlicensed
        /// session where branding forbids it, and must match the chosen drive's firmware, drive
        /// type group and serial number. This handler has no isActive test.
        /// </summary>
        private void OnLoadDataFileClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.FileName = "";
            openFileDialog.DefaultExt = Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension; // Default file extension
            openFileDialog.Filter = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcProgramFileFilter + " (" + openFileDialog.DefaultExt + ")|*" + openFileDialog.DefaultExt; // Filter files by extension
            
            if (openFileDialog.ShowDialog() == false)
            {
                return;
            }
            
            byte[] data;
            string serialNumber;
            string driveType;
            int firmware;
            int lockFlag;
            string licenseExpireDate;
            int license;

            try
            {
                // Besides the program bytes, the data file yields its serial number, drive type,
                // firmware, lock flag, expiry date text and license flag, all of which the checks
                // below use.
                data = plcData.LoadDataFile(openFileDialog.FileName, out serialNumber, out driveType, out firmware, out lockFlag, out licenseExpireDate, out license);
            }
            catch (PlcFileLoadException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFileHeader, null);
                return;
            }

            // A file that loads but returns no bytes is reported with the same message as a load
            // exception.
            if (data == null)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFileHeader, null);
                return;
            }
            
            // A license flag of 1 marks the file as expired; this method writes that same value
            // back below. Such a file is rejected before any date parsing.
            if (license == 1)
            {
                MainWindow.ShowErrorMessage(string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.LicenseExpireInFile, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName), "", null);
                return;
            }
            
            // The expiry text is parsed with en-US rules as local time. If the date lies in the
            // past, the file is rewritten with license flag 1 so later loads stop at the check
            // above, and a failure to rewrite is ignored. Text that fails to parse is ignored too,
            // and the file goes on to the next check.
            if (licenseExpireDate != null)
            {
                try
                {
                    IFormatProvider provider = new CultureInfo("en-US", true);
                    DateTime dt = DateTime.Parse(licenseExpireDate, provider, System.Globalization.DateTimeStyles.AssumeLocal);
                    DateTime now = DateTime.Now;
                    
                    if (dt < now)
                    {
                        try
                        {
                            plcData.SaveDataFile(openFileDialog.FileName, serialNumber, driveType, firmware, lockFlag, data, licenseExpireDate, 1);
                        }
                        catch (PlcFileSaveException)
                        {
                        }
                        MainWindow.ShowErrorMessage(string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.LicenseExpireInFile, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName), "", null);
                        return;
                    }
                }
                catch
                {
                }
            }
            
            // A locked file is refused only when three things hold together: no valid licence, a
            // lock flag above zero, and branding that forbids such transfers.
            bool invalidWork = Branding.noPLCDataFileToDriveUnlicenseAndSecurity;
            if (!Licensed && lockFlag > 0 && invalidWork)
            {
                MainWindow.ShowErrorMessage(string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.DataFileSecuritySetAndUnlicenseOTS, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName), "", null);
                return;
            }
            // The data file name is kept even if the user later cancels the address dialog or a
            // check fails, so a later data-file save proposes this path.
            plcData.DataFileName = openFileDialog.FileName;
            // Every address from MinAddress to MaxAddress inclusive is offered, with the first one
            // preselected; for example, 1 to 3 gives [1, 2, 3] and preselects 1.
            List<int> driveAddresses = new List<int>();
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                driveAddresses.Add(i);
            }
            int selectedAddress = driveAddresses[0];
            DriveAddressSelectionDialog driveAddressSelectionDialog = new DriveAddressSelectionDialog(driveAddresses, selectedAddress);
            
            if (driveAddressSelectionDialog.ShowDialog() == true)
            {
                selectedAddress = driveAddressSelectionDialog.Address;
            }
            else
            {
                return;
            }
            
            // Setup communicationes to check drive information before writing to drive
            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            
            string updateSerialNumber;
            int updateFirmwareVersion;
            string updateDriveType;
            
            // Communication is opened before this read so the file can be compared with what the
            // drive reports. A failed read is shown as lost communication.
            bool success = plcData.ReadDriveInformation(selectedAddress, out updateSerialNumber, out updateFirmwareVersion, out updateDriveType);
            
            if (!success)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CommunicationLost, "", null);
                return;
            }
            
            // The drive firmware must be at least the file's. For example, a file built for 120 is
            // refused on a drive reporting 115 but accepted on one reporting 125.
            if (firmware > updateFirmwareVersion)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.FirmwareVersionMatchFailed, "", null);
                return;
            }
            
            // A file from firmware 1 to 109 going to a drive at 110 or above asks for confirmation
            // when branding enables the warning. For example, file 105 to drive 112 asks, and a
            // file firmware of 0 skips the question.
            if (firmware > 0 && firmware < 110 && updateFirmwareVersion >= 110 && Branding.showPLCFirmwareVersionMisMatchWarning)
            {
                if (MainWindow.ShowQuestionMessage(String.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.OldPLCCompileStructure, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.applicationName), Elrivia.OptiToolsStudio.Resources.StringResources.Strings.OldPLCCompileStructureCaption, DriveSupport.Notification.NotificationButtons.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            
            // Drive codes are compared only on the bits kept by the mask 0xF00. For example, 0x312
            // and 0x345 both give 0x300 and match, while 0x412 against 0x312 differ. The one
            // accepted difference is a drive giving 0xA00 with a file giving 0x000, and a null
            // file drive type skips the test.
            if ((driveType != null) && ((plcData.GetDriveCode(updateDriveType) & 0xF00) != (plcData.GetDriveCode(driveType) & 0xF00)))
            {
                //irm1 can use in 061
                if (!((plcData.GetDriveCode(updateDriveType) & 0xF00) == 0xA00 && (plcData.GetDriveCode(driveType) & 0xF00) == 0x000))
                {
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.DriveTypeMatchFailed, "", null);
                    return;
                }
            }
            
            // A file saved with the all-zero serial, as SaveDataFileFromDrive writes and as an
            // empty serial in SaveDataFile becomes, skips this test. Any other serial must equal
            // the drive's.
            if ((serialNumber != "00000000000") && (serialNumber != updateSerialNumber))
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.SerialNumberMatchFailed, "", null);
                return;
            }
            
            // Any non-zero lock flag protects the program in the drive. The file's bytes are sent
            // with true as the last argument, whereas the program download passes null and false.
            plcData.WriteDataToDrive(selectedAddress, lockFlag != 0, data, true);
            driveSystem.CloseCommunication();
        }
        
        private void OnSaveDataFileFromDriveClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            SaveDataFileFromDrive();
        }
        
        private void OnSaveDataFileClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            SaveDataFile();
        }

        /// <summary>
        /// Reads the program bytes and identity from a drive and writes them into a data file with
        /// the all-zero serial and lock flag 0. Communication is closed after both reads and before
        /// the save dialog opens.
        /// </summary>
        private void SaveDataFileFromDrive()
        {
            // An unlicensed session may read from the drive only when branding allows it; the same
            // allowance later decides the expiry date.
            bool allowReadFromDriveUnlicense = Branding.allowReadPLCFromDriveUnlicense;
            if (!Licensed && !allowReadFromDriveUnlicense)
            {
                ShowUnlicenseMessage();
                return;
            }

            List<int> driveAddresses = new List<int>();
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                driveAddresses.Add(i);
            }
            int selectedAddress = driveAddresses[0];
            DriveAddressSelectionDialog driveAddressSelectionDialog = new DriveAddressSelectionDialog(driveAddresses, selectedAddress);

            if (driveAddressSelectionDialog.ShowDialog() == true)
            {
                selectedAddress = driveAddressSelectionDialog.Address;
            }
            else
            {
                return;
            }

            // Setup communicationes to read drive information
            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            // The data read must succeed before the identity read. Only a failure of the identity
            // read gets a lost-communication message.
            byte[] data;
            if (!plcData.ReadDataFromDrive(selectedAddress, out data))
            {
                return;
            }

            string serialNumber;
            int firmwareVersion;
            string driveType;

            if (!plcData.ReadDriveInformation(selectedAddress, out serialNumber, out firmwareVersion, out driveType))
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CommunicationLost, "", null);
                return;
            }

            driveSystem.CloseCommunication();

            // The drive's serial number becomes the default file name offered by the save dialog.
            plcData.DefaultDataFilename = serialNumber;

            string licenseExpriedTime;

            // With license status 0 and no branding allowance, the file expires LicenseLeftDays
            // from now; for example, 30 days left gives the date 30 days ahead as dd/MM/yyyy.
            // Every other case writes the fixed zero date string. The slash in the format is the
            // current culture's date separator.
            if (LicenseType == 0 && !allowReadFromDriveUnlicense)
            {
                DateTime dateTime = DateTime.Now;
                dateTime = dateTime.AddDays(currentLicense.LicenseLeftDays);
                licenseExpriedTime = dateTime.ToString("dd/MM/yyyy");
            }
            else
            {
                licenseExpriedTime = "00/00/0000";
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = plcData.DefaultDataFilename; // Set the default file name
            saveFileDialog.ValidateNames = false;
            saveFileDialog.DefaultExt = Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension; // Default file extension
            saveFileDialog.Filter = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcProgramFileFilter + " (" + saveFileDialog.DefaultExt + ")|*" + saveFileDialog.DefaultExt; // Filter files by extension

            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;

                // if filePath has no extension, add the data file extension
                if (!filePath.EndsWith(Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension))
                {
                    filePath += Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension;
                }

                try
                {
                    // The serial is written as all zeros rather than the drive's serial read
                    // above, which only names the file.
                    plcData.SaveDataFile(filePath, "00000000000", driveType, firmwareVersion, 0, data, licenseExpriedTime, licenseInvalidFlag);
                }
                catch (PlcFileSaveException)
                {
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFile,
                        Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFileHeader, null);
                }
            }
        }

        /// <summary>
        /// Collects the serial number and the protection choice from DataFileSaveDialog, derives
        /// the expiry text from the license status, and hands off to SaveDataFileAs with the
        /// program's minimum firmware version.
        /// </summary>
        private void SaveDataFile()
        {
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }
            // The dialog is given the license status, and only its SerialNumber and ProtectProgram
            // values are read afterwards.
            var dataFileSaveDialog = new DataFileSaveDialog(LicenseType);

            if (dataFileSaveDialog.ShowDialog() == false)
            {
                return;
            }

            // Protection becomes the lock flag 1 or 0, which OnLoadDataFileClick later reads.
            int protectProgram = dataFileSaveDialog.ProtectProgram ? 1 : 0;
            // The entered serial also becomes the default file name, even when it is empty.
            plcData.DefaultDataFilename = dataFileSaveDialog.SerialNumber;
            // An empty serial becomes the all-zero serial, which makes the file pass the serial
            // check for any drive when it is loaded.
            string serialNumber = "00000000000";
            if (dataFileSaveDialog.SerialNumber != "")
            {
                serialNumber = dataFileSaveDialog.SerialNumber;
            }

            // A license status other than 0 writes the fixed zero date string; status 0 writes
            // today plus LicenseLeftDays, as in SaveDataFileFromDrive.
            string licenseDate;
            if (LicenseType != 0)
            {
                licenseDate = "00/00/0000";
            }
            else
            {
                DateTime nowTime = DateTime.Now;
                nowTime = nowTime.AddDays(currentLicense.LicenseLeftDays);
                licenseDate = nowTime.ToString("dd/MM/yyyy");
            }

            SaveDataFileAs(serialNumber, plcData.MinFirmwareVersion, protectProgram, licenseDate, licenseInvalidFlag);
        }
        
        /// <summary>
        /// Writes the data file with null program bytes and the drive type from plcData, unlike
        /// SaveDataFileFromDrive, which passes bytes read from a drive. The dialog starts on the
        /// last data file name, or on the default name when none is set. The chosen path is
        /// remembered only after a successful save.
        /// </summary>
        private void SaveDataFileAs(string serialNumber, int firmware, int lockFlag, string licenseExpireDate, int licenseFlag)
        {
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = plcData.DataFileName ?? plcData.DefaultDataFilename; // Set the default file name
            saveFileDialog.ValidateNames = false;
            saveFileDialog.DefaultExt = Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension; // Default file extension
            saveFileDialog.Filter = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcProgramFileFilter + " (" + saveFileDialog.DefaultExt + ")|*" + saveFileDialog.DefaultExt; // Filter files by extension
            
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            string filePath = saveFileDialog.FileName;

            // if filePath has no extension, add the data file extension
            if (!filePath.EndsWith(Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension))
            {
                filePath += Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.plcProgramDataFileExtension;
            }

            try
            {
                plcData.SaveDataFile(filePath, serialNumber, plcData.DriveType, firmware, lockFlag, null, licenseExpireDate, licenseFlag);
            }
            catch (PlcFileSaveException)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFile,
                    Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotSaveFileHeader, null);
                return;
            }
            plcData.DataFileName = filePath;
        }
        
        /// <summary>
        /// Download order is: licence, protection dialog, address, open communication, write,
        /// close. Cancelling a dialog or failing to open communication returns before anything is
        /// sent.
        /// </summary>
        private void OnProgramDownloadToDriveClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }
            // The dialog is built with the license status, and only its ProtectProgram choice is
            // used afterwards.
            ProgramDownloadDialog programDownloadDialog = new ProgramDownloadDialog(LicenseType);
            programDownloadDialog.Owner = System.Windows.Application.Current.MainWindow;

            if (programDownloadDialog.ShowDialog() == false)
            {
                return;
            }
            
            List<int> driveAddresses = new List<int>();
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                driveAddresses.Add(i);
            }
            int selectedAddress = driveAddresses[0];
            DriveAddressSelectionDialog driveAddressSelectionDialog = new DriveAddressSelectionDialog(driveAddresses, selectedAddress);

            if (driveAddressSelectionDialog.ShowDialog() == true)
            {
                selectedAddress = driveAddressSelectionDialog.Address;
            }
            else
            {
                return;
            }
            
            // Setup communicationes to write to drive
            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            
            // Null data and false select a download of the current program, in contrast to the
            // data-file transfer in OnLoadDataFileClick.
            plcData.WriteDataToDrive(selectedAddress, programDownloadDialog.ProtectProgram, null, false);
            driveSystem.CloseCommunication();
        }
        
        /// <summary>
        /// Follows the same flow as the drive download but with no address choice; the write goes
        /// to the stick on the open link.
        /// </summary>
        private void OnProgramDownloadToOptiStickClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }

            // When the link does not allow the operation and the stick reports itself locked, the
            // user is informed, but the download flow still continues.
            if (!driveSystem.SelectedDrive.Drive.DriveSupport.comms.IsOperationAllowed() && driveSystem.SelectedDrive.Drive.DriveSupport.BLEStickLocked())
            {
                MainWindow.ShowInformationMessage(string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.OptionOptistickLocked, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName), "", null);
            }

            ProgramDownloadDialog programDownloadDialog = new ProgramDownloadDialog(LicenseType);
            programDownloadDialog.Owner = System.Windows.Application.Current.MainWindow;

            if (programDownloadDialog.ShowDialog() == false)
            {
                return;
            }
            
            // Setup communicationes to write to Opti-Stick
            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            
            plcData.WriteDataToOptiStick(programDownloadDialog.ProtectProgram);
            driveSystem.CloseCommunication();
        }

        /// <summary>
        /// NFC download needs only the licence and the protection dialog; no drive communication is
        /// opened or closed around it.
        /// </summary>
        private void OnProgramDownloadToNfcClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }

            ProgramDownloadDialog programDownloadDialog = new ProgramDownloadDialog(LicenseType);
            programDownloadDialog.Owner = System.Windows.Application.Current.MainWindow;

            if (programDownloadDialog.ShowDialog() == false)
            {
                return;
            }

            // Only the protection choice from the dialog is passed on.
            plcData.WriteDataToNFC(programDownloadDialog.ProtectProgram);
        }

        /// <summary>
        /// Erases the PLC program at a chosen address, using the same address and communication
        /// steps as the drive download and with no confirmation prompt.
        /// </summary>
        private void OnEraseDrivePlcClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }
            List<int> driveAddresses = new List<int>();
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                driveAddresses.Add(i);
            }
            int selectedAddress = driveAddresses[0];
            DriveAddressSelectionDialog driveAddressSelectionDialog = new DriveAddressSelectionDialog(driveAddresses, selectedAddress);
            
            if (driveAddressSelectionDialog.ShowDialog() == true)
            {
                selectedAddress = driveAddressSelectionDialog.Address;
            }
            else
            {
                return;
            }
            
            // Setup communicationes to write to drive
            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            
            plcData.EraseDataInDrive(selectedAddress);
            driveSystem.CloseCommunication();
        }
        
        /// <summary>
        /// Erases the Opti-Stick program over the current link, with no address choice and no
        /// confirmation.
        /// </summary>
        private void OnEraseOptiStickPlcClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (!Licensed)
            {
                ShowUnlicenseMessage();
                return;
            }

            // Setup communicationes to write to Opti-Stick
            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            
            plcData.EraseDataInOptiStick();
            driveSystem.CloseCommunication();
        }
        
        /// <summary>
        /// Only the model flag changes here; the menus follow when plcData raises
        /// DisplayErrorStateChanged.
        /// </summary>
        private void OnShowErrorsClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.ShowErrors = true;
        }
        
        private void OnHideErrorsClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.ShowErrors = false;
        }
        
        /// <summary>
        /// Undo and redo act on the whole diagram system, and their enabled state is refreshed
        /// through UndoRedoAvailabilityChanged.
        /// </summary>
        private void OnUndoClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.BlockDiagramSystemView.Undo();
        }
        
        private void OnRedoClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.BlockDiagramSystemView.Redo();
        }
        
        /// <summary>
        /// Clipboard commands are sent to the diagram system as a whole rather than to one diagram.
        /// </summary>
        private void OnCutClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.BlockDiagramSystemView.Cut();
        }
        
        private void OnCopyClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.BlockDiagramSystemView.Copy();
        }
        
        private void OnPasteClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.BlockDiagramSystemView.Paste();
        }
        
        /// <summary>
        /// Zoom acts on the selected diagram only. With nothing selected, an ApplicationException
        /// is thrown out of this handler.
        /// </summary>
        private void OnZoomInClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }

            BlockDiagramView selectedDiagram = plcData.BlockDiagramSystemView.SelectedDiagram;
            if (selectedDiagram == null)
            {
                throw new ApplicationException("No diagram selected");
            }
            selectedDiagram.ZoomIn();
        }
        
        private void OnZoomOutClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }

            BlockDiagramView selectedDiagram = plcData.BlockDiagramSystemView.SelectedDiagram;
            if (selectedDiagram == null)
            {
                throw new ApplicationException("No diagram selected");
            }
            selectedDiagram.ZoomOut();
        }
        
        /// <summary>
        /// Entering simulation only calls plcData; the panels and menus change when it raises
        /// SimulationStateChanged.
        /// </summary>
        private void OnEnterSimulationClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.EnterSimulation();
        }
        
        private void OnStartSimulationClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.StartSimulation();
        }
        
        /// <summary>
        /// PLCHasPaused is set before pausing so that stop and exit know a pause happened; the
        /// simulation error handler sets the same flag.
        /// </summary>
        private void OnPauseSimulationClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            plcData.PLCHasPaused = true;
            plcData.PauseSimulation();
        }
        
        /// <summary>
        /// Both branches stop the simulation, and the paused flag is only cleared first. The
        /// simulator buffer is cleared only if the status reads Stopped right after the call.
        /// </summary>
        private void OnStopSimulationClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (plcData.PLCHasPaused == true)
            {
                plcData.PLCHasPaused = false;
                plcData.StopSimulation();
            }
            else
            {
                plcData.StopSimulation();
            }

            if (plcData.SimulatorStatus == SimulationStatusEnum.Stopped)
                simulationControl.CleanSimulatorBuffer();
        }
        
        /// <summary>
        /// As with stop, a set paused flag is cleared before ExitSimulation runs.
        /// </summary>
        private void OnExitSimulationClick(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }
            if (plcData.PLCHasPaused == true)
            {
                plcData.PLCHasPaused = false;
                plcData.ExitSimulation();
            }
            else
            {
                plcData.ExitSimulation();
            }
        }

        private void OnAddSheetClick(object sender, System.Windows.RoutedEventArgs eventArguents)
        {
            if (!isActive)
            {
                return;
            }

            plcData.BlockDiagramSystemView.AddDiagram();
        }
        /// <summary>
        /// Deletes the selected diagram only when it is a sheet; other diagram types and an empty
        /// selection are ignored without a message.
        /// </summary>
        private void OnDeleteSheetClick(object sender, System.Windows.RoutedEventArgs eventArguents)
        {
            if (!isActive)
            {
                return;
            }

            BlockDiagramView selectedDiagram = plcData.BlockDiagramSystemView.SelectedDiagram;
            if ((selectedDiagram != null) && (selectedDiagram.DiagramType == DiagramType.Sheet))
            {
                // A sheet holding blocks or comment boxes needs a Yes before it is removed; an
                // empty sheet is removed at once.
                if ((selectedDiagram.BlockViews.Count > 0) || (selectedDiagram.CommentBoxViews.Count > 0))
                {
                    if (MessageBoxResult.Yes != MainWindow.ShowQuestionMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.PlcDeleteSheetWarning,"", DriveSupport.Notification.NotificationButtons.YesNo))
                    {
                        return;
                    }
                }
                plcData.BlockDiagramSystemView.RemoveDiagram(selectedDiagram);
            }
        }

        /// <summary>
        /// Writes the chosen paper size to the selected diagram. A SelectedIndex of -1, meaning no
        /// item is selected, is ignored.
        /// </summary>
        private void OnPaperSizeSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs eventArguments)
        {
            if (!isActive)
            {
                return;
            }

            BlockDiagramView selectedDiagram = plcData.BlockDiagramSystemView.SelectedDiagram;
            if (selectedDiagram == null)
            {
                return;
            }

            if (paperSizeComboBox.SelectedIndex < 0)
            {
                return;
            }

            // The index maps straight onto PaperSizes. For example, index 1, the second item added
            // in the constructor, gives PaperSizes value 1.
            PaperSizes paperSize = (PaperSizes)paperSizeComboBox.SelectedIndex;
            selectedDiagram.PaperSize = paperSize;
        }
        /// <summary>
        /// Branding chooses between the modal warning dialog and an error box showing the licence
        /// manager's message.
        /// </summary>
        private void ShowUnlicenseMessage()
        {
            if (Branding.showSpecialUnlicenseWarning)
            {
                ShowSpecialUnlicenseMessage();
            }
            else
            {
                MainWindow.ShowErrorMessage(LicenseErrorMessage, "", null);
            }
        }
        private void ShowSpecialUnlicenseMessage()
        {
            UnlicenseWarningDialog dialog = new UnlicenseWarningDialog();
            // Assigning the owner can throw, for example when the main window has not been shown
            // yet. Any exception is ignored, and the dialog opens without an owner.
            try
            {
                dialog.Owner = System.Windows.Application.Current.MainWindow;
            }
            catch
            {
            }

            dialog.ShowDialog();
        }
        /// <summary>
        /// This signature matches ButtonStatusUpdate so that Dispatcher.Invoke can call it with the
        /// argument array.
        /// </summary>
        private delegate void SetButtonsDelegate(object[] arguments);

        //Method to set Start/Stop button while communication error for simulator simultaneously.
        private void ButtonStatusUpdate(object[] arguments)
        {
            // Applies the paused pattern from the array built in OnSimulationErrorStatusChanged.
            // With the flag true, start and stop are enabled, pause is disabled, and the status
            // label shows the pause text in orange. An array of another length is ignored, as is
            // one whose first six elements or eighth element have the wrong types.
            if (arguments.Length != 8)
            {
                return;
            }

            if (arguments[0] is Button && arguments[1] is MenuItem && arguments[2] is Button && arguments[3] is MenuItem && arguments[4] is Button && arguments[5] is MenuItem &&
                arguments[7] is bool)
            {
                ((Button)arguments[0]).IsEnabled = (bool)arguments[7];
                ((MenuItem)arguments[1]).IsEnabled = (bool)arguments[7];
                ((Button)arguments[2]).IsEnabled = !(bool)arguments[7];
                ((MenuItem)arguments[3]).IsEnabled = !(bool)arguments[7];
                ((Button)arguments[4]).IsEnabled = (bool)arguments[7];
                ((MenuItem)arguments[5]).IsEnabled = (bool)arguments[7];
                // Only a true flag changes the status label; a false flag would reverse the
                // buttons but leave the label as it is.
                if ((bool)arguments[7] == true)
                {
                    ((SimulationControl)arguments[6]).simulatorStatus.Content = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcSimulatorStatusPauseHeaderName;
                    ((SimulationControl)arguments[6]).simulatorStatus.Foreground = System.Windows.Media.Brushes.Orange;
                }
            }
        }
        #endregion
    }
}
