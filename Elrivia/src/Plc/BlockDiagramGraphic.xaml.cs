using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Elrivia.Collections;

namespace Elrivia.Plc {
  /// <summary>
  /// Graphic representation of a PLC block diagram.
  /// </summary>
  public partial class BlockDiagramGraphic : UserControl {
    #region Constants and Enums

    /// <summary>
    /// The size of the blank margin to put around the paper, in pixels.
    /// </summary>
    private const double PaperMargin = 20.0;

    /// <summary>
    /// The number of pixels the mouse must move before it becomes the object moving mechanism rather than
    /// the canvas moving mechanism.
    /// </summary>
    private const double MoveThreshold = 3.0;

    /// <summary>
    /// The number of pixels to scroll the viewer by at each auto-scroll timer interval.
    /// </summary>
    private const double AutoScrollIncrement = 10.0;

    /// <summary>
    /// The interval of the auto-scroll timer, in seconds.
    /// </summary>
    private const double AutoScrollInterval = 0.025;

    private enum ScrollDirection {
      None,
      Left,
      Right,
      Up,
      Down,
    }
    #endregion

    #region Fields

    //Attach points for panning.
    private bool movingCanvasInitiated;
    private bool movingCanvas;
    private Point movingCanvasGrabPosition;
    private double movingCanvasInitialScrollX;
    private double movingCanvasInitialScrollY;

    //Attach point for adding a comment box.
    private Point addCommentBoxPoint;
    
    //Rubber band showing the line being drawn for a new connection.
    private bool showRubberBand;
    private Point rubberBandStartPoint;
    private Line rubberBandLine;

    //Selection box visualising which objects have been selected.
    private bool showSelectionBox;
    private Point selectionBoxStartPoint;
    private Rectangle selectionBoxRectangle;

    //Timer used to scroll the viewer when the mouse is near edges of the window
    private ScrollDirection autoScrollDirection = ScrollDirection.None;
    private readonly DispatcherTimer autoScrollTimer;

    //Maps associating the views with their associated graphic representations.
    private readonly Dictionary<BlockView, UserControl> blockViewGraphicMap = new Dictionary<BlockView, UserControl>();
    private readonly Dictionary<CommentBoxView, CommentBoxGraphic> commentBoxViewGraphicMap = new Dictionary<CommentBoxView, CommentBoxGraphic>();
    private readonly Dictionary<InternalConnectorView, InternalConnectorGraphic> connectorViewGraphicMap = new Dictionary<InternalConnectorView, InternalConnectorGraphic>();
    private readonly Dictionary<NetView, NetGraphic> netViewGraphicMap = new Dictionary<NetView, NetGraphic>();

    //Block diagram view being graphically represented.
    private BlockDiagramView diagramView;
    #endregion

    #region Construction

    /// <summary>
    /// Create a graphic representation of a PLC block diagram.
    /// </summary>
    public BlockDiagramGraphic() {
      InitializeComponent();

      //Create the auto-scroll timer.
      autoScrollTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(AutoScrollInterval)};
      // The timer runs on the UI dispatcher, so its ticks can touch the scroll viewer directly.
      autoScrollTimer.Tick += OnAutoScrollTimerTick;

      //Register the main canvas events
      mainCanvas.Drop              += OnDrop;
      mainCanvas.DragEnter         += OnDragEnter;
      mainCanvas.MouseEnter        += OnMouseEnter;
      mainCanvas.MouseLeave        += OnMouseLeave;

      mainCanvas.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
      mainCanvas.MouseLeftButtonDown        += OnMouseLeftButtonDown;
      mainCanvas.PreviewMouseLeftButtonUp   += OnPreviewMouseLeftButtonUp;
      mainCanvas.MouseLeftButtonUp          += OnMouseLeftButtonUp;

      //And, on the upper canvas, register mouse move events.
      backgroundCanvas.MouseRightButtonDown += OnMouseRightButtonDown;
      backgroundCanvas.MouseRightButtonUp   += OnMouseRightButtonUp;
      backgroundCanvas.MouseMove            += OnMouseMove;

      //Register the mouse wheel event
      backgroundCanvas.PreviewMouseWheel    += OnMouseWheel;

      //Register a scroll viewer event to allow moving of selected objects via the
      //cursor keys.
      scrollViewer.PreviewKeyDown           += OnScrollViewerKeyDown;

      //Register context menu events.
      cutMenuItem.Click         += OnCutMenuItemClick;
      copyMenuItem.Click        += OnCopyMenuItemClick;
      pasteMenuItem.Click       += OnPasteMenuItemClick;
      mainCanvas.ContextMenuOpening += OnContextMenuOpening;
      createCommentBoxItem.Click    += OnCreateCommentBoxItemClick;
    }
    #endregion

