/*
 * Describes a text property with a default value and a maximum length that starts at 255.
 */
namespace Elrivia.Plc
{
    public class StringProperty : Property
    {
        public StringProperty(string name, string defaultValue)
            : base (name)
        {
            DefaultValue = defaultValue;
            MaxLength = 255;
        }

        public string DefaultValue { get; set; }
        public int MaxLength { get; set; }
    }
}
