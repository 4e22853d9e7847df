using System;

namespace Elrivia.Scope
{
    /// <summary>
    /// Derived classes cannot raise ValueChanged directly, so each value change must go through
    /// NotifyValueChanged.
    /// </summary>
    public abstract class StepperControlModel
    {
        //Returns true if a string is a valid entry for this stepper
        internal abstract bool IsValidStringValue(string stringValue);

        //Set the value based on a string
        internal abstract void SetStringValue(string stringValue);

        //Return the string representation for the current value
        internal abstract string GetStringValue();

        //Go to the previous Value
        internal abstract void GoToPreviousValue();

        //Go to the next Value
        internal abstract void GoToNextValue();

        //Delegate for eent if current value changes (can be due to very big change
        public delegate void ValueChangedHandler(Object source);

        //called if the current value has changed
        public event ValueChangedHandler ValueChanged;

        //Method called by the derived class if the current value changes
        protected void NotifyValueChanged()
        {
            // The event is null when nobody has subscribed, so ?. skips the call instead of
            // throwing; the delegate is read once, so a concurrent unsubscribe cannot null it
            // mid-call.
            ValueChanged?.Invoke(this);
        }
    }
}
