/*
 * Holds one orthogonal route from an output connection point to an input connection point as
 * signed link lengths that alternate between horizontal and vertical. Link coordinates are derived
 * by CalculatePositionsAndOrientations, which walks the lengths from startPosition with a given
 * first orientation. Any change to the lengths or the first orientation must therefore be followed
 * by that call. The constructor lays out the given lengths, AutoComplete closes any gap to the
 * input, and Simplify drops zero-length links. The segment then follows Moved events of both
 * points and raises ConfigurationChanged after each reshaping.
 */
using System;
using System.Collections.Generic;
using Elrivia.Collections;

namespace Elrivia.Plc
{
    public class Segment
    {
        private Position endPosition;
        /// <summary>
        /// Origin of the layout; updated when the output point moves.
        /// </summary>
        private Position startPosition;

        /// <summary>
        /// Positive lengths run toward larger X or Y; neighbouring links have different
        /// orientations, so a zero-length link's neighbours are parallel.
        /// </summary>
        private readonly List<Link> links = new List<Link>();

        /// <summary>
        /// One straight piece of the route; its positions and orientation are set by the owning
        /// segment.
        /// </summary>
        public class Link
        {
            public Link(int length)
            {
                Length = length;
                Orientation = Orientation.Horizontal;
                StartPosition = new Position();
                EndPosition = new Position();
            }

            public Link(int length, Orientation orientation)
            {
                Length = length;
                Orientation = orientation;
                StartPosition = new Position();
                EndPosition = new Position();
            }

            public Link(Link link)
            {
                Length = link.Length;
                Orientation = link.Orientation;
                StartPosition = link.StartPosition;
                EndPosition = link.EndPosition;
            }

            public int Length { get; set; }

            public Orientation Orientation { get; set; }

            public Position StartPosition { get; set; }

            public Position EndPosition { get; set; }
        }

        public delegate void ConfigurationChangedEventHandler(Segment segment);

        public event ConfigurationChangedEventHandler ConfigurationChanged;

        public Segment(ConnectionPoint outputConnection, ConnectionPoint inputConnection, Orientation initialOrientation, IEnumerable<int> linkLengths)
        {
            if (inputConnection.Direction != SignalDirection.Input || outputConnection.Direction != SignalDirection.Output)
            {
                throw new ApplicationException("Connection points have the wrong signal direction");
            }

            OutputConnectionPoint = outputConnection;
            InputConnectionPoint = inputConnection;
            startPosition = new Position(outputConnection.Position);
            endPosition = new Position(inputConnection.Position);

            foreach (int linkLength in linkLengths)
            {
                links.Add(new Link(linkLength));
            }

            // Laying out first gives the last link's end; AutoComplete appends a pair from there
            // to the input, and Simplify strips zero lengths, such as a pair added when the
            // lengths already reach the input.
            CalculatePositionsAndOrientations(initialOrientation);
            AutoComplete();
            Simplify();

            inputConnection.Moved += OnInputConnectionPointMoved;
            outputConnection.Moved += OnOutputConnectionPointMoved;
        }

        public IReadCollection<Link> Links => new BasicCollection<Link>(links);

        public ConnectionPoint InputConnectionPoint { get; }

        public ConnectionPoint OutputConnectionPoint { get; }

        /// <summary>
        /// Checked by MoveLink and Simplify; the Moved handlers keep the shape instead of rerouting
        /// while it is set.
        /// </summary>
        public bool IsShapeLocked { get; set; }

        public bool Contains(Link link)
        {
            return links.Contains(link);
        }

