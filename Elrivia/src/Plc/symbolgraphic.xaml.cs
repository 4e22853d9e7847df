namespace Elrivia.Plc {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Shapes;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Elrivia.Geometry;
    using LineGeometry = Elrivia.Geometry.LineGeometry;

    public partial class SymbolGraphic : UserControl {

        /// <summary>
        /// Geometry in symbol units with the origin at the canvas centre and Y pointing up; see
        /// TransformXCoord and TransformYCoord.
        /// </summary>
        private readonly SymbolGeometry symbol;

        // Lines are drawn in black
        private readonly SolidColorBrush lineBrush = new SolidColorBrush(Brushes.Black.Color);
        /// <summary>
        /// Used for both lines and circle outlines so all strokes match.
        /// </summary>
        private readonly double lineBrushWidth = 2;

        // Store set values for each of the polaceholders within the symbol
        private readonly List<string> propertyValues = new List<string>();

        /// <summary>
        /// Label values start as "0" and the symbol is drawn at once, so a symbol with no updates
        /// still shows numbers.
        /// </summary>
        public SymbolGraphic(SymbolGeometry symbol) {

            InitializeComponent();

            this.symbol = symbol;

            // Populate the property values list with the there-must-be-one-per-placeholder zeroes.
            foreach (LabelGeometry label in symbol.Labels) {
                // Values are matched to labels by index, so this list must stay the same length
                // and order as symbol.Labels.
                this.propertyValues.Add("0");
            }

            this.CreateGraphics();
        }

        /// <summary>
        /// Only the first label whose Property matches is updated; an unknown name changes nothing
        /// but the symbol is still redrawn.
        /// </summary>
        public void UpdatePropertyValue(string propertyName, string propertyValue) {

            // Place the value in the list of values to be used
            for (int i = 0; i < symbol.Labels.Count; i++) {
                if (symbol.Labels[i].Property == propertyName) {
                    this.propertyValues[i] = propertyValue;
                    break;
                }
            }

            // Clear the screen and redraw
            this.symbolCanvas.Children.Clear();
            // The whole symbol is rebuilt rather than patched, because label positions depend on
            // the new text width.
            this.CreateGraphics();
        }

        /// <summary>
        /// Creates the symbol graphics from the symbol geometry.
        /// </summary>
        private void CreateGraphics() {

            // Draw any lines
            if(this.symbol == null)
            {
                // The constructor reads symbol.Labels before this call, so a null symbol fails
                // there first.
                return;
            }

            foreach (LineGeometry line in symbol.Lines) {

                Line guiLine = new Line {
                    X1 = TransformXCoord(line.StartX),
                    Y1 = TransformYCoord(line.StartY),
                    X2 = TransformXCoord(line.EndX),
                    Y2 = TransformYCoord(line.EndY),
                    Stroke = lineBrush
                };

                if (line.Style == LineGeometry.LineStyle.Dashed) {
                    DoubleCollection myDash = new DoubleCollection { 1, 1 };
                    guiLine.StrokeDashArray = myDash;
                }

                guiLine.StrokeThickness = this.lineBrushWidth;
                guiLine.StrokeEndLineCap = PenLineCap.Round;
                guiLine.StrokeStartLineCap = PenLineCap.Round;
                guiLine.IsHitTestVisible = false;

                symbolCanvas.Children.Add(guiLine);
            }

            // Draw any circles
            foreach (CircleGeometry circle in symbol.Circles) {
                Ellipse guiEllipse = new Ellipse {
                    Width = circle.Radius * 2,
                    Height = circle.Radius * 2,
                    Stroke = lineBrush,
                    StrokeThickness = this.lineBrushWidth
                };

                // Offset the co-ordinates of the drawing so that the position specified is the centre of the circle
                guiEllipse.SetValue(Canvas.LeftProperty, TransformXCoord(circle.CentreX) - circle.Radius);
                guiEllipse.SetValue(Canvas.TopProperty, TransformYCoord(circle.CentreY) - circle.Radius);
                guiEllipse.IsHitTestVisible = false;

                symbolCanvas.Children.Add(guiEllipse);
            }

            // Draw any text strings/labels
            for (int i = 0; i < symbol.Labels.Count; i++) {

                // Create a TextBlock control to hold the string
                TextBlock textBlock = new TextBlock {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontSize = symbol.Labels[i].FontSize,
                    FontWeight = FontWeights.Bold,
                };

                // Add the text prefix if required
                if (symbol.Labels[i].Property != "") {
                    // The live value comes before the label text, so a value of "12" with text "
                    // V" shows "12 V".
                    textBlock.Text = this.propertyValues[i] + symbol.Labels[i].Text;
                }
                else {
                    textBlock.Text = symbol.Labels[i].Text;
                }

                // Perform a measure operation so that later calls to DesiredSize() return a sensible value.
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                // Centring needs the measured size: a label 40 wide at CentreX 10 on a 200-wide
                // canvas gets Left = 100 + 10 - 20 = 90.
                textBlock.SetValue(Canvas.LeftProperty, TransformXCoord(symbol.Labels[i].CentreX) - textBlock.DesiredSize.Width / 2);
                textBlock.SetValue(Canvas.TopProperty, TransformYCoord(symbol.Labels[i].CentreY) - textBlock.DesiredSize.Height / 2);
                // Drawn elements ignore the mouse so clicks pass through to whatever hosts the
                // symbol.
                textBlock.IsHitTestVisible = false;

                symbolCanvas.Children.Add(textBlock);
            }
        }

        private double TransformXCoord(double x) {
            // Coordinates use ActualWidth, which is 0 before layout, so graphics drawn in the
            // constructor sit relative to the top-left corner until a redraw.
            return this.symbolCanvas.ActualWidth / 2 + x;
        }

        private double TransformYCoord(double y) {
            // Y is subtracted so positive symbol Y points up on screen.
            return this.symbolCanvas.ActualHeight / 2 - y;
        }
    }
}
