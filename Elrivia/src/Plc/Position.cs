using System;
using System.Xml.Serialization;

namespace Elrivia.Plc
{
    /// <summary>
    /// A point on the diagram in grid units. Raises Changed whenever X or Y takes a new value,
    /// so an owner that keeps a Position can follow changes made in place.
    /// </summary>
    [Serializable]
    [XmlRoot("Position")]
    public class Position
    {
        public delegate void ChangedEventHandler(Position position);

        [field: NonSerialized]
        public event ChangedEventHandler Changed;

        public Position()
        {
        }

        public Position(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Position(Position copy)
        {
            x = copy.X;
            y = copy.Y;
        }

        [XmlAttribute("X")]
        public int X
        {
            get { return x; }
            set
            {
                if (value != x)
                {
                    x = value;
                    Changed?.Invoke(this);
                }
            }
        }

        [XmlAttribute("Y")]
        public int Y
        {
            get { return y; }
            set
            {
                if (value != y)
                {
                    y = value;
                    Changed?.Invoke(this);
                }
            }
        }

        private int x;
        private int y;
    }
}
