/*
 * Adapts a real-valued property instantiation for editing as text. Input is parsed in the current
 * culture and checked against the property's lower and upper limits. Only then is it stored as a
 * double, after which listeners are notified through the base class.
 */
namespace Elrivia.Plc
{
    using Elrivia.OptiToolsStudio.Resources.StringResources;
    using System;
    using System.Globalization;

    public class RealPropertyView : PropertyView
    {
        public RealPropertyView(RealPropertyInstantiation property) : base(property)
        {
            this.property = property;
        }

        /// <summary>
        /// Setting this writes through to the instantiation and raises the same value-changed
        /// notification that a value change does.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return this.property.DecimalPlaces;
            }
            set
            {
                this.property.DecimalPlaces = value;
                this.NotifyValueChanged();
            }
        }

        public override bool HexValue
        {
            get
            {
                return this.property.HexValue;
            }
            set
            {
                this.property.HexValue = value;
            }
        }

        public override bool IsValueValid(string valueString, out string errorMsg)
        {
            try
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                double number = Convert.ToDouble(valueString, (IFormatProvider)culture);
                // The limits are stored scaled by 10^DecimalPlace, so the parsed number is scaled
                // the same way before comparing. With DecimalPlace 2 and MinRange 150, input 1.2
                // becomes 120 and fails, and the message shows 150 / 100 = 1.5.
                if (this.property.Property.HasMinRange && number * Math.Pow(10, this.property.Property.DecimalPlace) < this.property.Property.MinRange)
                {
                    errorMsg = string.Format(Strings.plcPropertyOverLowerLimit, (object)this.property.Property.Description, (object)(this.property.Property.MinRange / Math.Pow(10, this.property.Property.DecimalPlace)));
                    return false;
                }
                // The upper limit is checked only after the lower one passes, so at most one
                // message is produced.
                if (this.property.Property.HasMaxRange && number * Math.Pow(10, this.property.Property.DecimalPlace) > this.property.Property.MaxRange)
                {
                    errorMsg = string.Format(Strings.plcPropertyOverUpperLimit, (object)this.property.Property.Description, (object)(this.property.Property.MaxRange / Math.Pow(10, this.property.Property.DecimalPlace)));
                    return false;
                }
                errorMsg = "";
                return true;
            }
            catch (FormatException)
            {
                // Text that is not a number in the current culture's format is reported with a
                // generic error message instead of an exception.
                errorMsg = Strings.incorrectValueError;
                return false;
            }
        }

        public int MaxDecimalPlaces
        {
            get
            {
                return this.property.MaxDecimalPlaces;
            }
        }

        public override int MaxStringLength
        {
            get
            {
                return 255;
            }
        }

        public override string Value
        {
            get
            {
                return this.property.Value.ToString();
            }
            set
            {
                string errorMsg;
                if (!this.IsValueValid(value, out errorMsg))
                {
                    // Invalid text throws before anything is stored or any listener is notified.
                    throw new ApplicationException("Value is not valid");
                }
                this.property.Value = System.Convert.ToDouble(value);
                this.NotifyValueChanged();
            }
        }

        private const int MaxValueDigits = 4;

        private readonly RealPropertyInstantiation property;
    }
}
