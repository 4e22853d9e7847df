/*
 * Base for per-instance property state: keeps the Property definition and lets subclasses raise
 * ValueChanged through NotifyValueChanged.
 */
namespace Elrivia.Plc
{
    public abstract class PropertyInstantiation
    {
		public delegate void ValueChangedEventHandler(PropertyInstantiation property);

		public event ValueChangedEventHandler ValueChanged;

		public PropertyInstantiation(Property property)
		{
			Property = property;
		}

		protected void NotifyValueChanged()
		{
            ValueChanged?.Invoke(this);
        }

		public Property Property { get; }
    }
}
