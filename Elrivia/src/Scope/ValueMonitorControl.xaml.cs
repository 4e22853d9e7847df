/*
 * Shows a numeric value two ways: as text with units, and as a horizontal bar whose width is the
 * value's share of the canvas between MinValue and MaxValue. Setting Value, MinValue or MaxValue
 * recomputes the bar through ResizeControl. The text and the bar follow the value only while
 * Enabled is true; otherwise the bar is held at zero width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elrivia.Scope
{
    /// <summary>
    /// Interaction logic for ValueMonitorControl.xaml
    /// </summary>
    public partial class ValueMonitorControl
    {
        #region This Class' Methods
        public ValueMonitorControl()
        {
            InitializeComponent();

            // Enabled is still false here, so the text is left alone and ResizeControl sets the
            // bar width to zero.
            Value = 0;
            valueText.UpdateLayout();
            valueText.Margin = new Thickness(0);
        }
        #endregion

        #region This Class' Properties
        private bool enabled = false;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;

                // Turning the control on refreshes only the text; the bar keeps its width until
                // Value, MinValue or MaxValue is set again.
                if (enabled)
                {
                    // Display new value
                    valueText.Text = monitorValue.ToString("F" + Resolution) + " " + units;
                    valueText.UpdateLayout();
                }
            }
        }

        private double monitorValue = 0.5;
        public double Value
        {
            get { return monitorValue; }
            set
            {
                monitorValue = value;

                if (enabled)
                {
                    // Display new value
                    valueText.Text = monitorValue.ToString("F" + Resolution) + " " + units;
                    valueText.UpdateLayout();
                }

                ResizeControl();
            }
        }

        private string units = "";
        public string Units
        {
            get { return units; }
            set {
                units = value;

                // Display new value
                valueText.Text = monitorValue + " " + units;
                valueText.UpdateLayout();
            }
        }

        private double minValue = 0;
        public double MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                ResizeControl();
            }
        }

        private double maxValue = 1;
        public double MaxValue
        {
            get { return maxValue; }
            set {
                maxValue = value;
                ResizeControl();
            }
        }

        public Color Colour
        {
            get
            {
                // The foreground must be a SolidColorBrush, or this cast throws.
                return ((SolidColorBrush)valueText.Foreground).Color;
            }
            set
            {
                SolidColorBrush b = new SolidColorBrush(value);
                valueText.Foreground = b;

                Color c = value;
                // The bar uses the same colour at half opacity; integer division turns alpha 255
                // into 127.
                c.A = (byte)(value.A / 2);

                b = new SolidColorBrush(c);
                barGraph.Fill = b;
            }
        }

        /// <summary>
        /// This is the number of decimal places in the "F" format string: with Resolution 2, value
        /// 3.14159 and units "V", the text reads "3.14 V".
        /// </summary>
        public int Resolution { get; set; }
        #endregion

        #region This Class' Event Handlers
        private void ResizeControl()
        {
            // Proceed if control is enabled
            if (Enabled)
            {
                // Calculate & re-set width
                double width = 0;
                // ActualWidth is zero until the canvas has been laid out, which gives a zero-width
                // bar.
                double canvasWidth = this.ControlCanvas.ActualWidth;

                // With a negative minimum, the bar is measured from zero. For MinValue -10,
                // MaxValue 10 and a 200-wide canvas, a value of -5 gives 5*200/10 = 100, the same
                // width as +5.
                if (minValue < 0)
                {
                    // Calculate control's width
                    if (monitorValue >= 0)
                        width = (monitorValue * canvasWidth) / maxValue;
                    else
                        width = (-monitorValue * canvasWidth) / -minValue;

                    // Check before returning
                    if (width < 0)
                        width = 0;
                    else if (width > canvasWidth)
                        width = canvasWidth;

                    // Update control's dimensions
                    this.barGraph.Margin = new Thickness(0);
                    this.barGraph.Width = width;
                    return;
                }

                // Calculate control's width
                width = ((monitorValue - minValue) * canvasWidth) / (maxValue - minValue);

                // Adjust width if it's more than allowable
                if (width < 0)
                    width = 0;
                else if (width > this.ControlCanvas.ActualWidth)
                    width = this.ControlCanvas.ActualWidth;

                // Update control's dimensions
                this.barGraph.Margin = new Thickness(0);
                this.barGraph.Width = width;
            }
            else
            {
                // Disable the UI component
                this.barGraph.Margin = new Thickness(0);
                // A disabled control always shows an empty bar.
                this.barGraph.Width = 0;
            }
        }
        #endregion
    }
}
