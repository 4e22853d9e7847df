/*
 * Drives the scope panel by binding four channel controls, the main scope, the mini scope and the
 * logging controller of the selected drive, and by wiring the shared main-window menu items,
 * toolbar buttons and status bar to its handlers. The ScopeViews setter is the hub: drive
 * selection, data-file loads, settings-file loads, replication after a scan and trigger reads from
 * a drive usually end by assigning a drive's ScopeViews, which rebinds channels, colours and
 * offsets and resubscribes view events. Captures and settings are saved as text whose fields are
 * split by ';' and '&', while exports write lines separated by the culture's list separator. The
 * menu, button and drop handlers return early unless Activate has run more recently than
 * Deactivate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using Microsoft.Win32;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.Parameters;
using Elrivia.Utilities;
using DriveSupport;

namespace Elrivia.Scope
{
    /// <summary>
    /// This user control is the root of the panel that implements the scope tool.
    /// </summary>
    public partial class ScopeToolControl : UserControl
    {
        /// <summary>
        /// Raised with the current SourceFileName after a successful file load or a drive change,
        /// so a listener can show which file the traces came from; the value it carries is empty
        /// when no scope drive exists or the system is online.
        /// </summary>
        public delegate void SourceFileNameChangedEventHandler(string name);
        public event SourceFileNameChangedEventHandler SourceFileNameChanged;

        /// <summary>
        /// Separators of the saved text formats: ';' splits fields inside a channel entry and ends
        /// each data row, while '&amp;' ends each channel entry and splits values inside a data
        /// row. The load methods split on the same characters, so changing either one stops
        /// existing files from being read back.
        /// </summary>
        const char ScopeInternalDividor = ';';
        const char ScopeChannelDividor = '&';
        const int printMargin = 50;
        /// <summary>
        /// Height kept free for the title line on a printed page; CreatePrintablePage shrinks the
        /// scope canvas by this amount and, when rotating, places the title half of it past the
        /// canvas.
        /// </summary>
        const int PrintTitleHeight = 25;

        const int MiniScopeIndex = 0;

        /// <summary>
        /// Rebinds the panel to a drive's views. Handlers on the previous views are removed first
        /// so that only the new views raise events into this control. Channel colours come from
        /// channelColours, and channelOffsets are copied into the channel views unless
        /// DisableChannelOffsetUpdate is set, which the load paths do while they assign views so
        /// the setter does not overwrite the views' offsets.
        /// </summary>
        public ScopeViews ScopeViews
        {
            set
            {
                if (scopeViews != null)
                {
                    scopeViews.ScopeView.CursorMoved -= this.OnScopeCursorMoved;
                    scopeViews.MiniScopeView.SelectedTimeRangeChanged -= this.OnSelectedTimeRangeChanged;
                    scopeViews.LoggingControllerView.LoggedDataTableCreated -= this.OnLoggedDataTableCreated;
                    scopeViews.LoggingControllerView.ChannelValuesChanged -= this.OnChannelValuesChanged;

                    scopeViews.LoggingControllerView.StateChanged -= this.OnLoggingStateChanged;
                    scopeViews.ScopeView.HasValidDataChanged -= this.OnScopeChannelDataChanged;
                }

                scopeViews = value;
                int index = 0;
                foreach (ChannelControl ctrl in channelControls)
                {
                    // Example: with protocol "E3", controls 0 and 1 may select any loggable item
                    // while controls 2 and 3 get IOVariablesOnly = true; the same happens when the
                    // views set IsScopeLastTwoChannelsLimitedToIo.
                    if (index >= 2 && (scopeViews.DriveCommsProtocol == "E3" || scopeViews.IsScopeLastTwoChannelsLimitedToIo))
                        ctrl.IOVariablesOnly = true;
                    else
                        ctrl.IOVariablesOnly = false;

                    ctrl.LoggableItemList = scopeViews.LoggableItemList;
                    index++;
                }

                // Main-scope channels are bound up to that view's ChannelCount, while the
                // mini-scope loop below runs over all four colours, so the mini view has to expose
                // four channels for GetChannel to succeed.
                for (int i = 0; i < scopeViews.ScopeView.ChannelCount; ++i)
                {
                    channelControls[i].ScopeChannelView = scopeViews.ScopeView.GetChannel(i);
                    scopeViews.ScopeView.GetChannel(i).Colour = channelColours[i];
                    if(!DisableChannelOffsetUpdate) scopeViews.ScopeView.GetChannel(i).ChannelOffset = channelOffsets[i];
                }
                for (int i = 0; i < channelColours.Count; ++i)
                {
                    channelControls[i].MiniScopeChannelView = scopeViews.MiniScopeView.GetChannel(i);
                    scopeViews.MiniScopeView.GetChannel(i).Colour = channelColours[i];
                    if (!DisableChannelOffsetUpdate) scopeViews.MiniScopeView.GetChannel(i).ChannelOffset = channelOffsets[i];
                }

                loggingControl.LoggingTripCodeList = scopeViews.LoggingTripCodeList;
                scopeDisplayControl.ScopeView = scopeViews.ScopeView;
                loggingControl.ScopeView = scopeViews.ScopeView;

                // Lets OnScopeDisplayInitialFinished open a file that was requested before the
                // display finished its first layout.
                scopeDisplayControl.InitialFinishedChanged += this.OnScopeDisplayInitialFinished;

                miniScopeControl.ScopeView = scopeViews.MiniScopeView;
                loggingControl.MiniScopeView = scopeViews.MiniScopeView;
                loggingControl.LoggingControllerView = scopeViews.LoggingControllerView;

                scopeViews.ScopeView.CursorMoved += this.OnScopeCursorMoved;
                scopeViews.ScopeView.HasValidDataChanged += this.OnScopeChannelDataChanged;
                scopeViews.MiniScopeView.SelectedTimeRangeChanged += this.OnSelectedTimeRangeChanged;
                scopeViews.MiniScopeView.CursorsMovingChanged += this.OnMiniCursorMovingChanged;
                scopeViews.LoggingControllerView.LoggedDataTableCreated += this.OnLoggedDataTableCreated;
                scopeViews.LoggingControllerView.ChannelValuesChanged += this.OnChannelValuesChanged;
                scopeViews.LoggingControllerView.StateChanged += this.OnLoggingStateChanged;

                // A change of Ext 24V mode on the selected drive reloads it through
                // LoadSelectedDriveData, which disables the panel with a message while that mode
                // is on.
                if (driveSystem.SelectedDrive != null)
                    driveSystem.SelectedDrive.DriveEx24VModeChanged += this.OnEx24ModeChanged;
            }
        }

        /// <summary>
        /// Column separator for exports; the constructor replaces it with the current culture's
        /// list separator, so a culture that writes decimal commas gets a different separator and
        /// values such as 1,5 stay in one column.
        /// </summary>
        private string scopeExportDividor = ",";

        /// <summary>
        /// File name of the loaded capture: while offline the selected scope drive's file name
        /// without its folder, and empty when online or when no scope drive is selected. The setter
        /// stores the full path on SelectedScopeDrive and therefore needs one to be selected.
        /// </summary>
        public string SourceFileName
        {
            get 
            {
                if (driveSystem.SelectedScopeDrive == null)
                    return "";
                else if (!driveSystem.IsOnline)
                    return Path.GetFileName(driveSystem.SelectedScopeDrive.ScopeFileName);
                else return "";
             }
            set
            {
                driveSystem.SelectedScopeDrive.ScopeFileName = value;
            }
        }

        /// <summary>
        /// Set together with InitialiseFilePath when a scope file is to be opened once the display
        /// is ready; OnScopeDisplayInitialFinished clears it before calling Initialise, so each
        /// request opens the file at most once.
        /// </summary>
        public bool InitialiseRequest
        {
            get;
            set;
        }

        public string InitialiseFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// While true, the ScopeViews setter and OnChannelDefinitionChanged do not copy
        /// channelOffsets into the channel views. The load methods set it for their duration and
        /// clear it on each of their exit paths.
        /// </summary>
        public bool DisableChannelOffsetUpdate
        {
            get;
            set;
        }
        /// <summary>
        /// When true, selecting an online drive skips reading its trigger settings in
        /// OnSelectedDriveChanged.
        /// </summary>
        public bool DisableReadFromDrive
        {
            get;
            set;
        }

        /// <summary>
        /// Shared progress feedback; OnLoggingStateChanged dereferences it on every change to Idle
        /// or PauseWaitingTrigger and on UploadingData, so it has to be assigned before logging
        /// state changes reach this control.
        /// </summary>
        public static DriveSupport.IProgressFeedback ProgressIndicator
        {
            get;
            set;
        }

        /// <summary>
        /// Arms a one-shot use of triggerLevel: the next definition change of channel 0 hands
        /// triggerLevel to the logging control instead of 0, and that change clears the flag again.
        /// </summary>
        public bool NewTriggerLevel
        {
            set
            {
                newTriggerLevel = value;
            }
        }
        /// <summary>
        /// Level used by that one-shot update; the file, settings, copy and drive load paths also
        /// overwrite it.
        /// </summary>
        public double SetTriggerLevel
        {
            set
            {
                triggerLevel =value;
            }
        }

        #region XML Settings

        /// <summary>
        /// Serialises each main-scope channel that has an item as
        /// Name;Address;SpeedInRPM;DisplayPercent followed by '&amp;', with spaces in the name
        /// turned into underscores. Channels without an item are skipped, so entries are packed:
        /// items on channels 1 and 3 alone load back into slots 0 and 1.
        /// </summary>
        private string RegisterNames
        {
            get
            {
                string Channels = "";
                foreach (ScopeChannelView var in scopeViews.ScopeView.Channels)
                {
                    if (var.ItemDefinition != null)
                    {
                        // Example: an item named "Motor Speed" at address 12 shown in RPM without
                        // percent gives "Motor_Speed;12;True;False&".
                        Channels += var.ItemDefinition.Name.Replace(' ', '_') + ScopeInternalDividor + var.ItemDefinition.Address.ToString() + ScopeInternalDividor
                            + var.ItemDefinition.SpeedInRPM.ToString() + ScopeInternalDividor + var.ItemDefinition.DisplayPercent.ToString() + ScopeChannelDividor;
                    }
                }
                return Channels;
            }
        }
        /// <summary>
        /// For each channel that has an item: scale text and offset text, each cut at the first
        /// space so anything after the number is dropped, then the hide-trace and auto-scale check
        /// states, written as scale;offset;hide;auto&amp;. The load methods read the same four
        /// positions back.
        /// </summary>
        private string ChannelAllProperties
        {
            get
            {
                string channelProperties = "";

                foreach (ChannelControl ctrl in channelControls)
                {
                    if (ctrl.ScopeChannelView.ItemDefinition != null)
                    {
                        // Example: scale text "2 V" with offset "1.5 V", trace shown and
                        // auto-scaled, gives "2;1.5;False;True&".
                        channelProperties += ctrl.scaleStepperControl.valueTextBox.Text.Split(' ')[0] + ScopeInternalDividor;
                        channelProperties += ctrl.offsetStepperControl.valueTextBox.Text.Split(' ')[0] + ScopeInternalDividor;
                        channelProperties += ctrl.hideTraceCheckBox.IsChecked.ToString() + ScopeInternalDividor;
                        channelProperties += ctrl.autoScaleCheckBox.IsChecked.ToString() + ScopeChannelDividor;
                    }
                }
                return channelProperties;
            }
        }
        /// <summary>
        /// Ten ';' separated fields stored in a data file, in this order: mode, event, input line,
        /// edge, interval, level, pre-trigger percentage, auto time scale, manual time scale, trip
        /// code. SetScopePropertiesFromFile reads them by these positions and treats the trip code
        /// at index 9 as optional.
        /// </summary>
        private string LoggingControlSettings
        {
            get
            {
                string Settings = "";

                Settings += scopeViews.LoggingControllerView.TriggerMode.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.TriggerEvent.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.DigitalInputLine.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.Edge.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.Interval.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.TriggerLevel.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.PreTriggerPercentage.ToString() + ScopeInternalDividor;
                Settings += scopeViews.MiniScopeView.IsAutoTimeScale.ToString() + ScopeInternalDividor;
                Settings += scopeViews.MiniScopeView.ManualTimeScale.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.TripCode.ToString();

                return Settings;
            }
        }
        /// <summary>
        /// Settings-file variant with the same first nine fields, then log-to-file flag, log
        /// interval and log file size at indices 9 to 11 and the trip code at index 12, which
        /// SetScopeSettingsFromFile reads without a length check.
        /// </summary>
        private string ScopeSettings
        {
            get
            {
                string Settings = "";

                Settings += scopeViews.LoggingControllerView.TriggerMode.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.TriggerEvent.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.DigitalInputLine.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.Edge.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.Interval.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.TriggerLevel.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.PreTriggerPercentage.ToString() + ScopeInternalDividor;
                Settings += scopeViews.MiniScopeView.IsAutoTimeScale.ToString() + ScopeInternalDividor;
                Settings += scopeViews.MiniScopeView.ManualTimeScale.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.LogToFileEnabled.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.LogInterval.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.LogFileSize.ToString() + ScopeInternalDividor;
                Settings += scopeViews.LoggingControllerView.TripCode.ToString();

                return Settings;
            }
        }

        /// <summary>
        /// Serialises the current table: every item of a row is cast to double and joined with
        /// '&amp;', and each row ends with ';'. It is empty when there is no table or no rows,
        /// which OnSaveClick treats as nothing to save. Numbers use the current culture;
        /// ConvertToDoubleVal on load accepts both '.' and ',' decimals.
        /// </summary>
        private string DataToString
        {
            get
            {
                string DataStr = "";
                if (scopeViews.ScopeView.CurrentTable == null)
                    return DataStr;

                foreach (DataRow sig in scopeViews.ScopeView.CurrentTable.Data.Rows)
                {
                    for (int j = 0; j < sig.ItemArray.Length; j++)
                    {
                        // Example: a row [1.5, 10, 2, 10] becomes "1.5&10&2&10&", and the next two
                        // steps turn it into "1.5&10&2&10;".
                        DataStr += ((double)sig.ItemArray[j]).ToString() + ScopeChannelDividor;
                    }
                    DataStr = DataStr.Remove(DataStr.Length - 1);
                    DataStr += ScopeInternalDividor;
                }
                return DataStr;
            }
        }
        /// <summary>
        /// Builds the export body, one line per row: a time column followed by the values in every
        /// even-indexed column of the row, joined by the culture list separator. Column 1 supplies
        /// the time counter for non-single-shot captures.
        /// </summary>
        private string ExportDataToString
        {
            get
            {
                string dataString = "";

                if (scopeViews.ScopeView.CurrentTable == null)
                    return dataString;
                double oldTime = -1;
                double totalTime = 0;
                int singleShotTime = 0;

                foreach (DataRow signal in scopeViews.ScopeView.CurrentTable.Data.Rows)
                {
                    // Single-shot rows are evenly spaced, so time is Interval times the row number
                    // with three decimals; an interval of 0.5 gives 0.000, 0.500, 1.000 and so on.
                    if (scopeViews.LoggingController.TriggerMode == LoggingTriggerModes.SingleShot)
                    {
                        // add time before value
                        dataString += (scopeViews.LoggingController.Interval * singleShotTime).ToString("F3") + scopeExportDividor;
                        singleShotTime++;
                    }
                    else
                    {
                        double time = (double)signal.ItemArray[1];
                        // The first row is time 0.00; later rows add the difference of the counter
                        // in column 1 to totalTime and print it divided by 1000 with two decimals.
                        if (oldTime == -1)
                            dataString += (totalTime / 1000).ToString("F2") + scopeExportDividor;
                        else if (time >= oldTime)
                        {
                            totalTime += time - oldTime;
                            // add time before value
                            dataString += (totalTime / 1000).ToString("F2") + scopeExportDividor;
                        }
                        else if (time < oldTime)
                        {
                            // A smaller counter than before is taken as a wrap of a 16-bit
                            // counter: with oldTime 65530 and time 20 the step is 20 + 65536 -
                            // 65530 = 26.
                            totalTime += time + 65536 - oldTime;
                            // add time before value
                            dataString += (totalTime / 1000).ToString("F2") + scopeExportDividor;
                        }

                        oldTime = time;
                    }

                    // Only even-indexed columns are written, so a row of eight columns exports
                    // four values after its time.
                    for (int j = 0; j < signal.ItemArray.Length; j += 2)
                    {
                        dataString += ((double)signal.ItemArray[j]).ToString() + scopeExportDividor;
                    }
                    dataString = dataString.Remove(dataString.Length - 1);
                    dataString += System.Environment.NewLine;
                }

                return dataString;
            }
        }
        /// <summary>
        /// Header line: the localised time title, then the name of each channel that has an item
        /// with spaces replaced by underscores, each followed by the separator.
        /// </summary>
        private string ExportRegisterNames
        {
            get
            {
                string names = Strings.scopeExportTimeTitle + scopeExportDividor;
                foreach (ScopeChannelView var in scopeViews.ScopeView.Channels)
                {
                    if (var.ItemDefinition != null)
                    {
                        names += var.ItemDefinition.Name.Replace(' ', '_') + scopeExportDividor;
                    }
                }
                return names;
            }
        }
        /// <summary>
        /// Readable trigger summary for the second export line. Continuous mode writes only the
        /// mode label and mode name; other modes write parenthesised groups for mode, event, slope,
        /// sampling interval, level and pre-trigger, using the logging control's label texts and
        /// the text shown in its boxes.
        /// </summary>
        private string ExportLoggingControlSettings
        {
            get
            {
                string Settings = "";

                if (scopeViews.LoggingControllerView.TriggerMode == LoggingTriggerModes.Continuous)
                {
                    Settings += loggingControl.triggerModeLabel.Content?.ToString() + " " + scopeViews.LoggingControllerView.TriggerMode.ToString();
                }
                else
                {
                    Settings += "(" + loggingControl.triggerModeLabel.Content?.ToString() + " " + scopeViews.LoggingControllerView.TriggerMode.ToString() + ")(";
                    if (scopeViews.LoggingControllerView.TriggerEvent == LoggingTriggerEvents.DigitalInput)
                        Settings += loggingControl.triggerEventLabel.Content?.ToString() + " " + scopeViews.LoggingControllerView.TriggerEvent.ToString() + " " + (scopeViews.LoggingControllerView.DigitalInputLine + 1).ToString()+ ")(";
                    else if (scopeViews.LoggingControllerView.TriggerEvent == LoggingTriggerEvents.Trip)
                        Settings += loggingControl.triggerEventLabel.Content?.ToString() + " " + scopeViews.LoggingControllerView.TriggerEvent.ToString() + " " + scopeViews.LoggingControllerView.TripCode.ToString() + ")(";
                    else
                        Settings += loggingControl.triggerEventLabel.Content?.ToString() + " " + scopeViews.LoggingControllerView.TriggerEvent.ToString() + ")(";
                    Settings += loggingControl.triggerSlopeLabel.Content?.ToString() + " " + scopeViews.LoggingControllerView.Edge.ToString() + ")(";
                    Settings += loggingControl.samplingIntervalLabel.Content?.ToString() + " " + (string)loggingControl.samplingIntervalEventComboBox.SelectedItem + ")(";
                    Settings += loggingControl.triggerLevelLabel.Content?.ToString() + " " + loggingControl.triggerLevelStepperControl.valueTextBox.Text + ")(";
                    Settings += loggingControl.preTriggerLabel.Content?.ToString() + " " + loggingControl.preTriggerStepperControl.valueTextBox.Text + ")";

                }
                
                return Settings;
            }
        }
        #endregion

        /// <summary>
        /// Parallel per-channel lists indexed 0 to 3: trace colour, channel control and the offset
        /// handed to the views. The constructor adds four entries to each, and the rest of the
        /// class indexes them by channel number.
        /// </summary>
        private List<Color> channelColours = new List<Color>();
        private List<ChannelControl> channelControls = new List<ChannelControl>();
        private List<double> channelOffsets = new List<double>();
 
        /// <summary>
        /// True from Activate until Deactivate; the menu, button, background and drop handlers do
        /// nothing while it is false.
        /// </summary>
        private bool isActive;
        
        private ScopeViews scopeViews;
        
        /// <summary>
        /// triggerLevel holds the level last taken from a data file, settings file, copied setting
        /// or drive; newTriggerLevel arms its one-shot transfer in OnChannelDefinitionChanged.
        /// </summary>
        private double triggerLevel;
        private bool newTriggerLevel;

        // Controls

        private readonly ToolBar toolBar;

        /// <summary>
        /// Shared main-window controls fetched in the constructor; Activate and Deactivate show or
        /// collapse them, and Activate, OnStateChanged and OnLoggingStateChanged set which ones are
        /// enabled.
        /// </summary>
        private readonly MenuItem loadDataMenuItem;
        private readonly MenuItem saveDataMenuItem;
        private readonly MenuItem loadConfigMenuItem;
        private readonly MenuItem saveConfigMenuItem;
        private readonly MenuItem exportDataMenuItem;
        private readonly MenuItem firmwareUpgradeMenuItem;
        private readonly MenuItem OptistickFirmwareUpgradeMenuItem;
        private readonly MenuItem EthernetFirmwareUpgradeMenuItem;
        private readonly MenuItem firmwareP2toPMMenuItem;
        private readonly MenuItem firmwarePMtoP2MenuItem;
        private readonly MenuItem firmwareP2toSolarMenuItem;
        private readonly MenuItem firmwareSolartoP2MenuItem;
        private readonly MenuItem languageChangeMenuItem;
        private readonly MenuItem printMenuItem;

        private readonly Separator separator2;
        private readonly Separator separator3;
        private readonly Button loadButton;
        private readonly Button saveButton;
        private readonly Button printButton;
        private readonly Button sampleOnButton;
        private readonly Button sampleOffButton;
        private readonly Button readDataButton;
        private readonly Button loadSettingButton;
        private readonly Button saveSettingButton;
        private readonly ComboBox backgroundColorComboBox;

        /// <summary>
        /// dummyDrive is the selected scope drive flagged DummyDrive that SaveDummyScopeSetting
        /// captured on going online, kept only if it had a channel set; ReplicateScopeSetting
        /// copies from it once a scan finishes.
        /// </summary>
        private readonly DriveSystemView driveSystem;
        private DriveView dummyDrive = null;

        /// <summary>
        /// Status-bar controls of the main window, updated from logging state changes and
        /// comms-loss events.
        /// </summary>
        private readonly LedControl commsLedControl;
        private readonly TextBlock commsTextBlock;
        private readonly TextBlock statusTextBlock;
        private readonly TextBlock progressTextBlock;

        
        #region Construction

        /// <summary>
        /// Takes the shared toolbar, menu items, buttons and status-bar controls from the main
        /// window, subscribes to them and to drive-system events, and fills the per-channel lists.
        /// Without a MainWindow it returns straight after InitializeComponent and leaves those
        /// fields null. It ends with Deactivate, so the scope controls stay hidden until Activate.
        /// </summary>
        public ScopeToolControl(DriveSystemView driveSystem)
        {
            InitializeComponent();

            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow == null) return;

            try
            {
                // Any failure reading the culture's list separator is ignored and keeps the ','
                // default.
                scopeExportDividor = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            }
            catch
            {
            }

            toolBar = mainWindow.scopeToolBar;

            this.driveSystem = driveSystem;
            // 这个用于Scope的时候让最新的trigger level覆盖原来的0
            triggerLevel = 0;

            driveSystem.SelectedDriveChanged -= this.OnSelectedDriveChanged;

            loadDataMenuItem = mainWindow.scopeLoadDataMenuItem;
            saveDataMenuItem = mainWindow.scopeSaveDataMenuItem;
            loadConfigMenuItem = mainWindow.scopeLoadConfigMenuItem;
            saveConfigMenuItem = mainWindow.scopeSaveConfigMenuItem;
            exportDataMenuItem = mainWindow.scopeExportDataMenuItem;
            firmwareUpgradeMenuItem = mainWindow.updateFirmwareMenuItem;
            OptistickFirmwareUpgradeMenuItem = mainWindow.optistickUpgradeMenuItem;
            EthernetFirmwareUpgradeMenuItem = mainWindow.EthernetModuleUpgradeMenuItem;
            firmwareP2toPMMenuItem = mainWindow.ChangeP2ToPmMenuItem;
            firmwarePMtoP2MenuItem = mainWindow.changePMtoP2MenuItem;
            firmwareP2toSolarMenuItem = mainWindow.changeP2toSolarMenuItem;
            firmwareSolartoP2MenuItem = mainWindow.changeSolartoP2MenuItem;
            languageChangeMenuItem = mainWindow.languageMenuItem;
            printMenuItem = mainWindow.printMenuItem;

            separator2 = mainWindow.separator2; 
            separator3 = mainWindow.separator3;            
            commsLedControl = mainWindow.commsLedControl;
            commsTextBlock = mainWindow.commsTextBlock;
            statusTextBlock = mainWindow.statusTextBlock;
            progressTextBlock = mainWindow.progressTextBlock;
           
            loadDataMenuItem.Click += this.OnLoadClick;
            saveDataMenuItem.Click += this.OnSaveClick;
            loadConfigMenuItem.Click += this.OnLoadSettingClick;
            saveConfigMenuItem.Click += this.OnSaveSettingClick;

            exportDataMenuItem.Click += this.OnExportClick;
            printMenuItem.Click += this.OnPrintClick;

            loadButton = mainWindow.scopeLoadButton;
            saveButton = mainWindow.scopeSaveButton;
            printButton = mainWindow.scopePrintButton;
            sampleOnButton = mainWindow.scopeSampleOnButton;
            sampleOffButton = mainWindow.scopeSampleOffButton;
            readDataButton = mainWindow.scopeReadDataButton;

            loadSettingButton = mainWindow.scopeLoadSettingButton;
            saveSettingButton = mainWindow.scopeSaveSettingButton;
            backgroundColorComboBox = mainWindow.scopeBackgroundColorComboBox;

            loadButton.Click += this.OnLoadClick;
            saveButton.Click += this.OnSaveClick;
            printButton.Click += this.OnPrintClick;
            sampleOnButton.Click += this.OnSampleOnClick;
            sampleOffButton.Click += this.OnSampleOffClick;
            readDataButton.Click += this.OnReadDataClick;
            
            saveSettingButton.Click += this.OnSaveSettingClick;
            loadSettingButton.Click += this.OnLoadSettingClick;

            // Index 0 is black and index 1 white; OnBackgroundColorSelectionChanged treats every
            // index other than 1 as black.
            backgroundColorComboBox.Items.Add(Strings.scopeBlackBackgroundColor);
            backgroundColorComboBox.Items.Add(Strings.scopeWhiteBackgroundColor);
            backgroundColorComboBox.SelectedIndex = 0;
            backgroundColorComboBox.SelectionChanged += this.OnBackgroundColorSelectionChanged;

            // Colours are looked up as Color resources under these keys; FindResource throws when
            // a key is absent, and the cast throws if the resource is not a Color.
            channelColours.Add((Color)FindResource("scopeChannel1Brush"));
            channelColours.Add((Color)FindResource("scopeChannel2Brush"));
            channelColours.Add((Color)FindResource("scopeChannel3Brush"));
            channelColours.Add((Color)FindResource("scopeChannel4Brush"));
            // Default offsets stagger the four traces at 0, 1, 2 and 3 until a load or replication
            // stores other values.
            channelOffsets.Add(0);
            channelOffsets.Add(1);
            channelOffsets.Add(2);
            channelOffsets.Add(3);

            channelControls.Add(channel1Control);
            channelControls.Add(channel2Control);
            channelControls.Add(channel3Control);
            channelControls.Add(channel4Control);
            
            // Each control reports item selection and expansion back to this panel; its colour is
            // set now so it matches its trace before any views are bound.
            for (int i = 0; i < channelControls.Count; ++i)
            {
                channelControls[i].InputSelectionChanged += this.OnChannelDefinitionChanged;
                channelControls[i].ExpansionStateChanged += this.OnChannelControlExpansionStateChanged;
                channelControls[i].Colour = channelColours[i];
            }

            driveSystem.SelectedDriveChanged += this.OnSelectedDriveChanged;
            driveSystem.OnlineStateChanged += this.OnStateChanged;
            driveSystem.SpeedUnitChanged += OnDriveSpeedUnitChanged;
            driveSystem.ScanningStateChanged += OnScanningStateChanged;
            driveSystem.DoubleKeyPressed += OnDriveDoubleClicked;

            // Binds views at once when the selected scope drive already has them; otherwise
            // binding waits for a drive change or a file load.
            if (driveSystem.SelectedScopeDrive?.ScopeViews != null)
                this.ScopeViews = driveSystem.SelectedScopeDrive.ScopeViews;

            Deactivate();

        }
        #endregion
        #region Activation

        /// <summary>
        /// Shows the scope's menu items and buttons and sets their enabled state for the current
        /// mode. Online: file loading is off, saving depends on the table having rows, Read Data
        /// follows SetReadDataButtonEnable and channel inputs are editable. Offline: loading is on,
        /// saving and reading are off, and UpdateChannelAndLoggingSetting decides editability. The
        /// online branch reads scopeViews, so views must be bound first.
        /// </summary>
        public void Activate()
        {
            // Set items visible

            loadDataMenuItem.Visibility = Visibility.Visible;
            saveDataMenuItem.Visibility = Visibility.Visible;
            exportDataMenuItem.Visibility = Visibility.Visible;
            saveConfigMenuItem.Visibility = Visibility.Visible;
            saveSettingButton.Visibility = Visibility.Visible;
            printMenuItem.Visibility = Visibility.Visible;

            toolBar.Visibility = Visibility.Visible;
            separator2.Visibility = Visibility.Visible;
            separator3.Visibility = Visibility.Visible;
            printButton.Visibility = Visibility.Visible;
            // The background colour selector is collapsed here even though it is enabled further
            // down.
            backgroundColorComboBox.Visibility = Visibility.Collapsed;

            sampleOffButton.Visibility = Visibility.Visible;
            sampleOnButton.Visibility = Visibility.Visible;
            readDataButton.Visibility = Visibility.Visible;
            loadConfigMenuItem.Visibility = Visibility.Visible;
            loadSettingButton.Visibility = Visibility.Visible;

            printMenuItem.IsEnabled = true;
            printButton.IsEnabled = true;
            backgroundColorComboBox.IsEnabled = true;

            // Both branches end with highlight sampling off (Sample On enabled, Sample Off
            // disabled).
            if (driveSystem.IsOnline)
            {
                // Set items enabled

                loadDataMenuItem.IsEnabled = false;
                loadButton.IsEnabled = false;

                if (scopeViews.ScopeView != null)
                {
                    saveDataMenuItem.IsEnabled = (scopeViews.ScopeView.CurrentTable != null && scopeViews.ScopeView.CurrentTable.Data.Rows.Count != 0) ? true : false;
                    saveButton.IsEnabled = saveDataMenuItem.IsEnabled;
                }

                SetReadDataButtonEnable(driveSystem.SelectedDrive);

                foreach (ChannelControl ctrl in channelControls)
                {
                    ctrl.IsInputSelectionEnabled = true;
                    ctrl.UpdateAutoScale(true);
                }
                loggingCtrlGrid.IsEnabled = true;

                scopeDisplayControl.triggerDelayArrow.IsEnabled = true;
                scopeDisplayControl.triggerOffsetArrow.IsEnabled = true;
            }
            else
            {
                // Set items enabled          

                loadDataMenuItem.IsEnabled = true;
                loadButton.IsEnabled = true;

                saveDataMenuItem.IsEnabled = false;
                saveButton.IsEnabled = false;

                readDataButton.IsEnabled = false;

                UpdateChannelAndLoggingSetting();

                foreach (ChannelControl ctrl in channelControls)
                {
                    // Offline a control may have no bound view yet, in which case auto-scale is
                    // shown as off.
                    ctrl.UpdateAutoScale(ctrl.ScopeChannelView != null ? ctrl.ScopeChannelView.IsAutoScaled : false);
                }
            }

            sampleOffButton.IsEnabled = false;
            sampleOnButton.IsEnabled = true;

            isActive = true;
        }

        /// <summary>
        /// Collapses the scope menu items, toolbar, separators, print and sampling buttons and the
        /// comms indicator, and turns the LED off. Enabled states are left as they are; Activate
        /// sets them again.
        /// </summary>
        public void Deactivate()
        {
            // Set items collapsed

            loadDataMenuItem.Visibility = Visibility.Collapsed;
            saveDataMenuItem.Visibility = Visibility.Collapsed;
            loadConfigMenuItem.Visibility = Visibility.Collapsed;
            saveConfigMenuItem.Visibility = Visibility.Collapsed;
            exportDataMenuItem.Visibility = Visibility.Collapsed;
            printMenuItem.Visibility = Visibility.Collapsed;

            toolBar.Visibility = Visibility.Collapsed;
            separator2.Visibility = Visibility.Collapsed;
            separator3.Visibility = Visibility.Collapsed;
            printButton.Visibility = Visibility.Collapsed;
            backgroundColorComboBox.Visibility = Visibility.Collapsed;

            sampleOffButton.Visibility = Visibility.Collapsed;
            sampleOnButton.Visibility = Visibility.Collapsed;
            readDataButton.Visibility = Visibility.Collapsed;

            commsTextBlock.Visibility = Visibility.Collapsed;
            commsLedControl.Visibility = Visibility.Collapsed;
            commsLedControl.State = LedControl.States.Off;

            isActive = false;
        }

        private void OnEx24ModeChanged(DriveView drive)
        {
            LoadSelectedDriveData(drive);
        }

        /// <summary>
        /// Reacts to the system going online or offline, but only while the drive system is in
        /// scope mode. Offline mirrors Activate's offline branch and additionally reloads the
        /// selected scope drive. Online mirrors the online branch, shows the save-setting controls
        /// and calls SaveDummyScopeSetting so the offline setup can be copied to drives once a scan
        /// finishes.
        /// </summary>
        private void OnStateChanged(bool isOnline)
        {
            if (driveSystem.Mode != ViewMode.Scope)
                return;

            if (!isOnline)
            {
                loadDataMenuItem.IsEnabled = true;
                loadButton.IsEnabled = true;

                saveDataMenuItem.IsEnabled = false;
                saveButton.IsEnabled = false;

                readDataButton.IsEnabled = false;

                // Reloading before UpdateChannelAndLoggingSetting binds the scope drive's views,
                // which the loop below reads through each control's ScopeChannelView.
                LoadSelectedDriveData(driveSystem.SelectedScopeDrive);

                UpdateChannelAndLoggingSetting();

                foreach (ChannelControl ctrl in channelControls)
                {
                    ctrl.UpdateAutoScale(ctrl.ScopeChannelView.IsAutoScaled);
                }
            }
            else
            {
                loadDataMenuItem.IsEnabled = false;
                loadButton.IsEnabled = false;

                if (scopeViews.ScopeView != null)
                {
                    saveDataMenuItem.IsEnabled = (scopeViews.ScopeView.CurrentTable != null && scopeViews.ScopeView.CurrentTable.Data.Rows.Count != 0) ? true : false;
                    saveButton.IsEnabled = saveDataMenuItem.IsEnabled;
                }

                SetReadDataButtonEnable(driveSystem.SelectedDrive);

                foreach (ChannelControl ctrl in channelControls)
                {
                    ctrl.IsInputSelectionEnabled = true;
                    ctrl.UpdateAutoScale(true);
                }

                loggingCtrlGrid.IsEnabled = true;

                scopeDisplayControl.triggerDelayArrow.IsEnabled = true;
                scopeDisplayControl.triggerOffsetArrow.IsEnabled = true;

                // Settings can be saved while online regardless of what
                // UpdateChannelAndLoggingSetting collapsed while offline.
                saveSettingButton.Visibility = Visibility.Visible;
                saveConfigMenuItem.Visibility = Visibility.Visible;

                SaveDummyScopeSetting();
            }

        }

        /// <summary>
        /// Enables Read Data only when all checks pass in turn: a drive exists, it supports trigger
        /// control, it is online, logging is Idle or PauseWaitingTrigger, and the drive reports a
        /// trigger setting. The first failing check disables the button and returns.
        /// </summary>
        private void SetReadDataButtonEnable(DriveView drive)
        {
            if (drive == null)
            {
                readDataButton.IsEnabled = false;
                return;
            }

            if (!drive.Drive.SupportsScopeTriggerControl)
            {
                readDataButton.IsEnabled = false;
                return;
            }

            if (!drive.IsOnline)
            {
                readDataButton.IsEnabled = false;
                return;
            }

            // Logging states other than Idle and PauseWaitingTrigger keep the button off, since
            // the drive is busy with a capture.
            if (scopeViews.LoggingControllerView.State != LoggingState.Idle && scopeViews.LoggingControllerView.State != LoggingState.PauseWaitingTrigger)
            {
                readDataButton.IsEnabled = false;
                return;
            }

            if (!drive.Drive.DriveHasTriggerSetting)
            {
                readDataButton.IsEnabled = false;
                return;
            }

            readDataButton.IsEnabled = true;
        }

        private void OnScanningStateChanged(bool isScanningFinished)
        {
            if (isScanningFinished)
            {
                // 这里是Scan结束后解决P7和P8联合起来的以后解决同样Scope设置的动作
                ReplicateScopeSetting();
            }
        }

        /// <summary>
        /// A double-press reads trigger settings and data with messages, like the Read Data button,
        /// but without checking isActive.
        /// </summary>
        private void OnDriveDoubleClicked(bool isPressed)
        {
            if (!driveSystem.SetupCommunication())
                return;
            GetTriggerSettingAndData(true);
            driveSystem.CloseCommunication();
        }

        /// <summary>
        /// Switches the panel to a newly selected drive. Online: a wait for trigger is paused, the
        /// new drive is loaded, its comms-loss and trigger-status handlers are resubscribed, and
        /// for an online data source its limits and trigger setup are read over a connection opened
        /// here if needed. Offline: the selected scope drive is loaded. Either way the save
        /// controls follow the view's valid-data flag and SourceFileNameChanged is raised.
        /// </summary>
        private void OnSelectedDriveChanged(DriveView drive)
        {
            bool openBefore = false;

            if (driveSystem.IsOnline)
            {
                StopCurrentCommunication();

                LoadSelectedDriveData(driveSystem.SelectedDrive);

                if (driveSystem.SelectedDrive != null)
                {
                    // Removing before adding keeps one subscription of each handler when the same
                    // drive is selected again.
                    driveSystem.SelectedDrive.DriveCommsLossChanged -= OnCommsLost;
                    driveSystem.SelectedDrive.DriveTriggerDataValidChanged -= OnTriggerStatusChanged;

                    driveSystem.SelectedDrive.DriveCommsLossChanged += OnCommsLost;
                    driveSystem.SelectedDrive.DriveTriggerDataValidChanged += OnTriggerStatusChanged;

                   
                    if (driveSystem.SelectedDrive.DataSource == DriveDataSource.Online)
                    {
                        // 如果已经在Logging的话，不去重新读取
                        if (driveSystem.SelectedDrive.IsOnline && loggingControl != null)
                        {
                            // loggingControl now points at the new drive's controller, so a drive
                            // whose own logging is paused waiting for a trigger is resumed in the
                            // else branch rather than read again.
                            if (loggingControl.LoggingControllerView.State != LoggingState.PauseWaitingTrigger)
                            {

                                // 在选中驱动器的时候，要去读取内部的最大电流，和最大速度，还有电机极数
                                if (driveSystem.SelectedDrive.Drive.DriveSupport.IsCommsSetup)
                                    openBefore = true;

                                if (!driveSystem.SetupCommunication())
                                    return;

                                if (driveSystem.SelectedDrive.Drive.ScopeItemList != null)
                                {
                                    // Values below zero are fetched from the drive and stored, so
                                    // they are read only until a value is stored. A failed
                                    // B0RDDEMCR read returns from the method before trigger
                                    // settings are read.
                                    if (driveSystem.SelectedDrive.Drive.ScopeItemList.MaxCurrent < 0)
                                    {
                                        int maxCurrent;
                                        if (driveSystem.SelectedDrive.Drive.B0RDDEMCR(driveSystem.SelectedDrive.Drive.Address, out maxCurrent))
                                        {
                                            driveSystem.SelectedDrive.Drive.ScopeItemList.MaxCurrent = maxCurrent;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                    if (driveSystem.SelectedDrive.Drive.ScopeItemList.InternalMaxSpeed < 0)
                                    {
                                        int MaxSpeed;
                                        if (driveSystem.SelectedDrive.Drive.B0RDDVMSD(driveSystem.SelectedDrive.Drive.Address, out MaxSpeed))
                                        {
                                            driveSystem.SelectedDrive.Drive.ScopeItemList.InternalMaxSpeed = MaxSpeed;
                                        }

                                        int[] motorPar;
                                        // Elements 9 and 10 of the motor parameter array are
                                        // stored as pole pairs and speed scaling; this read
                                        // happens only while the internal max speed was still
                                        // below zero.
                                        if (driveSystem.SelectedDrive.Drive.B0RDDEPPAS(driveSystem.SelectedDrive.Drive.Address, out motorPar))
                                        {
                                            driveSystem.SelectedDrive.Drive.ScopeItemList.PolePairs = motorPar[9];
                                            driveSystem.SelectedDrive.Drive.ScopeItemList.SpeedScaling = motorPar[10];
                                        }
                                    }
                                }

                                // Trigger settings are read only for drives that support scope and
                                // trigger control and only when DisableReadFromDrive is false;
                                // passing false suppresses messages on this automatic read.
                                if (driveSystem.SelectedDrive.Drive.SupportsScopeTriggerControl && driveSystem.SelectedDrive.Drive.SupportsScope && !DisableReadFromDrive)
                                {
                                    GetTriggerSettingAndData(false);
                                }

                                if (!openBefore)
                                    driveSystem.CloseCommunication();
                            }
                            else
                            {
                                RestoreLoggingCommunication();
                            }
                        }
                    }
                }
            }
            else
            {
                LoadSelectedDriveData(driveSystem.SelectedScopeDrive);
                UpdateChannelAndLoggingSetting();
            }

            // When views exist, HasValidScopeData sets the save state; otherwise the menu item
            // keeps its previous state and the button copies it.
            if (scopeViews?.ScopeView != null)
                saveDataMenuItem.IsEnabled = (bool)scopeViews?.ScopeView?.HasValidScopeData;

            saveButton.IsEnabled = saveDataMenuItem.IsEnabled;

            SourceFileNameChanged?.Invoke(SourceFileName);
        }

        /// <summary>
        /// Pauses logging only when it is waiting for a trigger, then reports PauseWaitingTrigger
        /// to both the logging control and OnLoggingStateChanged so the controls unlock; other
        /// states are left alone.
        /// </summary>
        private void StopCurrentCommunication()
        {
            if (loggingControl == null)
                return;
            if (loggingControl.LoggingControllerView.State != LoggingState.WaitingForTrigger)
                return;

            loggingControl.PauseWaitForTrigger();
            loggingControl.OnStateChanged(LoggingState.PauseWaitingTrigger);
            OnLoggingStateChanged(LoggingState.PauseWaitingTrigger);
        }
        /// <summary>
        /// Counterpart of StopCurrentCommunication: resumes only from PauseWaitingTrigger and
        /// reports WaitingForTrigger, which makes OnLoggingStateChanged disable the file, print and
        /// firmware controls again.
        /// </summary>
        private void RestoreLoggingCommunication()
        {
            if (loggingControl == null)
                return;
            if (loggingControl.LoggingControllerView.State != LoggingState.PauseWaitingTrigger)
                return;
            loggingControl.RestartWaitForTrigger();
            loggingControl.OnStateChanged(LoggingState.WaitingForTrigger);
            OnLoggingStateChanged(LoggingState.WaitingForTrigger);
        }
        /// <summary>
        /// Offline editability: when the selected scope drive is flagged DummyDrive, channel
        /// selection, logging settings, trigger arrows and saving settings are enabled; for any
        /// other scope drive they are disabled and the save-setting button is collapsed. Nothing
        /// changes without a scope drive.
        /// </summary>
        private void UpdateChannelAndLoggingSetting()
        {
            if (driveSystem.SelectedScopeDrive == null)
                return;

            if (driveSystem.SelectedScopeDrive.Drive.DummyDrive)
            {
                // Set items enabled

                foreach (ChannelControl ctrl in channelControls)
                {
                    ctrl.IsInputSelectionEnabled = true;
                    ctrl.UpdateAutoScale(ctrl.ScopeChannelView.IsAutoScaled);
                }
                loggingCtrlGrid.IsEnabled = true;

                scopeDisplayControl.triggerDelayArrow.IsEnabled = true;
                scopeDisplayControl.triggerOffsetArrow.IsEnabled = true;

                saveSettingButton.Visibility = Visibility.Visible;
            }
            else
            {
                foreach (ChannelControl ctrl in channelControls)
                {
                    ctrl.IsInputSelectionEnabled = false;
                }
                loggingCtrlGrid.IsEnabled = false;

                scopeDisplayControl.triggerDelayArrow.IsEnabled = false;
                scopeDisplayControl.triggerOffsetArrow.IsEnabled = false;

                saveSettingButton.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Updates the comms LED and text when comms loss changes during logging; nothing changes
        /// while logging is Idle. Ongoing comms flash the LED green with the comms description,
        /// otherwise it turns red with the lost-comms text. Exceptions are swallowed.
        /// </summary>
        private void OnCommsLost(bool isOngoing)
        {
            try
            {
                object[] ledArguments = new object[2];
                ledArguments[0] = commsLedControl;
                if (scopeViews.LoggingControllerView.State == LoggingState.Idle)
                {
                    return;
                }
                else
                {
                    if (isOngoing)
                        ledArguments[1] = LedControl.States.FlashingGreen;
                    else
                        ledArguments[1] = LedControl.States.Red;

                    // Both updates go through the LED's Dispatcher with an object[] of control and
                    // value, so they run on the thread that owns the LED.
                    commsLedControl.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLedControlDelegate(LedControlUpdate), ledArguments);

                    object[] textArguments = new object[2];
                    textArguments[0] = commsTextBlock;
                    if (isOngoing)
                        textArguments[1] = Strings.statusBarCommsLabel + " - " + driveSystem.CommsSettingDescription(false);
                    else
                        textArguments[1] = Strings.statusBarLostCommsLabel;
                    commsLedControl.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLedTextDelegate(LedTextUpdate), textArguments);
                }
            }
            catch
            {

            }

        }

        private void OnTriggerStatusChanged(bool hasTriggerData, bool hasTriggerSetting)
        {
            SetReadDataButtonEnable(driveSystem.SelectedDrive);
        }

        /// <summary>
        /// Runs after a scan while online when a dummy setup was captured. First the dummy's
        /// trigger and time settings are copied to every drive whose type code has the same upper
        /// four bits. Then, if the selected drive is in that group, the logging control is rebound,
        /// all channels are cleared, the dummy's channel items, scales, offsets and visibility are
        /// applied, and the selected drive's views are bound.
        /// </summary>
        private void ReplicateScopeSetting()
        {
            if (dummyDrive == null || driveSystem == null)
                return;

            if (!driveSystem.IsOnline)
                return;

            // 首先，给其他DriveView下存在默认设置的应用上
            foreach (DriveView drive in driveSystem.Drives)
            {
                // Example of the 0xF000 mask: type codes 0x1234 and 0x1ABC match, 0x1234 and
                // 0x2234 do not.
                if ((drive.Drive.DriveTypeCode & 0xF000) == (dummyDrive.Drive.DriveTypeCode & 0xF000))
                {
                    CopyScopeSettings(dummyDrive, drive);
                }
            }

            // 其次，要确定将目前值直接应用到Scope上，而不是保留默认值。
            if (driveSystem.SelectedDrive == null)
                return;
            if ((driveSystem.SelectedDrive.Drive.DriveTypeCode & 0xF000) != (dummyDrive.Drive.DriveTypeCode & 0xF000))
                return;

            DriveView drive2ReplicateSetting = driveSystem.SelectedDrive;

            // The logging control is rebound before channels change, so the channel updates below
            // reach the selected drive's controller.
            loggingControl.LoggingControllerView = drive2ReplicateSetting.ScopeViews.LoggingControllerView;
            loggingControl.MiniScopeView = drive2ReplicateSetting.ScopeViews.MiniScopeView;


            //return the selection temp first
            foreach (ChannelControl ctrl in channelControls)
            {
                // Passing -1 clears each channel's item before the dummy's items are applied.
                ctrl.ManualChannelChange(-1, false, false);
            }

            newTriggerLevel = true;

            int index=0;
            foreach (LoggableItemDefinition var in dummyDrive.ScopeViews.LoggingControllerView.Channels)
            {
                if (var != null)
                    channelControls[index].ManualChannelChange(var.Address, var.SpeedInRPM, var.DisplayPercent);
                index++;
            }

            newTriggerLevel = true;

            index = 0;
            foreach (ScopeChannelView var in dummyDrive.ScopeViews.ScopeView.Channels)
            {
                if (var != null)
                {
                    // ExternalUpdate takes scale and offset; the offset is also stored in
                    // channelOffsets so the later ScopeViews assignment keeps it.
                    // ExternalUpdateChannel takes a hide flag, hence !IsDisplayed.
                    channelControls[index].ExternalUpdate(var.ChannelScale, var.ChannelOffset);
                    channelOffsets[index] = var.ChannelOffset;
                    channelControls[index].ExternalUpdateChannel(!var.IsDisplayed, var.IsAutoScaled);
                }
                index++;
            }

            this.ScopeViews = drive2ReplicateSetting.ScopeViews;
        }

        /// <summary>
        /// Keeps the selected scope drive as dummyDrive only when it is flagged DummyDrive and at
        /// least one of its logging channels has an item with an address above 0; otherwise
        /// dummyDrive ends null and ReplicateScopeSetting does nothing.
        /// </summary>
        private void SaveDummyScopeSetting()
        {
            bool hasChannelSetting = false;
            dummyDrive = null;

            // 首先，查看当前的driveView是否为Dummy Drive
            if (driveSystem.SelectedScopeDrive != null && driveSystem.SelectedScopeDrive.Drive.DummyDrive)
            {
                dummyDrive = driveSystem.SelectedScopeDrive;
            }

            // 其次，查看是否有过设置
            if (dummyDrive != null)
            {
                if (dummyDrive.ScopeViews.LoggingControllerView.Channels.Where(item => item != null).Any(item => item.Address > 0))
                {
                    hasChannelSetting = true;
                }
            }

            if (!hasChannelSetting)
                dummyDrive = null;

        }
        /// <summary>
        /// Binds or disables the panel for a drive; a null drive changes nothing. Ext 24V mode
        /// disables the panel with a message. A drive with views enables and binds them with offset
        /// copying suppressed, and the trigger-mode box follows the drive's trigger-control
        /// support. Without views the panel is disabled with a message chosen by the type code.
        /// </summary>
        private void LoadSelectedDriveData(DriveView drive)
        {
            if (drive == null)
                return;

            // First check Ex 24V mode
            if (drive.Drive.IsDriveInExt24V)
            {
                DisableScopeFunction(Strings.scopeDriveIn24VMode);
                return;
            }

            // Then check whether the selected drive has built in scope function
            if (drive.ScopeViews != null)
            {
                // While the flag is set the setter leaves the drive's own channel offsets in its
                // views.
                DisableChannelOffsetUpdate = true;

                EnableScopeFunction();
                this.ScopeViews = drive.ScopeViews;
                loggingControl.triggerModeComboBox.IsEnabled = drive.Drive.SupportsScopeTriggerControl;
                SetReadDataButtonEnable(drive);
                
                DisableChannelOffsetUpdate = false;

                return;
            }
            else
            {
                // The exact 0x14FF test comes first, so 0x14FF gets the other-drive message even
                // though its upper four bits are 1, while 0x1200 gets the P2 message and 0x2000
                // the other-drive message.
                if ((drive.Drive.DriveTypeCode & 0xFFFF) == 0x14FF)
                {
                    DisableScopeFunction(Strings.scopeNotSupportByOtherDrive);
                }
                else if ((drive.Drive.DriveTypeCode & 0xF000) == 0x1000)
                {
                    DisableScopeFunction(Strings.scopeNotSupportByP2Drive);
                }
                else
                {
                    DisableScopeFunction(Strings.scopeNotSupportByOtherDrive);
                }
            }
        }

        /// <summary>
        /// Hides the display's warning box and enables the logging panel and all four channel
        /// controls.
        /// </summary>
        private void EnableScopeFunction()
        {
            scopeDisplayControl.warningMessageBox.Visibility = Visibility.Collapsed;

            loggingControl.IsEnabled = true;
            channel1Control.IsEnabled = true;
            channel2Control.IsEnabled = true;
            channel3Control.IsEnabled = true;
            channel4Control.IsEnabled = true;
        }

        /// <summary>
        /// Inverse of EnableScopeFunction: shows the message in the display's warning box and
        /// disables the logging panel and channel controls.
        /// </summary>
        private void DisableScopeFunction(string message)
        {
            scopeDisplayControl.warningMessageBox.Visibility = Visibility.Visible;
            scopeDisplayControl.warningMessageBox.Text = message;

            loggingControl.IsEnabled = false;
            channel1Control.IsEnabled = false;
            channel2Control.IsEnabled = false;
            channel3Control.IsEnabled = false;
            channel4Control.IsEnabled = false;
        }

        /// <summary>
        /// Passes the new speed unit code to each channel control, then reassigns the item list and
        /// rebinds channel views and colours without touching offsets. Nothing happens without a
        /// selected drive, and scopeViews has to be bound by then.
        /// </summary>
        private void OnDriveSpeedUnitChanged(int unit)
        {
            if (driveSystem.SelectedDrive == null)
                return;

            foreach (ChannelControl ctrl in channelControls)
            {
                ctrl.DriveSpeedUnit = unit;
                ctrl.LoggableItemList = scopeViews.LoggableItemList;
            }
            for (int i = 0; i < scopeViews.ScopeView.ChannelCount; ++i)
            {
                channelControls[i].ScopeChannelView = scopeViews.ScopeView.GetChannel(i);
                scopeViews.ScopeView.GetChannel(i).Colour = channelColours[i];
            }
            for (int i = 0; i < scopeViews.MiniScopeView.ChannelCount; ++i)
            {
                channelControls[i].MiniScopeChannelView = scopeViews.MiniScopeView.GetChannel(i);
                scopeViews.MiniScopeView.GetChannel(i).Colour = channelColours[i];
            }
        }

        /// <summary>
        /// Applies a black or white colour scheme to the scope, mini scope, channel and logging
        /// controls, and is ignored while inactive. Shapes and text on the display take the
        /// opposite colour, cursor lines switch between two pairs of resource brushes, and panel
        /// masks use panelMaskBrush on black and white otherwise.
        /// </summary>
        private void OnBackgroundColorSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            if (!isActive)
                return;


            // SelectedIndex 1 means white; 0, and -1 when nothing is selected, mean black.
            bool isBlackBackground = (((ComboBox)sender).SelectedIndex == 1 ? false : true);
            Brush backGround = isBlackBackground ? Brushes.Black : Brushes.White;

            scopeDisplayControl.scopeDisplayBorder.Background = backGround;
            miniScopeControl.miniScopeDisplayBorder.Background = backGround;
            foreach (ChannelControl channelCtrl in channelControls)
                channelCtrl.inputValueControl.channelBorder.Background = backGround;

            Brush foreGround = isBlackBackground ? Brushes.White : Brushes.Black;

            // Scope display related
            scopeDisplayControl.timebaseTextBlock.Foreground = foreGround;
            scopeDisplayControl.triggerDelayArrow.leftArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerDelayArrow.rightArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerDelayArrow.upArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerDelayArrow.downArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerOffsetArrow.leftArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerOffsetArrow.rightArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerOffsetArrow.upArrowPath.Fill = foreGround;
            scopeDisplayControl.triggerOffsetArrow.downArrowPath.Fill = foreGround;

            // MiniScope display related
            miniScopeControl.timeWindowTextBlock.Foreground = foreGround;
            miniScopeControl.maxCursorShadow.Fill = foreGround;
            miniScopeControl.maxCursorBottomTriangle.Fill = foreGround;
            miniScopeControl.maxCursorTopTriangle.Fill = foreGround;
            miniScopeControl.maxCursorSelectLine.Stroke = foreGround;
            miniScopeControl.minCursorShadow.Fill = foreGround;
            miniScopeControl.minCursorBottomTriangle.Fill = foreGround;
            miniScopeControl.minCursorTopTriangle.Fill = foreGround;
            miniScopeControl.minCursorSelectLine.Stroke = foreGround;

            Brush cursorLeftLineBrush, cursorRightLineBrush;
            // Cursor lines and their time labels use the selected-line brushes on black and the
            // white-background brushes otherwise.
            cursorLeftLineBrush = isBlackBackground ? (Brush)FindResource("scopeLeftSelectedLineBrush") : (Brush)FindResource("scopeLeftLineWhiteBackgroundBrush");
            cursorRightLineBrush = isBlackBackground ? (Brush)FindResource("scopeRightSelectedLineBrush") : (Brush)FindResource("scopeRightLineWhiteBackgroundBrush");

            scopeDisplayControl.cursorRightLine.Stroke = cursorRightLineBrush;
            scopeDisplayControl.cursorRightTime.Foreground = cursorRightLineBrush;
            scopeDisplayControl.cursorLine.Stroke = cursorLeftLineBrush;
            scopeDisplayControl.cursorTime.Foreground = cursorLeftLineBrush;
            scopeDisplayControl.cursorDifferTime.Foreground = cursorLeftLineBrush;


            Brush maskBrush = isBlackBackground ? (Brush)FindResource("panelMaskBrush") : Brushes.White;
            foreach (ChannelControl channelCtrl in channelControls)
                channelCtrl.channelBorder.Background = maskBrush;
            loggingControl.loggingControlBorder.Background = maskBrush;

            Brush rectBrush = isBlackBackground ? Brushes.Black : Brushes.DimGray;
            loggingControl.timeScalingRect.Fill = rectBrush;
            loggingControl.logToFileRect.Fill = rectBrush;

            // Windows Forms DoEvents processes queued messages before the handler returns.
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        #region Menu and Button Event Handlers

        private void OnScopeChannelDataChanged(bool hasValidData)
        {
            saveButton.IsEnabled = hasValidData;
            saveDataMenuItem.IsEnabled = hasValidData;
        }

        //---------------------------------------------------------------------------------
        private void OnPrintClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            // Builds a one-page print preview: the page size comes from the print queue's
            // capabilities for its ticket, the scope interface is written into an XPS document in
            // the temp folder, and that document is shown in a modal viewer window titled with the
            // default file name. The dialog itself is not shown; it only supplies the queue and
            // ticket.
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            printDialog.PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages;
            printDialog.UserPageRangeEnabled = true;
            printDialog.MinPage = 1;
            printDialog.MaxPage = 1;

            try
            {
                //Recalculate page size considering loaded printer setup
                System.Printing.PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

                if (capabilities.PageImageableArea == null)
                    return;

                // Imageable size is taken as extent minus origin; for example an origin of 48 and
                // extent of 816 give a width of 768.
                Size pageSize = new Size((capabilities.PageImageableArea.ExtentWidth - capabilities.PageImageableArea.OriginWidth),
                                (capabilities.PageImageableArea.ExtentHeight - capabilities.PageImageableArea.OriginHeight));

                Point pageOrigin = new Point(capabilities.PageImageableArea.OriginWidth,
                                              capabilities.PageImageableArea.OriginHeight);

                string defaultFileName;

                if (!GetDefaultFileName(out defaultFileName))
                {
                    MainWindow.ShowErrorMessage(Strings.PrintFail);
                    return;
                }

                if (defaultFileName == "")
                    defaultFileName = "Scope Plot";

                FixedDocument fixedDoc = new FixedDocument();

                fixedDoc.DocumentPaginator.PageSize = new Size(pageSize.Width, pageSize.Height);
                FixedPage page = CreatePrintablePage(pageSize, pageOrigin, defaultFileName);

                PageContent pageContent = new PageContent();

                ((IAddChild)pageContent).AddChild(page);
                fixedDoc.Pages.Add(pageContent);

                // GetTempFileName creates an empty file under a unique name; deleting it lets
                // XpsDocument create a new package at that path.
                string tempDocumentName = Path.GetTempFileName();
                File.Delete(tempDocumentName);

                using (XpsDocument xpsDoc = new XpsDocument(tempDocumentName, FileAccess.ReadWrite))
                {
                    XpsDocument.CreateXpsDocumentWriter(xpsDoc).Write(fixedDoc.DocumentPaginator);

                    System.Windows.Controls.DocumentViewer arv = new System.Windows.Controls.DocumentViewer();
                    arv.Document = xpsDoc.GetFixedDocumentSequence();
                    arv.Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                    // This line hides the print and electronic search functionality from the end-user
                    System.Windows.Controls.ContentControl cc = arv.Template.FindName("PART_FindToolBarHost", arv) as System.Windows.Controls.ContentControl;
                    if (cc != null)
                        cc.Visibility = Visibility.Collapsed;

                    Window window = new Window();
                    window.Content = arv;
                    window.Owner = Application.Current.MainWindow;
                    window.Title = defaultFileName;
                    window.Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                    window.ShowDialog();
                }

            }
            catch (Exception)
            {
                MainWindow.ShowErrorMessage(Strings.PrintFail);
                return;
            }
        }

        /// <summary>
        /// Lays out one page with a title line and a canvas painted by a VisualBrush of the whole
        /// scope interface. When the interface and page differ in orientation, both are rotated 90
        /// degrees. Example: a 1200x800 interface on a 768x1056 page rotates; the canvas is 1056
        /// wide and 743 high before rotation (768 minus 25), and the title's left edge is origin X
        /// + 743 + 12.
        /// </summary>
        private FixedPage CreatePrintablePage(Size pageSize, Point pageOrigin, string defaultFileName)
        {
            // Measure and arrange the display elements so the ActualWidth report is not zero
            mainScopeInterface.Measure(new Size(mainScopeInterface.ActualWidth, mainScopeInterface.ActualHeight));
            mainScopeInterface.Arrange(new Rect(new Size(mainScopeInterface.ActualWidth, mainScopeInterface.ActualHeight)));

            bool needRotate90 = false;

            // A square interface or a square page never triggers rotation, since both tests need a
            // strict inequality.
            if ((mainScopeInterface.ActualWidth > mainScopeInterface.ActualHeight && pageSize.Width < pageSize.Height) || 
                (mainScopeInterface.ActualWidth < mainScopeInterface.ActualHeight && pageSize.Width > pageSize.Height))
                needRotate90 = true;

            // Create a visual for the entire scope monitor display
            VisualBrush scopeVisualBrush = new VisualBrush(mainScopeInterface);

            // Create a canvas to display the scope visual
            System.Windows.Controls.Canvas canvas = new System.Windows.Controls.Canvas();

            // The rotated canvas starts at the page origin and the title goes beside it, in the
            // strip left free by the title height.
            if (needRotate90)
            {
                FixedPage.SetLeft(canvas, pageOrigin.X);
                FixedPage.SetTop(canvas, pageOrigin.Y);
                canvas.LayoutTransform = new RotateTransform(90);
                canvas.Width = pageSize.Height;
                canvas.Height = pageSize.Width - PrintTitleHeight;
            }
            else
            {
                FixedPage.SetLeft(canvas, pageOrigin.X);
                // Unrotated, the canvas starts one title height below the origin and is that much
                // shorter, leaving the top strip for the title.
                FixedPage.SetTop(canvas, (pageOrigin.Y + PrintTitleHeight));
                canvas.Width = pageSize.Width;
                canvas.Height = pageSize.Height - PrintTitleHeight;
            }

            canvas.Background = scopeVisualBrush;

            // Create a text block for the header of the print layout
            System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
            textBlock.Height = PrintTitleHeight;
            textBlock.FontSize = 18;
            textBlock.Text = defaultFileName;

            if (needRotate90)
            {
                FixedPage.SetLeft(textBlock, pageOrigin.X + canvas.Height + PrintTitleHeight / 2);
                FixedPage.SetTop(textBlock, pageOrigin.Y);
                textBlock.LayoutTransform = new RotateTransform(90);
                textBlock.Width = pageSize.Height;
                textBlock.Height = textBlock.Height;
            }
            else
            {
                FixedPage.SetLeft(textBlock, pageOrigin.X);
                FixedPage.SetTop(textBlock, pageOrigin.Y);
                textBlock.Width = pageSize.Width;
                textBlock.Height = textBlock.Height;
            }

            // Create a page and add both the canvas and the print header text to it
            FixedPage page = new FixedPage();
            page.Width = pageSize.Width;
            page.Height = pageSize.Height;
            page.Children.Add(textBlock);
            page.Children.Add(canvas); 

            return page;
        }

        //---------------------------------------------------------------------------------
        private void OnLoadClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            // Opens a saved capture as an offline drive: the drive address is read from the file
            // first, then SetScopePropertiesFromFile rebuilds settings, channels and data. Only a
            // successful load stores the path and raises SourceFileNameChanged; any exception
            // shows the open-error message.
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.FileName = Strings.scopeDefaultFileName;
            openDialog.DefaultExt = BrandingStrings.scopeFileExtension;
            openDialog.Filter = Strings.scopeFileFilter + " (" + openDialog.DefaultExt + ")|*" + openDialog.DefaultExt;

            bool? result = openDialog.ShowDialog();

            if (result != true)
                return;
            try
            {
                // GetScopeFileAddress runs before loading because the load needs the drive address
                // stored in the file.
                int address = driveSystem.GetScopeFileAddress(openDialog.FileName);
                if (!SetScopePropertiesFromFile(openDialog.FileName, address))
                    return;

                SourceFileName = openDialog.FileName;
                SourceFileNameChanged?.Invoke(SourceFileName);
            }
            catch (Exception)
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                return;
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            // A non-empty result means CurrentTable exists and has rows, which the save call below
            // reads.
            if (DataToString == "")
            {
                MainWindow.ShowInformationMessage(Strings.scopeSaveNoDataText);
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();

            string defaultFileName;
            if (!GetDefaultFileName(out defaultFileName))
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText);
                return;
            }

            // Online the selected drive owns the capture; offline the selected scope drive does.
            DriveView drive = null;
            if (driveSystem.IsOnline && driveSystem.SelectedDrive != null)
                drive = driveSystem.SelectedDrive;
            else if (driveSystem.SelectedScopeDrive != null)
                drive = driveSystem.SelectedScopeDrive;
            
            saveDialog.FileName = defaultFileName;
            saveDialog.ValidateNames = false;
            saveDialog.DefaultExt = BrandingStrings.scopeFileExtension;
            saveDialog.Filter = Strings.scopeFileFilter + " (" + saveDialog.DefaultExt + ")|*" + saveDialog.DefaultExt;

            bool? result = saveDialog.ShowDialog();

            if (result != true)
                return;

            try
            {
                string fileName = saveDialog.FileName;

                // The scope extension is appended when the chosen name does not already end with
                // it.
                if (!fileName.EndsWith(BrandingStrings.scopeFileExtension))
                    fileName += BrandingStrings.scopeFileExtension;

                if (scopeViews.ScopeView == null)
                    return;
                
                string errorMessage;

                if (drive != null)
                {
                    // B3SESPDAA receives the table interval, its current max time and the trigger
                    // flag plus the four text blocks from RegisterNames, ChannelAllProperties,
                    // LoggingControlSettings and DataToString; a false result is shown with its
                    // error text.
                    if (!drive.Drive.B3SESPDAA(fileName, scopeViews.ScopeView.CurrentTable.Interval, scopeViews.ScopeView.CurrentTable.CurrentMaxTime, scopeViews.ScopeView.IsTriggerEnabled,
                                                    RegisterNames, ChannelAllProperties, LoggingControlSettings, DataToString, out errorMessage))
                    {
                        MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText + "\r\n\r\n" + errorMessage);
                    }
                }
            }
            catch (Exception accessException)
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText + "\r\n\r\n" + accessException.Message);
            }
        }

        private void OnLoadSettingClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            // The suggested name is prefixed by drive family from bits 12 to 15 of the type code:
            // 0 uses E2DriveNameInScope, 1 the drive's DriveType text, 0xF PDriveNameInScope, and
            // any other value no prefix. Example: 0x1234 gives (0x1234 >> 12) & 0x0F = 1.
            string prefix = "";
            DriveView currentDrive = (driveSystem.IsOnline ? driveSystem.SelectedDrive : driveSystem.SelectedScopeDrive);
            if (currentDrive != null)
            {
                int deviceType = (currentDrive.Drive.DriveTypeCode >> 12) & 0x0F;
                if (deviceType == 0x0)
                {
                    prefix += BrandingStrings.E2DriveNameInScope + " ";
                }
                else if (deviceType == 0x1)
                {
                    prefix += currentDrive.Drive.DriveType + " ";
                }
                else if (deviceType == 0xF)
                {
                    prefix += BrandingStrings.PDriveNameInScope + " ";
                }
            }

            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.FileName = prefix + Strings.scopeDefaultSettingName;
            openDialog.ValidateNames = false;
            openDialog.DefaultExt = BrandingStrings.scopeSettingFileExtension;
            openDialog.Filter = Strings.scopeFileFilter + " (" + openDialog.DefaultExt + ")|*" + openDialog.DefaultExt;

            bool? result = openDialog.ShowDialog();

            if (result != true)
                return;

            try
            {
                // SetScopeSettingsFromFile rejects files whose device family differs from
                // currentDrive's; a null currentDrive fails inside its own try and ends with the
                // open-error message there.
                if (!SetScopeSettingsFromFile(openDialog.FileName, currentDrive))
                    return;

                SourceFileName = openDialog.FileName;
                SourceFileNameChanged?.Invoke(SourceFileName);
                
            }
            catch
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                return;
            }
        }
        /// <summary>
        /// Saves the channel items, channel display properties and the thirteen ScopeSettings
        /// fields through B6SESESENG, with the suggested name prefixed by drive family the same way
        /// as when loading settings.
        /// </summary>
        private void OnSaveSettingClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            SaveFileDialog saveDialog = new SaveFileDialog();

            DriveView drive = null;
            if (driveSystem != null)
            {
                if (driveSystem.IsOnline && driveSystem.SelectedDrive != null)
                    drive = driveSystem.SelectedDrive;
                else if (driveSystem.SelectedScopeDrive != null)
                    drive = driveSystem.SelectedScopeDrive;
            }

            string prefix = "";
            if (drive != null)
            {
                int deviceType = (drive.Drive.DriveTypeCode >> 12) & 0x0F;
                if (deviceType == 0x0)
                {
                    prefix += BrandingStrings.E2DriveNameInScope + " ";
                }
                else if (deviceType == 0x1)
                {
                    prefix += drive.Drive.DriveType + " ";
                }
                else if (deviceType == 0xF)
                {
                    prefix += BrandingStrings.PDriveNameInScope + " ";
                }
                prefix += Strings.scopeDefaultSettingName;
            }
            
            saveDialog.FileName = prefix;
            saveDialog.ValidateNames = false;
            saveDialog.DefaultExt = BrandingStrings.scopeSettingFileExtension;
            saveDialog.Filter = Strings.scopeFileFilter + " (" + saveDialog.DefaultExt + ")|*" + saveDialog.DefaultExt;

            bool? result = saveDialog.ShowDialog();

            if (result != true)
                return;

            try
            {
                string fileName = saveDialog.FileName;

                if (!fileName.EndsWith(BrandingStrings.scopeSettingFileExtension))
                    fileName += BrandingStrings.scopeSettingFileExtension;

                if (scopeViews.ScopeView == null)
                    return;
                
                string errorMessage;

                if (drive != null)
                {
                    // A false result is shown with the error text the drive reports.
                    if (!drive.Drive.B6SESESENG(fileName, RegisterNames, ChannelAllProperties, ScopeSettings, out errorMessage))
                    {
                        MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText + "\r\n\r\n" + errorMessage);
                    }
                }
            }
            catch (Exception accessException)
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText + "\r\n\r\n" + accessException.Message);
            }
        }
        /// <summary>
        /// Writes a text export made of a drive description line, the trigger summary, the column
        /// names and one line per sample from ExportDataToString. Without a table it shows the
        /// no-data message instead. When GetDefaultFileName finds no drive, the export stops before
        /// the dialog with the save error.
        /// </summary>
        private void OnExportClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            SaveFileDialog saveDialog = new SaveFileDialog();

            string defaultFileName;
            if (!GetDefaultFileName(out defaultFileName))
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText);
                return;
            }

            saveDialog.FileName = defaultFileName;
            saveDialog.ValidateNames = false;
            saveDialog.DefaultExt = BrandingStrings.scopeDataFileExtension;
            saveDialog.Filter = Strings.scopeFileFilter + " (" + saveDialog.DefaultExt + ")|*" + saveDialog.DefaultExt;

            bool? result = saveDialog.ShowDialog();

            if (result != true)
                return;

            try
            {
                string fileName = saveDialog.FileName;

                if (!fileName.EndsWith(BrandingStrings.scopeDataFileExtension))
                    fileName += BrandingStrings.scopeDataFileExtension;

                string DriveProperties = "";
                if (driveSystem.IsOnline && driveSystem.SelectedDrive != null)
                {
                    // The description reads type, rating and firmware followed by "#" and the
                    // address, e.g. "#3" for address 3.
                    DriveProperties = driveSystem.SelectedDrive.Description.TypeDescription;
                    DriveProperties += " " + driveSystem.SelectedDrive.Description.RatingDescription;
                    DriveProperties += " " + driveSystem.SelectedDrive.Description.FirmwareVersion;
                    DriveProperties += " #" + driveSystem.SelectedDrive.Drive.Address.ToString();
                }
                else if (driveSystem.SelectedScopeDrive != null)
                {
                    DriveProperties = driveSystem.SelectedScopeDrive.Description.TypeDescription;
                    DriveProperties += " " + driveSystem.SelectedScopeDrive.Description.RatingDescription;
                    DriveProperties += " " + driveSystem.SelectedScopeDrive.Description.FirmwareVersion;
                    DriveProperties += " #" + driveSystem.SelectedScopeDrive.Drive.Address.ToString();
                }

                string messageBody;
                // Export needs a table; an empty table still writes the three header lines.
                if (scopeViews.ScopeView.CurrentTable != null)
                {
                    messageBody = DriveProperties;
                    messageBody += System.Environment.NewLine + ExportLoggingControlSettings;
                    messageBody += System.Environment.NewLine + ExportRegisterNames;
                    messageBody += System.Environment.NewLine + ExportDataToString;

                    StreamWriter sw = new StreamWriter(fileName);
                    sw.WriteLine(messageBody);
                    sw.Close();
                }
                else
                {
                    MainWindow.ShowErrorMessage(Strings.scopeSaveNoDataText);
                    return;
                }
            }
            catch (Exception accessException)
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorSaveText + "\r\n\r\n" + accessException.Message);
            }


        }

        //---------------------------------------------------------------------------------
        private void OnSampleOnClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            // Highlight sampling uses two mutually exclusive buttons: turning it on enables Sample
            // Off and disables Sample On, and the off handler does the reverse.
            scopeDisplayControl.HighlightSample = true;
            sampleOffButton.IsEnabled = true;
            sampleOnButton.IsEnabled = false;
        }

        private void OnSampleOffClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            scopeDisplayControl.HighlightSample = false;
            sampleOffButton.IsEnabled = false;
            sampleOnButton.IsEnabled = true;
        }

        private void OnReadDataClick(object sender, RoutedEventArgs eventArguments)
        {
            if (!isActive)
                return;

            // The connection is opened just for this read and closed afterwards; if setup fails
            // nothing is read.
            if (!driveSystem.SetupCommunication())
                return;

            GetTriggerSettingAndData(true);

            driveSystem.CloseCommunication();

        }

        /// <summary>
        /// Reads the selected drive's trigger setup with B9RETRGESTG and applies it; with
        /// showMessage it also reads the captured data and reports problems. Requires a selected
        /// drive that supports the new scope protocol, scope and trigger control. The setup is
        /// applied for validity 1 and 2, while data is read only for 2 and only with showMessage,
        /// so automatic reads on drive selection load just the setup.
        /// </summary>
        private void GetTriggerSettingAndData(bool showMessage)
        {
            if (!driveSystem.SelectedDrive.Drive.SupportNewScopeProtocol) return;

            if (!driveSystem.SelectedDrive.Drive.SupportsScope || !driveSystem.SelectedDrive.Drive.SupportsScopeTriggerControl)
                return;

            int[] settings;
            if (driveSystem.SelectedDrive.Drive.B9RETRGESTG(out settings))
            {
                // Validity from settings[5]: neither bit 0x02 nor 0x08 gives 0, 0x08 set gives 2,
                // only 0x02 gives 1. Example: 0x0A gives 2, 0x02 gives 1, 0x04 gives 0.
                int dataValid = ((settings[5] & 0x0A) == 0 ? 0 : (settings[5] & 0x08) == 0x08 ? 2 : 1);

                if (dataValid != 0)
                {
                    readDataButton.IsEnabled = true;

                    // The returned flag says whether speed items are in RPM;
                    // SetScopePropertiesFromDrive uses it to pick between RPM and non-RPM item
                    // definitions.
                    bool driveInRPM = scopeViews.LoggingController.UpdateDriveSpeedSetting(settings);

                    bool noTriggerActive = false;
                    // The flag becomes true once any of the channel address slots settings[11] to
                    // settings[14] is positive; with none set there is nothing to show and the
                    // method stops.
                    for (int i = 11; i < 15; i++)
                    {
                        if (settings[i] > 0)
                        {
                            noTriggerActive = true;
                            break;
                        }
                    }

                    if (!noTriggerActive)
                    {
                        if (showMessage)
                            MainWindow.ShowErrorMessage(Strings.scopeNoValidTriggerData);
                        return;
                    }

                    // Settings are applied before the validity-2 check, so a drive with validity 1
                    // still gets its trigger setup shown.
                    SetScopePropertiesFromDrive(settings, driveInRPM);

                    if(dataValid != 2)
                    {
                        if (showMessage)
                            MainWindow.ShowErrorMessage(Strings.scopeNoValidTriggerData);
                        return;
                    }
                }
                else
                {
                    if (showMessage)
                        MainWindow.ShowErrorMessage(Strings.scopeNoValidTriggerSetting);
                    readDataButton.IsEnabled = false;
                    return;
                }

                // & on two bools evaluates both sides and gives the same result as &&.
                if (dataValid == 2 & showMessage)
                {
                    scopeViews.LoggingController.ReadTriggerDataFromDrive(loggingControl.progressControl);
                }
            }
            else
            {
                if (showMessage)
                    MainWindow.ShowErrorMessage(Strings.scopeNoTriggerSettingReturn);
            }
        }

        /// <summary>
        /// Stops logging that is in any state other than Idle or PauseWaitingTrigger; does nothing
        /// before views are bound.
        /// </summary>
        public void CloseWindow()
        {
            if (scopeViews == null)
                return;
            if (scopeViews.LoggingControllerView.State != LoggingState.Idle && scopeViews.LoggingControllerView.State != LoggingState.PauseWaitingTrigger)
            {
                scopeViews.LoggingController.StopDataLogging();
            }
        }

        /// <summary>
        /// Suggests DefaultFilename_Adr&lt;address&gt;_&lt;default name&gt; for the online selected
        /// drive or, offline, the selected scope drive; address 5 gives "..._Adr5_...". With no
        /// drive it returns false with the bare default name, which print, save and export treat as
        /// failure.
        /// </summary>
        private bool GetDefaultFileName(out string defaultFileName)
        {
            DriveView drive = null;
            defaultFileName = "";

            if (driveSystem != null)
            {
                if (driveSystem.IsOnline && driveSystem.SelectedDrive != null)
                    drive = driveSystem.SelectedDrive;
                else if (driveSystem.SelectedScopeDrive != null)
                    drive = driveSystem.SelectedScopeDrive;

                if (drive != null)
                {
                    defaultFileName = drive.Drive.DefaultFilename;
                    defaultFileName += "_Adr" + drive.Drive.Address.ToString();
                    defaultFileName += "_" + Strings.scopeDefaultFileName;
                }
                else
                {
                    defaultFileName = Strings.scopeDefaultFileName;
                    return false;
                }
            }
            else
            {
                defaultFileName = Strings.scopeDefaultFileName;
                return false;
            }

            return true;

        }

        // Initialise the scope with a specified filename - this is called when the user double clicks on a .scope file in 
        // windows explorer.
        public void Initialise(string fileName)
        {
            // Only ScopeFileAccessException is caught in either step; other exceptions reach the
            // caller, which for a startup request is OnScopeDisplayInitialFinished's catch.
            int address;

            try
            {
                address = driveSystem.GetScopeFileAddress(fileName);
            }
            catch (ScopeFileAccessException accessException)
            {
                MainWindow.ShowErrorMessage(accessException.Message, Strings.CannotLoadTitle); 
                return;
            }

            try
            {
                if (SetScopePropertiesFromFile(fileName, address))
                {
                    SourceFileName = fileName;
                    SourceFileNameChanged?.Invoke(SourceFileName);
                }
            }
            catch (ScopeFileAccessException accessException)
            {
                MainWindow.ShowErrorMessage(accessException.Message, Strings.CannotLoadTitle);
            }
        }

        // This method is executed when a .scope file is drag and dropped onto the main window.
        public void DropFile(string filePath)
        {
            if (!isActive)
                return;

            // Data files load only offline; online the drop is refused with a message.
            if (driveSystem.IsOnline)
            {
                MainWindow.ShowErrorMessage(Strings.scopeToolCannotDropFileMessage, Strings.scopeToolCannotDropFileCaption);
                return;
            }

            try
            {
                int address = driveSystem.GetScopeFileAddress(filePath);
                if (SetScopePropertiesFromFile(filePath, address))
                {
                    SourceFileName = filePath;
                    SourceFileNameChanged?.Invoke(SourceFileName);
                }
            }
            catch (Exception)
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                return;
            }
        }

        /// <summary>
        /// Settings files are refused while connected; otherwise they apply to the online selected
        /// drive or the offline scope drive, subject to the family check in
        /// SetScopeSettingsFromFile.
        /// </summary>
        public void DropConfigFile(string filePath)
        {
            if (!isActive)
                return;

            if (driveSystem.IsConnected)
            {
                MainWindow.ShowErrorMessage(Strings.scopeToolCannotDropFileMessage, Strings.scopeToolCannotDropFileCaption);
                return;
            }

            DriveView drive = driveSystem.IsOnline ? driveSystem.SelectedDrive : driveSystem.SelectedScopeDrive;

            if (drive == null) return;

            try
            {
                if (SetScopeSettingsFromFile(filePath, drive))
                {
                    SourceFileName = filePath;
                    SourceFileNameChanged?.Invoke(SourceFileName);
                }
            }
            catch
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                return;
            }
        }

        /// <summary>
        /// Rebuilds an offline capture from a data file. CreateOfflineDriveFromScopeFile supplies
        /// the drive and raw fields; settings go to the selected scope drive's views, channels are
        /// cleared and reselected by address and unit flags, display properties are applied, and
        /// the data is parsed and loaded. Failures after the drive exists request its removal and
        /// return false, and DisableChannelOffsetUpdate is cleared on every exit.
        /// </summary>
        private bool SetScopePropertiesFromFile(string filename, int address)
        {
            DisableChannelOffsetUpdate = true;

            DriveView csvDrive = driveSystem.CreateOfflineDriveFromScopeFile(filename, address, out double interval, out double maxTime, out bool IsTriggerEnabled, out string regNames, out string plotSetting, out string xsetting, out string scopeData);

            if (csvDrive == null)
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                DisableChannelOffsetUpdate = false;
                return false;
            }

            try
            {
                // Read scope file
                string[] channelNames = regNames.Split(ScopeChannelDividor);
                string[] channelSettings = plotSetting.Split(ScopeChannelDividor);
                string[] xSettings = xsetting.Split(ScopeInternalDividor);

                // Indices follow LoggingControlSettings; Enum.Parse needs the enum names written
                // on save, and the trip code at index 9 is optional and defaults to 0.
                LoggingTriggerModes triggerMode = (LoggingTriggerModes)Enum.Parse(typeof(LoggingTriggerModes), xSettings[0]);
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.TriggerMode = triggerMode;
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.DigitalInputLine = Convert.ToInt16(xSettings[2]);
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.TripCode = xSettings.Length > 9 ? Convert.ToInt16(xSettings[9]) : 0;

                LoggingTriggerEvents triggerEvent = (LoggingTriggerEvents)Enum.Parse(typeof(LoggingTriggerEvents), xSettings[1]);
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.TriggerEvent = triggerEvent;
                LoggingEdge edge = (LoggingEdge)Enum.Parse(typeof(LoggingEdge), xSettings[3]);
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.Edge = edge;
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.Interval = ConvertToDoubleVal(xSettings[4]);
                triggerLevel = ConvertToDoubleVal(xSettings[5]);
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.TriggerLevel = triggerLevel;
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.PreTriggerPercentage = ConvertToDoubleVal(xSettings[6]);
                driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.IsAutoTimeScale = Convert.ToBoolean(xSettings[7]);
                driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.ManualTimeScale = ConvertToDoubleVal(xSettings[8]);

                loggingControl.LoggingControllerView = driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView;
                loggingControl.MiniScopeView = driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView;

                char[] splitter = new char[] { ScopeInternalDividor };  // Should only have one separator
                // Empty pieces are dropped, so the ';' after the last row does not add an empty
                // row.
                string[] dataArray = scopeData.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                int[] regAddresses = new int[4];
                bool[] driveInRPMs = new bool[4];
                bool[] driveInPercents = new bool[4];
                int channelIndex = 0;

                driveSystem.SelectedScopeDrive.ScopeViews.ScopeView.IsTriggerEnabled = IsTriggerEnabled;
                driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.TriggerMode = IsTriggerEnabled;

                // 读取所有注册
                foreach (string paras in channelNames)
                {
                    // Pieces without ';', such as the empty piece after the last '&', leave that
                    // slot at address 0 but still advance channelIndex.
                    if (paras.Contains(ScopeInternalDividor.ToString()))
                    {
                        string[] setting = paras.Split(ScopeInternalDividor);

                        regAddresses[channelIndex] = Convert.ToInt32(setting[1]);
                        driveInRPMs[channelIndex] = Convert.ToBoolean(setting[2]);
                        driveInPercents[channelIndex] = Convert.ToBoolean(setting[3]);
                    }
                    channelIndex++;
                }

                // 先重置所有的item项为-1
                foreach (ChannelControl var in channelControls)
                {
                    // Clearing all four channels first means slots without a matching item end
                    // empty instead of keeping an earlier item.
                    var.ManualChannelChange(-1, false, false);
                }

                // Arming here makes channel 0's upcoming definition change pass the triggerLevel
                // read above to the logging control.
                newTriggerLevel = true;

                // 再逐一读出对应的item项
                bool findItem = true;
                List<LoggableItemDefinition> SettingItems = new List<LoggableItemDefinition>();
                // Each slot is matched on address, RPM flag and percent flag; the first match is
                // selected on that channel control and added to SettingItems, whose order is
                // handed to LoadData.
                for (int i = 0; i < regAddresses.Length; i++)
                {
                    foreach (LoggableItemDefinition var in scopeViews.LoggableItemList)
                    {
                        if (var.Address == regAddresses[i] && var.SpeedInRPM == driveInRPMs[i] && var.DisplayPercent == driveInPercents[i])
                        {
                            findItem = true;
                            SettingItems.Add(var);
                            channelControls[i].ManualChannelChange(var.Address, var.SpeedInRPM, var.DisplayPercent);
                            break;
                        }
                        findItem = false;
                    }
                    
                    // An unmatched 102 or 119 is replaced by 159 and the same slot is retried
                    // through i--; if 159 finds no match either, the slot stays empty. findItem
                    // ends false when a non-empty item list holds no match.
                    if(!findItem)
                    {
                        if (regAddresses[i] == 102 || regAddresses[i] == 119)
                        {
                            regAddresses[i] = 159;
                            i--;
                        }
                    }
                }

                // Re-armed because channel 0's change, if any, used up the flag.
                newTriggerLevel = true;

                // 最后加载channel Setting
                for (int i = 0; i < channelControls.Count; ++i)
                {
                    // Entries that are missing or empty are skipped. Scale and offset are applied
                    // from the first two fields; storing the offset and applying hide and
                    // auto-scale need at least four fields.
                    if (channelSettings.Length > i && channelSettings[i] != "")
                    {
                        string[] setting = channelSettings[i].Split(ScopeInternalDividor);
                        channelControls[i].ExternalUpdate(ConvertToDoubleVal(setting[0]), ConvertToDoubleVal(setting[1]));
                        if (setting.Length >= 4)
                        {
                            channelOffsets[i] = ConvertToDoubleVal(setting[1]);
                            channelControls[i].ExternalUpdateChannel(Convert.ToBoolean(setting[2]), Convert.ToBoolean(setting[3]));
                            channelControls[i].UpdateAutoScale(Convert.ToBoolean(setting[3]));
                        }
                    }
                }

                int i0 = 0;
                int i1 = 0;

                // Error check the scope file
                if (dataArray.Length == 0)
                {
                    // A file with no data rows is rejected and its offline drive asked for
                    // removal.
                    MainWindow.ShowErrorMessage(Strings.scopeLoadNoDataText);
                    csvDrive.RequestRemoval();
                    DisableChannelOffsetUpdate = false;
                    return false;
                }

                // Detect channel variables and allocate array size

                string[] channels = dataArray[0].Split(ScopeChannelDividor);
                // Each row alternates value and point fields, so half of the fields are values:
                // 200 rows of 8 fields give 800 values and 800 points. Sizes are taken from the
                // first row.
                double[] buffer = new double[dataArray.Length * channels.Length / 2];
                int[] bufferPoints = new int[dataArray.Length * channels.Length / 2];

                foreach (string line in dataArray)
                {
                    int index = 0;

                    foreach (string val in line.Split(ScopeChannelDividor))
                    {
                        int processIndex;
                        // Even positions in a row are values parsed with ConvertToDoubleVal; odd
                        // positions are parsed as integers.
                        Math.DivRem(index, 2, out processIndex);

                        if (processIndex ==0)
                        {
                            buffer[i0++] = ConvertToDoubleVal(val);
                            index++;
                        }
                        else
                        {
                            bufferPoints[i1++] = Convert.ToInt32(val);
                            index++;
                        }
                    }
                }

                // Without triggering, a max time beyond the visible window is reset to 0: above
                // 600 in auto time scale, or above ten times the manual scale, e.g. above 50 when
                // the manual scale is 5.
                if (!IsTriggerEnabled)
                {
                    if (driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.IsAutoTimeScale)
                    {
                        if (maxTime > 600)
                            maxTime = 0;
                    }
                    else if (maxTime > driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.ManualTimeScale * 10)
                        maxTime = 0;
                }

                // Trace updates are switched off around LoadData and CheckTimeScale and switched
                // back on afterwards.
                driveSystem.SelectedScopeDrive.ScopeViews.ScopeView.AllowTraceUpdate = false;
                driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.AllowTraceUpdate = false;
                driveSystem.SelectedScopeDrive.ScopeViews.LoggingControllerView.LoadData(SettingItems.ToArray(), interval, buffer, bufferPoints, dataArray.Length, maxTime);
                scopeViews.MiniScopeView.CheckTimeScale();  // 由于数据加载发生了Timebase达到条件，所以检查自动更新模式下的正确刻度
                driveSystem.SelectedScopeDrive.ScopeViews.ScopeView.AllowTraceUpdate = true;
                driveSystem.SelectedScopeDrive.ScopeViews.MiniScopeView.AllowTraceUpdate = true;

                // Binding happens last, with offset copying still disabled, so the setter does not
                // copy channelOffsets into the views.
                this.ScopeViews = driveSystem.SelectedScopeDrive.ScopeViews;
            }
            catch
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                csvDrive.RequestRemoval();
                DisableChannelOffsetUpdate = false;
                return false;
            }

            DisableChannelOffsetUpdate = false;
            return true;

        }

        /// <summary>
        /// Applies a settings file, which holds no data, to currentDrive's views. The file's device
        /// type must share currentDrive's upper four type bits, otherwise nothing changes. Fields
        /// follow ScopeSettings, both views get triggering on exactly when the mode is SingleShot,
        /// and channels are cleared and reselected as in SetScopePropertiesFromFile.
        /// </summary>
        private bool SetScopeSettingsFromFile(string filename, DriveView currentDrive)
        {
            try
            {
                DisableChannelOffsetUpdate = true;

                string regNames;
                string plotSetting;
                string xsetting;
                int deviceType;
                string errorMessage;

                if (!driveSystem.GetScopeSettingFromFile(filename, out regNames, out plotSetting, out xsetting, out deviceType, out errorMessage))
                {
                    MainWindow.ShowErrorMessage(errorMessage);
                    DisableChannelOffsetUpdate = false;
                    return false;
                }
                
                // Example: a file of type 0x1200 loads onto a drive of type 0x1ABC but not onto
                // one of type 0x2ABC.
                if ((deviceType & 0xF000) != (currentDrive.Drive.DriveTypeCode & 0xF000))
                {
                    MainWindow.ShowErrorMessage(Strings.DriveSupportDriveTypeNotMatchDrive);
                    DisableChannelOffsetUpdate = false;
                    return false;
                }

                // Read scope file
                string[] channelNames = regNames.Split(ScopeChannelDividor);
                string[] channelSettings = plotSetting.Split(ScopeChannelDividor);
                string[] xSettings = xsetting.Split(ScopeInternalDividor);

                LoggingTriggerModes triggerMode = (LoggingTriggerModes)Enum.Parse(typeof(LoggingTriggerModes), xSettings[0]);
                currentDrive.ScopeViews.LoggingControllerView.TriggerMode = triggerMode;
                currentDrive.ScopeViews.LoggingControllerView.DigitalInputLine = Convert.ToInt16(xSettings[2]);
                currentDrive.ScopeViews.LoggingControllerView.TripCode = Convert.ToInt16(xSettings[12]);

                LoggingTriggerEvents triggerEvent = (LoggingTriggerEvents)Enum.Parse(typeof(LoggingTriggerEvents), xSettings[1]);
                currentDrive.ScopeViews.LoggingControllerView.TriggerEvent = triggerEvent;
                LoggingEdge edge = (LoggingEdge)Enum.Parse(typeof(LoggingEdge), xSettings[3]);
                currentDrive.ScopeViews.LoggingControllerView.Edge = edge;
                currentDrive.ScopeViews.LoggingControllerView.Interval = ConvertToDoubleVal(xSettings[4]);
                triggerLevel = ConvertToDoubleVal(xSettings[5]);
                currentDrive.ScopeViews.LoggingControllerView.TriggerLevel = triggerLevel;
                currentDrive.ScopeViews.LoggingControllerView.PreTriggerPercentage = ConvertToDoubleVal(xSettings[6]);
                currentDrive.ScopeViews.MiniScopeView.IsAutoTimeScale = Convert.ToBoolean(xSettings[7]);
                currentDrive.ScopeViews.MiniScopeView.ManualTimeScale = ConvertToDoubleVal(xSettings[8]);
                currentDrive.ScopeViews.LoggingControllerView.LogToFileEnabled = Convert.ToBoolean(xSettings[9]);
                currentDrive.ScopeViews.LoggingControllerView.LogInterval = ConvertToDoubleVal(xSettings[10]);
                currentDrive.ScopeViews.LoggingControllerView.LogFileSize = Convert.ToInt32(xSettings[11]);
                

                loggingControl.LoggingControllerView = currentDrive.ScopeViews.LoggingControllerView;
                loggingControl.MiniScopeView = currentDrive.ScopeViews.MiniScopeView;
                
                bool isTriggerMode = (triggerMode == LoggingTriggerModes.SingleShot ? true : false);
                int[] regAddresses = new int[4];
                bool[] driveInRPMs = new bool[4];
                bool[] driveInPercents = new bool[4];
                int channelIndex = 0;

                currentDrive.ScopeViews.ScopeView.IsTriggerEnabled = isTriggerMode;
                currentDrive.ScopeViews.MiniScopeView.TriggerMode = isTriggerMode;

                // 读取所有注册
                foreach (string paras in channelNames)
                {
                    if (paras.Contains(ScopeInternalDividor.ToString()))
                    {
                        string[] setting = paras.Split(ScopeInternalDividor);

                        regAddresses[channelIndex] = Convert.ToInt32(setting[1]);
                        driveInRPMs[channelIndex] = Convert.ToBoolean(setting[2]);
                        driveInPercents[channelIndex] = Convert.ToBoolean(setting[3]);
                    }
                    channelIndex++;
                }

                // 先重置所有的item项为-1
                foreach (ChannelControl var in channelControls)
                {
                    var.ManualChannelChange(-1, false, false);
                }

                newTriggerLevel = true;

                // 再逐一读出对应的item项
                bool findItem = true;
                // Same matching and 102/119 to 159 retry as for data files, without collecting
                // SettingItems because no data is loaded.
                for (int i = 0; i < regAddresses.Length; i++)
                {
                    foreach (LoggableItemDefinition var in scopeViews.LoggableItemList)
                    {
                        if (var.Address == regAddresses[i] && var.SpeedInRPM == driveInRPMs[i] && var.DisplayPercent == driveInPercents[i])
                        {
                            findItem = true;
                            channelControls[i].ManualChannelChange(var.Address, var.SpeedInRPM, var.DisplayPercent);
                            break;
                        }
                        findItem = false;
                    }

                    if (!findItem)
                    {
                        if (regAddresses[i] == 102 || regAddresses[i] == 119)
                        {
                            regAddresses[i] = 159;
                            i--;
                        }
                    }
                }

                newTriggerLevel = true;

                // 最后加载channel Setting
                for (int i = 0; i < channelControls.Count; ++i)
                {
                    if (channelSettings.Length > i && channelSettings[i] != "")
                    {
                        string[] setting = channelSettings[i].Split(ScopeInternalDividor);
                        channelControls[i].ExternalUpdate(ConvertToDoubleVal(setting[0]), ConvertToDoubleVal(setting[1]));
                        // Unlike data files, each non-empty channel entry here needs all four
                        // fields; a shorter entry throws and ends in the open-error message.
                        channelOffsets[i] = ConvertToDoubleVal(setting[1]);
                        channelControls[i].ExternalUpdateChannel(Convert.ToBoolean(setting[2]), Convert.ToBoolean(setting[3]));
                    }
                }

                this.ScopeViews = currentDrive.ScopeViews;
            }
            catch
            {
                MainWindow.ShowErrorMessage(Strings.scopeErrorOpenText);
                DisableChannelOffsetUpdate = false;
                return false;
            }

            DisableChannelOffsetUpdate = false;

            return true;
        }

        /// <summary>
        /// Copies trigger, time-scale and log-to-file settings and both trigger flags from one
        /// drive's views to another's. Channel items are not copied here. Any exception, such as
        /// from a drive without views, is swallowed and leaves the remaining fields uncopied.
        /// </summary>
        private void CopyScopeSettings(DriveView sourceDrive, DriveView targetDrive)
        {
            try
            {
                targetDrive.ScopeViews.LoggingControllerView.TriggerMode = sourceDrive.ScopeViews.LoggingControllerView.TriggerMode;
                targetDrive.ScopeViews.LoggingControllerView.DigitalInputLine = sourceDrive.ScopeViews.LoggingControllerView.DigitalInputLine;
                targetDrive.ScopeViews.LoggingControllerView.TripCode = sourceDrive.ScopeViews.LoggingControllerView.TripCode;
                targetDrive.ScopeViews.LoggingControllerView.TriggerEvent = sourceDrive.ScopeViews.LoggingControllerView.TriggerEvent;
                targetDrive.ScopeViews.LoggingControllerView.Edge = sourceDrive.ScopeViews.LoggingControllerView.Edge;
                targetDrive.ScopeViews.LoggingControllerView.Interval = sourceDrive.ScopeViews.LoggingControllerView.Interval;

                // The copied level is also kept in triggerLevel for the next one-shot channel 0
                // update.
                triggerLevel = sourceDrive.ScopeViews.LoggingControllerView.TriggerLevel;
                targetDrive.ScopeViews.LoggingControllerView.TriggerLevel = triggerLevel;
                targetDrive.ScopeViews.LoggingControllerView.PreTriggerPercentage = sourceDrive.ScopeViews.LoggingControllerView.PreTriggerPercentage;
                targetDrive.ScopeViews.MiniScopeView.IsAutoTimeScale = sourceDrive.ScopeViews.MiniScopeView.IsAutoTimeScale;
                targetDrive.ScopeViews.MiniScopeView.ManualTimeScale = sourceDrive.ScopeViews.MiniScopeView.ManualTimeScale;
                targetDrive.ScopeViews.LoggingControllerView.LogToFileEnabled = sourceDrive.ScopeViews.LoggingControllerView.LogToFileEnabled;
                targetDrive.ScopeViews.LoggingControllerView.LogInterval = sourceDrive.ScopeViews.LoggingControllerView.LogInterval;
                targetDrive.ScopeViews.LoggingControllerView.LogFileSize = sourceDrive.ScopeViews.LoggingControllerView.LogFileSize;

                targetDrive.ScopeViews.ScopeView.IsTriggerEnabled = sourceDrive.ScopeViews.ScopeView.IsTriggerEnabled;
                targetDrive.ScopeViews.MiniScopeView.TriggerMode = sourceDrive.ScopeViews.MiniScopeView.TriggerMode;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns the raw trigger array read from the drive into single-shot settings on the
        /// selected drive's views and reselects its channels. settings[1] of 1 means Level, 2
        /// DigitalInput, anything else Trip; settings[2] of 0 means falling edge, otherwise rising;
        /// settings[6] is the input line and settings[15], when present, the trip code. The time
        /// scale resets to auto with a manual scale of 5.
        /// </summary>
        private void SetScopePropertiesFromDrive(int[] settings, bool isSpeedInRpm)
        {
            // Read drive setting
            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.TriggerMode = LoggingTriggerModes.SingleShot;

            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.DigitalInputLine = settings[6];

            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.TripCode = settings.Length > 15 ? settings[15] : 0;

            LoggingTriggerEvents triggerEvent = LoggingTriggerEvents.Trip;

            switch (settings[1])
            {
                case 1: triggerEvent = LoggingTriggerEvents.Level; break;
                case 2: triggerEvent = LoggingTriggerEvents.DigitalInput; break;
                default: break;
            }

            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.TriggerEvent = triggerEvent;

            LoggingEdge edge = (settings[2] == 0 ? LoggingEdge.FallingEdge : LoggingEdge.RisingEdge);
            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.Edge = edge;

            // Byte pairs combine high byte first: settings[7] = 0x01 and settings[8] = 0xF4 give
            // 500, so an interval of 0.5.
            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.Interval = (double)((settings[7] << 8) + settings[8]) / 1000;

            LoggableItemDefinition definition = null;
            // A level trigger takes the first item at settings[11]'s address that either does not
            // use motor poles or uses them with the drive's RPM flag. The raw value (settings[3]
            // << 8) + settings[4] goes through CalculateRealValue and is divided by 10 to the
            // item's Resolution; a result of 300 with Resolution 1 gives 30. Without an item the
            // divisor is 1.
            if (settings[11] != 0 && triggerEvent == LoggingTriggerEvents.Level)
            {
                foreach (LoggableItemDefinition var in scopeViews.LoggableItemList)
                {
                    if (var.Address == settings[11])
                    {
                        if (var.UseMotorPoles && var.SpeedInRPM == isSpeedInRpm)
                        {
                            definition = var;
                            break;
                        }
                        else if (!var.UseMotorPoles)
                        {
                            definition = var;
                            break;
                        }
                    }
                }

                triggerLevel = scopeViews.LoggingController.CalculateRealValue((settings[3] << 8) + settings[4], definition) / Math.Pow(10, definition?.Resolution ?? 0);
                driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.TriggerLevel = triggerLevel;
            }
            else
            {
                triggerLevel = 0;
                driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.TriggerLevel = triggerLevel;
            }

            // Pre-trigger count over NumbersTriggerDatas as a rounded percentage: settings[9] = 0
            // and settings[10] = 250 with 1000 trigger samples give 25.
            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.PreTriggerPercentage = Math.Round(((settings[9] << 8) + settings[10]) * 100.0 / driveSystem.SelectedDrive.Drive.ScopeProperty.NumbersTriggerDatas);

            driveSystem.SelectedDrive.ScopeViews.MiniScopeView.IsAutoTimeScale = true;
            driveSystem.SelectedDrive.ScopeViews.MiniScopeView.ManualTimeScale = 5;

            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.StartButtonEnabled = true;

            loggingControl.LoggingControllerView = driveSystem.SelectedDrive.ScopeViews.LoggingControllerView;
            loggingControl.MiniScopeView = driveSystem.SelectedDrive.ScopeViews.MiniScopeView;

            driveSystem.SelectedDrive.ScopeViews.ScopeView.IsTriggerEnabled = true;
            driveSystem.SelectedDrive.ScopeViews.MiniScopeView.TriggerMode = true;

            // 由于存在限制，最开始需要重置待读取的
            int[] regAddresses = new int[4];
            bool[] driveInRPMs = new bool[4];
            bool[] driveInPercents = new bool[4];

            // 设置一个Index替位符
            int channelIndex = 0;

            // Slots 0 to 3 take the addresses in settings[11] to settings[14]; slots whose value
            // is not positive keep address 0. Every slot gets the drive's RPM flag and percent
            // false.
            for(int i=11; i<15; i++)
            {
                if (settings[i] > 0)
                {
                    regAddresses[channelIndex] = settings[i];
                    driveInRPMs[channelIndex] = isSpeedInRpm;
                    driveInPercents[channelIndex] = false;
                }
                channelIndex++;
            }

            // 先重置
            foreach (ChannelControl ctrl in channelControls)
            {
                ctrl.ManualChannelChange(-1, false, false);
            }

            // 再读取
            newTriggerLevel = true;

            // Matching differs from file loads: items using motor poles must match the RPM flag,
            // other items must have DisplayPercent false; the first item passing is selected for
            // that slot.
            for (int i = 0; i < regAddresses.Length; i++)
            {
                foreach (LoggableItemDefinition var in scopeViews.LoggableItemList)
                {
                    if (var.Address == regAddresses[i])
                    {
                        if(var.UseMotorPoles)
                        {
                            if (var.SpeedInRPM != driveInRPMs[i])
                                continue;
                        }
                        else if(var.DisplayPercent != driveInPercents[i])
                            continue;

                        channelControls[i].ManualChannelChange(var.Address, var.SpeedInRPM, var.DisplayPercent);
                        break;
                    }
                }
            }

            // Re-armed after channel 0 has consumed the flag.
            newTriggerLevel = true;

            driveSystem.SelectedDrive.ScopeViews.LoggingControllerView.StartButtonEnabled = true;

            this.ScopeViews = driveSystem.SelectedDrive.ScopeViews;
        }

        private void OnChannelControlVisibilityStateChanged(ChannelControl channelControl, bool visible)
        {
            int channelIndex = channelControls.IndexOf(channelControl);            
        }

        /// <summary>
        /// Expanding a channel control selects that channel in the main scope; collapsing changes
        /// nothing.
        /// </summary>
        private void OnChannelControlExpansionStateChanged(ChannelControl channelControl, bool isExpanded)
        {
            int expandedChannelIndex = channelControls.IndexOf(channelControl);

            // If expanding a channel, select it in the scope view
            if (isExpanded)
            {
                for (int i = 0; i < channelControls.Count; ++i)
                {
                    if (i == expandedChannelIndex) 
                    {
                        scopeViews.ScopeView.SelectedChannel = expandedChannelIndex;                       
                    }
                }
            }
        }

        /// <summary>
        /// Moving the main cursor sets IsCursorMoving on each control whose channel has an item and
        /// shows that channel's value at the cursor sample.
        /// </summary>
        private void OnScopeCursorMoved(int cursorIndex)
        {
            for (int i = 0; i < channelControls.Count; ++i)
            {
                if (scopeViews.ScopeView.GetChannel(i).ItemDefinition != null)
                {
                    channelControls[i].IsCursorMoving = true;
                    channelControls[i].Value = scopeViews.ScopeView.GetValueAtCursor(i, cursorIndex);
                }
            }
        }

        private void OnSelectedTimeRangeChanged(double minTime, double maxTime)
        {
            scopeViews.ScopeView.SetDisplayedTimeRange(minTime, maxTime);
        }

        /// <summary>
        /// While the mini-scope cursors are moving, values are refreshed at the main cursor's
        /// index; an index of -1 is skipped.
        /// </summary>
        private void OnMiniCursorMovingChanged(bool isMoving)
        {
            if (scopeViews.ScopeView.CursorIndex == -1 || !isMoving)
                return;

            for (int i = 0; i < channelControls.Count; ++i)
            {
                if (scopeViews.ScopeView.GetChannel(i).ItemDefinition != null)
                {
                    channelControls[i].Value = scopeViews.ScopeView.GetValueAtCursor(i, scopeViews.ScopeView.CursorIndex);
                }
            }
        }

        /// <summary>
        /// Values arrive in channel order and are written to controls 0, 1, 2 and so on.
        /// </summary>
        private void OnChannelValuesChanged(IEnumerable<double> values)
        {
            int channel = 0;
            foreach (double value in values)
            {
                channelControls[channel++].Value = value;
            }
        }

        /// <summary>
        /// The newly logged table is loaded into both the main and the mini scope.
        /// </summary>
        private void OnLoggedDataTableCreated(LoggedDataTable dataTable)
        {
            scopeViews.ScopeView.LoadData(dataTable);
            scopeViews.MiniScopeView.LoadData(dataTable);
        }
        /// <summary>
        /// Passes a control's new item to the logging controller and both scopes, copies its stored
        /// offset unless suppressed, and auto-scales it. A change on channel 0 also updates the
        /// logging control's trigger level. Then paired items are checked: for each address pair
        /// 152/153, 154/155 and 165/166, when both are shown the second's control is disabled and
        /// highlighted and the first's auto-scale setting is updated with true.
        /// </summary>
        private void OnChannelDefinitionChanged(ChannelControl channelControl, LoggableItemDefinition itemDefinition)
        {
            int channelIndex = 0;

            if (scopeViews.LoggingControllerView != null)
            {
                // Register definition change with view controllers
                for (channelIndex = 0; channelIndex < scopeViews.LoggingControllerView.NumberOfChannels; ++channelIndex)
                {
                    if (channelControls[channelIndex] == channelControl)
                    {
                        scopeViews.LoggingControllerView.ConfigureChannel(channelIndex, itemDefinition);
                        scopeViews.ScopeView.GetChannel(channelIndex).ItemDefinition = itemDefinition;
                        scopeViews.MiniScopeView.GetChannel(channelIndex).ItemDefinition = itemDefinition;
                        if (!DisableChannelOffsetUpdate)
                        {
                            scopeViews.ScopeView.GetChannel(channelIndex).ChannelOffset = channelOffsets[channelIndex];
                            scopeViews.ScopeView.GetChannel(channelIndex).DefaultChannelOffset = channelOffsets[channelIndex];
                            scopeViews.MiniScopeView.GetChannel(channelIndex).ChannelOffset = channelOffsets[channelIndex];
                            scopeViews.MiniScopeView.GetChannel(channelIndex).DefaultChannelOffset = channelOffsets[channelIndex];
                        }
                        channelControls[channelIndex].AutoScale();
                        break;
                    }
                }
            }
            // channelIndex is 0 here when control 0 matched or when no logging controller exists;
            // a control that matched nothing leaves it at NumberOfChannels.
            if (loggingControl != null && channelIndex == 0)
            {
                loggingControl.UpdateTriggerLevel(scopeViews.ScopeView.GetChannel(channelIndex), newTriggerLevel ? triggerLevel : 0);
                newTriggerLevel = false;
            }

            // Slots 0 to 3 mark addresses 152 to 155 and slots 4 and 5 mark 165 and 166, e.g. 165
            // - 161 = 4.
            bool[] driveMonitors = new bool[6]; // L0,L1,L2,L3,InB3, InB4;

            foreach (ChannelControl var in channelControls)
            {
                if(var.ScopeChannelView != null)
                {
                    if (var.ScopeChannelView.ItemDefinition != null)
                    {
                        if (var.ScopeChannelView.ItemDefinition.Address >= 152 && var.ScopeChannelView.ItemDefinition.Address <= 155)
                        {
                            driveMonitors[var.ScopeChannelView.ItemDefinition.Address - 152] = true;
                        }
                        else if (var.ScopeChannelView.ItemDefinition.Address == 165 || var.ScopeChannelView.ItemDefinition.Address == 166)
                        {
                            driveMonitors[var.ScopeChannelView.ItemDefinition.Address - 161] = true;
                        }
                    }
                    // Every bound control is reset first, so a control whose pair is no longer
                    // complete loses its disabled and highlighted state.
                    var.DisableChannelSetting = false;
                    var.ShowHighlightInfo(false);
                    var.UpdateAutoScaleSetting(false);   
                }
            }

            // Example: with 152 and 153 both shown, 153's control is disabled and highlighted and
            // 152's auto-scale setting is updated with true.
            if ((driveMonitors[0] && driveMonitors[1])
                || (driveMonitors[2] && driveMonitors[3])
                || (driveMonitors[4] && driveMonitors[5]))
            {
                foreach (ChannelControl var in channelControls)
                {
                    if (var.ScopeChannelView?.ItemDefinition != null)
                    {
                        if (driveMonitors[0] && driveMonitors[1] && var.ScopeChannelView.ItemDefinition.Address == 153)
                        {
                            var.DisableChannelSetting = true;
                            var.ShowHighlightInfo(true);
                        }
                        else if (driveMonitors[2] && driveMonitors[3] && var.ScopeChannelView.ItemDefinition.Address == 155)
                        {
                            var.DisableChannelSetting = true;
                            var.ShowHighlightInfo(true);
                        }
                        else if (driveMonitors[4] && driveMonitors[5] && var.ScopeChannelView.ItemDefinition.Address == 166)
                        {
                            var.DisableChannelSetting = true;
                            var.ShowHighlightInfo(true);
                        }

                        if (driveMonitors[0] && driveMonitors[1] && var.ScopeChannelView.ItemDefinition.Address == 152)
                        {
                            var.UpdateAutoScaleSetting(true);
                        }
                        else if (driveMonitors[2] && driveMonitors[3] && var.ScopeChannelView.ItemDefinition.Address == 154)
                        {
                            var.UpdateAutoScaleSetting(true);
                        }
                        else if (driveMonitors[4] && driveMonitors[5] && var.ScopeChannelView.ItemDefinition.Address == 165)
                        {
                            var.UpdateAutoScaleSetting(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Locks or unlocks the panel for a logging state. Idle and PauseWaitingTrigger unlock
        /// channel inputs, mini-scope interaction, trigger arrows, print, file-setting and firmware
        /// items and hide the comms indicator. Any other state locks them, shows a flashing green
        /// comms LED and, for UploadingData, the progress text and indicator.
        /// </summary>
        private void OnLoggingStateChanged(LoggingState state)
        {
            foreach (ChannelControl channel in channelControls)
            {
                channel.IsInputSelectionEnabled = ((state == LoggingState.Idle || state == LoggingState.PauseWaitingTrigger) ? true : false);

                miniScopeControl.IsInteractionEnabled = ((state == LoggingState.Idle || state == LoggingState.PauseWaitingTrigger) ? true : false);
                miniScopeControl.Visibility = ((state == LoggingState.Idle || state == LoggingState.PauseWaitingTrigger) ? Visibility.Visible : Visibility.Hidden);
                scopeDisplayControl.triggerDelayArrow.IsEnabled = ((state == LoggingState.Idle || state == LoggingState.PauseWaitingTrigger) ? true : false);
                scopeDisplayControl.triggerOffsetArrow.IsEnabled = ((state == LoggingState.Idle || state == LoggingState.PauseWaitingTrigger) ? true : false);


                // Auto-scaled channels get minimum and maximum reset to 0 whenever the state is
                // Logging or UploadingData.
                if (channel.ScopeChannelView.IsAutoScaled)
                {
                    if (state == LoggingState.Logging || state == LoggingState.UploadingData)
                    {
                        channel.MaximumValue = 0;
                        channel.MinimumValue = 0;
                    }
                }
            }


            switch (state)
            {
                case LoggingState.Idle:
                case LoggingState.PauseWaitingTrigger:

                    // Ethernet module upgrade needs Ethernet comms and the stick upgrade wired
                    // comms; the drive firmware items ask ParameterToolControl.
                    EthernetFirmwareUpgradeMenuItem.IsEnabled = (driveSystem.CommsType == CommsType.Ethernet);
                    OptistickFirmwareUpgradeMenuItem.IsEnabled = (driveSystem.CommsType == CommsType.Wired);
                    firmwareUpgradeMenuItem.IsEnabled = ParameterToolControl.IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    firmwareP2toPMMenuItem.IsEnabled = ParameterToolControl.IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    firmwarePMtoP2MenuItem.IsEnabled = ParameterToolControl.IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    firmwareP2toSolarMenuItem.IsEnabled = ParameterToolControl.IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    firmwareSolartoP2MenuItem.IsEnabled = ParameterToolControl.IsDriveFirmwareUpdateAllowed(driveSystem.CommsType);
                    languageChangeMenuItem.IsEnabled = true;

                    SetReadDataButtonEnable(driveSystem.SelectedDrive);
                    sampleOffButton.IsEnabled = false;
                    sampleOnButton.IsEnabled = true;

                    commsTextBlock.Visibility = Visibility.Collapsed;
                    statusTextBlock.Visibility = Visibility.Visible;
                    commsLedControl.Visibility = Visibility.Collapsed;
                    commsLedControl.State = LedControl.States.Off;

                    progressTextBlock.Text = "";
                    ProgressIndicator.IsVisible = false;

                    printMenuItem.IsEnabled = true;
                    printButton.IsEnabled = true;
                    backgroundColorComboBox.IsEnabled = true;
                    loadSettingButton.IsEnabled = true;
                    saveSettingButton.IsEnabled = true;
                    
                    loadConfigMenuItem.IsEnabled = true;
                    saveConfigMenuItem.IsEnabled = true;

                    break;
                default:

                    // Unavailable
                    firmwareUpgradeMenuItem.IsEnabled = false;
                    OptistickFirmwareUpgradeMenuItem.IsEnabled = false;
                    EthernetFirmwareUpgradeMenuItem.IsEnabled = false;
                    firmwareP2toPMMenuItem.IsEnabled = false;
                    firmwarePMtoP2MenuItem.IsEnabled = false;
                    firmwareP2toSolarMenuItem.IsEnabled = false;
                    firmwareSolartoP2MenuItem.IsEnabled = false;
                    languageChangeMenuItem.IsEnabled = false;

                    // Unavailable
                    readDataButton.IsEnabled = false;
                    scopeDisplayControl.HighlightSample = false;
                    sampleOffButton.IsEnabled = false;
                    sampleOnButton.IsEnabled = false;

                    commsTextBlock.Visibility = Visibility.Visible;
                    commsTextBlock.Text = Strings.statusBarCommsLabel + " - " + driveSystem.CommsSettingDescription(false);
                    statusTextBlock.Visibility = Visibility.Collapsed;
                    commsLedControl.Visibility = Visibility.Visible;
                    commsLedControl.State = LedControl.States.FlashingGreen;

                    // Only an upload shows the progress text and indicator; the Idle and
                    // PauseWaitingTrigger branch clears both.
                    if (state == LoggingState.UploadingData)
                    {
                        progressTextBlock.Text = Strings.scopeLoggingTriggerData;
                        ProgressIndicator.IsVisible = true;
                    }


                    // Unavailable
                    printMenuItem.IsEnabled = false;
                    printButton.IsEnabled = false;
                    backgroundColorComboBox.IsEnabled = false;
                    loadSettingButton.IsEnabled = false;
                    saveSettingButton.IsEnabled = false;
                    
                    loadConfigMenuItem.IsEnabled = false;
                    saveConfigMenuItem.IsEnabled = false;

                    break;
            }

        }
        /// <summary>
        /// Opens a file requested at startup once the display has finished its first layout; the
        /// flag is cleared first so later notifications do nothing, and any exception from
        /// Initialise is swallowed.
        /// </summary>
        private void OnScopeDisplayInitialFinished(bool isFinished)
        {
            if (!isFinished)
                return;

            if (!this.InitialiseRequest)
                return;

            try
            {       
                this.InitialiseRequest = false;
                Initialise(this.InitialiseFilePath);
            }
            catch { }
        }
        #endregion

        #region File Loading and Saving
        /// <summary>
        /// Parses numbers written in either decimal style: text with a comma is read with fr-FR
        /// rules, other text with en-US rules. Example: "1,5" gives 1.5 and "2.25" gives 2.25.
        /// </summary>
        private double ConvertToDoubleVal(string value)
        {
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo provider1 = new System.Globalization.CultureInfo("fr-FR");
            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Number;

            double result = 0;

            if (value.Contains(","))
            {
                if (Double.TryParse(value, style, provider1, out double value1))
                    result = Convert.ToDouble(value, provider1);
            }
            else
                result = Convert.ToDouble(value, provider);

            return result;
        }
        
        #endregion

        #region InVirtue Helper#
        /// <summary>
        /// Dispatcher targets taking an object[] of control and value; LedControlUpdate ignores
        /// arguments that are not two items, a LedControl and a state.
        /// </summary>
        private delegate void SetLedControlDelegate(object[] arguments);
        private void LedControlUpdate(object[] arguments)
        {
            if (arguments.Length != 2) return;

            if (arguments[0] is LedControl && arguments[1] is LedControl.States)
            {
                ((LedControl)arguments[0]).State = (LedControl.States)(arguments[1]);
            }
        }

        private delegate void SetLedTextDelegate(object[] arguments);
        /// <summary>
        /// Ignores arguments that are not two items, a TextBlock and a string.
        /// </summary>
        private void LedTextUpdate(object[] arguments)
        {
            if (arguments.Length != 2) return;

            if (arguments[0] is TextBlock && arguments[1] is string)
            {
                ((TextBlock)arguments[0]).Text = (string)arguments[1];
            }
        }
        #endregion
    }
}
