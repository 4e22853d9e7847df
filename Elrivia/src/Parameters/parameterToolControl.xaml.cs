using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using Microsoft.Win32;

using DriveSupport;

using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Comms_Setting;
using Elrivia.OptiToolsStudio.Properties;

using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using StringResources = Elrivia.OptiToolsStudio.Resources.StringResources;
using Branding_Resources = Elrivia.OptiToolsStudio.Resources.Branding_Resources;

using Elrivia.Plc;

using Elrivia.Utilities;

namespace Elrivia.Parameters
{
    /// <summary>
    /// Control for managing the Parameters drives connect tool
    /// </summary>
    public partial class ParameterToolControl : UserControl
    {
        #region Fields

        private readonly Button clearUserDefaultButton;
        private readonly MenuItem clearUserDefaultMenuItem;
        private readonly Button cloneParameterButton;
        private readonly Button copyButton;
        private readonly MenuItem copyMenuItem;
        private readonly OptiToolsStudio.LicenseMenuManager currentLicense;
        private readonly Button downloadPlcDataButton;
        private readonly MenuItem downloadPlcDataMenuItem;
        private readonly Button downloadToDriveButton;
        private readonly MenuItem downloadToDriveMenuItem;
        private readonly Button downloadToNFCButton;
        private readonly MenuItem downloadToNFCMenuItem;
        private readonly Button downloadToOptiStickButton;
        private readonly MenuItem downloadToOptiStickMenuItem;
        private readonly Button EraseOptistickBleButton;
        private readonly MenuItem EraseOptistickBleMenuItem;
        private readonly Button EraseOptistickNFCButton;
        private readonly MenuItem EraseOptistickNFCMenuItem;
        private readonly Button OptistickSmartSettingsButton;
        private readonly MenuItem OptistickSmartSettingsMenuItem;
        private readonly Button SetOptistickPinCodeButton;
        private readonly MenuItem SetOptistickPinCodeMenuItem;
        private readonly Button EraseOptistickPinCodeBTN;
        private readonly MenuItem EraseOptistickPinCodeMenuItem;
        private readonly MenuItem exportDifferenceMenuItem;
        private readonly MenuItem exportMenuItem;
        private readonly Button factoryDefaultButton;
        private readonly MenuItem factoryDefaultMenuItem;
        private readonly MenuItem firmwareP2toPMMenuItem;
        private readonly MenuItem firmwareP2toSolarMenuItem;
        private readonly MenuItem firmwarePMtoP2MenuItem;
        private readonly MenuItem firmwareSolartoP2MenuItem;
        private readonly MenuItem firmwareUpgradeMenuItem;
        private readonly MenuItem languageChangeMenuItem;
        private readonly Button loadButton;
        private readonly MenuItem loadMenuItem;
        private readonly MenuItem loadProjectMenuItem;
        private readonly MenuItem parametersMenuItem;
        private readonly Button printButton;
        private readonly MenuItem printMenuItem;
        private readonly MenuItem recentFilesMenuItem;
        private readonly MenuItem saveAsMenuItem;
        private readonly Button saveButton;
        private readonly MenuItem saveMenuItem;
        private readonly MenuItem saveProjectMenuItem;
        private readonly Separator separator2;
        private readonly Separator separator3;
        private readonly Button setAsFactoryDefButton;
        private readonly MenuItem setAsFactoryDefMenuItem;
        private readonly Button setAsUserDefButton;
        private readonly MenuItem setAsUserDefMenuItem;
        private readonly Button setUserDefaultButton;
        private readonly MenuItem setUserDefaultMenuItem;
        private readonly Button uploadFromDriveButton;
        private readonly MenuItem uploadFromDriveMenuItem;
        private readonly Button uploadFromNfcButton;
        private readonly MenuItem uploadFromNfcMenuItem;
        private readonly Button uploadFromOptiStickButton;
        private readonly MenuItem uploadFromOptiStickMenuItem;
        private readonly Button userDefaultButton;
        private readonly MenuItem userDefaultMenuItem;
        private readonly LedControl commsLedControl;
        private readonly TextBlock commsTextBlock;
        private MenuItem oledProgramMenuItem;
        private MenuItem convertDriveTypeMenuItem;
        private MenuItem optistickUpgradeServiceMenuItem;
        private MenuItem optistickUpgradeMenuItem;
        private MenuItem EthernetModuleUpgradeMenuItem;
        private readonly OptiToolsStudio.DriveSystemView driveSystem;
        private readonly MenuItem fileMenu;
        private bool isActive;
        private readonly ParameterTableView parameterData;
        private readonly PlcDataView plcData;
        private readonly TextBlock statusTextBlock;
        private readonly ToolBar toolBar;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor method for the parameter tool control
        /// </summary>
        /// <param name="toolBar">Main toolbar for the application</param>
        /// <param name="driveSystem">The current drive system</param>
        /// <param name="currentLicense">The currently-installed license</param>
        public ParameterToolControl(ToolBar toolBar, OptiToolsStudio.DriveSystemView driveSystem, OptiToolsStudio.LicenseMenuManager currentLicense)
        {
            // Must run first, so that parameterTableControl exists before any handler that uses it
            // can fire.
            InitializeComponent();

            // Cache references to key objects
            this.toolBar = toolBar;
            this.driveSystem = driveSystem;
            this.currentLicense = currentLicense;

            // Extract model references from the network drive and application
            if (driveSystem.SelectedDrive != null)
            {
                // Captured once at construction and not updated when the selection changes.
                // CanClose checks every drive instead of relying on this.
                parameterData = driveSystem.SelectedDrive.ParameterTable;
            }

            if (driveSystem.PlcData != null)
            {
                plcData = driveSystem.PlcData;
            }

            // get a reference to the menus the in the main window
            var parentWindow = Application.Current.MainWindow as OptiToolsStudio.MainWindow;
            // The control takes its menu items, buttons and status bar parts from the main window
            // by name. Building it before the main window is set throws.
            if (parentWindow == null)
            {
                throw new Exception("No Main window");
            }

            this.fileMenu = parentWindow.fileMenu;

            // cache references to the relevant menu items in the menu hierarchy (affects availability of specific menu items)
            parametersMenuItem = parentWindow.parametersMenu;
            // (On the assumption that the parameters menu will always appear, and appear BEFORE the plc menu, no further fixup is required)

            // parameters submenu items
            setAsFactoryDefMenuItem = parentWindow.parameterTableSetAsFactoryDefMenuItem;
            setAsUserDefMenuItem = parentWindow.parameterTableSetAsUserDefMenuItem;
            factoryDefaultMenuItem = parentWindow.paramTableFactoryDefaultMenuItem;
            userDefaultMenuItem = parentWindow.paramTableUserDefaultMenuItem;
            setUserDefaultMenuItem = parentWindow.paramSetUserDefMenuItem;
            clearUserDefaultMenuItem = parentWindow.paramClearUserDefMenuItem;
            copyMenuItem = parentWindow.parameterTableCopyMenuItem;
            loadMenuItem = parentWindow.parameterTableLoadMenuItem;
            saveMenuItem = parentWindow.parameterTableSaveMenuItem;
            saveAsMenuItem = parentWindow.parameterTableSaveAsMenuItem;
            loadProjectMenuItem = parentWindow.parameterTableGroupLoadMenuItem;
            saveProjectMenuItem = parentWindow.parameterTableGroupSaveMenuItem;
            recentFilesMenuItem = parentWindow.parameterTableRecentFilesMenuItem;
            exportMenuItem = parentWindow.parameterTableExportMenuItem;
            exportDifferenceMenuItem = parentWindow.parameterTableExportDiffMenuItem;
            downloadToDriveMenuItem = parentWindow.parameterTableDownloadToDriveMenuItem;
            uploadFromDriveMenuItem = parentWindow.parameterTableUploadFromDriveMenuItem;
            downloadToOptiStickMenuItem = parentWindow.parameterTableDownloadToOptiStickMenuItem;
            uploadFromOptiStickMenuItem = parentWindow.parameterTableUploadFromOptiStickMenuItem;
            downloadToNFCMenuItem = parentWindow.parameterTableDownloadToNFCMenuItem;
            uploadFromNfcMenuItem = parentWindow.parameterTableUploadFromNFCMenuItem;

            // drive menu items
            firmwareUpgradeMenuItem = parentWindow.updateFirmwareMenuItem;
            firmwareP2toPMMenuItem = parentWindow.ChangeP2ToPmMenuItem;
            firmwarePMtoP2MenuItem = parentWindow.changePMtoP2MenuItem;
            firmwareP2toSolarMenuItem = parentWindow.changeP2toSolarMenuItem;
            firmwareSolartoP2MenuItem = parentWindow.changeSolartoP2MenuItem;
            this.languageChangeMenuItem = parentWindow.languageMenuItem;


            // plc menu items
            downloadPlcDataMenuItem = parentWindow.plcLoadDataFileMenuItem;

            // print menu items
            printMenuItem = parentWindow.printMenuItem;

            // separators to be shown
            separator2 = parentWindow.separator2;
            separator3 = parentWindow.separator3;

            //OptiStick Smart
            EraseOptistickBleMenuItem = parentWindow.EraseOptistickMenuItem;
            EraseOptistickNFCMenuItem = parentWindow.EraseOptistickNFCMenuItem;
            OptistickSmartSettingsMenuItem = parentWindow.OptistickSmartSettingsMenuItem;
            SetOptistickPinCodeMenuItem = parentWindow.SetOptistickPinCodeMenuItem;
            EraseOptistickPinCodeMenuItem = parentWindow.EraseOptistickPinCodeMenuItem;

            oledProgramMenuItem = parentWindow.oledProgramMenuItem;
            convertDriveTypeMenuItem = parentWindow.convertDriveTypeMenuItem;

            optistickUpgradeServiceMenuItem = parentWindow.optistickUpgradeServiceMenuItem;
            optistickUpgradeMenuItem = parentWindow.optistickUpgradeMenuItem;
            EthernetModuleUpgradeMenuItem = parentWindow.EthernetModuleUpgradeMenuItem;

            // Set event handlers for the menu items
            // parameters
            setAsFactoryDefMenuItem.Click += OnSetAsDefaultClick;
            setAsUserDefMenuItem.Click += OnSetAsUserDefClick;
            factoryDefaultMenuItem.Click += OnFactoryDefaultClick;
            userDefaultMenuItem.Click += OnUserDefaultClick;
            setUserDefaultMenuItem.Click += OnSetUserDefaultClick;
            clearUserDefaultMenuItem.Click += OnClearUserDefaultClick;
            copyMenuItem.Click += OnCopyClick;
            loadMenuItem.Click += OnLoadClick;
            saveMenuItem.Click += OnSaveClick;
            saveAsMenuItem.Click += OnSaveAsClick;
            loadProjectMenuItem.Click += OnLoadProjectClick;
            saveProjectMenuItem.Click += OnSaveProjectClick;
            exportMenuItem.Click += OnExportClick;
            exportDifferenceMenuItem.Click += OnExportDiffClick;
            downloadToDriveMenuItem.Click += OnDownloadToDriveClick;
            uploadFromDriveMenuItem.Click += OnUploadFromDriveClick;
            downloadToOptiStickMenuItem.Click += OnDownloadToOptiStickClick;
            uploadFromOptiStickMenuItem.Click += OnUploadFromOptiStickClick;
            downloadToNFCMenuItem.Click += OnDownloadToNFCClick;
            uploadFromNfcMenuItem.Click += OnUploadFromNFCClick;
            printMenuItem.Click += OnPrintClick;

            // plc
            downloadPlcDataMenuItem.Click += OnDownloadPLCDataClick;

            // handle sub menu opening
            this.fileMenu.SubmenuOpened += OnFileMenuOpened;

            //OptiStick
            EraseOptistickBleMenuItem.Click += EraseOptistickBleButton_Click;
            EraseOptistickNFCMenuItem.Click += EraseOptistickNFCButton_Click;
            OptistickSmartSettingsMenuItem.Click += OptistickSmartSettingsMenuItem_Click;
            SetOptistickPinCodeMenuItem.Click += SetOptistickPinCodeMenuItem_Click;
            EraseOptistickPinCodeMenuItem.Click += EraseOptistickPinCodeMenuItemClick;

            // Cache references to the buttons from the toolbar
            // parameters
            setAsFactoryDefButton = parentWindow.parameterDefaultButton;
            setAsUserDefButton = parentWindow.parameterUserDefaultButton;
            factoryDefaultButton = parentWindow.paramFactoryDefaultButton;
            userDefaultButton = parentWindow.paramUserDefaultButton;
            setUserDefaultButton = parentWindow.paramSetUserDefaultButton;
            clearUserDefaultButton = parentWindow.paramClearUserDefaultButton;
            copyButton = parentWindow.parameterCopyButton;
            loadButton = parentWindow.parameterLoadButton;
            saveButton = parentWindow.parameterSaveButton;
            downloadToDriveButton = parentWindow.parameterDownloadToDriveButton;
            uploadFromDriveButton = parentWindow.parameterUploadFromDriveButton;
            uploadFromOptiStickButton = parentWindow.parameterUploadFromOptiStickButton;
            downloadToOptiStickButton = parentWindow.parameterDownloadToOptiStickButton;
            uploadFromNfcButton = parentWindow.parameterUploadFromNFCButton;
            downloadToNFCButton = parentWindow.parameterDownloadToNFCButton;
            printButton = parentWindow.parameterPrintButton;

            // plc
            downloadPlcDataButton = parentWindow.parameterPlcOpenDataFileButton;
                // and clone
            cloneParameterButton = parentWindow.parameterCloneButton;

            EraseOptistickBleButton = parentWindow.EraseOptistickButton;
            EraseOptistickNFCButton = parentWindow.EraseOptistickNFCButton;
            OptistickSmartSettingsButton = parentWindow.OptistickSmartSettingsButton;
            SetOptistickPinCodeButton = parentWindow.SetOptistickPinCodeButton;
            EraseOptistickPinCodeBTN = parentWindow.EraseOptistickPinCodeBTN;

            // Set event handlers for the buttons
            // parameters
            setAsFactoryDefButton.Click += OnSetAsDefaultClick;
            setAsUserDefButton.Click += OnSetAsUserDefClick;
            factoryDefaultButton.Click += OnFactoryDefaultClick;
            userDefaultButton.Click += OnUserDefaultClick;
            setUserDefaultButton.Click += OnSetUserDefaultClick;
            clearUserDefaultButton.Click += OnClearUserDefaultClick;
            copyButton.Click += OnCopyClick;
            loadButton.Click += OnLoadClick;
            saveButton.Click += OnSaveClick;
            downloadToDriveButton.Click += OnDownloadToDriveClick;
            uploadFromDriveButton.Click += OnUploadFromDriveClick;
            downloadToOptiStickButton.Click += OnDownloadToOptiStickClick;
            uploadFromOptiStickButton.Click += OnUploadFromOptiStickClick;
            downloadToNFCButton.Click += OnDownloadToNFCClick;
            uploadFromNfcButton.Click += OnUploadFromNFCClick;
            printButton.Click += OnPrintClick;

            // plc
            downloadPlcDataButton.Click += OnDownloadPLCDataClick;

            // and clone
            cloneParameterButton.Click += OnCloneParameterClick;

            EraseOptistickBleButton.Click += EraseOptistickBleButton_Click;
            EraseOptistickNFCButton.Click += EraseOptistickNFCButton_Click;
            OptistickSmartSettingsButton.Click += OptistickSmartSettingsButton_Click;
            SetOptistickPinCodeButton.Click += SetOptistickPinCodeButtonClick;
            EraseOptistickPinCodeBTN.Click += EraseOptistickPinCodeBTN_Click;

            // Cache references to the status indicators in the status bar
            commsLedControl = parentWindow.commsLedControl;
            commsTextBlock = parentWindow.commsTextBlock;
            statusTextBlock = parentWindow.statusTextBlock;

            // Initialise the control
            // Set event handlers for the drive system
            driveSystem.SelectedDriveChanged += OnSelectedDriveChanged;
            // Every change of selection, connection, online state or comms type re-runs
            // UpdateMenuAndToolbarEnableStates.
            driveSystem.ConnectionStateChanged += OnConnectionStateChanged;
            driveSystem.OnlineStateChanged += OnOnlineStateChanged;
            driveSystem.CommsTypeChanged += OnCommsTypeChanged;

            // The PLC download controls are shown only when branding allows it and PLC data
            // exists. Activate and Deactivate never touch them, so they keep this visibility for
            // the life of the control.
            if (Branding.allowDownloadPLCDataInParameterTool && plcData != null)
            {
                // Show the PLC buttons
                downloadPlcDataButton.Visibility = Visibility.Visible;
                downloadPlcDataMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                // Hide the PLC buttons
                downloadPlcDataButton.Visibility = Visibility.Collapsed;
                downloadPlcDataMenuItem.Visibility = Visibility.Collapsed; // PLC file can be loaded in File menu
            }

            // The control starts hidden and inactive. Every handler that tests isActive returns at
            // once until the parent calls Activate.
            Deactivate();
        }

