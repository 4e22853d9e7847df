/*
 * Lets the user choose a drive to create by narrowing, in order, drive type, firmware version,
 * input voltage with phase, and power rating, each combo box filled from the drive definitions
 * filtered by the choices above it. The constructor runs the four population steps in that order,
 * and the selection-changed handlers rerun the steps below whatever changed. The voltage step
 * picks the parameter set that the power step reuses through a shared field. The dictionaries
 * rebuilt on each pass map display strings back to voltage, phase, power and size. Static fields
 * carry the last choices from one dialog instance to the next and are seeded from saved settings,
 * while the OK handler turns the chosen entries into a drive code and sub code, saves them and
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DriveSupport;
using Elrivia.OptiToolsStudio.Properties;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    ///     Interaction logic for NewDriveDialog.xaml
    /// </summary>
    public partial class NewDriveDialog : Window
    {
        /// <summary>
        /// Distinct voltage display strings in the order first met; this list keeps duplicates out
        /// of the two maps below and fills the voltage combo box.
        /// </summary>
        readonly List<String> voltages = new List<string>();
        /// <summary>
        /// Voltage display string to its numeric voltage, in the units chosen when the list was
        /// built; rebuilt on each voltage population.
        /// </summary>
        readonly Dictionary<string, int> voltagesMap = new Dictionary<string, int>();
        /// <summary>
        /// Voltage display string to its input phase count, 1 or 3, so that one voltage offered
        /// with both phase counts gets two entries.
        /// </summary>
        readonly Dictionary<string, int> inputPhasesMap = new Dictionary<string, int>();
        List<string> driveTypes = new List<string>();
        List<decimal> driveVersion = new List<decimal>();
        /// <summary>
        /// Distinct power display strings, used to fill the power combo box and to skip repeats
        /// before they reach the maps below.
        /// </summary>
        readonly List<string> powerRatings = new List<string>();
        /// <summary>
        /// Power display string to the power text as it is held in the selection state, that is,
        /// parsed from en-US format and reformatted in the current culture.
        /// </summary>
        readonly Dictionary<string, string> powersMap = new Dictionary<string, string>();
        /// <summary>
        /// Power display string to the size of the drive code it came from, which keeps apart equal
        /// powers that differ only in size.
        /// </summary>
        readonly Dictionary<string, int> sizesMap = new Dictionary<string, int>();
        /// <summary>
        /// These selection fields are static, so they outlive this dialog and seed the selections
        /// of the next one opened; each handler writes its combo box's choice back here.
        /// </summary>
        static decimal selectedVersion;
        static int selectedVoltage;
        static int selectedDriveSize;
        static int selectedInputPhase;
        static string selectedDriveType = "";
        static string selectedPower = "";
        /// <summary>
        /// -1 means no unit has been recorded; 0 is kW and 1 is HP, the same encoding stored in the
        /// NewDriveUnit setting.
        /// </summary>
        static int selectedUnit = -1;
        /// <summary>
        /// Set in the constructor from string resources and used when building display strings.
        /// </summary>
        static string driveSizeTitle = "";
        static string drivePhaseTitle = "";
        /// <summary>
        /// True when an existing drive is passed in, which limits the drive types and, for some
        /// type codes, the firmware versions offered.
        /// </summary>
        readonly bool isCopyParameter;
        readonly Drive selectedDrive;
        readonly List<DriveDefinition> availableDrives;
        /// <summary>
        /// The first parameter set of the matching definition with the highest file version, found
        /// by the voltage step and reused by the power step.
        /// </summary>
        parameterSet selectedDriveParam;

        /// <summary>
        ///     Initialise a new instance of the NewDriveDialog class.
        /// </summary>
        /// <param name="powerUnits">Defines whether HP or kW are required for new drives.</param>
        /// <param name="availableDrives">List of available drive codes.</param>
        public NewDriveDialog(PowerType powerUnits, List<DriveDefinition> availableDrives, Drive selectedDrive = null)
        {
            // The order below matters: saved settings must be loaded before population, and each
            // combo box must be filled and given a selection before the next one, because each
            // list is filtered by the current values above it.
            this.InitializeComponent();
            this.PowerUnits = powerUnits;
            this.availableDrives = availableDrives;

            this.selectedDrive = selectedDrive;
            // Both titles are static, so they are refreshed here before any display string is
            // built.
            driveSizeTitle = Strings.driveSizeName;
            drivePhaseTitle = Strings.newDriveInputPhaseTitle;
            // Fills the static selection fields from saved settings, so the population steps can
            // preselect the last drive created.
            this.LoadSavedProperties();

            if (selectedDrive == null)
            {
                this.typeComboBox.IsEnabled = true;
                isCopyParameter = false;

                // A remembered unit overrides the requested units only when a new drive is being
                // created; in copy mode the caller's units stand.
                if (selectedUnit != -1)
                {
                    this.PowerUnits = selectedUnit == 0 ? PowerType.KW : PowerType.HP;
                }
            }
            else
            {
                isCopyParameter = true;
            }
            //
            // Populate Drive Type  Combo Box
            //
            this.PopulateDriveTypeList();

            //
            // Populate Firmware Version Combo Box
            //
            this.PopulateVersionList();

            //
            // Populate Voltage Combo Box
            //
            this.PopulateVoltageList();

            //
            // Populate the power combo box
            //
            this.PopulatePowerList();

            //
            // kW/HP selector.
            //
            if (Branding.allowHpSetting)
            {
                // Setting IsChecked here does not repopulate the lists, because the Checked
                // handlers are only attached at the end of the constructor.
                if (this.PowerUnits == PowerType.KW)
                {
                    this.kwRadioButton.IsChecked = true;
                }
                else
                {
                    this.hpRadioButton.IsChecked = true;
                }
            }
            else
            {
                this.powerUnitsStackPanel.Visibility = Visibility.Collapsed;
            }


            //
            // Initialise OK button depending upon combo box state.
            //
            this.okButton.IsEnabled = this.IsValidSelection();

            // With no remembered power the power box starts disabled; the voltage handler enables
            // it once a voltage is selected.
            if (selectedPower == "")
            {
                this.powerComboBox.IsEnabled = false;
            }

            // Handlers are attached last so the programmatic selections made during population do
            // not start nested repopulation.
            this.okButton.Click += this.OnOkButtonClick;
            this.typeComboBox.SelectionChanged += this.OnTypeComboBoxSelectionChanged;
            this.powerComboBox.SelectionChanged += this.OnPowerComboBoxSelectionChanged;
            this.voltageComboBox.SelectionChanged += this.OnVoltageComboBoxSelectionChanged;
            this.kwRadioButton.Checked += this.OnkwRadioButtonChecked;
            this.hpRadioButton.Checked += OnhpRadioButtonChecked;
            this.versionComboBox.SelectionChanged += OnVersionComboBoxSelectionChanged;
        }

        /// <summary>
        ///     Gets the power units used for the selected drive.
        /// </summary>
        public PowerType PowerUnits { get; private set; }

        /// <summary>
        ///     Gets the code for the selected drive size.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        ///     Gets the sub code for the selected drive size.
        /// </summary>
        public int SubCode { get; private set; }
        /// <summary>
        /// The definition settled on by the OK handler, the one with the highest file version for
        /// the chosen type and firmware version; it is null until OK is clicked.
        /// </summary>
        public DriveDefinition Definition { get; private set; }


        #region Select Drive Type

        /// <summary>
        ///     Populate the list of available drive types on the Dialog.
        /// </summary>
        private void PopulateDriveTypeList()
        {
            // Both queries project the same source in the same order, so an index counted while
            // walking one picks the matching element of the other.
            var driveIds = from DriveDefinition type in this.availableDrives
                           select type.driveID;

            var driverSubTypeCode = from DriveDefinition type in this.availableDrives
                                    select type.driveTypeCode;

            driveTypes = new List<string>();
            // e3 and e2 hold indexes into the definition list found by the scan below; -1 means no
            // definition matched that case.
            int e3 = -1;
            int e2 = -1;
            int index = 0;
            bool copyFlag = false;

            try
            {
                if (selectedDrive != null)
                {
                    // The copy pairing is tried only when the existing drive's type code is below
                    // 16, or when masking it with 61695 gives 242.
                    if (selectedDrive.DriveTypeCode < 16
                        || (selectedDrive.DriveTypeCode & 61695) == 242
                        )
                    {

                        if (isCopyParameter)
                        {
                            int typeCode = 0;
                            // The two type-code-based branches below apply only when the
                            // copyFromE3ToE2Limit branding value is zero.
                            bool limit = Branding.copyFromE3ToE2Limit == 0;
                            foreach (string driverSubType in driverSubTypeCode)
                            {
                                // Each definition's type code is parsed from hex text; a parse
                                // failure is caught below and falls back to the single-type list.
                                typeCode = DriveSupport.DriveSupport.ParseHexValue(driverSubType);
                                // Branches are tried in order and the first match decides the case
                                // for this definition. For example, with an existing type code of
                                // 5, a definition with code 5 sets e3, and one with code 0x05F2
                                // sets e2, since (0x05F2 & 0xFF00) >> 8 is 5 and 0x05F2 & 61695 is
                                // 242.
                                if (typeCode == selectedDrive.DriveTypeCode
                                    && selectedDrive.DriveTypeCode < 16
                                    )
                                {
                                    e3 = index;
                                }
                                else if (((typeCode & 0xFF00) >> 8) == selectedDrive.DriveTypeCode
                                    && selectedDrive.DriveTypeCode < 16
                                    && (typeCode & 61695) == 242)
                                {
                                    e2 = index;
                                }
                                else if (((selectedDrive.DriveTypeCode & 61695) == 242)
                                    && limit
                                    && typeCode == (selectedDrive.DriveTypeCode & 0xFF00) >> 8
                                    && typeCode < 16)
                                {
                                    e3 = index;
                                }
                                else if (((selectedDrive.DriveTypeCode & 61695) == 242)
                                    && limit
                                    && typeCode == selectedDrive.DriveTypeCode)
                                {
                                    e2 = index;
                                }
                                index++;
                            }

                            // Only when both indexes were found are the two IDs offered, e2's
                            // first and then e3's; if several definitions match, the last index
                            // found is used.
                            if (e3 >= 0 && e2 >= 0 && isCopyParameter)
                            {
                                driveTypes.Add(driveIds.ToList()[e2]);
                                driveTypes.Add(driveIds.ToList()[e3]);
                                copyFlag = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                copyFlag = false;
            }

            // In copy mode without a pair the type cannot be changed, so the box is disabled and
            // holds only the existing drive's own type.
            if (isCopyParameter && copyFlag == false)
            {
                this.typeComboBox.IsEnabled = false;
            }
            else
            {
                this.typeComboBox.IsEnabled = true;
            }

            if (copyFlag == false)
            {
                // Outside copy mode every distinct drive ID is listed in source order; in copy
                // mode the loop stops at the first ID equal to the existing drive's type, leaving
                // the list empty if none matches.
                foreach (string type in driveIds)
                {
                    if (isCopyParameter)
                    {
                        if (type != selectedDrive.DriveType)
                        {
                            continue;
                        }

                        driveTypes.Add(type);
                        break;
                    }

                    if (!driveTypes.Contains(type))
                    {
                        driveTypes.Add(type);
                    }
                }
            }

            foreach (string type in driveTypes)
            {
                this.typeComboBox.Items.Add(type);
            }

            string defaultType = Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.defaultDriveType;
            // Selection priority: the remembered type if it is still listed, then the branding
            // default type, then the first entry.
            if (selectedDriveType != "" && typeComboBox.Items.Contains(selectedDriveType))
            {
                this.typeComboBox.SelectedItem = selectedDriveType;
            }
            else if (typeComboBox.Items.Contains(defaultType))
            {
                this.typeComboBox.SelectedItem = defaultType;
            }
            else
            {
                this.typeComboBox.SelectedIndex = 0;
            }
        }

        #endregion

        #region Select Firmware Version

        /// <summary>
        ///     Populate the list of available firmware versions on the Dialog.
        /// </summary>
        private void PopulateVersionList()
        {
            // Zero keeps all versions; a nonzero limit applies only when copying a drive whose
            // masked type code is 242.
            int limit = 0;

            if (selectedDrive != null)
            {
                if ((selectedDrive.DriveTypeCode & 61695) == 242
                    && isCopyParameter)
                {
                    limit = Branding.copyFromE3ToE2Limit;
                }
            }

            // Versions are compared in hundredths: with a limit of 300, version 3.00 passes (300
            // >= 300) and 2.99 is dropped. This query needs a selected drive type.
            var firmwareVersions = from DriveDefinition version in this.availableDrives
                           where version.driveID == this.typeComboBox.SelectedValue.ToString()
                           && version.firmwareVersion * 100 >= limit
                           select version.firmwareVersion;

            driveVersion = new List<decimal>();

            foreach (decimal version in firmwareVersions)
            {
                if (!driveVersion.Contains(version))
                {
                    driveVersion.Add(version);
                }
            }

            this.versionComboBox.Items.Clear();
            // Sorting and then reversing puts the newest version first, so index 0 is the newest
            // one.
            driveVersion.Sort();
            driveVersion.Reverse();

            foreach (decimal version in driveVersion)
            {
                this.versionComboBox.Items.Add(version.ToString());
            }

            // Versions go into the combo box as current-culture strings, so the remembered decimal
            // is formatted the same way before the lookup.
            if (selectedVersion != 0 && versionComboBox.Items.Contains(selectedVersion.ToString()))
            {
                this.versionComboBox.SelectedItem = selectedVersion.ToString();
            }
            else
            {
                this.versionComboBox.SelectedIndex = 0;
            }


            // A lone version needs no choice, so the firmware row is hidden, though that version
            // is still selected.
            if (driveVersion.Count <= 1)
            {
                this.firmwareBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.firmwareBlock.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Select Voltage

        /// <summary>
        ///     Populate the list of input voltages on the Dialog.
        /// </summary>
        private void PopulateVoltageList()
        {
            decimal latestFirmwareVersion = new decimal();
            // Convert.ToDecimal reads the version text back in the current culture, matching the
            // ToString used to fill the version box.
            var matchingDefinitions = from DriveDefinition def in this.availableDrives
                     where def.driveID == this.typeComboBox.SelectedValue.ToString()
                         && def.firmwareVersion == Convert.ToDecimal(this.versionComboBox.SelectedValue)
                     select def;

            // Cleared first so that, if no definition matches, the maps below keep their old
            // entries while the voltage list and combo box end up empty.
            selectedDriveParam = null;
            foreach (DriveDefinition definition in matchingDefinitions)
            {
                // With >=, among definitions with equal file versions the last one found wins.
                if ((decimal)definition.fileVersion >= latestFirmwareVersion)
                {
                    latestFirmwareVersion = (decimal)definition.fileVersion;
                    selectedDriveParam = definition.paramSet[0];
                }
            }

            string voltageComboString = "";
            // The current text is kept so the same voltage can be reselected after the list is
            // rebuilt, if it is still offered.
            if (this.voltageComboBox.SelectedValue != null)
            {
                voltageComboString = (string)this.voltageComboBox.SelectedValue;
            }

            this.voltages.Clear();
            if (selectedDriveParam != null)
            {

                this.voltagesMap.Clear();
                this.inputPhasesMap.Clear();
                foreach (driveCodeType driveCode in selectedDriveParam.driveCode)
                {
                    string displayStr = "";
                    if (this.PowerUnits == PowerType.KW)
                    {
                        if (driveCode.voltage_kW != 0)
                        {
                            // A code with bit 0x40 set is counted as single phase, any other as
                            // three phase; zero voltages in the chosen units are left out.
                            int inputPhase = (DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) == 0x40 ? 1 : 3;
                            displayStr = GetVoltageComboTotalString(driveCode.voltage_kW, inputPhase);
                            if (!this.voltages.Contains(displayStr))
                            {
                                this.voltages.Add(displayStr);
                                this.voltagesMap.Add(displayStr, driveCode.voltage_kW);
                                this.inputPhasesMap.Add(displayStr, inputPhase);
                            }
                        }
                    }
                    else if (this.PowerUnits == PowerType.HP)
                    {
                        if (driveCode.voltage_HP != 0)
                        {
                            int inputPhase = (DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) == 0x40 ? 1 : 3;
                            displayStr = GetVoltageComboTotalString(driveCode.voltage_HP, inputPhase);
                            if (!this.voltages.Contains(displayStr))
                            {
                                this.voltages.Add(displayStr);
                                this.voltagesMap.Add(displayStr, driveCode.voltage_HP);
                                this.inputPhasesMap.Add(displayStr, inputPhase);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid drive units");
                    }
                }
            }


            this.voltageComboBox.Items.Clear();
            foreach (string voltage in this.voltages)
            {
                this.voltageComboBox.Items.Add(voltage);
            }

            string finalMatched;
            // Priority: the remembered voltage and phase together, then the previous selection,
            // then no selection, which leaves the power box empty and OK disabled.
            if (selectedVoltage != 0 && HasMatchedOptions(selectedVoltage, selectedInputPhase, out finalMatched))
            {
                this.voltageComboBox.SelectedItem = finalMatched;
            }
            else if (this.voltages.Contains(voltageComboString))
            {
                this.voltageComboBox.SelectedValue = voltageComboString;
            }
            else
            {
                this.voltageComboBox.SelectedIndex = -1;
            }
        }

        #endregion

        #region Select Drive Power

        /// <summary>
        ///     Populate the list of available Drive power ratings.
        /// </summary>
        private void PopulatePowerList()
        {
            decimal latestFirmwareVersion = new decimal();
            // The voltage step normally sets this already; the query here only runs when that step
            // found no parameter set.
            if (selectedDriveParam == null)
            {
                var matchingDefinitions = from DriveDefinition def in this.availableDrives
                         where def.driveID == this.typeComboBox.SelectedValue.ToString()
                             && def.firmwareVersion == Convert.ToDecimal(this.versionComboBox.SelectedValue)
                         select def;

                foreach (DriveDefinition definition in matchingDefinitions)
                {
                    if ((decimal)definition.fileVersion >= latestFirmwareVersion)
                    {
                        latestFirmwareVersion = (decimal)definition.fileVersion;
                        selectedDriveParam = definition.paramSet[0];
                    }
                }
            }

            int index = 0;
            int inputPhase = 0;
            // Without a voltage there is no filter for powers, so the power list and maps are left
            // as they were.
            if (this.voltageComboBox.SelectedValue == null)
            {
                return;
            }

            string powerSelectStr = "";
            if (this.powerComboBox.SelectedValue != null)
            {
                powerSelectStr = this.powerComboBox.SelectedValue.ToString();
            }

            // Here index holds the numeric voltage for the selected display string, not a list
            // position.
            index = voltagesMap[(string)this.voltageComboBox.SelectedValue];
            inputPhase = this.inputPhasesMap[(string)this.voltageComboBox.SelectedValue];
            this.powerRatings.Clear();
            // Power values are stored as en-US text; each one is parsed with this culture and
            // reformatted in the current culture, so "7.5" shows as "7,5" under a comma-decimal
            // culture.
            System.Globalization.CultureInfo usMatchStyle = new CultureInfo("en-US");
            if (selectedDriveParam != null)
            {

                this.powersMap.Clear();
                this.sizesMap.Clear();
                foreach (driveCodeType driveCode in selectedDriveParam.driveCode)
                {
                    string displayStr = "";
                    if (this.PowerUnits == PowerType.KW)
                    {
                        var fixedInputPhase = (DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) == 0x40 ? 1 : 3;
                        // Only codes matching both the selected voltage and its phase count are
                        // offered.
                        if (driveCode.voltage_kW == index && fixedInputPhase == inputPhase)
                        {
                            // The size suffix is added only when another code at the same voltage
                            // and phase has the same power but a different size.
                            displayStr = GetPowerComboValidString(decimal.Parse(driveCode.power_kW, usMatchStyle.NumberFormat).ToString(), driveCode.size, driveCode.voltage_kW, fixedInputPhase, selectedDriveParam.driveCode);
                            if (!this.powerRatings.Contains(displayStr))
                            {
                                this.powerRatings.Add(displayStr);
                                this.powersMap.Add(displayStr, decimal.Parse(driveCode.power_kW, usMatchStyle.NumberFormat).ToString());
                                // The real size is stored even when the display string leaves it
                                // out, so later lookups can still tell codes apart by size.
                                this.sizesMap.Add(displayStr, driveCode.size);
                            }
                        }
                    }
                    else if (this.PowerUnits == PowerType.HP)
                    {
                        var fixedInputPhase = (DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) == 0x40 ? 1 : 3;
                        if (driveCode.voltage_HP == index && fixedInputPhase == inputPhase)
                        {
                            displayStr = GetPowerComboValidString(decimal.Parse(driveCode.power_HP, usMatchStyle.NumberFormat).ToString(), driveCode.size, driveCode.voltage_HP, fixedInputPhase, selectedDriveParam.driveCode);
                            if (!this.powerRatings.Contains(displayStr))
                            {
                                this.powerRatings.Add(displayStr);
                                this.powersMap.Add(displayStr, decimal.Parse(driveCode.power_HP, usMatchStyle.NumberFormat).ToString());
                                this.sizesMap.Add(displayStr, driveCode.size);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid drive units");
                    }
                }
            }

            this.powerComboBox.Items.Clear();
            foreach (string voltage in this.powerRatings)
            {
                this.powerComboBox.Items.Add(voltage);
            }
            string finalMatched;
            // Priority: the remembered power and size together, then the previous selection, then
            // no selection.
            if (selectedPower != "" && HasMatchedPowerOptions(selectedPower, selectedDriveSize, out finalMatched))
            {
                this.powerComboBox.SelectedItem = finalMatched;
            }
            else if (this.powerRatings.Contains(powerSelectStr))
            {
                this.powerComboBox.SelectedValue = powerSelectStr;
            }
            else
            {
                this.powerComboBox.SelectedIndex = -1;
            }
        }
        #endregion

        #region Generate String For Dialog

        /// <summary>
        /// For 400 and phase 3 this gives "400V 3" followed by the phase title; a phase of 0 gives
        /// just "400V".
        /// </summary>
        string GetVoltageComboTotalString(int voltage, int inputPhase)
        {
            if(inputPhase == 0)
            {
                return(""+ voltage + "V");
            }
            return("" + voltage + "V " + inputPhase +drivePhaseTitle);
        }

        /// <summary>
        /// Returns the first display string whose mapped voltage and phase both match, in
        /// dictionary key order.
        /// </summary>
        private bool HasMatchedOptions(int volt, int inputPhase, out string outOption)
        {
            outOption = "";
            foreach (string option in voltagesMap.Keys)
            {
                if (voltagesMap[option] == volt && inputPhasesMap[option] == inputPhase)
                {
                    outOption = option;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every code for one at the same voltage and phase with equal power text but a
        /// different size. If one exists, the size is shown so the two entries differ. Otherwise a
        /// size of 0 is passed, which drops the suffix. For example, 7.5 at sizes 2 and 3 gives two
        /// entries ending in (title 2) and (title 3), while a unique 5.5 shows only power and unit.
        /// </summary>
        string GetPowerComboValidString(string power, int size, int volt, int inputPhase, driveCodeType[] driveCode)
        {
            foreach (driveCodeType element in driveCode)
            {
                int elementInputPhase = (DriveSupport.DriveSupport.ParseHexValue(element.code) & 0x40) == 0x40 ? 1 : 3;
                if (this.PowerUnits == PowerType.KW)
                {
                    if (element.voltage_kW == volt && elementInputPhase == inputPhase && decimal.Parse(element.power_kW, new CultureInfo("en-US").NumberFormat).ToString() == power && size != element.size)
                    {
                        return GetPowerComboTotalString(power, size);
                    }
                }
                else if (this.PowerUnits == PowerType.HP)
                {
                    if (element.voltage_HP == volt && elementInputPhase == inputPhase && decimal.Parse(element.power_HP, new CultureInfo("en-US").NumberFormat).ToString() == power && element.size != size)
                    {
                        return GetPowerComboTotalString(power, size);
                    }
                }
                else
                {
                    throw new Exception("Invalid drive units");
                }
            }

            // No conflicting size was found, so 0 asks for the plain power and unit form.
            return GetPowerComboTotalString(power, 0);
        }

        /// <summary>
        /// Builds the power text, a space and the unit string for the current units, then the size
        /// title and number in brackets when size is nonzero.
        /// </summary>
        string GetPowerComboTotalString(string power, int size)
        {
            if (size == 0)
            {
                return (power + " " + (this.PowerUnits == PowerType.KW ? Strings.newDrivePowerUnitKw : Strings.newDrivePowerUnitHp));
            }
            return power + " " + (this.PowerUnits == PowerType.KW ? Strings.newDrivePowerUnitKw : Strings.newDrivePowerUnitHp)
                + " (" + driveSizeTitle + " " + size + ")";
        }

        /// <summary>
        /// Power is compared as formatted text, so it matches only because powersMap values and the
        /// remembered power are both built with the same en-US parse and current-culture format.
        /// </summary>
        private bool HasMatchedPowerOptions(string power, int size, out string outOption)
        {
            outOption = "";
            foreach (string option in powersMap.Keys)
            {
                if (powersMap[option] == power && sizesMap[option] == size)
                {
                    outOption = option;
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region IU generator

        /// <summary>
        ///     Handle the OK button being clicked.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Gathers every definition for the selected type and version; the loop that follows
            // keeps the one with the highest file version, and the first found on a tie.
            List<DriveDefinition> selectedDefinitions = new List<DriveDefinition>();

            CultureInfo usMatchStyle = new CultureInfo("en-US");
            foreach (DriveDefinition definition in this.availableDrives)
            {
                if (definition.driveID == this.typeComboBox.SelectedValue.ToString() && definition.firmwareVersion == Convert.ToDecimal(this.versionComboBox.SelectedValue))
                {
                    selectedDefinitions.Add(definition);
                }
            }

            foreach (DriveDefinition definition in selectedDefinitions)
            {
                if (this.Definition == null)
                {
                    this.Definition = definition;
                }
                else if (this.Definition.fileVersion < definition.fileVersion)
                {
                    this.Definition = definition;
                }
            }

            // Looks for the code whose voltage, power text, phase and size all equal those mapped
            // from the two selected display strings. These lookups need both combo boxes to have a
            // selection, which the OK button's enabled state follows.
            foreach (driveCodeType driveCode in this.Definition.paramSet[0].driveCode)
            {
                // Same phase rule as elsewhere in arithmetic form: with bit 0x40 set, (0x40 >> 5)
                // is 2 and 3 - 2 gives 1; with it clear, 3 - 0 gives 3.
                int inputPhase = 3 - ((DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) >> 5);
                if (this.PowerUnits == PowerType.KW)
                {
                    if (driveCode.voltage_kW == this.voltagesMap[(string)this.voltageComboBox.SelectedValue])
                    {
                        if (decimal.Parse(driveCode.power_kW, usMatchStyle.NumberFormat).ToString() == powersMap[(string)this.powerComboBox.SelectedValue] && inputPhase == inputPhasesMap[(string)this.voltageComboBox.SelectedValue] && driveCode.size == sizesMap[(string)this.powerComboBox.SelectedValue])
                        {
                            this.Code = driveCode.code;
                            this.SubCode = driveCode.subCode;
                            this.DialogResult = true;

                            // The saved type, code, sub code, unit and version are what
                            // LoadSavedProperties reads back to preselect this drive next time;
                            // the unit is saved as 0 for kW.
                            Settings.Default.NewDriveType = this.typeComboBox.SelectedValue.ToString();
                            Settings.Default.NewDriveCode = this.Code;
                            Settings.Default.NewDriveSubCode = this.SubCode;
                            Settings.Default.NewDriveUnit = 0;
                            Settings.Default.NewDriveVersion = this.Definition.firmwareVersion;

                            Settings.Default.Save();

                            this.Close();
                            return;
                        }
                    }
                }
                else if (this.PowerUnits == PowerType.HP)
                {
                    if (driveCode.voltage_HP == this.voltagesMap[(string)this.voltageComboBox.SelectedValue])
                    {
                        if ((decimal.Parse(driveCode.power_HP, usMatchStyle.NumberFormat)).ToString() == powersMap[(string)this.powerComboBox.SelectedValue] && inputPhase == inputPhasesMap[(string)this.voltageComboBox.SelectedValue] && driveCode.size == sizesMap[(string)this.powerComboBox.SelectedValue])
                        {
                            this.Code = driveCode.code;
                            this.SubCode = driveCode.subCode;
                            this.DialogResult = true;

                            Settings.Default.NewDriveType = this.typeComboBox.SelectedValue.ToString();
                            Settings.Default.NewDriveCode = this.Code;
                            Settings.Default.NewDriveSubCode = this.SubCode;
                            // 1 records HP, matching the check in LoadSavedProperties.
                            Settings.Default.NewDriveUnit = 1;
                            Settings.Default.NewDriveVersion = this.Definition.firmwareVersion;

                            Settings.Default.Save();

                            this.Close();
                            return;
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid drive units");
                }
            }

            // No code matched the selection, so the results are cleared, an error is shown and the
            // dialog stays open.
            this.Code = null;
            this.SubCode = 0;
            MainWindow.ShowErrorMessage(Strings.newDriveNotAvailableText, Strings.newDriveNotAvailableCaption);
        }
        #endregion

        #region IU Selections

        /// <summary>
        ///     Check whether the current selection in the dialog is valid.
        /// </summary>
        bool IsValidSelection()
        {
            // Only voltage and power are checked; type and version always have a selection once
            // their lists are filled.
            return (this.voltageComboBox.SelectedValue != null
                && this.powerComboBox.SelectedValue != null);
        }

        /// <summary>
        ///     Handle the KW Radio Button being checked.
        /// </summary>
        private void OnkwRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Switching units rebuilds the voltage and power lists from the kW fields; the
            // recorded unit then decides the units of the next dialog opened for a new drive.
            this.PowerUnits = PowerType.KW;
            this.PopulateVoltageList();
            this.PopulatePowerList();
            this.okButton.IsEnabled = this.IsValidSelection();
            selectedUnit = 0;
        }

        /// <summary>
        ///     Handle the HP Radio Button being checked.
        /// </summary>
        private void OnhpRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Same as the kW handler but with the HP voltage and power fields, recorded as unit 1.
            this.PowerUnits = PowerType.HP;
            this.PopulateVoltageList();
            this.PopulatePowerList();
            this.okButton.IsEnabled = this.IsValidSelection();
            selectedUnit = 1;
        }
        /// <summary>
        /// A change of version can change the matching definition, so the voltage and power lists
        /// are rebuilt and the new version is remembered.
        /// </summary>
        private void OnVersionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            if (this.versionComboBox.SelectedValue != null)
            {
                this.PopulateVoltageList();
                this.PopulatePowerList();
                this.okButton.IsEnabled = this.IsValidSelection();

                if (this.versionComboBox.SelectedItem != null)
                {
                    selectedVersion = Convert.ToDecimal(this.versionComboBox.SelectedItem);
                }
            }
        }

        private void OnTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Resetting the remembered version makes the version step pick the newest version of
            // the new type.
            selectedVersion = new decimal();
            this.PopulateVersionList();
            this.PopulateVoltageList();
            this.voltageComboBox.IsEnabled = true;
            // The power box is usable only while a voltage is selected.
            this.powerComboBox.IsEnabled = this.voltageComboBox.SelectedIndex >= 0;
            this.okButton.IsEnabled = this.IsValidSelection();

            if (this.typeComboBox.SelectedItem != null)
            {
                selectedDriveType = (string)this.typeComboBox.SelectedItem;
            }
        }

        /// <summary>
        ///     Handle the voltage combo box selection changing.
        /// </summary>
        private void OnVoltageComboBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // The power list depends on the selected voltage and phase, so it is rebuilt before
            // the new values are remembered.
            this.PopulatePowerList();
            this.powerComboBox.IsEnabled = this.voltageComboBox.SelectedIndex >= 0;
            this.okButton.IsEnabled = this.IsValidSelection();

            if (this.voltageComboBox.SelectedItem != null)
            {
                // Both voltage and phase are remembered, since one voltage can appear with either
                // phase count.
                selectedVoltage = voltagesMap[(string)this.voltageComboBox.SelectedItem];
                selectedInputPhase = inputPhasesMap[(string)this.voltageComboBox.SelectedItem];
            }
        }

        /// <summary>
        ///     Handle the selected power rating changing.
        /// </summary>
        private void OnPowerComboBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // OK follows the selection even when the power is cleared; the remembered power and
            // size are kept in that case.
            this.okButton.IsEnabled = this.IsValidSelection();
            if (this.powerComboBox.SelectedItem == null)
            {
                return;
            }

            // Power text and size together identify the entry, so both are remembered for
            // reselection.
            selectedPower = powersMap[(string)this.powerComboBox.SelectedItem];
            selectedDriveSize = sizesMap[(string)this.powerComboBox.SelectedItem];
        }
        private void LoadSavedProperties()
        {
            CultureInfo usMatchStyle = new CultureInfo("en-US");

            // Each early return below leaves the remaining static fields unchanged. With no saved
            // type nothing is restored, and with no saved code or unit only the type and version
            // are.
            if (string.IsNullOrEmpty(Settings.Default.NewDriveType))
            {
                return;
            }

            selectedDriveType = Settings.Default.NewDriveType;
            selectedVersion = Settings.Default.NewDriveVersion;
            if (string.IsNullOrEmpty(Settings.Default.NewDriveCode))
            {
                return;
            }

            if (Settings.Default.NewDriveUnit == -1)
            {
                return;
            }

            string code = Settings.Default.NewDriveCode;
            int tempSubCode = Settings.Default.NewDriveSubCode;
            int drivePowerUnit = Settings.Default.NewDriveUnit;
            // Only definitions with the saved type and version are searched, for the code and sub
            // code pair that was saved.
            foreach (DriveDefinition definition in this.availableDrives)
            {
                if (definition.driveID != selectedDriveType)
                {
                    continue;
                }

                if (definition.firmwareVersion != selectedVersion)
                {
                    continue;
                }

                bool exitFlag = false;
                foreach (driveCodeType driveCode in definition.paramSet[0].driveCode)
                {
                    if (driveCode.code == code
                        && driveCode.subCode == tempSubCode)
                    {
                        if (drivePowerUnit == 0)
                        {
                            // Fills voltage, power, size and phase in the saved units, with the
                            // phase taken from bit 0x40 of the code, and sets the remembered unit
                            // the constructor reads; the first matching code ends the search.
                            selectedInputPhase = 3 - ((DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) >> 5);
                            selectedVoltage = driveCode.voltage_kW;
                            selectedPower = decimal.Parse(driveCode.power_kW, usMatchStyle.NumberFormat).ToString();
                            selectedDriveSize = driveCode.size;
                            selectedUnit = 0;
                            exitFlag = true;
                            break;
                        }

                        if (drivePowerUnit == 1)
                        {
                            selectedVoltage = driveCode.voltage_HP;
                            selectedPower = decimal.Parse(driveCode.power_HP, usMatchStyle.NumberFormat).ToString();
                            selectedDriveSize = driveCode.size;
                            selectedInputPhase = 3 - ((DriveSupport.DriveSupport.ParseHexValue(driveCode.code) & 0x40) >> 5);
                            selectedUnit = 1;
                            exitFlag = true;
                            break;
                        }
                    }
                }

                // Once a match is found the outer loop stops too; with no match the type and
                // version stay restored and the other fields keep their earlier values.
                if (exitFlag)
                {
                    return;
                }
            }
        }
        #endregion
    }
}
