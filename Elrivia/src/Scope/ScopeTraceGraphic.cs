/*
 * Draws one channel's trace on a shared WPF canvas and keeps it in step with its ScopeChannelView.
 * The constructor subscribes to the view's events and adds up to four visuals to the canvas: the
 * visible polyline, an invisible wide polyline that takes mouse input, a child canvas of sample
 * dots, and a dashed zero line. DataChanged refills the polylines and rebuilds the dots,
 * ScaleChanged moves the zero line, and colour, configuration and displayed-state events restyle
 * or show the visuals. SetVisibility decides what is shown. Callers should call
 * ClearScopeTraceEvents before dropping the graphic, because the view's events keep references to
 * its handlers.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Shapes;
using Panel = System.Windows.Controls.Panel;

using Canvas = System.Windows.Controls.Canvas;
using Brushes = System.Windows.Media.Brushes;
using TextBlock = System.Windows.Controls.TextBlock;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using Colors = System.Windows.Media.Colors;
using Point = System.Windows.Point;
using System.Collections.Generic;

namespace Elrivia.Scope
{
    /// <summary>
    /// Displays a single scope trace to the scope display canvas and responds to any mouse events relating to the trace.
    /// </summary>
    public class ScopeTraceGraphic
    {
        #region Constants
        //*********************** C O N S T A N T S **********************
        //
        private const double TraceSelectionThickness = 10;
        //
        //********************* C O N S T A N T S   E N D ****************
        #endregion

        #region Events
        //*********************** E V E N T S **********************
        //
        /// <summary>
        ///     Triggered when a mouse button is down.
        /// </summary>
        public event MouseLeftButtonDownEventHandler MouseLeftButtonDown;

        /// <summary>
        ///     Triggered when a mouse up event occurs.
        /// </summary>
        public event MouseLeftButtonUpEventHandler MouseLeftButtonUp;

        /// <summary>
        ///     Triggered when a mouse is moving over the trace.
        /// </summary>
        public event MouseMoveEventHandler MouseMove;
        #endregion

        #region Fields
        //*********************** F I E L D S **********************
        //
        private readonly bool allowSelection;
        /// <summary>
        /// The canvas the visuals are added to; its ActualWidth is read each time the origin line
        /// is laid out.
        /// </summary>
        private readonly Canvas canvas;
        private readonly ScopeChannelView channelView;
        private readonly bool showOrigin;
        /// <summary>
        /// Side length of each sample dot, set to the trace thickness plus one so dots stand out
        /// from the line.
        /// </summary>
        private readonly double traceDotWidth;
        /// <summary>
        /// Holds only the Line shapes made by HighlightDisplayDot, which is why SetVisibility can
        /// cast every child to Line.
        /// </summary>
        private readonly Canvas traceDotCanvas = new Canvas();
        private readonly Polyline traceLine = new Polyline();
        private readonly Line traceOriginLine = new Line();
        /// <summary>
        /// Follows the same points as traceLine but is fully transparent and 10 pixels thick,
        /// giving the user a wider hit area than the drawn trace.
        /// </summary>
        private readonly Polyline traceSelectionLine = new Polyline();
        private int drawingPriority;
        /// <summary>
        /// Local show/hide flag, set through UpdateHideTraceStatus; it is combined with the view
        /// having an ItemDefinition.
        /// </summary>
        private bool isDisplayed = true;
        private bool showTraceDot;
        //
        //********************* F I E L D S   E N D ****************
        #endregion

        #region Constructors
        //*********************** C O N S T R U C T O R S **********************
        //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelView">The scope channels contents.</param>
        /// <param name="canvas">The canvas the trace is to be drawn to.</param>
        /// <param name="traceThickness">The display thickness of the trace.</param>
        /// <param name="showOrigin">True to show the trace origin as well as the trace itself.</param>
        /// <param name="allowSelection">Whether this trace should be allowed to be selected or not.</param>
        public ScopeTraceGraphic(ScopeChannelView channelView, Canvas canvas, double traceThickness, bool showOrigin, bool allowSelection)
        {
            this.canvas = canvas;
            this.channelView = channelView;
            this.showOrigin = showOrigin;
            this.allowSelection = allowSelection;
            traceDotWidth = traceThickness + 1;
            // These subscriptions keep this graphic reachable from the channel view until
            // ClearScopeTraceEvents removes them.
            channelView.ColourChanged += OnColourChanged;
            channelView.DataChanged += OnDataChanged;
            channelView.ScaleChanged += OnScaleChanged;
            channelView.ConfigurationChanged += OnConfigurationChanged;
            channelView.DisplayedStateChanged += OnDisplayedStateChanged;

            if (allowSelection)
            {
                // The dot canvas takes the parent canvas size as it is at construction; it is not
                // resized later.
                traceDotCanvas.Height = canvas.ActualHeight;
                traceDotCanvas.Width = canvas.ActualWidth;
                canvas.Children.Add(traceDotCanvas);
                traceSelectionLine.Stroke = Brushes.White;
                // Zero opacity keeps the wide hit line invisible while it still receives mouse
                // events.
                traceSelectionLine.Opacity = 0.0;
                traceSelectionLine.StrokeThickness = TraceSelectionThickness;
                traceSelectionLine.Cursor = Cursors.Hand;
                traceSelectionLine.Visibility = Visibility.Hidden;
                traceSelectionLine.MouseLeftButtonDown += OnMouseLeftButtonDown;
                traceSelectionLine.MouseLeftButtonUp += OnMouseLeftButtonUp;
                traceSelectionLine.MouseMove += OnMouseMouseMove;
                canvas.Children.Add(traceSelectionLine);
            }

            Brush colour = new SolidColorBrush(channelView.Colour);
            traceLine.Stroke = colour;
            traceLine.StrokeThickness = traceThickness;
            // The drawn trace ignores hit testing so clicks fall through to the selection line
            // underneath it.
            traceLine.IsHitTestVisible = false;
            canvas.Children.Add(traceLine);

            // Both lines start from the view's current display points. The selection line is
            // filled even when selection is off, but it is only added to the canvas when selection
            // is on.
            foreach (Point point in channelView.Points)
            {
                traceLine.Points.Add(point);
                traceSelectionLine.Points.Add(point);
            }

            // Start hidden; SetVisibility at the end shows the trace only when the view has an
            // ItemDefinition and the graphic is displayed.
            traceLine.Visibility = Visibility.Hidden;

            if (showOrigin)
            {
                // WPF dash array entries are multiples of StrokeThickness, so the dashes scale
                // with the origin line's thickness.
                DoubleCollection tenPixelLine = new DoubleCollection { 5, 5 };
                traceOriginLine.Stroke = colour;
                traceOriginLine.StrokeThickness = 0.5 * traceThickness;
                traceOriginLine.StrokeDashArray = tenPixelLine;
                canvas.Children.Add(traceOriginLine);
                traceOriginLine.X1 = 0;
                // OriginPoint is the pixel position of time 0, value 0, so this horizontal line
                // marks the channel's zero level across the canvas width.
                traceOriginLine.Y1 = channelView.OriginPoint.Y;
                traceOriginLine.X2 = canvas.ActualWidth;
                traceOriginLine.Y2 = channelView.OriginPoint.Y;
                traceOriginLine.Visibility = Visibility.Collapsed;
            }


            SetVisibility();
        }
        //
        //******************* C O N S T R U C T O R S   E N D ****************
        #endregion

        #region Properties
        //*********************** P R O P E R T I E S **********************
        //
        public bool ShowSampleDot
        {
            set
            {
                // Only a change rebuilds the dots and reapplies visibility, so setting the same
                // value again does nothing.
                if (showTraceDot != value)
                {
                    showTraceDot = value;
                    HighlightDisplayDot(showTraceDot);
                    SetVisibility();
                }
            }
        }

        public int DrawingPriority
        {
            get
            {
                return drawingPriority;
            }
            set
            {
                drawingPriority = value;
                // Sets the z-order of the trace, the hit line and the origin line to the same
                // value; the dot canvas keeps its own z-order.
                traceLine.SetValue(Panel.ZIndexProperty, drawingPriority);
                if (allowSelection)
                {
                    traceSelectionLine.SetValue(Panel.ZIndexProperty, drawingPriority);
                }

                if (showOrigin)
                {
                    traceOriginLine.SetValue(Panel.ZIndexProperty, drawingPriority);
                }
            }
        }
        //
        //********************* P R O P E R T I E S   E N D ****************
        #endregion

        #region Delegates
        //*********************** D E L E G A T E S **********************
        //
        public delegate void MouseLeftButtonDownEventHandler(ScopeTraceGraphic graphic, object sender, MouseButtonEventArgs eventArguments);

        public delegate void MouseLeftButtonUpEventHandler(ScopeTraceGraphic graphic, object sender, MouseButtonEventArgs eventArguments);

        public delegate void MouseMoveEventHandler(ScopeTraceGraphic graphic, object sender, MouseEventArgs eventArguments);
        //
        //********************* D E L E G A T E S   E N D ****************
        #endregion

        #region Methods
        //*********************** M E T H O D S **********************
        //
        /// <summary>
        /// Clears any events attached to the graphic trace
        /// </summary>
        public void ClearScopeTraceEvents()
        {
            // Only detaches handlers. The shapes stay in the canvas's Children, so the caller
            // removes them if the trace must disappear.
            channelView.ColourChanged -= OnColourChanged;
            channelView.DataChanged -= OnDataChanged;
            channelView.ScaleChanged -= OnScaleChanged;
            channelView.ConfigurationChanged -= OnConfigurationChanged;
            channelView.DisplayedStateChanged -= OnDisplayedStateChanged;
            if (allowSelection)
            {
                traceSelectionLine.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                traceSelectionLine.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                traceSelectionLine.MouseMove -= OnMouseMouseMove;
            }
        }

        public void UpdateHideTraceStatus(bool isDisplayed)
        {
            // Stored separately from the view's IsDisplayed. OnDisplayedStateChanged forwards view
            // changes here, but a direct call can override them until the next view event.
            this.isDisplayed = isDisplayed;

            SetVisibility();
        }

        private void OnDisplayedStateChanged(bool isDisplayed)
        {
            UpdateHideTraceStatus(isDisplayed);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // Capturing the thin hit line keeps mouse move and up events coming to it even after
            // the pointer leaves the line, for example while dragging.
            Mouse.Capture(traceSelectionLine);
            MouseLeftButtonDown?.Invoke(this, sender, eventArguments);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if (MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, sender, eventArguments);
            }
            // Capture is released after subscribers have handled the button-up, so they still see
            // the captured state.
            Mouse.Capture(null);
        }

        private void OnMouseMouseMove(object sender, MouseEventArgs eventArguments)
        {
            MouseMove?.Invoke(this, sender, eventArguments);
        }

        private void OnConfigurationChanged()
        {
            // The view raises this when its ItemDefinition changes, which can turn the trace from
            // hidden to visible.
            SetVisibility();
        }

        private void OnColourChanged(Color colour)
        {
            // Only the trace and origin lines are recoloured; existing sample dots keep the brush
            // they were built with until the next rebuild.
            Brush newColour = new SolidColorBrush(colour);
            traceLine.Stroke = newColour;
            
            if (showOrigin)
            {
                traceOriginLine.Stroke = newColour;
            }
        }

        /// <summary>
        /// The view raises this after scale, offset, time or size changes, so the origin line is
        /// moved to the new zero level and stretched to the current canvas width.
        /// </summary>
        private void OnScaleChanged()
        {
            if (showOrigin)
            {
                traceOriginLine.X1 = 0;
                traceOriginLine.Y1 = channelView.OriginPoint.Y;
                traceOriginLine.X2 = canvas.ActualWidth;
                traceOriginLine.Y2 = channelView.OriginPoint.Y;
            }
        }

        /// <summary>
        /// The view passes its own display point list, the same list Points returns, so the points
        /// used here and in HighlightDisplayDot match.
        /// </summary>
        private void OnDataChanged(IEnumerable<Point> points)
        {
            traceLine.Points.Clear();
            foreach (Point point in points)
            {
                traceLine.Points.Add(point);
            }
            
            if (!allowSelection)
            {
                return;
            }
            // HighlightDisplayDot refills the selection line from the view's points and rebuilds
            // the dots, so both stay aligned with the new trace.
            traceSelectionLine.Points.Clear();
            HighlightDisplayDot(showTraceDot);
            SetVisibility();
        }

        private void SetVisibility()
        {
            // With no ItemDefinition the channel has nothing to show, so every visual is hidden
            // whatever the displayed flag says.
            if (channelView.ItemDefinition == null || !isDisplayed)
            {
                traceLine.Visibility = Visibility.Hidden;
                if (allowSelection)
                {
                    traceSelectionLine.Visibility = Visibility.Hidden;
                    // When dots are off, HighlightDisplayDot has already emptied the dot canvas,
                    // so there is nothing to hide.
                    if (showTraceDot)
                    {
                        foreach (Line dashes in traceDotCanvas.Children)
                        {
                            dashes.Visibility = Visibility.Hidden;
                        }
                    }
                }
                if (showOrigin)
                {
                    traceOriginLine.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                traceLine.Visibility = Visibility.Visible;
                if (allowSelection)
                {
                    if (showTraceDot)
                    {
                        // The line is dimmed to half opacity while dots are shown so the
                        // individual samples stand out.
                        traceLine.Opacity = 0.5;
                        foreach (Line dashes in traceDotCanvas.Children)
                        {
                            dashes.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        traceLine.Opacity = 1;
                        foreach (Line dashes in traceDotCanvas.Children)
                        {
                            dashes.Visibility = Visibility.Hidden;
                        }
                    }
                    traceSelectionLine.Visibility = Visibility.Visible;
                }
                if (showOrigin)
                {
                    traceOriginLine.Visibility = Visibility.Visible;
                }
            }
        }

        private void HighlightDisplayDot(bool isHighlight)
        {
            // Clears old dots and the hit line's points first, so repeated calls never stack
            // duplicate shapes.
            traceDotCanvas.Children.Clear();
            traceSelectionLine.Points.Clear();
            foreach (Point point in channelView.Points)
            {
                traceSelectionLine.Points.Add(point);
            }
            if (isHighlight)
            {
                foreach (Point point in channelView.Points)
                {

                    // Each dot is a vertical segment as long as it is wide, which draws a square
                    // centred on the sample. For example, a thickness of 2 gives traceDotWidth 3,
                    // a segment from Y−1.5 to Y+1.5, and a 3 by 3 square.
                    Line singleDot = new Line();
                    Brush colour = new SolidColorBrush(channelView.Colour);
                    singleDot.Stroke = colour;
                    singleDot.StrokeThickness = traceDotWidth;
                    singleDot.Visibility = isHighlight ? Visibility.Visible : Visibility.Collapsed;
                    singleDot.X1 = point.X;
                    singleDot.X2 = point.X;
                    singleDot.Y1 = point.Y - traceDotWidth / 2;
                    singleDot.Y2 = point.Y + traceDotWidth / 2;
                    traceDotCanvas.Children.Add(singleDot);
                }
            }
        }
        //
        //******************* M E T H O D S   E N D ****************
        #endregion
    }
}
