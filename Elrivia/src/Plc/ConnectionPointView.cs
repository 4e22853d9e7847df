/*
 * Adapts a model ConnectionPoint for display. It forwards name, direction, type and connection
 * flags to the model, and re-raises the model's flip, connection and unconnected-state events with
 * itself as the sender. It also keeps view-only state: the highlight, the error flag and the drawn
 * stub length. Drawing side and attachment position are derived from the model's flip state and
 * position, scaled by the shared Scaling.
 */
using System.Windows;

namespace Elrivia.Plc
{
  public class ConnectionPointView
  {
    #region Nested Types
    public enum BlockSide
    {
      Left,
      Right
    }

    public enum ArrowDirection
    {
      Left,
      Right
    }

    public delegate void ArrowDirectionChangedEventHandler(ConnectionPointView connectionPointView, ArrowDirection direction);
    public delegate void ConnectionStateChangedEventHandler(ConnectionPointView connectionPointView, bool isConnected);
    public delegate void HighlightStateChangedEventHandler(ConnectionPointView connectionPointView, bool isHighlighted);
    public delegate void ErrorStateChangedEventHandler(ConnectionPointView connectionPointView, bool isShowingError);
    public delegate void MouseLeftButtonPressedEventHandler(ConnectionPointView connectionPointView);
    public delegate void MouseLeftButtonReleasedEventHandler(ConnectionPointView connectionPointView);
    public delegate void UnconnectedStateChangedEventHandler(ConnectionPointView connectionPointView, bool isIntentionallyUnconnected);
    #endregion

    #region Members
    private double connectionPointLength;
    private bool isHighlighted;
    private bool showError;
    #endregion

    #region Construction and Destruction
    public ConnectionPointView(ConnectionPoint connectionPoint)
    {
      ConnectionPoint = connectionPoint;
      // These handlers keep the view referenced by the model's events for as long as the model
      // lives.
      connectionPoint.FlipStateChanged += OnFlipStateChanged;
      connectionPoint.ConnectionStateChanged += OnConnectionStateChanged;
      connectionPoint.UnconnectedStateChanged += OnUnconnectedStateChanged;
    }
    #endregion

    #region Properties   
    public ConnectionPoint ConnectionPoint { get; }

    /// <summary>
    /// Static, so one factor converts model coordinates to view coordinates for every point.
    /// </summary>
    public static double Scaling { get; set; }

    public string Name => ConnectionPoint.Name;
    
    public SignalDirection SignalDirection => ConnectionPoint.Direction;
    
    public SignalType SignalType => ConnectionPoint.Type;
    
    public bool IsConnected => ConnectionPoint.IsConnected;

    public bool IsIntentionallyUnconnected
    {
      get
      {
        return ConnectionPoint.IsIntentionallyUnconnected;
      }

      set
      {
        ConnectionPoint.IsIntentionallyUnconnected = value;
      }
    }

    /// <summary>
    /// Reads through the model's Connector, so that must be set.
    /// </summary>
    public bool CanMarkIntentionallyUnconnected => ConnectionPoint.Connector.CanMarkIntentionallyUnconnected;

    public bool IsHighlighted
    {
      get
      {
        return isHighlighted;
      }

      set
      {
        // Fires only on a real change, so CancelConnectionHighlights clearing points that are
        // already off raises no events.
        if (value != isHighlighted)
        {
          isHighlighted = value;
          HighlightStateChanged?.Invoke(this, isHighlighted);
        }
      }
    }

    public bool IsShowingError
    {
      get
      {
        // The raw flag is hidden when the point is intentionally unconnected, connected or an
        // enable input. For example, ShowError true on a connected point still reports false.
        var isShowingError = showError;

        if (isShowingError)
        {
          if (IsIntentionallyUnconnected || IsConnected || IsEnableInput)
          {
            isShowingError = false;
          }
        }

        return isShowingError;
      }
    }

    public bool ShowError
    {
      get
      {
        return showError;
      }

      set
      {
        showError = value;
        // Raised on every set, even if the value is unchanged, and it carries the derived
        // IsShowingError rather than the raw value.
        ErrorStateChanged?.Invoke(this, IsShowingError);
      }
    }

    public bool IsEnableInput => ConnectionPoint.IsEnableInput;

    public ArrowDirection DrawingDirection
    {
      get
      {
        ArrowDirection result;

        if (ConnectionPoint.IsFlipped)
        {
          result = ArrowDirection.Left;
        }
        else
        {
          result = ArrowDirection.Right;
        }

        return result;
      }
    }

    /// <summary>
    /// An unflipped input sits on the left and any other direction on the right. Flipping swaps the
    /// two sides.
    /// </summary>
    public BlockSide Side
    {
      get
      {
        BlockSide result;
        
        if (ConnectionPoint.IsFlipped)
        {
          result = ConnectionPoint.Direction == SignalDirection.Input ? BlockSide.Right : BlockSide.Left;
        }
        else
        {
          result = ConnectionPoint.Direction == SignalDirection.Input ? BlockSide.Left : BlockSide.Right;
        }

        return result;
      }
    }
    public bool IsSimulationRunning { get; set; }
    #endregion

    #region Calculated Properties
    public Point RelativePosition
    {
      get
      {
        return new Point(ConnectionPoint.RelativePosition.X* Scaling, ConnectionPoint.RelativePosition.Y * Scaling);
      }
    }

    public Point AttachmentPosition
    {
      get
      {
        // The stub length is already in view units, so it is added unscaled. For example, Position
        // (4, 2) with Scaling 10 and a length of 8 on the Left side gives (32, 20).
        var position = new Point(ConnectionPoint.Position.X * Scaling, ConnectionPoint.Position.Y * Scaling);

        if (Side == BlockSide.Left)
        {
          position.X -= connectionPointLength;
        }
        else
        {
          position.X += connectionPointLength;
        }

        return position;
      }
    }
    #endregion

    #region Events
    public event MouseLeftButtonPressedEventHandler MouseLeftButtonPressed;
    public event MouseLeftButtonReleasedEventHandler MouseLeftButtonReleased;
    public event ArrowDirectionChangedEventHandler ArrowDirectionChanged;
    public event ConnectionStateChangedEventHandler ConnectionStateChanged;
    public event UnconnectedStateChangedEventHandler UnconnectedStateChanged;
    public event HighlightStateChangedEventHandler HighlightStateChanged;
    public event ErrorStateChangedEventHandler ErrorStateChanged;
    #endregion

    #region Public Methods
    public void NotifyLeftMouseButtonPressed()
    {
      MouseLeftButtonPressed?.Invoke(this);
    }

    public void NotifyLeftMouseButtonReleased()
    {
      MouseLeftButtonReleased?.Invoke(this);
    }

    /// <summary>
    /// Until this is called, the length is zero and the attachment point lies on the block edge.
    /// </summary>
    public void NotifyConnectionPointLength(double length)
    {
      connectionPointLength = length;
    }
    #endregion

    #region Event Handlers
    private void OnFlipStateChanged(ConnectionPoint connectionPoint, bool isFlipped)
    {
      // The flip flag passed in is ignored, and the direction is recomputed from the model.
      ArrowDirectionChanged?.Invoke(this, DrawingDirection);
    }

    private void OnConnectionStateChanged(ConnectionPoint connectionPoint, bool isConnected)
    {
      ConnectionStateChanged?.Invoke(this, isConnected);
    }

    private void OnUnconnectedStateChanged(ConnectionPoint connectionPoint, bool isIntentionallyUnconnected)
    {
      UnconnectedStateChanged?.Invoke(this, isIntentionallyUnconnected);
    }
    #endregion
  }
}
