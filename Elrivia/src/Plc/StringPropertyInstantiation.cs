/*
 * Holds a string property's value for one instance, starting from the property's default and
 * raising ValueChanged when a different string is set.
 */
namespace Elrivia.Plc
{
    public class StringPropertyInstantiation : PropertyInstantiation
    {
        private string propertyValue;

        public StringPropertyInstantiation(StringProperty property) : base(property)
        {
            Property = property;
            // Assigned to the field, not through Value, so construction raises no event.
            propertyValue = property.DefaultValue;
        }

        public new StringProperty Property { get; private set; }

        public string Value
        {
            get
            {
                return propertyValue;
            }
            set
            {
                if (value != propertyValue)
                {
                    propertyValue = value;
                    NotifyValueChanged();
                }
            }
        }
    }
}