        private void OptistickSmartSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowOptistickSettings();
        }

        private void OptistickSmartSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptistickSettings();
        }

        private void ShowOptistickSettings()
        {
            string nameOfBleDevice;
            // A true return means stop; GetNameOfOptistick has already shown any error.
            if (GetNameOfOptistick(out nameOfBleDevice)) { return; }
            // The stick's presence is checked only after a name was found.
            if (!driveSystem.CheckIfOptistickIsStillThere()) { return; }

            OptistickSettings dialog = new OptistickSettings(driveSystem)
            {
                Owner = Application.Current.MainWindow
            };

            dialog.ShowDialog();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the source file name of the current device for the label.
        /// </summary>
        public string SourceFileName
        {
            get
            {
                // Empty when nothing is selected or the data did not come from a file. Otherwise
                // only the file part is returned, for example "C:\\sets\\line4" gives "line4".
                if (driveSystem.SelectedDrive == null)
                {
                    return "";
                }

                if (driveSystem.SelectedDrive.DataSource == DriveDataSource.Offline)
                {
                    return Path.GetFileName(driveSystem.SelectedDrive.ParameterTable.SourceFileName);
                }

                return "";
            }
        }

        /// <summary>
        /// Indicates if the current comms type allows OptiStick transfers
        /// </summary>
        private bool IsBluetoothConnection
        {
            get
            {
                // True for Ethernet as well as the two Bluetooth types. This decides the OptiStick
                // upload and download items.
                return driveSystem.CommsType == CommsType.Ethernet
                    || driveSystem.CommsType == CommsType.Bluetooth
                    || driveSystem.CommsType == CommsType.BLED || driveSystem.CommsType == CommsType.BLES;
            }
        }

        /// <summary>
        /// Indicates if the current comms type is a Bluetooth connection
        /// </summary>
        private bool isBleConnection
        {
            get
            {
                // Bluetooth types only. This decides the BLE erase and OptiStick settings items.
                return driveSystem.CommsType == CommsType.Bluetooth
                    || driveSystem.CommsType == CommsType.BLED || driveSystem.CommsType == CommsType.BLES;
            }
        }

        /// <summary>
        /// Notify other controls when the source filename has changed (drive selection changes)
        /// </summary>
        public event SourceFileNameChangedEventHandler SourceFileNameChanged;

        /// <summary>
        /// The file that these parameters came from, in case we need to save the complete project
        /// </summary>
        public string ProjectSourceFileName { set; get; } = "";

        #endregion

        #region event handlers and public methods

        /// <summary>
        /// Delegate for setting led controls from a background thread
        /// </summary>
        /// <param name="arguments">An array specifying the object to operation on and the new state to set</param>
        private delegate void SetLedControlDelegate(object[] arguments);

        /// <summary>
        /// Delegate for setting text values from a background thread
        /// </summary>
        /// <param name="arguments">An array specifying the object to operation on and the new state to set</param>
        private delegate void SetLedTextDelegate(object[] arguments);

        /// <summary>
        /// Delegate for notifying a change of the source filename
        /// </summary>
        /// <param name="name">The new source filename</param>
        public delegate void SourceFileNameChangedEventHandler(string name);

        void EraseOptistickNFCButton_Click(object sender, RoutedEventArgs e)
        {
            ShowEraseOptistickToUser(false);
        }

        void EraseOptistickBleButton_Click(object sender, RoutedEventArgs e)
        {
            ShowEraseOptistickToUser(true);
        }

        private void ShowEraseOptistickToUser(bool isBle)
        {
            // Only the BLE path checks the connection, the stick's presence and its erase support.
            // The NFC path opens the dialog directly.
            if(isBle)
            {
                string nameOfBleDevice;
                if (GetNameOfOptistick(out nameOfBleDevice)) { return; }
                if (!driveSystem.CheckIfOptistickIsStillThere()) { return; }

                // Feature support is asked of the stick only after it has been found still
                // present.
                if (!driveSystem.CheckOptistickEnabledFeatures().IsEraseSupported)
                {
                    MainWindow.ShowErrorMessage(string.Format(StringResources.Strings.EraseOptistickSmart_NotSupported, Branding_Resources.BrandingStrings.optiStickBLEMenuName));
                    return;
                }
            }

            OptistickEraseParameters dialog = new OptistickEraseParameters(driveSystem, isBle)
            {
                Owner = Application.Current.MainWindow
            };

            dialog.ShowDialog();

        }

#region Bluetooth functions
        void EraseOptistickPinCodeBTN_Click(object sender, RoutedEventArgs e)
        {
            ShowErasePinDialogToUser();
        }

        void EraseOptistickPinCodeMenuItemClick(object sender, RoutedEventArgs e)
        {
            ShowErasePinDialogToUser();
        }

        private void ShowErasePinDialogToUser()
        {
            string nameOfBleDevice;
            if (GetNameOfOptistick(out nameOfBleDevice)) { return; }
            if(!driveSystem.CheckIfOptistickIsStillThere()) { return; }

            // Erase is refused with the no-PIN message when the stick does not require pairing.
            if (!CommsSettingsHelper.IsPairingRequired(driveSystem.BluetoothLowEnergy.FullName))
            {
                MainWindow.ShowErrorMessage(String.Format(StringResources.Strings.noPinCodeError, Branding_Resources.BrandingStrings.optiStickBLEMenuName));
                return;
            }

            ErasePinCode dialog = new ErasePinCode(driveSystem)
            {
                Owner = Application.Current.MainWindow
            };

            dialog.ShowDialog();
        }

        void SetOptistickPinCodeButtonClick(object sender, RoutedEventArgs e)
        {
            ShowPinChangeDialogToUser();
        }

        void SetOptistickPinCodeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowPinChangeDialogToUser();
        }

        private void ShowPinChangeDialogToUser()
        {
            string nameOfBleDevice;

            if (GetNameOfOptistick(out nameOfBleDevice)) { return; }
            if (!driveSystem.CheckIfOptistickIsStillThere()) { return; }

            // Defaults to creating a PIN and switches to changing one when the stick already
            // requires pairing.
            PinConfig pinConfig = PinConfig.Creating;

            if (CommsSettingsHelper.IsPairingRequired(driveSystem.BluetoothLowEnergy.FullName))
            {
                pinConfig = PinConfig.Changing;
            }

            EnterBlePin dialog = new EnterBlePin(nameOfBleDevice, pinConfig, driveSystem)
            {
                Owner = Application.Current.MainWindow
            };

            dialog.ShowDialog();
        }

