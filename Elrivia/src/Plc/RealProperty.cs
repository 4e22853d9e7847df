/*
 * Describes a numeric property with a default value, optional minimum and maximum limits, and
 * decimal-place settings. The constructor starts it with no range limits and zero decimal places.
 */
namespace Elrivia.Plc
{
    public class RealProperty : Property
    {
        public RealProperty(string name, int defaultValue)
            : base (name)
        {
            // The int argument is widened into the double DefaultValue.
            DefaultValue = defaultValue;
            HasMaxRange = false;
            HasMinRange = false;
            DefaultDecimalPlaces = 0;
            MaxDecimalPlaces = 0;
            
        }

        public bool HasMaxRange { get; set; }
        public bool HasMinRange { get; set; }
        public double DefaultValue { get; set; }
        public int MaxDecimalPlaces { get; set; }
        public int DefaultDecimalPlaces { get; set; }
        public double MaxRange { get; set; }
        public double MinRange { get; set; } 
        public int DecimalPlace { get; set; }
    }
}
