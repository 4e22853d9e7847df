/*
 * Holds the per-instance settings of one Modbus write poll: slave address, register start,
 * register length, memory start and poll index, plus the limits checked by the address setters.
 * They are copied from a WriteModbusProperty at construction and edited through
 * WriteModbusPropertyView. They can be saved and restored as one comma-separated string through
 * ListAsString.
 */
using System;

namespace Elrivia.Plc
{
    public class WriteModbusPropertyInstantiation : PropertyInstantiation
    {
        public WriteModbusPropertyInstantiation(WriteModbusProperty property)
            : base(property)
        {
            this.Property = property;
            // Poll fields are assigned directly, so the property's values are taken even if they
            // lie outside the limits.
            this.pollSlaveAddress = property.PollSlaveAddress;
            this.pollRegisterStartAddress = property.PollRegisterStartAddress;
            this.RegisterLengths = property.PollRegisterLength;
            this.CurrentPollCount = property.CurrentPollIndex;
            this.MaxPollCount = property.MaxPollCount;
            this.MaxSlaveAddress = property.MaxSlaveAddress;
            this.MaxRegisterStartAddress = property.MaxRegisterStartAddress;
            this.MaxRegisterLength = property.MaxRegisterLength;
            this.PollMemoryStartAdr = property.PollMemoryStartAdr;

        }

        public WriteModbusProperty Property { get; }

        /// <summary>
        /// These initial values are overwritten by the constructor with the property's values,
        /// which are 0 when never set.
        /// </summary>
        public int MaxPollCount { set; get; } = 8;
        public int MaxRegisterLength { set; get; } = 8;
        public int CurrentPollCount { set; get; } = 1;
        public int PollMemoryStartAdr { set; get; }
        public int MaxSlaveAddress { set; get; } = 255;

        public int MaxRegisterStartAddress { set; get; } = 65535;

        private int pollRegisterStartAddress = 0;
        private int pollSlaveAddress = 0;
        public int SlaveAddress
        {
            get
            {
                return pollSlaveAddress;
            }
            set
            {
                // Out-of-range values are ignored and the previous address is kept. With
                // MaxSlaveAddress 255, 256 is dropped and 17 is stored.
                if (value > 0 && value <= MaxSlaveAddress)
                {
                    pollSlaveAddress = value;
                }
            }
        }
        public int RegisterStartAddress
        {
            get
            {
                return pollRegisterStartAddress;
            }
            set
            {
                // Same rule as SlaveAddress: only 1 to MaxRegisterStartAddress is stored.
                if (value > 0 && value <= MaxRegisterStartAddress)
                {
                    pollRegisterStartAddress = value;
                }
            }
        }

        public Int32 RegisterLengths { get; set; }

        public String ListAsString
        {
            get
            {
                // Fields are joined in the order length, memory start, poll count, slave, register
                // start; for example "2,3,3,5,40".
                return RegisterLengths.ToString() + "," + PollMemoryStartAdr + "," + CurrentPollCount + "," + pollSlaveAddress + "," + pollRegisterStartAddress;
            }
            set
            {
                try
                {
                    // A string with fewer than five parts, or a non-numeric part, throws
                    // ApplicationException, and parts parsed before the failure keep their new
                    // values. Extra parts are ignored, and the addresses skip the range checks.
                    String[] split = value.Split(',');
                    RegisterLengths = Convert.ToInt32(split[0]);
                    PollMemoryStartAdr = Convert.ToInt32(split[1]);
                    CurrentPollCount = Convert.ToInt32(split[2]);
                    pollSlaveAddress = Convert.ToInt32(split[3]);
                    pollRegisterStartAddress = Convert.ToInt32(split[4]);
                }
                catch (Exception)
                {
                    throw new ApplicationException("Invalid table string");
                }
            }
        }
    }
}
