/*
 * Mirrors an external connector inside a composite block, with the opposite direction, so that
 * signals entering from outside appear as outputs inside and the reverse. It owns one connection
 * point, placed on the right edge for an external input and on the left edge for an external
 * output. That point's absolute position is recomputed whenever the connector is moved, its
 * Position changes in place, or it is flipped.
 */
namespace Elrivia.Plc
{
    public class InternalConnector : Connector
    {
        public delegate void MovedEventHandler (InternalConnector connector, Position position);

        private bool isFlipped;
        private Position position = new Position();

        public event MovedEventHandler Moved;

        public InternalConnector (Connector connector) : base(connector)
        {
            ExternalConnector = connector;
            
            // The base constructor copied the external direction; this line reverses it.
            Direction = Direction == SignalDirection.Input ? SignalDirection.Output : SignalDirection.Input;

            position.Changed += OnPositionChanged;
            ConnectionPoint = new ConnectionPoint(this, 0);
            if (connector.Direction == SignalDirection.Input)
            {
                // With a size of 4, an external input's point sits at (4, 2) relative to the
                // connector's corner, and an external output's point sits at (0, 2).
                ConnectionPoint.RelativePosition = new Position(Width, Height/2);
            }
            else
            {
                ConnectionPoint.RelativePosition = new Position(0, Height/2);
            }

            UpdateConnectionPointPosition();
        }

        public Connector ExternalConnector { get; }

        public ConnectionPoint ConnectionPoint { get; }

        public int Width => 4;

        public int Height => 4;

        public bool IsFlipped
        {
            get => isFlipped;
            set
            {
                isFlipped = value;

                UpdateConnectionPointPosition();
            }
        }

        public Position Position
        {
            get => position;
            set 
            {
                // Positions are compared by coordinates, so assigning a different Position object
                // with the same X and Y is ignored and the old object is kept.
                if (position.X != value.X || position.Y != value.Y)
                {
                    position = value;

                    position.Changed += OnPositionChanged;

                    UpdateConnectionPointPosition();

                    if (Moved != null)
                    {
                        Moved(this, position);
                    }
                }
            }
        }

        private void UpdateConnectionPointPosition()
        {
            int xOffset = 0;
            if (isFlipped)
            {
                // Flipping shifts the point by one width. Because Direction here is the reversed
                // one, an internal Input moves from x 0 to 4, and an internal Output moves from 4
                // to 0.
                xOffset = Direction == SignalDirection.Input ? Width : -Width;
            }
            ConnectionPoint.Position = new Position(position.X + ConnectionPoint.RelativePosition.X + xOffset, 
                                                    position.Y + ConnectionPoint.RelativePosition.Y);
        }

        private void OnPositionChanged (Position position)
        {
            UpdateConnectionPointPosition();

            if (Moved != null)
            {
                Moved(this, position);
            }
        }
    }
}
