/*
 * Models a block built from other blocks. It holds sub-block instantiations, one internal
 * connector for each external connector, the nets that wire output connection points to input
 * connection points, and comment boxes placed on a sheet of a chosen paper size. Callers check a
 * wiring with CanConnect and make it with Connect; both rely on FindNetUsingConnectionPoint,
 * ConnectionPointValid and the output-block rule in ConnectingMultipleOutputBlocks. Collection
 * events keep everything consistent: adding an external connector creates its internal twin, and
 * removing a connector, sub-block or connection point tears down any net that used it. Sequence
 * shuffle requests from sub-blocks are passed upward through this block's own
 * RequestSequenceShuffle event.
 */
using System;
using System.Collections.Generic;
using Elrivia.Collections;

namespace Elrivia.Plc
{
    public class CompositeBlock : Block
    {
        /// <summary>
        /// Carries the instantiation that raised the request and its sequence number;
        /// OnRequestSequenceShuffle forwards both unchanged.
        /// </summary>
        public delegate void RequestSequenceShuffleEventHandler(BlockInstantiation block, int sequenceNumber);
        public delegate void PaperChangedEventHandler(CompositeBlock block);

        private const int FunctionBlockMinHeight = 16;
        private const int FunctionBlockTitleHeight = 4;
        private const int FunctionBlockConnectionSpacing = 5;

        private PaperSizes paperSize;
        private readonly BasicCollection<CommentBox> commentBoxes = new BasicCollection<CommentBox>();
        private readonly BasicCollection<InternalConnector> internalConnectors = new BasicCollection<InternalConnector>();
        private readonly BasicCollection<Net> nets = new BasicCollection<Net>();
        /// <summary>
        /// SubBlocks exposes this list read-write, so outside code adds and removes instantiations
        /// directly and the Added/Removed handlers do the bookkeeping; internal connectors and nets
        /// are exposed read-only and change only through connector events and Connect/Disconnect.
        /// </summary>
        private readonly BasicCollection<BlockInstantiation> subBlocks = new BasicCollection<BlockInstantiation>();

        public event RequestSequenceShuffleEventHandler RequestSequenceShuffle;
        public event PaperChangedEventHandler PaperChanged;

        /// <summary>
        /// Passes 0 and BlockType.Composite to the base, and the description starts out equal to
        /// the name.
        /// </summary>
        public CompositeBlock(string name)
            : base(name, 0, BlockType.Composite)
        {
            Description = name;

            // These subscriptions tie the collections together. Without them, an added external
            // connector would get no internal connector, and removed connectors or blocks would
            // leave nets pointing at them.
            Connectors.Added += OnConnectorAdded;
            Connectors.Removed += OnConnectorRemoved;
            SubBlocks.Added += OnSubBlockAdded;
            SubBlocks.Removed += OnSubBlockRemoved;
        }

        public PaperSizes PaperSize
        {
            get => paperSize;
            set
            {
                // PaperChanged fires only on a real change; assigning the current size does
                // nothing.
                if (value != paperSize)
                {
                    paperSize = value;

                    if (PaperChanged != null)
                    {
                        PaperChanged(this);
                    }
                }
            }
        }

        public IReadWriteCollection<BlockInstantiation> SubBlocks => subBlocks;
        
        public IReadCollection<InternalConnector> InternalConnectors => internalConnectors;

        public IReadCollection<Net> Nets => nets;

		public IReadWriteCollection<CommentBox> CommentBoxes => commentBoxes;

	    public int MaxSequenceNumber { get; set; }


