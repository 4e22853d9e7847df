/*
 * Per-instance state of a real-valued property: a double value and a count of decimal places, both
 * starting from the property's defaults, with a change to either raising ValueChanged.
 */
namespace Elrivia.Plc
{
    using System;

	public class RealPropertyInstantiation : PropertyInstantiation
    {
        private int decimalPlaces;
        private bool hexValue;
		private double propertyValue;

		public RealPropertyInstantiation(RealProperty property) : base(property)
		{
			Property = property;
            Value = property.DefaultValue;
            DecimalPlaces = property.DefaultDecimalPlaces;
		}

		/// <summary>
		/// Hides the base Property with the typed RealProperty; the constructor sets both to the
		/// same object.
		/// </summary>
		public new RealProperty Property { get; }

		public double Value
		{
			get
			{
				return propertyValue;
			}
			set
			{
				// NaN never equals itself, so setting NaN notifies every time.
				if (value != propertyValue)
				{
					propertyValue = value;
					NotifyValueChanged();
				}
			}
		}

        public bool HexValue
        {
            get
            {
                return hexValue;
            }
            // Stored without raising ValueChanged, unlike Value and DecimalPlaces.
            set
            {
                if (value != hexValue)
                {
                    hexValue = value;
                }
            }
        }

        public int DecimalPlaces
        {
            get
            {
                return decimalPlaces;
            }
            set
            {
                if (value != decimalPlaces)
                {
                    // Allowed range is 0 to MaxDecimalPlaces inclusive, checked only for a
                    // different value; on failure nothing is changed.
                    if ((value < 0) || (value > MaxDecimalPlaces))
                    {
                        throw new ApplicationException("Invalid number of decimal places");
                    }

                    decimalPlaces = value;
                    NotifyValueChanged();
                }
            }
        }

        public int MaxDecimalPlaces
        {
            get
            {
                return Property.MaxDecimalPlaces;
            }
        }
    }
}
