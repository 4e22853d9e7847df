/*
 * Restricts a double stepper to an ascending list of allowed values. The ClampedValues setter
 * checks the list, and the shorter constructor also makes its first and last entries the base
 * MinValue and MaxValue. While the value lies inside the list's span, typed text and the
 * previous/next steps move along the list, snapping through FindNearestClampedValue. Anything
 * outside the span goes to the DoubleStepperControlModel base, and a base step that jumps over an
 * end of the list is pulled back onto that end.
 */
using System;

namespace Elrivia.Scope
{
    // A special type of numeric parameter where only certain values are allowed.

    public class NonLinearDoubleStepperControlModel : DoubleStepperControlModel
    {
        #region Fields

        /// <summary>
        /// Backing array for ClampedValues. It is held by reference, so the setter's checks run
        /// only when an array is assigned, not when the caller later changes its elements.
        /// </summary>
        private double[] clampedValues;

        #endregion


        #region Constructor

        /// <summary>
        /// Passes 1.0 and true to the base, then takes the range from the list. The property setter
        /// runs first, so a list that fails its checks throws before index 0 or the last index is
        /// read.
        /// </summary>
        public NonLinearDoubleStepperControlModel(double defaultValue, double[] clampedValues)
            : base(defaultValue, 1.0, true)
        {
            ClampedValues = clampedValues;
            MinValue = ClampedValues[0];
            MaxValue = ClampedValues[ClampedValues.Length - 1];
        }


        /// <summary>
        /// Unlike the shorter constructor, this one keeps MinValue and MaxValue as passed in, so
        /// they need not match the ends of the list.
        /// </summary>
        public NonLinearDoubleStepperControlModel(
            double defaultValue,
            double increment,
            bool clamped,
            double minValue,
            double maxValue,
            double[] clampedValues,
            uint decimalPlaces)
            : base(defaultValue, increment, clamped, minValue, maxValue, decimalPlaces)
        {
            ClampedValues = clampedValues;
        }

        #endregion


        #region Public Properties

        public double[] ClampedValues
        {
            get
            {
                return clampedValues;
            }

            set
            {
                // The field is assigned before the checks, so when one throws, the getter still
                // returns the rejected array.
                clampedValues = value;

                // Check clamped value list is OK
                if (clampedValues == null)
                {
                    throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.ArrayNull);
                }

                if (clampedValues.Length < 2)
                {
                    throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.NotEnoughElements);
                }

                // Each element after the first is compared with the one before it. A drop is
                // reported before equality is tested, so {1, 3, 3} gives ElementsNotUnique and {1,
                // 3, 2} gives ElementsNotInAscendingOrder.
                double lastValue = 0.0;
                bool firstTime = true;
                foreach (double clampedValue in clampedValues)
                {
                    if (firstTime)
                    {
                        firstTime = false;
                    }
                    else
                    {
                        if (clampedValue < lastValue)
                        {
                            throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.ElementsNotInAscendingOrder);
                        }

                        if (clampedValue == lastValue)
                        {
                            throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.ElementsNotUnique);
                        }
                    }

