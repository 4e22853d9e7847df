/*
 * Connects one output connection point to any number of input connection points, keeping one
 * orthogonal Segment route per input, each starting at the same output. The constructors and
 * AddConnectionPoint overloads check signal direction and then build a Segment. The route is an
 * automatic dogleg or loop, a branch off an existing link, or a set of caller-supplied link
 * lengths. Every segment is subscribed to, so its reshaping is reported as this net's
 * ConfigurationChanged. Shape-changing calls are refused while IsShapeLocked is set, and the lock
 * is copied to every segment. Value and DisplayString hold the signal state and report changes
 * through ValueChanged.
 */
using System;
using System.Collections.Generic;
using Elrivia.Collections;

namespace Elrivia.Plc
{
    public class Net
    {
        private const int MainLinkOffsetY = 4;
        /// <summary>
        /// Length of the short horizontal lead out of or into a connection point in loop and branch
        /// routes; it is used as +4 normally and -4 for a flipped point.
        /// </summary>
        private const int StubLength = 4;

        private int currentValue;
        private bool isShapeLocked;
        private string displayValue = "";

        /// <summary>
        /// Inputs in connection order; each normally has a segment in segments whose
        /// InputConnectionPoint is that point.
        /// </summary>
        private readonly BasicCollection<ConnectionPoint> inputConnections = new BasicCollection<ConnectionPoint>();
        /// <summary>
        /// One Segment per input, each running from OutputConnectionPoint to its input.
        /// </summary>
        private readonly BasicCollection<Segment> segments = new BasicCollection<Segment>();
        
        public delegate void ValueChangedEventHandler(Net net, int value);
        public delegate void ConfigurationChangedEventHandler(Net net);

        public event ValueChangedEventHandler ValueChanged;
        public event ConfigurationChangedEventHandler ConfigurationChanged;

        /// <summary>
        /// Routes the first input automatically. A three-link dogleg is used when the input is at
        /// or right of the output and neither point is flipped, or left of it and both are flipped;
        /// every other combination gets the five-link loop. For example, output at X 10 unflipped
        /// and input at X 30 flipped gives a loop.
        /// </summary>
        public Net(ConnectionPoint outputConnection, ConnectionPoint inputConnection)
        {
            if (inputConnection.Direction != SignalDirection.Input || outputConnection.Direction != SignalDirection.Output)
            {
                throw new ApplicationException("Connection points have the wrong signal direction");
            }

            Segment mainSegment;

            if (inputConnection.Position.X >= outputConnection.Position.X)
            {
                // Net is going in a positive x direction - can use default algorithm
                if (!outputConnection.IsFlipped && !inputConnection.IsFlipped)
                {
                    mainSegment = CreateDoglegSegment(outputConnection, inputConnection);
                }
                else
                {
                    mainSegment = CreateLoopSegment(outputConnection, inputConnection);
                }
            }
            else
            {
                if (outputConnection.IsFlipped && inputConnection.IsFlipped)
                {
                    mainSegment = CreateDoglegSegment(outputConnection, inputConnection);
                }
                else
                {
                    mainSegment = CreateLoopSegment(outputConnection, inputConnection);
                }
            }

            segments.Add(mainSegment);
            // Every segment is wired to OnSegmentChanged, so point moves, MoveLink and Simplify on
            // it surface as the net's ConfigurationChanged.
            mainSegment.ConfigurationChanged += OnSegmentChanged;

            inputConnection.IsConnected = true;
            outputConnection.IsConnected = true;

            OutputConnectionPoint = outputConnection;
            inputConnections.Add(inputConnection);
        }

        /// <summary>
        /// Restores a stored shape: the lengths are laid out from the output starting in
        /// initialOrientation and alternating, and the Segment constructor closes any gap so the
        /// route still ends on the input.
        /// </summary>
        public Net(ConnectionPoint outputConnection, ConnectionPoint inputConnection, Orientation initialOrientation, IEnumerable<int> linkLengths)
        {
            if (inputConnection.Direction != SignalDirection.Input || outputConnection.Direction != SignalDirection.Output)
            {
                throw new ApplicationException("Connection points have the wrong signal direction");
            }

            Segment segment = new Segment(outputConnection, inputConnection, initialOrientation, linkLengths);
            segments.Add(segment);
            segment.ConfigurationChanged += OnSegmentChanged;

            inputConnection.IsConnected = true;
            outputConnection.IsConnected = true;

            OutputConnectionPoint = outputConnection;
            inputConnections.Add(inputConnection);
        }

