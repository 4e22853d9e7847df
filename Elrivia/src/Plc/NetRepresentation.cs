/*
 * Turns a net's segments into drawable straight lines and the junction points where they branch.
 * Each segment is walked from its output connection point, and each non-zero link becomes one
 * horizontal or vertical Line. Lines lying on top of each other are split into non-overlapping
 * pieces that merge the links and input connection points of both. Endpoints shared by three or
 * more lines become Junctions. The whole model is rebuilt whenever the net reports a configuration
 * change; value changes are only forwarded. Dragging a drawn line moves all the links collected in
 * its LinksToMoveWith.
 */
using System.Collections.Generic;

namespace Elrivia.Plc
{
    /// <summary>
    /// represents a net in the plcEditor and computes lines and junctions of the net
    /// </summary>
    public class NetRepresentation
    {
        /// <summary>
        /// One straight, axis-aligned piece of the drawn net. CreateLineList and the Combine
        /// methods always set StartPosition at or below EndPosition on the line's axis, and the
        /// overlap tests depend on that order.
        /// </summary>
        public class Line
        {
            public Line()
            {
                StartPosition = new Position();
                EndPosition = new Position();
                InputConnectionPoints = new List<ConnectionPoint>();
                Links = new List<Segment.Link>();
                LinksToMoveWith = new List<Segment.Link>();
            }

            public Position StartPosition { get; set; }
            public Position EndPosition { get; set; }
            public Orientation Orientation { get; set; }
            /// <summary>
            /// Links whose path covers this piece; after merging it can hold links from several
            /// segments.
            /// </summary>
            public List<Segment.Link> Links { get; private set; }
            /// <summary>
            /// Links moved when this piece is dragged. After merging, every piece carries the move
            /// links of both lines it came from, so it can hold more than Links.
            /// </summary>
            public List<Segment.Link> LinksToMoveWith { get; private set; }
            /// <summary>
            /// Input connection points of the segments whose path runs along this piece.
            /// </summary>
            public List<ConnectionPoint> InputConnectionPoints { get; private set; }
        }

        /// <summary>
        /// A point where line endpoints meet; only those with three or more lines are kept in
        /// Junctions.
        /// </summary>
        public class Junction
        {
            public Junction(Position position)
            {
                Position = position;
                Lines = new List<Line>();
            }

            public Position Position { get; set; }
            public List<Line> Lines { get; private set; }
        }

        public delegate void ConfigurationChangedEventHandler(NetRepresentation net);
        public delegate void ValueChangedEventHandler(NetRepresentation net, int value);
        
        /// <summary>
        /// Lines and junctions are built before subscribing to the net, so the model is complete
        /// before any change handler runs.
        /// </summary>
        public NetRepresentation(Net net)
        {
            Net = net;
            Lines = new List<Line>();
            Junctions = new List<Junction>();
            CreateLinesAndJunctions();

            net.ConfigurationChanged += OnConfigurationChanged;
            net.ValueChanged += OnValueChanged;
        }

        public List<Line> Lines { get; private set; }

        public List<Junction> Junctions { get; private set; }

        public Net Net { get; private set; }

        public event ValueChangedEventHandler ValueChanged;

        public event ConfigurationChangedEventHandler ConfigurationChanged;

        /// <summary>
        /// Passes the position to Net.MoveLink once for each link in the line's LinksToMoveWith, so
        /// dragging a merged line moves the links of every original line behind it.
        /// </summary>
        public void MoveLine(Line line, int position)
        {
            foreach (Segment.Link link in line.LinksToMoveWith)
            {
                Net.MoveLink(link, position);
            }
        }

        /// <summary>
        /// Order matters: overlaps are resolved before junctions are collected, so junctions are
        /// counted on the split, non-overlapping pieces.
        /// </summary>
        private void CreateLinesAndJunctions()
        {
            CreateLineList();
            OptimiseLines();
            CreateJunctionList();
        }

