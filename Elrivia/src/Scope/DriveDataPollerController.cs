/*
 * Collects scope samples from a drive and turns raw drive values into display units, channel by
 * channel. A caller sets the per-channel arrays and the trigger settings through SetTriggerValues.
 * It then takes one of two paths. In live polling, GetData pulls a frame through Update whenever a
 * channel's queue is empty. In triggered capture, ReadTriggeredData copies the captured buffer.
 * Both paths append converted values to per-channel FIFO lists, which GetData and GetTriggeredData
 * drain from the front. Pole pairs and base speed reported by the drive calls are kept in shared
 * fields and feed the speed conversions in both directions.
 */
using System;
using System.Collections.Generic;
using DriveSupport;
using Elrivia.OptiToolsStudio;

namespace Elrivia.Scope
{
    class DriveDataPollerController
    {
        /// <summary>
        /// Channel count that sizes every per-channel list and array. The constructor replaces this
        /// default with its channelsNumber argument.
        /// </summary>
        private static int _numbersOfChannels = 4;
        /// <summary>
        /// Raw-to-percent divisor: a raw 4096 divided by it gives 1000.
        /// GetInternalTriggerLevelValue multiplies by it for the reverse direction.
        /// </summary>
        private const double Divisor = 4.096;


        private readonly Drive drive;
        /// <summary>
        /// New values are appended at the end and readers remove index 0, so each list behaves as a
        /// queue.
        /// </summary>
        private readonly List<List<double>> channels = new List<List<double>>(); // List of channel data lists
        /// <summary>
        /// Parallel queue of time tags. Only Update fills it, so ReadTriggeredData leaves these
        /// lists as they were.
        /// </summary>
        private readonly List<List<uint>> timeTags = new List<List<uint>>(); // List of uint timestamp data lists

        /// <summary>
        /// Backing field for DrivePolePairs. Update writes it by ref, which bypasses the setter's
        /// check.
        /// </summary>
        private int drivePolePairs;
        
        /// <summary>
        /// The setter only accepts values above zero. CalculateInternalSpeed divides by this value
        /// on its P2 path.
        /// </summary>
        private int driveBaseSpeed = 50; // safe default value

        /// <summary>
        /// edgeType, preTriggerRange, triggerLevelIn and triggerTypeIn are filled only by
        /// SetTriggerValues and then passed unchanged to the drive calls. Before it runs they hold
        /// zero.
        /// </summary>
        private int edgeType;

        private double preTriggerRange;
        private int triggerLevelIn;
        private int triggerTypeIn;

        /// <summary>
        /// Builds one empty value queue and one empty time-tag queue per channel and sizes every
        /// per-channel array to channelsNumber. Channel indexes passed later must therefore be
        /// below that count.
        /// </summary>
        public DriveDataPollerController(int intervalTime, int channelsNumber, Drive drive)
        {
            this.drive = drive;
            _numbersOfChannels = channelsNumber;

            for (int i = 0; i < _numbersOfChannels; i++)
            {
                channels.Add(new List<double>());
                timeTags.Add( new List<uint>());
            }

            IntervalTime = intervalTime;

            ChannelIndex = new int[_numbersOfChannels];
            ChannelIndexForLowRes = new int[_numbersOfChannels];
            ChannelShiftBits = new int[_numbersOfChannels];
            ChannelIndexIsSpeed = new bool[_numbersOfChannels];
            ChannelIndexSpeedInRpm = new bool[_numbersOfChannels];
            ChannelIsEnabled = new bool[_numbersOfChannels];
            ChannelDisplayInPercent = new bool[_numbersOfChannels];
            ChannelIsSigned = new bool[_numbersOfChannels];
            ChannelScaling = new Decimal[_numbersOfChannels];
            // Only ChannelScaling changes from its default here: decimal starts at zero, and 1 is
            // the value the conversion code treats as no scaling. ChannelIndexForLowRes,
            // ChannelIndexSpeedInRpm and ChannelIsSigned stay at zero or false.
            for (int i = 0; i < _numbersOfChannels; i++)
            {
                ChannelIndex[i] = 0;
                ChannelShiftBits[i] = 0;
                ChannelIndexIsSpeed[i] = false;
                ChannelIsEnabled[i] = false;
                ChannelDisplayInPercent[i] = false;
                ChannelScaling[i] = 1;
            }
        }

