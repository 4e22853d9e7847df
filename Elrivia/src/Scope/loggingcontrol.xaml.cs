/*
 * Code-behind for a WPF panel that sets up data logging on a drive: sampling interval, trigger
 * mode and event, trigger level, pre-trigger percentage, log file options and the mini scope time
 * base. User edits go from combo boxes, check boxes and stepper models into the
 * LoggingControllerView. Trigger level and pre-trigger values are also mirrored to the ScopeView,
 * and both views raise events that push values back into the controls. The selection handlers use
 * ScopeView and MiniScopeView, and the LoggingControllerView setter changes combo selections, so
 * those views need to be assigned before it. Flags such as updatePretrigger, stepperEventsEnabled
 * and the scope's UpdateTriggerProperty keep these round trips from overwriting or echoing values.
 * Starting a run checks the drive, may warn the user, then calls Start and locks the settings
 * until OnStateChanged reports Idle or PauseWaitingTrigger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using DriveSupport;

namespace Elrivia.Scope
{
    public partial class LoggingControl : System.Windows.Controls.UserControl
    {
        bool isExpanded = true;
        /// <summary>
        /// Cleared once the user accepts the warning about existing trigger data, so later starts
        /// in this control's lifetime skip the dialog. Declining leaves it set.
        /// </summary>
        bool showWarningMessage = true;
        /// <summary>
        /// Only OnScaleValueChanged checks this flag. The trigger and pre-trigger handlers always
        /// run and rely on their own equality checks to avoid echoing values back.
        /// </summary>
        bool stepperEventsEnabled = true;

        readonly DoubleStepperControlModel samplingStepperModel;
        /// <summary>
        /// Not readonly because UpdateTriggerLevel(channel, level) replaces it with a model ranged
        /// to the first scope channel's item.
        /// </summary>
        DoubleStepperControlModel triggerLevelStepperModel;
        readonly DoubleStepperControlModel preTriggerStepperModel;
        /// <summary>
        /// Limits the manual time base to the fixed s/div steps given in the constructor.
        /// </summary>
        readonly NonLinearDoubleStepperControlModel scaleStepperModel;

        /// <summary>
        /// Display labels for the log interval combo, parallel to valueListOfInterval: the same
        /// index gives the same duration, e.g. index 5 is "1min" and 60 seconds.
        /// </summary>
        string[] listOfIntervals;
        /// <summary>
        /// Preset sampling intervals in milliseconds. The handlers read sampling combo index 0 as
        /// the user-defined interval, so entry i of this list sits at combo index i+1.
        /// </summary>
        private readonly List<double> allowableIntervals = new System.Collections.Generic.List<double>();
        double[] valueListOfInterval;
        /// <summary>
        /// Cleared while LoggingControllerView is being assigned. The trigger event handler runs on
        /// the combo selection, and this stops it from replacing the stored pre-trigger percentage
        /// with its 90 or 10 percent default.
        /// </summary>
        bool updatePretrigger = true;

        private LoggingControllerView loggingControllerView;
        public LoggingControllerView LoggingControllerView
        {
            get { return loggingControllerView; }
            // Detaches the handlers from the old view before attaching them to the new one, so
            // events from a replaced view no longer reach this control.
            set 
            {
                updatePretrigger = false;
                if (loggingControllerView != null)
                {
                    loggingControllerView.StateChanged -= OnStateChanged;
                    loggingControllerView.TriggerSettingsChanged -= OnTriggerSettingsChanged;
                    loggingControllerView.ChannelConfigurationChanged -= OnChannelConfigurationChanged;
                }
                loggingControllerView = value;
                if (loggingControllerView != null)
                {
                    // Initialise all values based on the loggingController value
                    // Update the GUi controls next
                    LogFolderTextBox.Text = loggingControllerView.LogFileName;
                    // Saved because the combo selections below run handlers that can reset the
                    // trigger level. The Level path rebuilds the stepper at level 0, clamped to
                    // the channel range. The saved value is reapplied after those handlers have
                    // run.
                    double storedTriggerLevel = loggingControllerView.TriggerLevel;
                    // The enum value is cast straight to a combo index, so the combo order follows
                    // LoggingTriggerModes. The same holds for Edge and the slope combo below.
                    triggerModeComboBox.SelectedIndex = (int)loggingControllerView.TriggerMode;
                    // Changing SelectedIndex raises SelectionChanged, so this runs
                    // OnTriggerEventSelectionChanged, which uses scopeView and writes the event
                    // back to the controller.
                    triggerEventComboBox.SelectedIndex = GetIndexOfTriggerEvent(loggingControllerView.TriggerEvent);
                    // GetIndexOfTripCode walks LoggingTripCodeList, so the list must already be
                    // set when the stored code is not NoTrip. The tooltip line below needs an item
                    // to be selected.
                    triggerTripCodeComboBox.SelectedIndex = GetIndexOfTripCode(loggingControllerView.TripCode);
                    triggerTripCodeComboBox.ToolTip = triggerTripCodeComboBox.SelectedItem.ToString();
                    triggerSlopeComboBox.SelectedIndex = (int)loggingControllerView.Edge;
                    logToFileCheckBox.IsChecked = loggingControllerView.LogToFileEnabled;
                    logFileDetailsStackPanel.IsEnabled = loggingControllerView.LogToFileEnabled;
                    triggerLevelStepperModel.Value = loggingControllerView.TriggerLevel;
                    preTriggerStepperModel.Value = loggingControllerView.PreTriggerPercentage;
                    // Interval is held in seconds and the presets in milliseconds. For example,
                    // 0.02 s becomes 20, which is found at list position 4, so ind is 5. A value
                    // not in the list gives Count + 1, which the test below detects.
                    int ind = GetIndexOfSampleInterval(loggingControllerView.Interval*1000);
                    if (ind > allowableIntervals.Count)
                    {
                        // Keeps the unlisted interval as a user-defined value in whole
                        // milliseconds and selects the user entry at index 0.
                        loggingControllerView.UserInterval = (int)(loggingControllerView.Interval * 1000);
                        samplingStepperModel.Value = loggingControllerView.UserInterval;
                        samplingIntervalEventComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        samplingIntervalEventComboBox.SelectedIndex = ind;
                    }
                    // Maps seconds back to a combo position, e.g. a LogInterval of 300 selects
                    // index 6 ("5min").
                    logIntervalComboBox.SelectedIndex = GetIndexOfLogInterval(loggingControllerView.LogInterval);
                    
                    // Reapplied after every selection above has run its handler, restoring the
                    // values read before them.
                    triggerLevelStepperModel.Value = storedTriggerLevel;
                    preTriggerStepperModel.Value = loggingControllerView.PreTriggerPercentage;
                    if (loggingControllerView.TriggerItemDefinition == null)
                    {
                        triggerLevelStepperControl.Postfix = "";
                    }
                    else
                    {
                        triggerLevelStepperControl.Postfix = " " + loggingControllerView.TriggerItemDefinition.Units;
                    }
                    // Restores the start button state that OnChannelConfigurationChanged last
                    // stored on the controller.
                    startStopButton.IsEnabled = loggingControllerView.StartButtonEnabled;
                    // Subscribed only after the controls are filled, so any events the controller
                    // raises during this setup are not handled here.
                    loggingControllerView.StateChanged += OnStateChanged;
                    loggingControllerView.TriggerSettingsChanged += OnTriggerSettingsChanged;
                    loggingControllerView.ChannelConfigurationChanged += OnChannelConfigurationChanged;
                }
                // Set back to true so pre-trigger defaults apply again on later user selections.
                updatePretrigger = true;
            }
        }

        /// <summary>
        /// Enables start only when at least one channel slot holds a definition and the drive is
        /// online; e.g. channels {null, def} count as valid. The result is copied to
        /// StartButtonEnabled, which the LoggingControllerView setter reads back.
        /// </summary>
        void OnChannelConfigurationChanged()
        {
            bool valid = false;
            foreach (LoggableItemDefinition definition in loggingControllerView.Channels)
            {
                if (definition != null)
                {
                    valid = true;
                }
            }
            if (valid && (loggingControllerView.CurrentDrive.DriveSupport.IsOnline))
            {
                startStopButton.IsEnabled = true;
            }
            else
            {
                startStopButton.IsEnabled = false;
            }
            loggingControllerView.StartButtonEnabled = startStopButton.IsEnabled;
        }

        private ScopeView scopeView;
        public ScopeView ScopeView
        {
            get { return scopeView; }
            // Moves the trigger settings subscription from the old scope view to the new one.
            set 
            {
                if (scopeView != null)
                {
                    scopeView.TriggerSettingsChanged -= OnScopeViewTriggerSettingsChanged;
                }
                scopeView = value;
                scopeView.TriggerSettingsChanged += OnScopeViewTriggerSettingsChanged;
            }
        }

        /// <summary>
        /// Copies the scope's trigger level and pre-trigger into the steppers. Setting those values
        /// still runs OnTriggerLevelValueChanged and OnPreTriggerValueChanged, whose checks against
        /// scopeView stop the value from being written back.
        /// </summary>
        void OnScopeViewTriggerSettingsChanged()
        {
            stepperEventsEnabled = false;
            // This control clears UpdateTriggerProperty before it writes to the scope, so while
            // the flag stays false the scope's values are not copied back here.
            if (scopeView.UpdateTriggerProperty == true)
            {
                triggerLevelStepperModel.Value = scopeView.TriggerLevel;
                preTriggerStepperModel.Value = scopeView.PreTriggerPercentage;
            }
            stepperEventsEnabled = true;
        }

        private MiniScopeView miniScopeView;
        public MiniScopeView MiniScopeView
        {
            get { return miniScopeView; }
            set
            {
                // Syncs the radio buttons and the scale stepper to the assigned view. Setting the
                // scale value can run OnScaleValueChanged, which writes the same value back to the
                // view.
                miniScopeView = value;
                autoTimeBaseButton.IsChecked = miniScopeView.IsAutoTimeScale;
                manualTimeBaseButton.IsChecked = !miniScopeView.IsAutoTimeScale;
                scaleStepperControl.IsEnabled = !miniScopeView.IsAutoTimeScale;
                scaleStepperModel.Value = miniScopeView.ManualTimeScale;
            }
        }

        /// <summary>
        /// Auto mode disables the manual scale stepper. The view is updated only if one is
        /// attached.
        /// </summary>
        void OnAutoTimeBaseButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            scaleStepperControl.IsEnabled = false;
            if (miniScopeView != null)
            {
                miniScopeView.IsAutoTimeScale = true;
            }
        }

        /// <summary>
        /// Reverse of the auto handler: enables the stepper and switches the view to manual scale.
        /// </summary>
        void OnManualTimeBaseButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            scaleStepperControl.IsEnabled = true;
            if (miniScopeView != null)
            {
                miniScopeView.IsAutoTimeScale = false;
            }
        }

        /// <summary>
        /// Keeps the trigger level stepper's unit suffix in step with the controller's trigger
        /// item. With no item the suffix is empty; otherwise it is a space followed by Units.
        /// </summary>
        void OnTriggerSettingsChanged()
        {
            if (loggingControllerView.TriggerItemDefinition == null)
            {
                triggerLevelStepperControl.Postfix = "";
            }
            else
            {
                triggerLevelStepperControl.Postfix = " " + loggingControllerView.TriggerItemDefinition.Units;
            }
        }

        void OnLogFolderTextLostFocus(object sender, RoutedEventArgs eventArgs)
        {
            // Commits whatever text is in the box as the log file name when the box loses focus.
            this.LoggingControllerView.LogFileName = this.LogFolderTextBox.Text;
        }

        /// <summary>
        /// Event handler for clicking the search button, to bring up the file location dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void OnBrowseButtonClick(object sender, RoutedEventArgs eventArgs)
        {
            // Opens the save dialog at the current name. On OK the box shows only the last segment
            // after splitting on backslashes, e.g. a\b\run.csv shows run.csv. The tooltip and the
            // controller keep the full path.
            SaveFileDialog logFileLocationDialog = new SaveFileDialog();
            logFileLocationDialog.FileName = this.LogFolderTextBox.Text;
            if (logFileLocationDialog.ShowDialog() == DialogResult.OK)
            {
                string[] files = logFileLocationDialog.FileName.Split('\\');
                this.LogFolderTextBox.Text = files[files.Length - 1];
                this.LogFolderTextBox.ToolTip = logFileLocationDialog.FileName;
                loggingControllerView.LogFileName = logFileLocationDialog.FileName;
            }
        }
        void OnScaleValueChanged(object source)
        {
            // Skipped while stepperEventsEnabled is false. miniScopeView must be set whenever this
            // runs.
            if (stepperEventsEnabled == true)
            {
                miniScopeView.ManualTimeScale = scaleStepperModel.Value;
            }
        }
        void OnSamplingValueChanged(object source)
        {
            // The stepper holds milliseconds, and UserInterval takes the value truncated to int.
            // Interval in seconds changes only while the user entry at index 0 is selected; e.g. 8
            // ms gives 0.008 s and a total of 4 s.
            if (loggingControllerView.UserInterval != samplingStepperModel.Value)
            {
                loggingControllerView.UserInterval = (int)samplingStepperModel.Value;
            }
            if (samplingIntervalEventComboBox.SelectedIndex == 0)
            {
                loggingControllerView.Interval = samplingStepperModel.Value / 1000;
            }
            UpdateLabelTotalInterval(loggingControllerView.Interval);
        }

        void OnTriggerLevelValueChanged(object source)
        {
            UpdateTriggerLevel();
        }

        private void UpdateTriggerLevel()
        {
            // Pushes the stepper value to the controller and to the scope, each only when it
            // differs, so values that came from either side are not written back.
            if (loggingControllerView.TriggerLevel != triggerLevelStepperModel.Value)
            {
                loggingControllerView.TriggerLevel = triggerLevelStepperModel.Value;
            }
            if (scopeView.TriggerLevel != triggerLevelStepperModel.Value)
            {
                // Cleared before writing so OnScopeViewTriggerSettingsChanged does not copy the
                // value back while the flag is false.
                scopeView.UpdateTriggerProperty = false;
                scopeView.TriggerLevel = triggerLevelStepperModel.Value;
            }
        }

        void OnPreTriggerValueChanged(object source)
        {
            // Same two-way push as UpdateTriggerLevel, applied to the pre-trigger percentage.
            if (loggingControllerView.PreTriggerPercentage != preTriggerStepperModel.Value)
            {
                loggingControllerView.PreTriggerPercentage = preTriggerStepperModel.Value;
            }
            if (scopeView.PreTriggerPercentage != preTriggerStepperModel.Value)
            { 
                scopeView.UpdateTriggerProperty = false;
                scopeView.PreTriggerPercentage = preTriggerStepperModel.Value;
            }
        }

        public LoggingControl()
        {
            // Builds the XAML tree first, since every named control used below comes from it.
            this.InitializeComponent();

            startStopButton.Click += OnStartStopButton;
            triggerModeComboBox.SelectionChanged += OnTriggerModeSelectionChanged;
            triggerEventComboBox.SelectionChanged += OnTriggerEventSelectionChanged;
            triggerTripCodeComboBox.SelectionChanged += OnTriggerTripCodeSelectionChanged;
            triggerSlopeComboBox.SelectionChanged += OnTriggerSlopeSelectionChanged;
            samplingIntervalEventComboBox.SelectionChanged += OnSamplingIntervalSelectionChanged;
            logToFileCheckBox.Click += OnLogToFileCheckBoxClick;
            LogFolderTextBox.LostFocus += OnLogFolderTextLostFocus;
            browseButton.Click += OnBrowseButtonClick;
            logIntervalComboBox.SelectionChanged += OnLogIntervalSelectionChange;
            logFileSizeComboBox.SelectionChanged += OnLogFileSizeSelectionChange;
            expandButton.Click += OnExpandButtonClick;

            // The starting layout shows continuous mode with the log file options disabled. Start
            // stays disabled until the channel configuration is valid. The Trip layout applies,
            // with slope and trigger level disabled or hidden.
            continuousStackPanel.Visibility = Visibility.Visible;
            singleShotStackPanel.Visibility = Visibility.Hidden;
            logFileDetailsStackPanel.IsEnabled = false;
            startStopButton.IsEnabled = false;

            // Sampling interval in ms: starts at 8, limited to 1 through 60000, with resolution 0.
            samplingStepperModel = new DoubleStepperControlModel(8, 1, false, 1, 60000, 0);
            samplingStepperModel.ValueChanged += OnSamplingValueChanged;
            samplingStepperControl.StepperModel = samplingStepperModel;
            samplingStepperControl.Postfix = " ms";

            // Placeholder range of -10000 to 10000. UpdateTriggerLevel(channel, level) replaces
            // this model with the channel item's limits when Level is chosen.
            triggerLevelStepperModel = new DoubleStepperControlModel(0, 1, false, -10000.0, 10000.0, 1);
            triggerLevelStepperModel.ValueChanged += OnTriggerLevelValueChanged;
            triggerLevelStepperControl.StepperModel = triggerLevelStepperModel;

            // Pre-trigger percentage starting at 50 and limited to 0 through 100.
            preTriggerStepperModel = new DoubleStepperControlModel(50, 5, false, 0.0, 100.0, 1);
            preTriggerStepperModel.ValueChanged += OnPreTriggerValueChanged;
            preTriggerStepperControl.StepperModel = preTriggerStepperModel;
            preTriggerStepperControl.Postfix = " %";

            // Manual time base choices in s/div. The model starts at 1 and steps only through
            // these values.
            double[] validSettings = { 1.0, 2.0, 5.0,
                                       10.0, 20.0, 50.0,
                                       60.0};
            scaleStepperModel = new NonLinearDoubleStepperControlModel(1.0, validSettings);
            scaleStepperModel.ValueChanged += OnScaleValueChanged;
            scaleStepperControl.StepperModel = scaleStepperModel;
            scaleStepperControl.Postfix = " s/div";
            scaleStepperControl.IsEnabled = false;

            triggerSlopeLabel.IsEnabled = false;
            triggerSlopeComboBox.IsEnabled = false;
            triggerLevelLabel.IsEnabled = false;
            triggerLevelStepperControl.IsEnabled = false;
            triggerLevelLabel.Visibility = Visibility.Hidden;
            triggerLevelStepperControl.Visibility = Visibility.Hidden;

            autoTimeBaseButton.Click += OnAutoTimeBaseButtonClick;
            manualTimeBaseButton.Click += OnManualTimeBaseButtonClick;

            // Log interval labels and their values in seconds, kept in matching order.
            listOfIntervals = new string[10] { "1s", "2s", "5s", "10s", "30s", "1min", "5min", "10min", "30min", "1hour" };
            valueListOfInterval = new double[10] { 1, 2, 5, 10, 30, 60, 300, 600, 1800, 3600 };
            this.allowableIntervals.Add(1);
            this.allowableIntervals.Add(2);
            this.allowableIntervals.Add(5);
            this.allowableIntervals.Add(10);
            this.allowableIntervals.Add(20);
            this.allowableIntervals.Add(50);
            this.allowableIntervals.Add(100);
            this.allowableIntervals.Add(200);
            this.allowableIntervals.Add(500);
            this.allowableIntervals.Add(1000);

            // Adds labels such as "1ms" and "20ms". The handlers read index 0 as the user-defined
            // interval and index i+1 as allowableIntervals[i].
            foreach (string item in this.allowableIntervals.Select(interval => interval + "ms"))
            {
                this.samplingIntervalEventComboBox.Items.Add(item);
            }

            foreach (string item in listOfIntervals)
            {
                this.logIntervalComboBox.Items.Add(item);
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            // Shows or collapses the lower trigger and logger section. The button caption is
            // "Down" when the section is shown and "Up" when it is collapsed.
            set
            {
                isExpanded = value;
                if (isExpanded == true)
                {
                    TriggerAndLoggerControl.Visibility = Visibility.Visible;
                    expandButton.Content = "Down";
                }
                else
                {
                    TriggerAndLoggerControl.Visibility = Visibility.Collapsed;
                    expandButton.Content = "Up";
                }
            }
        }

        /// <summary>
        /// Event handler for file size on change, sets model version of file size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void OnLogFileSizeSelectionChange(object sender, SelectionChangedEventArgs eventArgs)
        {
            // Matches the selected item's text against the localized size strings. The 10K, 100K
            // and 1M entries map to 10000, 100000 and 1000000, and anything else maps to 0.
            // GetIndexOfLogSize holds the reverse mapping to combo positions 3, 2, 1 and 0.
            int selectionSize = 0;
            string currentSizeString = (logFileSizeComboBox.SelectedItem as ComboBoxItem).Content.ToString();
            if (currentSizeString == Strings.maxLogFileSize10K)
            {
               selectionSize = 10000;
            }
            else if (currentSizeString == Strings.maxLogFileSize100K)
            {
                    selectionSize = 100000;
            }
            else if (currentSizeString == Strings.maxLogFileSize1M)
            {
                    selectionSize = 1000000;
            }
            else
            {
                selectionSize = 0;
            }
           if (this.loggingControllerView != null)
           {
               this.loggingControllerView.LogFileSize = selectionSize;
           }
        }

        /// <summary>
        /// Event handler for log interval selection change, sets model version of log interval
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnLogIntervalSelectionChange(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Derives seconds from the label text. A trailing "s" is stripped and read as seconds,
            // "min" multiplies by 60 and "hour" by 3600; e.g. "5min" gives 5 * 60 = 300, matching
            // valueListOfInterval at the same index.
            string currentIntervalString = listOfIntervals[logIntervalComboBox.SelectedIndex];
            // Used only if no suffix matches. "10s" does not parse, so the catch then yields 10.
            string currentIntervalStripped = "10s";
            int multiply = 1;

            if (currentIntervalString.EndsWith("s"))
            {
                currentIntervalStripped = currentIntervalString.Substring(0,
                    currentIntervalString.Length - 1);
            }
            else if (currentIntervalString.EndsWith("min"))
            {
                currentIntervalStripped = currentIntervalString.Substring(0,
                    currentIntervalString.Length - 3);
                multiply = 60;
            }
            else if (currentIntervalString.EndsWith("hour"))
            {
                currentIntervalStripped = currentIntervalString.Substring(0,
                    currentIntervalString.Length - 4);
                multiply = 3600;
            }

            double selectionInterval = 100;
            try
            {
                selectionInterval = Convert.ToDouble(currentIntervalStripped) * multiply;

            }
            catch
            {
                selectionInterval = 10; // some default
            }

            if (this.loggingControllerView != null)
            {
                this.loggingControllerView.LogInterval = selectionInterval;
            }
        }

        /// <summary>
        /// Event handler for clicking the expand button, to hid from view the group lower half
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnExpandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            this.IsExpanded = !this.IsExpanded;
        }

        /// <summary>
        /// Event handler for check box on logging to file, grays out the options if not checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnLogToFileCheckBoxClick(object sender, RoutedEventArgs eventArguments)
        {
            // Enables the file detail options only while logging to file is on, and mirrors the
            // flag to the controller.
            if (logToFileCheckBox.IsChecked.Value == true)
            {
               logFileDetailsStackPanel.IsEnabled = true;
               loggingControllerView.LogToFileEnabled = true;
            }
            else
            {
                logFileDetailsStackPanel.IsEnabled = false;
                loggingControllerView.LogToFileEnabled = false;
            }
        }

        /// <summary>
        /// Event handler for trigger event combo box list, checks to see if trip, level
        /// or digital input, hides the extra parmeters if not needed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnTriggerEventSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            int selectedEventIndex = triggerEventComboBox.SelectedIndex;
            LoggingTriggerEvents triggerEvent = LoggingTriggerEvents.Trip;

            try
            {
                if (selectedEventIndex == 1)
                {
                    triggerEvent = LoggingTriggerEvents.Level;
                }
                else if (selectedEventIndex >= 2)
                {
                    triggerEvent = LoggingTriggerEvents.DigitalInput;
                    int DiIndex = selectedEventIndex - 2;

                    // If this throws, triggerEvent is already DigitalInput and DigitalInputLine
                    // keeps its earlier value. The catch only re-selects Level for index 1.
                    if (DiIndex < 0 || DiIndex > 7)
                    {
                        throw new Exception("Error, digitl line out of scope");
                    }

                    loggingControllerView.DigitalInputLine = DiIndex;
                }

            }
            catch
            {
                if (selectedEventIndex == 1)
                {
                    triggerEvent = LoggingTriggerEvents.Level;
                }
            }

            // The scope receives the event before the layout changes. Both scopeView and
            // loggingControllerView must be set here.
            scopeView.TriggerEvent = triggerEvent;

            switch (triggerEvent)
            {
                case LoggingTriggerEvents.Trip:
                    {
                        // set slope box off and trigger code on.
                        triggerLevelLabel.IsEnabled = false;
                        triggerLevelStepperControl.IsEnabled = false;
                        triggerLevelLabel.Visibility = Visibility.Hidden;
                        triggerLevelStepperControl.Visibility = Visibility.Hidden;

                        triggerTripCodeLabel.IsEnabled = true;
                        triggerTripCodeComboBox.IsEnabled = true;

                        triggerSlopeLabel.IsEnabled = false;
                        triggerSlopeComboBox.IsEnabled = false;
                    }
                    break;

                case LoggingTriggerEvents.DigitalInput:
                    {
                        // set slope box on and trigger code off
                        triggerLevelLabel.IsEnabled = false;
                        triggerLevelStepperControl.IsEnabled = false;
                        triggerLevelLabel.Visibility = Visibility.Hidden;
                        triggerLevelStepperControl.Visibility = Visibility.Hidden;

                        triggerTripCodeLabel.IsEnabled = false;
                        triggerTripCodeComboBox.IsEnabled = false;

                        triggerSlopeLabel.IsEnabled = true;
                        triggerSlopeComboBox.IsEnabled = true;
                    }
                    break;

                case LoggingTriggerEvents.Level:
                    {
                        triggerLevelLabel.IsEnabled = true;
                        triggerLevelStepperControl.IsEnabled = true;
                        triggerLevelLabel.Visibility = Visibility.Visible;
                        triggerLevelStepperControl.Visibility = Visibility.Visible;

                        triggerTripCodeLabel.IsEnabled = false;
                        triggerTripCodeComboBox.IsEnabled = false;

                        triggerSlopeLabel.IsEnabled = true;
                        triggerSlopeComboBox.IsEnabled = true;

                        // Rebuilds the trigger level stepper from the first scope channel's item,
                        // starting at level 0 clamped to that item's range.
                        ScopeChannelView channel = ScopeView.GetChannel(0);
                        UpdateTriggerLevel(channel, 0);
                    }
                    break;
            }
            loggingControllerView.TriggerEvent = triggerEvent;
            // Skipped during LoggingControllerView assignment so the stored pre-trigger is kept.
            // Otherwise Trip defaults to 90 percent and every other event to 10 percent, and the
            // stepper is set to match.
            if (updatePretrigger) 
            {
                if (triggerEvent == LoggingTriggerEvents.Trip)
                {
                    loggingControllerView.PreTriggerPercentage = 90.0;
                    preTriggerStepperModel.Value = loggingControllerView.PreTriggerPercentage;
                }
                else
                {
                    loggingControllerView.PreTriggerPercentage = 10.0;
                    preTriggerStepperModel.Value = loggingControllerView.PreTriggerPercentage;
                }
            }
        }

        /// <summary>
        /// A public method to allow the trigger levle to be updated whenever the first channel has been set in the scope view
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="triggerLevel"></param>
        public void UpdateTriggerLevel(ScopeChannelView channel, double triggerLevel)
        {
            // Does nothing when the channel has no item definition. Otherwise it clamps the level,
            // e.g. 150 against a range of -100 to 100 gives 100, and builds a fresh stepper model
            // with the item's limits and resolution.
            if (channel.ItemDefinition != null)
            {
                double value = triggerLevel;
                if (value > channel.ItemDefinition.MaxValue)
                {
                    value = channel.ItemDefinition.MaxValue;
                }
                else if (value < channel.ItemDefinition.MinValue)
                {
                    value = channel.ItemDefinition.MinValue;
                }

                // The handler moves to the new model so the replaced model no longer pushes
                // values.
                triggerLevelStepperModel.ValueChanged -= OnTriggerLevelValueChanged;
                triggerLevelStepperModel = new DoubleStepperControlModel(value, 1,
                                                                        false,
                                                                        channel.ItemDefinition.MinValue,
                                                                        channel.ItemDefinition.MaxValue,
                                                                        (uint)channel.ItemDefinition.Resolution);
                triggerLevelStepperModel.ValueChanged += OnTriggerLevelValueChanged;
                triggerLevelStepperControl.StepperModel = triggerLevelStepperModel;

                // Pushes the clamped value to the controller and scope, because the handler was
                // attached only after the new model's value was set.
                UpdateTriggerLevel();
            }
        }

        /// <summary>
        /// Event handler for trigger slope combo box list, sorts out drive settings. Rising or falling edge
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnTriggerSlopeSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Index 0 is the rising edge and 1 the falling edge. Any other index, such as -1 with
            // no selection, leaves Edge unchanged.
            int selectedEventIndex = triggerSlopeComboBox.SelectedIndex;

            if (selectedEventIndex == 0)
            {
                loggingControllerView.Edge = LoggingEdge.RisingEdge;
            }
            else if (selectedEventIndex == 1)
            {
                loggingControllerView.Edge = LoggingEdge.FallingEdge;
            }
        }

        /// <summary>
        /// Event handler for tripcode combo box list, works out drive settings for that particular trip code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnTriggerTripCodeSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Index 0 is the NoTrip placeholder, and index n selects entry n-1 of
            // LoggingTripCodeList; e.g. index 3 uses the third entry's Index.
            int selectedEventIndex = triggerTripCodeComboBox.SelectedIndex;

            if (selectedEventIndex == 0)
            {
                loggingControllerView.TripCode = (int)(TripCode.NoTrip);
            }
            else
            {
                loggingControllerView.TripCode = LoggingTripCodeList[selectedEventIndex - 1].Index;
            }
            triggerTripCodeComboBox.ToolTip = triggerTripCodeComboBox.SelectedItem.ToString();
        }

        private LoggingTripCodeList loggingTripCodeList;
        public LoggingTripCodeList LoggingTripCodeList
        {
            get
            {
                return loggingTripCodeList;
            }
            set
            {
                // A null list is ignored, so the previous list and items stay. The handler is
                // detached while the items are cleared and refilled, so the rebuild pushes no trip
                // code to the controller. Entries follow the list order after the placeholder at
                // index 0.
                if (value != null)
                {
                    triggerTripCodeComboBox.SelectionChanged -= OnTriggerTripCodeSelectionChanged;
                    triggerTripCodeComboBox.Items.Clear();
                    loggingTripCodeList = value;
                    triggerTripCodeComboBox.Items.Add(Strings.triggerTripCodeComboBoxItem);
                    foreach (LoggingTripCodeDefinition item in loggingTripCodeList)
                    {
                        triggerTripCodeComboBox.Items.Add(item.Name);
                    }
                    triggerTripCodeComboBox.SelectionChanged += OnTriggerTripCodeSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Event handler for trigger mode combo box list, works out either or settings. Continuous or single shot
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnTriggerModeSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // The combo index is cast straight to the enum. Continuous and SingleShot swap the
            // visible panel and set the trigger flag on both scope views, so those views must be
            // set. Any other value only reaches the controller.
            LoggingTriggerModes triggerMode = (LoggingTriggerModes)triggerModeComboBox.SelectedIndex;

            switch (triggerMode)
            {
                case LoggingTriggerModes.Continuous:
                    continuousStackPanel.Visibility = Visibility.Visible;
                    singleShotStackPanel.Visibility = Visibility.Hidden;
                    this.MiniScopeView.TriggerMode = false;
                    this.ScopeView.IsTriggerEnabled = false;

                    break;

                case LoggingTriggerModes.SingleShot:
                    continuousStackPanel.Visibility = Visibility.Hidden;
                    singleShotStackPanel.Visibility = Visibility.Visible;
                    this.MiniScopeView.TriggerMode = true;
                    this.ScopeView.IsTriggerEnabled = true;
                    break;
            }
            loggingControllerView.TriggerMode = triggerMode;
        }

        /// <summary>
        /// Event handler for sample interval combo box list, toggles user defined stepper control if user sepcified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        void OnSamplingIntervalSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Index 0 uses the user interval from the stepper. Other indexes look up the preset,
            // e.g. index 5 gives 20 ms and an Interval of 0.02 s. The stepper is shown and enabled
            // only for the user entry.
            if (samplingIntervalEventComboBox.SelectedIndex == 0)
            {
                loggingControllerView.Interval = loggingControllerView.UserInterval/1000.0;
                // set user interval stepper control to visible, not gray out so it can now be used.
                samplingRangeLabel.IsEnabled = true;
                samplingStepperControl.IsEnabled = true;
                samplingRangeLabel.Visibility = Visibility.Visible;
                samplingStepperControl.Visibility = Visibility.Visible;
            }
            else
            {
                loggingControllerView.Interval = allowableIntervals[samplingIntervalEventComboBox.SelectedIndex - 1] / 1000.0;
                // hide the user interval stepper control AND gray it out so cannot be used
                samplingRangeLabel.IsEnabled = false;
                samplingStepperControl.IsEnabled = false;
                samplingRangeLabel.Visibility = Visibility.Hidden;
                samplingStepperControl.Visibility = Visibility.Hidden;
            }
            UpdateLabelTotalInterval(loggingControllerView.Interval);
        }

        /// <summary>
        /// Event handler for start stop button. Performs check first to see if the drive already holds trigger data or
        /// settings, and warns before starting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void OnStartStopButton(Object sender, RoutedEventArgs eventArgs)
        {
            // From Idle a run starts after validation; any other state stops the current run.
            if (loggingControllerView.State == LoggingState.Idle)
            {
                // stop logging if channel 1 is set to a digital item.

                if ((this.ScopeView != null) && (loggingControllerView.TriggerEvent == LoggingTriggerEvents.Level))
                {
                    ScopeChannelView scopechannelview = this.ScopeView.GetChannel(0);
                    // A range of exactly 0 to 1 is the test used here for a digital item.
                    if ((scopechannelview.ItemDefinition != null) && (scopechannelview.ItemDefinition.MaxValue == 1.0) && (scopechannelview.ItemDefinition.MinValue == 0.0))
                    {
                        MainWindow.ShowErrorMessage(Strings.scopeChannel1NotValid, "", null);
                        return;
                    }
                }

                string issue = "";
                bool validated = true;
                int[] data = new int[17];
                // Returns without a message if the scope communications channel cannot be set up.
                if (!this.loggingControllerView.CurrentDrive.SetupScopeCommsChannel()) return;

                // The out argument replaces the 17-element array allocated above. The call is made
                // before the trigger data and setting checks below.
                this.loggingControllerView.CurrentDrive.B9RETRGESTG(out data);

                // Existing trigger data takes precedence over an existing trigger setting when
                // choosing the warning text.
                if (loggingControllerView.CurrentDrive.DriveHasTriggerData == true)
                {
                    issue = Strings.scopeDataValidwarning;
                }
                else if (loggingControllerView.CurrentDrive.DriveHasTriggerSetting == true)
                {
                    issue = Strings.scopeSettingValidwarning;
                }

                if ((issue != "") && (showWarningMessage == true))
                {
                    // Only an explicit false result cancels the start. Accepting turns the warning
                    // off for later starts.
                    if (new WarningWindow(issue, true) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog() == false)
                    {
                        validated = false;
                    }
                    else
                    {
                        showWarningMessage = false;
                    }
                }
                if (validated == true)
                {
                    StartLoggingControl();
                }
            }
            else
            {
                StopLoggingControl();
            }
        }

        void StartLoggingControl()
        {
            bool usePLC = false;
            // Only drive types whose bits 12 to 15 equal 1 are checked for a PLC conflict; e.g.
            // 0x1234 qualifies and 0x2234 does not. Both the branding flag and the drive query
            // must then return true.
            if ((loggingControllerView.CurrentDrive.DriveTypeCode & 0xF000) == 0x1000)
            {
                usePLC = Branding.enablePlcTool;
                if (usePLC)
                {
                    usePLC = loggingControllerView.CurrentDrive.B0CSIUIPC();
                }
            }

            // The question is asked only when usePLC is true, and answering No cancels the start.
            if ((usePLC == true) && (MainWindow.ShowQuestionMessage(Strings.scopeIndexConflictwithPLCwarning,
                    "", DriveSupport.Notification.NotificationButtons.YesNo) == System.Windows.MessageBoxResult.No))
            {
                return;
            }

            // Settings are locked after starting, and OnStateChanged unlocks them on Idle or
            // PauseWaitingTrigger.
            loggingControllerView.Start(progressControl);

            TriggerGrid.IsEnabled = false;
            singleShotStackPanel.IsEnabled = false;
            continuousStackPanel.IsEnabled = false;
        }

        /// <summary>
        /// Call to stop logging controller
        /// </summary>
        void StopLoggingControl()
        {
            loggingControllerView.Stop();
        }

        public void PauseWaitForTrigger()
        {
            // Delegates directly to the controller without changing any control here.
            loggingControllerView.Pause();
        }

        public void RestartWaitForTrigger()
        {
            loggingControllerView.Restart();
        }

        public void OnStateChanged(LoggingState state)
        {
            // Idle and PauseWaitingTrigger unlock the settings and show Start; every other state
            // locks them and shows Stop. The switch then sets the progress display, using
            // continuous mode only while uploading, and throws for any state it does not list.
            if (state == LoggingState.Idle || state == LoggingState.PauseWaitingTrigger)
            {
                startStopButton.Content = Strings.startButtonName;
                TriggerGrid.IsEnabled = true;
                singleShotStackPanel.IsEnabled = true;
                continuousStackPanel.IsEnabled = true;
            }
            else
            {
                startStopButton.Content = Strings.stopButtonName;
                TriggerGrid.IsEnabled = false;
                singleShotStackPanel.IsEnabled = false;
                continuousStackPanel.IsEnabled = false;
            }
            switch (state)
            {
                case LoggingState.Idle:
                case LoggingState.PauseWaitingTrigger:
                    startStopButton.Content = Strings.startButtonName;
                    progressControl.IsRunning = false;
                    progressControl.IsContinuousMode = false;
                    progressControl.Text = "";
                    break;
                case LoggingState.RecordingPreTrigger:
                    startStopButton.Content = Strings.stopButtonName;
                    progressControl.IsRunning = true;
                    progressControl.IsContinuousMode = false;
                    progressControl.Text = Strings.recordingPreTriggerStateLabel;
                    break;
                case LoggingState.WaitingForTrigger:
                    startStopButton.Content = Strings.stopButtonName;
                    progressControl.IsRunning = true;
                    progressControl.IsContinuousMode = false;
                    progressControl.Text = Strings.waitingForTriggerStateLabel;
                    break;
                case LoggingState.Logging:
                    startStopButton.Content = Strings.stopButtonName;
                    progressControl.IsRunning = true;
                    progressControl.IsContinuousMode = false;
                    progressControl.Text = Strings.loggingStateLabel;
                    break;
                case LoggingState.UploadingData:
                    startStopButton.Content = Strings.stopButtonName;
                    progressControl.IsRunning = true;
                    progressControl.IsContinuousMode = true;
                    progressControl.Text = Strings.uploadingStateLabel;
                    break;
                default:
                    throw new System.ApplicationException("Unknown logging state");
            }
        }

        private int GetIndexOfTriggerEvent(LoggingTriggerEvents triggerEvent)
        {
            int retVal = 0;

            switch (triggerEvent) {
                case LoggingTriggerEvents.Trip:
                    retVal = 0;
                    break;

                case LoggingTriggerEvents.Level:
                    retVal = 1;
                    break;

                case LoggingTriggerEvents.DigitalInput:
                    retVal = 2+loggingControllerView.DigitalInputLine;
                    break;
            }
            return retVal;
        }

        private int GetIndexOfTripCode(int tripCode)
        {
            // Returns 0 for NoTrip, which is the placeholder entry. Otherwise it returns the
            // 1-based position of the matching code, e.g. a match on the second list entry gives
            // 2. With no match the count equals the list length.
            int count = 0;
            if (tripCode != (int)TripCode.NoTrip)
            {
                foreach (LoggingTripCodeDefinition item in this.LoggingTripCodeList)
                {
                    count++;
                    if (item.Index == tripCode)
                    {
                        break;
                    }
                }
            }
            return count;
        }

        private int GetIndexOfSampleInterval(double sample)
        {
            // Returns the combo index, which is the list position plus one for the user entry at
            // 0. No match gives Count + 1, which the LoggingControllerView setter tests for.
            // Values are compared by exact equality.
            int retVal = 0;
            foreach (double item in allowableIntervals)
            {
                if (item == sample)
                {
                    break;
                }
                else
                {
                    retVal++;
                }
            }
            return  retVal+1;
        }

        private int GetIndexOfLogInterval(double sample)
        {
            // Returns the position in valueListOfInterval, e.g. 600 gives 7. No match gives the
            // array length.
            int retVal = 0;
            foreach (double item in valueListOfInterval)
            {
                if (item == sample)
                    break;
                else
                    retVal++;
            }
            return retVal;
        }

        private int GetIndexOfLogSize(int size)
        {
            // Reverse of the sizes in OnLogFileSizeSelectionChange: 10000 maps to 3, 100000 to 2,
            // 1000000 to 1, and anything else to 0.
            int retVal = 0;

            if (size == 10000)
            {
                retVal = 3;
            }
            else if (size == 100000)
            {
                retVal = 2;
            }
            else if (size == 1000000)
            {
                retVal = 1;
            }
            else
            {
                retVal = 0;
            }

            return retVal;
        }

        private void UpdateLabelTotalInterval(double value)
        {
            // Shows 500 times the interval in seconds, e.g. an interval of 0.02 s gives "10 s".
            samplingTotalPeriodLabel.Content = Strings.samplingPeriodLabel + " " + Convert.ToString(value * 500) + " s";
        }
    }
}
