using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using System.Globalization;

using Elrivia.OptiToolsStudio.Resources.StringResources;

using System.Windows.Forms;
using Elrivia.OptiToolsStudio;
using DriveSupport;

namespace Elrivia.Scope
{
    /// <summary>
    /// This class is used by Oscilscope and Data logging page
    /// It extends the funcitons we have by using Drive Support library
    /// Most of the displaying can be controlled by the sub-classes 
    /// </summary>
    public class LoggingController
    {
        
        private readonly string LOG_FILE_CHAR = ",";                    // Default splitting charactor for saving file at CSV format
        private const double TimerInterval = 0.05;                      // Ticking interval in second
        private const double SimulatedTriggerInterval = 2;              // Artificial trigger delay in seconds for testing
        private const double SimulatedUploadInterval = 2;              // Artificial upload delay in seconds for testing
        private const double ContinuousModeInterval = 0.1;              // Data acquisition interval for oscilloscope
        private const int DataLogPeriod = 20;                           // Numbers of data rows are saved at one time
        private readonly int MaxLoggedSamples = 1000;                   // Maximum number of logged items allowed by drive

        private readonly int channelNumbers;                         // The number of channels of data that is to be logged
        /// <summary>
        /// The drive that data is being logged from
        /// </summary>
        private readonly Drive currentDrive;
        private readonly DriveDataPollerController ddpc;

        /// <summary>
        /// The current state of the logging process
        /// </summary>
        public LoggingState State { get; private set; }


        /// <summary>
        /// True if logging data should be written to a disk file
        /// </summary>
        public bool LogToFile { get; set; }
        /// <summary>
        /// Enable/Disable Start button
        /// </summary>
        public bool StartButtonEnabled { get; set; }
        /// <summary>
        /// Delegate for creating the logged Data Table
        /// </summary>
        /// <param name="dataTable"></param>
        public delegate void LoggedDataTableCreatedEventHandler(LoggedDataTable dataTable);
        /// <summary>
        /// Event for the logged data table creation
        /// </summary>
        public event LoggedDataTableCreatedEventHandler LoggedDataTableCreated;
        /// <summary>
        /// Delegate for the state change handler
        /// </summary>
        /// <param name="state"></param>
        public delegate void StateChangedEventHandler(LoggingState state);
        /// <summary>
        /// Event for the state change
        /// </summary>
        public event StateChangedEventHandler StateChanged;
        /// <summary>
        /// Delegate for the values changed event handler
        /// </summary>
        /// <param name="items"></param>
        public delegate void ValuesChangedEventHandler(IEnumerable<LoggedItem> items);


        /// <summary>
        /// Event for values changed
        /// </summary>
        public event ValuesChangedEventHandler ValuesChanged;
        /// <summary>
        /// User selected update interval
        /// </summary>
        public int UserInterval { get; set; } = 8;

        public double MaxLogFileSize { get; set; } = 60;

        /// <summary>
        /// Interval in seconds between rows written to the log file
        /// </summary>
        public double LogInterval { get; set; } = 1;

        /// <summary>The logging trigger mode for the drive - Single Shot or Continuous Modes</summary>
        public LoggingTriggerModes TriggerMode { get; set; }
        private readonly DispatcherTimer timer;                         // Timer Object for controlling the logging state machine
        private int commsErrCount;

        private bool startRequest;                                      // Set to true when a start request is issued
        private bool stopRequest;                                       // Set to true when a stop request is issued
        private bool reStartRequest;                                    // Set to true when a start again request is issued
        private bool pauseRequest;                                      // Set to true when a pause requeset is issued
        private int logFileDataIndex;                                   // Real saved data rows
        private int logDataCounter;                                     // Data rows that will be saved next time
        private int errorDataCounter;
        private string logData;
        private bool AddLoggingTitle = true;
        private LoggedDataTable dataTable;
        private int tickCount = 1;
        private DateTime startTime;                                     // The time at which starting logging process
        private TextWriter log;                                         // The log file that is working on at hte current state

        private int logFileSize;
        private bool readingTriggerData;
        private Thread dataPollingThread;                               // Used for polling the drive for data at user interval
        private bool pollingActive;                                     // Wheter the drive is polling
        private LoggingState pausedState;                               // Pause state
        private PollerProgressIndicator processControl;
        #region Log Item Definitions
        public class LoggedItem
        {
            public LoggedItem(LoggableItemDefinition definition, int channel)
            {
                Definition = definition;
                Value = 0;
                Decimals = Definition.Resolution;
                Units = Definition.Units;
                Channel = channel;
                ChannelIndex = Definition.Address;        
            }

            /// <summary>
            /// Definition of the logged item
            /// </summary>
            public                      LoggableItemDefinition Definition { get; set; }


            public                      int ChannelIndex { get; set; }
            public                      uint TimeTag { get; set; }
            /// <summary>
            /// Current value 
            /// </summary>
            public                      double Value { get; set; }


            /// <summary>
            /// Number of decimal places to display
            /// </summary>
            public                      int Decimals { get; set; }


            /// <summary>
            /// Measurement units
            /// </summary>
            public                      string Units { get; set; }
            /// <summary>
            /// Channel number
            /// </summary>
            public                      int Channel { get; set; }
        }


        private readonly LoggedItem[] items;

        /// <summary>
        /// The items to be logged
        /// </summary>
        public IEnumerable<LoggedItem> Items
        {
            get { return items; }
        }
        #endregion

