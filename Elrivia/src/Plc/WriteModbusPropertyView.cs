/*
 * Backs the WriteModbusDialog with staged editing of a Modbus write property. InitiateChanges
 * copies the slave address, register start, register length and memory start from the
 * instantiation into local fields. The dialog then edits them, and ApplyChanges pushes them back
 * and raises NotifyValueChanged. Poll number and the limits bypass staging and read and write the
 * instantiation directly. String setters convert with the current culture and throw
 * ApplicationException on non-integer or out-of-range input.
 */
using System;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System.Windows;
using System.Globalization;
using Elrivia.OptiToolsStudio;

namespace Elrivia.Plc
{
    public class WriteModbusPropertyView : PropertyView
    {
        /// <summary>
        /// These local copies are meaningful only after InitiateChanges and are committed only by
        /// ApplyChanges.
        /// </summary>
        int pollRegisterLength;
        int pollRegisterStartAddress, pollSlaveAddress;
        readonly WriteModbusPropertyInstantiation property;

        /// <summary>
        /// Staged with the fields above; it is 1 until InitiateChanges replaces it.
        /// </summary>
        public int PollMemoryStartAdr { get; set; } = 1;

        public WriteModbusPropertyView(WriteModbusPropertyInstantiation property)
            : base(property)
        {
            this.property = property;
        }

        public int CurrentPollNumber
        {
            get { return property.CurrentPollCount; }
            set { property.CurrentPollCount = value; }
        }
        public int MaxPollNumber
        {
            get { return property.MaxPollCount; }
            set { property.MaxPollCount = value; }
        }

        public int MaxRegisterLength
        {
            get { return property.MaxRegisterLength; }
            set { property.MaxRegisterLength = value; }
        }

        public int MaxSlaveAddress
        {
            set { property.MaxSlaveAddress = value; }
            get { return property.MaxSlaveAddress; }
        }

        public int MaxRegisterStartAddress
        {
            set { property.MaxRegisterStartAddress = value; }
            get { return property.MaxRegisterStartAddress; }
        }

        public String SlaveAddress
        {
            get
            {
                return pollSlaveAddress.ToString();
            }
            set
            {
                // The value must be 1 to MaxSlaveAddress. For a limit of 255, "0" or "256" throws,
                // and the staged address keeps its old value.
                int modbusSlaveAddress = ConvertToINT(value);
                if (modbusSlaveAddress < 1 || modbusSlaveAddress > MaxSlaveAddress)
                {
                    throw new ApplicationException("Row out of range");
                }
                pollSlaveAddress = modbusSlaveAddress;
            }
        }

        public String RegisterStartAddress
        {
            get
            {
                return pollRegisterStartAddress.ToString();
            }
            set
            {

                // The same 1-to-limit check, against MaxRegisterStartAddress.
                int modbusStartAddress = ConvertToINT(value);
                if (modbusStartAddress < 1 || modbusStartAddress > MaxRegisterStartAddress)
                {
                    throw new ApplicationException("Row out of range");
                }
                pollRegisterStartAddress = modbusStartAddress;
            }

        }

        public Int32 RegisterLength
        {
            get { return pollRegisterLength; }
            set
            {
                // Lengths outside 1 to MaxRegisterLength are dropped silently rather than
                // throwing.
                if (value > 0 && value <= MaxRegisterLength)
                {
                    pollRegisterLength = value;
                }
            }
        }

        public override Int32 MaxStringLength
        {
            get { return 255; }
        }

        /// <summary>
        /// Must run before the dialog reads the values; without it the getters show 0.
        /// </summary>
        public void InitiateChanges()
        {
            this.pollSlaveAddress = property.SlaveAddress;
            this.pollRegisterLength = property.RegisterLengths;
            this.pollRegisterStartAddress = property.RegisterStartAddress;
            PollMemoryStartAdr = property.PollMemoryStartAdr;
        }

        /// <summary>
        /// The instantiation's address setters discard values outside their limits, so a staged 0
        /// keeps the old address. NotifyValueChanged is raised regardless.
        /// </summary>
        public void ApplyChanges()
        {
            property.PollMemoryStartAdr = this.PollMemoryStartAdr;
            property.SlaveAddress = pollSlaveAddress;
            property.RegisterStartAddress = pollRegisterStartAddress;
            property.RegisterLengths = this.pollRegisterLength;

            NotifyValueChanged();
        }

        /// <summary>
        /// Wraps every conversion failure, for example "abc" or a number beyond Int32, in
        /// ApplicationException. A null string converts to 0, which the address setters reject.
        /// </summary>
        public int ConvertToINT(string valueString)
        {
            int integer = 0;

            try
            {
                CultureInfo currCult = CultureInfo.CurrentCulture;
                integer = Convert.ToInt32(valueString, currCult);
            }
            catch
            {
                throw new ApplicationException("Not a valid integer");
            }
            return integer;
        }

        /// <summary>
        /// Only checks that the text parses as an integer, so "0" is valid here and is rejected
        /// later by the setters.
        /// </summary>
        public override bool IsValueValid(string valueString, out string errorMsg)
        {
            try
            {
                errorMsg = "";
                CultureInfo currCult = CultureInfo.CurrentCulture;
                Convert.ToInt32(valueString, currCult);
                return true;
            }
            catch
            {
                errorMsg = Strings.incorrectValueError;
                return false;
            }
        }
    }
}
