// Stand-in for the maker's drive-communication library (not available): the table and Modbus
// settings a PLC function block is given when it is added to a program.
namespace DriveSupport
{
    public class PlcFunctionBlockLoopUp
    {
        public int Index { get; set; }
        public int Value { get; set; }
    }

    public class PlcFunctionBlockInterpolation
    {
        public int Index { get; set; }
        public int Value { get; set; }
    }

    public class PlcFunctionBlockReadModbus
    {
        public int MemoryStartAdr { get; set; }
        public int SlaveAdr { get; set; }
        public int RegisterAdr { get; set; }
        public int PollLength { get; set; }
        public int PollsNum { get; set; }
    }

    public class PlcFunctionBlockWriteModbus
    {
        public int MemoryStartAdr { get; set; }
        public int SlaveAdr { get; set; }
        public int RegisterAdr { get; set; }
        public int PollLength { get; set; }
        public int PollsNum { get; set; }
    }
}
