/*
 * Runs the settings panel for one scope channel. A combo box picks a loggable item, or the Off
 * entry at index 0, and check boxes hide the trace and toggle auto-scaling. Scale and offset
 * steppers copy their values into a main ScopeChannelView and a mini view. Stepper changes reach
 * the views through the stepper handlers, and view-side changes come back through ScaleChanged and
 * AutoScaledChanged. stepperEventsEnabled is lowered during those copies so the two paths do not
 * feed each other. clearChannelData is lowered around selections made from code, so only other
 * selections erase recorded data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DriveSupport;

namespace Elrivia.Scope
{
    public partial class ChannelControl : UserControl
    {
        public delegate void ExpansionStateChangedEventHandler(ChannelControl channelControl, bool expansionState);
        public delegate void InputSelectionChangedEventHandler(ChannelControl channelControl, LoggableItemDefinition itemDefinition);

        public event ExpansionStateChangedEventHandler ExpansionStateChanged;
        public event InputSelectionChangedEventHandler InputSelectionChanged;

        private const int ToolTipDurationMs = 60000;

        /// <summary>
        /// Item names rebuilt by the LoggableItemList setter, sorted and then added after the Off
        /// entry.
        /// </summary>
        private List<string> channelList = new List<string>();
        /// <summary>
        /// When false, OnInputSelectionChanged keeps the views' recorded points; it is lowered only
        /// around selections made from code.
        /// </summary>
        private bool clearChannelData = true;
        private bool disableChannelSetting = false;
        /// <summary>
        /// Set by UpdateAutoScale and read again when a channel is selected or channel setting is
        /// toggled, so the auto-scale box stays disabled across those refreshes.
        /// </summary>
        private bool enableAutoScale = true;
        /// <summary>
        /// With previousAutoSetting, records that UpdateAutoScaleSetting forced auto-scaling on and
        /// what the box held before, so only a forced state is ever restored.
        /// </summary>
        private bool forceEnableAutoSetting = false;
        private bool isExpanded;
        private LoggableItemList loggableItemList;
        private readonly DoubleStepperControlModel offsetStepperModel;
        private bool previousAutoSetting = false;
        /// <summary>
        /// Holds the main view's IsDisplayed value captured when channel setting is disabled.
        /// </summary>
        private bool previousHideSetting = false;
        private readonly NonLinearDoubleStepperControlModel scaleStepperModel;

        private ScopeChannelView scopeChannelView;
        /// <summary>
        /// Lowered while view values are copied into the steppers, so the stepper change handlers
        /// do not write them back.
        /// </summary>
        private bool stepperEventsEnabled = true;
        /// <summary>
        /// Tooltip text of the last matched item; it keeps its previous text when a selection finds
        /// no matching item.
        /// </summary>
        private string toolTips;

        public ChannelControl()
        {
            InitializeComponent();

            // Starts collapsed, with the value display disabled until an input is chosen.
            IsExpanded = false;
            inputValueControl.Enabled = false;

            hideTraceCheckBox.Click += OnHideTraceCheckBoxClick;
            autoScaleCheckBox.Click += OnAutoScaleCheckBoxClick;

            // Scale choices for the scale stepper, from 0 up to 1e9 in a 1-2-5 pattern.
            double[] steps =
            {
                0, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500,
                1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000,
                10000000, 20000000, 50000000, 100000000, 200000000, 500000000, 1000000000
            };

            scaleStepperModel = new NonLinearDoubleStepperControlModel(0, steps) {DecimalPlaces = 3};
            scaleStepperModel.ValueChanged += OnScaleValueChanged;
            scaleStepperControl.StepperModel = scaleStepperModel;
            scaleStepperControl.Postfix = "";

            // Offset starts at 0, moves in 0.5 steps without snapping, is limited to -100..100 and
            // shows at most one decimal place.
            offsetStepperModel = new DoubleStepperControlModel(0, 0.5, false, -100, 100, 1);
            offsetStepperModel.ValueChanged += OnOffsetValueChanged;
            offsetStepperControl.StepperModel = offsetStepperModel;
            offsetStepperControl.Postfix = " div";

            expandButton.Click += OnExpandButtonClick;

            inputSelectComboBox.SelectionChanged += OnInputSelectionChanged;
        }

        public ScopeChannelView ScopeChannelView
        {
            get { return scopeChannelView; }
            set
            {
                // Detaches from the previous view and undoes its disabled, highlighted and forced
                // auto-scale states while scopeChannelView still refers to it.
                if (scopeChannelView != null)
                {
                    scopeChannelView.ScaleChanged -= OnChannelScalingChanged;
                    scopeChannelView.AutoScaledChanged -= OnChannelAutoScaledChanged;
                    DisableChannelSetting = false;
                    ShowHighlightInfo(false);
                    UpdateAutoScaleSetting(false);
                }

                scopeChannelView = value;
                // The new value must not be null, since its members are read from here on.
                UpdateSaclingProperties(!scopeChannelView.IsAutoScaled);

                if (ScopeChannelView.ItemDefinition == null)
                {
                    // Selecting the new view's item from code must not erase that view's recorded
                    // points, so data clearing is paused around it; the name must already be in
                    // the combo box, so LoggableItemList comes first.
                    clearChannelData = false;
                    inputSelectComboBox.SelectedIndex = 0;
                    clearChannelData = true;
                }
                else
                {
                    clearChannelData = false;
                    inputSelectComboBox.SelectedItem = ScopeChannelView.ItemDefinition.Name;
                    clearChannelData = true;
                }

                inputValueControl.Value = scopeChannelView.ChannelViewValue;
                hideTraceCheckBox.IsChecked = !scopeChannelView.IsDisplayed;
                autoScaleCheckBox.IsChecked = scopeChannelView.IsAutoScaled;

                // Stepper events are enabled here, so these writes also pass through
                // OnScaleValueChanged and OnOffsetValueChanged into both views.
                scaleStepperModel.Value = scopeChannelView.ChannelScale;
                offsetStepperModel.Value = scopeChannelView.ChannelOffset;

                if (MiniScopeChannelView != null)
                {
                    MiniScopeChannelView.ChannelScale = scopeChannelView.ChannelScale;
                    MiniScopeChannelView.ChannelOffset = scopeChannelView.ChannelOffset;
                }

                // Subscribed only after the initial copy, so nothing that copy causes on the new
                // view comes back through these handlers.
                scopeChannelView.ScaleChanged += OnChannelScalingChanged;
                scopeChannelView.AutoScaledChanged += OnChannelAutoScaledChanged;
            }
        }

        public ScopeChannelView MiniScopeChannelView { get; set; }

        public bool DisableChannelSetting
        {
            get { return disableChannelSetting; }
            set
            {
                // Repeating the same value returns early, so a second disable cannot overwrite the
                // remembered display state with the hidden one.
                if (disableChannelSetting == value)
                    return;

                disableChannelSetting = value;

                if (disableChannelSetting)
                {
                    // Disabling hides the trace in both views, collapses the options and locks the
                    // expand button; both views must already be assigned.
                    previousHideSetting = scopeChannelView.IsDisplayed;
                    hideTraceCheckBox.IsChecked = true;
                    scopeChannelView.IsDisplayed = false;
                    MiniScopeChannelView.IsDisplayed = false;
                    IsExpanded = false;
                    expandButton.IsEnabled = false;
                }
                else
                {
                    // The box is checked when the trace is hidden, so it shows the negation of the
                    // remembered IsDisplayed value.
                    hideTraceCheckBox.IsChecked = !previousHideSetting;
                    scopeChannelView.IsDisplayed = previousHideSetting;
                    MiniScopeChannelView.IsDisplayed = previousHideSetting;
                    expandButton.IsEnabled = true;
                }

                UpdateSaclingProperties(!ScopeChannelView.IsAutoScaled);

                hideTraceCheckBox.IsEnabled = !disableChannelSetting;
                // Auto-scale stays disabled if UpdateAutoScale turned it off, even after channel
                // setting is enabled again.
                autoScaleCheckBox.IsEnabled = (enableAutoScale && !disableChannelSetting);
            }
        }

        /// <summary>
        /// Running extremes of Value since the last non-Off selection, which resets both to 0, so
        /// the tracked range always includes 0.
        /// </summary>
        public double MaximumValue { get; set; }
        public double MinimumValue { get; set; }
        internal int DriveSpeedUnit { get; set; } = -1;//this is to keep track of changes
        internal bool IsCursorMoving { get; set; } //Signal for cursor triggered update due to I1-3 broadcast
        private bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Only toggles the options panel and button text; ExpansionStateChanged is raised
                // by the button handler alone.
                isExpanded = value;

                if (isExpanded)
                {
                    optionsStackPanel.Visibility = Visibility.Visible;
                    expandButton.Content = "Up";
                }
                else
                {
                    optionsStackPanel.Visibility = Visibility.Hidden;
                    expandButton.Content = "Down";
                }
            }
        }

        internal bool IsInputSelectionEnabled
        {
            private get { return inputSelectComboBox.IsEnabled; }
            set
            {
                inputSelectComboBox.IsEnabled = value;
                // Re-evaluated because an enabled input selection enables the steppers regardless
                // of auto-scaling.
                UpdateSaclingProperties(!scopeChannelView.IsAutoScaled);
            }
        }

        internal bool IOVariablesOnly { get; set; } = false;

        internal LoggableItemList LoggableItemList
        {
            get { return loggableItemList; }
            set
            {
                //Clear the existing selections
                inputSelectComboBox.SelectionChanged -= OnInputSelectionChanged;
                // The handler was detached just before, so clearing and refilling do not run
                // OnInputSelectionChanged, which would erase data and raise InputSelectionChanged;
                // afterwards no entry is selected.
                inputSelectComboBox.Items.Clear();

                //Store the loggable items
                loggableItemList = value;

                //Create a list of strings from the loggable items
                channelList = new List<string>();

                //Add the "Off" option at the beginning of the list
                inputSelectComboBox.Items.Add(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.scopeChannelOffName);

                // IOVariablesOnly must be set before this list is assigned; when true, only items
                // whose Address is below 130 are offered.
                if (IOVariablesOnly)
                {
                    foreach (var loggableItemDefinition in loggableItemList)
                    {
                        if(loggableItemDefinition.Address < 130)
                        channelList.Add(loggableItemDefinition.Name);
                    }
                }
                else
                {
                    // The Off entry is not part of channelList, so sorting leaves it at index 0,
                    // where OnInputSelectionChanged treats it as the off state.
                    foreach (LoggableItemDefinition loggableItemDefinition in loggableItemList)
                        channelList.Add(loggableItemDefinition.Name);
                }

                //Sort the list
                channelList.Sort();

                //Add all the items to the combobox
                foreach (string item in channelList)
                    inputSelectComboBox.Items.Add(item);

                //Add back the combobox selection changed event handler
                inputSelectComboBox.SelectionChanged += OnInputSelectionChanged;
            }
        }

        internal Color Colour
        {
            get { return inputValueControl.Colour; }
            set { inputValueControl.Colour = value; }
        }

        internal double Value
        {
            get { return inputValueControl.Value; }
            set
            {
                // Every sample reaches the display and the main view; the running extremes change
                // only for samples not caused by a cursor move.
                inputValueControl.Value = value;
                scopeChannelView.ChannelViewValue = value;

                //Check if the current value is more than the current Max, only when it's not due to a cursor movement
                if (IsCursorMoving == false && value > MaximumValue)
                {
                    // After a selection reset both extremes to 0, a sample of 5 raises
                    // MaximumValue to 5 and, if auto-scaled, rescales to 5..0; a later -2 lowers
                    // MinimumValue and rescales to 5..-2.
                    MaximumValue = value;
                    if (scopeChannelView.IsAutoScaled)
                        scopeChannelView.RealtimeScale(MaximumValue, MinimumValue);
                }
                //Check if the current value is less than the current Min, only when it's not due to a cursor movement
                else if (IsCursorMoving == false && value < MinimumValue)
                {
                    MinimumValue = value;
                    if (scopeChannelView.IsAutoScaled)
                        scopeChannelView.RealtimeScale(MaximumValue, MinimumValue);
                }

                //Reset the cursor move if it's any value
                if (IsCursorMoving == true)
                {
                    // The cursor flag covers exactly one assignment and is cleared whichever
                    // branch ran.
                    IsCursorMoving = false;
                }
            }
        }

        public int Decimals
        {
            get { return inputValueControl.Resolution; }
            set { inputValueControl.Resolution = value; }
        }

        public string Units
        {
            get { return inputValueControl.Units; }
            set { inputValueControl.Units = value; }
        }

        public void ShowHighlightInfo(bool isShown)
        {
            if (scopeChannelView.ItemDefinition == null)
                return;

            //Extract the channel short name before calculating the string length
            string channelName = "";

            try
            {
                // Keeps the text before the first '(', so a name like "Speed (rpm)" becomes "Speed
                // " with its trailing space.
                channelName = scopeChannelView.ItemDefinition.Name.Split('(')[0];
            }
            catch
            {
                channelName = scopeChannelView.ItemDefinition.Name;
            }

            if (isShown)
            {
                highlightCanvas.Visibility = Visibility.Visible;
                highlightLabel1.Visibility = Visibility.Visible;
                highlightLabel2.Visibility = Visibility.Visible;
                // Only the second label receives text, formatted with the short name.
                highlightLabel2.Text = 
                    string.Format(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.scope32BitsChannelInstruction2,
                        channelName);
            }
            else
            {
                highlightCanvas.Visibility = Visibility.Hidden;
                highlightLabel1.Visibility = Visibility.Hidden;
                highlightLabel2.Visibility = Visibility.Hidden;
            }
        }

        internal void AutoScale()
        {
            // Both views auto-scale, but the mini view's own result is then replaced below by the
            // main view's scale and offset.
            scopeChannelView.AutoScale();
            if (MiniScopeChannelView != null)
                MiniScopeChannelView.AutoScale();

            // Stepper events are off while the steppers take the new values, so those values are
            // not written back into the views.
            stepperEventsEnabled = false;
            scaleStepperModel.Value = scopeChannelView.ChannelScale;
            offsetStepperModel.Value = scopeChannelView.ChannelOffset;
            //Only update the mini channnel independently
            if (MiniScopeChannelView != null)
            {
                MiniScopeChannelView.ChannelScale = scopeChannelView.ChannelScale;
                MiniScopeChannelView.ChannelOffset = scopeChannelView.ChannelOffset;
            }
            stepperEventsEnabled = true;
        }

        private void ClearChannelData()
        {
            // Called only from OnInputSelectionChanged while clearChannelData is true.
            scopeChannelView.RemoveAllDataPoints();

            //Only clear the mini channel independently
            if (MiniScopeChannelView != null)
                MiniScopeChannelView.RemoveAllDataPoints();
        }

        private void OnHideTraceCheckBoxClick(object sender, RoutedEventArgs eventArguments)
        {
            // The box is checked when the trace is hidden, so both views get its negation;
            // MiniScopeChannelView must be assigned before the box is clicked.
            scopeChannelView.IsDisplayed = !hideTraceCheckBox.IsChecked.Value;

            MiniScopeChannelView.IsDisplayed = !hideTraceCheckBox.IsChecked.Value;
        }

        private void OnAutoScaleCheckBoxClick(object sender, RoutedEventArgs eventArguments)
        {
            // Steppers are enabled only when auto-scaling is turned off; turning it on rescales at
            // once from the tracked extremes.
            UpdateSaclingProperties(!autoScaleCheckBox.IsChecked.Value);
            scopeChannelView.IsAutoScaled = autoScaleCheckBox.IsChecked.Value;

            if (scopeChannelView.IsAutoScaled)
                scopeChannelView.RealtimeScale(MaximumValue, MinimumValue);
        }

        private void OnChannelAutoScaledChanged(bool isAuto)
        {
            // Mirrors a view-side auto-scale change without calling RealtimeScale, unlike the
            // click handler.
            autoScaleCheckBox.IsChecked = isAuto;
            UpdateSaclingProperties(!isAuto);
        }

        public void UpdateAutoScaleSetting(bool isAuto)
        {
            //Only change the auto scale setting if the channel setting is being changed to false/off and the
            //channel is in a restricted state
            //OR
            //during the forcement
            if (isAuto)
            {
                // A true call forces auto-scaling on and remembers the box's state, and a false
                // call restores it only if it was forced. For example, with the box unchecked,
                // true checks it and remembers false. A later false unchecks it, and a further
                // false returns early.
                previousAutoSetting = autoScaleCheckBox.IsChecked.Value;
                forceEnableAutoSetting = true;
            }
            //OR
            //during the restoration
            else if (forceEnableAutoSetting)
            {
                isAuto = previousAutoSetting;
                forceEnableAutoSetting = false;
            }
            //OR
            //return if nothing has been done
            else
                return;

            autoScaleCheckBox.IsChecked = isAuto;

            UpdateSaclingProperties(!autoScaleCheckBox.IsChecked.Value);
            scopeChannelView.IsAutoScaled = autoScaleCheckBox.IsChecked.Value;

            if (scopeChannelView.IsAutoScaled)
                scopeChannelView.RealtimeScale(MaximumValue, MinimumValue);
        }

        private void UpdateSaclingProperties(bool isAuto)
        {
            // The parameter means manual scaling is allowed; callers pass the negated auto-scale
            // state. While the input combo box is enabled it is ignored and only
            // DisableChannelSetting decides, so an auto-scaled channel with selectable input keeps
            // its steppers enabled.
            bool isEnabled = (isAuto && !DisableChannelSetting);

            if (IsInputSelectionEnabled)
                isEnabled = !DisableChannelSetting;

            scaleStepperControl.IsEnabled = isEnabled;
            offsetStepperControl.IsEnabled = isEnabled;
        }

        private void OnChannelScalingChanged()
        {
            // The view changed its own scale or offset; events are off while the steppers follow,
            // so OnScaleValueChanged does not assign the same values back.
            stepperEventsEnabled = false;

            scaleStepperModel.Value = scopeChannelView.ChannelScale;
            offsetStepperModel.Value = scopeChannelView.ChannelOffset;

            //Only update the mini channnel independently
            if (MiniScopeChannelView != null)
            {
                // With stepper events off, the mini view has to be copied directly here.
                MiniScopeChannelView.ChannelScale = scopeChannelView.ChannelScale;
                MiniScopeChannelView.ChannelOffset = scopeChannelView.ChannelOffset;
            }

            stepperEventsEnabled = true;
        }

        private void OnScaleValueChanged(object source)
        {
            // The null checks cover stepper changes before any view is assigned; nothing is
            // written while the steppers are being synced from the view.
            if (scopeChannelView != null && stepperEventsEnabled)
                scopeChannelView.ChannelScale = scaleStepperModel.Value;

            if (MiniScopeChannelView != null && stepperEventsEnabled)
                MiniScopeChannelView.ChannelScale = scaleStepperModel.Value;
        }

        private void OnOffsetValueChanged(object source)
        {
            if (scopeChannelView != null && stepperEventsEnabled)
                scopeChannelView.ChannelOffset = offsetStepperModel.Value;
            if (MiniScopeChannelView != null && stepperEventsEnabled)
                MiniScopeChannelView.ChannelOffset = offsetStepperModel.Value;
        }

        private void OnExpandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // The event reports the state after toggling; setting IsExpanded directly, as
            // DisableChannelSetting does, raises nothing.
            IsExpanded = !IsExpanded;

            if (ExpansionStateChanged != null)
                ExpansionStateChanged(this, isExpanded);
        }

        private void OnInputSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            LoggableItemDefinition itemDefinition = null;

            // Index 0 is the Off entry that the LoggableItemList setter inserts first.
            if (inputSelectComboBox.SelectedIndex == 0)
            {
                // This channel is off
                inputValueControl.Enabled = false;
                inputValueControl.Value = 0;
                inputValueControl.Units = "";
                inputValueControl.Resolution = 0;
                scaleStepperControl.Postfix = "";
                hideTraceCheckBox.IsEnabled = false;
                autoScaleCheckBox.IsEnabled = false;
                // With false, the steppers stay enabled only if the combo box is enabled and
                // channel setting is not disabled.
                UpdateSaclingProperties(false);
                inputSelectComboBox.ToolTip = (string) inputSelectComboBox.SelectedItem;
                ToolTipService.SetShowDuration(inputSelectComboBox, ToolTipDurationMs);
            }
            else
            {
                string variableName = (string) inputSelectComboBox.SelectedItem;

                inputValueControl.Enabled = true;

                // Linear search by name, and the first match wins. If none matches, itemDefinition
                // stays null and toolTips keeps the previous item's text.
                foreach (LoggableItemDefinition item in loggableItemList)
                {
                    if (item.Name == variableName)
                    {
                        inputValueControl.MinValue = item.MinValue;
                        inputValueControl.MaxValue = item.MaxValue;
                        inputValueControl.Units = item.Units;
                        inputValueControl.Resolution = item.Resolution;
                        inputValueControl.Value = 0;
                        toolTips = item.ToolTips;
                        itemDefinition = item;
                        break;
                    }
                }

                if (toolTips != "")
                {
                    inputSelectComboBox.ToolTip = toolTips;
                    ToolTipService.SetShowDuration(inputSelectComboBox, ToolTipDurationMs);
                }
                else
                    inputSelectComboBox.ToolTip = null;


                // With no matched item, the null-conditional yields null, which concatenates as
                // empty, giving " /div".
                scaleStepperControl.Postfix = " " + itemDefinition?.Units + "/div";
                // Resets the running extremes so tracking starts over for the new input.
                MaximumValue = 0;
                MinimumValue = 0;
                hideTraceCheckBox.IsEnabled = true;
                autoScaleCheckBox.IsEnabled = enableAutoScale;
                UpdateSaclingProperties(!ScopeChannelView.IsAutoScaled);
            }

            // Selections made from code lower clearChannelData so existing points survive; other
            // selections erase both views' data.
            if (clearChannelData)
                ClearChannelData();

            // Listeners get null for the Off entry or when no item matched.
            if (InputSelectionChanged != null)
                InputSelectionChanged(this, itemDefinition);
        }

        internal void ManualChannelChange(int newSelectedChannelAddress, bool newSelectedChannelSpeedUnit, bool newSelectedChannelDisplayPercent)
        {
            //If the new selected channel address is off
            if (newSelectedChannelAddress == -1)
            {
                // An address of -1 selects Off, keeps the recorded data and removes the item
                // definition from both views.
                clearChannelData = false;
                inputSelectComboBox.SelectedIndex = 0;
                scopeChannelView.ItemDefinition = null;
                //Only clear the mini channel independently
                MiniScopeChannelView.ItemDefinition = null;
                clearChannelData = true;
                return;
            }

            foreach (LoggableItemDefinition item in loggableItemList)
            {
                // An item must match the address and both the speed-in-RPM and display-percent
                // flags; the first match is selected, and with none nothing changes.
                if (item.Address == newSelectedChannelAddress && item.SpeedInRPM == newSelectedChannelSpeedUnit && item.DisplayPercent == newSelectedChannelDisplayPercent)
                {
                    clearChannelData = false;
                    inputSelectComboBox.SelectedItem = item.Name;
                    scopeChannelView.ItemDefinition = item;
                    //Only clear the mini channel independently
                    MiniScopeChannelView.ItemDefinition = item;
                    clearChannelData = true;
                    break;
                }
            }
        }

        internal void ExternalUpdate(double scale, double offset)
        {
            // Stepper events are normally enabled here, so both values flow through the change
            // handlers into both views; the offset model limits it to -100..100.
            scaleStepperModel.Value = scale;
            offsetStepperModel.Value = offset;
        }

        internal void ExternalUpdateChannel(bool isHidden, bool isAutoScaling)
        {
            //Change the settings without informing the scope channel view
            hideTraceCheckBox.IsChecked = isHidden;
            // Unlike the click handlers, turning auto-scaling on here does not call RealtimeScale.
            scopeChannelView.IsDisplayed = !isHidden;
            MiniScopeChannelView.IsDisplayed = !isHidden;
            autoScaleCheckBox.IsChecked = isAutoScaling;
            scopeChannelView.IsAutoScaled = isAutoScaling;
            UpdateSaclingProperties(!isAutoScaling);
        }

        internal void UpdateAutoScale(bool isEnable)
        {
            // Kept so that later channel selection and DisableChannelSetting keep the box disabled
            // as well.
            enableAutoScale = isEnable;
            autoScaleCheckBox.IsEnabled = isEnable;
        }
    }
}
