/*
 * Draws a small scope display: one trace graphic per channel of the assigned MiniScopeView on
 * traceCanvas, over a dashed grid, with a min and a max cursor and a draggable selection area
 * between them on cursorCanvas. Assigning ScopeView does all the setup: it subscribes to the
 * view's events, sends the view the canvas size, and rebuilds the traces and grid. Cursor drags
 * write new positions only into the view. The shapes move only in PositionCursors, which runs only
 * from the view's CursorPositionsChanged event, so the view holds the positions. Canvas resizes
 * move the existing grid lines and pass the new size to the view.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elrivia.Scope
{
    /// <summary>
    /// Interaction logic for MiniScopeControl.xaml
    /// </summary>

    public partial class MiniScopeControl : UserControl
    {
        #region Fields

        private const double TraceThickness = 1.0;

        /// <summary>
        /// CreateGrid fills these with GridDivisions + 1 lines each. ReconfigureGrid moves these
        /// same lines by index instead of making new ones.
        /// </summary>
        private readonly List<Line> gridLinesHoriz = new List<Line>();
        private readonly List<Line> gridLinesVert = new List<Line>();
        private readonly List<ScopeTraceGraphic> traceGraphics = new List<ScopeTraceGraphic>();

        /// <summary>
        /// Drag state: the pointer X on cursorCanvas at mouse-down. Each move adds the total
        /// pointer offset to the positions saved at the grab, rather than adding up the changes
        /// from each move event.
        /// </summary>
        private double cursorGrabPosition;
        private bool isInteractionEnabled;
        /// <summary>
        /// Which cursors the current drag moves. Both are set for a selection-area drag.
        /// </summary>
        private bool maxCursorMoving;
        private bool minCursorMoving;
        private double minCursorPositionAtGrab;
        private double maxCursorPositionAtGrab = 1.0;
        private MiniScopeView miniScopeView;

        #endregion


        #region Constructor

        public MiniScopeControl()
        {
            InitializeComponent();

            traceCanvas.SizeChanged += OnSizeChanged;

            minCursorSelectionArea.MouseLeftButtonDown += OnMinCursorMouseLeftButtonDown;
            minCursorSelectionArea.MouseLeftButtonUp += OnMinCursorMouseLeftButtonUp;
            // One OnMouseMove handler serves all three areas; it reads the moving flags to know
            // which cursors to shift.
            minCursorSelectionArea.MouseMove += OnMouseMove;

            maxCursorSelectionArea.MouseLeftButtonDown += OnMaxCursorMouseLeftButtonDown;
            maxCursorSelectionArea.MouseLeftButtonUp += OnMaxCursorMouseLeftButtonUp;
            maxCursorSelectionArea.MouseMove += OnMouseMove;

            moveSelectionArea.MouseLeftButtonDown += OnMoveSelectionAreaMouseLeftButtonDown;
            moveSelectionArea.MouseLeftButtonUp += OnMoveSelectionAreaMouseLeftButtonUp;
            moveSelectionArea.MouseMove += OnMouseMove;
        }

        #endregion


        #region Public Properties

        public MiniScopeView ScopeView
        {
            get
            {
                return miniScopeView;
            }

            // Detaches the old view's handlers first, so a replaced view no longer drives this
            // control.
            set
            {
                // Stop listening for events on the current MiniScopeView

                if (miniScopeView != null)
                {
                    miniScopeView.CursorPositionsChanged -= OnCursorPositionsChanged;
                    miniScopeView.SelectedTimeRangeChanged -= OnSelectedTimeRangeChanged;
                }

                // Listen for events on the new value

                miniScopeView = value;

                // With null, the control is left unattached, and the traces and grid from the
                // previous view stay on the canvas.
                if (miniScopeView == null)
                {
                    return;
                }

                miniScopeView.CursorPositionsChanged += OnCursorPositionsChanged;
                miniScopeView.SelectedTimeRangeChanged += OnSelectedTimeRangeChanged;

                // Configure new MiniScopeView

                miniScopeView.SetDisplaySize(traceCanvas.ActualWidth, traceCanvas.ActualHeight);

                // Cleanup traces on the canvas

                foreach (ScopeTraceGraphic traceGraphic in traceGraphics)
                {
                    // ClearScopeTraceEvents is called on each old graphic before the list and
                    // canvas are emptied. Clearing the canvas children also removes the previous
                    // grid lines, which CreateGrid then rebuilds.
                    traceGraphic.ClearScopeTraceEvents();
                }

                traceGraphics.Clear();
                traceCanvas.Children.Clear();

                // Create new trace for each channel - invisible until required by control panel events

                foreach (ScopeChannelView channelView in miniScopeView.Channels)
                {
                    // One graphic per channel, drawn with TraceThickness; its initial hidden state
                    // follows the channel's IsDisplayed.
                    ScopeTraceGraphic traceGraphic = new ScopeTraceGraphic(channelView, traceCanvas, TraceThickness, false, false);
                    traceGraphic.UpdateHideTraceStatus(channelView.IsDisplayed);
                    traceGraphics.Add(traceGraphic);
                }

                // Create grid items to canvas

                CreateGrid();
            }
        }


        public bool IsInteractionEnabled
        {
            get
            {
                return isInteractionEnabled;
            }

            // Disabling cursorCanvas stops mouse input to it and its children in WPF, which turns
            // off cursor dragging; the cursors are drawn at half opacity while it is off. The
            // field starts false, but the constructor never runs this setter, so the canvas keeps
            // its initial IsEnabled until the property is set.
            set
            {
                isInteractionEnabled = value;

                if (isInteractionEnabled)
                {
                    cursorCanvas.IsEnabled = true;
                    minCursor.Opacity = 1.0;
                    maxCursor.Opacity = 1.0;
                }
                else
                {
                    cursorCanvas.IsEnabled = false;
                    minCursor.Opacity = 0.5;
                    maxCursor.Opacity = 0.5;
                }
            }
        }

        #endregion


        #region Event Handling

        private void OnSelectedTimeRangeChanged(double minTime, double maxTime)
        {
            double selectedTimeWindow = maxTime - minTime;

            // Shows the selected span with two decimals after the localized label; for example,
            // times 1.5 and 4.0 give "2.50s".
            timeWindowTextBlock.Text = OptiToolsStudio.Resources.StringResources.Strings.miniScopeTimeWindowLabel + " " + selectedTimeWindow.ToString("F2") + "s";
        }

        private void OnCursorPositionsChanged(double minCursorPosition, double maxCursorPosition)
        {
            PositionCursors();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs eventArguments)
        {
            // Size changes before a view is assigned are ignored; the ScopeView setter reads the
            // canvas size itself when a view arrives.
            if (miniScopeView == null)
            {
                return;
            }

            // The grid lines are moved to the new size first, then the view is told the new size.
            ReconfigureGrid();
            miniScopeView.SetDisplaySize(traceCanvas.ActualWidth, traceCanvas.ActualHeight);
        }

        #endregion


        #region Cursor Interaction Handling

        /// <summary>
        /// Records the grab state for both cursors, though only the min flag is set. The mouse is
        /// captured so that moves and the release still reach this rectangle after the pointer
        /// leaves it. The sender must be a Rectangle or the cast throws.
        /// </summary>
        private void OnMinCursorMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            minCursorMoving = true;
            cursorGrabPosition = eventArguments.GetPosition(cursorCanvas).X;
            minCursorPositionAtGrab = miniScopeView.MinCursorPosition;
            maxCursorPositionAtGrab = miniScopeView.MaxCursorPosition;

            Mouse.Capture((Rectangle)sender);
        }

        private void OnMinCursorMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            minCursorMoving = false;

            Mouse.Capture(null);
        }

        /// <summary>
        /// Same as the min-cursor handler, but only the max flag is set.
        /// </summary>
        private void OnMaxCursorMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            maxCursorMoving = true;
            cursorGrabPosition = eventArguments.GetPosition(cursorCanvas).X;
            minCursorPositionAtGrab = miniScopeView.MinCursorPosition;
            maxCursorPositionAtGrab = miniScopeView.MaxCursorPosition;

            Mouse.Capture((Rectangle)sender);
        }

        private void OnMaxCursorMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            maxCursorMoving = false;

            Mouse.Capture(null);
        }

        private void OnMoveSelectionAreaMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // A double-click spans the cursors from 0 to this control's ActualWidth and cancels
            // any drag.
            if (eventArguments.ClickCount == 2)
            {
                // Select the whole width of the display

                miniScopeView.MinCursorPosition = 0.0;
                miniScopeView.MaxCursorPosition = ActualWidth;
                minCursorMoving = false;
                maxCursorMoving = false;
            }
            else
            {
                // A whole-selection drag starts only when the selection is narrower than the
                // canvas by more than 3. On a 300-wide canvas the limit is 297, so a selection of
                // 288 can be dragged and one of 298 cannot.
                if (miniScopeView.MaxCursorPosition - miniScopeView.MinCursorPosition < cursorCanvas.ActualWidth - 3)
                {
                    minCursorMoving = true;
                    maxCursorMoving = true;
                    cursorGrabPosition = eventArguments.GetPosition(cursorCanvas).X;
                    minCursorPositionAtGrab = miniScopeView.MinCursorPosition;
                    maxCursorPositionAtGrab = miniScopeView.MaxCursorPosition;

                    Mouse.Capture((Rectangle)sender);
                }
            }
        }

        private void OnMoveSelectionAreaMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            minCursorMoving = true;
            maxCursorMoving = true;

            // Releases the capture taken when the drag began. The moving flags are cleared by the
            // next move event that arrives without the left button pressed.
            Mouse.Capture(null);
        }

        private void OnMouseMove(object sender, MouseEventArgs eventArguments)
        {
            if (miniScopeView == null)
            {
                return;
            }

            // Check if min and max are close together or far apart

            if (miniScopeView.MaxCursorPosition - miniScopeView.MinCursorPosition >= cursorCanvas.ActualWidth - 3)
            {
                // Uses the same width-minus-3 test as the selection-area mouse-down, so the resize
                // pointer appears only when the selection can be dragged.
                moveSelectionArea.Cursor = Cursors.Arrow;
            }
            else
            {
                moveSelectionArea.Cursor = Cursors.SizeWE;
            }

            // Check if the left mouse button is held down

            if (eventArguments.LeftButton == MouseButtonState.Pressed)
            {
                double newMinCursorPosition = miniScopeView.MinCursorPosition;
                double newMaxCursorPosition = miniScopeView.MaxCursorPosition;
                // Example: grabbed at X 100 with the cursors at 50 and 150, moving the pointer to
                // 130 gives an offset of 30, so a selection drag proposes 80 and 180.
                double cursorOffset = eventArguments.GetPosition(cursorCanvas).X - cursorGrabPosition;

                if (minCursorMoving)
                {
                    newMinCursorPosition = minCursorPositionAtGrab + cursorOffset;
                }

                if (maxCursorMoving)
                {
                    newMaxCursorPosition = maxCursorPositionAtGrab + cursorOffset;
                }

                // A proposal that goes below 0, goes past ActualWidth, or puts min at or past max
                // is dropped whole. The view keeps its last valid positions, so a dragged
                // selection stops at the edge rather than shrinking.
                if (newMinCursorPosition >= 0.0
                    && newMinCursorPosition < newMaxCursorPosition
                    && newMaxCursorPosition <= ActualWidth)
                {
                    miniScopeView.MinCursorPosition = newMinCursorPosition;
                    miniScopeView.MaxCursorPosition = newMaxCursorPosition;
                }

                // CursorsMoving stays true on every move with the left button down. It is cleared,
                // along with both moving flags, on the first move without the button.
                miniScopeView.CursorsMoving = true;
            }
            else
            {
                minCursorMoving = false;
                maxCursorMoving = false;
                miniScopeView.CursorsMoving = false;
            }
        }

        /// <summary>
        /// Lays out the shapes from the view's positions. For example, with a canvas of 300, min 50
        /// and max 200, the left shadow is 50 wide, the right shadow and right offset are 100, and
        /// the selection area spans 50 to 200.
        /// </summary>
        private void PositionCursors()
        {
            // Move min cursor and shadow

            minCursorShadow.Width = miniScopeView.MinCursorPosition;
            minCursor.SetValue(Canvas.LeftProperty, miniScopeView.MinCursorPosition);

            // Move max cursor and shadow

            maxCursorShadow.Width = traceCanvas.ActualWidth - miniScopeView.MaxCursorPosition;
            maxCursor.SetValue(Canvas.RightProperty, traceCanvas.ActualWidth - miniScopeView.MaxCursorPosition);

            // Move selection area

            moveSelectionArea.Width = miniScopeView.MaxCursorPosition - miniScopeView.MinCursorPosition;
            moveSelectionArea.SetValue(Canvas.LeftProperty, miniScopeView.MinCursorPosition);
        }

        #endregion


        #region Grid Line Configuration

        /// <summary>
        /// Builds GridDivisions + 1 evenly spaced dashed lines in each direction; 4 divisions over
        /// a height of 100 put horizontal lines at 0, 25, 50, 75 and 100. It uses the canvas size
        /// at the moment the view is assigned, so lines made before layout stay collapsed until
        /// SizeChanged runs ReconfigureGrid.
        /// </summary>
        private void CreateGrid()
        {
            double gridWidth = traceCanvas.ActualWidth;
            double gridHeight = traceCanvas.ActualHeight;

            gridLinesHoriz.Clear();
            gridLinesVert.Clear();

            // One dash collection and one brush are shared by every grid line.
            DoubleCollection gridLineDashStyle = new DoubleCollection
            {
                0.5,
                1.0
            };

            Brush gridLineBrush = Brushes.DarkGray;

            // Draw horizontal grid lines

            for (int lineIndex = 0; lineIndex <= miniScopeView.GridDivisions; lineIndex++)
            {
                double yPos = gridHeight * lineIndex / miniScopeView.GridDivisions;

                var gridLine = new Line
                {
                    StrokeThickness = 0.5,
                    StrokeDashArray = gridLineDashStyle,
                    Stroke = gridLineBrush,
                    X1 = 0,
                    Y1 = yPos,
                    X2 = gridWidth,
                    Y2 = yPos
                };
                traceCanvas.Children.Add(gridLine);

                gridLinesHoriz.Add(gridLine);
            }

            // Draw vertical grid lines

            for (int lineIndex = 0; lineIndex <= miniScopeView.GridDivisions; lineIndex++)
            {
                double xPos = gridWidth * lineIndex / miniScopeView.GridDivisions;

                var gridLine = new Line
                {
                    StrokeThickness = 0.5,
                    StrokeDashArray = gridLineDashStyle,
                    Stroke = gridLineBrush,
                    X1 = xPos,
                    Y1 = 0,
                    X2 = xPos,
                    Y2 = gridHeight
                };
                traceCanvas.Children.Add(gridLine);

                gridLinesVert.Add(gridLine);
            }
        }


        /// <summary>
        /// Repositions the lines made by CreateGrid with the same spacing. It indexes those lists
        /// up to GridDivisions, so it relies on GridDivisions being unchanged since the view was
        /// assigned.
        /// </summary>
        private void ReconfigureGrid()
        {
            double gridWidth = traceCanvas.ActualWidth;
            double gridHeight = traceCanvas.ActualHeight;

            // Change horizontal grid lines

            for (int lineIndex = 0; lineIndex <= miniScopeView.GridDivisions; lineIndex++)
            {
                double yPos = gridHeight * lineIndex / miniScopeView.GridDivisions;

                gridLinesHoriz[lineIndex].X1 = 0;
                gridLinesHoriz[lineIndex].Y1 = yPos;
                gridLinesHoriz[lineIndex].X2 = gridWidth;
                gridLinesHoriz[lineIndex].Y2 = yPos;
            }

            // Change vertical grid lines

            for (int lineIndex = 0; lineIndex <= miniScopeView.GridDivisions; lineIndex++)
            {
                double xPos = gridWidth * lineIndex / miniScopeView.GridDivisions;

                gridLinesVert[lineIndex].X1 = xPos;
                gridLinesVert[lineIndex].Y1 = 0;
                gridLinesVert[lineIndex].X2 = xPos;
                gridLinesVert[lineIndex].Y2 = gridHeight;
            }
        }

        #endregion
    }
}
