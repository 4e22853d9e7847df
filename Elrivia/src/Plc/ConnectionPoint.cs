/*
 * Represents one numbered instance of a connector on a block. It carries an absolute position, a
 * relative offset, and flags for the connected, intentionally unconnected and flipped states,
 * while direction and signal type are read live from the connector. The state setters raise their
 * events only on an actual change, except Position, which raises Moved on every assignment and
 * again whenever the assigned Position object reports a change.
 */
using System;

namespace Elrivia.Plc
{
    public class ConnectionPoint
    {
        public delegate void ConnectionStateChangedEventHandler (ConnectionPoint connectionPoint, bool isConnected);
        public delegate void UnconnectedStateChangedEventHandler (ConnectionPoint connectionPoint, bool isIntentionallyUnconnected);
        public delegate void MovedEventHandler (ConnectionPoint connectionPoint, Position position);
        public delegate void FlipStateChangedEventHandler (ConnectionPoint connectionPoint, bool isFlipped);

        private bool isConnected;
        private bool isFlipped;
        private bool isIntentionallyUnconnected;
        private Position position;

        public event ConnectionStateChangedEventHandler ConnectionStateChanged;
        public event UnconnectedStateChangedEventHandler UnconnectedStateChanged;
        public event MovedEventHandler Moved;
        public event FlipStateChangedEventHandler FlipStateChanged;

        public ConnectionPoint(Connector connector, int index)
        {
            Connector = connector;
            Index = index;

            Position = new Position();
            RelativePosition = new Position();
            IsFlipped = false;

            // IsEnableInput is copied once here, so later changes to the connector's flag do not
            // reach an existing point.
            IsEnableInput = connector.IsEnableInput;
        }

        public Connector Connector { get; }

        public int Index { get; }

        public SignalDirection Direction => Connector.Direction;

        public SignalType Type => Connector.Type;

        public string Name
        {
            get
            {
                string name = Connector.Name;
                // The index is appended only when the connector's count can vary. With min 1, max
                // 4, name In and index 2 the result is In2; with min and max both 1 it stays In.
                if (Connector.MinConnectionPoints != Connector.MaxConnectionPoints)
                {
                    name += Index.ToString();
                }
                return name;
            }
        }

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (value != isConnected)
                {
                    isConnected = value;

                    if (isConnected)
                    {
                        // Becoming connected clears the intentionally-unconnected mark through the
                        // field directly, so UnconnectedStateChanged is not raised for that
                        // clearing.
                        isIntentionallyUnconnected = false;
                    }

                    if (ConnectionStateChanged != null)
                    {
                        ConnectionStateChanged(this,isConnected);
                    }
                }
            }
        }

        public bool IsIntentionallyUnconnected
        {
            get => isIntentionallyUnconnected;
            set
            {
                if (value != isIntentionallyUnconnected)
                {
                    // Only setting the mark is checked; clearing it always succeeds. Marking needs
                    // the connector's CanMarkIntentionallyUnconnected, otherwise this throws
                    // before any state changes.
                    if (!Connector.CanMarkIntentionallyUnconnected & value)
                    {
                        throw new ApplicationException("Cannot mark as intentionally unconnected");
                    }
                    
                    isIntentionallyUnconnected = value;

                    if (UnconnectedStateChanged != null)
                    {
                        UnconnectedStateChanged(this, isIntentionallyUnconnected);
                    }
                }
            }
        }

        public bool IsEnableInput { get; }

        public Position Position
        {
            get => position;
            set
            {
                position = value;

                // Subscribes to the new Position's Changed event, so in-place edits to it also
                // raise Moved.
                position.Changed += OnPositionChanged;

                if (Moved != null)
                {
                    Moved(this,position);
                }
            }
        }

        public Position RelativePosition { get; set; }

        public bool IsFlipped
        {
            get => isFlipped;
            set
            {
                if (value != isFlipped)
                {
                    isFlipped = value;

                    if (FlipStateChanged != null)
                    {
                        FlipStateChanged(this,isFlipped);
                    }
                }
            }
        }

        private void OnPositionChanged(Position position)
        {
            if (Moved != null)
            {
                Moved(this,position);
            }
        }
    }
}