        #region Trigger Configurations
        /// <summary>
        /// The trigger event definition - High, low or Level event.
        /// </summary>
        public LoggingTriggerEvents TriggerEvent { get; set; }
        /// <summary>
        /// The trigger rising/falling edge
        /// </summary>
        public LoggingEdge Edge { get; set; }
        /// <summary>
        /// The trigger level to use
        /// </summary>
        public double TriggerLevel { get; set; }

        /// <summary>
        /// The trigger level definition
        /// </summary>
        public LoggableItemDefinition TriggerDefinition { get; set; }

        private double preTriggerRatio = 0.9;

        /// <summary>
        /// The pre-trigger ratio to use - 0 to 1
        /// </summary>
        public double PreTriggerRatio
        {
            get { return preTriggerRatio; }
            set { 
                // The ratio is sent to the drive as the share of the capture taken before the
                // trigger, so 0.9 keeps 90% pre-trigger.
                if (value < 0 || value > 1)
                {
                    throw new ApplicationException("Pre-trigger value out of range");
                }
                preTriggerRatio = value;
            }
        }
        /// <summary>
        /// Numbers of trigger data that are gained from the drive
        /// </summary>
        public int TriggerDataCount { get; set; }
        #endregion

        private bool triggerSettingLost;
        private bool updataResult;

        /// <summary>
        /// Set the data interval for logging - val in second
        /// </summary>
        public double Interval
        {
            // The poller stores the interval in whole milliseconds, so 0.0125 s becomes 12 ms and
            // reads back as 0.012.
            get { return ddpc.IntervalTime/1000.0; }
            set 
            { 
                ddpc.IntervalTime = (int)(value*1000);
            }
        }

        /// <summary>
        /// The size of data to log into file.
        /// </summary>
        public int LogFileSize
        {
            get { return logFileSize; }
            set
            {
                if (State != LoggingState.Idle && State != LoggingState.PauseWaitingTrigger)
                {
                    throw new ApplicationException("Can only modify log interval when idle");
                }
                logFileSize = value;
            }
        }
        /// <summary>
        /// The digital input line to use for triggering
        /// </summary>
        public int DigitalInputLine
        {
            get { return ddpc.DigitalInputLine; }
            set { ddpc.DigitalInputLine = value; }
        }
        /// <summary>
        /// The Trip Code to use for triggering
        /// </summary>
        public int TripCode
        {
            get { return ddpc.TripCode; }
            set { ddpc.TripCode = value; }
        }
        /// <summary>
        /// Logging Controller is used by both oscilloscope and data logger.
        /// </summary>
        /// <param name="drive">The drive needs to log data from</param>
        public LoggingController(Drive drive, int MaxLoggedSamples, int NumbersOfChannel, int NumbersOfTriggerData)
        {
            //Update the Log Char based on the user's computer if it is possible
            try
            {
                // The list separator follows the user's culture, for example ";" where the comma
                // is the decimal mark, so that spreadsheets split the columns correctly.
                LOG_FILE_CHAR = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            }
            catch
            {
                //Continue if fails - the default file splitting charactor is comma (,)
            }

            this.MaxLoggedSamples = MaxLoggedSamples;
            this.channelNumbers = NumbersOfChannel;
            TriggerDataCount = NumbersOfTriggerData;
            currentDrive = drive;
            items = new LoggedItem[channelNumbers];

            //When it is initializing, setup the default file path for Datalog.csv
            string logFileName = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + @"\DataLog.csv";
            LogFileName = logFileName;

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(HandleTimer);
            timer.Interval = TimeSpan.FromSeconds(TimerInterval);
            timer.Start();

            // The poller is created after the timer has started. The first tick sees State Idle
            // with no start request, so ddpc is not touched before it exists.
            ddpc = new DriveDataPollerController(5, channelNumbers, currentDrive);
        }

        /// <summary>
        /// Add log item into the item list, the position is idetifiled by integer channel
        /// </summary>
        /// <param name="itemDefinition">The log item definition</param>
        /// <param name="channel">The channel that data is to be logged from.</param>
        public void AddItem(LoggableItemDefinition itemDefinition, int channel)
        {
            // channel must be in the range 0..NumbersOfChannel-1. The slot index is also used by
            // the poller configuration in CreateDataTable.
            items[channel] = new LoggedItem(itemDefinition, channel);
        }

        /// <summary>
        /// remove the log item from the log item list specified by the channel number
        /// </summary>
        /// <param name="channel">The channel that data is to be logged from.</param>
        public void RemoveItemFromChannel(int channel)
        {
            items[channel] = null;
        }

        /// <summary>
        /// remove all log items from items
        /// </summary>
        public void RemoveAllItems()
        {
            if (State != LoggingState.Idle && State != LoggingState.PauseWaitingTrigger)
            {
                throw new ApplicationException("Can only change logged items when idle");
            }
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = null;
            }
        }

        #region Common Port

        #region Start relevant

        /// <summary>
        /// To start logging.
        /// </summary>
        /// <param name="processBar">The process bar at the bottom of page used to display the scan progress.</param>
        public void Start(ProgressControl processBar)
        {
            if (State != LoggingState.Idle && State != LoggingState.PauseWaitingTrigger)
            {
                throw new ApplicationException("Cannot start logging unless in an idle state");
            }

            InitialProcessControl(processBar);

            startRequest = true;

            logData = "";
            logDataCounter = 0;
            tickCount = 1;
            AddLoggingTitle = true;
            
            logFileDataIndex = 0;
            commsErrCount = 0;

            if (timer != null)
            {
                //Start The first polling at 0.05s
                timer.Start();
            }
        } 
        #endregion

