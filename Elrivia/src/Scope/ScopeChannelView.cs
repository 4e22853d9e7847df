using Point = System.Windows.Point;
using System.Collections.Generic;
using System.Windows;
using Colors = System.Windows.Media.Colors;
using PointCollection = System.Windows.Media.PointCollection;
using DashStyle = System.Windows.Media.DashStyle;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using DrawingContext = System.Windows.Media.DrawingContext;
using System;
using System.Linq;


namespace Elrivia.Scope
{
    /// <summary>
    /// Holds the data and display parameters for a scope channel including how it is to be displayed.
    /// </summary>
    public class ScopeChannelView
    {
        #region Constants
        //*********************** C O N S T A N T S **********************
        //
        //
        //********************* C O N S T A N T S   E N D ****************
        #endregion

        #region Fields
        //*********************** F I E L D S **********************
        //
        private readonly int gridDivisions;
        /// <summary>
        /// Steps tried within each decade by RealtimeScale. The leading 0 is only the lower bound
        /// of the first step.
        /// </summary>
        private readonly double[] autoScalingIndex = { 0, 1, 1.5, 2, 2.5, 3, 4, 5, 6, 8 };
        private readonly List<double> dataTimeTags = new List<double>();
        private readonly List<double> dataValues = new List<double>();
        private readonly List<Point> displayPoints = new List<Point>();
        private bool allowTraceUpdate = true;
        private double channelOffset;
        private double channelScale = 1;
        private double channelViewValue;
        private Color colour = Colors.White;
        private double defaultChannelOffset;
        /// <summary>
        /// Starts at 1 so that ChannelOffsetPosition's setter has a non-zero divisor before
        /// SetDisplaySize is called.
        /// </summary>
        private double displayHeight = 1;
        private double displayWidth;
        private bool isAutoScaled;
        private bool isAutoTuneAllowed;
        private bool isDisplayed = true;
        private DriveSupport.LoggableItemDefinition itemDefinition;
        private uint previousDataTimeTag;
        private double realTimeTag;
        private double timeOffset;
        private double timeScale = 0.1;
        //
        //********************* F I E L D S   E N D ****************
        #endregion

        #region Constructors
        //*********************** C O N S T R U C T O R S **********************
        //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gridDivisions">The Y value of the number of divisions.</param>
        public ScopeChannelView(int gridDivisions)
        {
            this.gridDivisions = gridDivisions;
            // In trigger mode the X of every sample is index * Interval, so all samples sit at X 0
            // until Interval is set.
            Interval = 0;
        }
        //
        //******************* C O N S T R U C T O R S   E N D ****************
        #endregion

        #region Properties
        //*********************** P R O P E R T I E S **********************
        //
        public DriveSupport.LoggableItemDefinition ItemDefinition
        {
            get
            {
                return itemDefinition;
            }
            set
            {
                if (itemDefinition == value)
                {
                    return;
                }
                itemDefinition = value;
                // A new definition re-arms AutoScale, which otherwise runs only once per
                // definition.
                IsAutoTuneAllowed = true;
                ConfigurationChanged?.Invoke();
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
                // A value of 0 is never stored, since it would divide by zero in
                // CalculateDisplayPoint. Points and origin are still recalculated and ScaleChanged
                // is still raised.
                if (channelScale != value)
                {
                    if (value != 0)
                    {
                        channelScale = value;
                    }
                    RecalculateDisplayPoints();
                    RecalculateOriginPoint();
                    ScaleChanged?.Invoke();
                }
            }
        }

        public double ChannelOffset
        {
            get
            {
                return channelOffset;
            }
            set
            {
                if (channelOffset == value)
                {
                    return;
                }
                channelOffset = value;
                RecalculateDisplayPoints();
                RecalculateOriginPoint();
                ScaleChanged?.Invoke();
            }
        }

        public double DefaultChannelOffset
        {
            get
            {
                return defaultChannelOffset;
            }
            set
            {
                if (defaultChannelOffset != value)
                {
                    defaultChannelOffset = value;
                }
            }
        }

        public double TimeScale
        {
            get
            {
                return timeScale;
            }
            set
            {
                if (timeScale == value)
                {
                    return;
                }
                timeScale = value;
                RecalculateDisplayPoints();
                RecalculateOriginPoint();
                ScaleChanged?.Invoke();
            }
        }

