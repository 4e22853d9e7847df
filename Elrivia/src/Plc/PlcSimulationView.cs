/*
 * Adapts a PlcContainer's simulation state into small view objects that a UI can bind to, read and
 * edit. The drive status and parameter views translate an enum selector into reads and writes of
 * the matching container properties, and the parameter view turns accepted edits into
 * PropertyChanged notifications. TablePropertyView is an edit buffer: InitiateChanges copies a
 * table property in, SetValue, RowCount and LoadCsvFile change only the buffer, and ApplyChanges
 * writes it back. LinkLabelManager records which labels "to" and "from" links use, per signal
 * type, and derives suggestions and validity checks from those records. The output views subscribe
 * to register and container events and convert raw register values into the bool, scaled double or
 * string they expose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DriveSupport;
using Elrivia;
using Elrivia.Collections;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;


namespace Elrivia.Plc
{
    /// <summary>
    /// Presents one drive status flag, chosen by the Functions value given at construction, as a
    /// name, a two-way bool and a pair of state labels. It keeps no state of its own, so several
    /// views over the same container always see the same flag values.
    /// </summary>
    public class SimulationDriveStatusView
    {
        public SimulationDriveStatusView(Functions function, PlcContainer container)
        {
            this.container = container;
            this.function = function;
        }

        /// <summary>
        /// RunningStopped and TrippedHealthy share the same label resource; a Functions value
        /// outside the declared members falls to the default and gets the literal text "True".
        /// </summary>
        public string Name
        {
            get
            {
                switch (function)
                {
                    case Functions.RunningStopped:
                        return Strings.plcDriveStatus;
                    case Functions.TrippedHealthy:
                        return Strings.plcDriveStatus;
                    case Functions.AutoHand:
                        return Strings.plcDriveStatusAutoHand;
                    case Functions.Inhibit:
                        return Strings.plcDriveStatusInhibit;
                    case Functions.External24V:
                        return Strings.plcDriveStatusExt24;
                    case Functions.Fire:                    
                        return Strings.plcDriveStatusFire;
                    case Functions.Standby:
                        return Strings.plcDriveStatusStandby;
                    case Functions.UOTorq:
                        return Strings.plcDriveStatusUOTorq;
                    case Functions.PumpStir:
                        return Strings.plcDriveStatusPumpstir;
                    case Functions.Mainloss:
                       return Strings.plcDriveStatusMainloss;
                    case Functions.Overload:
                        return Strings.plcDriveStatusOverload;
                    case Functions.Foldback:
                       return Strings.plcDriveStatusFoldback;

                    default:
                        return "True";
                }
            }
        }

        /// <summary>
        /// Each case reads or writes the single container property for the selected function. A
        /// value with no matching case reads as false, and a write to it is dropped.
        /// </summary>
        public bool State
        {
            get
            {
                switch (function)
                {
                    case Functions.RunningStopped:
                        return container.IsDriveRunning;
                    case Functions.TrippedHealthy:
                        return container.IsDriveTripped;
                    case Functions.AutoHand:
                        return container.IsDriveAutoInMode;
                    case Functions.Inhibit:
                        return container.IsDriveInhibited;
                    case Functions.External24V:
                        return container.IsDriveInExternal24VMode;
                    case Functions.Fire:
                        return container.IsDriveInFireMode;
                    case Functions.Standby:
                        return container.IsDriveStandby;
                    case Functions.UOTorq:
                        return container.IsDriveUOTorq;
                    case Functions.PumpStir:
                        return container.IsDrivePumpStir;
                    case Functions.Mainloss:
                        return container.IsDriveMainloss;
                    case Functions.Overload:
                        return container.IsDriveOverload;
                    case Functions.Foldback:
                        return container.IsDriveFoldback;    
                }

                return false;
            }
            set
            {
                // The value is forwarded without comparing it to the current container state, so
                // any change detection or notification is left to the container's property
                // setters.
                switch (function)
                {
                    case Functions.RunningStopped:					
                        container.IsDriveRunning = value;
                        break;
                    case Functions.TrippedHealthy:
                        container.IsDriveTripped = value;
                        break;
                    case Functions.AutoHand:
                        container.IsDriveAutoInMode = value;
                        break;
                    case Functions.Inhibit:
                        container.IsDriveInhibited = value;
                        break;
                    case Functions.External24V:
                        container.IsDriveInExternal24VMode = value;
                        break;
                    case Functions.Fire:
                        container.IsDriveInFireMode = value;
                        break;
                    case Functions.Standby:
                        container.IsDriveStandby = value;
                        break;
                    case Functions.UOTorq:
                        container.IsDriveUOTorq = value;
                        break;
                    case Functions.PumpStir:
                        container.IsDrivePumpStir = value;
                        break;
                    case Functions.Mainloss:
                        container.IsDriveMainloss = value;
                        break;
                    case Functions.Overload:
                        container.IsDriveOverload = value;
                        break;
                    case Functions.Foldback:
                        container.IsDriveFoldback = value;
                        break;
                }
            }
        }

        public string ValueTrueLabel
        {
            get
            {
                // Only the three two-state functions get their own wording for true; every other
                // function shares the generic true label.
                switch (function)
                {
                    case Functions.RunningStopped:
                        return Strings.plcDriveStatusRunning;
                    case Functions.TrippedHealthy:
                        return Strings.plcDriveStatusTripped;
                    case Functions.AutoHand:
                        return Strings.plcDriveStatusAuto;
                    case Functions.Inhibit:
                        return Strings.plcValueTrue;
                    case Functions.External24V:
                        return Strings.plcValueTrue;
                    case Functions.Fire:
                        return Strings.plcValueTrue;
                    case Functions.Standby:
                        return Strings.plcValueTrue;
                    case Functions.UOTorq:
                        return Strings.plcValueTrue;
                    case Functions.PumpStir:
                        return Strings.plcValueTrue;
                    case Functions.Mainloss:
                        return Strings.plcValueTrue;
                    case Functions.Overload:
                        return Strings.plcValueTrue;
                    case Functions.Foldback:
                        return Strings.plcValueTrue;
                    default:
                        return Strings.plcValueTrue;
                }
            }
        }
        public string ValueFalseLabel
        {
            get
            {
                // Mirrors ValueTrueLabel: RunningStopped, TrippedHealthy and AutoHand have
                // specific wording for false, and the rest use the generic false label.
                switch (function)
                {
                    case Functions.RunningStopped:
                        return Strings.plcDriveStatusStopped;
                    case Functions.TrippedHealthy:
                        return Strings.plcDriveStatusHealthy;
                    case Functions.AutoHand:
                        return Strings.plcDriveStatusHand;
                    case Functions.Inhibit:
                        return Strings.plcValueFalse;
                    case Functions.External24V:
                        return Strings.plcValueFalse;
                    case Functions.Fire:
                        return Strings.plcValueFalse;
                    case Functions.Standby:
                        return Strings.plcValueFalse;
                    case Functions.UOTorq:
                        return Strings.plcValueFalse;
                    case Functions.PumpStir:
                        return Strings.plcValueFalse;   
                    case Functions.Mainloss:
                        return Strings.plcValueFalse;
                    case Functions.Overload:
                        return Strings.plcValueFalse;
                    case Functions.Foldback:
                        return Strings.plcValueFalse;

                    default:
                        return Strings.plcValueFalse;
                }
            }
        }
		
		/// <summary>
		/// Each member corresponds to one container flag in State. A new member needs cases in
		/// Name, both State accessors and, for custom wording, the label properties; otherwise it
		/// gets the defaults: Name "True", State false and writes ignored.
		/// </summary>
		public enum Functions
        {
            RunningStopped,
            TrippedHealthy,
            AutoHand,
            Inhibit,
            External24V,
            Fire,
            Standby,
            UOTorq,
            PumpStir,
            Mainloss,
            Overload,
            Foldback
        }
		
        /// <summary>
        /// The container is shared rather than owned, and it holds the actual flag values.
        /// </summary>
        private readonly PlcContainer container;
        private readonly Functions function;
    }

    /// <summary>
    /// Presents one of three drive parameters for editing and binding. The values live in static
    /// fields, so every instance for the same ParameterList shows and edits the same value,
    /// whatever container it was built with. Each accepted edit is also pushed to the container and
    /// announced through ValueChanged and then PropertyChanged.
    /// </summary>
    public class SimulationParameterView : INotifyPropertyChanged
    {
        /// <summary>
        /// Handler type for ValueChanged; the setter always raises it with null event arguments.
        /// </summary>
        public delegate void PLCParameterChangedEventHandler(object sender, EventArgs e);

        public enum ParameterList
        {
            P1_01,
            P1_09,
            P1_10
        }

        /// <summary>
        /// The instance subscribes its own handler to ValueChanged, so each accepted Value write
        /// also raises PropertyChanged for data binding.
        /// </summary>
        public SimulationParameterView(ParameterList param, PlcContainer container)
        {
            this.param = param;
            plcContainer = container;
            ValueChanged += PLCParameterValueChanged;
        }

        /// <summary>
        /// These names are fixed English literals and do not come from the string resources.
        /// </summary>
        public string Name
        {
            get
            {
                switch (param)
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

        /// <summary>
        /// P1-01's unit is the only one that can change: the P1-10 setter switches it between "Hz"
        /// and "rpm". P1-09 and P1-10 always report fixed units.
        /// </summary>
        public string Unit 
        {
            get
            {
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
        /// Together with MinValue this forms an inclusive range that the Value setter enforces;
        /// 65535.0 is returned only for a ParameterList value outside the three members.
        /// </summary>
        public double MaxValue
        {
            get
            {
                switch (param)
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
                switch (param)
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

        /// <summary>
        /// Reads the shared static value, so the result does not depend on which instance or
        /// container is used.
        /// </summary>
        public double Value
        {
            get
            {
                switch (param)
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

            // A write is accepted only if it differs from the stored value and lies inside the
            // inclusive [MinValue, MaxValue] range. Otherwise it is dropped silently: no
            // exception, no container update and no event. For example, setting P1-09 to 10 does
            // nothing because its minimum is 25.
            set
            {
                switch (param)
                {
                    case ParameterList.P1_01:
                        if (!value.Equals(paramValue101) && value <= paramValue101Max && value >= paramValue101Min)
                        {
                            // The static field is updated first, then the same value goes to the
                            // container, so the getter and the container agree before listeners
                            // are notified.
                            paramValue101 = value;
                            plcContainer.ParamP101 = paramValue101;

                            if (ValueChanged != null)
                            {
                                ValueChanged.Invoke(this, null);
                            }
                        }					
                        break;

                    case ParameterList.P1_09:
                        if (!value.Equals(paramValue109) && value <= paramValue109Max && value >= paramValue109Min)
                        {
                            // Accepted P1-09 values are mirrored to the container's ParamP109.
                            paramValue109 = value;
                            plcContainer.ParamP109 = paramValue109;
						
						// Check range parameter value
						if (paramValue110 > 0.0 && paramValue109 <= 0.0)
						{
							MainWindow.ShowErrorMessage(Strings.plcParamValueOutOfRange, "", null);
						}
						
                            if (ValueChanged != null)
                            {
                                ValueChanged.Invoke(this, null);
                            }
                        }					
                        break;

                    case ParameterList.P1_10:
                        // P1-10 accepts 0 through 60000 inclusive; 0 is the only value that leaves
                        // P1-01 in Hz.
                        if (!value.Equals(paramValue110) && value <= paramValue110Max && value >= paramValue110Min)
                        {
                            paramValue110 = value;
                            plcContainer.ParamP110 = paramValue110;
						
						// Check range parameter value
						if (paramValue110 == 0.0)
						{
								// The P1-10 value decides P1-01's unit. For example, P1-10 = 0
								// gives "Hz", and P1-10 = 1500 gives "rpm".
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
                            // The notification is raised only after the value and the P1-01 unit
                            // have both been updated, so handlers read consistent state.
                            if (ValueChanged != null)
                            {
                                ValueChanged.Invoke(this, null);
                            }
                        }	
                        break;
						
                    // An unknown parameter ignores every write.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Raised only from PLCParameterValueChanged, which means it fires only after an accepted
        /// Value write.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event PLCParameterChangedEventHandler ValueChanged;

        /// <summary>
        /// Converts one ValueChanged into two PropertyChanged notifications. Unit is included
        /// because an accepted write can change a unit, as P1-10 does for P1-01.
        /// </summary>
        private void PLCParameterValueChanged(object sender, EventArgs eventArguments)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged(this, new PropertyChangedEventArgs("Unit"));
            }
        }

        /// <summary>
        /// These values are static and shared by every instance in the process. P1-10 starts at the
        /// double default of 0, which matches P1-01's initial "Hz" unit.
        /// </summary>
        private static double paramValue101 = 50.0;
        private static double paramValue109 = 50.0;
        private static double paramValue110;

        /// <summary>
        /// Fixed inclusive bounds used by the setter. P1-09's minimum of 25 is the only lower bound
        /// above zero.
        /// </summary>
        private static readonly double paramValue101Max = 60000.0;
        private static readonly double paramValue109Max = 2000.0;
        private static readonly double paramValue110Max = 60000.0;
        private static readonly double paramValue101Min = 0.0;
        private static readonly double paramValue109Min = 25.0;
        private static readonly double paramValue110Min = 0.0;
        /// <summary>
        /// This field is mutable, unlike the other units, because the P1-10 setter rewrites it.
        /// </summary>
        private static string paramUnit101 = "Hz";
        private static readonly string paramUnit109 = "Hz";
        private static readonly string paramUnit110 = "rpm";


        private readonly ParameterList param;
        private readonly PlcContainer plcContainer;
    }

    /// <summary>
    /// An edit buffer over a table property. InitiateChanges loads the rows, limits and sign flag
    /// into private fields; RowCount, SetValue, SetSignFlag, SetMaxAndMinValue and LoadCsvFile
    /// change only those fields; ApplyChanges writes them back and notifies listeners. Nothing
    /// reaches the property between the two calls.
    /// </summary>
    public class TablePropertyView : PropertyView
    {
        public TablePropertyView(TablePropertyInstantiation property) : base(property)
        {
            this.property = property;
        }

        public int RowCount
        {
            get { return values.Count; }
            // The setter accepts counts from 1 through the property's MaxRowCount and throws
            // otherwise. It trims rows from the end or pads with zeros. For example, [5, 6, 7] set
            // to 5 becomes [5, 6, 7, 0, 0], and set to 2 becomes [5, 6].
            set
            {
                if ((value < 1) || (value > property.Property.MaxRowCount))
                {
                    throw new ApplicationException("Invalid number of rows");
                }
                while (values.Count > value)
                {
                    values.RemoveAt(values.Count - 1);
                }
                while (values.Count < value)
                {
                    values.Add(0);
                }
            }
        }

        public int MinRowCount
        {
            get { return property.Property.MinRowCount; }
        }

        public int MaxRowCount
        {
            get { return property.Property.MaxRowCount; }
        }

        /// <summary>
        /// Call this before editing. Until it runs the buffer is empty, the limits are both 0, and
        /// so SetValue accepts only "0". Because it clears the buffer first, calling it again
        /// throws away any pending edits.
        /// </summary>
        public void InitiateChanges()
        {
            values.Clear();
            for (var row = 0; row < property.RowCount; ++row)
            {
                values.Add(property.GetValue(row));
            }
            minValue = property.MinValue;
            maxValue = property.MaxValue;
            signFlag = property.SignFlag;
        }

        /// <summary>
        /// Writes the row count first, then the sign flag and limits, then each buffered value by
        /// index, and finally raises the base class's change notification.
        /// </summary>
        public void ApplyChanges()
        {
            property.RowCount = values.Count;
            property.SignFlag = signFlag;
            property.MaxValue = maxValue;
            property.MinValue = minValue;
            for (var row = 0; row < values.Count; ++row)
            {
                property.SetValue(row, values[row]);
            }
            NotifyValueChanged();
        }

        /// <summary>
        /// Reads the property rather than the buffer, so a flag set with SetSignFlag shows up here
        /// only after ApplyChanges.
        /// </summary>
        public string GetSignFlag()
        {
            return property.SignFlag;
        }

        /// <summary>
        /// Accepts only an exact match with one of the two resource labels; any other string,
        /// including one that differs only in case, throws.
        /// </summary>
        public void SetSignFlag(string value)
        {
            if (value == Strings.unsignedLabel)
            {
                signFlag = Strings.unsignedLabel;
            }
            else if (value == Strings.signedLabel)
            {
                signFlag = Strings.signedLabel;
            }
            else
            {
                throw new ApplicationException("Invalid flag");
            }
        }

        /// <summary>
        /// The order of the two values is not checked; if minValue ends up above maxValue, SetValue
        /// and LoadCsvFile reject every number.
        /// </summary>
        public void SetMaxAndMinValue(int maxValue, int minValue)
        {
            this.maxValue = maxValue;
            this.minValue = minValue;
        }

        public int GetMaxValue()
        {
            return maxValue;
        }

        public int GetMinValue()
        {
            return minValue;
        }

        /// <summary>
        /// The row must already exist in the buffer. The text is parsed with Convert.ToInt32, and
        /// any parse failure is rethrown as an ApplicationException. The result must lie inside the
        /// inclusive buffered limits; with a minimum of -10 and a maximum of 10, "10" is stored and
        /// "11" throws.
        /// </summary>
        public void SetValue(int row, string value)
        {
            if ((row < 0) || (row >= RowCount))
            {
                throw new ApplicationException("Row out of range");
            }
            Int32 parsedValue;
            try
            {
                parsedValue = Convert.ToInt32(value);
            }
            catch
            {
                throw new ApplicationException("Not a valid integer");
            }
            if ((parsedValue < minValue) || (parsedValue > maxValue))
            {
                throw new ApplicationException("Value out of range");
            }
            values[row] = parsedValue;
        }

        /// <summary>
        /// Returns the buffered value, which can differ from the property's value until
        /// ApplyChanges runs.
        /// </summary>
        public string GetValue(int row)
        {
            if ((row < 0) || (row >= values.Count))
            {
                throw new ApplicationException("Row out of range");
            }
            return values[row].ToString();
        }

        /// <summary>
        /// Replaces the buffer with values from a two-column CSV file of "index,value" lines. A
        /// file that cannot be opened or read shows an error and returns with the buffer unchanged.
        /// Any format problem throws FileFormatException. The buffer is replaced only after every
        /// line passes, so a failure partway through keeps the previous rows.
        /// </summary>
        public void LoadCsvFile(string fileName)
        {
            StreamReader file;
            
            String fileContents;
            try
            {
                file = new StreamReader(fileName);
                fileContents = file.ReadToEnd();
                file.Close();
            }
            catch
            {
                MainWindow.ShowErrorMessage(Strings.csvCannotOpenFile, "", null);
                return;
            }
            // Normalising CRLF to LF and then trimming means Windows line endings and trailing
            // blank lines do not produce empty fields. An empty file still yields one empty line,
            // and that fails the column check.
            fileContents = fileContents.Replace("\r\n", "\n");

            fileContents = fileContents.Trim();
            var lines = fileContents.Split('\n');
            var lineCount = 0;
            var parsedValues = new List<int>();
            foreach (var dataSet in lines)
            {
                var fields = dataSet.Split(',');
                // Exactly one comma per line is required, so a value with an extra column or a
                // trailing comma is rejected.
                if (fields.Length != 2)
                {
                    throw new FileFormatException(Strings.csvFileColumnQuantityWrong);
                }

                try
                {
                    var sequence = Convert.ToInt32(fields[0].Trim());
                    // Indexes must count up from 0 with no gaps. For example, "0,5" then "1,7" is
                    // accepted, but a first line of "1,5" is out of order.
                    if (sequence != lineCount)
                    {
                        throw new FileFormatException(Strings.csvFileSequenceOutOfOrder);
                    }
                    var val = Convert.ToInt32(fields[1].Trim());
                    // Values are checked against the buffered limits, so InitiateChanges or
                    // SetMaxAndMinValue must run first, or only 0 passes.
                    if ((val < minValue) || (val > maxValue))
                    {
                        throw new FileFormatException(Strings.csvValueOutOfRange);
                    }
                    parsedValues.Add(val);
                    // The counter is incremented before the comparison, so exactly MaxRowCount
                    // lines are allowed. With MaxRowCount 4, the fifth line makes the count 5 and
                    // throws.
                    ++lineCount;
                    if (lineCount > property.Property.MaxRowCount)
                    {
                        throw new FileFormatException(Strings.csvFileSequenceOutOfRange);
                    }
                }
                catch (FileFormatException)
                {
                    throw;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    throw new FileFormatException(Strings.fileCSVNumberConvertError);
                }
            }

            values = new List<int>(parsedValues);
        }

        private readonly TablePropertyInstantiation property;
        /// <summary>
        /// The buffered values are copied in by InitiateChanges and written back by ApplyChanges.
        /// </summary>
        private string signFlag;
        private int minValue;
        private int maxValue;
        /// <summary>
        /// The buffered rows, one int per table row; the list is replaced as a whole by
        /// LoadCsvFile.
        /// </summary>
        private List<int> values = new List<int>();
    }

    /// <summary>
    /// Tracks the labels used by "to" and "from" links, in separate lists for Logic and for every
    /// other signal type. Callers register labels with the Add methods and use the Suggested and
    /// Valid methods to fill choices and check entries. Clear resets all four lists.
    /// </summary>
    public class LinkLabelManager
    {
        public void Clear()
        {
            usedFromLogicLabels.Clear();
            usedFromDataLabels.Clear();
            usedToLogicLabels.Clear();
            usedToDataLabels.Clear();
        }

        /// <summary>
        /// An empty label is ignored. Any signal type other than Logic is filed under data, and a
        /// label already in the list is not added again.
        /// </summary>
        public void AddLinkToLabel(string label, SignalType signalType)
        {
            if (label == "")
            {
                return;
            }
            if (signalType == SignalType.Logic)
            {
                if (!usedToLogicLabels.Contains(label))
                {
                    usedToLogicLabels.Add(label);
                }
            }
            else
            {
                if (!usedToDataLabels.Contains(label))
                {
                    usedToDataLabels.Add(label);
                }
            }
        }

        /// <summary>
        /// Same rules as AddLinkToLabel, but the label goes into the "from" lists.
        /// </summary>
        public void AddLinkFromLabel(string label, SignalType signalType)
        {
            if (label == "")
            {
                return;
            }
            if (signalType == SignalType.Logic)
            {
                if (!usedFromLogicLabels.Contains(label))
                {
                    usedFromLogicLabels.Add(label);
                }
            }
            else
            {
                if (!usedFromDataLabels.Contains(label))
                {
                    usedFromDataLabels.Add(label);
                }
            }
        }

        /// <summary>
        /// A "to" link is offered every label already used as a "from" label of the same signal
        /// type, in the order they were first added.
        /// </summary>
        public IEnumerable<string> GetSuggestedLinkToLabels(SignalType signalType)
        {
            IEnumerable<string> result;
            
            if (signalType == SignalType.Logic)
            {
                result = new BasicCollection<string>(usedFromLogicLabels);
            }
            else
            {
                result = new BasicCollection<string>(usedFromDataLabels);
            }
            return result;
        }
        /// <summary>
        /// A "from" link is offered the labels that "to" links of the same type already use but
        /// that have no "from" link yet. For example, to-logic {A, B} and from-logic {A} give {B}.
        /// </summary>
        public IEnumerable<string> GetSuggestedLinkFromLabels(SignalType signalType)
        {
            var suggestedLabels = new BasicCollection<string>();
            if (signalType == SignalType.Logic)
            {
                foreach (var label in usedToLogicLabels)
                {
                    if (!usedFromLogicLabels.Contains(label))
                    {
                        suggestedLabels.Add(label);
                    }
                }
            }
            else
            {
                foreach (var label in usedToDataLabels)
                {
                    if (!usedFromDataLabels.Contains(label))
                    {
                        suggestedLabels.Add(label);
                    }
                }
            }
            return suggestedLabels;
        }

        /// <summary>
        /// An empty label is always valid. A "to" label is rejected only if it is already used, in
        /// either direction, by the other signal type, so any number of "to" links of the same type
        /// can share one label.
        /// </summary>
        public bool IsLinkToLabelValid(string label, SignalType signalType)
        {
            if (label == "")
            {
                return true;
            }
			
            if (signalType == SignalType.Logic)
            {
                if (usedFromDataLabels.Contains(label))
                {
                    return false;
                }
                if (usedToDataLabels.Contains(label))
                {
                    return false;
                }
            }
            else
            {
                if (usedFromLogicLabels.Contains(label))
                {
                    return false;
                }
                if (usedToLogicLabels.Contains(label))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A "from" label is rejected if any "from" link of either type already uses it, or if a
        /// "to" link of the other type uses it. For example, with A used only as to-logic, a
        /// from-logic A is valid and a from-data A is not.
        /// </summary>
        public bool IsLinkFromLabelValid(string label, SignalType signalType)
        {
            if (label == "")
            {
                return true;
            }
			
            if (signalType == SignalType.Logic)
            {
                if (usedFromLogicLabels.Contains(label))
                {
                    return false;
                }
                if (usedFromDataLabels.Contains(label))
                {
                    return false;
                }
                if (usedToDataLabels.Contains(label))
                {
                    return false;
                }
            }
            else
            {
                if (usedFromDataLabels.Contains(label))
                {
                    return false;
                }
                if (usedFromLogicLabels.Contains(label))
                {
                    return false;
                }
                if (usedToLogicLabels.Contains(label))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Unlike the validity checks, this treats the empty string like any other label; it will
        /// be found only if it was stored, and the Add methods never store it.
        /// </summary>
        public bool IsLinkToLabelUsed(string label, SignalType signalType)
        {
            if (signalType == SignalType.Logic)
            {
                return usedToLogicLabels.Contains(label);
            }
            return usedToDataLabels.Contains(label);
        }

        public bool IsLinkFromLabelUsed(string label, SignalType signalType)
        {
            if (signalType == SignalType.Logic)
            {
                return usedFromLogicLabels.Contains(label);
            }
            return usedFromDataLabels.Contains(label);
        }

        /// <summary>
        /// Plain lists keep labels in insertion order, which the suggestion methods follow; lookups
        /// are linear scans.
        /// </summary>
        private readonly List<string> usedFromDataLabels = new List<string>();
        private readonly List<string> usedFromLogicLabels = new List<string>();
        private readonly List<string> usedToDataLabels = new List<string>();
        private readonly List<string> usedToLogicLabels = new List<string>();
    }

    /// <summary>
    /// A common base that gives every simulation output a display name, fixed at construction.
    /// </summary>
    public class SimulationOutputView
    {
        public SimulationOutputView(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Shows a register as a bool, where non-zero means true. It is refreshed from two sources: the
    /// register's own ValueChange event, which supplies the new value, and the container's
    /// OutputValueChanged event, which makes it re-read the register.
    /// </summary>
    public class SimulationLogicOutputView : SimulationOutputView
    {
        public SimulationLogicOutputView(PlcRegisterEntryWrapper register, PlcContainer container) : base(register.RegisterName)
        {
            this.register = register;
            this.container = container;
            outputValue = ((register.getValue() == 0) ? (false) : (true));
            register.ValueChange += OnRegisterValueChanged;
            container.OutputValueChanged += OnOutputValueChanged;
        }

        public bool Value
        {
            get
            {
                return outputValue;
            }
            // Raises ValueChanged on every write, even when the value is unchanged.
            set
            {
                outputValue = value;
                if (ValueChanged != null)
                {
                    ValueChanged.Invoke(this, outputValue);
                }
            }
        }

        public delegate void ValueChangedEventHandler(SimulationLogicOutputView simulationOutput, bool value);

        public event ValueChangedEventHandler ValueChanged;

        private void OnRegisterValueChanged(PlcRegisterEntryWrapper register, int newValue)
        {
            // For example, 5 and -1 both give true, and only 0 gives false.
            Value = (newValue == 0) ? false : true;
        }

        private void OnOutputValueChanged(PlcContainer sender)
        {
            Value = (register.getValue() == 0) ? false : true;
        }

        private PlcContainer container;
        private bool outputValue;
        private readonly PlcRegisterEntryWrapper register;
    }

    /// <summary>
    /// Shows a register as a scaled number: the raw value divided by 10 to the power Resolution.
    /// For example, a raw 1234 with Resolution 2 gives 12.34. Like the logic view, it updates from
    /// both the register event and the container event.
    /// </summary>
    public class SimulationDataOutputView : SimulationOutputView
    {
        public SimulationDataOutputView(PlcRegisterEntryWrapper register, PlcContainer container) : base(register.RegisterName)
        {
            Register = register;
            this.container = container;
            Resolution = register.Resolution;
            ShowAsPercent = register.ShowAsPercentage;
            ShowAsSpeed = register.ShowAsSpeed;
            // Math.Pow returns a double, so the division is floating point even when the raw value
            // is an integer.
            outputValue = register.getValue() / Math.Pow(10, Resolution);
            register.ValueChange += OnRegisterValueChanged;
            container.OutputValueChanged += OnOutputValueChanged;
        }

        /// <summary>
        /// Copied from the register at construction; a later change only affects conversions made
        /// after it and does not rescale the current Value.
        /// </summary>
        public int Resolution { get; set; }
        public bool ShowAsPercent { get; set; }
        public bool ShowAsSpeed { get; set; }
        public PlcRegisterEntryWrapper Register { get; }

        public double Value
        {
            get
            {
                return outputValue;
            }
            // Like the logic view, this raises ValueChanged on every write without comparing to
            // the old value.
            set
            {
                outputValue = value;
                if (ValueChanged != null)
                {
                    ValueChanged.Invoke(this, outputValue);
                }
            }
        }

        public delegate void ValueChangedEventHandler(SimulationDataOutputView simulationOutput, double value);

        public event ValueChangedEventHandler ValueChanged;

        private void OnRegisterValueChanged(PlcRegisterEntryWrapper register, int newValue)
        {
            Value = newValue / Math.Pow(10, Resolution);
        }

        private void OnOutputValueChanged(PlcContainer sender)
        {
            Value = Register.getValue() / Math.Pow(10, Resolution);
        }

        private PlcContainer container;
        private double outputValue;
    }

    /// <summary>
    /// Shows the first description and value pair from the container's display collection, in the
    /// order the collection enumerates. It refreshes whenever the container raises
    /// DriveDescriptionChanged.
    /// </summary>
    public class SimulationDisplayValueOutputView : SimulationOutputView
    {
        public SimulationDisplayValueOutputView(PlcContainer container) : base(Strings.plcDisplayValueLabel)
        {
            this.container = container;
            var descriptionAndValue = container.DisplayDescriptionAndValue;
            // If the collection is empty, both strings stay at their empty defaults.
            if (descriptionAndValue.Values.Count > 0)
            {
                var values = new List<string>(descriptionAndValue.Values);
                var descriptions = new List<string>(descriptionAndValue.Keys);
                displayValue = values[0];
                displayDescription = descriptions[0];
            }
            container.DriveDescriptionChanged += OnDescriptionChanged;
        }

        public string Value
        {
            get
            {
                return displayValue;
            }
            // The event is raised only when the text actually changes, unlike the logic and data
            // views.
            set
            {
                if (value != displayValue)
                {
                    displayValue = value;
                    if (ValueChanged != null)
                    {
                        ValueChanged.Invoke(this, displayValue);
                    }
                }
            }
        }

        public string Description
        {
            get
            {
                return displayDescription;
            }
            set
            {
                if (value != displayDescription)
                {
                    displayDescription = value;
                    if (DescriptionChanged != null)
                    {
                        DescriptionChanged.Invoke(this, displayDescription);
                    }
                }
            }
        }

        public delegate void ValueChangedEventHandler(SimulationDisplayValueOutputView simulationOutput, string value);

        public delegate void DescriptionChangedEventHandler(SimulationDisplayValueOutputView simulationOutput,string description);

        public event ValueChangedEventHandler ValueChanged;
        public event DescriptionChangedEventHandler DescriptionChanged;

        /// <summary>
        /// An empty collection leaves the previous description and value in place. The value is set
        /// before the description, so ValueChanged fires before DescriptionChanged.
        /// </summary>
        private void OnDescriptionChanged(PlcContainer sender)
        {
            var descriptionsAndValues = container.DisplayDescriptionAndValue;

            if (descriptionsAndValues.Values.Count > 0)
            {
                var values = new List<string>(descriptionsAndValues.Values);
                var descriptions = new List<string>(descriptionsAndValues.Keys);
                Value = values[0];
                Description = descriptions[0];
            }
        }

        private readonly PlcContainer container;
        private string displayDescription  = "";
        private string displayValue = "";
    }

    /// <summary>
    /// Shows one named parameter block value from the container and lets it be edited as text.
    /// Every read goes back to the container, and the container's WriteParamValueChanged event
    /// pushes new values through the same setter.
    /// </summary>
    public class SimulationWriteParameterBlockValueView : SimulationOutputView
    {
        public SimulationWriteParameterBlockValueView(string name, PlcContainer container) : base(name)
        {
            this.name = name;
            this.container = container;
            container.WriteParamValueChanged += OnParamValueChanged;
        }

        public string Value
        {
            get
            {
                return container.GetParameterBlockValue(name).ToString();
            }
            // Only text that converts to a 16-bit signed integer (-32768 through 32767) is
            // written; anything else, such as "40000", throws. Listeners receive the original
            // string, not a reformatted number.
            set
            {
                if (!IsValueValid(value))
                {
                    throw new ApplicationException("Invalid value");
                }
                var newValue = Convert.ToInt16(value);
                container.SetParameterBlockValue(name, newValue);
                if (ValueChanged != null)
                {
                    ValueChanged.Invoke(this, value);
                }
            }
        }

        public delegate void ValueChangedEventHandler(SimulationWriteParameterBlockValueView writeParamOutput, string value);

        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Uses the same Convert.ToInt16 conversion as the setter, so the check and the write
        /// accept exactly the same strings.
        /// </summary>
        public bool IsValueValid(string value)
        {
            try
            {
                Convert.ToInt16(value);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the container for this name's value in the changed block; an empty string is taken
        /// to mean the block has no value for this view, and it is skipped. Anything else goes
        /// through the Value setter, which validates it, writes it back to the container and raises
        /// ValueChanged.
        /// </summary>
        private void OnParamValueChanged(PlcContainer sender, PlcContainerFunctionBlock block)
        {
            var stringValue = container.WriteParamValue(name, block);
            if (stringValue != "")
            {
                Value = stringValue;
            }
        }

        private readonly PlcContainer container;
        private readonly string name;
    }
}
