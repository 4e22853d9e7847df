/*
 * Defines the input controls of the PLC simulation panel, each carrying a display name from the
 * shared base class. Logic and data inputs wrap a register entry and convert between its integer
 * value and a bool or a scaled double. The other views read and write button states, user
 * parameter memory, parameter blocks and the trip code through the PlcContainer. The text-based
 * views report validation through an error index: 0 for valid, 1 for unparsable, and 2 for out of
 * range, with the allowed range filled in.
 */
namespace Elrivia.Plc
{
    using System;
    using DriveSupport;
    using Elrivia.OptiToolsStudio.Resources.StringResources;

    public class SimulationInputView
    {
        public SimulationInputView(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    public class SimulationLogicInputView : SimulationInputView
    {
        private readonly PlcRegisterEntryWrapper register;

        public SimulationLogicInputView(PlcRegisterEntryWrapper register) : base(register.RegisterName)
        {
            this.register = register;
            // Any non-zero register value counts as true. The result is cached here, and Value
            // returns this copy afterwards.
            this.inputValue = register.getValue() == 0 ? false : true;
        }

        public bool Value {
            get {
                return this.inputValue;
            }
            set {
                // The register is written only when the value actually changes, as 1 for true and
                // 0 for false.
                if (value != this.inputValue)
                {
                    this.inputValue = value;
                    this.register.setValue(this.inputValue ? 1 : 0);
                }
            }
        }

        private bool inputValue;
    }

    public class SimulationDataInputView : SimulationInputView
    {
        private readonly PlcRegisterEntryWrapper register;

        public SimulationDataInputView(PlcRegisterEntryWrapper register) : base(register.RegisterName)
        {
            this.register = register;
            // The register holds the value times 10^Resolution, so register 1235 with Resolution 2
            // reads as 12.35.
            this.inputValue = register.getValue() / Math.Pow(10, register.Resolution);
        }

        public double Value {
            get {
                return this.inputValue;
            }
            set {
                if (value != this.inputValue)
                {
                    this.inputValue = value;
                    // Rounded to the nearest register step: with Resolution 2, 12.349 becomes
                    // register 1235 and 0.29 (28.999... once scaled) becomes 29.
                    this.register.setValue((int)Math.Round(this.inputValue * Math.Pow(10, this.register.Resolution)));
                }
            }
        }

        /// <summary>
        /// Returned as the register wrapper gives them, without the Resolution scaling that Value
        /// applies.
        /// </summary>
        public double MinimumValue {
            get {
                return this.register.RegisterMinimum;
            }
        }

        public double MaximumValue {
            get {
                return this.register.RegisterMaximum;
            }
        }

        public int DecimalPlaces {
            get {
                return this.register.Resolution;
            }
        }

        public bool ShowAsSpeed {
            get {
                return this.register.ShowAsSpeed;
            }
        }

        private double inputValue;
    }

    public class SimulationButtonStatusView : SimulationInputView
    {
        private readonly PlcContainer container;
        private readonly string identifier;
        private bool state;

        public SimulationButtonStatusView(string identifier, PlcContainer container) : base(string.Format(Strings.plcSimInputButton, identifier))
        {
            this.identifier = identifier;
            this.container = container;
            // When the container has no stored status for this identifier, the state stays false
            // and the container is not told. Otherwise the stored state is written back through
            // the State setter.
            if (container.RegisterButtonStatus.ContainsKey(identifier))
            {
                this.State = container.RegisterButtonStatus[identifier];
            }
        }

        public bool State {
            get {
                return this.state;
            }
            // Every assignment is forwarded to the container, even when the state is unchanged.
            set {
                this.state = value;
                this.container.SetButtonStatus(this.identifier, this.state);
            }
        }
    }

    public class SimulationReadBlockValueView : SimulationInputView
    {
        public SimulationReadBlockValueView(string name, PlcContainer container) : base(name)
        {
            this.name = name;
            this.container = container;
            // The seeding goes through the Value setter, so a stored value that fails validation
            // leaves the container unchanged.
            if (container.RegisterReadMemory.ContainsKey(name))
            {
                this.Value = container.RegisterReadMemory[name].ToString();
            }
        }

        /// <summary>
        /// errorIndex starts at 0 and range at two zeros, and both are assigned on every path.
        /// </summary>
        public bool IsValueValid(string value, out int errorIndex, out double[] range)
        {
            errorIndex = 0;
            range = new double[2];
            try
            {
                // Parsing uses the current culture. A parse failure, or any exception from the
                // container lookup below, gives errorIndex 1.
                decimal number = Convert.ToDecimal(value);
                bool signed = false;
                int decimalPlaces = this.container.GetDecimalValueAndSignFlagFromReadUserParamBlock(this.name, ref signed);
                // The limits are the 16-bit integer range divided by 10^decimalPlaces. Signed with
                // 1 decimal place gives -3276.8 to 3276.7, and unsigned with 2 gives 0 to 655.35.
                double maxValue = signed ? 32767.0 / Math.Pow(10, (double)decimalPlaces) : (65535.0 / Math.Pow(10, (double)decimalPlaces));
                double minValue = signed ? -32768.0 / Math.Pow(10, (double)decimalPlaces) : 0.0;
                // The range array is filled only for out-of-range results; otherwise both entries
                // stay 0.
                if (number > (decimal)maxValue)
                {
                    range[0] = minValue;
                    range[1] = maxValue;
                    errorIndex = 2;
                    return false;
                }
                if (number < (decimal)minValue)
                {
                    range[0] = minValue;
                    range[1] = maxValue;
                    errorIndex = 2;
                    return false;
                }
            }
            catch (Exception)
            {
                errorIndex = 1;
                return false;
            }
            return true;
        }

        public string Value
        {
            get
            {
                // Read from the container on each access rather than cached, so changes made
                // elsewhere show up on the next read.
                return this.container.GetValueFromReadUserParamBlock(this.name);
            }
            set
            {
                int errorIndex = 0;
                double[] range = new double[2];
                // Invalid text is ignored without an error, and the container's value stays as it
                // was.
                if (!this.IsValueValid(value, out errorIndex, out range))
                {
                    return;
                }
                try
                {
                    decimal newValue = System.Convert.ToDecimal(value);
                    this.container.SetValueForReadUserParamBlock(this.name, newValue);
                }
                catch
                {
                    // If the conversion throws here, zero is stored instead of the text.
                    this.container.SetValueForReadUserParamBlock(this.name, new decimal());
                }
            }
        }

        private readonly PlcContainer container;
        private readonly string name;
    }

    public class SimulationReadParameterBlockValueView : SimulationInputView
    {
        public SimulationReadParameterBlockValueView(string name, PlcContainer container) : base(name)
        {
            this.name = name;
            this.container = container;
            if (container.RegisterReadParameter.ContainsKey(name))
            {
                this.Value = container.RegisterReadParameter[name].ToString();
            }
        }

        public bool IsValueValid(string value, out int errorIndex, out int[] range)
        {
            errorIndex = 0;
            range = new int[2];
            try
            {
                // Text that is not an integer, or that lies beyond the Int32 range, fails here and
                // gives errorIndex 1.
                int number = Convert.ToInt32(value);
                // Accepted values span -32768 to 65535, covering both the signed and the unsigned
                // 16-bit ranges.
                if (number > 65535)
                {
                    range[0] = -32768;
                    range[1] = 65535;
                    errorIndex = 2;
                    return false;
                }
                if (number < -32768)
                {
                    range[0] = -32768;
                    range[1] = 65535;
                    errorIndex = 2;
                    return false;
                }
            }
            catch (Exception)
            {
                errorIndex = 1;
                return false;
            }
            return true;
        }

        public string Value
        {
            get
            {
                return this.container.GetParameterBlockValue(this.name).ToString();
            }
            set
            {
                int errorIndex = 0;
                int[] range = new int[2];
                if (!this.IsValueValid(value, out errorIndex, out range))
                {
                    // As with the memory block view, invalid text is dropped silently.
                    return;
                }
                this.container.SetParameterBlockValue(this.name, Convert.ToInt32(value));
            }
        }

        private readonly PlcContainer container;
        private readonly string name;
    }

    public class SimulationTripCodeView : SimulationInputView
    {
        public SimulationTripCodeView(string name, PlcContainer container) : base(name)
        {
            this.name = name;
            this.container = container;
            // The stored trip code is pushed through the Value setter, so a code outside 0 to 99
            // makes the constructor throw.
            this.Value = container.RegisterTripCode.ToString();
        }

        public bool IsValueValid(string value, out int errorIndex, out int[] range)
        {
            errorIndex = 0;
            range = new int[2];
            try
            {
                int number = Convert.ToInt32(value);
                // Valid codes are 0 to 99 inclusive.
                if (number >= 100)
                {
                    range[0] = 0;
                    range[1] = 99;
                    errorIndex = 2;
                    return false;
                }
                if (number < 0)
                {
                    range[0] = 0;
                    range[1] = 99;
                    errorIndex = 2;
                    return false;
                }
            }
            catch (Exception)
            {
                errorIndex = 1;
                return false;
            }
            return true;
        }

        public string Value
        {
            get
            {
                return this.container.GetTripCodeBlockValue().ToString();
            }
            set
            {
                int errorIndex = 0;
                int[] range = new int[2];
                if (!this.IsValueValid(value, out errorIndex, out range))
                {
                    // Unlike the block views, this setter throws on invalid text.
                    throw new ApplicationException("Invalid value");
                }
                // The range check above ensures that the value fits in a short.
                short tripCode = Convert.ToInt16(value);
                this.container.SetTripCodeBlockValue((int)tripCode);
            }
        }

        private readonly PlcContainer container;
        private string name;
    }
}