        public ConnectionPoint OutputConnectionPoint { get; }

        public IReadCollection<ConnectionPoint> InputConnectionPoints => inputConnections;

        public IReadCollection<Segment> Segments => segments;

        public SignalType Type => OutputConnectionPoint.Connector.Type;

        /// <summary>
        /// An equal value is ignored; a different one is stored before ValueChanged is raised with
        /// it.
        /// </summary>
        public int Value
        {
            get { return currentValue; }
            set
            {
                if (value != currentValue)
                {
                    currentValue = value;

                    if (ValueChanged != null)
                    {
                        ValueChanged(this, currentValue);
                    }
                }
            }
        }

        /// <summary>
        /// A changed display text raises ValueChanged with the unchanged numeric value, so one
        /// event reports both kinds of change.
        /// </summary>
        public string DisplayString
        {
            get
            {
                return displayValue;
            }
            set
            {
                if (value != displayValue)
                {
                    displayValue = value;

                    if (ValueChanged != null)
                    {
                        ValueChanged(this, currentValue);
                    }
                }
            }
        }

        /// <summary>
        /// No change check and no event; the flag is copied onto every existing segment, which
        /// makes segment MoveLink and Simplify throw and makes segments keep their shape when
        /// points move.
        /// </summary>
        public bool IsShapeLocked
        {
            get
            {
                return isShapeLocked;
            }

            set
            {
                isShapeLocked = value;

                foreach (Segment segment in segments)
                {
                    segment.IsShapeLocked = value;
                }
            }
        }

