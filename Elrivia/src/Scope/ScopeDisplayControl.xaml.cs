/*
 * Draws an oscilloscope-style display for up to four channels on WPF canvases: a dashed grid, one
 * trace graphic per channel, per-channel offset arrows and scale labels, trigger delay and level
 * arrows, and two vertical time cursors with time tags. All positions live on the ScopeView given
 * through the ScopeView property. The control reads them to lay out its elements and writes them
 * back as the user drags. Assigning a view detaches the old one, rebuilds the traces and grid, and
 * subscribes to the view's events. Those events, and canvas size changes, call ConfigureTraces,
 * ConfigureTrigger and PositionCursor to redraw. Every drag follows one pattern: mouse-down saves
 * the mouse point and the dragged value, OnMouseMove adds the mouse displacement to that saved
 * value, and mouse-up or a move with the button released clears the moving flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elrivia.Scope
{
    /// <summary>
    /// Interaction logic for ScopeDisplayControl.xaml
    /// </summary>
    public partial class ScopeDisplayControl : UserControl
    {
        private const double TraceThickness = 2d;
        private const string TimeDiffSymbol = "Δ";

        /// <summary>
        /// One flag per channel, index-aligned with channelOffsetArrows and channelTextBlocks; a
        /// flag is true while that channel's offset is being dragged, whether by its arrow or by
        /// its trace.
        /// </summary>
        private readonly List<Boolean> channelOffsetArrowMoving = new List<Boolean>();
        private readonly List<ScopeArrowGraphic> channelOffsetArrows = new List<ScopeArrowGraphic>();

        private readonly List<TextBlock> channelTextBlocks = new List<TextBlock>();
        /// <summary>
        /// Holds the same ScopeTraceGraphic instances as traceGraphics, in channel order; this list
        /// is used to detach trace events and to set the sample dot, the other to find a graphic's
        /// channel index.
        /// </summary>
        private readonly List<ScopeTraceGraphic> graphics = new List<ScopeTraceGraphic>();
        private readonly List<Line> gridLinesHoriz = new List<Line>();
        private readonly List<Line> gridLinesVert = new List<Line>();

        private readonly List<ScopeTraceGraphic> traceGraphics = new List<ScopeTraceGraphic>();

        /// <summary>
        /// A single value for all channels: it holds the offset of whichever channel was grabbed
        /// last.
        /// </summary>
        private double channelOffsetPositionAtGrab;
        /// <summary>
        /// Measured in mainDisplayCanvas coordinates, unlike mouseGrabPosition, which is taken
        /// relative to traceCanvas.
        /// </summary>
        private double cursorGrabPosition;
        private Boolean cursorMoving;
        private double leftCursorPositionAtGrab;

        // Positions at grab
        private Point mouseGrabPosition;
        private ScopeView scopeView;

        private double rightCursorPositionAtGrab = 1d;

        private Boolean triggerDelayArrowMoving;
        private double triggerDelayPositionAtGrab;

        private Boolean triggerOffsetArrowMoving;
        private double triggerOffsetPositionAtGrab;

        /// <summary>
        /// Number of decimals for time tags below 60 s; OnTimeBaseChanged switches it between 2 and
        /// 3.
        /// </summary>
        private int timeTagDecimalPlaces = 2;

        /// <summary>
        /// Wires the canvas size handler and gathers the four XAML labels and arrows into
        /// index-aligned lists, so index i means channel i throughout. The lists always have four
        /// entries, so loops bounded by scopeView.ChannelCount rely on that count being at most
        /// four.
        /// </summary>
        public ScopeDisplayControl()
        {
            InitializeComponent();
            traceCanvas.SizeChanged += OnSizeChanged;
            channelTextBlocks.Add(channel1TextBlock);
            channelTextBlocks.Add(channel2TextBlock);
            channelTextBlocks.Add(channel3TextBlock);
            channelTextBlocks.Add(channel4TextBlock);
            channelOffsetArrows.Add(channel1OffsetArrow);
            channelOffsetArrows.Add(channel2OffsetArrow);
            channelOffsetArrows.Add(channel3OffsetArrow);
            channelOffsetArrows.Add(channel4OffsetArrow);
            channelOffsetArrowMoving.Add(false);
            channelOffsetArrowMoving.Add(false);
            channelOffsetArrowMoving.Add(false);
            channelOffsetArrowMoving.Add(false);
            moveSelectionArea.MouseLeftButtonDown += OnMoveSelectionAreaMouseLeftButtonDown;
            moveSelectionArea.MouseLeftButtonUp += OnMoveSelectionAreaMouseLeftButtonUp;
            moveSelectionArea.MouseMove += OnMouseMove;
            // WPF does not route mouse input to a disabled element, so the drag handlers attached
            // to these two arrows in the ScopeView setter do nothing while IsEnabled stays false.
            triggerDelayArrow.IsEnabled = false;
            triggerOffsetArrow.IsEnabled = false;
        }

        public ScopeView ScopeView
        {
            get => scopeView;
            set
            {
                // Removes every handler from the old view, its channels and the controls before
                // switching. Without this, reassigning the view would leave the control listening
                // to two views and would double the mouse handlers.
                if (scopeView != null)
                {
                    scopeView.TimeBaseChanged -= OnTimeBaseChanged;
                    scopeView.SelectedChannelChanged -= OnSelectedChannelChanged;
                    scopeView.TriggerSettingsChanged -= OnTriggerSettingsChanged;
                    foreach (var channel in scopeView.Channels)
                    {
                        channel.ConfigurationChanged -= OnChannelConfigurationChanged;
                        channel.ScaleChanged -= OnChannelScaleChanged;
                        channel.DisplayedStateChanged -= OnDisplayedStateChanged;
                    }

                    cursorSelectionLine.MouseLeftButtonDown -= OnCursorMouseLeftButtonDown;
                    cursorSelectionLine.MouseLeftButtonUp -= OnCursorMouseLeftButtonUp;
                    mouseSelectionRectangle.MouseMove -= OnMouseMove;
                    cursorSelectionLine.MouseMove -= OnMouseMove;
                    cursorRightSelectionLine.MouseLeftButtonDown -= OnCursorMouseRightButtonDown;
                    cursorRightSelectionLine.MouseLeftButtonUp -= OnCursorMouseRightButtonUp;
                    cursorRightSelectionLine.MouseMove -= OnMouseMove;
                    for (var i = 0; i < scopeView.ChannelCount; i++)
                    {
                        channelOffsetArrows[i].MouseLeftButtonDown -= OnChannelOffsetArrowMouseLeftButtonDown;
                        channelOffsetArrows[i].MouseLeftButtonUp -= OnChannelOffsetArrowMouseLeftButtonUp;
                        channelOffsetArrows[i].MouseMove -= OnMouseMove;
                        channelTextBlocks[i].MouseLeftButtonDown -= OnChannelTextBlockMouseLeftButtonDown;
                    }

                    triggerOffsetArrow.MouseLeftButtonDown -= OnTriggerOffsetArrowMouseLeftButtonDown;
                    triggerOffsetArrow.MouseLeftButtonUp -= OnTriggerOffsetArrowMouseLeftButtonUp;
                    triggerOffsetArrow.MouseMove -= OnMouseMove;
                    triggerDelayArrow.MouseLeftButtonDown -= OnTriggerDelayArrowMouseLeftButtonDown;
                    triggerDelayArrow.MouseLeftButtonUp -= OnTriggerDelayArrowMouseLeftButtonUp;
                    triggerDelayArrow.MouseMove -= OnMouseMove;
                }

                scopeView = value;
                if (scopeView == null)
                {
                    return;
                }

                // Pushes the canvas size to the view first, so later reads of view positions use
                // the current size. The right cursor then starts at the right edge of the canvas.
                scopeView.SetDisplaySize(traceCanvas.ActualWidth, traceCanvas.ActualHeight);
                scopeView.RightLineCursorPosition = traceCanvas.ActualWidth;
                scopeView.TimeBaseChanged += OnTimeBaseChanged;
                scopeView.SelectedChannelChanged += OnSelectedChannelChanged;
                scopeView.TriggerSettingsChanged += OnTriggerSettingsChanged;
                // Clearing the canvas removes the old grid lines and trace visuals together. It
                // runs before the new trace graphics are constructed below, which receive
                // traceCanvas, and before CreateGrid adds fresh lines.
                traceGraphics.Clear();
                traceCanvas.Children.Clear();

                // Old graphics drop their event wiring before the list is emptied.
                foreach (var graph in graphics)
                {
                    graph.ClearScopeTraceEvents();
                }

                graphics.Clear();
                foreach (var channel in scopeView.Channels)
                {
                    var graphic = new ScopeTraceGraphic(channel, traceCanvas, TraceThickness, true, true);
                    graphic.UpdateHideTraceStatus(channel.IsDisplayed);
                    graphic.MouseLeftButtonDown += OnScopeTraceMouseLeftButtonDown;
                    graphic.MouseLeftButtonUp += OnScopeTraceMouseLeftButtonUp;
                    graphic.MouseMove += OnScopeTraceMouseMove;
                    traceGraphics.Add(graphic);
                    graphics.Add(graphic);
                    channel.ConfigurationChanged += OnChannelConfigurationChanged;
                    channel.ScaleChanged += OnChannelScaleChanged;
                    channel.DisplayedStateChanged += OnDisplayedStateChanged;
                }

                for (var i = 0; i < scopeView.ChannelCount; i++)
                {
                    // Each label gets the channel colour at full opacity. Each arrow gets its own
                    // brush instance at 0.7 opacity, so the opacity does not carry over to the
                    // label.
                    channelTextBlocks[i].Foreground = new SolidColorBrush(scopeView.GetChannel(i).Colour);
                    Brush brush = new SolidColorBrush(scopeView.GetChannel(i).Colour);
                    brush.Opacity = 0.7;
                    channelOffsetArrows[i].Brush = brush;
                }

                // The grid and the channel, trigger and cursor layout are built before the control
                // handlers are attached again. PositionCursor(false) does not change the right
                // time tag's visibility.
                CreateGrid();
                ConfigureTraces();
                ConfigureTrigger();
                PositionCursor(false);
                cursorSelectionLine.MouseLeftButtonDown += OnCursorMouseLeftButtonDown;
                cursorSelectionLine.MouseLeftButtonUp += OnCursorMouseLeftButtonUp;
                mouseSelectionRectangle.MouseMove += OnMouseMove;
                cursorSelectionLine.MouseMove += OnMouseMove;
                cursorRightSelectionLine.MouseLeftButtonDown += OnCursorMouseRightButtonDown;
                cursorRightSelectionLine.MouseLeftButtonUp += OnCursorMouseRightButtonUp;
                cursorRightSelectionLine.MouseMove += OnMouseMove;
                for (var i = 0; i < scopeView.ChannelCount; i++)
                {
                    channelOffsetArrows[i].MouseLeftButtonDown += OnChannelOffsetArrowMouseLeftButtonDown;
                    channelOffsetArrows[i].MouseLeftButtonUp += OnChannelOffsetArrowMouseLeftButtonUp;
                    channelOffsetArrows[i].MouseMove += OnMouseMove;
                    channelTextBlocks[i].MouseLeftButtonDown += OnChannelTextBlockMouseLeftButtonDown;
                }

                triggerOffsetArrow.MouseLeftButtonDown += OnTriggerOffsetArrowMouseLeftButtonDown;
                triggerOffsetArrow.MouseLeftButtonUp += OnTriggerOffsetArrowMouseLeftButtonUp;
                triggerOffsetArrow.MouseMove += OnMouseMove;
                triggerDelayArrow.MouseLeftButtonDown += OnTriggerDelayArrowMouseLeftButtonDown;
                triggerDelayArrow.MouseLeftButtonUp += OnTriggerDelayArrowMouseLeftButtonUp;
                triggerDelayArrow.MouseMove += OnMouseMove;
            }
        }

        /// <summary>
        /// Write-only; it forwards the flag to every trace graphic.
        /// </summary>
        public Boolean HighlightSample
        {
            set
            {
                foreach (var gra in graphics)
                {
                    gra.ShowSampleDot = value;
                }
            }
        }

        /// <summary>
        /// Raised from OnSizeChanged on each size change once a view is set. It passes true when
        /// the canvas has non-zero width and false when the width is zero.
        /// </summary>
        public event InitialFinishedEventHandler InitialFinishedChanged;

        private void OnDisplayedStateChanged(Boolean isDisplayed)
        {
            ConfigureTraces();
        }

        /// <summary>
        /// The selected channel's trace gets DrawingPriority 1 and its arrow ZIndex 1; every other
        /// channel gets 0, so the selected arrow is drawn above the other arrows.
        /// </summary>
        private void OnSelectedChannelChanged(int channel)
        {
            for (int i = 0; i < scopeView.ChannelCount; i++)
            {
                if (i == channel)
                {
                    traceGraphics[i].DrawingPriority = 1;
                    channelOffsetArrows[i].SetValue(Panel.ZIndexProperty, 1);
                }
                else
                {
                    traceGraphics[i].DrawingPriority = 0;
                    channelOffsetArrows[i].SetValue(Panel.ZIndexProperty, 0);
                }
            }
        }

        /// <summary>
        /// Clicking a trace selects its channel and starts an offset drag, the same way as grabbing
        /// the channel's arrow. Unlike the arrow handler, it does not capture the mouse.
        /// </summary>
        private void OnScopeTraceMouseLeftButtonDown(ScopeTraceGraphic graphic, object sender,
            MouseButtonEventArgs eventArguments)
        {
            // IndexOf gives -1 for a graphic not in the list. SelectedChannel is assigned before
            // the range check, which guards only the flag list.
            int channel = traceGraphics.IndexOf(graphic);
            scopeView.SelectedChannel = channel;
            mouseGrabPosition = eventArguments.GetPosition(traceCanvas);
            if (channel >= 0 && channel < scopeView.ChannelCount)
            {
                channelOffsetPositionAtGrab = scopeView.GetChannel(channel).ChannelOffsetPosition;
                channelOffsetArrowMoving[channel] = true;
            }
        }

        private void OnScopeTraceMouseLeftButtonUp(ScopeTraceGraphic graphic, object sender,
            MouseButtonEventArgs eventArguments)
        {
            int channel = traceGraphics.IndexOf(graphic);
            if (channel >= 0 && channel < scopeView.ChannelCount)
            {
                channelOffsetArrowMoving[channel] = false;
            }
        }

        /// <summary>
        /// While the button is held, each flagged channel's offset becomes the grab offset plus the
        /// vertical mouse displacement. Example: grab offset 120, grab Y 200, pointer at Y 230
        /// gives an offset of 150. A move with the button up clears every channel flag.
        /// </summary>
        private void OnScopeTraceMouseMove(ScopeTraceGraphic graphic, object sender, MouseEventArgs eventArguments)
        {
            if (eventArguments.LeftButton == MouseButtonState.Pressed)
            {
                for (var i = 0; i < scopeView.ChannelCount; i++)
                {
                    if (channelOffsetArrowMoving[i])
                    {
                        var channelMovement = eventArguments.GetPosition(traceCanvas).Y - mouseGrabPosition.Y;

                        scopeView.GetChannel(i).ChannelOffsetPosition = channelOffsetPositionAtGrab + channelMovement;
                    }
                }
            }
            else
            {
                for (var i = 0; i < scopeView.ChannelCount; i++)
                {
                    channelOffsetArrowMoving[i] = false;
                }
            }
        }

        /// <summary>
        /// Same grab as for a trace, but the arrow captures the mouse, so OnMouseMove keeps
        /// receiving moves through the arrow even after the pointer leaves it.
        /// </summary>
        private void OnChannelOffsetArrowMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            int channel = channelOffsetArrows.IndexOf((ScopeArrowGraphic) sender);
            scopeView.SelectedChannel = channel;
            mouseGrabPosition = eventArguments.GetPosition(traceCanvas);
            if (channel >= 0 && channel < scopeView.ChannelCount)
            {
                channelOffsetPositionAtGrab = scopeView.GetChannel(channel).ChannelOffsetPosition;
                channelOffsetArrowMoving[channel] = true;
            }

            Mouse.Capture((ScopeArrowGraphic) sender);
        }

        private void OnChannelOffsetArrowMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            int channel = channelOffsetArrows.IndexOf((ScopeArrowGraphic) sender);
            if (channel >= 0 && channel < scopeView.ChannelCount)
            {
                channelOffsetArrowMoving[channel] = false;
            }

            Mouse.Capture(null);
        }

        /// <summary>
        /// A double-click resets the cursors to span the whole canvas, from 0 to its width, and
        /// shows the right time tag.
        /// </summary>
        private void OnMoveSelectionAreaMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (eventArguments.ClickCount == 2)
            {
                scopeView.CursorPosition = 0;
                scopeView.RightLineCursorPosition = traceCanvas.ActualWidth;
                PositionCursor(true);
                cursorMoving = false;
                return;
            }

            // Sliding the selection only starts when the cursors are closer together than the
            // canvas width minus 3 px. Example with width 800: cursors at 0 and 800 give 800, not
            // below 797, so no drag starts; cursors at 100 and 500 give 400, so the drag starts.
            if (!(Math.Abs(scopeView.RightLineCursorPosition - scopeView.CursorPosition) < traceCanvas.ActualWidth - 3d))
            {
                return;
            }

            cursorMoving = true;
            // Both cursor positions are saved so that each move shifts them by the same amount.
            cursorGrabPosition = eventArguments.GetPosition(mainDisplayCanvas).X;
            leftCursorPositionAtGrab = scopeView.CursorPosition;
            rightCursorPositionAtGrab = scopeView.RightLineCursorPosition;
            Mouse.Capture((Rectangle) sender);
        }

        private void OnMoveSelectionAreaMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            cursorMoving = true;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Shared move handler for every draggable element: the cursor lines, the selection area
        /// and all arrows. It also runs the offset and trigger updates.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs eventArguments)
        {
            if (scopeView == null)
            {
                return;
            }

            // The pointer shape uses the same 3 px threshold as the mouse-down check. It shows a
            // resize arrow only when the selection area can be slid.
            if (Math.Abs(scopeView.RightLineCursorPosition - scopeView.CursorPosition) >
                traceCanvas.ActualWidth - 3d)
            {
                moveSelectionArea.Cursor = Cursors.Arrow;
            }
            else
            {
                moveSelectionArea.Cursor = Cursors.SizeWE;
            }

            if (eventArguments.LeftButton == MouseButtonState.Pressed)
            {
                if (cursorMoving && scopeView != null)
                {
                    var frameworkElement = sender as FrameworkElement;
                    // An element with a Tag is treated as a single cursor line: Tag 0 moves the
                    // left cursor to the pointer X and Tag 1 moves the right cursor. An element
                    // without a Tag takes the else branch, which slides both cursors together.
                    if (frameworkElement?.Tag != null)
                    {
                        int cursorIndex = Convert.ToInt16(frameworkElement.Tag);
                        if (cursorIndex == 0)
                        {
                            scopeView.CursorPosition = eventArguments.GetPosition(traceCanvas).X;
                        }
                        else if (cursorIndex == 1)
                        {
                            scopeView.RightLineCursorPosition = eventArguments.GetPosition(traceCanvas).X;
                        }
                    }
                    else
                    {
                        var cursorPosition = scopeView.CursorPosition;
                        var rightCursorPosition = scopeView.RightLineCursorPosition;

                        // Displacement is measured in mainDisplayCanvas coordinates, the same
                        // space as cursorGrabPosition.
                        var cursorMovement = eventArguments.GetPosition(mainDisplayCanvas).X - cursorGrabPosition;
                        if (cursorMoving)
                        {
                            cursorPosition = leftCursorPositionAtGrab + cursorMovement;
                            rightCursorPosition = rightCursorPositionAtGrab + cursorMovement;


                        }

                        // The move is committed only if both cursors stay within 0 to the canvas
                        // width. Example with width 800: grab at 100 and 400, then a movement of
                        // -150 gives a left cursor of -50, so the move is rejected. The pair stops
                        // at the edge instead of being squeezed.
                        var lessCursorPosition = cursorPosition > rightCursorPosition ? rightCursorPosition : cursorPosition;
                        var moreCursorPosition = cursorPosition <= rightCursorPosition
                            ? rightCursorPosition
                            : cursorPosition;

                        if (lessCursorPosition >= 0 && moreCursorPosition <= traceCanvas.ActualWidth)
                        {
                            scopeView.CursorPosition = cursorPosition;
                            scopeView.RightLineCursorPosition = rightCursorPosition;
                        }
                    }

                    // Redraws the cursor lines and the selection area and shows the right time
                    // tag.
                    PositionCursor(true);
                }

                // All three updates below are measured from mouseGrabPosition in traceCanvas
                // coordinates. Channel offsets and the trigger level follow Y; the trigger delay
                // follows X.
                for (var i = 0; i < scopeView.ChannelCount; i++)
                {
                    if (channelOffsetArrowMoving[i])
                    {
                        var pointPosition = eventArguments.GetPosition(traceCanvas);
                        var movementChannel = eventArguments.GetPosition(traceCanvas).Y - mouseGrabPosition.Y;
                        scopeView.GetChannel(i).ChannelOffsetPosition = channelOffsetPositionAtGrab + movementChannel;
                    }
                }

                if (triggerOffsetArrowMoving)
                {
                    var pointPosition = eventArguments.GetPosition(traceCanvas);
                    var movementtriggerOffset = eventArguments.GetPosition(traceCanvas).Y - mouseGrabPosition.Y;
                    scopeView.TriggerLevelArrowPosition = triggerOffsetPositionAtGrab + movementtriggerOffset;
                }

                if (triggerDelayArrowMoving)
                {
                    var pointPosition = eventArguments.GetPosition(traceCanvas);
                    var movementTriggerDelay = eventArguments.GetPosition(traceCanvas).X - mouseGrabPosition.X;
                    scopeView.TriggerDelayArrowPosition = triggerDelayPositionAtGrab + movementTriggerDelay;
                }
            }
            else
            {
                // A move with the button already released, for example after a mouse-up that
                // missed its handler, clears every drag flag. The next press then cannot resume a
                // stale drag.
                cursorMoving = false;
                for (var i = 0; i < scopeView.ChannelCount; i++)
                {
                    channelOffsetArrowMoving[i] = false;
                }

                triggerOffsetArrowMoving = false;
                triggerDelayArrowMoving = false;
            }
        }

        /// <summary>
        /// Saves the trigger level and grab point. The arrow captures the mouse so its moves keep
        /// reaching OnMouseMove.
        /// </summary>
        private void OnTriggerOffsetArrowMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            mouseGrabPosition = eventArguments.GetPosition(traceCanvas);
            triggerOffsetPositionAtGrab = scopeView.TriggerLevelArrowPosition;
            triggerOffsetArrowMoving = true;
            Mouse.Capture((ScopeArrowGraphic)sender);
        }

        private void OnTriggerOffsetArrowMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            triggerOffsetArrowMoving = false;
            Mouse.Capture(null);
        }

        private void OnTriggerDelayArrowMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            mouseGrabPosition = eventArguments.GetPosition(traceCanvas);
            triggerDelayPositionAtGrab = scopeView.TriggerDelayArrowPosition;
            triggerDelayArrowMoving = true;
            Mouse.Capture((ScopeArrowGraphic)sender);
        }

        private void OnTriggerDelayArrowMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            triggerDelayArrowMoving = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Makes the left cursor the active one (CursorIndex 0) and draws it at 1.5 px against 1 px
        /// for the right line. Capturing the line keeps the drag going when the pointer leaves it.
        /// </summary>
        private void OnCursorMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (scopeView != null)
            {
                scopeView.CursorIndex = 0;
                if (eventArguments.ClickCount == 2)
                {
                    scopeView.CursorPosition = scopeView.CursorPosition;
                }

                cursorRightLine.StrokeThickness = 1;
                cursorLine.StrokeThickness = 1.5;
            }

            cursorMoving = true;
            Mouse.Capture((Line) sender);
        }

        private void OnCursorMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            cursorMoving = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Mirror of the left-cursor handler for the right line: CursorIndex 1, and the right line
        /// is drawn thicker.
        /// </summary>
        private void OnCursorMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (scopeView != null)
            {
                scopeView.CursorIndex = 1;
                if (eventArguments.ClickCount == 2)
                {
                    scopeView.RightLineCursorPosition = scopeView.RightLineCursorPosition;
                }

                cursorRightLine.StrokeThickness = 1.5;
                cursorLine.StrokeThickness = 1;
            }

            cursorMoving = true;
            Mouse.Capture((Line) sender);
        }

        private void OnCursorMouseRightButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            cursorMoving = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Clicking a channel's scale label selects that channel.
        /// </summary>
        private void OnChannelTextBlockMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            int channel = channelTextBlocks.IndexOf((TextBlock) sender);
            scopeView.SelectedChannel = channel;
        }

        private void OnTriggerSettingsChanged()
        {
            ConfigureTrigger();
        }

        /// <summary>
        /// Time tags get 3 decimals below 0.5 s/div and 2 otherwise. For example, 0.2 gives "F3"
        /// and 1.0 gives "F2". PositionCursor then rebuilds the tags with the new format.
        /// </summary>
        private void OnTimeBaseChanged()
        {
            ConfigureTraces();
            ConfigureTrigger();
            timeTagDecimalPlaces = scopeView.TimeScale < 0.5d ? 3 : 2;
            PositionCursor(true);
        }

        private void OnChannelScaleChanged()
        {
            ConfigureTraces();
            ConfigureTrigger();
        }

        private void OnChannelConfigurationChanged()
        {
            ConfigureTraces();
            ConfigureTrigger();
        }

        /// <summary>
        /// Grid lines are moved in place rather than recreated, and the view then receives the new
        /// size before the cursors are rescaled.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs eventArguments)
        {
            if (scopeView == null)
            {
                return;
            }

            ReconfigureGrid();
            ConfigureTraces();
            ConfigureTrigger();
            scopeView.SetDisplaySize(traceCanvas.ActualWidth, traceCanvas.ActualHeight);

            // The first layout, coming from zero size, puts the right cursor at the right edge.
            // Later resizes scale both cursors with the width: 800 to 1000 px moves a cursor at
            // 200 to 250.
            if (eventArguments.PreviousSize == new Size(0, 0))
            {
                scopeView.RightLineCursorPosition = traceCanvas.ActualWidth;
            }
            else if (eventArguments.NewSize != new Size(0, 0))
            {
                scopeView.CursorPosition = scopeView.CursorPosition * eventArguments.NewSize.Width /
                                           eventArguments.PreviousSize.Width;
                scopeView.RightLineCursorPosition = scopeView.RightLineCursorPosition * eventArguments.NewSize.Width /
                                                    eventArguments.PreviousSize.Width;
            }


            // The right time tag is made visible only when the previous size was not zero.
            PositionCursor(eventArguments.PreviousSize != new Size(0, 0));
            ReLocateWarningTextBox(traceCanvas.ActualWidth, traceCanvas.ActualHeight);
            if (InitialFinishedChanged != null)
            {
                var isWindowClose = traceCanvas.ActualWidth == 0;
                if (!isWindowClose)
                {
                    InitialFinishedChanged(!isWindowClose);
                }
                else
                {
                    InitialFinishedChanged(!isWindowClose);
                }
                
            }
        }

        /// <summary>
        /// Re-Locate warning textbox while sizechanged event is fired
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void ReLocateWarningTextBox(double width, double height)
        {
            // Centres the warning box vertically, 10 px from the left edge, using the box's
            // ActualHeight from the last layout pass, and limits its width to the canvas.
            warningMessageBox.Margin = new Thickness(10, (height - warningMessageBox.ActualHeight) / 2d, 0, 0);
            warningMessageBox.MaxWidth = width;
        }

        /// <summary>
        /// Each cursor has a visible line and a selection line at the same X, both spanning the
        /// canvas height. The selection area's left edge is the smaller X and its width is the gap,
        /// so it still fits when the cursors cross. Example: left 500, right 200 gives an area at
        /// 200 with width 300.
        /// </summary>
        private void PositionCursor(Boolean showRightCursorTimetag)
        {
            cursorLine.X1 = scopeView.CursorPosition;
            cursorLine.X2 = scopeView.CursorPosition;
            cursorLine.Y2 = traceCanvas.ActualHeight;
            cursorSelectionLine.X1 = scopeView.CursorPosition;
            cursorSelectionLine.X2 = scopeView.CursorPosition;
            cursorSelectionLine.Y2 = traceCanvas.ActualHeight;
            cursorRightLine.X1 = scopeView.RightLineCursorPosition;
            cursorRightLine.X2 = scopeView.RightLineCursorPosition;
            cursorRightLine.Y2 = traceCanvas.ActualHeight;
            cursorRightSelectionLine.X1 = scopeView.RightLineCursorPosition;
            cursorRightSelectionLine.X2 = scopeView.RightLineCursorPosition;
            cursorRightSelectionLine.Y2 = traceCanvas.ActualHeight;
            moveSelectionArea.Width = Math.Abs(scopeView.RightLineCursorPosition - scopeView.CursorPosition);
            moveSelectionArea.Height = traceCanvas.ActualHeight;
            moveSelectionArea.SetValue(Canvas.LeftProperty,
                scopeView.CursorPosition > scopeView.RightLineCursorPosition
                    ? scopeView.RightLineCursorPosition
                    : scopeView.CursorPosition);
            UpdateTimeTags(showRightCursorTimetag);
        }

        /// <summary>
        /// Sets the three texts, then forces a layout pass so ActualWidth reflects the new text
        /// before it is used for placement. Any exception from that pass is ignored.
        /// </summary>
        private void UpdateTimeTags(Boolean showRightCursorTimetag)
        {
            cursorTime.Text = CursorTimeFormat(scopeView.GetTimeAtCursor(0));
            cursorDifferTime.Text = "Δ " + CursorTimeFormat(scopeView.GetTimeAtCursor(1) - scopeView.GetTimeAtCursor(0));
            cursorRightTime.Text = CursorTimeFormat(scopeView.GetTimeAtCursor(1));

            try
            {
                cursorRightTime.UpdateLayout();
            }
            catch
            {
            }

            // Only ever makes the right tag visible; this method never hides it.
            if (showRightCursorTimetag)
            {
                cursorRightTime.Visibility = Visibility.Visible;
            }

            var rightTextLength = cursorRightTime.ActualWidth;

            double cursorTimeMaxLength = cursorTime.ActualWidth > cursorDifferTime.ActualWidth
                ? cursorTime.ActualWidth
                : cursorDifferTime.ActualWidth;


            // Each tag starts 5 px right of its cursor, and CalcTextPosition flips it to the left
            // side if it would overflow.
            var cursorTimeFinalPosition = CalcTextPosition(scopeView.CursorPosition + 5d, cursorTimeMaxLength);
            var cursorRightTimeFinalPosition = CalcTextPosition(scopeView.RightLineCursorPosition + 5d, rightTextLength);

            // is same Y line, showing both time tags
            if ((cursorRightTimeFinalPosition - cursorTimeFinalPosition) > cursorTimeMaxLength + 5 ||
                (cursorTimeFinalPosition - cursorRightTimeFinalPosition) > rightTextLength + 5)
            {
                // Tags far enough apart share the top row. Otherwise the right tag drops to 30 px,
                // below the delta tag at 15. Example: left tag at 100 with width 60 and right tag
                // at 200 gives 100 > 65, so both share the row. With the right tag at 150, neither
                // test passes, so it drops.
                cursorTime.Margin = new Thickness(cursorTimeFinalPosition, 0, 0, 0);
                cursorDifferTime.Margin = new Thickness(cursorTimeFinalPosition, 15, 0, 0);
                cursorRightTime.Margin = new Thickness(cursorRightTimeFinalPosition, 0, 0, 0);
            }
            else
            {
                cursorTime.Margin = new Thickness(cursorTimeFinalPosition, 0, 0, 0);
                cursorDifferTime.Margin = new Thickness(cursorTimeFinalPosition, 15, 0, 0);
                cursorRightTime.Margin = new Thickness(cursorRightTimeFinalPosition, 30, 0, 0);
            }
        }

        /// <summary>
        /// A negative time gets a "- " prefix and is formatted as positive. Below 60 s it uses
        /// timeTagDecimalPlaces. Minute and hour forms always show seconds with two decimals.
        /// Examples: 75.25 gives "1m 15.25s"; 3725.5 gives hours 1, remainder 125, minutes 2, and
        /// seconds 3725.5 - 3600 - 120 = 5.5, so "1h 2m 5.50s".
        /// </summary>
        private String CursorTimeFormat(double time)
        {
            var mins = 0;
            var hours = 0;
            var rem = 0;
            var timeString = "";

            var decimalPlaces = "F" + timeTagDecimalPlaces;

            if (time < 0)
            {
                timeString = "- ";
                time = -time;
            }

            if (time < 60)
            {
                timeString += time.ToString(decimalPlaces) + "s";
            }
            else if (time < 3600)
            {
                mins = Math.DivRem((int) Math.Floor(time), 60, out rem);
                timeString += mins + "m " + (time - 60 * mins).ToString("F2") + "s";
            }
            else
            {
                hours = Math.DivRem((int) Math.Floor(time), 3600, out rem);
                mins = Math.DivRem(rem, 60, out rem);
                timeString += hours + "h " + mins + "m " + (time - hours * 3600 - 60 * mins).ToString("F2") + "s";
            }

            return timeString;
        }

        /// <summary>
        /// A zero canvas width, before layout, leaves the position unchanged, and so does text that
        /// fits. Otherwise the text is placed to the left of the cursor. Example with width 800:
        /// 755 + 60 reaches 800, so the tag goes to 685 and ends 5 px left of the cursor at 750.
        /// </summary>
        private double CalcTextPosition(double currentPosition, double textLength)
        {
            var finalPosition = 0d;
            if (traceCanvas.ActualWidth == 0)
            {
                finalPosition = currentPosition;
            }
            else if (currentPosition + textLength < traceCanvas.ActualWidth)
            {
                finalPosition = currentPosition;
            }
            else
            {
                finalPosition = currentPosition - textLength - 10d;
            }

            return finalPosition;
        }

        /// <summary>
        /// Loops over the four labels. A channel's label and arrow are shown only when it has an
        /// ItemDefinition and IsDisplayed is set; otherwise both are hidden and the label text is
        /// cleared.
        /// </summary>
        private void ConfigureTraces()
        {
            for (var i = 0; i < channelTextBlocks.Count; i++)
            {
                if (scopeView.GetChannel(i).ItemDefinition != null && scopeView.GetChannel(i).IsDisplayed)
                {
                    channelTextBlocks[i].Visibility = Visibility.Visible;
                    channelTextBlocks[i].Text = scopeView.GetChannel(i).ChannelScale + " "
                                                + scopeView.GetChannel(i).ItemDefinition.Units + "/div";
                    channelOffsetArrows[i].Visibility = Visibility.Visible;

                    // The offset divided by GridDivisions gives the arrow's height fraction
                    // measured from the bottom. It is clamped to 0..1, and an off-screen offset
                    // turns the arrow down or up at the edge. Example with 10 divisions: offset 3
                    // gives 0.3, so Top is 0.7 of the height minus half the arrow height; offset
                    // 12 gives 1.2, clamped to 1, with an Up arrow at the top.
                    var channelOffsetArrow =
                        scopeView.GetChannel(i).ChannelOffset / scopeView.GridDivisions;

                    if (channelOffsetArrow < 0)
                    {
                        channelOffsetArrow = 0;
                        channelOffsetArrows[i].ArrowDirection = ScopeArrowGraphic.Directions.Down;
                    }
                    else if (channelOffsetArrow > 1)
                    {
                        channelOffsetArrow = 1;
                        channelOffsetArrows[i].ArrowDirection = ScopeArrowGraphic.Directions.Up;
                    }
                    else
                    {
                        channelOffsetArrows[i].ArrowDirection = ScopeArrowGraphic.Directions.Right;
                    }

                    // Arrows sit against the right edge and are centred vertically on their level.
                    channelOffsetArrows[i].SetValue(Canvas.RightProperty, 0d);
                    channelOffsetArrows[i].SetValue(Canvas.TopProperty,
                        (1d - channelOffsetArrow) * traceCanvas.ActualHeight - 0.5 * channelOffsetArrows[i].Height);
                }
                else
                {
                    channelTextBlocks[i].Visibility = Visibility.Hidden;
                    channelTextBlocks[i].Text = "";
                    channelOffsetArrows[i].Visibility = Visibility.Hidden;
                }

                // Two decimals, so a TimeScale of 0.5 shows "0.50 s/div"; it is rewritten on each
                // pass with the same value.
                timebaseTextBlock.Text = scopeView.TimeScale.ToString("F2") + " s/div";
            }
        }

        /// <summary>
        /// The delay arrow shows whenever the trigger is enabled; the level arrow shows only for
        /// Level triggers. The locals below shadow the arrow fields, so "this." is what refers to
        /// the controls.
        /// </summary>
        private void ConfigureTrigger()
        {
            if (scopeView.IsTriggerEnabled)
            {
                this.triggerDelayArrow.Visibility = Visibility.Visible;
                if (scopeView.TriggerEvent == LoggingTriggerEvents.Level)
                {
                    triggerOffsetArrow.Visibility = Visibility.Visible;
                }
                else
                {
                    triggerOffsetArrow.Visibility = Visibility.Hidden;
                }

                // The delay X is clamped to 0..width. An arrow past an edge points Left or Right,
                // and one inside points Down. The arrow is centred on the X.
                var triggerDelayArrow = scopeView.TriggerDelayArrowPosition;
                if (triggerDelayArrow < 0)
                {
                    triggerDelayArrow = 0;
                    this.triggerDelayArrow.ArrowDirection = ScopeArrowGraphic.Directions.Left;
                }
                else if (triggerDelayArrow > traceCanvas.ActualWidth)
                {
                    triggerDelayArrow = traceCanvas.ActualWidth;
                    this.triggerDelayArrow.ArrowDirection = ScopeArrowGraphic.Directions.Right;
                }
                else
                {
                    this.triggerDelayArrow.ArrowDirection = ScopeArrowGraphic.Directions.Down;
                }

                this.triggerDelayArrow.SetValue(Canvas.LeftProperty,
                    triggerDelayArrow - 0.5 * this.triggerDelayArrow.Width);
                // The level is a Y from the top, not inverted like channel offsets. It is clamped
                // to 0..height, pointing Up above the top, Down below the bottom and Left inside.
                var triggerLevelArrow = scopeView.TriggerLevelArrowPosition;
                if (triggerLevelArrow < 0)
                {
                    triggerLevelArrow = 0;
                    triggerOffsetArrow.ArrowDirection = ScopeArrowGraphic.Directions.Up;
                }
                else if (triggerLevelArrow > traceCanvas.ActualHeight)
                {
                    triggerLevelArrow = traceCanvas.ActualHeight;
                    triggerOffsetArrow.ArrowDirection = ScopeArrowGraphic.Directions.Down;
                }
                else
                {
                    triggerOffsetArrow.ArrowDirection = ScopeArrowGraphic.Directions.Left;
                }

                triggerOffsetArrow.SetValue(Canvas.TopProperty,
                    triggerLevelArrow - 0.5 * triggerOffsetArrow.Height);
            }
            else
            {
                triggerDelayArrow.Visibility = Visibility.Hidden;
                triggerOffsetArrow.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Adds GridDivisions + 1 lines in each direction, including both edges, all sharing one
        /// dash pattern (2 on, 5 off). Example with 10 divisions and height 400: y = 0, 40, ...,
        /// 400. It only clears its lists, not the canvas, so it expects the canvas to be cleared
        /// first, as the ScopeView setter does.
        /// </summary>
        private void CreateGrid()
        {
            var canvasWidth = traceCanvas.ActualWidth;
            var canvasHeight = traceCanvas.ActualHeight;
            gridLinesHoriz.Clear();
            gridLinesVert.Clear();

            var strokeDashArray = new DoubleCollection {2, 5};
            Brush gridColour = Brushes.DarkGray;

            for (var i = 0; i <= scopeView.GridDivisions; i++)
            {
                var y = canvasHeight * i / scopeView.GridDivisions;
                var line = new Line
                {
                    StrokeThickness = 1,
                    StrokeDashArray = strokeDashArray,
                    Stroke = gridColour,
                    X1 = 0,
                    Y1 = y,
                    X2 = canvasWidth,
                    Y2 = y
                };
                traceCanvas.Children.Add(line);
                gridLinesHoriz.Add(line);
            }

            for (var i = 0; i <= scopeView.GridDivisions; i++)
            {
                var x = canvasWidth * i / scopeView.GridDivisions;
                var line = new Line
                {
                    StrokeThickness = 1,
                    StrokeDashArray = strokeDashArray,
                    Stroke = gridColour,
                    X1 = x,
                    Y1 = 0,
                    X2 = x,
                    Y2 = canvasHeight
                };
                traceCanvas.Children.Add(line);
                gridLinesVert.Add(line);
            }
        }

        /// <summary>
        /// Moves the existing lines to the new canvas size. It indexes up to GridDivisions into the
        /// lists built by CreateGrid, so GridDivisions must be the same as when the grid was
        /// created.
        /// </summary>
        private void ReconfigureGrid()
        {
            var canvasWidth = traceCanvas.ActualWidth;
            var canvasHeight = traceCanvas.ActualHeight;
            for (var i = 0; i <= scopeView.GridDivisions; i++)
            {
                var y = canvasHeight * i / scopeView.GridDivisions;
                gridLinesHoriz[i].X1 = 0;
                gridLinesHoriz[i].Y1 = y;
                gridLinesHoriz[i].X2 = canvasWidth;
                gridLinesHoriz[i].Y2 = y;
            }

            for (var i = 0; i <= scopeView.GridDivisions; i++)
            {
                var x = canvasWidth * i / scopeView.GridDivisions;
                gridLinesVert[i].X1 = x;
                gridLinesVert[i].Y1 = 0;
                gridLinesVert[i].X2 = x;
                gridLinesVert[i].Y2 = canvasHeight;
            }
        }

        /// <summary>
        /// Signature of InitialFinishedChanged; the flag is true when the canvas has non-zero
        /// width.
        /// </summary>
        public delegate void InitialFinishedEventHandler(Boolean isFinished);
    }
}