        /// <summary>
        /// Walks each segment's links from its output connection point, adding each link's signed
        /// length to a running x or y. Links of length 0 are skipped, so no line has equal start
        /// and end.
        /// </summary>
        private void CreateLineList()
        {
            Lines.Clear();
            foreach (Segment segment in Net.Segments)
            {
                int x = segment.OutputConnectionPoint.Position.X;
                int y = segment.OutputConnectionPoint.Position.Y;

                foreach (Segment.Link link in segment.Links)
                {
                    if (link.Length == 0)
                    {
                        continue;
                    }
                    Line line = new Line();
                    // Start and end get separate Position objects so that changing one coordinate
                    // below does not change the other.
                    line.StartPosition = new Position(x, y);
                    line.EndPosition = new Position(x, y);
                    line.Orientation = link.Orientation;
                    line.InputConnectionPoints.Add(segment.InputConnectionPoint);
                    line.Links.Add(link);
                    line.LinksToMoveWith.Add(link);
                    // A negative length moves the start instead of the end, which keeps Start at
                    // or below End. Example: output at (10, 5), a horizontal link of +4 gives
                    // (10,5)-(14,5); a following vertical link of -3 sets y to 2 and gives
                    // (14,2)-(14,5).
                    if (link.Orientation == Orientation.Horizontal)
                    {
                        x += link.Length;
                        if (link.Length > 0)
                        {
                            line.EndPosition.X = x;
                        }
                        else
                        {
                            line.StartPosition.X = x;
                        }
                    }
                    else
                    {
                        y += link.Length;
                        if (link.Length > 0)
                        {
                            line.EndPosition.Y = y;
                        }
                        else
                        {
                            line.StartPosition.Y = y;
                        }
                    }
                    Lines.Add(line);
                }
            }
        }

        /// <summary>
        /// Repeats until a full scan finds no overlapping pair. Each time an overlap is found, both
        /// lines are replaced by their split pieces, and scanning restarts from the beginning
        /// because the list and its indexes have changed.
        /// </summary>
        private void OptimiseLines()
        {
            bool flagChange;
            do
            {
                flagChange = false;
                for (int indexA = 0; indexA < Lines.Count - 1; ++indexA)
                {
                    for (int indexB = indexA + 1; indexB < Lines.Count; ++indexB)
                    {
                        Line a = Lines[indexA];
                        Line b = Lines[indexB];
                        List<Line> newLines;

                        if (CheckForLineOverlap(a, b, out newLines))
                        {
                            // New pieces are appended before the originals are removed; Remove
                            // finds a and b by reference, so the appended pieces are not affected.
                            Lines.AddRange(newLines);
                            Lines.Remove(a);
                            Lines.Remove(b);
                            flagChange = true;
                            break;
                        }
                    }
                    if (flagChange)
                    {
                        break;
                    }
                }
            }
            while (flagChange);
        }

        /// <summary>
        /// Groups line endpoints by equal coordinates. Each line is added to the junction at its
        /// start and the one at its end, which are always different points because no line has zero
        /// length.
        /// </summary>
        private void CreateJunctionList()
        {
            List<Junction> tempJunctions = new List<Junction>();
            foreach (Line line in Lines)
            {
                Junction startJ = FindJunctionExists(line.StartPosition, tempJunctions);
                Junction endJ = FindJunctionExists(line.EndPosition, tempJunctions);
                if (startJ == null)
                {
                    // The new junction keeps a reference to the line's own Position object rather
                    // than a copy.
                    startJ = new Junction(line.StartPosition);
                    tempJunctions.Add(startJ);
                }
                if (endJ == null)
                {
                    endJ = new Junction(line.EndPosition);
                    tempJunctions.Add(endJ);

                }
                startJ.Lines.Add(line);
                endJ.Lines.Add(line);
            }

            Junctions.Clear();
            foreach (Junction junction in tempJunctions)
            {
                // An endpoint shared by only one or two lines is a line end, a corner or a
                // straight continuation, so only points shared by three or more lines are kept.
                if (junction.Lines.Count >= 3)
                {
                    Junctions.Add(junction);
                }
            }
        }