    #region Properties  

    /// <summary>
    /// The view of the block diagram to be graphically represented.
    /// </summary>
    public BlockDiagramView DiagramView {
      get { return diagramView; }

      set {
        // The setter adds graphics and subscribes to events without removing any earlier ones, so
        // it expects to be assigned once per control.
        diagramView = value;

        //Set the title-block.
        titleBlockControl.TitleBlockView = diagramView.TitleBlockView;

        //Create graphic representations of all preexisting blocks and add them to the diagram
        //display.
        foreach (var blockView in diagramView.BlockViews) {
          var blockGraphic = CreateBlockGraphic(blockView);
          mainCanvas.Children.Add(blockGraphic);
          blockViewGraphicMap.Add(blockView, blockGraphic);
        }

        //Now create graphic representations of all the preexisting internal connectors and add them.
        foreach (var connectorView in diagramView.InternalConnectorViews) {
          // Connectors are added after blocks and nets after connectors, so at equal z-index later
          // kinds draw on top of earlier ones.
          var connectorGraphic = new InternalConnectorGraphic(connectorView, true);
          mainCanvas.Children.Add(connectorGraphic);
          connectorViewGraphicMap.Add(connectorView, connectorGraphic);
        }

        //Now create graphic representations of all the preexisting nets and add them.
        foreach (var netView in diagramView.NetViews) {
          var netGraphic = new NetGraphic(netView);
          mainCanvas.Children.Add(netGraphic);
          netViewGraphicMap.Add(netView, netGraphic);
        }

        //Now create graphic representations of all the preexisting comment boxes and add them.
        foreach (var commentBoxView in diagramView.CommentBoxViews) {
          var commentBoxGraphic = new CommentBoxGraphic(commentBoxView);
          mainCanvas.Children.Add(commentBoxGraphic);
          commentBoxViewGraphicMap.Add(commentBoxView, commentBoxGraphic);
        }


        //Set the paper size.
        SetPaperSize();

        //Create the rubber band line
        CreateRubberBand();

        //Create the selection box.
        CreateSelectionBox();

        //Register a callback to be notified to create a printable page.
        diagramView.CreatePrintablePage = CreatePrintablePage;

        //Subscribe for block collection events
        diagramView.BlockViews.Added   += OnBlockViewAdded;
        diagramView.BlockViews.Removed += OnBlockViewRemoved;

        //Subscribe for net events.
        diagramView.NetViews.Added     += OnNetViewAdded;
        diagramView.NetViews.Removed   += OnNetViewRemoved;

        //Subscribe for internal connector events.
        diagramView.InternalConnectorViews.Added   += OnInternalConnectorViewAdded;
        diagramView.InternalConnectorViews.Removed += OnInternalConnectorViewRemoved;

        //Subscribe for comment box events
        diagramView.CommentBoxViews.Added += OnCommentBoxViewAdded;
        diagramView.CommentBoxViews.Removed+= OnCommentBoxViewRemoved;

        //Subscribe for show/hide selection box events. 
        diagramView.ConnectionManager.ShowConnectionMarker += OnShowConnectionMarker;
        diagramView.ConnectionManager.HideConnectionMarker += OnHideConnectionMarker;
        diagramView.SelectionManager.ShowSelectionBox      += OnShowSelectionBox;
        diagramView.SelectionManager.HideSelectionBox      += OnHideSelectionBox;

        //Subscribe for requests to set the paper size.
        diagramView.PaperChanged += OnPaperChanged;

        //Subscribe for zoom level change events.
        diagramView.ZoomChanged += OnZoomChanged;

        //Subscribe for requests to pan the viewer on the canvas.
        diagramView.RequestPan += OnRequestPan;

        diagramView.SimulationStateChanged += OnSimulationStateChanged;

        //Subscribe for events that indicate whether editing operations are available.
        diagramView.SelectionManager.EditOptionsAvailabilityChanged += OnEditOptionsAvailabilityChanged;

        //Callback to move items displayed BEHIND
        diagramView.BlockOrderChanged += OnBlockOrderChanged;
}
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Create a printable page to show this diagram from the specified settings.
    /// </summary>
    /// <param name="pageSize">The size of the page to create.</param>
    /// <param name="pageOrigin">The origin of the user's printable area on that page.</param>
    /// <returns>A fixed page containing the diagram.</returns>
    private FixedPage CreatePrintablePage(Size pageSize, Point pageOrigin) {
      //Firstly layout the background canvas so that it has a valid render size.
      backgroundCanvas.Measure(new Size(backgroundCanvas.Width, backgroundCanvas.Height));
      backgroundCanvas.Arrange(new Rect(new Size(backgroundCanvas.Width, backgroundCanvas.Height)));
      bool rotated = false;
      // Rotate only when the diagram and the page differ in orientation; a square diagram or a
      // square page never rotates.
      if ((backgroundCanvas.Width > backgroundCanvas.Height && pageSize.Width < pageSize.Height) || 
          (backgroundCanvas.Width < backgroundCanvas.Height && pageSize.Width > pageSize.Height)) {
        rotated = true;
      }

      //Create a visual brush to draw the background canvas.
      var backgroundBrush    = new VisualBrush(backgroundCanvas);
      // This drawing visual is filled with the brush and then not used further; the page shows the
      // brush only through the canvas background.
      var backgroundVisual   = new DrawingVisual();
      var backgroundDrawing  = backgroundVisual.RenderOpen();
      using (backgroundDrawing) {
        backgroundDrawing.DrawRectangle(backgroundBrush, null, new Rect(new Point(0, 0), 
          new Point(backgroundCanvas.Width, backgroundCanvas.Height)));
      }

      //Now create a canvas to contain the rendered diagram to size it suitably to the user's page size.
      var canvas = new Canvas();
      FixedPage.SetLeft(canvas, pageOrigin.X);
      FixedPage.SetTop(canvas, pageOrigin.Y);
      // The right edge is taken from this canvas's Width, which is still unset (NaN) at this point
      // because the size is only assigned below.
      FixedPage.SetRight(canvas, canvas.Width - pageOrigin.X);
      FixedPage.SetBottom(canvas, pageSize.Height - pageOrigin.Y);
      if (rotated) {
        // A LayoutTransform rotation swaps the laid-out extent, so Width and Height below are
        // taken from the page's height and width respectively.
        canvas.LayoutTransform = new RotateTransform(90);
        canvas.Width           = pageSize.Height - 2*pageOrigin.X;
        canvas.Height          = pageSize.Width - 2*pageOrigin.Y;
      } else {
        canvas.Width  = pageSize.Width - 2*pageOrigin.X;
        canvas.Height = pageSize.Height - 2*pageOrigin.Y;
      }
      canvas.Background = backgroundBrush;

      //And finally create a fixed page and add our canvas to it. Note the size of the fixed page MUST be
      //96 dpi, whereas all other dimensions are in 'real' dpi. The appropriate resizing will be performed
      //when the fixed page is printed.
      return new FixedPage {Width = pageSize.Width, Height = pageSize.Height, Children = {canvas}};
    }

    /// <summary>
    /// Process notifications when the simulation is stopped/started.
    /// </summary>
    private void OnSimulationStateChanged(BlockDiagramView diagramView, bool isRunning) {
      // Blocks and connectors are not disabled here; their interaction is blocked by the
      // simulation checks in the mouse handlers instead.
      titleBlockControl.IsEnabled = !isRunning;
      foreach (var commentBoxGraphic in commentBoxViewGraphicMap.Values) {
        commentBoxGraphic.IsEnabled = !isRunning;
      }
    }

    /// <summary>
    /// Process notifications that the zoom-level has changed.
    /// </summary>
    private void OnZoomChanged(BlockDiagramView diagramView) {
      // Zoom scales the whole background canvas through layout, so the scroll extents grow and
      // shrink with the zoom factor.
      backgroundCanvas.LayoutTransform = new ScaleTransform(diagramView.ZoomFactor, diagramView.ZoomFactor);
    }

    /// <summary>
    /// Process request to pan the viewer on the canvas.
    /// </summary>
    private void OnRequestPan(double distanceX, double distanceY) {
      // The offsets move the opposite way to the requested distance, so a positive distance moves
      // the content right or down.
      scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - distanceX);
      scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - distanceY);
    }

    /// <summary>
    /// Process notifications when the user changes the paper size.
    /// </summary>
    private void OnPaperChanged(BlockDiagramView diagramView) {
      SetPaperSize();
    }

    #region Selection Box

    /// <summary>
    /// Process show connection marker events.
    /// </summary>
    private void OnShowConnectionMarker(Point startPoint) {
      rubberBandStartPoint = startPoint;
      showRubberBand        = true;
      // The marker is drawn at once to the current pointer position so it appears before the next
      // mouse move.
      ShowRubberBand(rubberBandStartPoint, Mouse.GetPosition(mainCanvas));
    }

    /// <summary>
    /// Process hide connection marker events.
    /// </summary>
    private void OnHideConnectionMarker() {
      showRubberBand = false;
      HideRubberBand();
    }

    /// <summary>
    /// Process show selection box events.
    /// </summary>
    private void OnShowSelectionBox(Point startPoint) {
      selectionBoxStartPoint = startPoint;
      showSelectionBox       = true;
      ShowSelectionBox(selectionBoxStartPoint, Mouse.GetPosition(mainCanvas));
    }

    /// <summary>
    /// Process hide selection box events.
    /// </summary>
    private void OnHideSelectionBox() {
      showSelectionBox = false;
      HideSelectionBox();
    }
    #endregion

    #region Context Menu events

    /// <summary>
    /// Process requests to cut the current selection.
    /// </summary>
    private void OnCutMenuItemClick(object sender, RoutedEventArgs eventArguments) {
      diagramView.Cut();
    }

    /// <summary>
    /// Process requests to copy the current selection.
    /// </summary>
    private void OnCopyMenuItemClick(object sender, RoutedEventArgs eventArguments) {
      diagramView.Copy();
    }

    /// <summary>
    /// Process requests to paste from the clipboard.
    /// </summary>
    private void OnPasteMenuItemClick(object sender, RoutedEventArgs eventArguments) {
      diagramView.Paste();
    }

    /// <summary>
    /// Process requests to create a new comment box.
    /// </summary>
    private void OnCreateCommentBoxItemClick(object sender, RoutedEventArgs eventArguments) {
      diagramView.CreateCommentBox(addCommentBoxPoint);
    }

    /// <summary>
    /// Process context menu opening requests.
    /// </summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments) {
      //Only show the context menu if the simulation is NOT running.
      if (diagramView.IsSimulationRunning) {
        contextMenu.Visibility = Visibility.Hidden;
      } else {
        contextMenu.Visibility = Visibility.Visible;
      }

      //Set the availability of menu items.
      cutMenuItem.IsEnabled = diagramView.SelectionManager.IsCutCopyAvailable;
      copyMenuItem.IsEnabled = diagramView.SelectionManager.IsCutCopyAvailable;
      pasteMenuItem.IsEnabled = diagramView.SelectionManager.IsPasteAvailable;

      //Record the point at which a comment box should be added.
      addCommentBoxPoint = Mouse.GetPosition(mainCanvas);
    }

    /// <summary>
    /// Notification that the cut/copy/paste availability has changed.
    /// </summary>
    private void OnEditOptionsAvailabilityChanged(bool cutCopyAvailable, bool pasteAvailable) {
      cutMenuItem.IsEnabled = cutCopyAvailable;
      copyMenuItem.IsEnabled = cutCopyAvailable;
      pasteMenuItem.IsEnabled = pasteAvailable;
    }
    #endregion

    /// <summary>
    /// Process drag/enter events.
    /// </summary>
    private void OnDragEnter(object sender, DragEventArgs eventArguments) {
      if (diagramView.IsSimulationRunning) {
        eventArguments.Effects = DragDropEffects.None;
        return;
      }

      //If the data being draged over us is a block, allow the drop.
      if (eventArguments.Data.GetDataPresent("Block")) {
        eventArguments.Effects = DragDropEffects.Copy;
      } else {
        eventArguments.Effects = DragDropEffects.None;
      }
    }

    /// <summary>
    /// Process drop events.
    /// </summary>
    private void OnDrop(object sender, DragEventArgs eventArguments) {
      if (diagramView.IsSimulationRunning) {
        return;
      }
      if (eventArguments.Data.GetDataPresent("Block")) {
        var blockDragData = eventArguments.Data.GetData("Block") as BlockDragData;
        // Data present under the right name but of another type is ignored rather than causing a
        // failure.
        if (blockDragData == null) {
          return;
        }

        diagramView.CreateBlockFromDragData(blockDragData, eventArguments.GetPosition(mainCanvas));
      }
    }

    /// <summary>
    /// Process mouse-wheel events.
    /// </summary>
    private void OnMouseWheel(object sender, MouseWheelEventArgs eventArguments) {
      //Determine if control key is down; if not treat event normally; if it is then register this as a zoom request.
      if (Keyboard.Modifiers == ModifierKeys.Control) {
        diagramView.NotifyMouseWheel(eventArguments.Delta, eventArguments.GetPosition(mainCanvas));
        eventArguments.Handled = true;
      }
    }

    /// <summary>
    /// Process the mouse.
    /// </summary>
    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments) {
      if (diagramView.IsSimulationRunning) {
        return;
      }
      diagramView.NotifyPreviewLeftMouseButtonPressed(eventArguments.GetPosition(mainCanvas));
    }

    /// <summary>
    /// Process left mouse button press on the main canvas.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments) {
      if (diagramView.IsSimulationRunning) {
        return;
      }
      //Ignore this event if it is a double click
      if (eventArguments.ClickCount == 2) {
        return;
      }
      diagramView.NotifyLeftMouseButtonPressed(eventArguments.GetPosition(mainCanvas));

      /* Begin mouse capture to ensure that we get notifications
      * of mouse up events even if it happens after the cursor is
      * no longer over this control.
      */
      Mouse.Capture(mainCanvas);
    }

    /// <summary>
    /// Process left mouse button release on the main canvas.
    /// </summary>
    private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments) {
      //Ignore this event if the simulation is running.
      if (diagramView.IsSimulationRunning) {
        return;
      }

      //Determine if the position is within our bounds.
      Point position = eventArguments.GetPosition(mainCanvas);
      bool positionInBounds = position.X > 0 && position.X < mainCanvas.Width &&
                              position.Y > 0 && position.Y < mainCanvas.Height;

      diagramView.NotifyPreviewLeftMouseButtonReleased(position, positionInBounds);

      //Stop the auto-scroll timer.
      autoScrollTimer.Stop();

      //Release mouse capture.
      Mouse.Capture(null);
    }

    /// <summary>
    /// Process left mouse button release on the main canvas.
    /// </summary>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments) {
      //Ignore this event if the simulation is running.
      if (diagramView.IsSimulationRunning) {
        return;
      }
      diagramView.NotifyLeftMouseButtonReleased(eventArguments.GetPosition(mainCanvas));
    }

    /// <summary>
    /// Process right mouse button press on the main canvas.
    /// </summary>
    /// <remarks>NOTE THAT RIGHT MOUSE EVENTS ARE <b>NOT</b> REGISTERED ON THE MAIN CANVAS BUT
    /// ON THE UNDERLYING FULL-SIZED CANVAS. This is because right-click events are not
    /// successful unless they start at a position that contains an object.</remarks>
    private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments) {
      //Only initiate moving of the canvas if no other mechanisms are working.
      if (diagramView.MoveManager.Status == MoveManagerStatus.Idle &&
          diagramView.ConnectionManager.Status == ConnectionManagerStatus.Idle &&
          diagramView.NetManager.Status == NetManagerStatus.Idle) {
        //NOTE that panning is done using the scroll viwer rather than the background canvas so that
        //the user can see that they have moved beyond the paper.
        movingCanvasInitiated      = true;
        movingCanvas               = false;
        movingCanvasGrabPosition   = eventArguments.GetPosition(scrollViewer);
        movingCanvasInitialScrollX = scrollViewer.HorizontalOffset;
        movingCanvasInitialScrollY = scrollViewer.VerticalOffset;
      }

      /* Begin mouse capture to ensure that we get notifications
       * of mouse up events even if it happens after the cursor is
       * no longer over this control.
       */
      Mouse.Capture(mainCanvas);
    }

    /// <summary>
    /// Process right mouse button release on the main canvas.
    /// </summary>
    private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs eventArguments) {
      /* NOTE that we handle the event _only_ if canvas moving was actually occurring.
       * This allows context-menu events to be triggered by the mouse up if no moving of 
       * nodes or connections was in progress. */
      if (movingCanvas) {
        eventArguments.Handled = true;
      }
      movingCanvasInitiated = false;
      movingCanvas = false;

      //Release mouse capture.
      Mouse.Capture(null);
    }

    /// <summary>
    /// Process mouse movements.
    /// </summary>
    private void OnMouseMove(object sender, MouseEventArgs eventArguments) {
      /*
       * Move the canvas if the right mouse button has been pressed
       * and is being dragged. Don't actually move the canvas until the
       * move threshold is exceeded, thus allowing a small amount of
       * tolerance in the mouse position on the right click.
       */
      Point position = eventArguments.GetPosition(scrollViewer);
      // The right button grab becomes a pan only after the pointer moves more than MoveThreshold
      // pixels on either axis, so a plain right click still opens the context menu.
      if (movingCanvasInitiated) {
        if ((Math.Abs(position.X - movingCanvasGrabPosition.X) > MoveThreshold) || 
            (Math.Abs(position.Y - movingCanvasGrabPosition.Y) > MoveThreshold)) {
          movingCanvas = true;
          movingCanvasInitiated = false;
        }
      } else if (movingCanvas) {
        if (eventArguments.RightButton == MouseButtonState.Pressed) {
          // The offset is recomputed from the offsets recorded at grab time rather than
          // accumulated, so dragging 50 pixels left from an offset of 100 always yields 150 no
          // matter how many move events arrive.
          scrollViewer.ScrollToHorizontalOffset(movingCanvasInitialScrollX + 
            movingCanvasGrabPosition.X - position.X);
          scrollViewer.ScrollToVerticalOffset(movingCanvasInitialScrollY +
            movingCanvasGrabPosition.Y - position.Y);
        } else {
          // The right button was released outside this control's notice, so panning ends here
          // instead of in the button up handler.
          movingCanvas = false;
        }
      } else {
        // Positions are relative to the scroll viewer, so negative values or values beyond its
        // actual size mean the pointer has left the visible area while dragging.
        if (eventArguments.LeftButton == MouseButtonState.Pressed) {
          //If we are performing an operation which involves moving something then determine whether we need
          //auto-scrolling.
          if (position.X < 0) {
            autoScrollDirection = ScrollDirection.Left;
          } else if (position.Y < 0) {
            autoScrollDirection = ScrollDirection.Up;
          } else if (position.X > scrollViewer.ActualWidth) {
            autoScrollDirection = ScrollDirection.Right;
          } else if (position.Y > scrollViewer.ActualHeight) {
            autoScrollDirection = ScrollDirection.Down;
          } else {
            autoScrollDirection = ScrollDirection.None;
          }

          if (autoScrollDirection == ScrollDirection.None) {
            autoScrollTimer.Stop();
          } else {
            autoScrollTimer.Start();
          }
        }

        // Panning and the pending right-click state above are not blocked during simulation; only
        // editing notifications are.
        if (!diagramView.IsSimulationRunning) {
          diagramView.NotifyMouseMoved(eventArguments.GetPosition(mainCanvas), 
            (eventArguments.LeftButton == MouseButtonState.Pressed));
        }
      }

      //Update the rubber band position if it is active.
      if (showRubberBand) {
        ShowRubberBand(rubberBandStartPoint, Mouse.GetPosition(mainCanvas));
      }

      //Update the selection box position if it is active.
      if (showSelectionBox) {
        ShowSelectionBox(selectionBoxStartPoint, Mouse.GetPosition(mainCanvas));
      }
    }

    /// <summary>
    /// Process mouse entering the control.
    /// </summary>
    private void OnMouseEnter(object sender, MouseEventArgs eventArguments) {
      diagramView.NotifyMouseEntered();
    }

    /// <summary>
    /// Process mouse leaving the control.
    /// </summary>
    private void OnMouseLeave(object sender, MouseEventArgs eventArguments) {
      diagramView.NotifyMouseLeft();
    }

    /// <summary>
    /// Process a scroll viewer key down event to allow moving objects with the cursor keys.
    /// </summary>
    private void OnScrollViewerKeyDown(object sender, KeyEventArgs eventArguments) {
      //Determine whether cursor keys are being pressed.
      if ((diagramView.SelectionManager.Status == SelectionManagerStatus.ItemsSelected) &&
          (eventArguments.Key == Key.Left || eventArguments.Key == Key.Right ||
            eventArguments.Key == Key.Up || eventArguments.Key == Key.Down)) {
        //Notify the move manager of cursor key events
        diagramView.NotifyKeyPressed(eventArguments.Key);

        //Set handled to true to prevent the scroll viewer itself from handling these events
        //unless a comment box is being edited, because then we need to allow editing of the text
        //with the cursor keys.
        if (!diagramView.IsCommentBoxEdited) {
          eventArguments.Handled = true;
        }
      }
    }
    #endregion

    #region Utilities

    /// <summary>
    /// Process notifications that block views have been added.
    /// </summary>
    private void OnBlockViewAdded(BlockView blockView) {
      var blockGraphic = CreateBlockGraphic(blockView);
      mainCanvas.Children.Add(blockGraphic);
      blockViewGraphicMap.Add(blockView, blockGraphic);
    }

    /// <summary>
    /// Process notifications that block views have been removed.
    /// </summary>
    private void OnBlockViewRemoved(BlockView blockView) {
      // The map indexer throws KeyNotFoundException if the view was never added, so a removal must
      // always follow its matching add.
      mainCanvas.Children.Remove(blockViewGraphicMap[blockView]);
      blockViewGraphicMap.Remove(blockView);
    }

    /// <summary>
    /// Process notifications that internal connector views have been added.
    /// </summary>
    private void OnInternalConnectorViewAdded(InternalConnectorView connectorView) {
      var connectorGraphic = new InternalConnectorGraphic(connectorView, true);
      mainCanvas.Children.Add(connectorGraphic);
      connectorViewGraphicMap.Add(connectorView, connectorGraphic);
    }

    /// <summary>
    /// Process notifications that internal connector views have been removed.
    /// </summary>
    private void OnInternalConnectorViewRemoved(InternalConnectorView connectorView) {
      mainCanvas.Children.Remove(connectorViewGraphicMap[connectorView]);
      connectorViewGraphicMap.Remove(connectorView);
    }

    /// <summary>
    /// Process events that new net views have been added.
    /// </summary>
    private void OnNetViewAdded(NetView netView) {
      var netGraphic = new NetGraphic(netView);
      mainCanvas.Children.Add(netGraphic);
      netViewGraphicMap.Add(netView, netGraphic);
    }

    /// <summary>
    /// Process events that net views have been removed.
    /// </summary>
    private void OnNetViewRemoved(NetView netView) {
      mainCanvas.Children.Remove(netViewGraphicMap[netView]);
      netViewGraphicMap.Remove(netView);      
    }

    /// <summary>
    /// Process events that new comment boxes have been added.
    /// </summary>
    private void OnCommentBoxViewAdded(CommentBoxView commentBoxView) {
      var commentBoxGraphic = new CommentBoxGraphic(commentBoxView);
      mainCanvas.Children.Add(commentBoxGraphic);
      commentBoxViewGraphicMap.Add(commentBoxView, commentBoxGraphic);
    }

    /// <summary>
    /// Process events that comment boxes have been removed.
    /// </summary>
    private void OnCommentBoxViewRemoved(CommentBoxView commentBoxView) {
      mainCanvas.Children.Remove(commentBoxViewGraphicMap[commentBoxView]);
      commentBoxViewGraphicMap.Remove(commentBoxView);      
    }

    /// <summary>
    /// Process requests to re-evaluate the ZIndex of blocks when their order changes.
    /// </summary>
    private void OnBlockOrderChanged() {
      // Z-indices run from -Count up to -1 in collection order, so later blocks draw above earlier
      // ones and every block stays beneath children left at the default index 0, such as nets and
      // connectors; with three blocks the values are -3, -2, -1.
      var currentValue = -diagramView.BlockViews.Count;
      foreach (var blockView in diagramView.BlockViews) {
        // Throws if a block view in the collection has no graphic in the map; the map is filled
        // for every added block, so the two must stay in step.
        blockViewGraphicMap[blockView].SetValue(Panel.ZIndexProperty, currentValue++);
      }
    }

    /// <summary>
    /// Create a graphic block view from the specified model block view.
    /// </summary>
    private UserControl CreateBlockGraphic(BlockView blockView) {
      UserControl blockGraphic = null;
      switch (blockView.Type) {
        //Create a function block graphic for either function or composite block types.
        case BlockType.Function:
        case BlockType.Composite:
          blockGraphic = new FunctionBlockGraphic(blockView, true);
          break;

        //Create an input-output graphic for input, output or constant block types.
        case BlockType.Input:
        case BlockType.Output:
        case BlockType.Constant:
          blockGraphic = new InputOutputGraphic(blockView, true);
          break;

        case BlockType.LinkTo:
        case BlockType.LinkFrom:
          blockGraphic = new LinkBlockGraphic(blockView, true);
          break;

        default:
          throw new ApplicationException("Unrecognised block type");
      }
      return blockGraphic;
    }

    /// <summary>
    /// Set the paper size.
    /// </summary>
    private void SetPaperSize() {
      paperRectangle.Width = diagramView.PaperWidth;
      paperRectangle.Height = diagramView.PaperHeight;
      paperRectangle.SetValue(Canvas.LeftProperty, PaperMargin);
      paperRectangle.SetValue(Canvas.TopProperty, PaperMargin);

      // The background canvas is the paper plus a margin on each side; for example an 800 by 600
      // paper gives an 840 by 640 background.
      backgroundCanvas.Width = paperRectangle.Width + PaperMargin * 2;
      backgroundCanvas.Height = paperRectangle.Height + PaperMargin * 2;

      // The main and overlay canvases match the paper exactly and sit at the margin offset set in
      // the markup, so both share the paper's coordinates.
      mainCanvas.Width = paperRectangle.Width; 
      mainCanvas.Height = paperRectangle.Height;

      overlayCanvas.Width = paperRectangle.Width;
      overlayCanvas.Height = paperRectangle.Height;
    }

    #region Rubber Band

    /// <summary>
    /// Create the rubber-band line.
    /// </summary>
    private void CreateRubberBand() {
      rubberBandLine = new Line {Stroke = Brushes.Black};
      var strokeDash = new DoubleCollection {2, 2};
      rubberBandLine.StrokeDashArray = strokeDash;
      rubberBandLine.StrokeThickness = 1;

      rubberBandLine.Visibility  = Visibility.Hidden;
      // The marker must not take hits, otherwise it would swallow the mouse events beneath it
      // while a connection is drawn.
      rubberBandLine.IsHitTestVisible = false;

      overlayCanvas.Children.Add(rubberBandLine);
    }

    /// <summary>
    /// Show the rubber-band.
    /// </summary>
    private void ShowRubberBand(Point startPoint, Point endPoint) {
      rubberBandLine.X1 = startPoint.X;
      rubberBandLine.Y1 = startPoint.Y;
      rubberBandLine.X2 = endPoint.X;
      rubberBandLine.Y2 = endPoint.Y;
      rubberBandLine.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Hide the rubber-band.
    /// </summary>
    private void HideRubberBand() {
      rubberBandLine.Visibility = Visibility.Hidden;
    }
    #endregion

    #region Selection Box

    /// <summary>
    /// Create the selection box.
    /// </summary>
    private void CreateSelectionBox() {
      selectionBoxRectangle = new Rectangle {Stroke = Brushes.Black};
      var strokeDash = new DoubleCollection {2, 2};
      selectionBoxRectangle.StrokeDashArray = strokeDash;
      selectionBoxRectangle.StrokeThickness = 1;

      selectionBoxRectangle.Visibility = Visibility.Hidden;
      selectionBoxRectangle.IsHitTestVisible = false;

      overlayCanvas.Children.Add(selectionBoxRectangle);
    }

    /// <summary>
    /// Show the selection box.
    /// </summary>
    private void ShowSelectionBox(Point startPoint, Point endPoint) {
      //Determine the bounds of the drag rectangle.
      double startX = Math.Min(startPoint.X, endPoint.X);
      double startY = Math.Min(startPoint.Y, endPoint.Y);
      double endX = Math.Max(startPoint.X, endPoint.X);
      double endY = Math.Max(startPoint.Y, endPoint.Y);

      selectionBoxRectangle.Width = endX - startX;
      selectionBoxRectangle.Height = endY - startY;
      selectionBoxRectangle.SetValue(Canvas.LeftProperty, startX);
      selectionBoxRectangle.SetValue(Canvas.TopProperty, startY);
      selectionBoxRectangle.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Hide the selection box.
    /// </summary>
    private void HideSelectionBox() {
      selectionBoxRectangle.Visibility = Visibility.Hidden;
    }
    #endregion

    /// <summary>
    /// Process auto-scroll timer tick events.
    /// </summary>
    private void OnAutoScrollTimerTick(object sender, EventArgs eventArguments) {
      if (autoScrollDirection == ScrollDirection.Left) {
        // Each tick moves by AutoScrollIncrement pixels and clamps at zero or the scrollable
        // extent, so at the usual 25 ms interval the view moves about 400 pixels a second.
        double scrollDistance = scrollViewer.HorizontalOffset;
        scrollDistance -= AutoScrollIncrement;
        if (scrollDistance < 0) {
          scrollDistance = 0;
        }
        scrollViewer.ScrollToHorizontalOffset(scrollDistance);
      } else if (autoScrollDirection == ScrollDirection.Up) {
        double scrollDistance = scrollViewer.VerticalOffset;
        scrollDistance -= AutoScrollIncrement;
        if (scrollDistance < 0) {
          scrollDistance = 0;
        }
        scrollViewer.ScrollToVerticalOffset(scrollDistance);
      } else if (autoScrollDirection == ScrollDirection.Right) {
        double scrollDistance = scrollViewer.HorizontalOffset;
        scrollDistance += AutoScrollIncrement;
        if (scrollDistance > scrollViewer.ScrollableWidth) {
          scrollDistance = scrollViewer.ScrollableWidth;
        }
        scrollViewer.ScrollToHorizontalOffset(scrollDistance);
      } else if (autoScrollDirection == ScrollDirection.Down) {
        double scrollDistance = scrollViewer.VerticalOffset;
        scrollDistance += AutoScrollIncrement;
        if (scrollDistance > scrollViewer.ScrollableHeight) {
          scrollDistance = scrollViewer.ScrollableHeight;
        }
        scrollViewer.ScrollToVerticalOffset(scrollDistance);        
      }
    }
    #endregion
  }
}