        /// <summary>
        /// To stop logging
        /// </summary>
        public void Stop()
        {
            stopRequest = true;
            if (readingTriggerData)
            {
                ddpc.CancelReadingTriggerData = true;
            }
        }
        /// <summary>
        /// To restart again
        /// </summary>
        public void ReStart()
        {
            reStartRequest = true;
        }
        /// <summary>
        /// To pause
        /// </summary>
        public void Pause()
        {
            pauseRequest = true;
        }


        /// <summary>
        /// The path of the logging file
        /// </summary>
        public string LogFileName { get; set; }
        #endregion

        #region Trigger relevant
        /// <summary>
        /// To Read Trigger Data From Drive - a series of triggered data
        /// This function will block the main thread until all triggered data have been gained
        /// </summary>
        /// <param name="processBar">The process bar at the bottom of page used to display the scan progress.</param>
        public void ReadTriggerDataFromDrive(ProgressControl processBar)
        {
            //Stop logging timer
            if (timer != null)
            {
                timer.Stop();
            }

            var nextstate = LoggingState.UploadingData;

            //Proceeding the retrieveing only if it is under one of the states
            if (State != LoggingState.Idle && State != LoggingState.PauseWaitingTrigger)
            {
                throw new ApplicationException("Cannot start logging unless in an idle state");
            }

            //Change the logging state to uploading if it is not
            if (State != nextstate)
            {
                State = nextstate;
                if (StateChanged != null)
                {
                    StateChanged(State);
                }
            }


            InitialProcessControl(processBar);
            CreateDataTable();
            if (LoggedDataTableCreated != null) { LoggedDataTableCreated(dataTable); }

            nextstate = UploadTriggerData();
            if (State != nextstate)
            {
                State = nextstate;
                if (StateChanged != null) { StateChanged(State); }
            }
        }
        #endregion

        public void InitialProcessControl(ProgressControl processBar)
        {
            processControl = new PollerProgressIndicator(processBar);
        }


        
        /// <summary>
        /// Fill the data table that will be displayed on the page
        /// This data table has the information of items that will be logged by Driver Scope
        /// </summary>
        private void CreateDataTable()
        {
            var realItems = new List<LoggableItemDefinition>();
            foreach (var item in items)
            {
                if (item != null && item.Definition != null)
                {
                    realItems.Add(item.Definition);
                }
            }
            var itemDefinitionList = realItems;
            #region Configuration Parameters Setting

            
            
            if (ddpc != null)
            {
                for (int i = 0; i < channelNumbers; i++)
                {
                    ddpc.ChannelIndex[i] = items[i] == null ? 0 : items[i].Definition.Address;
                    ddpc.ChannelIndexForLowRes[i] = items[i] == null ? 0 : items[i].Definition.IndexOfFilteredValue;
                    ddpc.ChannelIsEnabled[i] = items[i] != null;
                    ddpc.ChannelIndexIsSpeed[i] = items[i] != null && items[i].Definition.UseMotorPoles;
                    ddpc.ChannelIndexSpeedInRpm[i] = items[i] != null && items[i].Definition.SpeedInRPM;
                    ddpc.ChannelDisplayInPercent[i] = items[i] != null && items[i].Definition.DisplayPercent;
                    ddpc.ChannelShiftBits[i] = items[i] == null ? 0 : items[i].Definition.BitsShiftRight;
                    // An item whose MaxValue is 32768 or more is treated as unsigned 16-bit. Empty
                    // channels default to signed.
                    ddpc.ChannelIsSigned[i] = items[i] == null ? true : !(items[i].Definition.MaxValue >= 32768);
                    ddpc.ChannelScaling[i] = items[i] == null ? 1 : items[i].Definition.ScalingFactor; 
                }
            }
            #endregion

            #region Create DataTable
            if (TriggerMode == LoggingTriggerModes.Continuous)
            {
                // Continuous mode uses the fixed 0.1 s acquisition interval for the table.
                // Single-shot mode uses the poller's interval.
                dataTable = new LoggedDataTable(itemDefinitionList, ContinuousModeInterval, MaxLoggedSamples);
            }
            else
            {
                dataTable = new LoggedDataTable(itemDefinitionList, Interval, MaxLoggedSamples);
            }

            #endregion
        }




