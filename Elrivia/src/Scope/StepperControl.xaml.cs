using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivia.Scope
{
    /// <summary>
    /// Interaction logic for StepperControl.xaml
    /// </summary>
    public partial class StepperControl
    {
        #region This Class Methods
        /// <summary>
        /// Starts vertical with no model, so the text box and both buttons show nothing until a
        /// model is set.
        /// </summary>
        public StepperControl() : this(StepperType.Vertical)
        { }

        public StepperControl(StepperType stepperDirection) : this(stepperDirection, null)
        { }

        /// <summary>
        /// Direction is set before the model, because setting the model fills the text and that
        /// text depends on the postfix, which is set last.
        /// </summary>
        public StepperControl(StepperType stepperDirection, StepperControlModel stepperModel = null, string postfix = "")
        {
            InitializeComponent();

            StepperDirection = stepperDirection;
            StepperModel = stepperModel;
            Postfix = postfix;

            // Wire-up event handlers
            valueTextBox.PreviewTextInput += OnValueTextBoxPreviewTextInput;
            valueTextBox.KeyDown += OnValueTextBoxKeyDown;
            valueTextBox.GotFocus += OnValueTextBoxGotFocus;
            valueTextBox.LostFocus += OnValueTextBoxLostFocus;
            leftHandButton.Click += OnLeftHandButtonClick;
            rightHandButton.Click += OnRightHandButtonClick;
        }

        private string postFix = "";
        
        /// <summary>
        /// Setting the postfix redraws the text at once, so a new unit suffix shows without waiting
        /// for a model change.
        /// </summary>
        internal string Postfix
        {
            get { return postFix; }
            set {
                postFix = value;
                // The suffix only shows while the box is not being edited, so typed text is never
                // mixed with the unit.
                if (!textBoxHasFocus && !string.IsNullOrEmpty(Postfix))
                    valueTextBox.Text = valueText + " " + Postfix;
                else
                    valueTextBox.Text = valueText;
            }
        }
        #endregion

        #region This Class' Properties
        public enum StepperType
        {
            Vertical,
            Horizontal
        }

        private StepperType stepperDirection;

        internal StepperType StepperDirection
        {
            get { return stepperDirection;  }
            set
            {
                // Cache stepper direction
                stepperDirection = value;

                // Change user control's arrow button appearance.
                switch (stepperDirection)
                {
                    case StepperType.Horizontal:
                        leftHandButton.Content = "Left";
                        leftHandButton.Margin = new Thickness(-2, 0, 2, 0);
                        rightHandButton.Content = "Right";
                        rightHandButton.Margin = new Thickness(2, 0, 2, 0);
                    break;

                    // Any value other than Horizontal is drawn as a vertical Down/Up pair.
                    default:
                        leftHandButton.Content = "Down";
                        leftHandButton.Margin = new Thickness(2, 0, -2, 0);
                        rightHandButton.Content = "Up";
                        rightHandButton.Margin = new Thickness(0, 0, 4, 0);
                    break;
                }
            }
        }

        private StepperControlModel stepperModel;
        /// <summary>
        /// Setting the same model again returns early, so ValueChanged is never subscribed twice
        /// for the same model.
        /// </summary>
        internal StepperControlModel StepperModel
        {
            get { return stepperModel; }
            set
            {
                // If we are assigning a model, then ...
                if (null != value)
                {
                    // ... If the old and the new's references are the same, ...
                    if (stepperModel == value)
                        // ... then we have nothing to do!
                        return;

                    // Stop listening to the previous model, if any
                    if (null != stepperModel)
                        stepperModel.ValueChanged -= OnStepperModelValueChanged;

                    // Assign the new reference for cache
                    stepperModel = value;

                    // Enable the user control
                    valueTextBox.IsEnabled = true;
                    // Setting a different model first unsubscribes from the previous one, so only the
                    // current model pushes its value into this control.
                    leftHandButton.IsEnabled = true;
                    rightHandButton.IsEnabled = true;

                    // Resync user controls
                    SetText(stepperModel.GetStringValue());

                    // Listen-in for block's value change events
                    stepperModel.ValueChanged += OnStepperModelValueChanged;
                }
                else
                {
                    // If we are clearing a model, then..

                    // If previous stepperModel is not null, then...
                    if (null != stepperModel)
                        // Stop listening for value change event
                        stepperModel.ValueChanged -= OnStepperModelValueChanged;

                    // Clear text
                    this.SetText("");

                    // Disable user control
                    this.valueTextBox.IsEnabled = false;
                    this.leftHandButton.IsEnabled = false;
                    this.rightHandButton.IsEnabled = false;

                    // Cache the new reference
                    stepperModel = null;
                }
            }
        }
        #endregion

        #region This Class' Event Handlers
        private string valueText;
        private void SetText(string textValue)
        {
            valueText = textValue;
            if (!textBoxHasFocus && !string.IsNullOrEmpty(Postfix))
                valueTextBox.Text = valueText + " " + Postfix;
            else
                valueTextBox.Text = valueText;
        }
        /// <summary>
        /// Runs on every model change, so the displayed text follows changes made outside this
        /// control.
        /// </summary>
        private void OnStepperModelValueChanged(object source)
        {
            SetText(stepperModel.GetStringValue());
        }

        // Checks if a valid character for a floating point number has been pressed in the value box        
        private void OnValueTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string newText;
       
            if (stepperModel == null)
                // ... then allow all text inputs!
                return;

            // Builds the text as it would look after the keystroke, replacing any selection. For
            // example "1|2.5" with "0" typed at the caret gives "102.5", and this whole string is
            // checked.
            if (valueTextBox.SelectionLength > 0)
            {
                var s1 = valueTextBox.Text.Substring(0, valueTextBox.SelectionStart);
                var s2 = valueTextBox.Text.Substring(valueTextBox.SelectionStart + valueTextBox.SelectionLength);
                newText = s1 + e.Text + s2;
            }
            else
            {
                // The check is done on the full result rather than on the single character, so
                // text that only becomes invalid in context is refused.
                var s1 = valueTextBox.Text.Substring(0, valueTextBox.CaretIndex);
                var s2 = valueTextBox.Text.Substring(valueTextBox.CaretIndex);
                newText = s1 + e.Text + s2;
            }

            // See if the new text is valid input for the stepper control, ...
            if (!stepperModel.IsValidStringValue(newText))
                // If it's not, then don't allow the event.
                e.Handled = true;
        }

        private void OnLeftHandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (null == stepperModel)
                return;

            // The text is refreshed straight away rather than waiting for the model's change
            // event.
            stepperModel.GoToPreviousValue();
            SetText(stepperModel.GetStringValue());
        }
        private void OnRightHandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (null == stepperModel)
                return;

            stepperModel.GoToNextValue();
            SetText(stepperModel.GetStringValue());
        }
        private void OnValueTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return commits the typed value; every other key is left to the text box.
            if (e.Key != Key.Return && e.Key != Key.Return)
                return;

            // The focus flag is cleared before SetText so the postfix comes back on the committed
            // value.
            textBoxHasFocus = false;
            // A model is needed here: with no model set, Return throws.
            stepperModel.SetStringValue(valueTextBox.Text);
            // If the model turned the text into a different value, that value is shown; otherwise
            // the cached text is kept.
            SetText(!valueText.Equals(stepperModel.GetStringValue()) ? stepperModel.GetStringValue() : valueText);
            // Moving focus away ends editing, which also raises LostFocus and commits the same
            // text again.
            var tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
            valueTextBox.MoveFocus(tRequest);
        }
        
        /// <summary>
        /// Showing the bare value while focused lets the user edit the number without the unit
        /// suffix.
        /// </summary>
        private void OnValueTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            textBoxHasFocus = true;
            SetText(valueText);
        }
        private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            textBoxHasFocus = false;
            // A model is needed here: with no model set, leaving the box throws.
            stepperModel.SetStringValue(valueTextBox.Text);

            SetText(!valueText.Equals(stepperModel.GetStringValue()) ? stepperModel.GetStringValue() : valueText);
        }

        private bool textBoxHasFocus;
        #endregion
    }
}