	    /// <summary>
	    /// Checks in order that the two points face the right way, that both belong to this block
	    /// (an internal connector's point or a sub-block's point), that the input is free, that the
	    /// connector signal types match, and that joining the output's existing net would not put
	    /// two Output-type blocks on one net.
	    /// </summary>
	    public bool CanConnect(ConnectionPoint outputConnection, ConnectionPoint inputConnection)
        {
            // confirm directions are correct
            if (inputConnection.Direction != SignalDirection.Input || outputConnection.Direction != SignalDirection.Output)
            {
                return false;
            }

            // confirm both connection points are existing
            if (!ConnectionPointValid(inputConnection) || !ConnectionPointValid(outputConnection))
            {
                return false;
            }

            // input side must not already be in a net
            if (FindNetUsingConnectionPoint(inputConnection) != null)
            {
                return false;
            }

            // signal types must be compatible
            if (outputConnection.Connector.Type != inputConnection.Connector.Type)
            {
                return false;
            }

            // Output connections can only be connected to a outputs once.
            Net net = FindNetUsingConnectionPoint(outputConnection);
            // Applies only when the output already drives a net. If that net already feeds a point
            // on an Output block, a second Output block's input is refused. A brand-new net
            // carries a single input, so it needs no such check.
            if (net != null && ConnectingMultipleOutputBlocks(inputConnection, net))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the same checks as the point-to-point overload, but against an existing net. The
        /// net must be one of this block's nets, and the input's type is compared with the net's
        /// own Type.
        /// </summary>
        public bool CanConnect(Net net, ConnectionPoint inputConnection)
        {
            // confirm directions are correct
            if (inputConnection.Direction != SignalDirection.Input)
            {
                return false;
            }

            // confirm connection point is existing
            if (!ConnectionPointValid(inputConnection))
            {
                return false;
            }

            // confirm net exists
            if (!nets.Includes(net))
            {
                return false;
            }

            // input side must not already be in a net
            if (FindNetUsingConnectionPoint(inputConnection) != null)
            {
                return false;
            }

            // signal types must be compatible
            if (net.Type != inputConnection.Type)
            {
                return false;
            }

            // net output connections can only be connected to a outputs once.
            if (ConnectingMultipleOutputBlocks(inputConnection, net))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws CannotConnectException when CanConnect refuses. Otherwise it starts a net from
        /// this output and input, or appends the input to the net the output already drives, and
        /// returns that net.
        /// </summary>
        public Net Connect(ConnectionPoint outputConnection, ConnectionPoint inputConnection)
        {
            if (!CanConnect(outputConnection, inputConnection))
            {
                throw new CannotConnectException();
            }

            Net net = FindNetUsingConnectionPoint(outputConnection);
            // FindNetUsingConnectionPoint returns the first net using the output, so a found net
            // is the one that grows.
            if (net == null)
            {
                net = new Net(outputConnection, inputConnection);
                nets.Add(net);
            }
            else
            {
                // all other instances of this connection point on the net
                net.AddConnectionPoint(inputConnection);
            }

            return net;
        }

        /// <summary>
        /// Works like the two-argument Connect, but passes the initial orientation and link lengths
        /// on to Net. When appending to an existing net, it also marks the input as connected.
        /// </summary>
        public Net Connect(ConnectionPoint outputConnection, ConnectionPoint inputConnection, Orientation initialOrientation, IEnumerable<int> linkLengths)
        {
            if (!CanConnect(outputConnection, inputConnection))
            {
                throw new CannotConnectException();
            }

            Net net = FindNetUsingConnectionPoint(outputConnection);

            if (net == null)
            {
                net = new Net(outputConnection, inputConnection, initialOrientation, linkLengths);

                nets.Add(net);
            }
            else
            {
                // all other instances of this connection point on the net
                net.AddConnectionPoint(inputConnection, initialOrientation, linkLengths);
                // Setting IsConnected raises the point's ConnectionStateChanged event and clears
                // its intentionally-unconnected mark.
                inputConnection.IsConnected = true;
            }

            return net;
        }

        /// <summary>
        /// Attaches an input to an existing net at the given position on one of its links, after
        /// the net-based CanConnect checks pass.
        /// </summary>
        public void Connect(ConnectionPoint inputConnection, Net net, Segment.Link link, int position)
        {
            if (!CanConnect(net, inputConnection))
            {
                throw new CannotConnectException();
            }

            net.AddConnectionPoint(inputConnection, link, position);
        }
        
        /// <summary>
        /// Only an input can be removed on its own. When the net has at most one input, removing it
        /// would leave the output driving nothing, so the whole net is disconnected and dropped
        /// instead.
        /// </summary>
        public void Disconnect(Net net, ConnectionPoint inputConnection)
        {
            if (inputConnection.Direction != SignalDirection.Input)
            {
                throw new ApplicationException("Connections have the wrong directions");
            }

            if (net.InputConnectionPoints.Count <= 1)
            {
                net.Disconnect();

                nets.Remove(net);
                return;
            }

			net.RemoveConnectionPoint(inputConnection);
		}

        /// <summary>
        /// Throws NetInvalidException for a net this block does not hold; otherwise disconnects the
        /// net and removes it from the list.
        /// </summary>
        public void Disconnect(Net net)
        {
            if (!nets.Includes(net))
            {
                throw new NetInvalidException();
            }
            
            net.Disconnect();

            nets.Remove(net);
        }
        
        /// <summary>
        /// Returns the sub-blocks lying wholly inside the rectangle, edges included. For example, a
        /// block at x 10 with width 8 fits when minX is at most 10 and maxX is at least 18.
        /// </summary>
        public List<BlockInstantiation> FindBlocksWithinRectangle (int minX, int minY, int maxX, int maxY)
        {
            List<BlockInstantiation> blocks = new List<BlockInstantiation>();

            foreach (BlockInstantiation block in subBlocks)
            {
                if (block.Position.X >= minX && (block.Position.X + block.Width) <= maxX &&
                    block.Position.Y >= minY && (block.Position.Y + block.Height) <= maxY)
                {
                    blocks.Add(block);
                }
            }

            return blocks;
        }
        
        /// <summary>
        /// Uses the same whole-containment test as for blocks, with each internal connector's width
        /// and height.
        /// </summary>
        public List<InternalConnector> FindInternalConnectorsWithinRectangle (int minX, int minY, int maxX, int maxY)
        {
            List<InternalConnector> connectors = new List<InternalConnector>();
            
            foreach (InternalConnector connector in internalConnectors)
            {
                if (connector.Position.X >= minX && (connector.Position.X + connector.Width) <= maxX &&
                    connector.Position.Y >= minY && (connector.Position.Y + connector.Height) <= maxY)
                {
                    connectors.Add(connector);
                }
            }

            return connectors;
        }
        
        /// <summary>
        /// A net counts as inside only if its output point and every input point fall within the
        /// inclusive bounds; only the points are tested. The local list shadows the field, so the
        /// loop reads this.nets.
        /// </summary>
        public List<Net> FindNetsWithinRectangle (int minX, int minY, int maxX, int maxY)
        {
            List<Net> nets = new List<Net>();
            
            foreach (Net net in this.nets)
            {
                // test outputs
                if (net.OutputConnectionPoint.Position.X >= minX && net.OutputConnectionPoint.Position.X <= maxX &&
                    net.OutputConnectionPoint.Position.Y >= minY && net.OutputConnectionPoint.Position.Y <= maxY)
                {
                    // test inputs
                    bool allIncluded = true;
                    foreach (ConnectionPoint input in net.InputConnectionPoints)
                    {
                        if (input.Position.X < minX || input.Position.X > maxX ||
                            input.Position.Y < minY || input.Position.Y > maxY)
                        {
                            allIncluded = false;
                            break;
                        }
                    }
                    
                    if (allIncluded)
                    {
                        nets.Add(net);
                    }
                }
            }
            
            return nets;
        }
        
        /// <summary>
        /// Uses the same whole-containment test for comment boxes; the local list again shadows the
        /// field.
        /// </summary>
        public List<CommentBox> FindCommentBoxesWithinRectangle(int minX, int minY, int maxX, int maxY)
        {
            List<CommentBox> commentBoxes = new List<CommentBox>();

            foreach (CommentBox commentBox in this.commentBoxes)
            {
                if (commentBox.Position.X >= minX && (commentBox.Position.X + commentBox.Width) <= maxX &&
                    commentBox.Position.Y >= minY && (commentBox.Position.Y + commentBox.Height) <= maxY)
                {
                    commentBoxes.Add(commentBox);
                }
            }

            return commentBoxes;
        }
        
        /// <summary>
        /// Watches the instantiation's connection points so that removing one drops its net. For a
        /// composite definition the handler is removed before it is added, so several
        /// instantiations of one definition leave a single subscription on it. A simple block is
        /// instead subscribed per instantiation.
        /// </summary>
        private void OnSubBlockAdded(BlockInstantiation block)
        {
            block.ConnectionPoints.Removed += OnConnectionPointRemoved;

            if (block.Block is CompositeBlock)
            {
                (block.Block as CompositeBlock).RequestSequenceShuffle -= OnRequestSequenceShuffle;
                (block.Block as CompositeBlock).RequestSequenceShuffle += OnRequestSequenceShuffle;
            }
            else if (block.Block is SimpleBlock)
            {
                block.RequestSequenceShuffle += OnRequestSequenceShuffle;
            }
        }

        private void OnSubBlockRemoved(BlockInstantiation block)
        {
            // disconnect any connections currently using this connection point
            foreach (ConnectionPoint connectionPoint in block.ConnectionPoints)
            {
                Net net = FindNetUsingConnectionPoint(connectionPoint);
                if (net != null)
                {
                    if (connectionPoint.Direction == SignalDirection.Input)
                    {
                        Disconnect(net, connectionPoint);
                    }
                    else
                    {
                        Disconnect(net);
                    }
                }
            }

            block.ConnectionPoints.Removed -= OnConnectionPointRemoved;

            // A composite definition's subscription is shared by all its instantiations, so it is
            // removed only when no other instantiation in this block uses the same definition.
            if (block.Block is CompositeBlock)
            {
                bool shared = false;
                foreach (BlockInstantiation other in subBlocks)
                {
                    if (other != block && other.Block == block.Block)
                    {
                        shared = true;
                        break;
                    }
                }

                if (!shared)
                {
                    (block.Block as CompositeBlock).RequestSequenceShuffle -= OnRequestSequenceShuffle;
                }
            }
            else if (block.Block is SimpleBlock)
            {
                block.RequestSequenceShuffle -= OnRequestSequenceShuffle;
            }
        }

        /// <summary>
        /// Each external connector gets a mirrored InternalConnector, so wiring inside the block
        /// can reach it.
        /// </summary>
        private void OnConnectorAdded(Connector connector)
        {
            // create corresponding internal connector
            InternalConnector c = new InternalConnector(connector);

            internalConnectors.Add(c);
        }

        private void OnConnectorRemoved(Connector connector)
        {
            // find internal connector corresponding to the external one
            InternalConnector internalConnector = null;
            // Finds the mirror by reference to its external connector and throws if none exists.
            // It then clears any net that uses the mirror's point before removing the mirror.
            foreach (InternalConnector c in internalConnectors)
            {
                if (c.ExternalConnector == connector)
                {
                    internalConnector = c;
                    break;
                }
            }

            if (internalConnector == null)
            {
                throw new ApplicationException("Cannot find internal connector");
            }

            // find net for this connection point if any and erase it
            Net net = FindNetUsingConnectionPoint(internalConnector.ConnectionPoint);
            if (net != null)
            {
                // The internal connector's direction is the reverse of the external one, so Input
                // here means the mirror's point takes part in the net as an input.
                if (internalConnector.Direction == SignalDirection.Input)
                {
                    Disconnect(net, internalConnector.ConnectionPoint);
                }
                else
                {
                    Disconnect(net);
                }
            }

            // remove the internal connector
            internalConnectors.Remove(internalConnector);
        }

        /// <summary>
        /// Applies the same teardown to a point removed from a sub-block's connection points.
        /// </summary>
        private void OnConnectionPointRemoved(ConnectionPoint connection)
        {
            // find net for this connection point if any and erase it
            Net net = FindNetUsingConnectionPoint(connection);

            if (net != null)
            {
                if (connection.Direction == SignalDirection.Input)
                {
                    Disconnect(net, connection);
                }
                else
                {
                    Disconnect(net);
                }
            }

        }

        /// <summary>
        /// Searches all nets in order and returns the first whose output is the point or whose
        /// inputs include it, or null when none does.
        /// </summary>
        private Net FindNetUsingConnectionPoint(ConnectionPoint connection)
        {
            foreach (Net net in nets)
            {
                if (net.OutputConnectionPoint == connection)
                {
                    return net;
                }

                if (net.InputConnectionPoints.Includes(connection))
                {
                    return net;
                }
            }

            // connection point is not part of a net
            return null;
        }

        /// <summary>
        /// A point is valid only if it belongs to one of this block's internal connectors or
        /// sub-block instantiations.
        /// </summary>
        private bool ConnectionPointValid(ConnectionPoint connection)
        {
            foreach (InternalConnector connector in internalConnectors)
            {
                if (connector.ConnectionPoint == connection)
                {
                    return true;
                }
            }

            foreach (BlockInstantiation block in subBlocks)
            {
                if (block.ConnectionPoints.Includes(connection))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the new input, and some input already on the net, both sit on
        /// sub-blocks whose definition type is Output.
        /// </summary>
        private bool ConnectingMultipleOutputBlocks(ConnectionPoint inputConnection, Net net)
        {
            if (!IsConnectionOnOutputBlock(inputConnection))
            {
                return false;
            }

            foreach (ConnectionPoint connectionPoint in net.InputConnectionPoints)
            {
                if (IsConnectionOnOutputBlock(connectionPoint))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsConnectionOnOutputBlock(ConnectionPoint connection)
        {
            // Only sub-blocks are searched, so internal connector points never count as being on
            // an Output block.
            foreach (BlockInstantiation block in subBlocks)
            {
                if (block.ConnectionPoints.Includes(connection) && block.Block.Type == BlockType.Output)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Passes a nested request on unchanged; with no subscriber the request is dropped.
        /// </summary>
        private void OnRequestSequenceShuffle(BlockInstantiation block, int sequenceNumber)
        {
            if(RequestSequenceShuffle != null)
            {
                RequestSequenceShuffle(block,sequenceNumber);
            }
        }
    }
}
