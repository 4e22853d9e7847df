/*
 * Draws one ScopeChannelView on a WPF canvas: a polyline for the trace, an optional dashed
 * horizontal line at the channel's zero, and, when selection is allowed, a wide transparent copy
 * of the trace that takes mouse input plus a child canvas of per-sample dots. The constructor
 * subscribes to the channel's events and copies its current points; afterwards DataChanged refills
 * the polylines, ScaleChanged moves the origin line and ColourChanged restyles. SetVisibility
 * decides what shows from the channel's ItemDefinition, the displayed flag and the dot setting.
 * ClearScopeTraceEvents detaches the handlers but leaves the shapes on the canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elrivia.Scope
{
    public class ScopeTraceGraphic
    {
        /// <summary>
        /// Stroke width of the transparent selection line, giving a wider hit area than the drawn
        /// trace.
        /// </summary>
        private const double TraceSelectionThickness = 10;

        private readonly bool allowSelection;
        private readonly Canvas canvas;
        private readonly ScopeChannelView channelView;
        private readonly bool showOrigin;
        private readonly Canvas traceDotCanvas = new Canvas();
        /// <summary>
        /// Replaced in the constructor by trace thickness plus one; each dot is a vertical segment
        /// of this length drawn with this stroke, so it is square.
        /// </summary>
        private readonly double TraceDotWidth = 3;
        private readonly Polyline traceLine = new Polyline();
        private readonly Line traceOriginLine = new Line();
        private readonly Polyline traceSelectionLine = new Polyline();
        private int drawingPriority;
        private bool isDisplayed = true;
        private bool showTraceDot;

        public ScopeTraceGraphic( ScopeChannelView channelView, Canvas canvas , double traceThickness, bool showOrigin, bool allowSelection )
        {
            this.canvas = canvas;
            this.channelView = channelView;
            this.showOrigin = showOrigin;
            this.allowSelection = allowSelection;
            TraceDotWidth = traceThickness + 1;

            channelView.ColourChanged += OnColourChanged;
            channelView.DataChanged += OnDataChanged;
            channelView.ScaleChanged += OnScaleChanged;
            channelView.ConfigurationChanged += OnConfigurationChanged;
            channelView.DisplayedStateChanged += OnDisplayedStateChanged;

            if( allowSelection == true )
            {

                // The dot canvas takes the canvas size only at construction.
                traceDotCanvas.Height = canvas.ActualHeight;
                traceDotCanvas.Width = canvas.ActualWidth;
                canvas.Children.Add(traceDotCanvas);



                traceSelectionLine.Stroke = Brushes.White;
                // Opacity 0 hides the line but leaves it hit-testable, so presses near the trace
                // reach these handlers.
                traceSelectionLine.Opacity = 0;
                traceSelectionLine.StrokeThickness = TraceSelectionThickness;
                traceSelectionLine.Cursor = Cursors.Hand;
                traceSelectionLine.Visibility = Visibility.Collapsed;
                traceSelectionLine.MouseLeftButtonDown += OnMouseLeftButtonDown;
                traceSelectionLine.MouseLeftButtonUp += OnMouseLeftButtonUp;
                traceSelectionLine.MouseMove += OnMouseMouseMove;
                canvas.Children.Add(traceSelectionLine);
            }

            var traceBrush = new SolidColorBrush(channelView.Colour);
            traceLine.Stroke = traceBrush;
            traceLine.StrokeThickness = traceThickness;
            // The visible trace ignores the mouse, so presses reach the selection line even though
            // the trace is added above it.
            traceLine.IsHitTestVisible = false;
            canvas.Children.Add(traceLine);
            foreach (Point point in channelView.Points)
            {
                traceLine.Points.Add(point);
                // The selection line gets the points even when selection is off, though it is then
                // never added to the canvas.
                traceSelectionLine.Points.Add(point);
            }
            // Starts hidden; SetVisibility at the end of the constructor shows it once the channel
            // has an item definition.
            traceLine.Visibility = Visibility.Collapsed;

            if (showOrigin)
            {
                var dashArray = new DoubleCollection {5, 5};
                traceOriginLine.Stroke = traceBrush;
                traceOriginLine.StrokeThickness = 0.5*traceThickness;
                traceOriginLine.StrokeDashArray = dashArray;
                canvas.Children.Add(traceOriginLine);
                traceOriginLine.X1 = 0;
                traceOriginLine.Y1 = channelView.OriginPoint.Y;
                // The origin line spans the canvas width as measured now; OnScaleChanged measures
                // it again.
                traceOriginLine.X2 = canvas.ActualWidth;
                traceOriginLine.Y2 = channelView.OriginPoint.Y;
                traceOriginLine.Visibility = Visibility.Visible;
            }
            SetVisibility();
        }

        public bool ShowSampleDot
        {
            set
            {

                // Turning dots on builds them from the channel's current points; turning them off
                // just clears them.
                if (showTraceDot == value)
                    return;

                showTraceDot = value;

                HighlightDisplayDot(showTraceDot);

                SetVisibility();
            }
        }

        public int DrawingPriority
        {
            get { return drawingPriority; }
            set
            {
                drawingPriority = value;
                // One z-index for the trace, selection line and origin line keeps them together
                // relative to other traces.
                traceLine.SetValue(Panel.ZIndexProperty, drawingPriority);
                if (allowSelection == true)
                {
                    traceSelectionLine.SetValue(Panel.ZIndexProperty, drawingPriority);
                }
                if (showOrigin == true)
                {
                    traceOriginLine.SetValue(Panel.ZIndexProperty, drawingPriority);
                }
            }
        }

        public event MouseLeftButtonDownEventHandler MouseLeftButtonDown;

        public event MouseLeftButtonUpEventHandler MouseLeftButtonUp;

        public event MouseMoveEventHandler MouseMove;

        public void ClearScopeTraceEvents()
        {
            // Without this the channel view keeps references to this graphic through its events
            // and keeps updating its shapes.
            channelView.ColourChanged -= OnColourChanged;
            channelView.DataChanged -= OnDataChanged;
            channelView.ScaleChanged -= OnScaleChanged;
            channelView.ConfigurationChanged -= OnConfigurationChanged;
            channelView.DisplayedStateChanged -= OnDisplayedStateChanged;

            if (allowSelection == true)
            {
                traceSelectionLine.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                traceSelectionLine.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                traceSelectionLine.MouseMove -= OnMouseMouseMove;
            }
        }


        public void UpdateHideTraceStatus(bool isDisplayed)
        {
            this.isDisplayed = isDisplayed;
            SetVisibility();
        }

        private void OnDisplayedStateChanged(bool isDisplayed)
        {
            UpdateHideTraceStatus(isDisplayed);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // Capture keeps move and up events coming to this line after the pointer leaves its
            // narrow hit area; it is released once MouseLeftButtonUp subscribers have run.
            Mouse.Capture(traceSelectionLine);
            if (MouseLeftButtonDown != null)
            {
                // Passes this graphic first so one handler can serve several traces.
                MouseLeftButtonDown(this, sender, eventArguments);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if (MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, sender, eventArguments);
            }

            Mouse.Capture(null);
        }

        private void OnMouseMouseMove(object sender, MouseEventArgs eventArguments)
        {
            if (MouseMove != null)
            {
                MouseMove(this, sender, eventArguments);
            }
        }

        private void OnConfigurationChanged()
        {
            SetVisibility();
        }

        private void OnColourChanged(Color colour)
        {
            // Dots keep the colour they were built with until HighlightDisplayDot runs again.
            var brush = new SolidColorBrush(colour);
            traceLine.Stroke = brush;
            if (showOrigin)
            {
                traceOriginLine.Stroke = brush;
            }
        }

        private void OnScaleChanged()
        {
            // Trace points need no update here, since the scale and offset setters also rebuild
            // points and raise DataChanged.
            if (!showOrigin)
            {
                return;
            }
            traceOriginLine.X1 = 0;
            traceOriginLine.Y1 = channelView.OriginPoint.Y;
            traceOriginLine.X2 = canvas.ActualWidth;
            traceOriginLine.Y2 = channelView.OriginPoint.Y;
        }

        private void OnDataChanged(System.Collections.Generic.IEnumerable<Point> points)
        {
            traceLine.Points.Clear();
            foreach (Point point in points)
            {
                traceLine.Points.Add(point);
            }

            // Without selection there are no dots or selection line, so only the visible trace
            // changes.
            if (!allowSelection)
            {
                return;
            }
            traceSelectionLine.Points.Clear();
            foreach (Point point in points)
            {
                traceSelectionLine.Points.Add(point);
            }
            // Dots are rebuilt from the channel on every data change, so they follow new samples
            // and rescaling.
            HighlightDisplayDot(showTraceDot);
            SetVisibility();
        }

        private void SetVisibility()
        {
            // Everything is hidden until the channel has an item definition and while the display
            // flag is off.
            if (channelView.ItemDefinition == null || !isDisplayed)
            {
                traceLine.Visibility = Visibility.Collapsed;
                if (allowSelection)
                {
                    traceSelectionLine.Visibility = Visibility.Collapsed;
                    if (showTraceDot == true)
                    {
                        // The dot canvas holds only Line children, so the cast in this loop holds.
                        foreach (Line line in traceDotCanvas.Children)
                        {
                            line.Visibility = Visibility.Collapsed;
                        }

                    }
                }
                if (showOrigin)
                {
                    traceOriginLine.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                traceLine.Visibility = Visibility.Visible;
                if (allowSelection)
                {
                    if (showTraceDot == true)
                    {
                        // With dots shown the trace is dimmed to half opacity so the dots stand
                        // out.
                        traceLine.Opacity = 0.5;
                        foreach (Line line in traceDotCanvas.Children)
                        {
                            line.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        traceLine.Opacity = 1;
                        foreach (Line line in traceDotCanvas.Children)
                        {
                            line.Visibility = Visibility.Collapsed;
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

        void HighlightDisplayDot(bool isHighlight)
        {
            // Old dots are cleared first, so a false argument just removes them.
            traceDotCanvas.Children.Clear();

            if (isHighlight == true)
            {
                // The selection line is refilled from the channel too, matching the dots.
                traceSelectionLine.Points.Clear();
                foreach (Point point in channelView.Points)
                {
                    traceSelectionLine.Points.Add(point);

                    Line newLine = new Line();

                    SolidColorBrush dotBrush = new SolidColorBrush(channelView.Colour);

                    newLine.Stroke = dotBrush;
                    newLine.StrokeThickness = TraceDotWidth;
                    newLine.Visibility = (isHighlight == true) ? Visibility.Visible : Visibility.Collapsed;

                    newLine.X1 = point.X;
                    newLine.X2 = point.X;

                    // A vertical segment centred on the sample: with thickness 2 the dot width is
                    // 3, running from Y − 1.5 to Y + 1.5 with a 3-pixel stroke.
                    newLine.Y1 = point.Y - (TraceDotWidth / 2);
                    newLine.Y2 = point.Y + (TraceDotWidth / 2);

                    traceDotCanvas.Children.Add(newLine);
                }

            }

        }

        public delegate void MouseLeftButtonDownEventHandler( ScopeTraceGraphic graphic, object sender, MouseButtonEventArgs eventArguments );

        public delegate void MouseLeftButtonUpEventHandler(ScopeTraceGraphic graphic, object sender, MouseButtonEventArgs eventArguments);

        public delegate void MouseMoveEventHandler(ScopeTraceGraphic graphic, object sender, MouseEventArgs eventArguments);
    }
}
