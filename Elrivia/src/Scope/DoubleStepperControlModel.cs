/*
 * Keeps a double for a stepper control within MinValue and MaxValue, and can snap it to multiples
 * of Increment. Every write goes through SetValue, which limits the number and then stores it
 * through CurrentValue. Writes come from Value, from parsed text or from a step up or down. Text
 * for display uses a format that is rebuilt whenever DecimalPlaces changes.
 */
using System;
using System.Globalization; //For Invariant culture

namespace Elrivia.Scope
{
    public class DoubleStepperControlModel : StepperControlModel
    {
        private double currentValue = 0;

        private uint decimalPlaces = 0;

        private string numberFormat;

        //
        // Constructor
        //
        public DoubleStepperControlModel(double defaultValue, double increment)
            : this(defaultValue, increment, false)
        {
        }

        /// <summary>
        /// Uses the widest double range and two decimal places, so only Clamped decides whether
        /// values snap to the increment.
        /// </summary>
        public DoubleStepperControlModel(double defaultValue, double increment, bool clamped)
            : this(defaultValue, increment, clamped, Double.MinValue, Double.MaxValue, 2)
        {
        }

        public DoubleStepperControlModel(double defaultValue, double increment, bool clamped, double minValue, double maxValue, uint decimalPlaces)
        {
            // Written straight to the field, so the default skips the range and snapping rules and
            // no change is notified.
            currentValue = defaultValue;

            Increment = increment;
            Clamped = clamped;
            MinValue = minValue;
            MaxValue = maxValue;
            DecimalPlaces = decimalPlaces;
        }

        //
        // Value
        //
        public double Value
        {
            get { return currentValue; }
            // Writes pass through SetValue, so limits and snapping apply; reads return the stored
            // field as is.
            set { SetValue(value); }
        }

        protected double CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                // Called on every assignment, even when the new value equals the old one.
                NotifyValueChanged();
            }
        }

        //
        // Properties
        //
        public double Increment { get; set; }

        public bool Clamped { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public uint DecimalPlaces
        {
            get { return decimalPlaces; }

            set
            {
                decimalPlaces = value;

                // Builds a custom format such as "0.##" for two places, so trailing decimal zeros
                // are not shown.
                numberFormat = "0.";

                for (uint i = 0; i < decimalPlaces; i++)
                    numberFormat += "#";
            }
        }

        //
        // Overrides
        //
        internal override bool IsValidStringValue(string stringValue)
        {
            bool isValid = true;

            // A lone "-" is accepted so a negative number can be typed; SetStringValue ignores it.
            if (!stringValue.Equals("-"))
            {
                double outValue;
                isValid = double.TryParse(stringValue, out outValue);
            }

            return isValid;
        }

        internal override void SetStringValue(string stringValue)
        {
            // The lone "-" that IsValidStringValue allows is ignored here, so the stored value
            // stays put until a full number is typed.
            if (IsValidStringValue(stringValue) && !stringValue.Equals("-"))
                SetValue(double.Parse(stringValue));
        }

        internal override string GetStringValue()
        {
            // ToString with this format uses the current culture; only the fallback uses the
            // invariant one.
            if (numberFormat != null)
                return Value.ToString(numberFormat);

            return Value.ToString(CultureInfo.InvariantCulture);
        }

        internal override void GoToPreviousValue()
        {
            SetValue(IncrementValue(CurrentValue, -1));
        }

        internal override void GoToNextValue()
        {
            SetValue(IncrementValue(CurrentValue, +1));
        }

        /// <summary>
        /// Moves one grid step from the floor of value/Increment: with Increment 0.5, 1.3 gives
        /// floor(2.6) = 2, so +1 yields 1.5 and -1 yields 0.5.
        /// </summary>
        private double IncrementValue(double value, int step)
        {
            value = (Math.Floor(value / Increment) + step) * Increment;
            return value;
        }

        private void SetValue(double value)
        {
            if (value > MaxValue)
                value = MaxValue;

            if (value < MinValue)
                value = MinValue;

            if (Clamped)
            {
                // Rounding can overshoot a limit, which the next checks undo by one step: with
                // MaxValue 10 and Increment 4, 2.5 rounds away from zero to 3, giving 12, then 8.
                value = Math.Round(value / Increment, MidpointRounding.AwayFromZero) * Increment;

                if (value > MaxValue)
                    value = IncrementValue(value, -1);

                if (value < MinValue)
                    value = IncrementValue(value, +1);
            }

            CurrentValue = value;
        }
    }
}
