using System.Windows;

namespace Elrivia.Plc
{
    /// <summary>
    /// Provides the data the graphical representation of a connector needs.
    /// It provides information about the current scaling value of the connector.
    /// Events are exposed for handling interactions with the mouse.
    /// </summary>
    public class InternalConnectorView
    {
        /// <summary>
        /// Changes are reported through SelectionStateChanged only when the value really changes.
        /// </summary>
        private bool isSelected;
        private bool isSimulationRunning;

        /// <summary>
        /// Wraps a connector for display; scaling and mouse events from the connection point are
        /// forwarded as this view's own events.
        /// </summary>
        public InternalConnectorView(InternalConnector connector)
        {
            Connector = connector;
            ConnectionPoint = new ConnectionPointView(connector.ConnectionPoint);
            connector.Moved += OnConnectorMoved;
            // Listens to the external connector's name, since Name reads and writes that object
            // rather than the internal connector.
            connector.ExternalConnector.NameChanged += OnNameChanged;
            // Connection point mouse events are raised again with this view as sender, so
            // listeners can tell which connector was involved.
            ConnectionPoint.MouseLeftButtonPressed += OnConnectionMouseLeftButtonPressed;
            ConnectionPoint.MouseLeftButtonReleased += OnConnectionMouseLeftButtonReleased;
        }

        /// <summary>
        /// Raised when the value of the <c>Name</c> property changes.
        /// </summary>
        public event NameChangedEventHandler NameChanged;
        /// <summary>
        /// Raised when the displayed <c>Connector</c> was double clicked.
        /// </summary>
        public event MouseDoubleClickedEventHandler MouseDoubleClicked;
        /// <summary>
        /// Raised when the left mouse button was pressed and the displayed <c>Connector</c> is involved.
        /// </summary>
        public event MouseLeftButtonPressedEventHandler MouseLeftButtonPressed;
        /// <summary>
        /// Raised when the left mouse button was released and the displayed <c>Connector</c> is involved.
        /// </summary>
        public event MouseLeftButtonReleasedEventHandler MouseLeftButtonReleased;
        /// <summary>
        /// Raised when the value of the <c>IsSelected</c> property changes.
        /// </summary>
        public event SelectionStateChangedEventHandler SelectionStateChanged;
        /// <summary>
        /// Raised when the left mouse button was pressed and the connection points of the displayed <c>Connector</c> is involved.
        /// </summary>
        public event ConnectionMouseLeftButtonPressedEventHandler ConnectionMouseLeftButtonPressed;
        /// <summary>
        /// Raised when the left mouse button was released and the connection points of the displayed <c>Connector</c> is involved.
        /// </summary>
        public event ConnectionMouseLeftButtonReleasedEventHandler ConnectionMouseLeftButtonReleased;
        /// <summary>
        /// Raised when the position of the displayed <c>Connector</c> changed.
        /// </summary>
        public event MovedEventHandler Moved;

        /// <summary>
        /// Gets the displayed <c>InternalConnector</c>.
        /// </summary>
        public InternalConnector Connector { get;}

        /// <summary>
        /// Gets the associated <c>ConnectionPointView</c>.
        /// </summary>
        public ConnectionPointView ConnectionPoint { get;}

        /// <summary>
        /// Gets or sets the scaling factor used for displaying the connector.
        /// </summary>
        public static double Scaling { get; set; }

        /// <summary>
        /// Gets or sets the name of the displayed <c>InternalConnector</c>.
        /// </summary>
        public string Name
        {
            get
            {
                return Connector.ExternalConnector.Name;
            }
            set {
                Connector.ExternalConnector.Name = value;
            }
        }
        /// <summary>
        /// Gets the height of the displayed <c>InternalConnector</c> scaled by the current scaling factor.
        /// </summary>
        public double Height => Connector.Height * Scaling;

        /// <summary>
        /// Gets the width of the displayed <c>InternalConnector</c> scaled by the current scaling factor.
        /// </summary>
        public double Width => Connector.Width * Scaling;

        /// <summary>
        /// Gets a value indicating whether the displayed <c>Connector</c> is flipped horizontally.
        /// </summary>
        public bool IsFlipped => Connector.IsFlipped;

