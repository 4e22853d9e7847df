namespace Elrivia.Scope
{
    // Provides an interface to a drive parameter value in order to display it in a
    // StepperControl and support setting new values from a StepperControl.

    public abstract class StepperControlModel
    {
        #region Events

        /// <summary>
        /// Raised with the model itself as source, after the value has changed.
        /// </summary>
        public delegate void ValueChangedHandler(object source);

        #endregion


        #region Public Events

        public event ValueChangedHandler ValueChanged;

        #endregion


        #region Implementation

        /// <summary>
        /// Subclasses call this after changing their value so bound steppers refresh; does nothing
        /// when no handler is attached.
        /// </summary>
        protected void NotifyValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this);
            }
        }


        /// <summary>
        /// String-based operations used by the stepper for typed input and the previous/next
        /// buttons.
        /// </summary>
        internal abstract bool IsValidStringValue(string stringValue);
        internal abstract void SetStringValue(string stringValue);
        internal abstract string GetStringValue();
        internal abstract void GoToPreviousValue();
        internal abstract void GoToNextValue();

        #endregion
    }
}
