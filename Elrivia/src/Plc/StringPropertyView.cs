/*
 * Exposes a free-text property: every string is valid, the length limit comes from the property
 * definition, and setting the value stores it and notifies listeners.
 */
namespace Elrivia.Plc
{
    public class StringPropertyView : PropertyView
    {
        public StringPropertyView(StringPropertyInstantiation property) : base(property)
        {
            this.property = property;
        }

        public override int MaxStringLength {
            get {
                return this.property.Property.MaxLength;
            }
        }

        public override string Value {
            get {
                return this.property.Value;
            }
            // No validation or length check happens here; MaxStringLength is only reported.
            set {
                this.property.Value = value;
                this.NotifyValueChanged();
            }
        }

        public override bool IsValueValid(string value, out string errorMsg)
        {
            errorMsg = "";
            return true;
        }

        private readonly StringPropertyInstantiation property;
    }
}