        /// <summary>
        /// Gets or sets the position of the displayed <c>InternalConnector</c> scaled by the current scaling factor.
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(Connector.Position.X * Scaling, Connector.Position.Y * Scaling);
            }
            set
            {
                // Model coordinates are integers, so dividing by Scaling and truncating loses
                // fractions: at scale 2, x 7.0 stores 3 and reads back as 6.0.
                Connector.Position = new Position((int)(value.X / Scaling), (int)(value.Y / Scaling));
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the displayed <c>Connector</c> is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // The event fires only on a real change, so setting the same value twice raises it
                // once.
                if(value != isSelected)
                {
                    isSelected = value;
                    SelectionStateChanged?.Invoke(this, isSelected);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the visualization is simulating for the connector.
        /// </summary>
        public bool IsSimulationRunning
        {
            get
            {
                return isSimulationRunning;
            }
            set
            {
                // Always forwarded to the connection point, even if unchanged, to keep both views
                // in the same state.
                isSimulationRunning = value;
                ConnectionPoint.IsSimulationRunning = isSimulationRunning;
            }
        }

        /// <summary>
        /// Notifies listeners that a mouse double click was invoked for this connector view.
        /// </summary>
        public void NotifyMouseDoubleClick()
        {
            MouseDoubleClicked?.Invoke(this);
        }
        /// <summary>
        /// Notifies listeners that a left mouse button press was invoked for this connector view.
        /// </summary>
        public void NotifyLeftMouseButtonPressed(Point clickPosition)
        {
            MouseLeftButtonPressed?.Invoke(this, clickPosition);
        }
        /// <summary>
        /// Notifies listeners that a left mouse button release was invoked for this connector view.
        /// </summary>
        public void NotifyLeftMouseButtonReleased(Point clickPosition)
        {
            MouseLeftButtonReleased?.Invoke(this, clickPosition);
        }

        private void OnConnectorMoved(InternalConnector connector, Position position)
        {
            // Sends the scaled Position of this view, not the model position passed in.
            Moved?.Invoke(this, Position);
        }

        private void OnConnectionMouseLeftButtonPressed(ConnectionPointView connectionPointView)
        {
            ConnectionMouseLeftButtonPressed?.Invoke(this, connectionPointView);
        }

        private void OnConnectionMouseLeftButtonReleased(ConnectionPointView connectionPointView)
        {
            ConnectionMouseLeftButtonReleased?.Invoke(this, connectionPointView);
        }

        private void OnNameChanged(Connector connector, string name)
        {
            NameChanged?.Invoke(this, name);
        }

        /// <summary>
        /// A delegate defining the signature to handle mouse left button presses on the connection point position.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        /// <param name="connectionPointView">The instance of connection point view that was pressed.</param>
        public delegate void ConnectionMouseLeftButtonPressedEventHandler(InternalConnectorView connectorView, ConnectionPointView connectionPointView);

        /// <summary>
        /// A delegate defining the signature to handle mouse left button release on the connection point position.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        /// <param name="connectionPointView">The instance of connection point view that was released.</param>
        public delegate void ConnectionMouseLeftButtonReleasedEventHandler(InternalConnectorView connectorView, ConnectionPointView connectionPointView);

        /// <summary>
        /// A delegate defining the signature to handle name changed events for <c>InternalConnectorView</c> instances.
        /// </summary>
        /// <param name="connector">The connector view that issued the event</param>
        /// <param name="name">The new name of the connector</param>
        public delegate void NameChangedEventHandler(InternalConnectorView connector, string name);

        /// <summary>
        /// A delegate defining the signature to handle mouse double clicks on the position of a <c>Connector</c>.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        public delegate void MouseDoubleClickedEventHandler(InternalConnectorView connectorView);

        /// <summary>
        /// A delegate defining the signature to handle mouse left button presses on the position of a <c>Connector</c>.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        /// <param name="clickPosition">The <c>connectorView</c>s internal x and y coordinates.</param>
        public delegate void MouseLeftButtonPressedEventHandler(InternalConnectorView connectorView, Point clickPosition);

        /// <summary>
        /// A delegate defining the signature to handle mouse left button release on the position of a <c>Connector</c>.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        /// <param name="clickPosition">The <c>connectorView</c>s internal x and y coordinates.</param>
        public delegate void MouseLeftButtonReleasedEventHandler(InternalConnectorView connectorView, Point clickPosition);

        /// <summary>
        /// A delegate defining the signature to handle changed positions for <c>InternalConnectorView</c> elements.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        /// <param name="position">The new positon of the element.</param>
        public delegate void MovedEventHandler(InternalConnectorView connectorView, Point position);

        /// <summary>
        /// A delegate defining the signature to handle changes of the <c>IsSelected</c> properties.
        /// </summary>
        /// <param name="connectorView">The instance invoking the event.</param>
        /// <param name="isSelected">The value of the <c>IsSelected</c> property.</param>
        public delegate void SelectionStateChangedEventHandler(InternalConnectorView connectorView, bool isSelected);
    }
}