        /// <summary>
        /// Each read makes a drive call with the current trigger settings, so this is not a cached
        /// flag. On success, the reported pole pairs and base speed go through the property
        /// setters, which drop negative pole pairs and non-positive speeds.
        /// </summary>
        public bool DataReady
        {
            get
            {
                int drivePolePairs;
                int driveBaseSpeed;
                if (drive.B4TGDARY((float)preTriggerRange, triggerLevelIn, IntervalTime, triggerTypeIn, edgeType,
                    TripCode, DigitalInputLine, ChannelIndex, out drivePolePairs, out driveBaseSpeed))
                {
                    DriveBaseSpeed = driveBaseSpeed;
                    DrivePolePairs = drivePolePairs;
                    return true;
                }
                return false;
            }
        }

        public int IntervalTime { get; set; }
        public int[] ChannelIndex { get; set; }
        public int[] ChannelIndexForLowRes { get; set; }
        public bool[] ChannelIsEnabled { get; set; }
        public int DigitalInputLine { get; set; }
        public int TripCode { get; set; }

        public bool DumpFirstResult { private get; set; }

        /// <summary>
        /// Set only from drive replies. A negative value leaves the previous count in place.
        /// </summary>
        public int DrivePolePairs
        {
            get { return drivePolePairs; }

            private set
            {
                if (value < 0)
                {
                    return;
                }

                if (drivePolePairs != value)
                {
                    drivePolePairs = value;
                }
            }
        }

        /// <summary>
        /// Zero or negative values are ignored, so a positive speed survives a drive reply that
        /// reports none.
        /// </summary>
        public int DriveBaseSpeed
        {
            get { return driveBaseSpeed; }
            set
            {
                if (value <= 0)
                {
                    return;
                }

                if (value != driveBaseSpeed)
                {                        
                    driveBaseSpeed = value;
                }
            }
        }

        public bool[] ChannelIndexSpeedInRpm { get; }
        public bool[] ChannelIndexIsSpeed { get; }
        public bool[] ChannelDisplayInPercent { get; }
        public int[] ChannelShiftBits { get; }
        public bool[] ChannelIsSigned { get; }
        public Decimal[] ChannelScaling { get; }
        /// <summary>
        /// Reads and writes the drive's own CancelTriggerDataRead flag; nothing is stored in this
        /// class.
        /// </summary>
        public bool CancelReadingTriggerData { get => drive.CancelTriggerDataRead; set => drive.CancelTriggerDataRead = value; }

        /// <summary>
        /// Dequeues one value and one time tag from the front of the channel's queues. When the
        /// value queue is empty it calls Update first, so a poll fetches a fresh frame on demand.
        /// The zero-based channel must be below the channel count.
        /// </summary>
        public bool GetData(int channel, out double channelData, out uint timeTag)
        {
            if (channels[channel].Count < 1)
            {
                Update();
            }

            channelData = 0;
            bool hasPlcivData;

            if (channels[channel].Count > 0)
            {
                hasPlcivData = true;
                channelData = channels[channel][0];
                channels[channel].RemoveAt(0);
            }

            else
            {
                hasPlcivData = false;
            }

            // The time-tag branch overwrites the flag, so the returned value reports whether a
            // time tag was dequeued. channelData stays 0 when the value queue was empty.
            timeTag = 0;

            if (timeTags[channel].Count > 0)
            {
                hasPlcivData = true;
                timeTag = timeTags[channel][0];
                timeTags[channel].RemoveAt(0);
            }

            else
            {
                hasPlcivData = false;
            }

            return hasPlcivData;
        }

        /// <summary>
        /// Takes a one-based channel number, so channel 1 reads queue 0. Returns null when the
        /// queue is empty and never touches the time tags.
        /// </summary>
        public double? GetTriggeredData(int channel)
        {
            if (channels[channel - 1].Count > 0)
            {
                double channelData = channels[channel - 1][0];
                channels[channel - 1].RemoveAt(0);
                return channelData; // From pos 1
            }
            return null;
        }

        /// <summary>
        /// Appends to the end of the queue; the int converts implicitly to double.
        /// </summary>
        private void SetData(int channel, int value)
        {
            channels[channel].Add(value);
        }

