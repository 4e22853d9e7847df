// Stand-in for the maker's drive-communication library (not available): a drive register that a
// PLC input or output block reads or writes (or the fixed value of a constant block), kept in the
// memory of the simulated drive.
namespace DriveSupport
{
    public delegate void PlcRegisterValueChangeEventHandler(PlcRegisterEntryWrapper register, int value);

    public class PlcRegisterEntryWrapper
    {
        private int value;
        private readonly int decimals;

        /// <summary>No register: the block has no source chosen yet.</summary>
        public PlcRegisterEntryWrapper()
        {
            RegisterName = "";
            RegisterTooltip = "";
            IsEmpty = true;
        }

        /// <summary>The fixed value of a constant block, with its number of decimals.</summary>
        public PlcRegisterEntryWrapper(int value, short decimals)
        {
            RegisterName = "";
            RegisterTooltip = "";
            this.value = value;
            this.decimals = decimals;
        }

        internal PlcRegisterEntryWrapper(plcRegister register)
        {
            RegisterName = register.name;
            RegisterTooltip = register.tooltip;
            isData = register.data;
            isReadable = register.readable;
            isWriteable = register.writeable;
            Resolution = register.resolution;
            decimals = register.resolution;
            RegisterMinimum = register.minimum;
            RegisterMaximum = register.maximum;
            ShowAsPercentage = register.percentage;
            ShowAsSpeed = register.speed;
        }

        public event PlcRegisterValueChangeEventHandler ValueChange;

        /// <summary>Raised to the owning container on every write, so a running simulation scans again.</summary>
        internal event PlcRegisterValueChangeEventHandler Written;

        internal bool IsEmpty { get; }

        public string RegisterName { get; }

        public string RegisterTooltip { get; }

        public bool isData { get; }

        public bool isReadable { get; }

        public bool isWriteable { get; }

        /// <summary>Number of decimals of the raw value.</summary>
        public int Resolution { get; }

        public double RegisterMinimum { get; }

        public double RegisterMaximum { get; }

        public bool ShowAsPercentage { get; }

        public bool ShowAsSpeed { get; }

        public int getDecimalValue()
        {
            return decimals;
        }

        public int getValue()
        {
            return value;
        }

        public void setValue(int newValue)
        {
            if (newValue != value)
            {
                value = newValue;
                ValueChange?.Invoke(this, value);
            }
            Written?.Invoke(this, value);
        }
    }
}