        public double TimeOffset
        {
            get
            {
                return timeOffset;
            }
            set
            {
                if (timeOffset == value)
                {
                    return;
                }
                timeOffset = value;
                RecalculateDisplayPoints();
                RecalculateOriginPoint();
                ScaleChanged?.Invoke();
            }
        }

        public Color Colour
        {
            get
            {
                return colour;
            }
            set
            {
                colour = value;
                if (ColourChanged != null)
                {
                    ColourChanged(colour);
                }
            }
        }

        public IEnumerable<Point> Points
        {
            // This is the internal list itself, cleared and refilled on every recalculation.
            // Callers should not hold an enumeration across changes.
            get
            {
                return displayPoints;
            }
        }

        public bool IsDisplayed
        {
            get
            {
                return isDisplayed;
            }
            set
            {
                isDisplayed = value;
                DisplayedStateChanged?.Invoke(isDisplayed);
            }
        }

        public bool IsAutoScaled
        {
            get
            {
                return isAutoScaled;
            }
            set
            {
                if (isAutoScaled == value)
                {
                    return;
                }
                isAutoScaled = value;
                AutoScaledChanged?.Invoke(isAutoScaled);
            }
        }

        public bool IsAutoTuneAllowed
        {
            get
            {
                return isAutoTuneAllowed;
            }
            set
            {
                if (isAutoTuneAllowed != value)
                {
                    isAutoTuneAllowed = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the Y axis value of the min channel scale needed when updating trace in triggered mode.
        /// </summary>
        public double ChannelViewValue
        {
            get
            {
                return channelViewValue;
            }
            set
            {
                if (channelViewValue != value)
                {
                    channelViewValue = value;
                }
            }
        }

        public double Interval
        {
            get;
            set;
        }

        public Point OriginPoint
        {
            get;
            private set;
        }

        public bool InTriggerMode { get; set; }

        public bool AllowTraceUpdate
        {
            get
            {
                return allowTraceUpdate;
            }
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
            get
            {
                // Converts the offset in divisions to a canvas Y. With height 400, 10 divisions
                // and offset 5, the result is 200. The setter applies the inverse.
                return displayHeight * (1 - ChannelOffset / gridDivisions);
            }
            set
            {
                ChannelOffset = gridDivisions * (1 - value / displayHeight);
            }
        }
        //
        //********************* P R O P E R T I E S   E N D ****************
        #endregion

        #region Delegates
        //*********************** D E L E G A T E S **********************
        //
        public delegate void ColourChangedEventHandler(Color colour);

        public delegate void ConfigurationChangedEventHandler();

        public delegate void DataChangedEventHandler(IEnumerable<Point> points);

        public delegate void DisplayedStateChangedEventHandler(bool isDisplayed);

        public delegate void ScaleChangedEventHandler();
        
        public delegate void AutoScaledChangedEventHandler(bool isAutoScaled);

        /// <summary>
        /// Triggered when the channel configuration changes.
        /// </summary>
        public event ConfigurationChangedEventHandler ConfigurationChanged;
        /// <summary>
        /// Triggered when the position of a all channels has to change, for example when the position of the channel offset slider is moved.
        /// </summary>
        public event ScaleChangedEventHandler ScaleChanged;

        /// <summary>
        /// Triggered when the trace colour has changed.
        /// </summary>
        public event ColourChangedEventHandler ColourChanged;
        public event DataChangedEventHandler DataChanged;

        public event DisplayedStateChangedEventHandler DisplayedStateChanged;

        public event AutoScaledChangedEventHandler AutoScaledChanged;
        //
        //********************* D E L E G A T E S   E N D ****************
        #endregion

        #region Methods
        //*********************** M E T H O D S **********************
        //
        /// <summary>
        /// Gets the Y value based on X-axis value.
        /// </summary>
        /// <param name="time">Time stamp.</param>
        /// <returns>The Y value.</returns>
        public double GetValueAtTime(double time)
        {
            // Returns 0 when there are no samples.
            int index = 0;
            if (dataValues.Count > 0)
            {
                if (InTriggerMode)
                {
                    // Trigger mode: samples are Interval apart, so the index is the truncated
                    // quotient, clamped to the list.
                    index = (int)(time / Interval);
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
                double lastTime = 0;
                // Real-time mode relies on the time tags rising. With tags 0, 0.1, 0.2 and time
                // 0.14, the loop stops at 0.2. The gap to 0.2 (0.06) is larger than the gap to 0.1
                // (0.04), so the sample at 0.1 is returned. On an exact tie the later sample is
                // used.
                foreach (double timeTag in dataTimeTags)
                {
                    if (timeTag == time)
                    {
                        break;
                    }
                    if (timeTag < time)
                    {
                        index++;
                        lastTime = timeTag;
                    }
                    else
                    {
                        if (timeTag - time > time - lastTime)
                        {
                            index--;
                        }
                        break;
                    }
                }
                if (index < 0)
                {
                    index = 0;
                }
                // A time past the last tag leaves the index at Count, so the last sample is used.
                if (index >= dataValues.Count)
                {
                    index = dataValues.Count - 1;
                }
                return dataValues[index];
            }
            return 0;
        }

        /// <summary>
        /// Sets the size of the display canvas.
        /// </summary>
        /// <param name="width">Canvas width</param>
        /// <param name="height">Canvas height</param>
        public void SetDisplaySize(double width, double height)
        {
            displayWidth = width;
            displayHeight = height;
            RecalculateDisplayPoints();
            RecalculateOriginPoint();
        }

        /// <summary>
        /// Adds a data point to the current set and returns the cumulative time in seconds for real time mode.
        /// </summary>
        /// <param name="dataValue">The data item.</param>
        /// <param name="dataTimetag">The accompanying data time tag.</param>
        /// <returns>The cumulative time since adding the first item, otherwise it returns 0.</returns>
        public double AddDataPoint(double dataValue, uint dataTimetag)
        {
            uint timetag = dataTimetag;
            dataValues.Add(dataValue);
            if (InTriggerMode)
            {
                dataTimeTags.Add(dataTimetag);
                // Trigger mode stores the raw timer tag and places the sample by its index rather
                // than its tag.
                displayPoints.Add(CalculateDisplayPoint((dataValues.Count - 1) * Interval, dataValue));
            }
            else
            {
                if (dataTimeTags.Count == 0)
                {
                    // The first sample after an empty buffer defines time 0. Its timer tag only
                    // becomes the reference for the next sample.
                    dataTimeTags.Add(0);
                    realTimeTag = 0;
                }
                else
                {
                    // The timer is 16-bit milliseconds. Going from 65500 to 30 counts as 30 +
                    // 65536 - 65500 = 66 ms, or 0.066 s.
                    if (dataTimetag < previousDataTimeTag)
                    {
                        //Timer rolls over every 65536 ms.
                        timetag += 65536;
                    }
                    realTimeTag += (timetag - previousDataTimeTag) / 1000.0;
                    dataTimeTags.Add(realTimeTag);
                }
                displayPoints.Add(CalculateDisplayPoint(realTimeTag, dataValue));
            }
            // With AllowTraceUpdate off, samples are still stored and converted, but subscribers
            // are not told.
            if (DataChanged != null && AllowTraceUpdate)
            {
                DataChanged(displayPoints);
            }
            previousDataTimeTag = dataTimetag;
            // realTimeTag only advances in real-time mode. In trigger mode the last real-time
            // value is returned unchanged.
            return realTimeTag;
        }

        public double CurrentCurveTimeDifference()
        {
            // Throws if the buffer is empty. In trigger mode the tags are raw timer values.
            return dataTimeTags[dataTimeTags.Count - 1] - dataTimeTags[0];
        }

        /// <summary>
        /// Removes the first data point from the buffer.
        /// </summary>
        public void RemoveFirstDataPoint()
        {
            // Throws when the buffer is empty. The remaining real-time tags keep their original
            // times.
            dataValues.RemoveAt(0);
            dataTimeTags.RemoveAt(0);
            RecalculateDisplayPoints();
            if (DataChanged != null)
            {
                DataChanged(displayPoints);
            }
        }

        /// <summary>
        /// Remove all data in the buffer and display all parameters.
        /// </summary>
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

        /// <summary>
        /// Autoscales the channel to fit its min/max using the standard algorithm, also sets the offset of the trace to the default position.
        /// </summary>
        public void AutoScale()
        {
            if (itemDefinition != null)
            {
                if (IsAutoTuneAllowed)
                {
                    IsAutoTuneAllowed = false;
                    // A zero DefValue fits MinValue..MaxValue exactly over the grid. With Min
                    // -100, Max 300 and 10 divisions, the scale is 40 per division and the offset
                    // is 2.5. That puts -100 at the bottom edge and 300 at the top.
                    if (itemDefinition.DefValue == 0)
                    {
                        ChannelScale = (itemDefinition.MaxValue - itemDefinition.MinValue) / gridDivisions;
                        ChannelOffset = -gridDivisions * itemDefinition.MinValue / (itemDefinition.MaxValue - itemDefinition.MinValue);
                    }
                    else
                    {
                        ChannelScale = itemDefinition.DefValue / gridDivisions;
                        ChannelOffset = DefaultChannelOffset;
                    }
                }
            }
        }

        public void RealtimeScale(double max, double min)
        {
            // The range is spread over gridDivisions - 2 divisions, leaving room around the trace.
            // Requires ItemDefinition to be set.
            double maxIndex = (max - min) / (gridDivisions - 2);
            int i = 0;
            int j = 0;
            bool getScale = false;
            int maxExponent = 4;
            // These three item addresses allow scales up to 10^9; all others stop at 10^4.
            if (ItemDefinition.Address == 152 || ItemDefinition.Address == 154 || ItemDefinition.Address == 165)
            {
                maxExponent = 9;
            }
            if (maxIndex == 0)
            {
                // The setter ignores 0, so a flat signal keeps its previous scale.
                ChannelScale = 0;
            }
            else
            {
                for (i = 0; i < maxExponent; i++)
                {
                    for (j = 0; j < 9; j++)
                    {
                        // Finds the smallest step (1, 1.5, 2, 2.5, 3, 4, 5, 6 or 8) times 10^i
                        // that is at least maxIndex. With 10 divisions, max 7 and min -5, maxIndex
                        // is 12 / 8 = 1.5, so the scale becomes 1.5.
                        if (maxIndex > autoScalingIndex[j] * Math.Pow(10, i) && maxIndex <= autoScalingIndex[j + 1] * Math.Pow(10, i))
                        {
                            getScale = true;
                            break;
                        }
                    }
                    if (getScale)
                    {
                        break;
                    }
                }
                // A range above the largest step, or a negative range when max is below min, falls
                // back to 10^maxExponent.
                if (i >= maxExponent)
                {
                    ChannelScale = Math.Pow(10, maxExponent);
                }
                else
                {
                    ChannelScale = autoScalingIndex[j + 1] * Math.Pow(10, i);
                }
            }
            if (max == min)
            {
                ChannelOffset = DefaultChannelOffset;
            }
            else
            {
                // Centres the midpoint of max and min on the grid. For the example above, (10 - 2
                // / 1.5) / 2 = 4.33, which gives an offset of 4. Math.Round rounds halves to even.
                ChannelOffset = Math.Round((gridDivisions - (max + min) / ChannelScale) / 2);
            }
        }

        /// <summary>
        /// Recalculates the display points when the size of the canvas changes.
        /// </summary>
        private void RecalculateDisplayPoints()
        {
            displayPoints.Clear();
            if (InTriggerMode)
            {
                for (int i = 0; i < dataValues.Count; i++)
                {
                    // Recalculation rebuilds every point from the stored values, so scale, offset
                    // and size changes apply to the whole history.
                    displayPoints.Add(CalculateDisplayPoint(i * Interval, dataValues[i]));
                }
            }
            else
            {
                for (int i = 0; i < dataValues.Count; i++)
                {
                    displayPoints.Add(CalculateDisplayPoint(dataTimeTags[i], dataValues[i]));
                }
            }

            DataChanged?.Invoke(displayPoints);
        }

        /// <summary>
        /// Recalculates the display origin point when the size of the canvas changes.
        /// </summary>
        private void RecalculateOriginPoint()
        {
            OriginPoint = CalculateDisplayPoint(0, 0);
            ScaleChanged?.Invoke();
        }

        /// <summary>
        /// Calculates the display point using the display scale, offset and canvas size.
        /// </summary>
        /// <param name="time">Time stamp.</param>
        /// <param name="value">Current channel value in units.</param>
        /// <returns>A display point positioned according to the time and value parameters.</returns>
        private Point CalculateDisplayPoint(double time, double value)
        {
            // With TimeScale 0.1, time 0.3 and TimeOffset 0, x is 3 divisions. On an 800 px wide,
            // 10-division grid that is X 240.
            double x = time / TimeScale - TimeOffset;
            double y = value / ChannelScale + ChannelOffset;
            Point point = new Point
                          {
                              X = displayWidth * x / gridDivisions,
                              Y = displayHeight * (1 - y / gridDivisions)
                          };

            return point;
        }
        //
        //******************* M E T H O D S   E N D ****************
        #endregion
    }
}
