/*
 * Keeps one scope channel's samples as index-aligned lists of values and times and turns them into
 * canvas points on a grid of gridDivisions divisions per axis, using channel scale and offset
 * vertically and time scale and offset horizontally. In trigger mode a sample's time is its index
 * times Interval; otherwise times accumulate differences of a counter that wraps at 65536, divided
 * by 1000. Every change of size, scale or offset rebuilds all points and the origin and raises
 * DataChanged and ScaleChanged, which ScopeTraceGraphic handles to redraw. AutoScale and
 * RealtimeScale pick scale and offset from the item definition or from a measured range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DriveSupport;

namespace Elrivia.Scope
{
    public class ScopeChannelView
    {
        /// <summary>
        /// Steps within one decade; RealtimeScale picks the smallest step times a power of ten that
        /// is at least the needed units per division, so 0.7 becomes 1 and 3.2 becomes 4.
        /// </summary>
        private readonly double[] autoScalingIndex = {0, 1, 1.5, 2, 2.5, 3, 4, 5, 6, 8};
        /// <summary>
        /// dataTimeTags and dataValues stay index-aligned; displayPoints is rebuilt from them on
        /// every scale or offset change and is the same list handed to DataChanged subscribers.
        /// </summary>
        private readonly List<double> dataTimeTags = new List<double>();
        private readonly List<double> dataValues = new List<double>();
        private readonly List<Point> displayPoints = new List<Point>();
        /// <summary>
        /// Both axes are split into this many divisions; ChannelScale and TimeScale are units per
        /// division.
        /// </summary>
        private readonly int gridDivisions;
        private bool allowTraceUpdate = true;
        private double channelOffset;
        private double channelScale = 1;
        private double channelViewValue;
        private Color colour = Colors.White;
        private double defaultChannelOffset;
        private double displayHeight = 1;
        private double displayWidth;
        private bool isAutoScaled;
        private bool isAutoTuneAllowed;
        private bool isDisplayed = true;
        private LoggableItemDefinition itemDefinition;
        /// <summary>
        /// Raw counter of the previous sample, kept unadjusted so the next sample can detect a
        /// wrap.
        /// </summary>
        private uint previousDataTimeTag;
        /// <summary>
        /// Elapsed time of the latest non-trigger sample, with the first one at 0.
        /// </summary>
        private double realTimeTag;
        private double timeOffset;
        private double timeScale = 0.1;

        public ScopeChannelView(int gridDivisions)
        {
            this.gridDivisions = gridDivisions;
            // In trigger mode Interval is the sample spacing, so it has to be set before samples
            // are added or GetValueAtTime is called.
            Interval = 0;
        }

        public LoggableItemDefinition ItemDefinition
        {
            get { return itemDefinition; }
            set
            {
                if (itemDefinition == value)
                {
                    return;
                }

                itemDefinition = value;
                // A new definition re-enables AutoScale, which otherwise applies once per
                // definition.
                IsAutoTuneAllowed = true;

                if (ConfigurationChanged != null)
                {
                    ConfigurationChanged();
                }
            }
        }

        public double ChannelScale
        {
            get
            {
                return channelScale;
            }

            set
            {
                if (channelScale != value)
                {
                    // Zero is a divisor in CalculateDisplayPoint, so it is ignored and the old
                    // scale kept, yet points are still recalculated and ScaleChanged still raised.
                    if (value != 0.0)
                    {
                        channelScale = value;
                    }

                    // RecalculateOriginPoint raises ScaleChanged itself, so subscribers get it
                    // twice per change here and in the other scale and offset setters.
                    RecalculateDisplayPoints();
                    RecalculateOriginPoint();

                    if (ScaleChanged != null)
                    {
                        ScaleChanged();
                    }
                }
            }
        }

        public double ChannelOffset
        {
            get { return channelOffset; }
            set
            {
                if (channelOffset == value)
                {
                    return;
                }

                channelOffset = value;

                RecalculateDisplayPoints();
                RecalculateOriginPoint();
                if (ScaleChanged != null)
                {
                    ScaleChanged();
                }
            }
        }

        public double DefaultChannelOffset
        {
            get { return defaultChannelOffset; }
            // Changing the default does not redraw; it only takes effect when AutoScale or
            // RealtimeScale applies it.
            set
            {
                if ((defaultChannelOffset != value))
                {
                    defaultChannelOffset = value;
                }
            }
        }

        public double TimeScale
        {
            get { return timeScale; }
            set
            {
                if (timeScale == value)
                {
                    return;
                }

                timeScale = value;
                
                RecalculateDisplayPoints();
                RecalculateOriginPoint();

                if (ScaleChanged != null)
                {
                    ScaleChanged();
                }
            }
        }

        public double TimeOffset
        {
            get { return timeOffset; }
            set
            {
                if (timeOffset == value)
                {
                    return;
                }

                timeOffset = value;

                RecalculateDisplayPoints();
                RecalculateOriginPoint();

                if (ScaleChanged != null)
                {
                    ScaleChanged();
                }
            }
        }

        public Color Colour
        {
            get { return colour; }
            set
            {
                // Raised on every set, even when the colour is unchanged.
                colour = value;
                if (ColourChanged != null)
                {
                    ColourChanged(colour);
                }
            }
        }

        public IEnumerable<Point> Points
        {
            // Returns the live list, whose contents are replaced on each recalculation.
            get { return displayPoints; }
        }

        public bool IsDisplayed
        {
            get { return isDisplayed; }
            set
            {
                isDisplayed = value;
                if (DisplayedStateChanged != null)
                {
                    DisplayedStateChanged(isDisplayed);
                }
            }
        }

        public bool IsAutoScaled
        {
            get { return isAutoScaled; }
            set
            {
                if (isAutoScaled == value)
                {
                    return;
                }
                isAutoScaled = value;
                if (AutoScaledChanged != null)
                {
                    AutoScaledChanged(isAutoScaled);
                }
            }
        }

        public bool IsAutoTuneAllowed
        {
            get { return isAutoTuneAllowed; }
            set
            {
                if (isAutoTuneAllowed != value)
                {
                    isAutoTuneAllowed = value;
                }
            }
        }

        public double ChannelViewValue
        {
            get { return channelViewValue; }
            set
            {
                if (channelViewValue != value)
                {
                    channelViewValue = value;
                }
            }
        }

        public double Interval { get; set; }
        public Point OriginPoint { get; private set; }
        public bool InTriggerMode { get; set; }
        public bool AllowTraceUpdate
        {
            get { return allowTraceUpdate; }
            set
            {
                if (allowTraceUpdate != value)
                {
                    allowTraceUpdate = value;
                }
            }
        }

        public double ChannelOffsetPosition
        {
            // Pixel Y of the zero line: height 500, 10 divisions and offset 5 give 500 × (1 − 0.5)
            // = 250; the setter inverts this, so Y 100 gives offset 8.
            get { return displayHeight*(1 - ChannelOffset/gridDivisions); }
            set { ChannelOffset = gridDivisions*(1 - value/displayHeight); }
        }


        public event DisplayedStateChangedEventHandler DisplayedStateChanged;

        public event AutoScaledChangedEventHandler AutoScaledChanged;

        public event ConfigurationChangedEventHandler ConfigurationChanged;

        public event ScaleChangedEventHandler ScaleChanged;

        public event ColourChangedEventHandler ColourChanged;

        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Returns the value of the sample nearest to time, or 0 when there are no samples.
        /// </summary>
        public double GetValueAtTime(double time)
        {
            var index = 0;
            if (dataValues.Count <= 0)
            {
                return 0;
            }

            if (InTriggerMode)
            {
                // Trigger-mode samples are evenly spaced, so the index is time divided by
                // Interval, truncated and clamped to the sample range.
                index = (int) (time/Interval);
                if (index < 0)
                {
                    index = 0;
                }
                if (index >= dataValues.Count)
                {
                    index = dataValues.Count - 1;
                }
                return dataValues[index];
            }
            
            double previousTag = 0;
            // Counts tags below time, stops at an exact match, and at the first larger tag picks
            // the nearer of it and the previous one, the later on a tie. With tags 0, 0.1, 0.2 a
            // time of 0.13 gives index 1 and 0.16 gives index 2; a time past the last tag is
            // clamped to the last sample.
            foreach (var tag in dataTimeTags)
            {
                if (tag == time)
                {
                    break;
                }

                if (tag < time)
                {
                    index++;
                    previousTag = tag;
                    continue;
                }

                if (index > 0 && (tag - time) > (time - previousTag))
                {
                    index--;
                }
                break;
            }

            if (index >= dataValues.Count)
            {
                index = dataValues.Count - 1;
            }

            return dataValues[index];
        }

        public void SetDisplaySize(double width, double height)
        {
            displayWidth = width;
            displayHeight = height;

            RecalculateDisplayPoints();
            RecalculateOriginPoint();
        }

        /// <summary>
        /// Stores a sample and its display point and returns realTimeTag, which trigger mode leaves
        /// unchanged.
        /// </summary>
        public double AddDataPoint(double dataValue, uint dataTimetag)
        {
            var timeTag = dataTimetag;
            dataValues.Add(dataValue);
            if (InTriggerMode)
            {
                // The raw tag is kept, but display and lookup use index × Interval instead.
                dataTimeTags.Add(dataTimetag);
                displayPoints.Add(CalculateDisplayPoint((dataValues.Count - 1)*Interval, dataValue));
            }
            else
            {
                if (dataTimeTags.Count == 0)
                {
                    // The first sample defines time zero.
                    dataTimeTags.Add(0);
                    realTimeTag = 0;
                }
                else
                {
                    // A counter below the previous one is read as one wrap at 65536: previous
                    // 65000 and new 500 give 500 + 65536 − 65000 = 1036, adding 1.036 to the
                    // running time. Only a single wrap between two samples can be detected.
                    if (dataTimetag < previousDataTimeTag)
                    {
                        timeTag += 65536;
                    }
                    realTimeTag += (timeTag - previousDataTimeTag)/1000d;
                    dataTimeTags.Add(realTimeTag);
                }
                displayPoints.Add(CalculateDisplayPoint(realTimeTag, dataValue));
            }

            // With AllowTraceUpdate false the point is still stored, but subscribers hear of it
            // only at a later recalculation or removal.
            if ((DataChanged != null) && AllowTraceUpdate)
            {
                DataChanged(displayPoints);
            }

            // Stores the raw tag, not the wrap-adjusted one, so the next comparison uses the
            // counter as read.
            previousDataTimeTag = dataTimetag;
            return realTimeTag;
        }

        public double CurrentCurveTimeDifference()
        {
            // Needs at least one sample; First and Last throw on an empty list.
            return dataTimeTags.Last() - dataTimeTags.First();
        }

        public void RemoveFirstDataPoint()
        {
            // Needs at least one sample. Remaining times are not shifted, so the trace keeps its
            // time positions; DataChanged is raised once inside RecalculateDisplayPoints and again
            // below, regardless of AllowTraceUpdate.
            dataValues.RemoveAt(0);
            dataTimeTags.RemoveAt(0);

            RecalculateDisplayPoints();

            if (DataChanged != null)
            {
                DataChanged(displayPoints);
            }
        }

        public void RemoveAllDataPoints()
        {
            dataValues.Clear();
            dataTimeTags.Clear();
            displayPoints.Clear();

            if (DataChanged != null)
            {
                DataChanged(displayPoints);
            }
        }

        public void AutoScale()
        {
            // Clearing IsAutoTuneAllowed blocks repeats until ItemDefinition changes.
            if ((itemDefinition != null) && IsAutoTuneAllowed)
            {
                IsAutoTuneAllowed = false;
                if (itemDefinition.DefValue == 0)
                {
                    // MinValue to MaxValue fills the whole grid with MinValue on the bottom line:
                    // min −10, max 10 and 10 divisions give scale 2 and offset 5, so −10 maps to
                    // −5 + 5 = 0 divisions.
                    ChannelScale = (itemDefinition.MaxValue - itemDefinition.MinValue) / gridDivisions;
                    ChannelOffset = -gridDivisions*itemDefinition.MinValue/
                                    (itemDefinition.MaxValue - itemDefinition.MinValue);
                }
                else
                {
                    // A nonzero DefValue spans the full height, positioned by
                    // DefaultChannelOffset.
                    ChannelScale = itemDefinition.DefValue/gridDivisions;
                    ChannelOffset = DefaultChannelOffset;
                }
            }
        }

        public void RealtimeScale(double max, double min)
        {
            // Spreads the range over two divisions fewer than the grid, leaving a margin around
            // the trace. ItemDefinition must be set, since its Address is read below.
            var scale = (max - min) / (gridDivisions - 2);
            var i = 0;
            var j = 0;
            var find = false;
            int range = 4;
            // For these addresses the search covers decades up to 10^8 instead of 10^3.
            if(ItemDefinition.Address == 152||ItemDefinition.Address == 154||ItemDefinition.Address == 165)
            {
                range = 9;
            }

            if(scale==0)
            {
                // The setter ignores zero, so a flat signal keeps the previous scale.
                ChannelScale = 0;
            }
            else
            {
                // Finds the step whose lower bound is below scale and whose upper bound is at or
                // above it, from decade 10^0 upward; any scale above 0 and at most 1 picks 1, so
                // the result is never below 1.
                for (; i < range; i++)
                {
                    for (j = 0; j < 9; j++)
                    {
                        if (scale > autoScalingIndex[j]*Math.Pow(10, i)
                            && scale <= autoScalingIndex[j + 1]*Math.Pow(10, i))
                        {
                            find = true;
                            break;
                        }
                    }
                    if (find)
                    {
                        break;
                    }
                }

                // A scale beyond the largest step of the searched decades becomes 10^range.
                if (i >= range)
                {
                    ChannelScale = Math.Pow(10, range);
                }
                else
                {
                    ChannelScale = (autoScalingIndex[j + 1]*Math.Pow(10, i));
                }
            }

            if (max == min)
            {
                ChannelOffset = DefaultChannelOffset;
            }
            else
            {
                // Centres the range so the midpoint (max + min) / 2 sits at half the grid. With
                // max 37, min −3 and 10 divisions, scale 5 is picked and offset is round((10 − 34
                // / 5) / 2) = round(1.6) = 2, putting the midpoint 17 at 3.4 + 2 = 5.4 divisions.
                // Math.Round rounds halves to even.
                ChannelOffset = Math.Round((gridDivisions - (max + min) / ChannelScale) / 2);
            }

        }

        /// <summary>
        /// Rebuilds every point from stored data so points match the current scales, offsets and
        /// display size; DataChanged is raised regardless of AllowTraceUpdate.
        /// </summary>
        private void RecalculateDisplayPoints()
        {
            displayPoints.Clear();
            if (InTriggerMode)
            {
                for (var i = 0; i < dataValues.Count; i++)
                {
                    displayPoints.Add(CalculateDisplayPoint(i*Interval, dataValues[i]));
                }
            }
            else
            {
                for (var i = 0; i < dataValues.Count; i++)
                {
                    displayPoints.Add(CalculateDisplayPoint(dataTimeTags[i], dataValues[i]));
                }
            }

            if (DataChanged != null)
            {
                DataChanged(displayPoints);
            }
        }

        private void RecalculateOriginPoint()
        {
            // Screen position of value zero at time zero; its Y is where the origin line is drawn.
            OriginPoint = CalculateDisplayPoint(0, 0);

            if (ScaleChanged != null)
            {
                ScaleChanged();
            }
        }

        private Point CalculateDisplayPoint(double time, double value)
        {
            // Converts to divisions, then to pixels with Y flipped so larger values sit higher.
            // With width 1000, 10 divisions and TimeScale 0.1, time 0.5 gives 5 divisions and X
            // 500; with height 500, scale 2 and offset 5, value 4 gives 7 divisions and Y 150.
            var adjustedTime = (time/TimeScale) - TimeOffset;
            var adjustedValue = (value/ChannelScale) + ChannelOffset;

            return new Point
                   {
                       X = displayWidth*adjustedTime/gridDivisions,
                       Y = displayHeight*(1 - adjustedValue/gridDivisions)
                   };
        }

        #region Nested type: AutoScaledChangedEventHandler

        public delegate void AutoScaledChangedEventHandler(bool isAutoScaled);

        #endregion

        #region Nested type: ColourChangedEventHandler

        public delegate void ColourChangedEventHandler(Color colour);

        #endregion

        #region Nested type: ConfigurationChangedEventHandler

        public delegate void ConfigurationChangedEventHandler();

        #endregion

        #region Nested type: DataChangedEventHandler

        public delegate void DataChangedEventHandler(IEnumerable<Point> points);

        #endregion

        #region Nested type: DisplayedStateChangedEventHandler

        public delegate void DisplayedStateChangedEventHandler(bool isDisplayed);

        #endregion

        #region Nested type: ScaleChangedEventHandler

        public delegate void ScaleChangedEventHandler();

        #endregion
    }
}
