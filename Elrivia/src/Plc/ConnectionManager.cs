/*
 * Runs the two-step gesture for drawing a wire on a block diagram. An Initiate overload records
 * the source (an unconnected connection point, or a line of a net plus the clicked position), sets
 * Status to the matching connecting state and highlights every free point the diagram's composite
 * block would accept. A Complete overload checks that the target suits the current Status,
 * connects through CanConnect and Connect, clears the highlights and returns to Idle. Abort resets
 * without connecting. Highlight state is stored on the shared ConnectionPointView objects, and the
 * source fields carry data from Initiate to Complete.
 */
using System.Windows;

namespace Elrivia.Plc
{
  public class ConnectionManager
  {
    #region Nested Types
    public delegate void ChangedEventHandler();
    public delegate void ShowConnectionMarkerEventHandler(Point startPoint);
    public delegate void HideConnectionMarkerEventHandler();
    #endregion

    #region Members
    /// <summary>
    /// The source fields are written by Initiate and read by Complete. They are not cleared on
    /// reset, so only the fields matching the current Status hold meaningful values.
    /// </summary>
    private ConnectionPointView connectionSource;
    private readonly BlockDiagramView diagramView;
    private NetView.LineView lineSource;
    private NetView netSource;
    private Point positionSource;
    #endregion

    #region Construction and Destruction
    public ConnectionManager(BlockDiagramView diagramView)
    {
      this.diagramView = diagramView;
      // Starting in Idle lets the first Initiate call be accepted.
      Status = ConnectionManagerStatus.Idle;
    }
    #endregion

    #region Properties
    public ConnectionManagerStatus Status { get; private set; }
    /// <summary>
    /// View units per model unit, shared by every instance. Complete divides by it to turn a click
    /// position into a link index, so it must be nonzero before a net connection is completed.
    /// </summary>
    public static double Scaling { get; set; }
    #endregion

    #region Events
    public event ChangedEventHandler Changed;
    public event ShowConnectionMarkerEventHandler ShowConnectionMarker;
    public event HideConnectionMarkerEventHandler HideConnectionMarker;
    #endregion

    #region Public Methods
    /// <summary>
    /// Ignored unless the manager is Idle and the point has no connection yet, so a second press
    /// during a gesture does not replace the source.
    /// </summary>
    public void Initiate(ConnectionPointView connectionPointView)
    {
      if (Status == ConnectionManagerStatus.Idle)
      {
        if (!connectionPointView.IsConnected)
        {
          HighlightPossibleConnections(connectionPointView);
          connectionSource = connectionPointView;
          // Any direction other than Input is treated as connecting from an output.
          Status = connectionPointView.SignalDirection == SignalDirection.Input ? ConnectionManagerStatus.ConnectingFromInput : ConnectionManagerStatus.ConnectingFromOutput;

          if (ShowConnectionMarker != null)
          {
            ShowConnectionMarker.Invoke(connectionSource.AttachmentPosition);
          }
        }
      }
    }

    /// <summary>
    /// Unlike the point overload, a net can be a source while it already has connections. The line
    /// and position are kept so Complete can compute where on the net to attach.
    /// </summary>
    public void Initiate(NetView netView, NetView.LineView line, Point position)
    {
      if (Status == ConnectionManagerStatus.Idle)
      {
        HighlightPossibleConnections(netView);
        netSource = netView;
        lineSource = line;
        positionSource = position;
        Status = ConnectionManagerStatus.ConnectingFromNet;
        
        if (ShowConnectionMarker != null)
        {
          ShowConnectionMarker.Invoke(position);
        }
      }
    }

    /// <summary>
    /// A point source accepts only the opposite direction, and CanConnect and Connect always
    /// receive the output first. A net source accepts only Input targets. After the branches, the
    /// manager resets to Idle and raises HideConnectionMarker and Changed, whether or not a
    /// connection was made and even when it was already Idle.
    /// </summary>
    public void Complete(ConnectionPointView connectionPointView)
    {
      if (Status == ConnectionManagerStatus.ConnectingFromInput)
      {
        if (connectionPointView.SignalDirection == SignalDirection.Output)
        {
          if (diagramView.CompositeBlock.CanConnect(connectionPointView.ConnectionPoint, connectionSource.ConnectionPoint))
          {
            diagramView.CompositeBlock.Connect(connectionPointView.ConnectionPoint, connectionSource.ConnectionPoint);
          }
        }
      }
      else if (Status == ConnectionManagerStatus.ConnectingFromOutput)
      {
        if (connectionPointView.SignalDirection == SignalDirection.Input)
        {
          if (diagramView.CompositeBlock.CanConnect(connectionSource.ConnectionPoint, connectionPointView.ConnectionPoint))
          {
            diagramView.CompositeBlock.Connect(connectionSource.ConnectionPoint, connectionPointView.ConnectionPoint);
          }
        }
      }
      else if (Status == ConnectionManagerStatus.ConnectingFromNet)
      {
        if (connectionPointView.SignalDirection == SignalDirection.Input)
        {
          if (diagramView.CompositeBlock.CanConnect(netSource.Net, connectionPointView.ConnectionPoint))
          {
            var link = lineSource.Links[0];
            // Only the first link of the line is used. The click coordinate along that link,
            // divided by Scaling and truncated, becomes the index: for example, X = 95 with
            // Scaling 10 gives 9.5, then 9.
            double index = link.Orientation == Orientation.Horizontal ? positionSource.X / Scaling : positionSource.Y / Scaling;
            diagramView.CompositeBlock.Connect(connectionPointView.ConnectionPoint, netSource.Net, link, (int)index);
          }
        }
      }

      CancelConnectionHighlights();
      Status = ConnectionManagerStatus.Idle;

      if (HideConnectionMarker != null)
      {
        HideConnectionMarker.Invoke();
      }

      if (Changed != null)
      {
        Changed.Invoke();
      }
    }

