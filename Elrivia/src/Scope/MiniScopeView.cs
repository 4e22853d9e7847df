/*
 * Drives a compact multi-channel scope display from a LoggedDataTable. LoadData attaches to the
 * table's row events, replays the existing rows into one ScopeChannelView per configured channel
 * and sets an initial time scale. Afterwards each added row is pushed to the channels and
 * CheckTimeScale re-fits the time axis, while each deleted row drops the oldest point. Two cursors
 * are stored as fractions of the display width and exposed in pixels. Every cursor change raises
 * CursorPositionsChanged and, once a table is loaded, also SelectedTimeRangeChanged with the
 * matching times. Until SetDisplaySize is called the width is 1.0, so pixel and fractional
 * positions coincide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elrivia.Scope;
using DriveSupport;


namespace Elrivia.Scope
{
    /// <summary>
    /// Class implementing the scope view used
    /// in the MV-Pattern. An object of this class provides the data
    /// for binding and the commands.
    /// </summary>
    public class MiniScopeView
    {
        public delegate void CursorPositionsChangedEventHandler(double minCursorPosition, double maxCursorPosition);
        public delegate void CursorsMovingEventHandler(bool isMoving);
        public delegate void SelectedTimeRangeChangedEventHandler(double minTime, double maxTime);

        private readonly List<ScopeChannelView> channelViews = new List<ScopeChannelView>();
        /// <summary>
        /// Indexes of the channels that had an ItemDefinition at the last LoadData, in channel
        /// order. Entry i owns table columns i*2 (value) and i*2+1 (time tag). The list is rebuilt
        /// only by LoadData, so channels configured later are not fed until the next load.
        /// </summary>
        private readonly List<int> dataTableMapping = new List<int>();

        // Private fields
        private bool allowTraceUpdate = true;
        private bool cursorsMoving;
        private double displayHeight = 1.0;

        private double displayWidth = 1.0;
        private LoggedDataTable dataTable;
        private readonly int maxDisplayWidth;
        /// <summary>
        /// Cursor positions are stored as fractions of the display width. Both setters keep the max
        /// cursor strictly above the min cursor.
        /// </summary>
        private double maxCursorPosition = 1.0;
        private double minCursorPosition;
        private readonly int numberOfChannels;
        /// <summary>
        /// The offset is in grid divisions, not time units: the first visible time is
        /// timeScale*timeOffset.
        /// </summary>
        private double timeOffset;
        /// <summary>
        /// Time per grid division.
        /// </summary>
        private double timeScale = 1.0;
        private bool triggerMode;

        #region Public methods

        public bool IsAutoTimeScale { get; set; } = true;

        public MiniScopeView(int numberOfChannels, int gridDivisions, int maxDisplayWidth)
        {
            GridDivisions = gridDivisions;
            this.numberOfChannels = numberOfChannels;
            this.maxDisplayWidth = maxDisplayWidth;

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
        /// Gets or sets the data counts
        /// </summary>
        public int TriggerDataCount { get; set; }

        /// <summary>
        /// Gets the scope Channels
        /// </summary>
        public IEnumerable<ScopeChannelView> Channels => channelViews;

        /// <summary>
        /// Sets whether the scope should be updated
        /// </summary>
        public bool AllowTraceUpdate
        {
            set
            {
                // Only a real change is forwarded to the channels.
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

        public double ManualTimeScale { get; set; }

        /// <summary>
        /// Toggles trigger mode
        /// </summary>
        public bool TriggerMode
        {
            get { return triggerMode; }
            set
            {
                triggerMode = value;

                foreach (var item in channelViews)
                {
                    item.InTriggerMode = triggerMode;
                }
            }
        }

        public bool CursorsMoving
        {
            get { return cursorsMoving; }
            set
            {
                cursorsMoving = value;
                CursorsMovingChanged?.Invoke(cursorsMoving);
            }
        }

        public double MinCursorPosition
        {
            // Returns pixels, computed as the stored fraction times the display width.
            get { return minCursorPosition * displayWidth; }
            set
            {
                // Converts pixels to a fraction. With zero width the value is taken as a fraction
                // already.
                var newPosition = displayWidth == 0.0 ? value : value / displayWidth;

                // Clamped to 0 on the left and kept 0.001 left of the max cursor, so the two
                // cursors never cross or coincide.
                if (newPosition < 0.0)
                {
                    minCursorPosition = 0.0;
                }
                else if (newPosition >= maxCursorPosition)
                {
                    minCursorPosition = maxCursorPosition - 0.001;
                }
                else if (newPosition >= 9.999)
                {
                    minCursorPosition = 9.999;
                }
                else
                {
                    minCursorPosition = newPosition;
                }

                CursorPositionsChanged?.Invoke(minCursorPosition, maxCursorPosition);

                if (dataTable != null && SelectedTimeRangeChanged != null)
                {
                    // Both times are derived from the fractions as
                    // fraction*timeScale*GridDivisions + timeScale*timeOffset. Example: timeScale
                    // 0.5, GridDivisions 10, timeOffset 4 and cursors at 0.2 and 1.0 give times of
                    // 3 and 7.
                    var minTime = minCursorPosition * timeScale * GridDivisions +
                                  timeScale * timeOffset;
                    var maxTime = maxCursorPosition * timeScale * GridDivisions +
                                  timeScale * timeOffset;
                    SelectedTimeRangeChanged(minTime, maxTime);
                }
            }
        }

        public double MaxCursorPosition
        {
            get { return maxCursorPosition * displayWidth; }
            set
            {
                var newPosition = displayWidth == 0.0 ? value : value / displayWidth;

                // Kept 0.001 right of the min cursor, no higher than 1.0 and no lower than 0.001
                // of the width.
                if (newPosition <= minCursorPosition)
                {
                    maxCursorPosition = minCursorPosition + 0.001;
                }
                else if (newPosition > 1.0)
                {
                    maxCursorPosition = 1.0;
                }
                else if (newPosition < 0.001)
                {
                    maxCursorPosition = 0.001;
                }
                else
                {
                    maxCursorPosition = newPosition;
                }

                CursorPositionsChanged?.Invoke(minCursorPosition, maxCursorPosition);

                if (dataTable != null && SelectedTimeRangeChanged != null)
                {
                    var minTime = minCursorPosition * timeScale * GridDivisions +
                                  timeScale * timeOffset;
                    var maxTime = maxCursorPosition * timeScale * GridDivisions +
                                  timeScale * timeOffset;
                    SelectedTimeRangeChanged(minTime, maxTime);
                }
            }
        }

        public int GridDivisions { get; }

        public event CursorPositionsChangedEventHandler CursorPositionsChanged;
        public event SelectedTimeRangeChangedEventHandler SelectedTimeRangeChanged;
        public event CursorsMovingEventHandler CursorsMovingChanged;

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
            // Throws ApplicationException for indexes outside 0..numberOfChannels-1.
            if (index < 0 || index >= numberOfChannels)
            {
                throw new ApplicationException("Trace view does not exist");
            }

            return channelViews[index];
        }

        /// <summary>
        /// Initializes data with loaded data values
        /// </summary>
        /// <param name="dataTable"></param>
        /// constructed from a file
        public void LoadData(LoggedDataTable dataTable)
        {
            // Each call replaces the RowChanged and RowDeleted handlers of the previously loaded
            // table, so every row counts once.
            if (this.dataTable != null)
            {
                this.dataTable.Data.RowChanged -= OnDataTableRowChanged;
                this.dataTable.Data.RowDeleted -= OnDataTableRowDeleted;
            }
            this.dataTable = dataTable;
            // The mapping is fixed from the channels' current definitions. Its order must match
            // the column pairs the table was built with.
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

            var currentMaxTime = 0.0;

            foreach (var row in dataTable.Data.Rows.Cast<DataRow>())
            {
                for (var i = 0; i < dataTableMapping.Count; i++)
                {
                    // Columns come in value/time-tag pairs per mapped channel. Each AddDataPoint
                    // return overwrites currentMaxTime, so the last mapped channel of the last row
                    // decides it. TimeDifference likewise ends as the last channel's value.
                    currentMaxTime = channelViews[dataTableMapping[i]].AddDataPoint((double) row[i*2],
                                                                                    Convert.ToUInt32(row[i*2+1]));
                    dataTable.TimeDifference =
                        channelViews[dataTableMapping[i]].CurrentCurveTimeDifference();
                }
            }

            // CurrentMaxTime only grows here, so a larger value set by whoever created the table
            // survives.
            if (currentMaxTime > dataTable.CurrentMaxTime)
            {
                dataTable.CurrentMaxTime = currentMaxTime;
            }

            // In trigger mode the axis spans the table's full capacity, Interval*MaxRows spread
            // over the grid. Otherwise it spans maxDisplayWidth spread over the grid.
            timeScale = TriggerMode ? dataTable.Interval*dataTable.MaxRows/GridDivisions : maxDisplayWidth / GridDivisions;

            foreach (var item in channelViews)
            {
                item.TimeScale = timeScale;
                item.AutoScale();
            }

            // The min cursor is reset first so the max setter compares against the new minimum.
            // Together the two calls select the full width and raise both cursor events.
            MinCursorPosition = 0.0;
            MaxCursorPosition = displayWidth;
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
            // Only the size is stored; the cursor fractions are unchanged, so their pixel
            // positions scale with the width.
            displayWidth = width;
            displayHeight = height;

            foreach (var item in channelViews)
            {
                item.SetDisplaySize(width, height);
            }

            CursorPositionsChanged?.Invoke(minCursorPosition, maxCursorPosition);
        }

        /// <summary>
        /// Checks the time scale for changes
        /// </summary>
        public void CheckTimeScale()
        {
            // Without a table there is no time data to fit.
            if (dataTable == null)
            {
                return;
            }

            var newTimeScale = timeScale;
            var newTimeOffset = timeOffset;

            // Chooses scale and offset in one of three modes. Trigger mode fits TriggerDataCount
            // samples across the grid with no offset, auto mode rounds the data span up to a 1-2-5
            // step, and otherwise ManualTimeScale is used.
            if (TriggerMode)
            {
                newTimeScale = dataTable.Interval*TriggerDataCount/GridDivisions;
                newTimeOffset = 0.0;
            }
            else if (IsAutoTimeScale)
            {
                // In auto mode the raw scale is the latest time spread over the grid, which is
                // then rounded up. Example: CurrentMaxTime 730 over 10 divisions gives 73. The
                // loop stops at exponent 2 because 73 < 500, and 73 < 100 picks 100 per division.
                newTimeScale = dataTable.CurrentMaxTime / GridDivisions;
                newTimeOffset = 0.0;
                var exponent = 0;

                // Finds the decade: the exponent rises while the scale is at least 5×10^exponent,
                // stopping at 6.
                while (newTimeScale >= 5*Math.Pow(10, exponent))
                {
                    exponent++;

                    if (exponent > 5)
                    {
                        break;
                    }
                }

                if (newTimeScale < 1*Math.Pow(10, exponent))
                {
                    newTimeScale = 1*Math.Pow(10, exponent);
                }
                else if (newTimeScale < 2*Math.Pow(10, exponent))
                {
                    newTimeScale = 2*Math.Pow(10, exponent);
                }
                else if (newTimeScale < 5*Math.Pow(10, exponent))
                {
                    newTimeScale = 5*Math.Pow(10, exponent);
                }

                // The scale per division is never larger than maxDisplayWidth spread over the
                // grid.
                if (newTimeScale >= maxDisplayWidth / GridDivisions)
                {
                    newTimeScale = maxDisplayWidth / GridDivisions;
                }

                // When the data runs past the visible span, the offset in divisions shifts the
                // window so the latest time sits at the right edge. Example: CurrentMaxTime 120,
                // scale 10 and 10 divisions give an offset of 120/10 - 10 = 2, which shows times
                // 20 to 120.
                newTimeOffset = dataTable.CurrentMaxTime > newTimeScale*GridDivisions
                                    ? dataTable.CurrentMaxTime/newTimeScale - GridDivisions
                                    : 0.0;
            }
            else
            {
                newTimeScale = ManualTimeScale;
                newTimeOffset = dataTable.CurrentMaxTime > newTimeScale * GridDivisions
                                    ? dataTable.CurrentMaxTime / newTimeScale - GridDivisions
                                    : 0.0;
            }

            // Skips the channel update and the cursor reset when nothing moved, so an added row
            // does not reset the cursors unless the axis changes.
            if (newTimeScale == timeScale && newTimeOffset == timeOffset)
            {
                return;
            }

            timeScale = newTimeScale;
            timeOffset = newTimeOffset;

            foreach (var item in channelViews)
            {
                item.TimeScale = timeScale;
                item.TimeOffset = timeOffset; 
            }
            
            // A new scale changes what the old selection covers, so the cursors span the full
            // width again.
            MinCursorPosition = 0.0;
            MaxCursorPosition = displayWidth;

        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Only added rows are handled. They are fed with the same column pairs as in LoadData, and
        /// then the time axis is re-fitted.
        /// </summary>
        private void OnDataTableRowChanged(object sender, DataRowChangeEventArgs eventArguments)
        {
            if (eventArguments.Action != DataRowAction.Add)
            {
                return;
            }

            var currentMaxTime = 0.0;

            for (var i = 0; i < dataTableMapping.Count; i++)
            {
                currentMaxTime = channelViews[dataTableMapping[i]].AddDataPoint((double) eventArguments.Row[i*2],
                                                                                Convert.ToUInt32(
                                                                                    eventArguments.Row[i*2+1]));
                dataTable.TimeDifference = channelViews[dataTableMapping[i]].CurrentCurveTimeDifference();
            }

            if (currentMaxTime > dataTable.CurrentMaxTime)
            {
                dataTable.CurrentMaxTime = currentMaxTime;
            }

            CheckTimeScale();

        }

        /// <summary>
        /// Each deletion drops the oldest point of every mapped channel. This matches tables that
        /// delete at index 0, as LoggingControllerView.LoadData does; a deletion elsewhere still
        /// removes the first point.
        /// </summary>
        private void OnDataTableRowDeleted(object sender, DataRowChangeEventArgs eventArguments)
        {
            if (eventArguments.Action != DataRowAction.Delete)
            {
                return;
            }

            for (var i = 0; i < dataTableMapping.Count; i++)
            {
                channelViews[dataTableMapping[i]].RemoveFirstDataPoint();
            }
        }

        #endregion Private methods
    }
}
