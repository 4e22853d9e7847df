/*
 * Describes a named signal port of a block: its direction, its signal type, and its minimum,
 * maximum and default number of connection points. The full constructor validates the counts, and
 * the three-argument form makes a single fixed point. The copy constructor copies the name,
 * direction, type, counts and unconnected-mark flag without validating them again.
 */
using System;

namespace Elrivia.Plc
{
    public class Connector
    {
        public delegate void NameChangedEventHandler (Connector connector, string name);

        private string name;

        public Connector (string name,
            SignalDirection direction, 
            SignalType type, 
            int minConnections,
            int maxConnections,
            int defaultConnections)
        {
            // Counts must satisfy 1 <= min <= max; for example, min 2 with max 1 throws. The
            // default count is stored without a range check.
            if (minConnections < 1)
            {
                throw new ArgumentOutOfRangeException("Minimum number of connections must be greater than 0");
            }

            if (minConnections < 1 || minConnections > maxConnections)
            {
                throw new ArgumentOutOfRangeException("Minimum number of connections must not be greater than maximum");
            }

            Name = name;
            Direction = direction;
            Type = type;
            MinConnectionPoints = minConnections;
            MaxConnectionPoints = maxConnections;
            DefaultConnectionPoints = defaultConnections;
            // Starts false; callers opt in through the public setter.
            CanMarkIntentionallyUnconnected = false;
        }

        public Connector (string name, SignalDirection direction, SignalType type) 
            : this (name, direction, type, 1, 1, 1)
        {
        }

        public Connector (Connector connector)
        {
            Name = connector.Name;
            Direction = connector.Direction;
            Type = connector.Type;
            DefaultConnectionPoints = connector.DefaultConnectionPoints;
            MinConnectionPoints = connector.MinConnectionPoints;
            MaxConnectionPoints = connector.MaxConnectionPoints;
            CanMarkIntentionallyUnconnected = connector.CanMarkIntentionallyUnconnected;
        }

        public event NameChangedEventHandler NameChanged;

        public string Name
        {
            get => name;
            set
            {
                // NameChanged fires on every assignment, even when the name is unchanged.
                name = value;

                if (NameChanged != null)
                {
                    NameChanged(this,name);
                }
            }
        }

        /// <summary>
        /// The setter is protected, so a subclass such as InternalConnector can reverse the
        /// direction after copying.
        /// </summary>
        public SignalDirection Direction { get; protected set; }

        public SignalType Type { get; }

        public int MinConnectionPoints { get; }

        public int MaxConnectionPoints { get; }

        public int DefaultConnectionPoints { get; }

        public bool CanMarkIntentionallyUnconnected { get; set; }
        
        public bool IsEnableInput { get; set; }
    }
}
