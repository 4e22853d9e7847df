/*
 * Holds the state of a full scope display built from a LoggedDataTable: one ScopeChannelView per
 * channel, a shared time base, trigger settings and two vertical cursors. LoadData attaches to the
 * table's row events and replays its rows into the channels that have an item definition. Later
 * row additions and deletions keep the channels in step. Setters push the time base and trigger
 * mode into every channel and raise change events. The arrow and cursor properties convert between
 * pixel positions and trigger level, pre-trigger percentage or time, using the size given to
 * SetDisplaySize and, for the trigger arrow, channel 0's scale and offset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Elrivia.Scope;
using DriveSupport;

namespace Elrivia.Scope
{
    /// <summary>
    /// Class implementing the scope view used
    /// in the MV-Pattern. An object of this class provides the data
    /// for binding and the commands.
    /// </summary>
    public class ScopeView
    {
        public delegate void CursorMovedEventHandler(int cursor);

        // Public delegates
        public delegate void DataValidChangedEventHandler(bool hasValidData);     

        public delegate void SelectedChannelChangedEventHandler(int channel);

        public delegate void TimeScaleChangedEventHandler();

        public delegate void TriggerSettingsChangedEventHandler();

        private readonly List<ScopeChannelView> channelViews = new List<ScopeChannelView>();
        private readonly List<int> dataTableMapping = new List<int>();

        // Private fields
        private bool allowTraceUpdate = true;
        private double cursorPosition;

        private double displayHeight = 1.0;
        private double displayWidth;
        private bool hasValidScopeData;

        private bool isTriggerEnabled;
        /// <summary>
        /// The constructor always overwrites this default, and the GridDivisions default as well.
        /// </summary>
        private readonly int numberOfChannels = 4;
        private double preTriggerPercentage;
        /// <summary>
        /// Cursor positions are kept in pixels, clamped to 0..displayWidth. Cursor 0 is
        /// cursorPosition and cursor 1 is this field.
        /// </summary>
        private double rightLineCursorPosition;
        private int selectedChannel;
        /// <summary>
        /// The offset is in grid divisions; the first visible time is timeScale*timeOffset.
        /// </summary>
        private double timeOffset;

        private double timeScale = 1.0;
        private LoggingTriggerEvents triggerEvent;
        private double triggerLevel;

        #region Public methods

        public int CursorIndex { get; set; } = -1;
        public int GridDivisions { get; } = 10;

        public ScopeView(int numberOfChannels, int gridDivisions)
        {
            GridDivisions = gridDivisions;
            this.numberOfChannels = numberOfChannels;

            // Create scope channel objects
            for (var i = 0; i < numberOfChannels; i++)
            {
                var newView = new ScopeChannelView(gridDivisions);
                channelViews.Add(newView);
            }
        }

        /// <summary>
        /// Return the number of channels
        /// </summary>
        public int ChannelCount => channelViews.Count;

        /// <summary>
        /// Gets the scope Channels
        /// </summary>
        public IEnumerable<ScopeChannelView> Channels => channelViews;

        /// <summary>
        /// Gets/sets the channel which is selected
        /// </summary>
        public int SelectedChannel
        {
            get { return selectedChannel; }
            set
            {
                // Throws ApplicationException outside 0..numberOfChannels-1.
                // SelectedChannelChanged fires even when the value is unchanged.
                if (value < 0 || value >= numberOfChannels)
                {
                    throw new ApplicationException("Channel does not exist");
                }

                selectedChannel = value;
                SelectedChannelChanged?.Invoke(selectedChannel);
            }
        }

        /// <summary>
        /// Gets/sets the time scale
        /// </summary>
        public double TimeScale
        {
            get { return timeScale; }
            set
            {
                // The scale is pushed into every channel before TimeBaseChanged fires, so handlers
                // see the channels already updated.
                timeScale = value;

                foreach (var item in channelViews)
                {
                    item.TimeScale = timeScale;
                }

                TimeBaseChanged?.Invoke();
            }
        }

        /// <summary>
        /// Gets/sets the time offset
        /// </summary>
        public double TimeOffset
        {
            get { return timeOffset; }
            set
            {
                timeOffset = value;

                foreach (var item in channelViews)
                {
                    item.TimeOffset = timeOffset;
                }

                TimeBaseChanged?.Invoke();
            }
        }

        /// <summary>
        /// Gets/sets information on whether the scope contains valid data
        /// </summary>
        public bool HasValidScopeData
        {
            get { return hasValidScopeData; }
            set
            {
                // HasValidDataChanged fires only on a real change.
                if (hasValidScopeData == value)
                {
                    return;
                }

                hasValidScopeData = value;
                HasValidDataChanged?.Invoke(hasValidScopeData);
            }
        }

        /// <summary>
        /// Sets whether the scope should be updated
        /// </summary>
        public bool AllowTraceUpdate
        {
            set
            {
                if (allowTraceUpdate == value)
                {
                    return;
                }

                allowTraceUpdate = value;

                foreach (var item in channelViews)
                {
                    item.AllowTraceUpdate = allowTraceUpdate;
                }
            }
        }
        public bool IsTriggerEnabled
        {
            get { return isTriggerEnabled; }
            set
            {
                // Every channel follows the trigger flag and then listeners are told. There is no
                // check for an unchanged value.
                isTriggerEnabled = value;

                foreach (var item in channelViews)
                {
                    item.InTriggerMode = isTriggerEnabled;
                }

                TriggerSettingsChanged?.Invoke();
            }
        }

        public bool UpdateTriggerProperty { get; set; }

        public double TriggerLevel
        {
            get { return triggerLevel; }
            set
            {
                triggerLevel = value;
                TriggerSettingsChanged?.Invoke();
            }
        }

        public LoggingTriggerEvents TriggerEvent
        {
            get { return triggerEvent; }
            set
            {
                triggerEvent = value;
                TriggerSettingsChanged?.Invoke();
            }
        }

        public double TriggerLevelArrowPosition
        {
            get
            {
                // Converts the level to divisions on channel 0's scale, then to a pixel row
                // measured from the top. Example: level 50, ChannelScale 10 and ChannelOffset 0
                // give 5 divisions. With height 400 and 10 divisions the arrow is at 400*(1-0.5) =
                // 200.
                var triggerLevelPercent = TriggerLevel/channelViews[0].ChannelScale + channelViews[0].ChannelOffset;
                return displayHeight*(1 - triggerLevelPercent/GridDivisions);
            }

            set
            {
                // Without a definition on channel 0 the new position is ignored.
                if (channelViews[0].ItemDefinition == null)
                {
                    return;
                }

                // The inverse of the getter: 200 pixels of 400 gives 5 divisions, and a level of
                // 10*(5-0) = 50.
                var newTriggerLevelPercent = GridDivisions*(1.0 - value/displayHeight);
                // The flag is set before TriggerLevel raises TriggerSettingsChanged, so handlers
                // can read it. It is not cleared in this class.
                UpdateTriggerProperty = true;
                TriggerLevel = channelViews[0].ChannelScale *
                               (newTriggerLevelPercent - channelViews[0].ChannelOffset);
            }
        }

        public double PreTriggerPercentage
        {
            get { return preTriggerPercentage; }
            set
            {
                preTriggerPercentage = value;
                TriggerSettingsChanged?.Invoke();
            }    
        }

        public double TriggerDelayArrowPosition
        {
            // Pre-trigger percentage as a horizontal pixel position: 25 percent of a width of 800
            // is 200.
            get { return PreTriggerPercentage*displayWidth/100.0; }

            set
            {
                UpdateTriggerProperty = true;
                // The inverse conversion. With zero width the value is treated as a fraction of 1.
                PreTriggerPercentage = displayWidth == 0.0
                                           ? value*100.0
                                           : value*100.0/displayWidth;
            }
        }

        public double CursorPosition
        {
            get { return cursorPosition; }
            set
            {
                cursorPosition = value;
                // Clamped to the visible width. CursorMoved fires with 0 on every set, even when
                // the position is unchanged.
                if (cursorPosition < 0.0)
                {
                    cursorPosition = 0.0;
                }

                if (cursorPosition > displayWidth)
                {
                    cursorPosition = displayWidth;
                }
                CursorMoved?.Invoke(0);
            }
        }

        public double RightLineCursorPosition
        {
            get { return rightLineCursorPosition; }
            set
            {
                // Same clamping as CursorPosition, but reports itself as cursor 1.
                rightLineCursorPosition = value;
                if (rightLineCursorPosition < 0.0)
                {
                    rightLineCursorPosition = 0.0;
                }

                if (rightLineCursorPosition > displayWidth)
                {
                    rightLineCursorPosition = displayWidth;
                }

                CursorMoved?.Invoke(1);
            }
        }

        /// <summary>
        /// Gets the current logged data table
        /// </summary>
        public LoggedDataTable CurrentTable { get; private set; }

        public event SelectedChannelChangedEventHandler SelectedChannelChanged;
        public event TimeScaleChangedEventHandler TimeBaseChanged;
        public event TriggerSettingsChangedEventHandler TriggerSettingsChanged;
        public event CursorMovedEventHandler CursorMoved;
        public event DataValidChangedEventHandler HasValidDataChanged;

        /// <summary>
        /// Gets a specific scope channel
        /// </summary>
        /// <param name="index"></param>
        /// The channel number
        /// <returns>
        /// The scope channel
        /// </returns>
        public ScopeChannelView GetChannel(int index)
        {
            if (index < 0 || index >= numberOfChannels)
            {
                throw new ApplicationException("Channel does not exist");
            }

            return channelViews[index];
        }

        public void SetDisplayedTimeRange(double minTime, double maxTime)
        {
            if (CurrentTable == null)
            {
                return;
            }

            // Fits the range across the grid: the scale is time per division and the offset is
            // minTime in divisions. Example: 2 to 12 over 10 divisions gives scale 1 and offset 2.
            // Each setter raises TimeBaseChanged, so this method raises it twice.
            TimeScale = (maxTime - minTime) / GridDivisions;
            TimeOffset = (minTime) / TimeScale;
        }

        /// <summary>
        /// Initializes data with loaded data values
        /// </summary>
        /// <param name="dataTable"></param>
        /// constructed from a file
        public void LoadData(LoggedDataTable dataTable)
        {
            // Handlers on the previous table are removed before the new table is attached.
            if (CurrentTable != null)
            {
                CurrentTable.Data.RowChanged -= OnDataTableRowChanged;
                CurrentTable.Data.RowDeleted -= OnDataTableRowDeleted;
            }
            CurrentTable = dataTable;
            // The mapping records the channels that have a definition at this moment. Entry i
            // reads table columns i*2 (value) and i*2+1 (time tag).
            dataTableMapping.Clear();

            for (var i = 0; i < numberOfChannels; i++)
            {
                if (channelViews[i].ItemDefinition != null)
                {
                    dataTableMapping.Add(i);
                }
            }

            dataTable.Data.RowChanged += OnDataTableRowChanged;
            dataTable.Data.RowDeleted += OnDataTableRowDeleted;

            // Clear existing data
            foreach (var item in channelViews)
            {
                item.RemoveAllDataPoints();
                item.Interval = dataTable.Interval;
            }

            foreach (var row in dataTable.Data.Rows.Cast<DataRow>())
            {
                for (var i = 0; i < dataTableMapping.Count; i++)
                {
                    channelViews[dataTableMapping[i]].AddDataPoint((double)row[i*2],
                                                                   Convert.ToUInt32(row[i*2+1]));
                }
            }

            // Data is valid only when the table has rows. The time base is left as it was, while
            // the cursors are reset below.
            HasValidScopeData = dataTable.Data.Rows.Count > 0;
            // The cursors are reset to the two edges of the display.
            CursorPosition = 0;
            RightLineCursorPosition = displayWidth;
        }

        /// <summary>
        /// Set the display size.
        /// When the size of the scope changes, the scope channel objects needs
        /// to be notified to redraw the scale and the data curves
        /// </summary>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        public void SetDisplaySize(double width, double height)
        {
            displayWidth = width;
            displayHeight = height;

            foreach (var item in channelViews)
            {
                item.SetDisplaySize(width, height);
            }
        }

        /// <summary>
        /// Retrieves the channel value at the time indicated by the cursor
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="cursorIndex"></param>
        /// <returns>
        /// The value at the cursor
        /// </returns>
        public double GetValueAtCursor(int channelIndex, int cursorIndex)
        {
            if (channelIndex < 0 || channelIndex >= numberOfChannels)
            {
                throw new ApplicationException("Channel does not exist");
            }

            // Cursor index 1 selects the right line, and any other index selects the left cursor.
            var actualCursorPosition = cursorIndex == 1
                                           ? rightLineCursorPosition
                                           : cursorPosition;
            // Pixel to time is scale*(fraction of width*divisions + offset). Example: width 800,
            // cursor at 200, 10 divisions, scale 0.5 and offset 4 give 0.5*(2.5+4) = 3.25. With
            // zero width the pixel value is used as the fraction.
            var time = displayWidth == 0.0
                           ? timeScale*(actualCursorPosition*GridDivisions + timeOffset)
                           : timeScale*(actualCursorPosition/displayWidth*GridDivisions + timeOffset);
            var value = 0.0;

            // Returns 0.0 while no table is loaded.
            if (CurrentTable != null)
            {
                value = channelViews[channelIndex].GetValueAtTime(time);
            }

            return value;
        }

        public double GetTimeAtCursor(int cursorIndex)
        {
            var actualCursorPosition = cursorIndex == 1
                                           ? rightLineCursorPosition
                                           : cursorPosition;

            // Unlike GetValueAtCursor, zero width yields 0.0 here instead of using the pixel
            // value.
            return displayWidth != 0.0
                       ? timeScale*(actualCursorPosition/displayWidth*GridDivisions + timeOffset)
                       : 0.0;
        }
        #endregion Public methods

        #region Private methods

        private void OnDataTableRowChanged(object sender, DataRowChangeEventArgs eventArguments)
        {
            // Only added rows are fed. Unlike MiniScopeView, the time base is not re-fitted here.
            if (eventArguments.Action != DataRowAction.Add)
            {
                return;
            }

            for (var i = 0; i < dataTableMapping.Count; i++)
            {
                channelViews[dataTableMapping[i]].AddDataPoint((double)eventArguments.Row[i * 2],
                                                               Convert.ToUInt32(eventArguments.Row[i*2+1]));
            }

            // Any added row makes the data valid.
            HasValidScopeData = true;
        }

        private void OnDataTableRowDeleted(object sender, DataRowChangeEventArgs eventArguments)
        {
            if (eventArguments.Action != DataRowAction.Delete)
            {
                return;
            }

            // Removes the first point of every mapped channel, whichever row was deleted.
            // HasValidScopeData stays unchanged even when the table empties.
            foreach (var index in dataTableMapping)
            {
                channelViews[index].RemoveFirstDataPoint();
            }
        }
        #endregion Private methods
    }
} // End of namespace