    /// <summary>
    /// Acts only while connecting from an input. In any other state the call does nothing, so
    /// Status, highlights and the marker stay as they were.
    /// </summary>
    public void Complete(NetView netView, NetView.LineView line, Point position)
    {
      if (Status == ConnectionManagerStatus.ConnectingFromInput)
      {
        if (diagramView.CompositeBlock.CanConnect(netView.Net, connectionSource.ConnectionPoint))
        {
          var link = line.Links[0];
          double index = link.Orientation == Orientation.Horizontal ? position.X / Scaling : position.Y / Scaling;
          diagramView.CompositeBlock.Connect(connectionSource.ConnectionPoint, netView.Net, link, (int)index);
        }

        CancelConnectionHighlights();
        Status = ConnectionManagerStatus.Idle;

        if (HideConnectionMarker != null)
        {
          HideConnectionMarker.Invoke();
        }

        if (Changed != null)
        {
          Changed.Invoke();
        }
      }
    }

    /// <summary>
    /// Unlike Complete, this does not raise Changed, because the diagram is not modified.
    /// </summary>
    public void Abort()
    {
      CancelConnectionHighlights();
      Status = ConnectionManagerStatus.Idle;

      if (HideConnectionMarker != null)
      {
        HideConnectionMarker.Invoke();
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// CanConnect is checked in both argument orders because the source may be an input or an
    /// output. Points that are already connected are skipped, which matches the check in Initiate.
    /// </summary>
    private void HighlightPossibleConnections(ConnectionPointView connectionPointView)
    {
      foreach (BlockView blockView in diagramView.BlockViews)
      {
        foreach (ConnectionPointView targetConnectionPoint in blockView.ConnectionPoints)
        {
          if (!targetConnectionPoint.IsConnected)
          {
            if (diagramView.CompositeBlock.CanConnect(connectionPointView.ConnectionPoint, targetConnectionPoint.ConnectionPoint) ||
                diagramView.CompositeBlock.CanConnect(targetConnectionPoint.ConnectionPoint, connectionPointView.ConnectionPoint))
            {
              targetConnectionPoint.IsHighlighted = true;
            }
          }
        }
      }

      foreach (InternalConnectorView connector in diagramView.InternalConnectorViews)
      {
        var connectionPoint = connector.ConnectionPoint;

        if (!connector.ConnectionPoint.IsConnected)
        {
          if (diagramView.CompositeBlock.CanConnect(connectionPointView.ConnectionPoint, connectionPoint.ConnectionPoint) ||
              diagramView.CompositeBlock.CanConnect(connectionPoint.ConnectionPoint, connectionPointView.ConnectionPoint))
          {
            connectionPoint.IsHighlighted = true;
          }
        }
      }
    }

    /// <summary>
    /// A net acts as a driver, so only one order of CanConnect is tested.
    /// </summary>
    private void HighlightPossibleConnections(NetView netView)
    {
      foreach (BlockView blockView in diagramView.BlockViews)
      {
        foreach (ConnectionPointView targetConnectionPoint in blockView.ConnectionPoints)
        {
          if (!targetConnectionPoint.IsConnected)
          {
            if (diagramView.CompositeBlock.CanConnect(netView.Net, targetConnectionPoint.ConnectionPoint))
            {
              targetConnectionPoint.IsHighlighted = true;
            }
          }
        }
      }

      foreach (InternalConnectorView connector in diagramView.InternalConnectorViews)
      {
        var connectionPoint = connector.ConnectionPoint;

        if (!connector.ConnectionPoint.IsConnected)
        {
          if (diagramView.CompositeBlock.CanConnect(netView.Net, connectionPoint.ConnectionPoint))
          {
            connectionPoint.IsHighlighted = true;
          }
        }
      }
    }

    /// <summary>
    /// Clears every point without checking connection state, so it undoes what either highlight
    /// method set.
    /// </summary>
    private void CancelConnectionHighlights()
    {
      foreach (BlockView blockView in diagramView.BlockViews)
      {
        foreach (ConnectionPointView connectionPoint in blockView.ConnectionPoints)
        {
          connectionPoint.IsHighlighted = false;
        }
      }

      foreach (InternalConnectorView connector in diagramView.InternalConnectorViews)
      {
        connector.ConnectionPoint.IsHighlighted = false;
      }
    }
    #endregion
  }
}