#endregion

        private bool GetNameOfOptistick(out string nameOfBleDevice)
        {
            // Returns true when the caller must stop. Ethernet always stops, with no message.
            // Otherwise it stops with an error when there is no BLE device or its name is empty. A
            // false return means nameOfBleDevice holds a non-empty name.
            nameOfBleDevice = "";

            // BLE device is connected
            if (driveSystem.CommsType == CommsType.Ethernet)
            {
                return true;
            }
            else
            {
                if (driveSystem.BluetoothLowEnergy != null)
                {
                    nameOfBleDevice = driveSystem.BluetoothLowEnergy.Name;
                }

                if (string.IsNullOrEmpty(nameOfBleDevice))
                {
                    MainWindow.ShowErrorMessage(String.Format(StringResources.Strings.CreatePin_notConnected, Branding_Resources.BrandingStrings.optiStickBLEMenuName));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Activate the parameter UI.  (Called by parent when the parameter tool button receives focus)
        /// </summary>
        internal void Activate()
        {
            // Show the parameters menu header
            parametersMenuItem.Visibility = Visibility.Visible;
            // Show default values (except for user default items)
            setAsFactoryDefMenuItem.Visibility = Visibility.Visible;
            // These user-default items are collapsed here. The refresh that follows may show them
            // again, depending on the selected drive.
            factoryDefaultMenuItem.Visibility = Visibility.Collapsed;
            userDefaultMenuItem.Visibility = Visibility.Collapsed;
            setUserDefaultMenuItem.Visibility = Visibility.Collapsed;
            clearUserDefaultMenuItem.Visibility = Visibility.Collapsed;
            setAsUserDefMenuItem.Visibility = Visibility.Collapsed;

            // Show copy and drive comms
            copyMenuItem.Visibility = Visibility.Visible;
            loadMenuItem.Visibility = Visibility.Visible;
            saveMenuItem.Visibility = Visibility.Visible;
            saveAsMenuItem.Visibility = Visibility.Visible;

            // The project items are shown only under their branding flag, and likewise
            // export-difference below. Deactivate collapses them either way.
            if (OptiToolsStudio.Branding.enableParameterProjectMenu)
            {
                loadProjectMenuItem.Visibility = Visibility.Visible;
                saveProjectMenuItem.Visibility = Visibility.Visible;
            }

            exportMenuItem.Visibility = Visibility.Visible;
            // also export comparison with default and export comparison with copy
            if (OptiToolsStudio.Branding.enableExportDiffParamMenu)
            {
                exportDifferenceMenuItem.Visibility = Visibility.Visible;
            }

            downloadToDriveMenuItem.Visibility = Visibility.Visible;
            uploadFromDriveMenuItem.Visibility = Visibility.Visible;

            // OptiStick
            downloadToOptiStickMenuItem.Visibility = Visibility.Visible;
            uploadFromOptiStickMenuItem.Visibility = Visibility.Visible;

            OptistickSmartSettingsMenuItem.Visibility = Visibility.Visible;
            EraseOptistickNFCMenuItem.Visibility = Visibility.Visible;
            EraseOptistickBleMenuItem.Visibility = Visibility.Visible;
            printMenuItem.Visibility = Visibility.Visible;

            // Show the menu separators & tool bar buttons
            separator2.Visibility = Visibility.Visible;
            separator3.Visibility = Visibility.Visible;
            toolBar.Visibility = Visibility.Visible;
            
            // Update to set disabled as required
            UpdateMenuAndToolbarEnableStates();

            // Load the currently selected data
            LoadSelectedDriveData(driveSystem.SelectedDrive);

            // Set last, so guarded handlers raised while the menus are being set up still return
            // early.
            isActive = true;
        }

        /// <summary>
        /// Deactivate the parameter UI.  (Called by parent when the parameter tool button loses focus or when shutting down)
        /// </summary>
        public void Deactivate()
        {
            // Hide the indicator in the menu
            parametersMenuItem.Visibility = Visibility.Collapsed;

            // And the toolbar
            setAsFactoryDefMenuItem.Visibility = Visibility.Collapsed;
            factoryDefaultMenuItem.Visibility = Visibility.Collapsed;
            userDefaultMenuItem.Visibility = Visibility.Collapsed;
            setUserDefaultMenuItem.Visibility = Visibility.Collapsed;
            clearUserDefaultMenuItem.Visibility = Visibility.Collapsed;
            setAsUserDefMenuItem.Visibility = Visibility.Collapsed;
            loadProjectMenuItem.Visibility = Visibility.Collapsed;
            saveProjectMenuItem.Visibility = Visibility.Collapsed;
            copyMenuItem.Visibility = Visibility.Collapsed;
            loadMenuItem.Visibility = Visibility.Collapsed;
            saveMenuItem.Visibility = Visibility.Collapsed;
            saveAsMenuItem.Visibility = Visibility.Collapsed;
            exportMenuItem.Visibility = Visibility.Collapsed;
            exportDifferenceMenuItem.Visibility = Visibility.Collapsed;
            downloadToDriveMenuItem.Visibility = Visibility.Collapsed;
            uploadFromDriveMenuItem.Visibility = Visibility.Collapsed;

            downloadToOptiStickMenuItem.Visibility = Visibility.Collapsed;
            uploadFromOptiStickMenuItem.Visibility = Visibility.Collapsed;

            OptistickSmartSettingsMenuItem.Visibility = Visibility.Collapsed;
            EraseOptistickNFCMenuItem.Visibility = Visibility.Collapsed;
            EraseOptistickBleMenuItem.Visibility = Visibility.Collapsed;
            parametersMenuItem.Visibility = Visibility.Collapsed;
            printMenuItem.Visibility = Visibility.Collapsed;

            // Hide the menu separators
            separator2.Visibility = Visibility.Collapsed;
            separator3.Visibility = Visibility.Collapsed;
            toolBar.Visibility = Visibility.Collapsed;

            // The comms indicators are hidden here. The refresh shows them again only while
            // connected.
            commsTextBlock.Visibility = Visibility.Collapsed;
            commsLedControl.Visibility = Visibility.Collapsed;
            commsLedControl.State = LedControl.States.Off;

            isActive = false;
        }

        /// <summary>
        /// Command the tool to connect to a specified parameter file having loaded this parameter tool instance
        /// </summary>
        /// <param name="fileName">The path and name of the parameter file to connect to</param>
        public void Initialise(string fileName)
        {
            // Attempt to read the parameter file to get the drive address
            int addr;
            // Two steps: first the drive address is read from the file, then an offline drive is
            // created at that address. Either failure shows the message and stops.
            try
            {
                addr = driveSystem.GetParameterFileAddress(fileName);
            }
            catch (ParameterFileAccessException ex)
            {
                // Cannot load the parameter file specified at startup
                MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                return;
            }

            // Attempt to read the parameter file to connect to a drive of the specified address
            try
            {
                DriveView newDrive = driveSystem.CreateOfflineDriveFromParameterFile(fileName, addr);
                // Creation may return no drive. The source file name is set only on a drive that
                // has a parameter table, but listeners are told either way.
                if (newDrive?.ParameterTable != null)
                {
                    newDrive.ParameterTable.SourceFileName = fileName;
                }

                // The source filename may have changed
                if (SourceFileNameChanged != null)
                {
                    SourceFileNameChanged(SourceFileName);
                }
            }
            catch (ParameterFileAccessException ex)
            {
                // Cannot load the parameter file specified at startup
                MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
            }
        }

        /// <summary>
        /// Command the tool to connect to a specified parameter project file having loaded this parameter tool instance
        /// </summary>
        /// <param name="filePath">The path and name of the parameter project file to connect to</param>
        public void InitialiseProject(string filePath)
        {
            // Attempt to read the parameter file to get the drive address

            List<int> addresses;
            try
            {
                addresses = driveSystem.GetProjectParameterFileAddresses(filePath);
            }
            catch (ParameterFileAccessException ex)
            {
                // Cannot load the parameter file specified at startup
                MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                return;
            }

            // A project with no addresses is refused, with only the cannot-load title as the
            // message.
            if (addresses.Count == 0)
            {
                MainWindow.ShowErrorMessage(StringResources.Strings.CannotLoadTitle);
                return;
            }

            // Attempt to read the parameter file to connect to a drive of the specified address
            try
            {
                driveSystem.CreateOfflineDriveFromProjectParameterFile(filePath, addresses);
                // ProjectSourceFileName changes only after the drives were created.
                ProjectSourceFileName = filePath;
            }
            catch (ParameterFileAccessException ex)
            {
                // Cannot load the parameter file specified at startup
                MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
            }
        }

        /// <summary>
        /// Test if it is OK to close - asking if any modified data has not been saved
        /// </summary>
        /// <returns>boolean specifying whether close is allowed</returns>
        public bool CanClose()
        {
            if (driveSystem.Drives == null)
            {
                return true;
            }

            // Each modified drive is asked about in turn. Yes saves it, No skips it, and Cancel
            // stops at once with earlier saves kept. For a table with no file name, Save opens
            // Save As; cancelling that dialog still lets the close go on.
            foreach (DriveView drive in driveSystem.Drives)
            {
                ParameterTableView currentParameter = drive.ParameterTable;
                if (currentParameter.ParameterHasChanged)
                {
                    MessageBoxResult result = MainWindow.ShowQuestionMessage(String.Format(StringResources.Strings.CloseParameterSet, currentParameter.DefaultFilename),
                                                                             "", DriveSupport.Notification.NotificationButtons.YesNoCancel);
                    switch (result)
                    {
                    case MessageBoxResult.Yes:
                        {
                            // Attempt to save the file
                            Save(currentParameter);
                        }
                        break;

                    case MessageBoxResult.No:
                        {
                            // Fall through - allow close
                        }
                        break;

                    case MessageBoxResult.Cancel:
                        // Cancel close and return false
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determine if firmware on the drive can be updated using the comms type specified
        /// </summary>
        /// <param name="cT">The communications type to be tested</param>
        /// <returns>True if the drive firmware can be updated using this comms; false otherwise</returns>
        internal static bool IsDriveFirmwareUpdateAllowed(CommsType cT)
        {
            // Any unlisted value throws ArgumentOutOfRangeException, and the menu refresh calls
            // this on every update.
            switch (cT)
            {
            case CommsType.Ethernet:
                {
                    return true;
                }
            case CommsType.Wired:
                {
                    return true;
                }
            case CommsType.Bluetooth:
                {
                    return true;
                }
            case CommsType.BLED: case CommsType.BLES:
                {
                    return true;
                }
            default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Update the Enable states of the network menu items
        /// </summary>
        private void UpdateMenuAndToolbarEnableStates()
        {
            // Sets the enable and visibility state of every parameter menu item, then copies those
            // states onto the matching toolbar buttons at the end. The menu items are the source
            // of truth. A button changed on its own is overwritten on the next call.
            if (driveSystem.SelectedDrive == null)
            {
                // With no drive selected, only loading, uploading and the stick or NFC actions
                // stay available. Anything that needs a parameter table is disabled.
                setAsFactoryDefMenuItem.IsEnabled = false;
                setAsUserDefMenuItem.IsEnabled = false;
                factoryDefaultMenuItem.IsEnabled = false;
                userDefaultMenuItem.IsEnabled = false;
                copyMenuItem.IsEnabled = false;
                loadMenuItem.IsEnabled = true;
                saveMenuItem.IsEnabled = false;
                saveAsMenuItem.IsEnabled = false;
                loadProjectMenuItem.IsEnabled = true;
                saveProjectMenuItem.IsEnabled = false;
                recentFilesMenuItem.IsEnabled = true;
                exportMenuItem.IsEnabled = false;
                exportDifferenceMenuItem.IsEnabled = false;
                downloadToDriveMenuItem.IsEnabled = false;
                uploadFromDriveMenuItem.IsEnabled = true;
                printMenuItem.IsEnabled = false;

                downloadToOptiStickMenuItem.IsEnabled = false;
                // IsBluetoothConnection is true for Ethernet as well as both Bluetooth comms
                // types.
                uploadFromOptiStickMenuItem.IsEnabled = IsBluetoothConnection;

                EraseOptistickBleMenuItem.IsEnabled = isBleConnection;
                EraseOptistickNFCMenuItem.IsEnabled = true;
                OptistickSmartSettingsMenuItem.IsEnabled = isBleConnection;

                uploadFromNfcMenuItem.IsEnabled = true;
                downloadToNFCMenuItem.IsEnabled = true;
                // IsDriveFirmwareUpdateAllowed throws for any comms type not listed in its switch.
                // A new CommsType value must be added there before this refresh runs with it.
                firmwareUpgradeMenuItem.IsEnabled = IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                oledProgramMenuItem.IsEnabled = IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                convertDriveTypeMenuItem.IsEnabled = IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                optistickUpgradeServiceMenuItem.IsEnabled = driveSystem.CommsType == CommsType.Wired;
                optistickUpgradeMenuItem.IsEnabled = driveSystem.CommsType == CommsType.Wired;
                EthernetModuleUpgradeMenuItem.IsEnabled = driveSystem.CommsType == CommsType.Ethernet;
                commsTextBlock.Visibility = Visibility.Collapsed;        // Turn off the comms indicator
                commsLedControl.Visibility = Visibility.Collapsed;
                commsLedControl.State = LedControl.States.Off;

                // Turn off the default options
                factoryDefaultMenuItem.Visibility = Visibility.Collapsed;
                userDefaultMenuItem.Visibility = Visibility.Collapsed;
                setAsUserDefMenuItem.Visibility = Visibility.Collapsed;
                setUserDefaultMenuItem.Visibility = Visibility.Collapsed;
                clearUserDefaultMenuItem.Visibility = Visibility.Collapsed;
                cloneParameterButton.IsEnabled = true;
            }
            else
            {
                // Show the user defaults menu item when appropriate
                if (driveSystem.SelectedDrive.Drive.ShowUserParam)
                {
                    // ShowUserParam true means the user set is on display, so only the factory
                    // view item is enabled, and the reverse when false. Exactly one of the two is
                    // ever enabled here.
                    factoryDefaultMenuItem.IsEnabled = true;
                    userDefaultMenuItem.IsEnabled = false;
                }
                else
                {
                    userDefaultMenuItem.IsEnabled = true;
                    factoryDefaultMenuItem.IsEnabled = false;
                }

                saveMenuItem.IsEnabled = true;
                saveAsMenuItem.IsEnabled = true;
                saveProjectMenuItem.IsEnabled = true;
                exportMenuItem.IsEnabled = true;
                exportDifferenceMenuItem.IsEnabled = true;
                uploadFromDriveMenuItem.IsEnabled = true;
                // Printing of parameters is enabled here only in the parameter view.
                if (driveSystem.Mode == ViewMode.Parameter)
                {
                    printMenuItem.IsEnabled = true;
                }

                // This value is provisional. Both branches below assign
                // downloadToOptiStickMenuItem again.
                downloadToOptiStickMenuItem.IsEnabled = IsBluetoothConnection;

                // While connected, everything that writes to the drive, the stick or NFC, or that
                // changes firmware or language, is disabled. The else branch is the only place
                // these come back on.
                if (driveSystem.IsConnected)
                {
                    setAsFactoryDefMenuItem.IsEnabled = false;
                    setAsUserDefMenuItem.IsEnabled = false;

                    downloadToOptiStickMenuItem.IsEnabled = false;
                    uploadFromOptiStickMenuItem.IsEnabled = false;

                    OptistickSmartSettingsMenuItem.IsEnabled = false;
                    EraseOptistickBleMenuItem.IsEnabled = false;
                    EraseOptistickNFCMenuItem.IsEnabled = false;

                    downloadToDriveMenuItem.IsEnabled = false;  // Disabled while online
                    uploadFromDriveMenuItem.IsEnabled = false;  // Disabled while online
                    uploadFromNfcMenuItem.IsEnabled = false;    // Disabled while online
                    downloadToNFCMenuItem.IsEnabled = false;    // Disabled while online, but shows as disabled if menu is opened
                    firmwareUpgradeMenuItem.IsEnabled = false;  // Disabled while online
                    languageChangeMenuItem.IsEnabled = false;   // Disabled while online
                    oledProgramMenuItem.IsEnabled = false;      // Disabled while online
                    convertDriveTypeMenuItem.IsEnabled = false; // Disabled while online
                    optistickUpgradeServiceMenuItem.IsEnabled = false; // Disabled while online
                    optistickUpgradeMenuItem.IsEnabled = false;
                    EthernetModuleUpgradeMenuItem.IsEnabled = false;
                }
                else
                {
                    setAsFactoryDefMenuItem.IsEnabled = true;
                    setAsUserDefMenuItem.IsEnabled = true;

                    uploadFromOptiStickMenuItem.IsEnabled = IsBluetoothConnection;

                    downloadToOptiStickMenuItem.IsEnabled = IsBluetoothConnection;

                    EraseOptistickBleMenuItem.IsEnabled = isBleConnection;
                    EraseOptistickNFCMenuItem.IsEnabled = true;
                    OptistickSmartSettingsMenuItem.IsEnabled = isBleConnection;

                    uploadFromDriveMenuItem.IsEnabled = true;
                    downloadToDriveMenuItem.IsEnabled = true;

                    uploadFromNfcMenuItem.IsEnabled = true;
                    downloadToNFCMenuItem.IsEnabled = true;
                    firmwareUpgradeMenuItem.IsEnabled = IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    oledProgramMenuItem.IsEnabled = IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    convertDriveTypeMenuItem.IsEnabled = IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    optistickUpgradeServiceMenuItem.IsEnabled = driveSystem.CommsType == CommsType.Wired;
                    optistickUpgradeMenuItem.IsEnabled = driveSystem.CommsType == CommsType.Wired;
                    EthernetModuleUpgradeMenuItem.IsEnabled = driveSystem.CommsType == CommsType.Ethernet;
                    languageChangeMenuItem.IsEnabled = true;
                }

                // This test uses IsConnected or IsOnline, while the block above tests IsConnected
                // alone. File loads, copy, recent files and clone are blocked in either state.
                if (driveSystem.IsConnected || driveSystem.IsOnline)
                {
                    loadMenuItem.IsEnabled = false;     // Disable file and drive access while online
                    loadProjectMenuItem.IsEnabled = false;     // Disable file and drive access while online
                    copyMenuItem.IsEnabled = false;     // Disable file access while online
                    recentFilesMenuItem.IsEnabled = false;     // Disable file access while online
                    cloneParameterButton.IsEnabled = false;
                }
                else
                {
                    loadMenuItem.IsEnabled = true;
                    loadProjectMenuItem.IsEnabled = true;
                    copyMenuItem.IsEnabled = true;
                    recentFilesMenuItem.IsEnabled = true;
                    cloneParameterButton.IsEnabled = true;
                }

                // Update the status display
                if (driveSystem.IsConnected)
                {
                    // Removing before adding keeps exactly one subscription, however often this
                    // refresh runs. A plain += would stack a handler on every call and repeat
                    // every LED update.
                    driveSystem.SelectedDrive.DriveCommsLossChanged -= driveCommsLoss;
                    driveSystem.SelectedDrive.DriveCommsLossChanged += driveCommsLoss;
                    statusTextBlock.Visibility = Visibility.Collapsed;
                    commsTextBlock.Visibility = Visibility.Visible;
                    commsTextBlock.Text = Strings.statusBarCommsLabel + " - " + driveSystem.CommsSettingDescription(false);
                    commsLedControl.Visibility = Visibility.Visible;
                    commsLedControl.State = LedControl.States.FlashingGreen;
                }
                else
                {
                    statusTextBlock.Visibility = Visibility.Visible;
                    commsTextBlock.Visibility = Visibility.Collapsed;
                    commsLedControl.Visibility = Visibility.Collapsed;
                    commsLedControl.State = LedControl.States.Off;
                }

                // Same remove-then-add pattern. OnUserParamStateChanged calls back into this
                // method, so duplicate subscriptions would multiply the refreshes.
                driveSystem.SelectedDrive.OnUserParameterChanged -= OnUserParamStateChanged;
                driveSystem.SelectedDrive.OnUserParameterChanged += OnUserParamStateChanged;

                // Show the user default parameters menu options when appropriate
                if (driveSystem.SelectedDrive.Drive.ReadUserParam)
                {
                    factoryDefaultMenuItem.Visibility = Visibility.Visible;
                    userDefaultMenuItem.Visibility = Visibility.Visible;
                    setAsUserDefMenuItem.Visibility = Visibility.Visible;
                }
                else
                {
                    factoryDefaultMenuItem.Visibility = Visibility.Collapsed;
                    userDefaultMenuItem.Visibility = Visibility.Collapsed;
                    setAsUserDefMenuItem.Visibility = Visibility.Collapsed;
                }

                // Show the user default programming options when appropriate
                if ((driveSystem.SelectedDrive.Drive.DriveCommsProtocol == "E3")
                    || ((driveSystem.SelectedDrive.Drive.ScopeDefinition != null)
                        && driveSystem.SelectedDrive.Drive.ScopeDefinition.isScopeLastTwoChannelsLimitedToIo))
                {
                    // Shown for drives on the "E3" protocol, or whose scope definition limits the
                    // last two channels to IO. ScopeDefinition may be null and is tested before
                    // use.
                    clearUserDefaultMenuItem.Visibility = Visibility.Visible;
                    setUserDefaultMenuItem.Visibility = Visibility.Visible;
                }
                else
                {
                    clearUserDefaultMenuItem.Visibility = Visibility.Collapsed;
                    setUserDefaultMenuItem.Visibility = Visibility.Collapsed;
                }
            }

            // Enable print of scope data even if no parameter data loaded
            if ((driveSystem.SelectedScopeDrive != null) && (driveSystem.SelectedDrive == null))
            {
                // This runs after both branches, so scope data can be printed with a scope drive
                // selected and no parameter drive.
                printMenuItem.IsEnabled = true;
            }


            // The buttons mirror the menu items, so this block must stay after every menu-item
            // assignment above.
            setAsFactoryDefButton.IsEnabled = setAsFactoryDefMenuItem.IsEnabled;
            setAsUserDefButton.IsEnabled = setAsUserDefMenuItem.IsEnabled;
            factoryDefaultButton.IsEnabled = factoryDefaultMenuItem.IsEnabled;
            userDefaultButton.IsEnabled = userDefaultMenuItem.IsEnabled;
            setUserDefaultButton.IsEnabled = setUserDefaultMenuItem.IsEnabled;
            clearUserDefaultButton.IsEnabled = clearUserDefaultMenuItem.IsEnabled;
            // Only the default-related buttons copy Visibility from their menu items. The rest
            // copy IsEnabled only.
            factoryDefaultButton.Visibility = factoryDefaultMenuItem.Visibility;
            userDefaultButton.Visibility = userDefaultMenuItem.Visibility;
            setUserDefaultButton.Visibility = setUserDefaultMenuItem.Visibility;
            clearUserDefaultButton.Visibility = clearUserDefaultMenuItem.Visibility;
            setAsUserDefButton.Visibility = setAsUserDefMenuItem.Visibility;
            copyButton.IsEnabled = copyMenuItem.IsEnabled;
            loadButton.IsEnabled = loadMenuItem.IsEnabled;
            saveButton.IsEnabled = saveMenuItem.IsEnabled;
            downloadToDriveButton.IsEnabled = downloadToDriveMenuItem.IsEnabled;
            uploadFromDriveButton.IsEnabled = uploadFromDriveMenuItem.IsEnabled;
            printButton.IsEnabled = printMenuItem.IsEnabled;

            // Syncronise button states
            downloadToOptiStickButton.IsEnabled = downloadToOptiStickMenuItem.IsEnabled;
            uploadFromOptiStickButton.IsEnabled = uploadFromOptiStickMenuItem.IsEnabled;
            OptistickSmartSettingsButton.IsEnabled = OptistickSmartSettingsMenuItem.IsEnabled;
            EraseOptistickBleButton.IsEnabled = EraseOptistickBleMenuItem.IsEnabled;
            EraseOptistickNFCButton.IsEnabled = EraseOptistickNFCMenuItem.IsEnabled;

            downloadToNFCButton.IsEnabled = downloadToNFCMenuItem.IsEnabled;
            uploadFromNfcButton.IsEnabled = uploadFromNfcMenuItem.IsEnabled;
        }

        public void DropFile(string filePath)
        {
            // Dropped files are ignored while another tool is active.
            if (!isActive)
            {
                return;
            }

            // Refused while connected or online only when a drive is selected. With no selection
            // the file loads either way.
            if (driveSystem.SelectedDrive != null)
            {
                if (driveSystem.IsConnected || driveSystem.IsOnline)
                {
                    MainWindow.ShowErrorMessage(Strings.parameterToolCannotDropFileMessage, Strings.parameterToolCannotDropFileCaption);
                    return;
                }
            }

            Load(filePath);
        }

        public void DropProjectFile(string filePath)
        {
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive != null)
            {
                if (driveSystem.IsConnected || driveSystem.IsOnline)
                {
                    MainWindow.ShowErrorMessage(Strings.parameterToolCannotLoadProjectFileWhenConnected, Strings.parameterToolCannotDropFileCaption);
                    return;
                }
            }
            LoadProject(filePath);
        }

        /// <summary>
        /// Pro-actively sets a led control to a new state from a background thread
        /// </summary>
        /// <param name="arguments">An array specifying the object to operation on and the new state to set</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LedControlUpdate(object[] arguments)
        {
            // Expects exactly [control, state]. Any other length or type is ignored without a
            // message.
            if (arguments.Length != 2)
            {
                return;
            }

            if ((arguments[0] is LedControl) && (arguments[1] is LedControl.States))
            {
                ((LedControl) arguments[0]).State = (LedControl.States) arguments[1];
            }
        }

        /// <summary>
        /// Pro-actively sets a led control to a new state from a background thread
        /// </summary>
        /// <param name="arguments">An array specifying the object to operation on and the new state to set</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LedTextUpdate(object[] arguments)
        {
            // Expects exactly [text block, string]. Anything else is ignored.
            if (arguments.Length != 2)
            {
                return;
            }

            if ((arguments[0] is TextBlock) && (arguments[1] is string))
            {
                ((TextBlock) arguments[0]).Text = arguments[1] as string;
            }
        }

        /// <summary>
        /// Handle a change in user parameter state
        /// </summary>
        /// <param name="drive">The current drive</param>
        /// <param name="isFinished">Indicates if the operation finished (true) or started (false)</param>
        private void OnUserParamStateChanged(DriveView drive, bool isFinished)
        {
            UpdateMenuAndToolbarEnableStates();
        }

        /// <summary>
        /// Pro-active update of the comms LED state in response to comms loss having been reported
        /// </summary>
        /// <param name="isOngoing">Indicates if comms loss is ongoing or if it has just restarted</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void driveCommsLoss(bool isOngoing)
        {
            // The comms layer calls this, and every UI write below goes through the control's
            // Dispatcher with Invoke. The whole body sits in a try so an error here never reaches
            // the caller.
            try {
                object[] ledStateParams = new object[2];
                ledStateParams[0] = commsLedControl;
                // Once the selected drive reports it is disconnected, nothing is changed. A late
                // report therefore cannot turn the LED red after a disconnect.
                if (!driveSystem.SelectedDrive.IsConnected)
                {
                    return;
                }
                // isOngoing true restores flashing green and the normal comms text. false shows
                // red and the lost-comms text.
                if (isOngoing)
                {
                    ledStateParams[1] = LedControl.States.FlashingGreen;
                }
                else
                {
                    ledStateParams[1] = LedControl.States.Red;
                }
                // Update the UI using the dispatcher
                if (commsLedControl.Dispatcher != null)
                        commsLedControl.Dispatcher.Invoke(DispatcherPriority.Normal, new SetLedControlDelegate(LedControlUpdate), ledStateParams);
                // The LED Invoke just above is synchronous, so the LED state is applied before the
                // text update is built.
                object[] textParams = new object[2];
                textParams[0] = commsTextBlock;
                if (isOngoing)
                {
                    textParams[1] = Strings.statusBarCommsLabel + " - " + driveSystem.CommsSettingDescription(false);
                }
                else
                {
                    textParams[1] = Strings.statusBarLostCommsLabel;
                }
                // Update the UI using the dispatcher
                if (commsLedControl.Dispatcher != null)
                    commsLedControl.Dispatcher.Invoke(DispatcherPriority.Normal, new SetLedTextDelegate(LedTextUpdate), textParams);
            } catch {}
            // Ignore any errors, in particular problems caused by threads referencing the UI after it is deleted

        }

        /// <summary>
        /// Update control state when comms type changes
        /// </summary>
        private void OnCommsTypeChanged()
        {
            UpdateMenuAndToolbarEnableStates();
        }

        /// <summary>
        /// Update control state when connect state changes
        /// </summary>
        /// <param name="isConnected">Indicates if drive is now connected</param>
        private void OnConnectionStateChanged(bool isConnected)
        {
            UpdateMenuAndToolbarEnableStates();
            // A connection change also refreshes the parameter table view, unlike online and
            // comms-type changes.
            parameterTableControl.UpdateParameterTable();
        }

        /// <summary>
        /// Update control state when online state changes
        /// </summary>
        /// <param name="isOnline">Indicates if drive is now online</param>
        private void OnOnlineStateChanged(bool isOnline)
        {
            UpdateMenuAndToolbarEnableStates();
        }

        /// <summary>
        /// Update control state when selected drive changes
        /// </summary>
        /// <param name="drive">The new drive selection</param>
        private void OnSelectedDriveChanged(DriveView drive)
        {
            // The order is: menus first, then the table is rebound, then listeners are told.
            // SourceFileName reads the new selection.
            UpdateMenuAndToolbarEnableStates();
            LoadSelectedDriveData(driveSystem.SelectedDrive);

            // Notify that the source filename may have changed
            if (SourceFileNameChanged != null)
            {
                SourceFileNameChanged(SourceFileName);
            }
        }

        /// <summary>
        /// Cause currently selected drive to load its data model
        /// </summary>
        /// <param name="drive">The drive selection</param>
        private void LoadSelectedDriveData(DriveView drive)
        {
            // A null drive clears the table view.
            parameterTableControl.ParameterTableView = drive != null ? drive.ParameterTable : null;
        }

        /// <summary>
        /// Set all selected parameters as drive factory defaults.
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnSetAsDefaultClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            // Throws rather than showing a message. The menu states normally keep this from being
            // reached with no selection.
            if (driveSystem?.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            string message = "";
            // The extra warning is added only for data read from a drive whose address is above 1.
            if ((driveSystem.SelectedDrive.DataSource == DriveDataSource.Online) && (driveSystem.SelectedDrive.Drive.Address > 1))
            {
                // More than one drive found on the network
                message = String.Format(Strings.ResetFactoryParametersWarning, driveSystem.SelectedDrive.Drive.Address);
            }

            // For example, a warning "W" becomes "\r\n\r\nW", so it sits two lines below the
            // question. An empty warning stays empty.
            message = message == "" ? "" : "\r\n\r\n" + message;
            if (MainWindow.ShowQuestionMessage(Strings.ResetParameters + message) != MessageBoxResult.Yes)
            {
                return;
            }
            // Data from a drive needs communication set up and restores online, passing whether a
            // network drive is at address 1. Data from a file restores offline with no
            // communication.
            if (driveSystem.SelectedDrive.DataSource == DriveDataSource.Online)
            {
                if (!driveSystem.SetupCommunication())
                {
                    return;
                }
                driveSystem.SelectedDrive.ParameterTable.RestoreDefaults
                                    (ParameterTableView.DriveDefault.FactoryDefaultOnline,
                                    driveSystem.IsNetworkDriveAtAddress1());
            }
            else
            {
                // Do not need to communicate with drive
                driveSystem.SelectedDrive.ParameterTable.RestoreDefaults
                                    (ParameterTableView.DriveDefault.FactoryDefaultOffline, true);
            }
            driveSystem.CloseCommunication();
        }

        /// <summary>
        /// Set all selected parameters as drive user defaults
        /// </summary>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        /// <param name="sender">The source of the event - unused</param>
        private void OnSetAsUserDefClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem?.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            string message = "";
            // Unlike the factory reset, this warning is added for every selection read from a
            // drive, whatever its address.
            if (driveSystem.SelectedDrive.DataSource == DriveDataSource.Online)
            {
                // More than one drive found on the network
                message = String.Format(Strings.ResetUserParametersWarning, driveSystem.SelectedDrive.Drive.Address);
            }

            message = message == "" ? "" : "\r\n\r\n" + message;
            if (MainWindow.ShowQuestionMessage(Strings.UserResetParameters + message) == MessageBoxResult.Yes)
            {
                if (driveSystem.SelectedDrive.DataSource == DriveDataSource.Online)
                {
                    // Online
                    if (!driveSystem.SetupCommunication())
                    {
                        return;
                    }
                    driveSystem.SelectedDrive.ParameterTable.RestoreDefaults
                                        (ParameterTableView.DriveDefault.UserDefaultOnline,
                                        driveSystem.IsNetworkDriveAtAddress1());
                    driveSystem.CloseCommunication();
                }
                else
                {
                    // Offline
                    driveSystem.SelectedDrive.ParameterTable.RestoreDefaults
                                        (ParameterTableView.DriveDefault.UserDefaultOffline, true);
                }
            }
        }

        /// <summary>
        /// Show the factory optoion of the parameters
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnFactoryDefaultClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem?.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            // Only switches which set is displayed. Nothing is sent to the drive. The refresh then
            // flips which of the factory and user items is enabled.
            driveSystem.SelectedDrive.Drive.ShowUserParam = false;

            // Update enables for buttons
            UpdateMenuAndToolbarEnableStates();
            parameterTableControl.UpdateParameterTable();
        }

        /// <summary>
        /// Show the user option of the parameters
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnUserDefaultClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem?.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            driveSystem.SelectedDrive.Drive.ShowUserParam = true;

            // Update enables for buttons
            UpdateMenuAndToolbarEnableStates();
            parameterTableControl.UpdateParameterTable();
        }

        /// <summary>
        /// Set the current drive as user defaults
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnSetUserDefaultClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem?.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            if (driveSystem.SetupCommunication())
            {
                // Argument 0 sets the user defaults, and OnClearUserDefaultClick passes 1 to clear
                // them. Communication is closed only when setup succeeded.
                driveSystem.SelectedDrive.ParameterTable.ControlUserDefaultParameter(0);
                driveSystem.CloseCommunication();
            }
        }

        /// <summary>
        /// Clear the current user defaults
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnClearUserDefaultClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem?.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            if (driveSystem.SetupCommunication())
            {
                // Argument 1 clears, as opposed to 0 in OnSetUserDefaultClick.
                driveSystem.SelectedDrive.ParameterTable.ControlUserDefaultParameter(1);
                driveSystem.CloseCommunication();
            }
        }

        /// <summary>
        /// Create a copy of the current parameter set and use the work with the copy
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnCopyClick(object sender, RoutedEventArgs eventArguments)
        {
            // The whole handler is inside the try, so the no-drive exception below is shown as a
            // message instead of leaving the handler.
            try
            {
                // Do nothing if we are inactive
                if (!isActive)
                {
                    return;
                }

                if (driveSystem?.SelectedDrive == null)
                {
                    throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
                }

                // Returns without a message while the drive is online.
                if (driveSystem.SelectedDrive.IsOnline)
                {
                    // Cannot copy while the drive is online'
                    return;
                }

                NewDriveDialog dialog = new NewDriveDialog(driveSystem.SelectedDrive.Drive.DrivePowerUnits,
                            driveSystem.SupportedDriveDefinitions, driveSystem.SelectedDrive.Drive)
                {
                    Owner = Application.Current.MainWindow
                };
                // Launch the dialog to get the required code
                bool? result = dialog.ShowDialog();

                // The copy runs only when the dialog returns OK with a code chosen.
                if (result == true)
                {
                    if (dialog.Code != null)
                    {
                        // Copy the data using a new drive
                        driveSystem.CopyParameter(dialog.Code, dialog.Definition, dialog.PowerUnits, driveSystem.SelectedDrive.Drive, dialog.SubCode);
                    }
                }

            }
            catch (Exception ex)
            {
                MainWindow.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Load a specific parameter file as the work file
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnLoadClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            // Configure open file dialog box
            OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                FileName = "",
                DefaultExt = Branding_Resources.BrandingStrings.parameterFileExtension,
                Filter = Strings.parameterToolLoadDialogFilterText + " (" + Branding_Resources.BrandingStrings.parameterFileExtension + ")|*" + Branding_Resources.BrandingStrings.parameterFileExtension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Open document
                Load(dialog.FileName);
            }
        }

        /// <summary>
        /// Load passed in file as a parameter file
        /// </summary>
        /// <param name="filePath">Path of the file to load as a parameter file</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Load(String filePath)
        {
            // There are two paths. When connected, the file is loaded into the selected drive's
            // table in place. Otherwise a new offline drive is created at the address stored in
            // the file. The file joins the recent list only after either path succeeds, since
            // every failure returns first.
            if (driveSystem.IsConnected)
            {
                if (driveSystem.SelectedDrive == null)
                {
                    MainWindow.ShowErrorMessage(Strings.parameterToolNoDriveSelectedErrorText);
                    return;
                }

                // Connected drive, just load the file
                try
                {
                    driveSystem.SelectedDrive.ParameterTable.Load(filePath);
                }
                catch (ParameterFileAccessException ex)
                {
                    // Cannot load the parameter file specified at startup
                    MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                    return;
                }

                // Store the filename
                driveSystem.SelectedDrive.ParameterTable.SourceFileName = filePath;

                // Source filename has changed
                if (SourceFileNameChanged != null)
                {
                    SourceFileNameChanged(SourceFileName);
                }
            }
            else
            {
                // Load from disk (or any network paths)
                int addr;
                try
                {
                    addr = driveSystem.GetParameterFileAddress(filePath);
                }
                catch (ParameterFileAccessException ex)
                {
                    // Cannot load the parameter file specified at startup
                    MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                    return;
                }

                // Check if there are any drive connections to overwrite
                foreach (DriveView drive in driveSystem.Drives)
                {
                    // The overwrite question is asked only for drives loaded from a file at the
                    // same address. Only a No answer cancels.
                    if (drive.Description.Address == addr
                        && drive.DataSource == DriveDataSource.Offline)
                    {
                        if (MainWindow.ShowQuestionMessage(Strings.ThisWillOverwriteDrive) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                }

                try
                {
                    // Load the file as an offline drive or off only drive
                    DriveView newDrive = driveSystem.CreateOfflineDriveFromParameterFile(filePath, addr);
                    // When no drive is created, no source name is set, but listeners are still
                    // told.
                    if (newDrive != null)
                    {
                        newDrive.ParameterTable.SourceFileName = filePath;
                    }

                    // Source filename has changed
                    if (SourceFileNameChanged != null)
                    {
                        SourceFileNameChanged(SourceFileName);
                    }
                }
                catch (ParameterFileAccessException ex)
                {
                    // Cannot load the parameter file specified at startup
                    MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                    return;
                }
            }

            // Store in the recent parameter files in Recent Filder manager for future
            RecentFileManager.AddOrPromoteParameterFile(filePath);
        }

        /// <summary>
        /// Save the current work file - prompts if not already saved with a name
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnSaveClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            // Save current parameter at the moment when this button is clicked.
            Save(null);
        }

        /// <summary>
        /// Save the current work file - prompts if not already saved with a name
        /// </summary>
        /// <param name="currentParameter"></param>
        private void Save(ParameterTableView currentParameter)
        {
            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            ParameterTableView saveParameterTableView;

            // Check whether the currentParameter is null, used to store the specific parameter for multpliled sets of parameters
            if (currentParameter == null)
            {
                // null means the selected drive's table. CanClose passes each drive's own table
                // instead.
                saveParameterTableView = driveSystem.SelectedDrive.ParameterTable;
            }
            else
            {
                saveParameterTableView = currentParameter;
            }

            // A table with no file name goes to Save As.
            if (saveParameterTableView.SourceFileName == "")
            {
                // No filename - go for saves as
                SaveAs(saveParameterTableView);
                return;
            }

            // Save as normal
            try
            {
                saveParameterTableView.Save(saveParameterTableView.SourceFileName);
                // The changed flag is cleared only after the save returns.
                saveParameterTableView.ParameterHasChanged = false;
            }
            catch (ParameterFileAccessException ex)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CannotSave + "\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Save the current work file with a user specified filename
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnSaveAsClick(object sender, RoutedEventArgs eventArguments)
        {
            // Save the current parameter file as a new parameter file under a different name
            SaveAs(driveSystem.SelectedDrive.ParameterTable);
        }

        /// <summary>
        /// Save the current work file with a user specified filename using a provided drive address
        /// </summary>
        /// <param name="currentParameter">provided db address</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void SaveAs(ParameterTableView currentParameter)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            //create new dialog from save file dialog page
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = currentParameter.DefaultFilename,
                ValidateNames = false,
                DefaultExt = Branding_Resources.BrandingStrings.parameterFileExtension,
                Filter = Strings.parameterToolLoadDialogFilterText + " (" + Branding_Resources.BrandingStrings.parameterFileExtension + ")|*" + Branding_Resources.BrandingStrings.parameterFileExtension
            };

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Process save file dialog box results. If OK is clicked save the parameter
            if (result == true)
            {
                // Store to the dialog box filename at specif name
                string fileName = dialog.FileName;

                // Check whether filename has a correct file extension
                if (!fileName.EndsWith(Branding_Resources.BrandingStrings.parameterFileExtension))
                {
                    // Correct file is written on parameter file
                    fileName = fileName + Branding_Resources.BrandingStrings.parameterFileExtension;
                }

                // The extension was appended above when the chosen name did not end with it;
                // EndsWith here is case-sensitive. The changed flag, source name, listeners and
                // recent list are updated only when this save succeeds.
                try
                {
                    // Save file
                    currentParameter.Save(fileName);
                    // File has been saved so the it indicates the changes have saved. No changes further on current file.
                    currentParameter.ParameterHasChanged = false;
                }
                catch (ParameterFileAccessException ex)
                {
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CannotSave + "\r\n\r\n" + ex.Message);
                    return;
                }

                // Change the file name to new saved one.
                currentParameter.SourceFileName = fileName;

                // Source filename has changed
                if (SourceFileNameChanged != null)
                {
                    SourceFileNameChanged(SourceFileName);
                }

                // Store a file in the recent files
                RecentFileManager.AddOrPromoteParameterFile(fileName);
            }
        }

        /// <summary>
        /// Load a specific parameter file as the work file
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnLoadProjectClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            // Configure open file dialog box
            OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                FileName = "",
                DefaultExt = Branding_Resources.BrandingStrings.projectParameterFileExtension,
                Filter = Strings.parameterToolLoadDialogFilterText + " (" + Branding_Resources.BrandingStrings.projectParameterFileExtension + ")|*" + Branding_Resources.BrandingStrings.projectParameterFileExtension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Open document
                LoadProject(dialog.FileName);
            }
        }

        /// <summary>
        /// Load passed in file as a parameter file
        /// </summary>
        /// <param name="filePath">Path of the file to load as a project file</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LoadProject(String filePath)
        {
            // Blocked only when online. A connected drive that is not online goes on.
            if (driveSystem.IsOnline)
            {
                MainWindow.ShowErrorMessage(Strings.parameterToolCannotLoadProjectFileWhenConnected);
                return;
            }

            // Online - Determine the drives connected
            List<int> projectAddresses;
            try
            {
                projectAddresses = driveSystem.GetProjectParameterFileAddresses(filePath);
            }
            catch (ParameterFileAccessException ex)
            {
                // Cannot load the parameter file specified at startup
                MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                return;
            }
            if (projectAddresses.Count == 0)
            {
                MainWindow.ShowErrorMessage(StringResources.Strings.CannotLoadTitle);
                return;
            }

            // Check if there are any drive connections to overwrite
            string addressList = "";
            // Collects the addresses of file-loaded drives that the project would replace. For
            // example, drives at 2 and 3 give "2, 3, ". The question is asked only when the list
            // is not empty.
            foreach (DriveView drive in driveSystem.Drives)
            {
                if (projectAddresses.Contains(drive.Description.Address)
                    && drive.DataSource == DriveDataSource.Offline)
                {
                    addressList += drive.Description.Address;
                    addressList += ", ";

                }
            }
            if (addressList != "")
            {
                if (MainWindow.ShowQuestionMessage(string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.parameterOverrideDrives, addressList)) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Attempt to read the parameter file to connect to a drive of the specified address
            try
            {
                driveSystem.CreateOfflineDriveFromProjectParameterFile(filePath, projectAddresses);
                ProjectSourceFileName = filePath;
            }
            catch (ParameterFileAccessException ex)
            {
                // Cannot load the parameter file specified at startup
                MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
            }
        }

        /// <summary>
        /// Save the current work file - prompts if not already saved with a name
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnSaveProjectClick(object sender, RoutedEventArgs eventArguments)
        {
            SaveProject();
        }

        /// <summary>
        /// Save the current project - prompts if not already saved with a name
        /// </summary>
        /// Get the project parameter set
        private void SaveProject()
        {
            // One ParamProgram for each non-null drive, in Drives order.
            List<ParamProgram> projectParameter = driveSystem.Drives
                .Where((DriveView drive) => drive != null)
                .Select((DriveView drive) => drive.Drive.PP0SEPMT2XL())
                .ToList();

            SaveProjectAs(projectParameter);
        }

        private void SaveProjectAs(List<ParamProgram> projectParameter)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                // Checked after the project list has been built.
                return;
            }

            //create new dialog from save file dialog page
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = Strings.parameterToolSaveProjectDialogName,
                DefaultExt = Branding_Resources.BrandingStrings.projectParameterFileExtension,
                Filter = Strings.parameterToolLoadDialogFilterText + " (" + Branding_Resources.BrandingStrings.projectParameterFileExtension + ")|*" + Branding_Resources.BrandingStrings.projectParameterFileExtension
            };

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Process save file dialog box results. If OK is clicked save the parameter
            if (result == true)
            {
                // Store to the dialog box filename at specif name
                string fileName = dialog.FileName;
                // Check whether filename has a correct file extension
                if (!fileName.EndsWith(Branding_Resources.BrandingStrings.projectParameterFileExtension))
                {
                    // Correct file is written on parameter file
                    fileName = fileName + Branding_Resources.BrandingStrings.projectParameterFileExtension;
                }

                try
                {
                    // Written as compressed XML of List<ParamProgram>. Every drive's changed flag
                    // is cleared only after the write returns.
                    new DriveSupport.XmlUtils().WriteCompressedXmlToFile(projectParameter, typeof(List<ParamProgram>), fileName);
                    foreach (DriveView drive in driveSystem.Drives)
                    {
                        if (drive != null)
                        {
                            drive.ParameterTable.ParameterHasChanged = false;
                        }
                    }
                }
                catch (ParameterFileAccessException ex)
                {
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CannotSave + "\r\n\r\n" + ex.Message);
                    return;
                }
                // The project name is updated only after a successful write.
                ProjectSourceFileName = fileName;
            }
        }

        /// <summary>
        /// Handle opening of the file sub-menu
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnFileMenuOpened(object sender, RoutedEventArgs eventArguments)
        {
            // Setup the recent files as required
            if (isActive && (RecentFileManager.HasRecentParameterFiles))
            {
                // The list is rebuilt each time the File menu opens and is cleared first so
                // entries are not doubled. Each entry's Tag holds the path that OnRecentFileClick
                // reads back.
                recentFilesMenuItem.Items.Clear();
                foreach (string fileName in RecentFileManager.RecentParameterFiles)
                {
                    MenuItem item = new MenuItem()
                    {
                        Header = fileName,
                        Tag = fileName
                    };
                    item.Click += OnRecentFileClick;
                    recentFilesMenuItem.Items.Add(item);
                }
                recentFilesMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden while inactive or when there are no recent files.
                recentFilesMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Load a specific parameter file as the work file
        /// </summary>
        /// <param name="sender">The source of the event - indicates file to load</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnRecentFileClick(object sender, RoutedEventArgs eventArguments)
        {
            // Relies on Tag being the path string set in OnFileMenuOpened.
            string fileName = (string) ((MenuItem) sender).Tag;
            Load(fileName);
        }

        /// <summary>
        /// Print the selected work file
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnPrintClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            try
            {
                PrintDialog printDialog = new PrintDialog();
                // The print dialog is never shown. It only supplies the printable width and height
                // that lay out the pages.
                printDialog.PageRangeSelection = PageRangeSelection.AllPages;

                // Assume that the stored parameter set is to be printed
                ParameterTableFormatter parameterTableFormatter = new ParameterTableFormatter(driveSystem.SelectedDrive)
                {
                    PageWidth = printDialog.PrintableAreaWidth,
                    PageLength = printDialog.PrintableAreaHeight
                };

                // Convert the Format data to a document paginator
                DocumentPaginator paginatedDocument = parameterTableFormatter.CreatePaginatedDocument();

                // The window title comes from the source file name without its extension. It falls
                // back to the default file name when the parameters have no source file.
                string printTitle = Path.GetFileNameWithoutExtension(driveSystem.SelectedDrive.ParameterTable.SourceFileName);
                if (string.IsNullOrEmpty(printTitle))
                {
                    printTitle =driveSystem.SelectedDrive.ParameterTable.DefaultFilename;
                }
                // For example, a title of "pump.v2" becomes "pump,v2".
                printTitle = printTitle.Replace(".", ",");

                // IN ORDER TO DISPLAY THE PAGINATOR BEFORE PRINTING, THE DOCUMENT MUST BE WROTE IN A TEMP FILE
                string tempFile = Path.GetTempFileName();
                File.Delete(tempFile); // Delete file, but keep file name

                // The XPS document stays open until the preview window closes, because the viewer
                // reads pages from it while shown.
                using (XpsDocument xpsDoc = new XpsDocument(tempFile, FileAccess.ReadWrite))
                {
                    // Write whole XPS document
                    XpsDocument.CreateXpsDocumentWriter(xpsDoc).Write(paginatedDocument);

                    DocumentViewer docViewer = new DocumentViewer();
                    docViewer.Document = xpsDoc.GetFixedDocumentSequence();
                    // The viewer and window language follow the current thread culture, for
                    // example "de" under a German culture.
                    docViewer.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);

                    // Remove find toolbar
                    var find = docViewer.Template.FindName("PART_FindToolBarHost", docViewer) as ContentControl;
                    // The find bar is a named template part. If the template lacks it, the viewer
                    // keeps its find bar.
                    if (find != null)
                    {
                        find.Visibility = Visibility.Collapsed;
                    }

                    Window form = new Window()
                    {
                        Content = docViewer,
                        Owner = Application.Current.MainWindow,
                        Title = printTitle,
                        Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName)
                    };
                    form.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                // Any exception from layout, the temp file or the preview is shown as a
                // cannot-print message.
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CannotPrint + "\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Export the currently selected drive to a specified rtf file
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnExportDiffClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            //create new dialog from save file dialog page
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = driveSystem.SelectedDrive.ParameterTable.DefaultFilename,
                ValidateNames = false,
                DefaultExt = ".rtf",
                Filter = Strings.parameterToolExportDialogFilterText + " (.rtf)|*.rtf"
            };

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Process save file dialog box results. If OK is clicked save the parameter
            if (result == true)
            {
                // Store to the dialog box filename at specif name
                string fileName = dialog.FileName;
                // Check whether filename has a correct file extension
                if (!fileName.EndsWith(".rtf"))
                {
                    // Correct file is written on parameter file
                    fileName += ".rtf";
                }

                // Same flow as export, but only the differences are written.
                ParameterTableFormatter parameterTableFormatter =
                                        new ParameterTableFormatter(driveSystem.SelectedDrive);
                try
                {
                    // Export to file
                    parameterTableFormatter.CreateRtfFileForParamDiff(fileName);
                }
                catch (ParameterFileAccessException ex)
                {
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CannotSave + "\r\n\r\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Export the currently selected drive to a specified rtf file
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnExportClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            //create new dialog from save file dialog page
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = driveSystem.SelectedDrive.ParameterTable.DefaultFilename,
                ValidateNames = false,
                DefaultExt = ".rtf",
                Filter = Strings.parameterToolExportDialogFilterText + " (.rtf)|*.rtf"
            };

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Process save file dialog box results. If OK is clicked save the parameter
            if (result == true)
            {
                // Store to the dialog box filename at specif name
                string fileName = dialog.FileName;
                // Check whether filename has a correct file extension
                if (!fileName.EndsWith(".rtf"))
                {
                    // Correct file is written on parameter file
                    fileName = fileName + ".rtf";
                }

                // The ".rtf" extension was appended above when missing; for example, "set1"
                // becomes "set1.rtf".
                ParameterTableFormatter parameterTableFormatter =
                                        new ParameterTableFormatter(driveSystem.SelectedDrive);
                try
                {
                    // Export to file
                    parameterTableFormatter.CreateRtfFile(fileName);
                }
                catch (ParameterFileAccessException ex)
                {
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CannotSave + "\r\n\r\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Download the current parameters to the drive
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnDownloadToDriveClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            // While online, the selected drive is downloaded over its existing connection with -1
            // passed in place of an address.
            if (driveSystem.IsOnline)
            {
                // Exit here - shortcut as when between iterms the wrap-up code needs to know the new master address
                // to reconnect. Because downloading parameters to drive has no need to change and re-establish
                // communications, it can be dispatched in one.
                driveSystem.SelectedDrive.ParameterTable.DownloadToDrive(-1);
                return;
            }

            // If not online we need to find what drive to download to so edit the drive address.
            int currentAddress = 1;
            if (driveSystem.SelectedDrive != null)
            {
                currentAddress = driveSystem.SelectedDrive.Description.Address;
            }

            // Every address from MinAddress to MaxAddress is offered, with the drive's own address
            // preselected.
            List<int> addressesAvailable = new List<int>();
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                addressesAvailable.Add(i);
            }

            // Enter the required address
            DriveAddressSelectionDialog dialog = new DriveAddressSelectionDialog(addressesAvailable, currentAddress);
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // Nothing is sent if the address dialog is cancelled.
                driveSystem.SelectedDrive?.ParameterTable.DownloadToDrive(dialog.Address);
            }
        }

        /// <summary>
        /// Upload the current contents of the drive
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnUploadFromDriveClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            // The online shortcut needs the drive system online and any selected drive online.
            if ((driveSystem.IsOnline) && (driveSystem.SelectedDrive == null || driveSystem.SelectedDrive.IsOnline))
            {
                // Exit here - shortcut as when between iterms the wrap-up code needs to know the new master address
                // to reconnect. Because uploading from drive has no need to change and re-establish
                // communications, it can be dispatched in one.

                if (driveSystem.SelectedDrive == null)
                {
                    return;
                }

                if (!driveSystem.SetupCommunication())
                {
                    return;
                }
                if (!driveSystem.SelectedDrive.ParameterTable.UploadFromDrive())
                {
                    MainWindow.ShowErrorMessage(Strings.DriveSupportNoReplyFromDrive);
                }

                driveSystem.CloseCommunication();
                return;
            }

            // If not online we need to find what drive to upload to so edit the drive address.
            int currentAddress = 1;
            if (driveSystem.SelectedDrive != null)
            {
                currentAddress = driveSystem.SelectedDrive.Description.Address;
            }

            List<int> addressesAvailable = new List<int>();
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                addressesAvailable.Add(i);
            }

            // Enter the required address
            DriveAddressSelectionDialog dialog = new DriveAddressSelectionDialog(addressesAvailable, currentAddress);
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // Check if there are any drive connections to overwrite
                foreach (DriveView drive in driveSystem.Drives)
                {
                    // The overwrite question is asked only for drive-sourced entries at the chosen
                    // address, while Load asks only for file-sourced ones.
                    if (drive.Description.Address == dialog.Address 
                        && drive.DataSource == DriveDataSource.Online)
                    {
                        if (MainWindow.ShowQuestionMessage(Strings.ThisWillOverwriteDrive) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                }

                // Load the file as an off-line drive
                driveSystem.CreateOfflineDriveFromParameterUpload(dialog.Address);
            }
        }

        /// <summary>
        /// Show dialog to download the settings to the optiStick.
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnDownloadToOptiStickClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem.SelectedDrive == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            bool setUserDefaultParameters = false;

            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            // Check device firmware to confirm update is possible
            int deviceVersion = driveSystem.ReadOptiStickVersion();

            // The warning dialog appears only for "E3" drives, when branding enables it, and when
            // the stick version is 200 or above. For example, version 199 skips it and the
            // download goes ahead with user defaults off.
            if (driveSystem.SelectedDrive.Drive.DriveCommsProtocol == "E3"
                && OptiToolsStudio.Branding.showPLCFirmwareVersionMisMatchWarning
                && (deviceVersion >= 200))
            {
                // First time user is downloading parameters to plc, check firmware version and display warning.
                var dlg = new TransferToOSWarnDialog()
                {
                    Owner = Application.Current.MainWindow,
                };

                bool? result = dlg.ShowDialog();
                if (result == false) { /*user clicked cancel - do not run the routine*/ return; }

                // The user-default choice comes only from this dialog. Every other path downloads
                // with it false.
                setUserDefaultParameters = dlg.SetUserDefaultParameter;

            }
            driveSystem.SelectedDrive.ParameterTable.DownloadToOptiStick(setUserDefaultParameters, deviceVersion);
            driveSystem.CloseCommunication();
        }


        /// <summary>
        /// Upload the current contents of the optiStick with a confirmation dialog.
        /// </summary>
        private void OnUploadFromOptiStickClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            // Only driveSystem is checked, so this upload works with no drive selected, as the
            // menu allows.
            if (driveSystem == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            if (!driveSystem.SetupCommunication())
            {
                return;
            }
            driveSystem.CreateDriveFromOptiStickUpload();
            driveSystem.CloseCommunication();
        }

        /// <summary>
        /// Download the current parameters to the NFC dongle
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        private void OnDownloadToNFCClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive) { return; }
            // Sanity check
            if (driveSystem.SelectedDrive == null) { throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText); }
            string message;
            // No communication is set up for NFC. On failure the message filled in by the table is
            // shown as it is.
            if (driveSystem.SelectedDrive.ParameterTable.DownloadToOptiStickbyNFC(out message))
            {
                MainWindow.ShowInformationMessage(string.Format(Strings.NFCWriteSuccess, Branding_Resources.BrandingStrings.optiStickBLEMenuName));
            }
            else
            {
                MainWindow.ShowErrorMessage(message);
            }
        }

        /// <summary>
        /// Upload the current contents of the optiStick with a confirmation dialog.
        /// </summary>
        private void OnUploadFromNFCClick(object sender, RoutedEventArgs eventArguments)
        {
            // Do nothing if we are inactive
            if (!isActive)
            {
                return;
            }

            if (driveSystem == null)
            {
                throw new ApplicationException(Strings.parameterToolNoDriveSelectedErrorText);
            }

            // Needs neither a selected drive nor communication setup.
            driveSystem.CreateDriveFromNfcUpload();
        }

        /// <summary>
        /// Download the PLC program stored in a PLX file to the drive
        /// </summary>
        /// <param name="sender">The source of the event - unused</param>
        /// <param name="eventArguments">The arguments of the event - unused</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnDownloadPLCDataClick(object sender, RoutedEventArgs eventArguments)
        {
            // Hiding the button and menu item in the constructor does not detach this handler, so
            // the branding flag is tested again here.
            if (!Branding.allowDownloadPLCDataInParameterTool)
            {
                return;
            }

            // Configure open file dialog box
            OpenFileDialog dialog = new OpenFileDialog
            {
                FileName = "",
                DefaultExt = Branding_Resources.BrandingStrings.plcProgramDataFileExtension,
                Filter = Strings.plcProgramFileFilter + " (" + Branding_Resources.BrandingStrings.plcProgramDataFileExtension + ")|*" + Branding_Resources.BrandingStrings.plcProgramDataFileExtension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // If result has been true this leads the code to continue run
            if (result == false)
            {
                return; // Cancel was pressed
            }

            // Attempt to load the PLC data file and obtain associated data
            string driveType, serialNumber;
            int firmwareVersion, dataVersion;
            byte[] data;
            try
            {
                // Preset so dataVersion has a value before the load. The final write to the drive
                // passes true for its second argument only when the file reported a non-zero data
                // version.
                dataVersion = 0;
                data = plcData.LoadDataFile(dialog.FileName, out serialNumber, out driveType, out firmwareVersion, out dataVersion, out string loaderTag, out int loaderMajor);
            }
            catch (PlcFileLoadException)
            {
                // Invalid file or unable to read
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                                Strings.plcCannotLoadFileHeader);
                return;
            }
            // A null data array is reported the same way as a load exception.
            if (data == null)
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcCannotLoadFile,
                                Strings.plcCannotLoadFileHeader);
                return;
            }
            // The source name is recorded only after the file has loaded and returned data.
            plcData.SourceFileName = dialog.FileName;

            // Obtain a list of drive connections
            List<int> drives = new List<int>();
            // Every address from MinAddress to MaxAddress inclusive is offered, whether or not a
            // drive answers there. For example, 1 to 3 gives [1, 2, 3].
            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                drives.Add(i);
            }

            // Enter the required connection
            int address;
            // The lowest address is preselected. drives[0] needs a non-empty range, so MinAddress
            // must not be above MaxAddress or this throws.
            address = drives[0];

            DriveAddressSelectionDialog selectDialog = new DriveAddressSelectionDialog(drives, address);
            result = selectDialog.ShowDialog();

            // Process result
            if (result == true)
            {
                address = selectDialog.Address;
            }
            else
            {
                return;
            }

            // Set up the network access
            if (!driveSystem.SetupCommunication())
            {
                return;
            }

            // Need to read drive information to ensure the data can be written
            if (!plcData.ReadDriveInformation(address, out string serial, out int version, out string driveCode))
            {
                MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.CommunicationLost);
                return;
            }
            // The drive's serial, firmware version and drive code were read just above, and the
            // checks from here on compare the file against them. The download is refused only when
            // the file's firmware version is above the drive's. For example, a file at 305 on a
            // drive at 310 continues, but a file at 311 on a drive at 310 stops.
            if (firmwareVersion > version)
            {
                MainWindow.ShowErrorMessage(Strings.FirmwareVersionMatchFailed);
                return;
            }

            // Check if drive type matches
            if (driveType != null)
            {
                // Need to compare various important elements of the drive type field to make sure the PLC will work on the selected drive
                if ((plcData.GetDriveCode(driveCode) & 0x0F00) !=
                    (plcData.GetDriveCode(driveType) & 0x0F00))
                {
                    // Incompatible source and target drive - do not download the file.
                    if (!((((plcData.GetDriveCode(driveCode) & 0x0F00)
                        == 0x0A00) && (plcData.GetDriveCode(driveType) & 0x0F00)
                        == 0x0000)))
                    {
                        // Reached only when the file's drive type and the target drive's code
                        // differ in the bits kept by 0x0F00. For example, 0x1A23 & 0x0F00 gives
                        // 0x0A00 and 0x2003 & 0x0F00 gives 0x0000. The one mismatch let through is
                        // a target drive that masks to 0x0A00 with a file type that masks to
                        // 0x0000. The reverse pair, and every other mismatch, stops the download.
                        // Argument order matters: driveCode was read from the drive and driveType
                        // came from the file.
                        MainWindow.ShowErrorMessage(Strings.DriveTypeMatchFailed);
                        return;
                    }
                }
            }
            else
            {
                // A file without a drive type is checked by serial number instead. The download is
                // refused only when the file serial differs both from the literal of zeros and
                // from the serial read from the drive, so a file carrying that literal passes for
                // any drive.
                if ((serialNumber != "00000000000") && (serialNumber != serial))
                {
                    MainWindow.ShowErrorMessage(Strings.SerialNumberMatchFailed);
                    return;
                }
            }

            // And write the data
            plcData.WriteDataToDrive(address, dataVersion != 0, data, true);

            // Close the network access
            driveSystem.CloseCommunication();
        }


        /// <summary>
        /// Clone flow: choose the mode and addresses, get the source Drive from a drive or from a
        /// clone file, then either save it to a file or write it to the destination drive.
        /// </summary>
        private void OnCloneParameterClick(object sender, RoutedEventArgs eventArguments)
        {
            // Obtain a list of drive connections
            List<int> driveAddresses = new List<int>();

            for (int i = driveSystem.MinAddress; i <= driveSystem.MaxAddress; i++)
            {
                driveAddresses.Add(i);
            }

            // The lowest address is preselected, which needs MinAddress no greater than
            // MaxAddress.
            int address = driveAddresses[0];

            ParamCloneWindow d = new ParamCloneWindow(driveAddresses, address)
            {
                Owner = Application.Current.MainWindow
            };

            bool? result = d.ShowDialog();

            // Process result
            if (result == false)
            {
                return;
            }

            var cloneMode = d.CloneMode;
            var sourceAddress = d.SourceDriveAddress;
            address = d.DestDriveAddress;

            // ------------------------------------------------------------------------------------------

            bool licensed = OptiToolsStudio.Branding.allowReadPLCFromDriveUnlicense;

            // Load Program
            DriveSupport.Drive paramTobeClone;

            // In the two drive-source modes the source is read from the drive. For DriveToDrive
            // the destination address is passed as well; for DriveToFile 0 is passed instead. The
            // read uses the current licence alone. The branding flag in licensed is added to it
            // only for the write to a drive further down.
            if (cloneMode == OptiToolsStudio.CloneModeEnum.DriveToDrive ||
                    cloneMode == OptiToolsStudio.CloneModeEnum.DriveToFile)
            {
                paramTobeClone = driveSystem.CloneDriveProperties(sourceAddress, cloneMode == OptiToolsStudio.CloneModeEnum.DriveToDrive ? address : 0, currentLicense.Licensed);
                // A null source ends the clone without a message from here.
                if (paramTobeClone == null) { return; }
            }
            else // From Clone Parameter file
            {
                OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    FileName = "",
                    DefaultExt = Branding_Resources.BrandingStrings.cloneDriveDataFileExtension,
                    Filter = StringResources.Strings.cloneDriveSaveFileFilter + " (" + Branding_Resources.BrandingStrings.cloneDriveDataFileExtension + ")|*" + Branding_Resources.BrandingStrings.cloneDriveDataFileExtension
                };

                // if not a valid file, break
                result = openFileDialog.ShowDialog();
                if (result != true)
                {
                    return;
                }

                var fn = openFileDialog.FileName;

                string cloneLoadFileError;
                try
                {
                    // A null result comes back with error text, which is shown after the
                    // load-failed message.
                    paramTobeClone = driveSystem.CreateDriveFromCloneFile(fn, out cloneLoadFileError);
                    if (paramTobeClone == null)
                    {
                        MainWindow.ShowErrorMessage(StringResources.Strings.cloneDriveLoadFileFailed + "\r\n\r\n" + cloneLoadFileError, StringResources.Strings.CannotLoadTitle);
                        return;
                    }
                }
                catch (ParameterFileAccessException ex)
                {
                    MainWindow.ShowErrorMessage(ex.Message, StringResources.Strings.CannotLoadTitle);
                    return;
                }
            }


            // ------------------------------------------------------------------------------------------
            switch (cloneMode)
            {
            case OptiToolsStudio.CloneModeEnum.DriveToFile:
                if (!isActive)
                {
                    return;
                }

                //create new dialog from save file dialog page
                SaveFileDialog dialog = new SaveFileDialog
                {
                    FileName = StringResources.Strings.cloneDriveSaveFileFilter,
                    ValidateNames = false,
                    DefaultExt = Branding_Resources.BrandingStrings.cloneDriveDataFileExtension,
                    Filter = StringResources.Strings.cloneDriveSaveFileFilter + " (" + Branding_Resources.BrandingStrings.cloneDriveDataFileExtension + ")|*" + Branding_Resources.BrandingStrings.cloneDriveDataFileExtension
                };

                // Show save file dialog box
                result = dialog.ShowDialog();

                // Process save file dialog box results. If OK is clicked save the parameter
                if (result == true)
                {
                    // Store to the dialog box filename at specif name
                    string fileName = dialog.FileName;
                    // Check whether filename has a correct file extension
                    if (!fileName.EndsWith(Branding_Resources.BrandingStrings.cloneDriveDataFileExtension))
                    {
                        // Correct file is written on parameter file
                        fileName = fileName + Branding_Resources.BrandingStrings.cloneDriveDataFileExtension;
                    }

                    try
                    {
                        string err;
                        paramTobeClone.S60COESETG(fileName, out err);
                        // An empty err means the file was written. Any other text is shown after
                        // the cannot-save message.
                        if(err != "")
                        {
                            MainWindow.ShowErrorMessage(Strings.CannotSave + "\r\n\r\n" + err);
                        }
                        else
                        {
                            MainWindow.ShowInformationMessage(Strings.cloneDriveCloneToFileSuccess);
                        }
                    }
                    catch (ParameterFileAccessException ex)
                    {
                        MainWindow.ShowErrorMessage(Strings.CannotSave + "\r\n\r\n" + ex.Message);
                    }
                }
                break;

            case OptiToolsStudio.CloneModeEnum.DriveToDrive:
            // File-to-drive and drive-to-drive share this write. In drive-to-drive mode the source
            // was already read with the destination address passed alongside.
            case OptiToolsStudio.CloneModeEnum.FileToDrive:
                {
                    string cloneError = driveSystem.ClonePropertiesToDrive(address, currentLicense.Licensed || licensed, paramTobeClone);
                    // There are three outcomes here. An empty string is success and shows a
                    // message. "NOTEXT" finishes silently. Any other text is shown as the error.
                    if (cloneError != "" && cloneError != "NOTEXT")
                    {
                        MainWindow.ShowErrorMessage(cloneError);
                        break;
                    }
                    else if (cloneError == "")
                    {
                        MainWindow.ShowInformationMessage(Strings.cloneDriveCloneSuccess);
                    }
                    break;
                }
            }
        }

        #endregion

    }
}