        /// <summary>
        /// Moves a link sideways to position (Y for a horizontal link, X for a vertical one) and
        /// adjusts its neighbours so the rest stays put. Example: a vertical link at X 20 between
        /// horizontal links of 10 and 10, moved to 25, gives movement 5 and neighbours of 15 and 5.
        /// At an end of the route a new link is added there instead.
        /// </summary>
        public void MoveLink(Link movingLink, int position)
        {
            if (IsShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }

            int movingLinkIndex = links.IndexOf(movingLink);
            if (movingLinkIndex == -1)
            {
                throw new ApplicationException("Link is not part of the segment");
            }

            int movingLinkPosition = (movingLink.Orientation == Orientation.Horizontal ? movingLink.StartPosition.Y : movingLink.StartPosition.X);
            int movment = position - movingLinkPosition;
            Orientation initialOrientation = links[0].Orientation;

            // A lone link gets a leading link of +movement and a trailing one of -movement; the
            // new first link is perpendicular, so the first orientation flips.
            if (links.Count == 1)
            {
                links.Insert(0, new Link(movment));      // Add link to start of segment
                initialOrientation = (initialOrientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal);
                links.Add(new Link(-movment));           // Add link to end of segment
            }
            else if (movingLinkIndex == 0)
            {
                links.Insert(0, new Link(movment));      // Add link to start of segment
                initialOrientation = (initialOrientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal);
                // After the insert the moved link sits at index 1, so index + 2 is the link after
                // it.
                links[movingLinkIndex + 2].Length -= movment;
            }
            else if (movingLinkIndex == links.Count - 1)
            {
                links.Add(new Link(-movment));           // Add link to end of segment
                links[movingLinkIndex - 1].Length += movment;
            }
            else
            {
                links[movingLinkIndex - 1].Length += movment;
                links[movingLinkIndex + 1].Length -= movment;
            }

            CalculatePositionsAndOrientations(initialOrientation);

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Repeatedly takes the last zero-length link. At the start it is dropped and the first
        /// orientation flips; at the end it is dropped. In the middle it is removed with the next
        /// link, whose length is added to the previous one. Example: 2, 0, 3, 0, 0 becomes 2, 0, 3,
        /// then 5. A merge that sums to zero is caught on the next pass. An empty list returns
        /// without an event.
        /// </summary>
        public void Simplify()
        {
            if (IsShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }


            if (links.Count == 0)
            {
                return;
            }

            Orientation initialOrientation = links[0].Orientation;

            while (true)
            {
                int zeroLink = -1;
                for (int i = 0; i < links.Count; ++i)
                {
                    if (links[i].Length == 0)
                    {
                        zeroLink = i;
                    }
                }

                if (zeroLink == -1)
                {
                    break;
                }

                if (zeroLink == 0)
                {
                    links.RemoveAt(0);
                    initialOrientation = (initialOrientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal);
                }
                else if (zeroLink == links.Count - 1)
                {
                    links.RemoveAt(links.Count - 1);
                }
                else
                {
                    links[zeroLink - 1].Length += links[zeroLink + 1].Length;
                    links.RemoveRange(zeroLink, 2);
                }
            }

            CalculatePositionsAndOrientations(initialOrientation);

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Appends two links from the end of the last link, or from startPosition when there are
        /// none, to endPosition. It continues the alternation: after a horizontal link it adds
        /// vertical then horizontal, otherwise horizontal then vertical. Positions are set here
        /// directly. Either added link may have length zero.
        /// </summary>
        private void AutoComplete()
        {
            Position currentPosition;
            Orientation currentOrentation;

	        if (links.Count == 0)
	        {
                currentPosition = startPosition;
		        // Treating an empty list as ending vertically makes the first added link
		        // horizontal.
		        currentOrentation = Orientation.Vertical;
	        }
	        else
	        {
		        Link lastLink = links[links.Count - 1];
		        currentPosition = lastLink.EndPosition;
		        currentOrentation = lastLink.Orientation;
	        }

	        int dX = endPosition.X - currentPosition.X;
	        int dY = endPosition.Y - currentPosition.Y;

	        if (currentOrentation == Orientation.Horizontal)
	        {
                Link linkY = new Link(dY);
                linkY.Orientation = Orientation.Vertical;
                linkY.StartPosition = new Position(currentPosition);
                linkY.EndPosition = new Position(currentPosition.X, endPosition.Y);
                links.Add(linkY);

                Link linkX = new Link(dX);
                linkX.Orientation = Orientation.Horizontal;
                linkX.StartPosition = new Position(currentPosition.X, endPosition.Y);
                linkX.EndPosition = new Position(endPosition);
                links.Add(linkX);
	        }
	        else
	        {
                Link linkX = new Link(dX);
                linkX.Orientation = Orientation.Horizontal;
                linkX.StartPosition = new Position(currentPosition);
                linkX.EndPosition = new Position(endPosition.X, currentPosition.Y);
                links.Add(linkX);

                Link linkY = new Link(dY);
                linkY.Orientation = Orientation.Vertical;
                linkY.StartPosition = new Position(endPosition.X, currentPosition.Y);
                linkY.EndPosition = new Position(endPosition);
                links.Add(linkY);
            }
        }

        /// <summary>
        /// Unlocked, the last two links are replaced by a new closing pair; removing two keeps the
        /// alternation, so the new pair has the old orientations. With fewer than two links the
        /// route is rebuilt as a dogleg. Locked, only endPosition is recorded and the links keep
        /// their shape.
        /// </summary>
        private void OnInputConnectionPointMoved(ConnectionPoint connectionPoint, Position position)
        {
            if (IsShapeLocked)
            {
                endPosition = new Position(position);
            }
            else
            {
                endPosition = new Position(position);

                if (links.Count >= 2)
                {
                    links.RemoveRange(links.Count - 2, 2);

                    AutoComplete();
                }
                else
                {
                    CreateDogleg();
                }
            }

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Unlocked with two or more links, the first two lengths absorb the move so later links
        /// keep their coordinates. Example: first link horizontal 10, output moved 3 in X and 2 in
        /// Y. The first link becomes 7 and the second becomes 2 shorter, and both still end where
        /// they did. Locked, the same lengths are laid out from the new start, shifting the whole
        /// route.
        /// </summary>
        private void OnOutputConnectionPointMoved(ConnectionPoint connectionPoint, Position position)
        {
            if (IsShapeLocked)
            {
                if (links.Count > 0)
                {
                    startPosition = new Position(position);
                    CalculatePositionsAndOrientations(links[0].Orientation);
                }
            }
            else
            {
                if (links.Count < 2)
                {
                    startPosition = new Position(position);
                    CreateDogleg();
                }
                else
                {
                    if (links[0].Orientation == Orientation.Horizontal)
                    {
                        links[0].Length -= position.X - startPosition.X;
                        links[1].Length -= position.Y - startPosition.Y;
                    }
                    else
                    {
                        links[0].Length -= position.Y - startPosition.Y;
                        links[1].Length -= position.X - startPosition.X;
                    }

                    startPosition = new Position(position);
                    CalculatePositionsAndOrientations(links[0].Orientation);
                }
            }

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Replaces every link with horizontal, vertical, horizontal, turning at the integer
        /// midpoint of the two X values.
        /// </summary>
        private void CreateDogleg()
        {
            int intermediatePosition = (startPosition.X + endPosition.X)/2;

            links.Clear();

            links.Add(new Link(intermediatePosition - startPosition.X));
            links.Add(new Link(endPosition.Y - startPosition.Y));
            links.Add(new Link(endPosition.X - intermediatePosition));

            CalculatePositionsAndOrientations(Orientation.Horizontal);
        }

        /// <summary>
        /// Sets orientation and both positions of every link from the lengths alone, so each link
        /// starts where the previous one ended.
        /// </summary>
        private void CalculatePositionsAndOrientations(Orientation initialOrientation)
        {
            Position position = new Position(startPosition);
            Orientation orientation = initialOrientation;

            foreach (Link link in links)
            {
                link.Orientation = orientation;
                link.StartPosition = new Position(position);

                if (orientation == Orientation.Horizontal)
                {
                    position.X += link.Length;
                    orientation = Orientation.Vertical;
                }
                else
                {
                    position.Y += link.Length;
                    orientation = Orientation.Horizontal;
                }

                link.EndPosition = new Position(position);
            }
        }
    }
}