        /// <summary>
        /// The data tables that will be displayed at the datalog page
        /// </summary>
        /// <returns>new data has been saved at a new datarow</returns>
        /// <param name="commsDown">When it is greater than zero, it means there is a cmmonication problem</param>
        bool AddDataTableRow(out int commsDown)
        {
            commsDown = 0;
            DataRow dataTableRow = dataTable.Data.NewRow();
            int columnCounter = 0;
            foreach (var item in items)
            {
                if (item != null)
                {
                    // Each present item contributes a value column and a time tag column, so
                    // columns follow channel order with null channels skipped.
                    dataTableRow[columnCounter++] = item.Value;  //ItemArray[0]
                    dataTableRow[columnCounter++] = item.TimeTag;//ItemArray[1]

                }
            }
           
            if (TriggerMode == LoggingTriggerModes.SingleShot)
            {
                // Single-shot mode keeps at most MaxLoggedSamples rows by dropping the oldest one.
                if (dataTable.Data.Rows.Count >= MaxLoggedSamples)
                {
                    dataTable.Data.Rows.RemoveAt(0);
                }
            }
            else
            {
                if (dataTable.Data.Rows.Count != 0)
                {
                    var lasttimetag = Convert.ToInt32(dataTable.Data.Rows[dataTable.Data.Rows.Count - 1].ItemArray[1]);
                    var thistimetag = Convert.ToInt32(dataTableRow[1]);
                    // An unchanged time tag means the drive returned the same sample again, so the
                    // row is dropped. When it happens more than twice in a row, commsDown is set
                    // to 2, which the Logging state reports as scope not supported and stops
                    // polling.
                    if (thistimetag == lasttimetag)
                    {
                        errorDataCounter++;
                        if (errorDataCounter > 2)
                        {
                            commsDown = 2;      //Drives does not support time tags
                        }
                        return false;
                    }
                    else if (!CheckTimeTagInterval(lasttimetag, thistimetag))
                    {
                        errorDataCounter++;
                        if (errorDataCounter > 2)
                        {
                            commsDown = 1;
                        }
                    }
                    else
                    {
                        errorDataCounter = 0;
                    }
                }
                // Continuous mode trims by the table's time span (TimeDifference) rather than the
                // row count, so the chart keeps a window of MaxLoggedSamples time units and
                // discards the oldest row once that is reached.
                if (dataTable.TimeDifference >= MaxLoggedSamples)
                {
                    dataTable.Data.Rows.RemoveAt(0);
                }
            }
            
            dataTable.Data.Rows.Add(dataTableRow);
            return true;
        }
        bool CheckTimeTagInterval(int previousTime, int currentTime)
        {
            bool intervalRight = true;
            // Time tags are treated as 16-bit counters. A step larger than 2000 ticks is treated
            // as a gap in the data.
            int maxInterval = 2000;
            if ((currentTime - previousTime) > maxInterval)
            {
                intervalRight = false;
            }
            else if (currentTime < previousTime)
            {
                // This handles wrap-around of the 16-bit counter. For example, previous 65000 and
                // current 500 gives 500 + 65535 - 65000 = 1035, which is within 2000 and so
                // passes.
                int max = 65535;
                if (currentTime + max - previousTime > maxInterval)
                {
                    intervalRight = false;
                }
            }
            return intervalRight;
        }




