/*
 * Presents one of three drive parameters (P1-01, P1-09, P1-10) as a bindable object with a display
 * name, unit, inclusive limits and a value. Current values live in static fields, so every
 * instance for the same parameter reads and writes the same number. An accepted set stores the
 * value, copies it into the matching property of the PlcContainer and raises ValueChanged. The
 * constructor subscribes PLCParameterValueChanged to that event, which turns it into
 * PropertyChanged notifications for Value and Unit. P1-10 also decides whether P1-01 is shown in
 * Hz or rpm.
 */
using System;
using System.ComponentModel;
using DriveSupport;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    public class SimulationParameterView : INotifyPropertyChanged
    {
        public SimulationParameterView(ParameterList param, PlcContainer container)
        {
            this.param = param;
            plcContainer = container;

            // Because each instance subscribes its own handler, every accepted Value set reaches
            // bound views as PropertyChanged without the setter raising it directly.
            this.ValueChanged += new PLCParameterChangedEventHandler(PLCParameterValueChanged);
        }

        public enum ParameterList { P1_01, P1_09, P1_10};

        /// <summary>
        /// Values and P1-01's unit are static and mutable, so they are shared across all instances,
        /// while the limits and the other two units are fixed.
        /// </summary>
        private static double paramValue101 = 50.0;
        private static double paramValue109 = 50.0;
        private static readonly double paramValue101Max = 60000.0;
        private static readonly double paramValue109Max = 2000.0;
        private static readonly double paramValue110Max = 60000.0;
        private static readonly double paramValue101Min = 0.0;
        private static readonly double paramValue109Min = 25.0;
        private static readonly double paramValue110Min = 0.0;
        /// <summary>
        /// This is left writable because setting P1-10 rewrites it: a value of zero gives Hz and
        /// any other value gives rpm.
        /// </summary>
        private static string paramUnit101 = "Hz";
        private static readonly string paramUnit109 = "Hz";
        private static readonly string paramUnit110 = "rpm";

        private static double paramValue110 = 0.0;

        private readonly ParameterList param;
        private readonly PlcContainer plcContainer;
        public delegate void PLCParameterChangedEventHandler(object sender, EventArgs e);

        public string Name
        {
            get
            {
                switch (this.param)
                {
                    case ParameterList.P1_01:
                        return "P1-01 Max Speed Limit";
                    case ParameterList.P1_09:
                        return "P1-09 Rated Motor Freq";
                    case ParameterList.P1_10:
                        return "P1-10 Rated Motor Speed";
                    default:
                        return "Parameter";
                }
            }
        }

        public string Unit
        {
            get
            {
                // P1-01's unit is read at call time, so it reflects the most recent P1-10 value.
                switch (param)
                {
                    case ParameterList.P1_01:
                        return paramUnit101;
                    case ParameterList.P1_09:
                        return paramUnit109;
                    case ParameterList.P1_10:
                        return paramUnit110;
                    default:
                        return "";
                }

            }
        }

        /// <summary>
        /// The setter treats these as inclusive bounds. For example, P1-09 accepts 25 through 2000.
        /// </summary>
        public double MaxValue
        {
            get
            {
                switch (this.param)
                {
                    case ParameterList.P1_01:
                        return paramValue101Max;
                    case ParameterList.P1_09:
                        return paramValue109Max;
                    case ParameterList.P1_10:
                        return paramValue110Max;
                    default:
                        return 65535.0;
                }
            }
        }

        public double MinValue
        {
            get
            {
                switch (this.param)
                {
                    case ParameterList.P1_01:
                        return paramValue101Min;
                    case ParameterList.P1_09:
                        return paramValue109Min;
                    case ParameterList.P1_10:
                        return paramValue110Min;
                    default:
                        return 0.0;
                }
            }
        }

        public double Value
        {
            get
            {
                switch (this.param)
                {
                    case ParameterList.P1_01:
                        return paramValue101;
                    case ParameterList.P1_09:
                        return paramValue109;
                    case ParameterList.P1_10:
                        return paramValue110;
                    default:
                        return 0.0;
                }
            }
            // The setter ignores any value that equals the current one or lies outside [MinValue,
            // MaxValue], with no message and no event. For example, setting P1-09 to 20 changes
            // nothing because 20 is below 25.
            set
            {
                switch (this.param)
                {
                    case ParameterList.P1_01:
                        // The order is store, push to the container, then notify, so listeners
                        // read the new value from both places.
                        if (value != paramValue101 && value <= paramValue101Max && value >= paramValue101Min)
                        {
                            paramValue101 = value;
                            // The container receives only accepted values, which keeps it in step
                            // with the static field.
                            this.plcContainer.ParamP101 = paramValue101;
                            this.ValueChanged?.Invoke(this, null);
                        }

                        break;
                    case ParameterList.P1_09:
                        if (value != paramValue109 && value <= paramValue109Max && value >= paramValue109Min)
                        {
                            paramValue109 = value;
                            this.plcContainer.ParamP109 = paramValue109;

                            if (paramValue110 > 0.0 && paramValue109 <= 0.0)
                            {
                                MainWindow.ShowErrorMessage(Strings.plcParamValueOutOfRange, "", null);
                            }

                            this.ValueChanged?.Invoke(this, null);
                        }

                        break;
                    case ParameterList.P1_10:
                        if (value != paramValue110 && value <= paramValue110Max && value >= paramValue110Min)
                        {
                            // For example, setting P1-10 to 1500 stores it, sends it to ParamP110
                            // and switches P1-01's unit to rpm. Setting P1-10 back to 0 restores
                            // Hz.
                            paramValue110 = value;
                            this.plcContainer.ParamP110 = paramValue110;

                            if (paramValue110 == 0.0)
                            {
                                paramUnit101 = "Hz";
                            }
                            else
                            {
                                paramUnit101 = "rpm";

                                if (paramValue109 <= 0.0)
                                {
                                    MainWindow.ShowErrorMessage(Strings.plcParamValueOutOfRange, "", null);
                                }
                            }

                            // Only this view's listeners are told; SimulationView tells its
                            // P1-01 view of the unit change.
                            this.ValueChanged?.Invoke(this, null);
                        }

                        break;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This event is raised with null EventArgs after each accepted change, and the
        /// constructor's handler relays it to PropertyChanged.
        /// </summary>
        public event PLCParameterChangedEventHandler ValueChanged;

        /// <summary>
        /// The handler returns early when nothing is bound. Otherwise it reports Unit alongside
        /// Value on every change, even when only the value moved.
        /// </summary>
        internal void PLCParameterValueChanged(object sender, EventArgs eventArguments)
        {
            if (this.PropertyChanged == null)
            {
                return;
            }

            this.PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            this.PropertyChanged(this, new PropertyChangedEventArgs("Unit"));
        }
    }
}