        private void SetTimeTag(int channel, uint value)
        {
            timeTags[channel].Add(value);
        }

        /// <summary>
        /// Sends the stored trigger settings and the selected channel indexes to the drive. The
        /// result is the drive call's success flag, and pole pairs and speed are not updated.
        /// </summary>
        public bool SetDriveEvent()
        {
           return drive.B5STDREET(IntervalTime, (float)preTriggerRange, triggerLevelIn, triggerTypeIn, edgeType,
                TripCode, DigitalInputLine, ChannelIndex);
        }

        /// <summary>
        /// Also hands back the drive's triggered value. On success, the reported pole pairs and
        /// base speed are copied through the validating setters.
        /// </summary>
        public bool Triggered(out int triggered)
        {
            triggered = 0;
            int drivePolePairs;
            int driverBaseSpeed;
            if (drive.B7TGHPD((float)preTriggerRange, triggerLevelIn, IntervalTime, triggerTypeIn, edgeType,
                TripCode, DigitalInputLine, ChannelIndex, out drivePolePairs, out driverBaseSpeed, out triggered))
            {
                DriveBaseSpeed = driverBaseSpeed;
                DrivePolePairs = drivePolePairs;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two results are kept apart: the return value is the drive call's success, while result
        /// carries what the drive wrote. On success, pole pairs and base speed are copied as in
        /// DataReady.
        /// </summary>
        public bool PreTriggerDataReady(out bool result)
        {
            result = false;
            int drivePolePairs;
            int driverBaseSpeed;
            if (drive.B5PETEDTRY((float)preTriggerRange, triggerLevelIn, IntervalTime, triggerTypeIn, edgeType,
                TripCode, DigitalInputLine, ChannelIndex, out drivePolePairs, out driverBaseSpeed, out result))
            {
                DriveBaseSpeed = driverBaseSpeed;
                DrivePolePairs = drivePolePairs;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unpacks a flat command array. Elements 11 to 14 become a four-entry polarity array, the
        /// pairs 3-4, 7-8 and 9-10 are joined high byte first, and element 15 is optional and
        /// defaults to 0. The array needs at least 15 elements, or the indexing throws.
        /// </summary>
        public bool UpdateDriveSpeed(int[] cmd)
        {
            int[] motorPolarity = new int[4];
            for (int i = 0; i < 4; ++i)
            {
                motorPolarity[i] = cmd[11 + i];
            }

            int drivePoles;
            int driveSpeed;
            // Example of the byte joining: cmd[9] = 1 and cmd[10] = 44 give (1 << 8) + 44 = 300.
            if (drive.B1UESESESE(cmd[0],
                                (cmd[9] << 8) + cmd[10],
                                (cmd[3] << 8) + cmd[4],
                                (cmd[7] << 8) + cmd[8],
                                cmd[1],
                                cmd[2],
                                cmd.Length > 15 ? cmd[15] : 0,
                                cmd[6],
                                motorPolarity,
                                out drivePoles, out driveSpeed))
            {
                DriveBaseSpeed = driveSpeed;
                DrivePolePairs = drivePoles;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 after showing an error when the drive read reports 0, and returns 2 for a
        /// cancel. Any other code is treated as success: the captured buffer is converted and 1 is
        /// returned.
        /// </summary>
        public int ReadTriggeredData(IScopeProgressControl processBar)
        {
            int result = drive.I2RETEDTFACNS(ChannelIsEnabled, processBar);
            switch (result)
            {
                case 0: // Error
                    MainWindow.ShowErrorMessage(OptiToolsStudio.Resources.StringResources.Strings.DriveCommunicationLost, "");
                    return 0;
                case 2: // Cancel
                    return 2;
                default:
                    {
                        // Only enabled channels are cleared and refilled. Disabled channels keep
                        // whatever their queues already held.
                        for (int i = 0; i<_numbersOfChannels; i++)
                        {
                            if (ChannelIsEnabled[i])
                            {
                                channels[i].Clear();
                                foreach (var item in drive.ScopeProperty.GetTriggerData(i))
                                {
                                    // Conversion precedence matches Update: speed channels first,
                                    // then percent, then the address-160 P2 voltage case, then bit
                                    // shift, then scaling, and last the signed or unsigned reading
                                    // of the raw value.
                                    if (!ChannelIndexIsSpeed[i])
                                    {
                                        if (ChannelDisplayInPercent[i])
                                        {
                                            SetData(i, (int)(item / Divisor));
                                        }
                                        else
                                        {
                                            if (ChannelIndex[i] == 160 && drive.DriveCommsProtocol == "P2")
                                            {
                                                // Integer arithmetic: a raw 2048 on a drive rated
                                                // 230 gives 2048 * 230 / 4096 = 115, with any
                                                // remainder dropped.
                                                SetData(i, item * GetRatedVoltage(drive.DriveCode) / 4096);
                                            }
                                            else
                                            {
                                                if (ChannelShiftBits[i] > 0)
                                                {
                                                    // Casting to ushort first treats the value as 16
                                                    // bits, so -32768 becomes 32768, and a shift of 4
                                                    // then yields 2048.
                                                    SetData(i, ((ushort)item) >> ChannelShiftBits[i]);
                                                }
                                                else if (ChannelScaling[i] != decimal.One)
                                                {
                                                    SetData(i, (int)(item / (double)ChannelScaling[i]));
                                                }
                                                else
                                                {
                                                    if (!ChannelIsSigned[i])
                                                    {
                                                        // Reads the raw value as unsigned 16-bit, so -1 is
                                                        // stored as 65535.
                                                        SetData(i, (ushort)item);
                                                    }
                                                    else
                                                    {
                                                        SetData(i, item);
                                                    }
                                                }
                                                
                                            }

                                           
                                        }
                                    }
                                    else
                                    {
                                        // Speed channels use the pole pairs and base speed held at
                                        // the moment the buffer is converted.
                                        int speed = CalculateRealSpeed(item, DrivePolePairs, DriveBaseSpeed, ChannelIndexSpeedInRpm[i], ChannelIndex[i]);
                                        SetData(i, speed);
                                    }
                                }
                            }
                        }
                        return 1;
                    }
            }
           
        }

        /// <summary>
        /// Trip sets the drive's trigger off, DigitalInput its digital input trigger; any other
        /// trigger type is treated as a value trigger. Any edge
        /// other than FallingEdge is treated as rising.
        /// </summary>
        public void SetTriggerValues(LoggingTriggerEvents triggerType, LoggingEdge edge, double triggerlevel,
            double pretriggerlevel, LoggableItemDefinition triggerDefinition)
        {

            triggerTypeIn = (int) DriveScope.TriggerType.value;

            if (triggerType == LoggingTriggerEvents.Trip)
            {
                triggerTypeIn = (int)DriveScope.TriggerType.off;
            }
            else if (triggerType == LoggingTriggerEvents.DigitalInput)
            {
                triggerTypeIn = (int)DriveScope.TriggerType.digitalInput;
            }

            edgeType = (int) DriveScope.TriggerEdge.risingEdge;
            if (edge == LoggingEdge.FallingEdge)
            {
                edgeType = (int)DriveScope.TriggerEdge.fallingEdge;
            }
            // The trigger level is converted to drive units here with the current pole pairs and
            // base speed. A later change to those values leaves triggerLevelIn unchanged until
            // this method runs again.
            preTriggerRange = pretriggerlevel;
            triggerLevelIn = GetInternalTriggerLevelValue(triggerlevel, triggerDefinition);
        }

        /// <summary>
        /// Turns a stored drive-unit trigger level back into display units. Branches are tried in a
        /// fixed order and the first match wins. Unlike GetInternalTriggerLevelValue, it has no
        /// percent branch and applies no Resolution power of ten. A null definition returns the
        /// input unchanged.
        /// </summary>
        public int RestoreTriggerLevelValue(int internalTriggerlevel, LoggableItemDefinition triggerDefinition)
        {
            int realValue;
            if (triggerDefinition == null)
            {
                realValue = internalTriggerlevel;
            }
            else if (triggerDefinition.UseMotorPoles)
            {
                realValue = CalculateRealSpeed(internalTriggerlevel, DrivePolePairs, DriveBaseSpeed,
                    triggerDefinition.SpeedInRPM, triggerDefinition.Address);
            }
            else if (triggerDefinition.BitsShiftRight > 0)
            {
                realValue = internalTriggerlevel >> triggerDefinition.BitsShiftRight;
            }
            else if (triggerDefinition.ScalingFactor != decimal.One)
            {
                realValue = (int)(internalTriggerlevel / (double)triggerDefinition.ScalingFactor);
            }
            else if (triggerDefinition.Address == 160)
            {
                // Scales by rated voltage over 4096 in floating point: 4096 on a drive rated 400
                // gives 400.
                realValue = (int)((internalTriggerlevel * 1.0 * GetRatedVoltage(drive.DriveCode)) / 4096d);
            }
            else
            {
                realValue = internalTriggerlevel;
            }

            return realValue;
        }

        /// <summary>
        /// Converts a display-unit trigger level into the integer the drive compares against. The
        /// first matching branch wins, so a definition with UseMotorPoles ignores its percent,
        /// shift and scaling settings. Every non-speed branch with a definition multiplies by 10 to
        /// the power Resolution.
        /// </summary>
        private int GetInternalTriggerLevelValue(double triggerlevel, LoggableItemDefinition triggerDefinition)
        {
            int internalValue;
            if (triggerDefinition == null)
            {
                internalValue = (int)triggerlevel;
            }
            else if (triggerDefinition.UseMotorPoles)
            {
                internalValue = CalculateInternalSpeed(triggerlevel, DrivePolePairs, DriveBaseSpeed,
                    triggerDefinition.SpeedInRPM, triggerDefinition.Address);
            }
            else if (triggerDefinition.DisplayPercent)
            {
                // Example: 50 percent with Resolution 1 gives 50 * 4.096 * 10 = 2048.
                internalValue = (int)(triggerlevel * Divisor * Math.Pow(10, triggerDefinition.Resolution));
            }
            else if (triggerDefinition.BitsShiftRight > 0)
            {
                // The power-of-ten scaling and the int truncation happen before the shift: 10 with
                // Resolution 0 and a shift of 2 gives 40.
                internalValue = (int)(triggerlevel * Math.Pow(10, triggerDefinition.Resolution)) << triggerDefinition.BitsShiftRight;
            }
            else if (triggerDefinition.ScalingFactor != decimal.One)
            {
                // Example: 4 with a scaling factor of 2.5 and Resolution 1 gives 100.
                internalValue = (int)(triggerlevel * (double)triggerDefinition.ScalingFactor *
                                      Math.Pow(10, triggerDefinition.Resolution));
            }
            else if (triggerDefinition.Address == 160)
            {
                // Example: 230 on a drive rated 230 with Resolution 0 gives 4096.
                internalValue = (int)((triggerlevel * 4096d) / GetRatedVoltage(drive.DriveCode) *
                                      Math.Pow(10, triggerDefinition.Resolution));
            }
            else
            {
                internalValue = (int)(triggerlevel * Math.Pow(10, triggerDefinition.Resolution));
            }

            return internalValue;
        }

        /// <summary>
        /// This and the next three methods pass straight through to the drive; no state in this
        /// class changes.
        /// </summary>
        public void StartUpdateComms()
        {
            drive.SetScopeComms();
        }

        public void StopUpdateComms()
        {
            drive.StopScopeComms();
        }

        public bool SetupCommunicationChannel()
        {
            return drive.SetupScopeCommsChannel();
        }

        public void CloseCommunicationChannel()
        {
            drive.CloseScopeCommsChannel();
        }

        /// <summary>
        /// Fetches one frame from the drive with a single time tag shared by all channels. It
        /// converts each selected channel and appends the value and the tag to that channel's
        /// queues. A null frame adds nothing.
        /// </summary>
        public void Update()
        {
            int[] channelDatas;

            uint timeTag = 0;
            // Pole pairs and base speed are passed by ref to the backing fields, so the drive can
            // change them here without the setters' range checks.
            channelDatas = drive.IG5PLDVFRDT((float) preTriggerRange, triggerLevelIn, triggerTypeIn, edgeType,
                ChannelIndex, ChannelIndexForLowRes, ref drivePolePairs, ref driveBaseSpeed, ref timeTag);
          
            if (channelDatas == null)
            {
                return;
            }

            // The first non-null frame seen while DumpFirstResult is false is discarded and the
            // flag is set. A caller that resets the flag to false therefore makes the next frame
            // be skipped.
            if (!DumpFirstResult)
            {
                DumpFirstResult = true;
                return;
            }

            // The frame must not be longer than the channel count, since each position indexes the
            // per-channel arrays. A channel whose ChannelIndex is 0 or below is skipped and gets
            // neither a value nor a time tag.
            for (var i = 0; i < channelDatas.Length; i++)
            {
                if (ChannelIndex[i] > 0)
                {
                    if (!ChannelIndexIsSpeed[i])
                    {
                        if (ChannelDisplayInPercent[i])
                        {
                            // Example: raw 4096 becomes 1000.
                            SetData(i, (int) (channelDatas[i] / Divisor));
                            SetTimeTag( i, timeTag );
                        }
                        else
                        {
                            if (ChannelIndex[i] == 160 && drive.DriveCommsProtocol == "P2")
                            {
                                // Multiplies in double before truncating: raw 2048 on a drive
                                // rated 230 gives 115.
                                SetData(i, (int)(channelDatas[i] * (double)GetRatedVoltage(drive.DriveCode) / 4096));
                                SetTimeTag(i, timeTag);
                            }
                            else
                            {
                                if (ChannelShiftBits[i] > 0)
                                {
                                    SetData(i, ((ushort)channelDatas[i]) >> ChannelShiftBits[i]);
                                    SetTimeTag(i, timeTag);
                                }
                                else if (ChannelScaling[i] != decimal.One)
                                {
                                    SetData(i, (int)(channelDatas[i] / (double)ChannelScaling[i]));
                                    SetTimeTag( i, timeTag );
                                }
                                else
                                {
                                    if (!ChannelIsSigned[i])
                                    {
                                        SetData(i, (ushort)channelDatas[i]);
                                        SetTimeTag( i, timeTag );
                                    }
                                    else
                                    {
                                        SetData(i, channelDatas[i]);
                                        SetTimeTag( i, timeTag );
                                    }
                                }

                            }


                        }
                    }
                    else
                    {
                        int speed = CalculateRealSpeed(channelDatas[i], DrivePolePairs, DriveBaseSpeed,
                            ChannelIndexSpeedInRpm[i], ChannelIndex[i]);
                        SetData(i, speed);
                        SetTimeTag(i, timeTag);
                    }
                }
            }

        }

        /// <summary>
        /// Sends the channel selection to the drive. On failure, the stored pole pairs and base
        /// speed stay as they were.
        /// </summary>
        public bool ResetDriveScope()
        {
            int drivePolePairs;
            int driverBaseSpeed;
            if (!drive.B8REEDEEE(ChannelIndex, out drivePolePairs, out driverBaseSpeed))
            {
                return false;
            }
            DrivePolePairs = drivePolePairs;
            DriveBaseSpeed = driverBaseSpeed;
            return true;
        }

        /// <summary>
        /// Empties both queues of every channel but keeps the channel configuration and the trigger
        /// settings.
        /// </summary>
        public void ClearData()
        {
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].Clear();
                timeTags[i].Clear();
            }
        }

        /// <summary>
        /// Takes bits 8 to 11 of the drive code as a power class; for example, 0x0350 gives 3. The
        /// 115 class needs an exact match, while the later checks are upper bounds tried in order,
        /// and any class above the 400 bound falls to 575.
        /// </summary>
        private int GetRatedVoltage(int driveCode)
        {
            int ratedVoltage = 0;
            int powerBits = (driveCode & 0xF00) >> 8;
            if (powerBits == (int) DriveScope.Power.power115Volt)
            {
                ratedVoltage = 115;
            }
            else if (powerBits <= (int) DriveScope.Power.power230Volt)
            {
                ratedVoltage = 230;
            }
            else if (powerBits <= (int) DriveScope.Power.power400Volt)
            {
                ratedVoltage = 400;
            }
            else
            {
                ratedVoltage = 575;
            }

            return ratedVoltage;
        }

        /// <summary>
        /// Converts a raw speed value into display units. Address 159 on the P2 protocol uses a
        /// base-speed ratio over 4096. Every other case multiplies by a factor chosen from
        /// baseSpeed, then divides by pole pairs for rpm or by 6 otherwise. Rpm output is 0 when
        /// poles is 0 or less.
        /// </summary>
        private int CalculateRealSpeed(int internalVal, int poles, int baseSpeed, bool speedInRpm, int index)
        {
            int realValue;
            var badPkComms = ( index == 159 && drive.DriveCommsProtocol == "P2" );

            if ( badPkComms )
            {
                if ( speedInRpm )
                {
                    if ( poles > 0 )
                    {
                        // This branch reads the DriveBaseSpeed property rather than the baseSpeed
                        // argument. Example: 4096 with base speed 50 and 2 pole pairs gives 4096 *
                        // 50 * 60 / 4096 / 2 = 1500.
                        realValue = ( int ) Math.Round( ( ( double ) internalVal * DriveBaseSpeed * 60 ) / 4096 / poles );
                    }
                    else
                    {
                        realValue = 0;
                    }
                }
                else
                {
                    // Example: 4096 with base speed 50 gives 500.
                    realValue = ( int ) Math.Round( ( ( double ) internalVal * DriveBaseSpeed * 10 ) / 4096 );
                }
            }
            else
            {
                int factor;
                // The factor rises with base speed only on P2 when
                // isScopeLastTwoChannelsLimitedToIo is false; otherwise it stays 1.
                if ( !drive.ScopeDefinition.isScopeLastTwoChannelsLimitedToIo &&
                     drive.DriveCommsProtocol == "P2" )
                {
                    // Example: base speed 150 gives factor 2, base speed 201 gives 4, and 100 or
                    // less gives 1.
                    if ( baseSpeed > 200 )
                    {
                        factor = 4;
                    }
                    else if ( baseSpeed > 100 )
                    {
                        factor = 2;
                    }
                    else
                    {
                        factor = 1;
                    }
                }
                else
                {
                    factor = 1;
                }

                if ( speedInRpm )
                {
                    if ( poles > 0 )
                    {
                        // Example: 300 with factor 2 and 2 pole pairs gives 300.
                        realValue = ( int ) Math.Round( ( ( double ) internalVal * factor ) / poles );
                    }
                    else
                    {
                        realValue = 0;
                    }
                }
                else
                {
                    // Example: 300 with factor 2 gives 100.
                    realValue = ( int ) Math.Round( ( ( double ) internalVal * factor ) / 6 );
                }
            }
            return realValue;
        }

        /// <summary>
        /// Converts a display speed into the drive's raw value for a trigger level. The P2 ratio
        /// branch covers addresses 159 and 249. Here the factor depends on baseSpeed alone, without
        /// the protocol and isScopeLastTwoChannelsLimitedToIo checks that CalculateRealSpeed
        /// applies.
        /// </summary>
        private int CalculateInternalSpeed(double realVal, int poles, int baseSpeed, bool speedInRpm, int index)
        {
            int internalValue;
            if ((index == 159 || index == 249) && drive.DriveCommsProtocol == "P2")
            {
                if (speedInRpm)
                {
                    if (poles > 0)
                    {
                        // Example: 1500 rpm with 2 pole pairs and base speed 50 gives 1500 * 4096
                        // * 2 / 50 / 60 = 4096.
                        internalValue = (int) Math.Round((realVal*4096*poles)/DriveBaseSpeed/60, 0);
                    }
                    else
                    {
                        internalValue = 0;
                    }
                }
                else
                {
                    // Truncates instead of rounding: 500 with base speed 50 gives 40960.
                    internalValue = (int) (realVal*4096/DriveBaseSpeed);
                }
            }
            else
            {
                int factor;
                if (baseSpeed > 200)
                {
                    factor = 4;
                }
                else if (baseSpeed > 100)
                {
                    factor = 2;
                }
                else
                {
                    factor = 1;
                }

                if (speedInRpm)
                {
                    if (poles > 0)
                    {
                        // Example: 300 rpm with 2 pole pairs and factor 2 gives 300; the int cast
                        // truncates any fraction.
                        internalValue = (int) (realVal*poles/factor);
                    }
                    else
                    {
                        internalValue = 0;
                    }
                }
                else
                {
                    // Example: 100 with factor 2 gives 3000.
                    internalValue = (int) (realVal*60/factor);
                }
            }

            return internalValue;
        }
    }
}
