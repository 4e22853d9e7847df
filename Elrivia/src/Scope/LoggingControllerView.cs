/*
 * Adapts a LoggingController for the scope UI. The constructor subscribes to the controller's
 * state, table and value events and re-raises each through its own events, while most properties
 * pass straight through to the controller. ConfigureChannel keeps a per-channel array of item
 * definitions in step with the controller, and channel 0's definition also becomes the
 * controller's trigger definition. Each value update is matched to channels by definition and
 * appended to a per-channel history, which Start and LoadData clear and ToString renders as
 * comma-separated text. LoadData rebuilds a LoggedDataTable from flat arrays and publishes it the
 * same way a live table is published.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using DriveSupport;


namespace Elrivia.Scope
{
    /// <summary>
    /// Class implementing the <see cref="LoggingController"/> view
    /// in the MV-Pattern. An object of this class provides the data
    /// for binding and the commands.
    /// </summary>
    public class LoggingControllerView
    {
        // Delegate definitions
        public delegate void ChannelConfigurationChangedEventHandler();
        public delegate void ChannelValuesChangedEventHandler(IEnumerable<double> itemValues);
        public delegate void LoggedDataTableCreatedEventHandler(LoggedDataTable dataTable);
        public delegate void StateChangedEventHandler(LoggingState state);
        public delegate void TriggerSettingsChangedEventHandler();

        /// <summary>
        /// One slot per channel, and a null slot is an unconfigured channel. Slot 0 doubles as the
        /// trigger source.
        /// </summary>
        private readonly LoggableItemDefinition[] channelItemDefinitions;
        private readonly LoggingController controller;
        /// <summary>
        /// Sample history, one list per channel. OnValuesChanged appends to every list on each
        /// update, using 0.0 where a channel has no value, so all lists stay the same length.
        /// ToString relies on this when it takes the row count from list 0.
        /// </summary>
        private readonly List<List<double>> values;

        #region Construction
        // The constructor needs the logging controller and the number of channels
        internal LoggingControllerView(LoggingController controller, int numberOfChannels, Drive newDrive)
        {
            // Initialize default values
            values = new List<List<double>>();

            for (var i = 0; i < numberOfChannels; i++)
            {
                values.Add(new List<double>());
            }

            // Subscribe to the view model events
            this.controller = controller;
            NumberOfChannels = numberOfChannels;
            CurrentDrive = newDrive;
            // These handlers are attached once and are not detached in this class; each one
            // re-raises the matching event declared below.
            controller.LoggedDataTableCreated += OnLoggedDataTableCreated;
            controller.StateChanged += OnStateChanged;
            controller.ValuesChanged += OnValuesChanged;
            // Initialize the channel data
            channelItemDefinitions = new LoggableItemDefinition[numberOfChannels];

            for (var i = 0; i < numberOfChannels; i++)
            {
                // Every channel starts unconfigured, so TriggerItemDefinition is null until
                // ConfigureChannel sets channel 0.
                channelItemDefinitions[i] = null;
            }
        }
        #endregion Construction

        #region Internal
        internal int NumberOfChannels { get; }
        internal Drive CurrentDrive { get; }
        internal IEnumerable<LoggableItemDefinition> Channels
        {
            get { return channelItemDefinitions; }
        }

        internal LoggableItemDefinition TriggerItemDefinition
        {
            // The trigger source is whatever is configured on channel 0; see ConfigureChannel.
            get { return channelItemDefinitions[0]; }
        }

        internal LoggingTriggerModes TriggerMode
        {
            get { return controller.TriggerMode; }

            set
            {
                controller.TriggerMode = value;
                // Mode and event changes notify listeners, but the TriggerLevel and
                // PreTriggerPercentage setters below do not raise TriggerSettingsChanged.
                TriggerSettingsChanged?.Invoke();
            }
        }

        internal LoggingTriggerEvents TriggerEvent
        {
            get { return controller.TriggerEvent; }

            set
            {
                controller.TriggerEvent = value;
                TriggerSettingsChanged?.Invoke();
            }
        }

        internal double TriggerLevel
        {
            get { return controller.TriggerLevel; }
            set { controller.TriggerLevel = value; }
        }

        internal double PreTriggerPercentage
        {
            // The controller holds a ratio in 0..1 while this view exposes percent. Setting 25
            // stores 0.25, and a stored 0.25 reads back as 25.
            get { return controller.PreTriggerRatio * 100.0; }
            set { controller.PreTriggerRatio = value / 100.0; }
        }

        internal LoggingState State
        {
            get { return controller.State; }
        }

        /// <summary>
        /// False while logging runs or is paused waiting for a trigger, and true in every other
        /// state.
        /// </summary>
        internal bool ScopeFunctionEnabled => State != LoggingState.Logging && State != LoggingState.PauseWaitingTrigger;

        internal int UserInterval
        {
            get { return controller.UserInterval; }
            set { controller.UserInterval = value; }
        }

        internal double Interval
        {
            get { return controller.Interval; }
            set { controller.Interval = value; }
        }

        internal string LogFileName
        {
            get { return controller.LogFileName; }
            set { controller.LogFileName = value; }
        }

        internal double MaxLogFileSize
        {
            get { return controller.MaxLogFileSize; }
            set { controller.MaxLogFileSize = value; }
        }

        internal double LogInterval
        {
            get { return controller.LogInterval; }
            set { controller.LogInterval = value; }
        }

        internal int LogFileSize
        {
            get { return controller.LogFileSize; }
            set { controller.LogFileSize = value; }
        }

        internal int DigitalInputLine
        {
            get { return controller.DigitalInputLine; }
            set { controller.DigitalInputLine = value; }
        }

        internal int TripCode
        {
            get { return controller.TripCode; }
            set { controller.TripCode = value; }
        }

        internal LoggingEdge Edge
        {
            get { return controller.Edge; }
            set { controller.Edge = value; }
        }

        internal bool StartButtonEnabled
        {
            get { return controller.StartButtonEnabled; }
            set { controller.StartButtonEnabled = value; }
        }

        internal bool LogToFileEnabled
        {
            get { return controller.LogToFile; }
            set { controller.LogToFile = value; }
        }
        #endregion Internal

        #region ViewModel events
        public event ChannelConfigurationChangedEventHandler ChannelConfigurationChanged;
        public event StateChangedEventHandler StateChanged;
        public event LoggedDataTableCreatedEventHandler LoggedDataTableCreated;
        public event ChannelValuesChangedEventHandler ChannelValuesChanged;
        public event TriggerSettingsChangedEventHandler TriggerSettingsChanged;
        #endregion ViewModel events

        #region Internal methods
        /// <summary>
        /// Replaces the definition on one channel and mirrors it into the controller. The old item
        /// is always removed first, and the new one is added only when it is not null, so passing
        /// null clears the channel. Throws ApplicationException for channels outside
        /// 0..NumberOfChannels-1.
        /// </summary>
        internal void ConfigureChannel(int channel, LoggableItemDefinition itemDefinition)
        {
            if (channel < 0 || channel >= NumberOfChannels)
            {
                throw new ApplicationException("Invalid channel number");
            }

            channelItemDefinitions[channel] = itemDefinition;
            controller.RemoveItemFromChannel(channel);

            if (itemDefinition != null)
            {
                controller.AddItem(itemDefinition, channel);
            }

            // ChannelConfigurationChanged fires for every channel; the trigger steps below run
            // only for channel 0.
            ChannelConfigurationChanged?.Invoke();

            if (channel != 0)
            {
                return;
            }

            // Only trigger if data is logged from channel 0
            controller.TriggerDefinition = itemDefinition;
            TriggerSettingsChanged?.Invoke();
        }

        internal void Start(ProgressControl processBar)
        {
            // Clears the history before starting, so ToString only covers the new run.
            ClearValues();
            controller.Start(processBar);
        }

        internal void Stop()
        {
            controller.Stop();
        }

        internal void Pause()
        {
            controller.Pause();
        }

        internal void Restart()
        {
            controller.ReStart();
        }
        #endregion Internal methods

        #region Event handling
        private void OnStateChanged(LoggingState state)
        {
            StateChanged?.Invoke(state);
        }

        private void OnLoggedDataTableCreated(LoggedDataTable dataTable)
        {
            LoggedDataTableCreated?.Invoke(dataTable);
        }

        /// <summary>
        /// Builds one value per channel for this update. Each channel takes the first non-null item
        /// whose Definition equals (==) its configured definition, or 0.0 when none matches, which
        /// includes unconfigured channels. The value is appended to that channel's history and
        /// passed on in ChannelValuesChanged. Example with two channels where only channel 1's item
        /// arrives, carrying 3.5: the event receives [0.0, 3.5].
        /// </summary>
        private void OnValuesChanged(IEnumerable<LoggingController.LoggedItem> items)
        {
            var itemValues = new double[NumberOfChannels];
            // Materializes the sequence once, reusing it when it is already an array, because it
            // is searched once per channel.
            var loggedItems = items as LoggingController.LoggedItem[] ?? items.ToArray();

            for (var channel = 0; channel < NumberOfChannels; channel++)
            {
                var item = loggedItems.Where(item1 => item1 != null)
                    .FirstOrDefault(item1 => item1.Definition == channelItemDefinitions[channel]);

                if (item != null)
                {
                    values[channel].Add(item.Value);
                    itemValues[channel] = item.Value;
                }
                else
                {
                    values[channel].Add(0.0);
                    itemValues[channel] = 0.0;
                }
            }

            ChannelValuesChanged?.Invoke(itemValues);
        }
        #endregion Event handling

        /// <summary>
        /// Transform data to a string
        /// </summary>
        /// <returns>
        /// string containing the trace data
        /// </returns>
        public override string ToString()
        {
            // The first line is the controller interval. The second line has one "name address"
            // entry per channel, with spaces in the name replaced by underscores, left empty for
            // unconfigured channels, and comma-separated. After that comes one comma-separated
            // line per sample. Example: a channel named Motor speed at address 100 followed by an
            // empty channel gives the header "Motor_speed 100,".
            var newString = $"{controller.Interval}{Environment.NewLine}";

            foreach (var channelItemDefinition in channelItemDefinitions)
            {
                if (channelItemDefinition != null)
                {
                    newString = $"{newString}{channelItemDefinition.Name.Replace(' ', '_')} " +
                                $"{channelItemDefinition.Address},";
                }
                else
                {
                    newString += ",";
                }
            }
            // Drops the trailing comma left after the last channel.
            newString = newString.Remove(newString.Length - 1);
            newString += Environment.NewLine;

            // The row count is taken from channel 0. The other lists have the same length because
            // OnValuesChanged and ClearValues always handle all channels together.
            for (var ix = 0; ix < values[0].Count; ix++)
            {
                newString = values.Aggregate(newString,
                                             (current, t) => $"{current}{t[ix]},");
                newString = newString.Remove(newString.Length - 1);
                newString += Environment.NewLine;
            }

            return newString;
        }

        /// <summary>
        /// Rebuilds a table from flat arrays. Data and timeTag hold dataLength samples per item,
        /// interleaved item by item, so sample s of item kx sits at index s*itemDefinitions.Length
        /// + kx. Each row gets a value and time-tag column pair for every non-null definition, in
        /// order, and null definitions take no columns. Example with 2 items and dataLength 3: ix
        /// takes the values 0, 2 and 4, reading indexes 0-1, 2-3 and 4-5.
        /// </summary>
        internal void LoadData(LoggableItemDefinition[] itemDefinitions, double interval, double[] data,
                               int[] timeTag, int dataLength, double maxTime)
        {
            ClearValues();
            // The loaded interval replaces the controller's current one.
            controller.Interval = interval;
            var channel = 0;

            var loggedItems = new List<LoggingController.LoggedItem>();

            if (itemDefinitions != null)
            {
                loggedItems.AddRange(itemDefinitions.Select(item => new LoggingController.LoggedItem(item, channel)));
            }

            // CurrentMaxTime comes from the caller, and MiniScopeView.LoadData only ever raises
            // it, never lowers it.
            var newTable = new LoggedDataTable(itemDefinitions, interval, dataLength) {CurrentMaxTime = maxTime};

            var itemValues = new double[NumberOfChannels];

            if (itemDefinitions != null)
            {
                for (var ix = 0; ix < dataLength * itemDefinitions.Length; ix += itemDefinitions.Length)
                {
                    var newRow = newTable.Data.NewRow();
                    var jx = 0;

                    for (var kx = 0; kx < itemDefinitions.Length; kx++)
                    {
                        if (itemDefinitions[kx] == null)
                        {
                            continue;
                        }

                        newRow[jx++] = data[ix + kx];
                        newRow[jx++] = timeTag[ix + kx];
                        itemValues[kx] = data[ix + kx];
                    }

                    // Keeps the table at no more than dataLength rows by dropping the oldest row
                    // first.
                    if (newTable.Data.Rows.Count >= dataLength)
                    {
                        newTable.Data.Rows.RemoveAt(0);
                    }
                    newTable.Data.Rows.Add(newRow);

                    // Listeners get one ChannelValuesChanged per row, so a load replays the
                    // samples one row at a time. The array is indexed by position in
                    // itemDefinitions, and the same instance is overwritten for every row.
                    ChannelValuesChanged?.Invoke(itemValues);
                }
            }

            // Publishes the finished table through the same path as a table created by the
            // controller.
            OnLoggedDataTableCreated(newTable);
        }

        private void ClearValues()
        {
            foreach (var item in values)
            {
                item.Clear();
            }
        }
    }
}