        /// <summary>
        /// Linear search by coordinate value, not by reference, so positions held in different
        /// Position objects still match.
        /// </summary>
        private Junction FindJunctionExists(Position position, List<Junction> junctions)
        {
            foreach (Junction junction in junctions)
            {
                if (junction.Position.X == position.X && junction.Position.Y == position.Y)
                {
                    return junction;
                }
            }
            return null;
        }

        /// <summary>
        /// Two lines overlap only if they have the same orientation, lie on the same row or column,
        /// and their spans share more than a single point. For example, horizontal 0..4 and 4..8
        /// only touch and return false. On overlap, the lines are cut into up to three pieces, and
        /// pieces of zero length are left out of the result.
        /// </summary>
        private bool CheckForLineOverlap(Line lineA, Line lineB, out List<Line> lines)
        {
            lines = new List<Line>();

            if (lineA.Orientation == Orientation.Horizontal)
            {
                if (lineB.Orientation != Orientation.Horizontal)
                {
                    return false;
                }
                if (lineA.StartPosition.Y != lineB.StartPosition.Y)
                {
                    return false;
                }
                // These two tests rely on Start being at or below End on both lines; open-interval
                // overlap needs A.end > B.start and A.start < B.end.
                if (lineA.EndPosition.X <= lineB.StartPosition.X)
                {
                    return false;
                }
                if (lineA.StartPosition.X >= lineB.EndPosition.X)
                {
                    return false;
                }
                Line startLine;
                Line combinedLine;
                Line endLine;
                CombineHorizontalLines(lineA, lineB, out startLine, out combinedLine, out endLine);
                // When both lines share an end, the start or end piece has zero length, and these
                // checks leave it out. Example: A 0..10 and B 0..4 yield only the combined 0..4
                // and the end piece 4..10.
                if (combinedLine.StartPosition.X != combinedLine.EndPosition.X)
                {
                    lines.Add(combinedLine);
                }
                if (startLine.StartPosition.X != startLine.EndPosition.X)
                {
                    lines.Add(startLine);
                }
                if (endLine.StartPosition.X != endLine.EndPosition.X)
                {
                    lines.Add(endLine);
                }
                return true;
            }
            else
            {
                if (lineB.Orientation != Orientation.Vertical)
                {
                    return false;
                }
                if (lineA.StartPosition.X != lineB.StartPosition.X)
                {
                    return false;
                }
                if (lineA.EndPosition.Y <= lineB.StartPosition.Y)
                {
                    return false;
                }
                if (lineA.StartPosition.Y >= lineB.EndPosition.Y)
                {
                    return false;
                }
                Line startLine;
                Line combinedLine;
                Line endLine;
                CombineVerticalLines(lineA, lineB, out startLine, out combinedLine, out endLine);

                if (combinedLine.StartPosition.Y != combinedLine.EndPosition.Y)
                {
                    lines.Add(combinedLine);
                }
                if (startLine.StartPosition.Y != startLine.EndPosition.Y)
                {
                    lines.Add(startLine);
                }
                if (endLine.StartPosition.Y != endLine.EndPosition.Y)
                {
                    lines.Add(endLine);
                }
                return true;
            }
        }

