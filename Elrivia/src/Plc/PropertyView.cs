namespace Elrivia.Plc
{
	/// <summary>	Definition of the possible interfaces for a property view. They are:
	///				- Value: standard string representation.
	///				- HexValue: indicates if the value is shown in hexadecimal.
	///				- DecimalValue: same interface, but restricted to integer decimals.
	///				Only one of the three are available, depending on the type of the property view.</summary>
	public abstract class PropertyView
	{
		private readonly PropertyInstantiation property;
		private const int MaxValueDigits = 4;

		public PropertyView(PropertyInstantiation property)
		{
			this.property = property;
		}

		/// <summary> Definition of the event handler signature for value change events </summary>
		public delegate void ValueChangedEventHandler(PropertyView view);

		/// <summary> A string representation of the property. </summary>
		public virtual string Value { get; set; }

		/// <summary>	Condition: true if the parameter is shown in hexadecimal, false otherwise.
		///				Only relevant for uints. Assigning true shows it in hexadecimal</summary>
		public virtual bool HexValue { get; set; }

		/// <summary>	Condition: The value as an integer decimal.
		///				Restricted to integer decimals.</summary>
		public virtual int DecimalValue { get; set; }

		/// <summary>
		/// Shortened display text: any value longer than MaxValueDigits (4) characters is replaced
		/// by "...", so "12345" shows as "..." while "1234" is shown unchanged.
		/// </summary>
		public string LimitedLengthValue
		{
			get
			{
				string value = Value;
				// Value must not be null here; the base property has no default value and Length
				// would throw.
				if (value.Length>MaxValueDigits)
					value = "...";
				return value;
			}
		}

		/// <summary>
		/// Upper bound on the length of a string entered for this property; derived views may
		/// override the default of 255.
		/// </summary>
		public virtual int MaxStringLength
		{
			get { return 255; }
		}

		public string Name
		{
			get { return property.Property.Name; }
		}

		public string Description
		{
			get
			{	return property.Property.Description; }
		}

		/// <summary>	Event that is fired when the underlying value has changed. An event listener
		///				should then be able to assume correctness of the underlying data.</summary>
		public event ValueChangedEventHandler ValueChanged;


		/// <summary>	true if the value of the underlying data is valid, false otherwise.
		///		    	This can be used e.g. as a form of sanity check for user input values.</summary>
		///
		///	<param name="value">	The value to be checked. </param>
		///
		/// <param name="errorMsg">	The message explaining the validation failure, if any. </param>
		public virtual bool IsValueValid(string value, out string errorMsg)
		{
			// Base implementation accepts every value with an empty message; derived views
			// override it to reject input.
			errorMsg = "";
			return true;
		}

		/// <summary> Invocation of the event for value change. Should be used by implementation classes. </summary>
		protected void NotifyValueChanged()
		{
			// Copying nothing is needed because the event has no subscribers; the null check
			// avoids invoking an empty event.
			if (ValueChanged != null)
				ValueChanged(this);
		}

	}
}