                    lastValue = clampedValue;
                }
            }
        }

        #endregion


        #region Implementation

        internal override void SetStringValue(string stringValue)
        {
            // Text the base rejects, or that cannot be parsed, is ignored and CurrentValue stays
            // as it was.
            if (!IsValidStringValue(stringValue))
            {
                return;
            }

            double doubleValue;

            // Double.TryParse reads the text with the current culture's number format.
            if (!Double.TryParse(stringValue, out doubleValue))
            {
                return;
            }

            // If value is within the range of clamped values, apply it

            if (doubleValue >= ClampedValues[0] && doubleValue <= ClampedValues[ClampedValues.Length - 1])
            {
                // Inside the list's span, a clamped model snaps to the closest entry: with {1, 2,
                // 5, 10} the text "4" becomes 5, while an unclamped model keeps 4.
                if (Clamped)
                {
                    CurrentValue = ClampedValues[FindNearestClampedValue(doubleValue)];
                }
                else
                {
                    CurrentValue = doubleValue;
                }
            }

            // Else, defer to the base class handling
            else
            {
                // Values below the first entry or above the last are passed to the base as the
                // original text, and the base applies its own rules.
                base.SetStringValue(stringValue);
            }
        }


        internal override void GoToPreviousValue()
        {
            // If currently on a clamped value, go to the one below it (if possible)

            if (CurrentValue > ClampedValues[0] && CurrentValue <= ClampedValues[ClampedValues.Length - 1])
            {
                // Example with {1, 2, 5, 10}: from 4 the nearest entry is 5, which is not below 4,
                // so the step lands on index 1, value 2. From 3 the nearest entry is 2, which is
                // below 3, so the step lands on 2.
                int nearestClampedValue = FindNearestClampedValue(CurrentValue);

                // Jump to nearest value if we're not currently on it

                if (ClampedValues[nearestClampedValue] < CurrentValue)
                {
                    CurrentValue = ClampedValues[nearestClampedValue];
                }

                // Else jump to next lowest value (checked above that is not the first in list)

                else
                {
                    // nearestClampedValue is at least 1 here. The current value is above the first
                    // entry, so if index 0 were nearest it would be below the current value and
                    // the branch above would have been taken.
                    CurrentValue = ClampedValues[nearestClampedValue - 1];
                }
            }

            // Else, defer to the base class handling

            else
            {
                // This branch is also taken when the value equals the first entry, so stepping
                // down from the bottom of the list is left to the base.
                double lastValue = CurrentValue;
                base.GoToPreviousValue();

                // If we have just jumped past the highest value in the sequence, highest value
                if (lastValue > ClampedValues[ClampedValues.Length - 1] && CurrentValue < ClampedValues[ClampedValues.Length-1]
                    && Math.Abs(lastValue - ClampedValues[ClampedValues.Length - 1]) < Math.Abs(lastValue - CurrentValue))
                {
                    // Example: with last entry 10, a base step from 12 down to 7 passes 10, which
                    // is closer to 12, so the value becomes 10 instead of skipping past the list.
                    CurrentValue = ClampedValues[ClampedValues.Length - 1];
                }
            }
        }


        internal override void GoToNextValue()
        {
            // If currently on a clamped value, go to the one above it (if possible)

            if (CurrentValue >= ClampedValues[0] && CurrentValue < ClampedValues[ClampedValues.Length - 1])
            {
                // Mirror of GoToPreviousValue. With {1, 2, 5, 10}, from 3 the nearest entry 2 is
                // not above 3, so the step goes to index 2, value 5.
                int nearestClampedValue = FindNearestClampedValue(CurrentValue);

                // Jump to nearest value if we're not currently on it

                if (ClampedValues[nearestClampedValue] > CurrentValue)
                {
                    CurrentValue = ClampedValues[nearestClampedValue];
                }
                else
                {
                    // The next index always exists here. The current value is below the last
                    // entry, so if the last entry were nearest it would be above the current value
                    // and would have been picked by the branch above.
                    CurrentValue = ClampedValues[nearestClampedValue + 1];
                }
            }

            // Else, defer to the base class handling

            else
            {
                double lastValue = CurrentValue;
                base.GoToNextValue();

                // If we have just jumped past the lowest value in the sequence, back to lowest value

                if (lastValue < ClampedValues[0] && CurrentValue > ClampedValues[0] && Math.Abs(lastValue - ClampedValues[0]) < Math.Abs(lastValue - CurrentValue))
                {
                    // Example: with first entry 1, a base step from 0.5 up to 1.5 passes 1, which
                    // is 0.5 from the start against 1.0 for the base result, so the value stops at
                    // 1.
                    CurrentValue = ClampedValues[0];
                }
            }
        }

        #region Find Nearest Clamped Value

        /// <summary>
        /// Linear scan that returns the index of the entry closest to value. The strict comparison
        /// keeps the lower index on a tie, so 3.5 between 2 and 5 resolves to 2. Needs at least one
        /// entry, which any list that passed the setter's checks has.
        /// </summary>
        private int FindNearestClampedValue(double value)
        {
            int minDiffIndex = 0;

            for (int clampedValueIndex = 0; clampedValueIndex < ClampedValues.Length; clampedValueIndex++)
            {
                if (clampedValueIndex == 0)
                {
                    minDiffIndex = 0;
                }
                else
                {
                    if (Math.Abs(value - ClampedValues[clampedValueIndex]) < Math.Abs(value - ClampedValues[minDiffIndex]))
                    {
                        minDiffIndex = clampedValueIndex;
                    }
                }
            }

            return minDiffIndex;
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Thrown by the ClampedValues setter; Reason names the check that failed.
        /// </summary>
        public class InvalidClampedValuesException : ApplicationException
        {
            #region Enumerations

            public enum InvalidReason
            {
                ArrayNull,
                NotEnoughElements,
                ElementsNotUnique,
                ElementsNotInAscendingOrder
            }

            #endregion


            #region Constructor

            public InvalidClampedValuesException(InvalidReason reason)
            {
                Reason = reason;
            }

            #endregion


            #region Public Properties

            public InvalidReason Reason { get; set; }

            #endregion
        }

        #endregion

        #endregion
    }
}