        /// <summary>
        /// Splits two overlapping horizontal lines at their four X endpoints into a start piece, a
        /// shared middle and an end piece, all at lineA's Y. The middle piece gets the links and
        /// input points of both lines, and each outer piece gets those of whichever line extends
        /// past the middle on that side.
        /// </summary>
        private void CombineHorizontalLines(Line lineA, Line lineB, out Line startLine, out Line combinedLine, out Line endLine)
        {
            combinedLine = new Line();
            combinedLine.Orientation = Orientation.Horizontal;
            startLine = new Line();
            startLine.Orientation = Orientation.Horizontal;
            endLine = new Line();
            endLine.Orientation = Orientation.Horizontal;

            if (lineA.StartPosition.X < lineB.StartPosition.X)
            {
                // Case where A starts first and also ends last, so B lies inside A. Example: A
                // 0..10 and B 4..6 give start 0..4 from A, combined 4..6 from both, and end 6..10
                // from A.
                if (lineA.EndPosition.X > lineB.EndPosition.X)
                {
                    combinedLine.StartPosition = new Position(lineB.StartPosition.X, lineA.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineB.EndPosition.X, lineA.StartPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.EndPosition = new Position(lineB.StartPosition.X, lineA.StartPosition.Y);
                    startLine.Links.AddRange(lineA.Links);
                    startLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineB.EndPosition.X, lineA.StartPosition.Y);
                    endLine.EndPosition = new Position(lineA.EndPosition.X, lineA.StartPosition.Y);
                    endLine.Links.AddRange(lineA.Links);
                    endLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                }
                else
                {
                    // Case where A starts first but B ends at or after A. Example: A 0..6 and B
                    // 4..10 give start 0..4 from A, combined 4..6, and end 6..10 from B.
                    combinedLine.StartPosition = new Position(lineB.StartPosition.X, lineA.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineA.EndPosition.X, lineA.StartPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.EndPosition = new Position(lineB.StartPosition.X, lineA.StartPosition.Y);
                    startLine.Links.AddRange(lineA.Links);
                    startLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineA.EndPosition.X, lineA.StartPosition.Y);
                    endLine.EndPosition = new Position(lineB.EndPosition.X, lineA.StartPosition.Y);
                    endLine.Links.AddRange(lineB.Links);
                    endLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                }
            }
            else
            {
                if (lineA.EndPosition.X > lineB.EndPosition.X)
                {
                    // Case where B starts at or before A and A ends last. Example: A 4..10 and B
                    // 0..6 give start 0..4 from B, combined 4..6, and end 6..10 from A.
                    combinedLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineB.EndPosition.X, lineA.StartPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineB.StartPosition.X, lineA.StartPosition.Y);
                    startLine.EndPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.Links.AddRange(lineB.Links);
                    startLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineB.EndPosition.X, lineA.StartPosition.Y);
                    endLine.EndPosition = new Position(lineA.EndPosition.X, lineA.StartPosition.Y);
                    endLine.Links.AddRange(lineA.Links);
                    endLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                }
                else
                {
                    // Case where A lies within B. Example: A 4..6 and B 0..10 give start 0..4 from
                    // B, combined 4..6, and end 6..10 from B.
                    combinedLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineA.EndPosition.X, lineA.StartPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineB.StartPosition.X, lineA.StartPosition.Y);
                    startLine.EndPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.Links.AddRange(lineB.Links);
                    startLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineA.EndPosition.X, lineA.StartPosition.Y);
                    endLine.EndPosition = new Position(lineB.EndPosition.X, lineA.StartPosition.Y);
                    endLine.Links.AddRange(lineB.Links);
                    endLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                }
            }
            // Unlike Links, all three pieces get the move links of both lines, so dragging any
            // piece later moves every link that formed either original line.
            combinedLine.LinksToMoveWith.AddRange(lineA.LinksToMoveWith);
            combinedLine.LinksToMoveWith.AddRange(lineB.LinksToMoveWith);

            startLine.LinksToMoveWith.AddRange(lineA.LinksToMoveWith);
            startLine.LinksToMoveWith.AddRange(lineB.LinksToMoveWith);

            endLine.LinksToMoveWith.AddRange(lineA.LinksToMoveWith);
            endLine.LinksToMoveWith.AddRange(lineB.LinksToMoveWith);
        }

        /// <summary>
        /// Vertical counterpart of CombineHorizontalLines: the same four cases and the same
        /// assignment of links, split on Y at lineA's X.
        /// </summary>
        private void CombineVerticalLines(Line lineA, Line lineB, out Line startLine, out Line combinedLine, out Line endLine)
        {
            combinedLine = new Line();
            combinedLine.Orientation = Orientation.Vertical;
            startLine = new Line();
            startLine.Orientation = Orientation.Vertical;
            endLine = new Line();
            endLine.Orientation = Orientation.Vertical;

            if (lineA.StartPosition.Y < lineB.StartPosition.Y)
            {
                // Example: A 0..10 and B 4..6 on the same X give start 0..4 from A, combined 4..6
                // from both, and end 6..10 from A.
                if (lineA.EndPosition.Y > lineB.EndPosition.Y)
                {
                    combinedLine.StartPosition = new Position(lineA.StartPosition.X, lineB.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineA.StartPosition.X, lineB.EndPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.EndPosition = new Position(lineA.StartPosition.X, lineB.StartPosition.Y);
                    startLine.Links.AddRange(lineA.Links);
                    startLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineA.StartPosition.X, lineB.EndPosition.Y);
                    endLine.EndPosition = new Position(lineA.StartPosition.X, lineA.EndPosition.Y);
                    endLine.Links.AddRange(lineA.Links);
                    endLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                }
                else
                {
                    combinedLine.StartPosition = new Position(lineA.StartPosition.X, lineB.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineA.StartPosition.X, lineA.EndPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.EndPosition = new Position(lineA.StartPosition.X, lineB.StartPosition.Y);
                    startLine.Links.AddRange(lineA.Links);
                    startLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineA.StartPosition.X, lineA.EndPosition.Y);
                    endLine.EndPosition = new Position(lineA.StartPosition.X, lineB.EndPosition.Y);
                    endLine.Links.AddRange(lineB.Links);
                    endLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                }
            }
            else
            {
                if (lineA.EndPosition.Y > lineB.EndPosition.Y)
                {
                    combinedLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineA.StartPosition.X, lineB.EndPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineA.StartPosition.X, lineB.StartPosition.Y);
                    startLine.EndPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.Links.AddRange(lineB.Links);
                    startLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineA.StartPosition.X, lineB.EndPosition.Y);
                    endLine.EndPosition = new Position(lineA.StartPosition.X, lineA.EndPosition.Y);
                    endLine.Links.AddRange(lineA.Links);
                    endLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                }
                else
                {
                    combinedLine.StartPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    combinedLine.EndPosition = new Position(lineA.StartPosition.X, lineA.EndPosition.Y);
                    combinedLine.Links.AddRange(lineA.Links);
                    combinedLine.Links.AddRange(lineB.Links);
                    combinedLine.InputConnectionPoints.AddRange(lineA.InputConnectionPoints);
                    combinedLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    startLine.StartPosition = new Position(lineA.StartPosition.X, lineB.StartPosition.Y);
                    startLine.EndPosition = new Position(lineA.StartPosition.X, lineA.StartPosition.Y);
                    startLine.Links.AddRange(lineB.Links);
                    startLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                    endLine.StartPosition = new Position(lineA.StartPosition.X, lineA.EndPosition.Y);
                    endLine.EndPosition = new Position(lineA.StartPosition.X, lineB.EndPosition.Y);
                    endLine.Links.AddRange(lineB.Links);
                    endLine.InputConnectionPoints.AddRange(lineB.InputConnectionPoints);
                }
            }

            // As in the horizontal case, every piece keeps the move links of both lines so that
            // dragging any piece moves all of them.
            combinedLine.LinksToMoveWith.AddRange(lineA.LinksToMoveWith);
            combinedLine.LinksToMoveWith.AddRange(lineB.LinksToMoveWith);

            startLine.LinksToMoveWith.AddRange(lineA.LinksToMoveWith);
            startLine.LinksToMoveWith.AddRange(lineB.LinksToMoveWith);

            endLine.LinksToMoveWith.AddRange(lineA.LinksToMoveWith);
            endLine.LinksToMoveWith.AddRange(lineB.LinksToMoveWith);
        }

        /// <summary>
        /// Rebuilds lines and junctions from the changed net before raising ConfigurationChanged,
        /// so subscribers always see the new model.
        /// </summary>
        private void OnConfigurationChanged(Net net)
        {
            CreateLinesAndJunctions();
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Forwards the net's value with this object as the sender; lines and junctions are not
        /// rebuilt for value changes.
        /// </summary>
        private void OnValueChanged(Net net, int value)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, value);
            }
        }
    }
}
