// Stand-in for the maker's drive-communication library (not available): one block of the PLC
// program held by a PlcContainer, with its links and, while simulated, its pin values.
namespace DriveSupport
{
    public delegate void PlcBlockPinValueChangeEventHandler(PlcContainerFunctionBlock block, string pinName, int value);

    public class PlcContainerFunctionBlock
    {
        internal PlcContainerFunctionBlock(PlcEntryWrapper wrapper)
        {
            Wrapper = wrapper;
            Inputs = new int[wrapper.ValidInputPins.Count];
            Sources = new PlcContainerFunctionBlock[Inputs.Length];
            SourcePins = new int[Inputs.Length];
            Outputs = new int[wrapper.ValidOutputPins.Count];
            OutputUsed = new bool[Outputs.Length];
        }

        public event PlcBlockPinValueChangeEventHandler OutputPinValueChange;

        public PlcEntryWrapper Wrapper { get; }

        internal int[] Inputs { get; }

        /// <summary>The block and output pin each input is linked to (null: not linked).</summary>
        internal PlcContainerFunctionBlock[] Sources { get; }

        internal int[] SourcePins { get; }

        internal int[] Outputs { get; }

        /// <summary>Output pins that are linked or marked as meant to stay unconnected.</summary>
        internal bool[] OutputUsed { get; }

        /// <summary>Sets an output pin; returns whether its value changed.</summary>
        internal bool SetOutput(int index, int value)
        {
            if (Outputs[index] == value)
                return false;
            Outputs[index] = value;
            OutputPinValueChange?.Invoke(this, Wrapper.ValidOutputPins[index].label, value);
            return true;
        }
    }
}
