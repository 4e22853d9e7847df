/*
 * Holds the configured limits and initial poll settings for a Modbus write property.
 * WriteModbusPropertyInstantiation copies every one of these values when it is constructed, and
 * any value never set stays 0.
 */
using System;

namespace Elrivia.Plc
{
    public class WriteModbusProperty : Property
    {
        public WriteModbusProperty(String name)
            : base(name)
        {
        }

        public int MaxSlaveAddress { set; get; }

        public int MaxRegisterStartAddress { set; get; }

        public int MaxRegisterLength { set; get; }

        public int MaxPollCount { set; get; }

        public int CurrentPollIndex { set; get; }

        public int PollMemoryStartAdr { set; get; }

        public int PollSlaveAddress { set; get; }

        public int PollRegisterStartAddress { set; get; }

        public int PollRegisterLength { set; get; }

    }
}
