/*
 * Backs an edit dialog for a Modbus read property. InitiateChanges copies the slave address,
 * register start, register length and memory start from the instantiation into local fields, the
 * dialog edits them, and ApplyChanges writes them back and raises NotifyValueChanged. Poll number
 * and limits are not staged: they read and write the instantiation directly, so changes take
 * effect at once. String setters convert with the current culture and throw ApplicationException
 * for non-integers or out-of-range values.
 */
using System;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System.Globalization;
using Elrivia.OptiToolsStudio;
using System.Windows;

namespace Elrivia.Plc
{
    public class ReadModbusPropertyView : PropertyView
    {
        /// <summary>
        /// These staged copies are valid only after InitiateChanges and reach the instantiation
        /// only through ApplyChanges.
        /// </summary>
        int pollRegisterLength;
        int pollRegisterStartAddress, pollSlaveAddress;
        readonly ReadModbusPropertyInstantiation property;

        /// <summary>
        /// Staged like the fields above; it stays 1 until InitiateChanges replaces it.
        /// </summary>
        public int PollMemoryStartAdr {get; set;} = 1;

        public ReadModbusPropertyView(ReadModbusPropertyInstantiation property)
            : base(property)
        {
            this.property = property;
        }

        public int CurrentPollNumber {
            get { return property.CurrentPollCount;}
            set {property.CurrentPollCount=value;}
        }
        public int MaxPollNumber
        {
            get {return property.MaxPollCount;}
            set {property.MaxPollCount = value;}
        }

        public int MaxRegisterLength
        {
            get {return property.MaxRegisterLength;}
            set { property.MaxRegisterLength = value; }
        }

        public int MaxSlaveAddress
        {
            set { property.MaxSlaveAddress = value; }
            get {return property.MaxSlaveAddress;}
        }

        public int MaxRegisterStartAddress
        {
            set { property.MaxRegisterStartAddress = value; }
            get { return property.MaxRegisterStartAddress;}
        }

        public String SlaveAddress { 
            get
            {
                return pollSlaveAddress.ToString();
            } 
            set 
            {
                // The accepted range is 1 to MaxSlaveAddress. With a limit of 255, "0" or "300"
                // throws and the staged value is left unchanged.
                int modbusSlaveAddress = ConvertToINT(value);
                if (modbusSlaveAddress < 1 || modbusSlaveAddress > MaxSlaveAddress)
                {
                    throw new ApplicationException("Row out of range");
                }
                pollSlaveAddress = modbusSlaveAddress;
            }
        }

        public String RegisterStartAddress {
            get
            {
                return pollRegisterStartAddress.ToString() ;
            }
            set {

                int modbusStartAddress = ConvertToINT(value);
                // The same 1-to-limit check as the slave address, against MaxRegisterStartAddress.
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
                // Unlike the string setters, an out-of-range length is ignored silently.
                if (value > 0 && value <= MaxRegisterLength)
                {
                    pollRegisterLength = value;
                }
            }
        }

        public override Int32 MaxStringLength
        {
            get { return 255;}
        }

        /// <summary>
        /// Must run before the dialog reads values; otherwise the getters return 0 and
        /// PollMemoryStartAdr returns 1.
        /// </summary>
        public void InitiateChanges()
        {
            this.pollSlaveAddress = property.SlaveAddress;
            this.pollRegisterLength = property.RegisterLengths;
            this.pollRegisterStartAddress = property.RegisterStartAddress;
            PollMemoryStartAdr = property.PollMemoryStartAdr;
        }

        /// <summary>
        /// The instantiation's address setters skip values outside their limits, so a staged 0
        /// leaves the stored address as it was. NotifyValueChanged is raised in every case.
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
        /// Any conversion failure, such as "12a" or a value beyond Int32, becomes
        /// ApplicationException. A null string converts to 0, which the address setters then
        /// reject.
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
        /// Only checks that the text parses as an integer. The range is checked later by the
        /// setters, so "0" passes here.
        /// </summary>
        public override bool IsValueValid(string valueString, out string errorMsg)
        {
            try
            {
                CultureInfo currCult = CultureInfo.CurrentCulture;
                Convert.ToInt32(valueString, currCult);
                errorMsg = "";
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