        /// <summary>
        /// Save the "data" into the Log itme class "items"
        /// </summary>
        void SaveData(double[] data)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    // The raw integer is scaled by the item's decimal places, so a raw 1234 with
                    // Decimals = 2 becomes 12.34. The time tag is zeroed because uploaded trigger
                    // samples carry none.
                    items[i].Value = data[i] / Math.Pow(10, items[i].Decimals);
                    items[i].TimeTag = 0;
                }
            }
        }


        void ClearData()
        {
            dataTable.Data.Rows.Clear();
            dataTable.CurrentMaxTime = 0;
            ddpc.ClearData();
        }

        public void StopDataLogging()
        {
            pollingActive = false;
        }

        //Save logging result into CSV log files.
        bool WriteLoggingDataToFile(string file)
        {
            if (LogFileName == "") 
            {
                MainWindow.ShowErrorMessage(Strings.logFileNotSelected);
                return false;
            }
            try
            {
                //Open/create the text file
                log = new StreamWriter(LogFileName, true);
            }
            catch (Exception ex)
            {
                MainWindow.ShowErrorMessage(ex.Message);
                return false;
            }

            // Write the data to the open file
            log.WriteLine(file);
            log.Close();
            return true;
        }

        /// <summary>
        /// "data" directly reads from the specified drive
        /// </summary>
        void UpdateData()
        {
            int commsErr = 0;
            double[] turnQuery = new double[6];
            bool[] turnResultComms = new bool[6];
            while (pollingActive)
            {
                double dataShort;
                uint timeTag;
                double dataNumber;
                bool result = false;
                foreach (var item in items)
                {
                    if (item != null)
                    {
                        result = ddpc.GetData(item.Channel, out dataNumber, out timeTag);
                        if (result)
                        {
                            dataShort = dataNumber / Math.Pow(10, item.Decimals);
                            item.TimeTag = timeTag;
                            commsErr = 0;
                            
                            #region Off Line Encoder Values for P2 drives

                            // On P2 drives, channel indexes 152..155 and 165..166 are 16-bit
                            // halves of wider encoder values. Each half is stored in slot 0..3 or
                            // 4..5 of turnQuery so that the pairs can be combined after the item
                            // loop.
                            if ((item.ChannelIndex <= 155 && item.ChannelIndex >= 152 && currentDrive.DriveCommsProtocol == "P2"))
                            {
                                turnQuery[item.ChannelIndex - 152] = dataShort;
                                turnResultComms[item.ChannelIndex - 152] = true;
                                item.Value = dataShort;
                            }
                            else if ((item.ChannelIndex == 165 || item.ChannelIndex == 166) && currentDrive.DriveCommsProtocol == "P2")
                            {
                                turnQuery[item.ChannelIndex - 161] = dataShort;
                                turnResultComms[item.ChannelIndex - 161] = true;
                                item.Value = dataShort;
                            }
                            #endregion
                            else
                            {
                                item.Value = dataShort;
                            }
                            currentDrive.IsRealtimeCommsOngoing = true;
                        }
                        else
                        {
                            commsErr++;
                            // More than three consecutive read failures end polling. Under unit
                            // tests there is no WPF Application, so the error dialog is skipped.
                            if (commsErr > 3)
                            {
                                currentDrive.IsRealtimeCommsOngoing = false;
                                pollingActive = false;
                                //Update for unit tests
                                if (System.Windows.Application.Current == null)
                                {
                                    break;
                                }
                                else
                                {
                                    MainWindow.ShowErrorMessage(Strings.DriveCommunicationLost);
                                }
                            }
                            // On any failed read, the rest of this pass is abandoned and the while
                            // loop retries from the first item.
                            break;
                        }
                    }
                }
                #region Offline Encoder Low 16 Bit Values For P2 drives
                // Once both halves of a pair have been read, the lower index item shows low + high
                // * 65536 and the partner item shows 0. For example, low 10 and high 2 gives 10 +
                // 2 * 65536 = 131082.
                if (turnResultComms[0] && turnResultComms[1])
                {
                    foreach (var item in items)
                    {
                        if (item != null)
                        {
                            if (item.ChannelIndex == 152)
                            {
                                item.Value = turnQuery[0] + turnQuery[1] * (65536);
                            }
                            else if (item.ChannelIndex == 153)
                            {
                                item.Value = 0; 
                            }
                        }
                    }
                }
                if (turnResultComms[2] && turnResultComms[3])
                {
                    foreach (var item in items)
                    {
                        if (item != null)
                        {
                            if (item.ChannelIndex == 154)
                            {
                                item.Value = turnQuery[2] + turnQuery[3] * (65536);
                            }
                            else if (item.ChannelIndex == 155)
                            {
                                item.Value = 0;
                            }
                        }
                    }
                }
                if (turnResultComms[4] && turnResultComms[5])
                {
                    foreach (var item in items)
                    {
                        if (item != null)
                        {
                            if (item.ChannelIndex == 165)
                            {
                                // Pair 165/166 goes through uint and then int, so a high half of
                                // 32768 or more yields a negative 32-bit value. The pairs 152..155
                                // stay unsigned doubles.
                                item.Value = (int)((uint)turnQuery[4] + (uint)turnQuery[5] * 65536u);
                            }
                            else if (item.ChannelIndex == 166)
                            {
                                item.Value = 0;
                            }
                        }
                    }
                }
                #endregion

                // This is read by the timer on the UI thread. The Logging state consumes it and
                // clears it, so each completed polling pass can add at most one table row.
                updataResult = result;
            }
        }
        void WaitForTrigger()
        {
            int commsErr = 0;
            triggerSettingLost = false;
            while (pollingActive)
            {
                int trig;
                // When Triggered reports failure, trig is still tested below. More than ten
                // failures in a row stop polling.
                if (ddpc.Triggered(out trig))
                {
                    commsErr = 0;
                    currentDrive.IsRealtimeCommsOngoing = true;
                }
                else
                {
                    commsErr++;
                    if (commsErr > 10)
                    {
                        currentDrive.IsRealtimeCommsOngoing = false;
                        MainWindow.ShowErrorMessage(Strings.DriveCommunicationLost);
                        pollingActive = false;
                    }
                }

                // A trigger status of 0 means keep waiting, 2 means the drive lost its trigger
                // settings, and any other value counts as triggered. Either of the last two ends
                // the thread, which WaitingForTrigger detects through IsAlive.
                if (trig != 0 && trig != 2)
                {
                    //triggered
                    break;
                }
                if (trig == 2)
                {
                    triggerSettingLost = true;
                    break;
                }
            }
        }
        /// <summary>
        /// Called by a timer to update the current logging and triggering states
        /// </summary>
        void HandleTimer(object sender, EventArgs eventArguments)
        {
            // This is the state machine. It runs every 0.05 s on the dispatcher thread. Request
            // flags set by Start, Stop, Pause and ReStart are consumed here, and StateChanged
            // fires only when the state actually changes.
            LoggingState nextState = State;
            switch (State)
            {
                #region Idle
                case LoggingState.Idle:
                    if (startRequest)
                    {
                        //It can support both modes simultaneously if the users refresh the triggering setting again.
                        if (TriggerMode == LoggingTriggerModes.Continuous)
                        {
                            // In continuous mode the scope is reset and trigger values are still
                            // sent. Polling then runs on a background thread, and the timer only
                            // turns its results into rows.
                            ddpc.ResetDriveScope();
                            ddpc.SetTriggerValues(TriggerEvent, Edge, TriggerLevel, preTriggerRatio, TriggerDefinition);
                            CreateDataTable();
                            var tempLog = LoggedDataTableCreated;
                            if (tempLog != null) { tempLog(dataTable); }

                            // ClearData must follow CreateDataTable because it clears the new
                            // table's rows and the poller's buffers.
                            ClearData();
                            nextState = LoggingState.Logging;
                            pollingActive = true;
                            updataResult = false;
                            // The order matters here: comms start before the thread, and
                            // pollingActive is already true when UpdateData begins, otherwise its
                            // loop would exit immediately.
                            ddpc.StartUpdateComms();

                            ddpc.DumpFirstResult = false;

                            ThreadStart del = new ThreadStart(UpdateData);
                            dataPollingThread = new Thread(del);
                            dataPollingThread.Start();
                        }
                        else
                        {
                            // In single-shot mode a channel failure stops the timer silently. The
                            // state stays Idle, and startRequest is cleared by the early return
                            // path not being taken, so Start must be called again.
                            if (!ddpc.SetupCommunicationChannel())
                            {
                                if (timer != null)
                                {
                                    timer.Stop();
                                }
                                return;
                            }
                            ddpc.ResetDriveScope();
                            ddpc.SetTriggerValues(TriggerEvent, Edge, TriggerLevel, preTriggerRatio, TriggerDefinition);
                            CreateDataTable();
                            var tempLog = LoggedDataTableCreated;
                            if (tempLog != null) { tempLog(dataTable); }
                            ClearData();

                            if (!ddpc.SetDriveEvent())
                            {
                                MainWindow.ShowErrorMessage(Strings.DriveCommunicationLost);
                                if (timer != null)
                                {
                                    timer.Stop();
                                }
                                ddpc.CloseCommunicationChannel();
                                return;
                            }

                            nextState = LoggingState.RecordingPreTrigger;
                        }
                    }
                    break;
                #endregion
                #region RecordingPreTrigger
                case LoggingState.RecordingPreTrigger:
                    bool flag;
                    // flag reports whether pre-trigger data has been captured. Until it is true
                    // the state remains RecordingPreTrigger. Once set, a thread is started that
                    // polls for the trigger.
                    if (ddpc.PreTriggerDataReady(out flag)) //flag set: data with trigger
                    {
                        if (flag)
                        {
                            nextState = LoggingState.WaitingForTrigger;
                            pollingActive = true;
                            ThreadStart del = new ThreadStart(WaitForTrigger);
                            dataPollingThread = new Thread(del);
                            dataPollingThread.Start();
                        }
                        commsErrCount = 0;

                    }
                    else
                    {
                        //Communications error
                        commsErrCount++;
                        if (commsErrCount > 3)
                        {
                            currentDrive.IsRealtimeCommsOngoing = false;

                            //Update for unit testing support
                            if (System.Windows.Application.Current != null)
                            {
                                nextState = LoggingState.Idle;
                                if (timer != null)
                                {
                                    timer.Stop();
                                }
                                ddpc.CloseCommunicationChannel();
                                MainWindow.ShowErrorMessage(Strings.DriveCommunicationLost);
                            }
                        }
                    }
                    if (stopRequest)
                    {
                        nextState = LoggingState.Idle;
                        if (timer != null)
                        {
                            timer.Stop();
                        }
                        ddpc.CloseCommunicationChannel();
                    }
                    // Pausing records the state to return to. Because pausedState is
                    // RecordingPreTrigger, ReStart resumes polling PreTriggerDataReady without
                    // starting a thread.
                    if (pauseRequest)
                    {
                        pausedState = LoggingState.RecordingPreTrigger;
                        nextState = LoggingState.PauseWaitingTrigger;
                        pauseRequest = false;
                    }
                    break;
                #endregion
                #region WaitingForTrigger
                case LoggingState.WaitingForTrigger:
                    // The waiting thread ends either on a trigger or when the settings are lost.
                    // Lost settings go back to Idle with the channel closed. A trigger moves to
                    // Logging, where single-shot mode waits for DataReady.
                    if (!dataPollingThread.IsAlive)
                    {
                        if (triggerSettingLost)
                        {
                            pollingActive = false;
                            nextState = LoggingState.Idle;
                            if (timer != null)
                            {
                                timer.Stop();
                            }
                            ddpc.CloseCommunicationChannel();
                        }
                        else
                        {
                            nextState = LoggingState.Logging;
                        }
                    }

                    if (stopRequest)
                    {
                        pollingActive = false;
                        nextState = LoggingState.Idle;
                        if (timer != null)
                        {
                            timer.Stop();
                        }
                        ddpc.CloseCommunicationChannel();
                    }
                    if (pauseRequest)
                    {
                        // Clearing pollingActive ends the WaitForTrigger loop. ReStart then starts
                        // a fresh thread.
                        pollingActive = false;
                        pausedState = LoggingState.WaitingForTrigger;
                        nextState = LoggingState.PauseWaitingTrigger;
                        pauseRequest = false;
                    }
                    break;
                #endregion
                #region PauseWaitingTrigger
                case LoggingState.PauseWaitingTrigger:
                    // reStartRequest and pauseRequest are not cleared at the end of a tick, unlike
                    // start and stop, so they persist until a state that handles them is reached.
                    if (reStartRequest)
                    {
                        nextState = pausedState;
                        if (nextState == LoggingState.WaitingForTrigger)
                        {
                            pollingActive = true;
                            ThreadStart del = new ThreadStart(WaitForTrigger);
                            dataPollingThread = new Thread(del);
                            dataPollingThread.Start();
                        }
                        reStartRequest = false;
                    }
                    break;
                #endregion
                #region Logging
                case LoggingState.Logging:
                    if (TriggerMode == LoggingTriggerModes.Continuous)
                    {
                        if (updataResult)
                        {
                            updataResult = false;
                            int commsErr;
                            if (AddDataTableRow(out commsErr))
                            {
                                if (ValuesChanged != null) { ValuesChanged(items); }
                                if (LogToFile)
                                {
                                    TimeSpan ts;
                                    // The header row (date, time, item names) is written once per
                                    // Start, because Start resets AddLoggingTitle. Its timestamp
                                    // also becomes the base for the row schedule.
                                    if (AddLoggingTitle)
                                    {
                                        startTime = DateTime.Now;
                                        logData = logData + Strings.logFileDateTitle + LOG_FILE_CHAR;
                                        logData = logData + Strings.logFileTimeTitle + LOG_FILE_CHAR;
                                        foreach (var item in items)
                                        {
                                            if (item != null)
                                            {
                                                logData = logData + item.Definition.Name + LOG_FILE_CHAR;
                                            }

                                        }
                                        AddLoggingTitle = false;
                                    }
                                    ts = DateTime.Now - startTime;
                                    // Rows are due at startTime + LogInterval * tickCount. For
                                    // example, with LogInterval 1, row 3 is stamped 3 s after the
                                    // start, whatever the actual tick time. At most one row is
                                    // produced per timer tick.
                                    if (ts.TotalSeconds >= LogInterval * tickCount)
                                    {
                                        DateTime timetag = startTime.AddSeconds(LogInterval * tickCount);
                                        // logFileDataIndex counts the date row plus one per logged
                                        // value, so LogFileSize limits the total number of fields,
                                        // and 0 means unlimited. After the limit, the last pending
                                        // text is forced out on the next flush.
                                        if (LogFileSize == 0 || logFileDataIndex <= (LogFileSize))
                                        {
                                            if (logData != "")
                                            {
                                                logData += Environment.NewLine;
                                            }
                                            
                                            logData = logData + timetag.ToString("MM-dd-yyyy") + LOG_FILE_CHAR;
                                            logData = logData + timetag.ToString("HH:mm:ss") + LOG_FILE_CHAR;
                                            logFileDataIndex++;
                                            if (items != null)
                                            {
                                                foreach (var item in items)
                                                {
                                                    if (item != null)
                                                    {
                                                        logData = logData + item.Value + LOG_FILE_CHAR;
                                                        logFileDataIndex++;
                                                    }

                                                }
                                            }
                                            logDataCounter++;
                                        }
                                        else if (logData != "")
                                        {
                                            logDataCounter = DataLogPeriod + 1;
                                        }
                                        tickCount++;
                                    }

                                    // Rows are buffered and appended to the file in batches of
                                    // more than DataLogPeriod (20) rows, which keeps file opens
                                    // off most ticks.
                                    if (logDataCounter > DataLogPeriod)
                                    {
                                        // If the file cannot be written, logging stops and comms
                                        // close. The break leaves the switch early, so the state
                                        // change below still runs.
                                        if (!WriteLoggingDataToFile(logData))
                                        {
                                            pollingActive = false;
                                            nextState = LoggingState.Idle;
                                            ddpc.CloseCommunicationChannel();
                                            break;
                                        }
                                        logData = "";
                                        logDataCounter = 0;
                                    }                                
                                }
                            }
                            if (commsErr == 1)
                            {
                                currentDrive.IsRealtimeCommsOngoing = false;
                            }
                            else if (commsErr == 2)
                            {
                                currentDrive.IsRealtimeCommsOngoing = false;
                                MainWindow.ShowErrorMessage(Strings.scopeIsNotSupport);
                                pollingActive = false;
                            }
                            else if (commsErr == 0)
                            {
                                currentDrive.IsRealtimeCommsOngoing = true;
                            }
                        }
                    }
                    else
                    {
                        if (ddpc.DataReady)
                        {
                            nextState = LoggingState.UploadingData;
                        }
                    }
                    // pollingActive also goes false when UpdateData gives up after comms errors,
                    // so this ends logging in that case too. Any buffered rows are flushed before
                    // the channel closes.
                    if (stopRequest || !pollingActive)
                    {
                        pollingActive = false;
                        nextState = LoggingState.Idle;
                        ddpc.StopUpdateComms();
                        // Close up files
                        if (LogToFile)
                        {
                            // The final flush appends whatever is buffered, including an empty
                            // string, which adds a blank line.
                            WriteLoggingDataToFile(logData);
                        }
                        if (timer != null)
                        {
                            timer.Stop();
                        }
                        ddpc.CloseCommunicationChannel();
                    }

                    break;
                #endregion
                #region UploadingData
                case LoggingState.UploadingData:

                    // The timer is held while the upload pumps messages, so no tick re-enters here.
                    timer?.Stop();
                    nextState = UploadTriggerData();
                    
                    break;
                #endregion
                default:
                    throw new ApplicationException("Unknown logging state");
            }
            if (State != nextState)
            {
                State = nextState;
                if (StateChanged != null)
                {
                    StateChanged(State);
                }
            }
            startRequest = false;
            stopRequest = false;
        }

        /// <summary>
        /// This blocks the calling thread while samples are read. DoEvents keeps the UI responsive,
        /// so Stop can arrive during the read and set CancelReadingTriggerData.
        /// </summary>
        public LoggingState UploadTriggerData()
        {
            readingTriggerData = true;
            var nextState = LoggingState.UploadingData;
            // A return of 1 means the samples were read. Any other value goes straight to Idle
            // with the channel closed.
            int ret = ddpc.ReadTriggeredData(processControl);
            if (ret == 1)
            {
                nextState = LoggingState.Idle;
                bool reading = true;

                double[] turnDoubleArray = new double[4];
                double? dataShort = 0;
                int dataSize = 0;

                //For getting low 16 bit values from P2 drives
                double[] turnQuery = new double[6];
                bool[] turnResultComms = new bool[6];
                while (reading)
                {
                    System.Windows.Forms.Application.DoEvents();
                    // Channels are numbered from 1 for GetTriggeredData but indexed from 0 in the
                    // poller's arrays. A null sample marks the end of the data and stops the outer
                    // loop.
                    for (var i = 1; i <= 4; i++)
                    {
                        if (ddpc.ChannelIsEnabled[i - 1])
                        {
                            dataShort = ddpc.GetTriggeredData(i);
                            if (dataShort != null)
                            {
                                turnDoubleArray[i - 1] = dataShort == null ? 0 : (double)dataShort;
                                #region Offline Encoder Low 16 Bit Values for P2 drives
                                if ((ddpc.ChannelIndex[i - 1] <= 155 && ddpc.ChannelIndex[i - 1] >= 152 && currentDrive.DriveCommsProtocol == "P2"))
                                {
                                    turnQuery[ddpc.ChannelIndex[i - 1] - 152] = (double) dataShort;
                                    turnResultComms[ddpc.ChannelIndex[i - 1] - 152] = true;
                                    turnDoubleArray[i - 1] = (double)dataShort;
                                    // continue skips only the plain assignment below. The P2
                                    // halves are combined after all four channels have been read.
                                    continue;
                                }

                                if ((ddpc.ChannelIndex[i - 1] == 165 || ddpc.ChannelIndex[i - 1] == 166) && currentDrive.DriveCommsProtocol == "P2")
                                {
                                    turnQuery[ddpc.ChannelIndex[i - 1] - 161] = (double)dataShort;
                                    turnResultComms[ddpc.ChannelIndex[i - 1] - 161] = true;
                                    turnDoubleArray[i - 1] = (double)dataShort;
                                    continue;
                                }
                                #endregion

                                turnDoubleArray[i - 1] = (double)dataShort;
                            }
                            else
                            {
                                reading = false;
                                break;
                            }
                        }
                    }
                    #region Reading Out Low 16 Bit Values

                    if (turnResultComms[0] && turnResultComms[1])
                    {
                        for (var i = 1; i <= 4; i++)
                        {
                            if (ddpc.ChannelIsEnabled[i - 1])
                            {
                                if (ddpc.ChannelIndex[i - 1] == 152)
                                {
                                    turnDoubleArray[i - 1] = turnQuery[0] + turnQuery[1] * 65536;
                                }
                                else if (ddpc.ChannelIndex[i - 1] == 153)
                                {
                                    turnDoubleArray[i - 1] = 0;
                                }
                            }
                        }
                    }
                    if (turnResultComms[2] && turnResultComms[3])
                    {
                        for (var i = 1; i <= 4; i++)
                        {
                            if (ddpc.ChannelIsEnabled[i - 1])
                            {
                                if (ddpc.ChannelIndex[i - 1] == 154)
                                {
                                    turnDoubleArray[i - 1] = turnQuery[2] + turnQuery[3] * 65536;
                                }
                                else if (ddpc.ChannelIndex[i - 1] == 155)
                                {
                                    turnDoubleArray[i - 1] = 0;
                                }
                            }
                        }
                    }
                    if (turnResultComms[4] && turnResultComms[5])
                    {
                        for (var i = 1; i <= 4; i++)
                        {
                            if (ddpc.ChannelIsEnabled[i - 1])
                            {
                                if (ddpc.ChannelIndex[i - 1] == 165)
                                {
                                    turnDoubleArray[i - 1] = (int)(((uint)turnQuery[4]) + ((uint)turnQuery[5]) * 65536u);
                                }
                                else if (ddpc.ChannelIndex[i - 1] == 166)
                                {
                                    turnDoubleArray[i - 1] = 0;
                                }
                            }
                        }
                    }
                    #endregion

                    dataSize++;
                    // Samples beyond TriggerDataCount are still read but not shown. The final
                    // pass, which ends on a null sample, adds one more table row with the previous
                    // values unless the count was already exceeded.
                    if (reading && dataSize <= TriggerDataCount)
                    {
                        SaveData(turnDoubleArray);
                    }
                    if (dataSize <= TriggerDataCount)
                    {
                        if (ValuesChanged != null) { ValuesChanged(items); }
                        int commsErr;
                        AddDataTableRow(out commsErr);
                    }
                }
                if (LoggedDataTableCreated != null)
                {
                    // MaxRows is set and the table is raised again so that listeners can redraw
                    // with the full upload.
                    dataTable.MaxRows = TriggerDataCount;
                    LoggedDataTableCreated(dataTable);
                }
                nextState = LoggingState.Idle;
            }
            else
            {
                nextState = LoggingState.Idle;
            }
            if (stopRequest)
            {
                nextState = LoggingState.Idle;
                timer?.Stop();
            }
            if (nextState == LoggingState.Idle)
            {
                ddpc.CloseCommunicationChannel();
            }
            readingTriggerData = false;
            // The cancel flag is cleared here so that a Stop issued during this upload does not
            // cancel the next one.
            ddpc.CancelReadingTriggerData = false;
            return nextState;
        }

        /// <summary>
        /// Update the Drive Pole setting if needs
        /// It should be called before processing the data sending to the drive
        /// </summary>
        /// <param name="cmd">cmd is the data that needs to process</param>
        public bool UpdateDriveSpeedSetting(int[] cmd)
        {
            bool result = false;
            if (ddpc.UpdateDriveSpeed(cmd))
            {
                // This is true only if the drive accepted the speed command and reports a non-zero
                // pole-pair count.
                result = ddpc.DrivePolePairs == 0 ? false : true;
            }
            return result;
        }

        /// <summary>
        /// Calculate the real trigger value that will be displayed at the correct value window.
        /// TriggerLevel is an integer recorded in drive while TriggerValue is a double value with comma(s) shown at the page
        /// </summary>
        /// <param name="internalTriggerlevel">The integer recorded in drive</param>
        /// <param name="triggerDefinition">Trigger definiton is represented as a class restoring information and trigger data</param>
        /// <returns>Real trigger value</returns>
        public int CalculateRealValue(int internalTriggerlevel, LoggableItemDefinition triggerDefinition)
        {
            return ddpc.RestoreTriggerLevelValue(internalTriggerlevel, triggerDefinition);
        }
    }

}
