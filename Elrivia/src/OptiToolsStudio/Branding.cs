namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Every member is static, so these settings apply to the whole process and are read through
    /// the type name. The get-only properties are fixed when built. The few public static fields
    /// can be reassigned at run time by any caller.
    /// </summary>
    public class Branding
    {
        public static int licenseProgramID { get { return 1; } }

        /// <summary>
        /// A plain field, not a property, so its value can be changed while the program runs,
        /// unlike licenseProgramID above.
        /// </summary>
        public static int KeyVersion = 1;
        /// <summary>
        /// XML key form as read by RSACryptoServiceProvider.FromXmlString. It holds only Modulus
        /// and Exponent, so it can check signatures but not make them. Replace both parts together
        /// when the key changes.
        /// </summary>
        internal static string signingKeyPublic = "<RSAKeyValue><Modulus>uidt5NF337yCedFUhzqt6jsrktMrKtfqnc1/tygwReTfUGXO7GscM02HwLxpImrST+V8+VsZRFjSTYf/GE7kBLpd7PmGzwtutRQYIEUkkmr6jJ2BE+RnTmvi2JO5J0pQNuQuIgcKj9s5/nADksn30PEx5yTcnb0YD9a8iEAogth6+KIXcTjezMMT2RF17xTQew0ZZcTvkC0Qw3Ukdth4GRQKe56UNwdzu3vSc3MZQaHS3aL0pf2uVwOIPk2ASZeGit5O1zOsZAwPJTSqULqUfAtvAYVJyIjiZNRuqlXA+Y2tjQpyo76CyGMxOOLltVqtY9qbpGKAMJPXsMCKiurGdQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        internal static string initialLicenseKey = "YOUR_INITIAL_LICENSE_KEY";

        // firmware badge for license validity, this allow drives firmware powered by Elrivia only
        // 1536: C3, E3; 11:E2 Max; 8:E2 Min; 6:C2
        public static int firmwareBadge { get { return 1536; } }
        /// <summary>
        /// Min 8 and Max 11 read as the bounds of one range, so keep Min at or below Max.
        /// </summary>
        public static int firmwareBadgeE2Max { get { return 11; } }
        public static int firmwareBadgeE2Min { get { return 8; } }
        public static int firmwareBadgeC2 { get { return 6; } }
        /// <summary>
        /// Same number as e3MinimumVersion (200), but the two are separate values; changing one
        /// does not move the other.
        /// </summary>
        public static int copyFromE3ToE2Limit { get { return 200; } }

        // splash screen layout
        public static int splashScreenWidth { get { return 640; } }
        public static int splashScreenHeight { get { return 380; } }
        /// <summary>
        /// This is 44 in from the right edge (640 - 596), so a change of splashScreenWidth needs
        /// this moved too.
        /// </summary>
        public static int splashScreenCloseButtonX { get { return 596; } }
        public static int splashScreenCloseButtonY { get { return 14; } }
        public static int splashScreenSelectionButtonsX { get { return 5; } }
        public static int splashScreenSelectionButtonsY { get { return 124; } }
        /// <summary>
        /// The buttons span 5 to 355 across (5 + 350), well inside the 640 width.
        /// </summary>
        public static int splashScreenSelectionButtonWidth { get { return 350; } }
        public static int splashScreenSelectionButtonHeight { get { return 37; } }
        public static int splashScreenBackgroundLabelsX { get { return 70; } }
        public static int splashScreenBackgroundLabelsY { get { return 125; } }
        /// <summary>
        /// The labels span 70 to 390 across, overlapping the buttons from 70 to 355. Both have
        /// height 37 and start one apart (124 and 125), so each label sits on a button row.
        /// </summary>
        public static int splashScreenBackgroundLabelWidth { get { return 320; } }
        public static int splashScreenBackgroundLabelHeight { get { return 37; } }
        public static int splashScreenLabelFontSize { get { return 21; } }

        // about box size
        public static int aboutBoxWidth { get { return 300; } }
        public static int aboutBoxHeight { get { return 220; } }
        // false: the about box shows the branded product, company and copyright lines; true: the assembly's.
        public static bool useDefaultAssemblyDetails { get { return false; } }

        // the value is "program revision number totally".
        public static int newP2S6MinimumVersion { get { return 250; } }

        // the value is "program revision number totally".
        public static int e3MinimumVersion { get { return 200; } }

        // OptiToolsStudio support firmware conversion between E2, E3, C2, P2 ,An firmware is marked with a unique ID in the FPEPROM image
        // if you set this bool variable to false, then firmware conversion won't be supported per branding configuration
        public static bool fwConvertEnable { get { return true; } }
        public static bool fwConvertP2Solar { get { return true; } }
        public static bool fwConvertP2Eco { get { return false; } }

        // support or not support for P-Drive.  
        public static bool PDriveSupported { get { return false; } }

        // support or not support for P2E first version, P switch display instead of Optistick R or Optistick X
        // only available for P2E first version 
        public static bool SwitchDefaultMessages_P2 { get { return false; } }
        
        // support or not support for BLE monitor
        public static bool BLESupported { get { return true; } }
        
        public static bool displaySelectorIcon { get { return true; } }

        // support BLE on drive
        public static bool BLEDriveSupported { get { return false; } }
        
        // support BLE(DK) V1
        public static bool BLEOptistickSupported { get { return true; } }
        
        // support NFC communication adapter
        public static bool NFCSupported { get { return true; } }
        
        // support Ethernet communication adapter
        public static bool EthernetSupported { get { return true; } }
        
        // support BT-Standards for Diag/Monitor
        public static bool BTStandardSupported { get { return true; } }
        

        // check or not check firmware version and prompt user to update, if the drive firmware version is low. 
        public static bool FirmwareVersionCheck { get { return true; } }

        // Allow control HP setting in PF menu and right-click menu
        public static bool allowHpSetting { get { return true; } }

        // to support IQ Monitor virtual drive, it should be false on other product.
        // the virtual drive has issue, it can not work with popup control toolbar
        public static bool showMonitorVirtualDrive { get { return false; } }

        // enabled it on the branding if your need to change the drive control mode on the branding
        public static bool driveCtrlModeHandled { get { return false; } }

        // show language selection menu.
        // on some branding, the language selection menu will be shown.
        public static bool showLanguageMenu { get { return true; } }

        // parameter project handled or not.
        public static bool enableParameterProjectMenu { get { return true; } }

        // Export Diff Param
        public static bool enableExportDiffParamMenu { get { return false; } }

        // the popup control button expanded.
        public static bool enablePopupCtrlButton { get { return true; } }

        // show different message for special unlicense branding.
        public static bool showSpecialUnlicenseWarning { get { return true; } }

        // not license and not monitor security plc, it is possible to read plc data.
        public static bool allowReadPLCFromDriveUnlicense { get { return true; } }

        // only when read PLC Required booleen is true, the import button for PLC open dialog enabled.
        public static bool noPLCDataFileToDriveUnlicenseAndSecurity { get { return true; } }

        // allow download PLC Data in parameter tool.
        public static bool allowDownloadPLCDataInParameterTool { get { return false; } }

        // show different PLC Firmware mis-match warning tip.
        public static bool showPLCFirmwareVersionMisMatchWarning { get { return true; } }

        // Change SaveAs Dialog head box text as "Save as User parameter".
        public static bool supportSaveAsUserParameterWarning { get { return false; } }

        // show or hide the Evaluation request box.
        public static bool showEvaluationRequestBox { get { return false; } }

        // show or hide the license agreement.
        public static bool showLicenseAgreement { get { return true; } }

        // show or hide the parameter tool.
        public static bool enableParameterTool { get { return true; } }

        // show or hide the plc tool.
        public static bool enablePlcTool { get { return true; } }

        // show or hide the scope tool
        public static bool enableScopeTool { get { return true; } }

        // show or hide the monitor tool
        public static bool enableMonitorTool { get { return true; } }

        // show or hide the licensing related menuitmes...
        public static bool showLicensingMenuItems { get { return true; } }
        public static bool showServiceLicensingMenuItems { get { return true; } }

        // show the application notes menu item
        public static bool showApplicationNotesMenuItem { get { return false; } }

        // show the splash with 'select type' screen.
        public static bool splashScreenAllowSelections { get { return true; } }
        // show the version number in the splash screen.
        public static bool splashScreenDisplayVersionNO { get { return false; } }
        
        public static bool IsSplashScreenVersionNumberBottom { get { return true; } }
                
        // tab is bold or not.
        public static bool parameterTabShowBold { get { return false; } }

        // show the windows version or not.it is not supported again.
        public static bool hasWindowsXpVersion { get { return false; } }

        public static bool showsUsageAgreementEveryStartup { get { return true; } }

        // Support of Drive tab and Download and Upload menus under Drive Tool button , USB UI and USB installer customization
        public static bool CheckDDFSBranding { get { return true; } }
        public static bool IsEcoDriveSupported { get { return false; } }
        public static bool IsP2DriveSupported { get { return true; } }
        public static bool IsEDriveSupported { get { return true; } }
        /// <summary>
        /// This and the next line are writable fields rather than get-only properties, so other
        /// code can set them away from false at run time.
        /// </summary>
        public static bool AllowPowerUnitChange = false;
        public static bool IsDriveDisplayAllowedWithoutLicense = false;
        public static int DriveUserDefParamIndex { get { return 29; } }
        public static int DriveMonitorDigitalParamIndex { get { return 13; } }

        /// <summary>
        /// Ends in "regkey=" so a key can follow it directly. Keep the trailing "=" when changing
        /// the address; the next two addresses have the same form.
        /// </summary>
        internal static string registrationUrl = "http://www.licensing-portal.example/brand/?regkey=";
        internal static string serviceRegistrationUrl = "http://www.licensing-portal.example/brand/?ServiceRegKey=";

        // Need remove the license key
        internal static string destroyLicenseUrl = "http://www.licensing-portal.example/brand/?DestKey=";

        // help file url
        internal static string helpFileUrl = "http://www.licensing-portal.example/application-notes/ots/";

        /// <summary>
        /// No trailing slash, unlike helpFileUrl; add one before joining a path to it.
        /// </summary>
        internal static string companyUrl = "http://www.vendor.example";

        /// <summary>
        /// Writable field like AllowPowerUnitChange, not a fixed property.
        /// </summary>
        public static bool IsSewRs485DriversSupported = false;
    }
}