        /// <summary>
        /// Routes the new input from OutputConnectionPoint with the same dogleg-or-loop choice as
        /// the first constructor. Both checks run before any state changes, and the event fires
        /// once after everything is updated.
        /// </summary>
        public void AddConnectionPoint(ConnectionPoint inputConnection)
        {
            if (inputConnection.Direction != SignalDirection.Input)
            {
                throw new ApplicationException("Connection point has the wrong signal direction");
            }
            if (isShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }

            Segment segment;

            if (inputConnection.Position.X >= OutputConnectionPoint.Position.X)
            {
                // Net is going in a positive x direction - can use default algorithm
                if (!OutputConnectionPoint.IsFlipped && !inputConnection.IsFlipped)
                {
                    segment = CreateDoglegSegment(OutputConnectionPoint, inputConnection);
                }
                else
                {
                    segment = CreateLoopSegment(OutputConnectionPoint, inputConnection);
                }
            }
            else
            {
                if (OutputConnectionPoint.IsFlipped && inputConnection.IsFlipped)
                {
                    segment = CreateDoglegSegment(OutputConnectionPoint, inputConnection);
                }
                else
                {
                    segment = CreateLoopSegment(OutputConnectionPoint, inputConnection);
                }
            }

            // Subscribing after construction keeps the Simplify call inside the Segment
            // constructor from reaching the net; the single event below reports the addition.
            segment.ConfigurationChanged += OnSegmentChanged;
            segments.Add(segment);
            inputConnections.Add(inputConnection);
            inputConnection.IsConnected = true;

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Branches a new input off an existing route. The link must belong to one of this net's
        /// segments, and position is the coordinate along it where the branch starts: X for a
        /// horizontal link, Y for a vertical one.
        /// </summary>
        public void AddConnectionPoint(ConnectionPoint inputConnection, Segment.Link link, int position)
        {
            if (inputConnection.Direction != SignalDirection.Input)
            {
                throw new ApplicationException("Connection point has the wrong signal direction");
            }
            if (isShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }

            Segment connectingSegment = FindSegmentContainingLink(link);
            if (connectingSegment == null)
            {
                throw new ApplicationException("Link does not belong to net");
            }

            Segment segment = CreateConnectingSegment(connectingSegment, link, position, inputConnection);
            segment.ConfigurationChanged += OnSegmentChanged;
            segments.Add(segment);
            inputConnections.Add(inputConnection);
            inputConnection.IsConnected = true;

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        public void AddConnectionPoint(ConnectionPoint inputConnection, Orientation initialOrientation, IEnumerable<int> linkLengths)
        {
            if (inputConnection.Direction != SignalDirection.Input)
            {
                throw new ApplicationException("Connection point has the wrong signal direction");
            }
            if (isShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }

            // All segments share the net's output, so the first one stands in for it; this needs
            // at least one segment to remain after removals.
            Segment segment = new Segment(segments[0].OutputConnectionPoint, inputConnection, initialOrientation, linkLengths);
            segment.ConfigurationChanged += OnSegmentChanged;
            segments.Add(segment);
            inputConnections.Add(inputConnection);
            inputConnection.IsConnected = true;

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Removes only the first segment ending at this point and leaves the loop right after the
        /// removal. The point is then dropped from the inputs, marked unconnected and the event
        /// raised, whether or not a segment matched.
        /// </summary>
        public void RemoveConnectionPoint(ConnectionPoint inputConnection)
        {
            if (isShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }
            
            foreach (Segment segment in segments)
            {
                if (segment.InputConnectionPoint == inputConnection)
                {
                    segments.Remove(segment);
                    break;
                }
            }

            inputConnections.Remove(inputConnection);
            inputConnection.IsConnected = false;

            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Only clears IsConnected on the output and every input; segments, inputs and
        /// subscriptions stay and no event is raised.
        /// </summary>
        public void Disconnect()
        {
            OutputConnectionPoint.IsConnected = false;

            foreach (ConnectionPoint connectionPoint in inputConnections)
            {
                connectionPoint.IsConnected = false;
            }
        }

        /// <summary>
        /// The owning segment moves the link and raises its own ConfigurationChanged, which reaches
        /// the net through OnSegmentChanged.
        /// </summary>
        public void MoveLink(Segment.Link link, int position)
        {
            if (isShapeLocked)
            {
                throw new ApplicationException("Cannot change shape of net while locked");
            }

            Segment segment = FindSegmentContainingLink(link);
            if (segment == null)
            {
                throw new ApplicationException("Link does not belong to net");
            }

            segment.MoveLink(link, position);
        }

        /// <summary>
        /// Has no lock check of its own; a locked segment throws from its Simplify, and each
        /// unlocked segment raises an event, so the net event can fire once per segment.
        /// </summary>
        public void Simplify()
        {
            foreach (Segment segment in segments)
            {
                segment.Simplify();
            }
        }

        private void OnOutputConnectionValueChanged(ConnectionPoint connectionPoint, int value)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, value);
            }
        }

        /// <summary>
        /// Which segment changed is not passed on.
        /// </summary>
        private void OnSegmentChanged(Segment segment)
        {
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Horizontal, vertical, horizontal, turning at the integer midpoint of X. For output
        /// (10,20) and input (30,40) the midpoint is (20,30) and the lengths are 10, 20, 10. For
        /// (10,0) to (15,0) the lengths are 2, 0, 3, which the Segment constructor's Simplify
        /// merges into one link of 5.
        /// </summary>
        private Segment CreateDoglegSegment(ConnectionPoint outputConnection, ConnectionPoint inputConnection)
        {
            Position intermediatePosition = new Position(
                (outputConnection.Position.X + inputConnection.Position.X) / 2,
                (outputConnection.Position.Y + inputConnection.Position.Y) / 2);

            List<int> linkLengths = new List<int>();

            linkLengths.Add(intermediatePosition.X - outputConnection.Position.X);
            linkLengths.Add(inputConnection.Position.Y - outputConnection.Position.Y);
            linkLengths.Add(inputConnection.Position.X - intermediatePosition.X);

            return new Segment(outputConnection, inputConnection, Orientation.Horizontal, linkLengths);
        }

        /// <summary>
        /// Five links: a stub out of the output, a vertical run to a chosen loop Y, a horizontal
        /// main run, a vertical run to the input's Y and a stub into the input. The horizontal
        /// lengths add up to input X minus output X, and the vertical ones to input Y minus output
        /// Y.
        /// </summary>
        private Segment CreateLoopSegment(ConnectionPoint outputConnection, ConnectionPoint inputConnection)
        {
            int outputStubLength = (outputConnection.IsFlipped ? -StubLength : StubLength);
            int inputStubLength = (inputConnection.IsFlipped ? -StubLength : StubLength);

            // Each internal position is the point's absolute Y minus its relative Y.
            int outputInternalPosition = outputConnection.Position.Y - outputConnection.RelativePosition.Y;
            int inputInternalPosition = inputConnection.Position.Y - inputConnection.RelativePosition.Y;

            int upperExternalPosition;
            int lowerExternalPosition;

            // One candidate loop Y per end: either the point's own Y or its internal position less
            // StubLength, depending on its flip state and on which side of the output the input
            // lies.
            if (outputConnection.Position.X <= inputConnection.Position.X)
            {
                upperExternalPosition = outputConnection.IsFlipped ? outputInternalPosition - StubLength : outputConnection.Position.Y;
                lowerExternalPosition = inputConnection.IsFlipped ? inputInternalPosition - StubLength : inputConnection.Position.Y;
            }
            else
            {
                upperExternalPosition = outputConnection.IsFlipped ? outputConnection.Position.Y : outputInternalPosition - StubLength;
                lowerExternalPosition = inputConnection.IsFlipped ? inputConnection.Position.Y : inputInternalPosition - StubLength;
            }

            int loopPosition;

            // Takes the larger candidate, except when it falls between the opposite point's
            // internal position and its Y. Example: output (10,20) unflipped with relative Y 5,
            // input (30,40) flipped with relative Y 8. The candidates are 20 and 28, and 28 lies
            // outside 15..20, so the loop Y is 28. The lengths are then 4, 8, 20, 12, -4.
            if (upperExternalPosition > lowerExternalPosition)
            {
                if (upperExternalPosition >= inputInternalPosition && upperExternalPosition <= inputConnection.Position.Y)
                {
                    loopPosition = lowerExternalPosition;
                }
                else
                {
                    loopPosition = upperExternalPosition;
                }
            }
            else
            {
                if (lowerExternalPosition >= outputInternalPosition && lowerExternalPosition <= outputConnection.Position.Y)
                {
                    loopPosition = upperExternalPosition;
                }
                else
                {
                    loopPosition = lowerExternalPosition;
                }
            }

            // Subtracting both stubs keeps the horizontal total at the X distance; a -4 input stub
            // makes the main run 4 longer.
            int mainSegmentLength = inputConnection.Position.X - outputConnection.Position.X - outputStubLength - inputStubLength;

            List<int> linkLengths = new List<int>();

            linkLengths.Add(outputStubLength);
            linkLengths.Add(loopPosition - outputConnection.Position.Y);
            linkLengths.Add(mainSegmentLength);
            linkLengths.Add(inputConnection.Position.Y - loopPosition);
            linkLengths.Add(inputStubLength);

            return new Segment(outputConnection, inputConnection, Orientation.Horizontal, linkLengths);
        }

        /// <summary>
        /// Copies the lengths of the links before connectingLink, then adds a shortened copy of
        /// that link ending at connectingPosition, then appends a route from that branch point to
        /// the input. Any gap left at the end is closed by the Segment constructor's AutoComplete.
        /// </summary>
        private Segment CreateConnectingSegment(Segment connectingSegment, Segment.Link connectingLink, int connectingPosition, ConnectionPoint inputConnection)
        {
            List<int> linkLengths = new List<int>();

            foreach (Segment.Link link in connectingSegment.Links)
            {
                if (link == connectingLink)
                {
                    break;
                }

                linkLengths.Add(link.Length);
            }

            // Measured along the link's own axis from its start, so it is negative when the branch
            // lies on the negative side of that start.
            if (connectingLink.Orientation == Orientation.Horizontal)
            {
                linkLengths.Add(connectingPosition - connectingLink.StartPosition.X);
            }
            else
            {
                linkLengths.Add(connectingPosition - connectingLink.StartPosition.Y);
            }

            // The link after a vertical one is horizontal. A flipped input to the right, or an
            // unflipped one to the left, is reached with a stub, a vertical run to the smaller of
            // the current Y and the input's internal position less StubLength, a horizontal run, a
            // vertical run to the input's Y and a closing stub. The other two cases use a dogleg
            // from the branch point.
            if (connectingLink.Orientation == Orientation.Vertical)
            {
                Position currentPosition = new Position(connectingLink.StartPosition.X, connectingPosition);

                if (currentPosition.X <= inputConnection.Position.X)
                {
                    if (inputConnection.IsFlipped)
                    {
                        int inputInternalPosition = inputConnection.Position.Y - inputConnection.RelativePosition.Y - StubLength;
                        inputInternalPosition = Math.Min(inputInternalPosition, currentPosition.Y);

                        linkLengths.Add(StubLength);
                        linkLengths.Add(inputInternalPosition - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - currentPosition.X);
                        linkLengths.Add(inputConnection.Position.Y - inputInternalPosition);
                        linkLengths.Add(-StubLength);
                    }
                    else
                    {
                        Position intermediatePosition = new Position(
                            (currentPosition.X + inputConnection.Position.X) / 2,
                            (currentPosition.Y + inputConnection.Position.Y) / 2);

                        linkLengths.Add(intermediatePosition.X - currentPosition.X);
                        linkLengths.Add(inputConnection.Position.Y - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - intermediatePosition.X);
                    }
                }
                else
                {
                    if (inputConnection.IsFlipped)
                    {
                        Position intermediatePosition = new Position(
                            (currentPosition.X + inputConnection.Position.X) / 2,
                            (currentPosition.Y + inputConnection.Position.Y) / 2);

                        linkLengths.Add(intermediatePosition.X - currentPosition.X);
                        linkLengths.Add(inputConnection.Position.Y - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - intermediatePosition.X);
                    }
                    else
                    {
                        int inputInternalPosition = inputConnection.Position.Y - inputConnection.RelativePosition.Y - StubLength;
                        inputInternalPosition = Math.Min(inputInternalPosition, currentPosition.Y);

                        linkLengths.Add(-StubLength);
                        linkLengths.Add(inputInternalPosition - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - currentPosition.X - StubLength);
                        linkLengths.Add(inputConnection.Position.Y - inputInternalPosition);
                        linkLengths.Add(StubLength);
                    }
                }
            }
            else
            {
                // The link after a horizontal one is vertical. An unflipped input to the right, or
                // a flipped one to the left, needs only a vertical then a horizontal link. The
                // other cases go to the smaller of two values, the current Y less StubLength and
                // the input's internal position less StubLength, then cross horizontally, go to
                // the input's Y and end with a stub.
                Position currentPosition = new Position(connectingPosition, connectingLink.StartPosition.Y);

                if (currentPosition.X <= inputConnection.Position.X)
                {
                    if (inputConnection.IsFlipped)
                    {
                        int inputInternalPosition = inputConnection.Position.Y - inputConnection.RelativePosition.Y - StubLength;
                        inputInternalPosition = Math.Min(inputInternalPosition, currentPosition.Y - StubLength);

                        linkLengths.Add(inputInternalPosition - currentPosition.Y);
                        // The extra StubLength is taken back by the final -StubLength stub, so X
                        // still totals input X minus branch X.
                        linkLengths.Add(inputConnection.Position.X - currentPosition.X + StubLength);
                        linkLengths.Add(inputConnection.Position.Y - inputInternalPosition);
                        linkLengths.Add(-StubLength);
                    }
                    else
                    {
                        linkLengths.Add(inputConnection.Position.Y - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - currentPosition.X);
                    }
                }
                else
                {
                    if (inputConnection.IsFlipped)
                    {
                        linkLengths.Add(inputConnection.Position.Y - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - currentPosition.X);
                    }
                    else
                    {
                        int inputInternalPosition = inputConnection.Position.Y - inputConnection.RelativePosition.Y - StubLength;
                        inputInternalPosition = Math.Min(inputInternalPosition, currentPosition.Y - StubLength);

                        linkLengths.Add(inputInternalPosition - currentPosition.Y);
                        linkLengths.Add(inputConnection.Position.X - currentPosition.X - StubLength);
                        linkLengths.Add(inputConnection.Position.Y - inputInternalPosition);
                        linkLengths.Add(StubLength);
                    }
                }
            }

            // Reusing the existing first orientation makes the copied lengths retrace the existing
            // links in the same directions.
            return new Segment(connectingSegment.OutputConnectionPoint, inputConnection, connectingSegment.Links[0].Orientation, linkLengths);
        }

        /// <summary>
        /// Linear search; null means no segment holds the link, which both callers turn into an
        /// exception.
        /// </summary>
        private Segment FindSegmentContainingLink(Segment.Link link)
        {
            foreach (Segment segment in segments)
            {
                if (segment.Links.Includes(link))
                {
                    return segment;
                }
            }
            return null;
        }
    }
}
