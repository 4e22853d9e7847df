/*
 * Holds the per-instance settings of one Modbus read poll: slave address, register start, register
 * length, memory start and poll index, plus the limits the address setters check against. The
 * values are copied from a ReadModbusProperty at construction and edited through
 * ReadModbusPropertyView. They can be saved and restored together as one comma-separated string
 * through ListAsString.
 */
using System;

namespace Elrivia.Plc
{
    public class ReadModbusPropertyInstantiation : PropertyInstantiation
    {
        public ReadModbusPropertyInstantiation(ReadModbusProperty property)
            : base(property)
        {
            this.Property = property;
            // The poll fields are assigned directly, bypassing the range checks in SlaveAddress
            // and RegisterStartAddress.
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

        public ReadModbusProperty Property { get; }

        /// <summary>
        /// The constructor overwrites these initial values with the property's, which are 0 when
        /// never set. With MaxSlaveAddress 0, every slave address is then rejected.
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
                // Out-of-range values are dropped without error and the old address is kept. With
                // a limit of 255, 0 and 256 are ignored while 17 is stored.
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
                // start; for example "4,1,2,17,100".
                return RegisterLengths.ToString() + "," + PollMemoryStartAdr + "," + CurrentPollCount + "," + pollSlaveAddress + "," + pollRegisterStartAddress;
            }
            set
            {
                try
                {
                    // Parts beyond the fifth are ignored. A missing or non-numeric part throws
                    // ApplicationException, and values parsed before it keep their new values.
                    // Slave and start addresses go straight to the fields, without range checks.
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
