using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivia.Plc
{
    public class MappableBlockSystem
    {
        private readonly Elrivia.Collections.BasicCollection<MappableBlock> blocks = new Elrivia.Collections.BasicCollection<MappableBlock>();
        private readonly Dictionary<ConnectionPoint, ConnectionPoint> connectionPointPairs = new Dictionary<ConnectionPoint, ConnectionPoint>();
        private readonly List<BlockInstantiation> linkFromBlocks = new List<BlockInstantiation>();
        private readonly List<BlockInstantiation> linkToBlocks = new List<BlockInstantiation>();
        private readonly List<NetListEntry> netList = new List<NetListEntry>();
        private readonly Elrivia.Collections.BasicCollection<MappableNet> nets = new Elrivia.Collections.BasicCollection<MappableNet>();

        internal MappableBlockSystem(BlockDiagramSystem diagramSystem)
        {
            BlockDiagramSystem = diagramSystem;
            // IsFullyConnected is fixed here and never recomputed. Blocks is filled even when it
            // is false.
            IsFullyConnected = Create();
        }

        internal BlockDiagramSystem BlockDiagramSystem { get; }

        public bool IsFullyConnected { get; }

        public Elrivia.Collections.IReadCollection<MappableBlock> Blocks
        {
            get { return blocks; }
        }

        public Elrivia.Collections.IReadCollection<MappableNet> Nets
        {
            get { return nets; }
        }

        private bool Create()
        {
            // Blocks must be collected first. The link checks and MatchLinkBlocks read
            // linkFromBlocks and linkToBlocks, and composite boundary pairs enter
            // connectionPointPairs here.
            foreach (CompositeBlock block in BlockDiagramSystem.Blocks)
                ExtractBlockList(block);

            //If any of the "LinkFrom" of "LinkTo" blocks is not connected to anything then
            //this is not finalized diagram and it cannot be mapped until all of the "LinkFrom" and "LinkTo" blocks are connected
            if (!CheckLinkBlocksConnected())
                return false;

            //Match "LinkFrom" and "LinkTo" blocks by their unique Ids
            //Any of the connection points of "LinkFrom" and "LinkTo" blocks is not a valid 
            //connection point for network as they are not real network connection points
            //We have Match all the "LinkFrom" and "LinkTo" connection points so we can add
            //the net netList that is build from this class
            MatchLinkBlocks();

            //"LinkFrom" and "LinkTo" blocks are virtual blocks so we have to handle them
            //the same way we handle constant blocks, we need to remove all the connection 
            //point entries which are connected to them and do a little magic with netlist
            foreach (CompositeBlock block in BlockDiagramSystem.Blocks)
                ExtractNetList(block);

            //In net list we have Matched "LinkFrom" and "LinkTo" internal connection points and those
            //two needs to be translated to "LinkFrom" and "LinkTo" external blocks connection points
            foreach (NetListEntry netListEntry in netList)
            {
                // The keys of connectionPointPairs are points that a net lists as an input but
                // that no mappable block owns. These are nested composite connectors, LinkFrom
                // pins and the synthetic link points. Each one is swapped for its partner so
                // RemoveConnectionPoint can follow the chain. This runs once over every entry,
                // including the link entries from MatchLinkBlocks, before any entry is spliced
                // out.
                for (int i = 0; i < netListEntry.InputConnectionPoints.Count; i++)
                {
                    if (connectionPointPairs.ContainsKey(netListEntry.InputConnectionPoints[i]))
                        netListEntry.InputConnectionPoints[i] = connectionPointPairs[netListEntry.InputConnectionPoints[i]];
                }
            }

            //Now internal "LinkFrom" and "LinkTo" connection points are not needed anymore
            //We have to clean then from net list
            foreach (ConnectionPoint cp in new List<ConnectionPoint>(connectionPointPairs.Values))
                RemoveConnectionPoint(cp);

            //Now we have a list of connection points evaluated to mappable connection points with their parent block representation
            Dictionary<ConnectionPoint, MappableConnectionPoint> connectionPointsOwner = new Dictionary<ConnectionPoint, MappableConnectionPoint>();
            // Each pin must belong to one mappable block. Dictionary.Add throws ArgumentException
            // if a connection point is met twice.
            foreach (MappableBlock mappableBlock in blocks)
            {
                foreach (var connectionPoint in mappableBlock.InputConnectionPoints)
                    connectionPointsOwner.Add(connectionPoint.ConnectionPoint, connectionPoint);
                foreach (var connectionPoint in mappableBlock.OutputConnectionPoints)
                    connectionPointsOwner.Add(connectionPoint.ConnectionPoint, connectionPoint);
            }

            //Now create a net list
            foreach (NetListEntry netListEntry in netList)
            {
                // An entry becomes a net only if its driving point and all its inputs are pins of
                // mappable blocks. An entry with no inputs needs only its output. The first entry
                // with any other point makes Create return false. Nets built from entries before
                // it remain in nets.
                bool shouldAdd = connectionPointsOwner.ContainsKey(netListEntry.OutputConnectionPoint);

                foreach (ConnectionPoint connectionPoint in netListEntry.InputConnectionPoints)
                {
                    if (!connectionPointsOwner.ContainsKey(connectionPoint))
                    {
                        shouldAdd = false;
                        break;
                    }
                }

                if (shouldAdd)
                {
                    //Create and add mappable net
                    MappableNet mappableNet = new MappableNet(netListEntry.Nets);
                    nets.Add(mappableNet);

                    //Add output connection point
                    mappableNet.OutputConnectionPoint = connectionPointsOwner[netListEntry.OutputConnectionPoint];

                    //Add input connection points
                    foreach (ConnectionPoint connectionPoint in netListEntry.InputConnectionPoints)
                        mappableNet.InputConnectionPoints.Add(connectionPointsOwner[connectionPoint]);
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only pin 0 of each link block is checked. An empty Id fails. Both directions are
        /// checked: every LinkFrom Id needs some LinkTo and every LinkTo Id needs some LinkFrom.
        /// Several LinkTo blocks may share one LinkFrom's Id, but no two LinkFrom blocks may.
        /// </summary>
        private bool CheckLinkBlocksConnected()
        {
            //If any of the "LinkFrom" of "LinkTo" blocks is not connected to anything then 
            //this is not finalized diagram and it cannot be mapped until all of the "LinkFrom" and "LinkTo" blocks are connected
            foreach (BlockInstantiation bi in linkFromBlocks)
            {
                if (!bi.ConnectionPoints[0].IsConnected)
                    return false;
            }
            foreach (BlockInstantiation bi in linkToBlocks)
            {
                if (!bi.ConnectionPoints[0].IsConnected)
                    return false;
            }

            //If any of "LinkFrom" Id doesn't have a corresponding "LinkTo" Id then 
            //this is not finalized diagram and it cannot be mapped until all of the "LinkFrom" and "LinkTo" blocks are connected
            foreach (BlockInstantiation bi1 in linkFromBlocks)
            {
                string id1 = (bi1.Properties[0] as StringPropertyInstantiation)?.Value;
                if (id1 == "" || linkFromBlocks.Count(b => (b.Properties[0] as StringPropertyInstantiation)?.Value == id1) > 1)
                    return false;

                bool found = false;
                foreach (BlockInstantiation bi2 in linkToBlocks)
                {
                    string id2 = (bi2.Properties[0] as StringPropertyInstantiation)?.Value;
                    if (id2 == id1)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }
            //If any of "LinkTo" Id doesn't have a corresponding "LinkFrom" Id then 
            //this is not finalized diagram and it cannot be mapped until all of the "LinkFrom" and "LinkTo" blocks are connected
            foreach (BlockInstantiation bi1 in linkToBlocks)
            {
                string id1 = (bi1.Properties[0] as StringPropertyInstantiation)?.Value;
                if (id1 == "")
                    return false;

                bool found = false;
                foreach (BlockInstantiation bi2 in linkFromBlocks)
                {
                    string id2 = (bi2.Properties[0] as StringPropertyInstantiation)?.Value;
                    if (id1 == id2)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one synthetic entry per LinkFrom. Its output stands for the LinkFrom pin, and its
        /// inputs stand for the pin of every LinkTo with the same Id, so one LinkFrom fans out to
        /// all matching LinkTo blocks. Pairs run from the LinkFrom pin to the synthetic output, and
        /// from each synthetic input to its LinkTo pin.
        /// </summary>
        private void MatchLinkBlocks()
        {
            foreach (BlockInstantiation bi in linkFromBlocks)
            {
                string id = (bi.Properties[0] as StringPropertyInstantiation)?.Value;
                ConnectionPoint cp = bi.ConnectionPoints[0];
                List<ConnectionPoint> links = new List<ConnectionPoint>();

                foreach (BlockInstantiation bi2 in linkToBlocks)
                {
                    string id2 = (bi2.Properties[0] as StringPropertyInstantiation)?.Value;
                    if (id2 == id)
                        links.Add(bi2.ConnectionPoints[0]);
                }

                InternalConnector cfrom = new InternalConnector(cp.Connector);
                connectionPointPairs.Add(cp, cfrom.ConnectionPoint);

                List<InternalConnector> cto = new List<InternalConnector>();
                foreach (ConnectionPoint cp2 in links)
                {
                    // A new InternalConnector per LinkTo keeps the keys unique even when two
                    // LinkFrom blocks share an Id. A repeated key would make Dictionary.Add throw.
                    InternalConnector ct = new InternalConnector(cp2.Connector);
                    cto.Add(ct);
                    connectionPointPairs.Add(ct.ConnectionPoint, cp2);
                }
                NetListEntry nle = new NetListEntry()
                {
                    OutputConnectionPoint = cfrom.ConnectionPoint
                };

                foreach (InternalConnector ic in cto)
                    nle.InputConnectionPoints.Add(ic.ConnectionPoint);
                netList.Add(nle);
            }
        }

        /// <summary>
        /// Splices out the entry whose output is connectionPoint. Every entry that lists that point
        /// as an input drops it, takes over the spliced entry's inputs, and adds its drawn wires.
        /// The surviving entry keeps its own output, so the chain collapses toward the real driving
        /// pin. If no entry is driven by the point, nothing changes. If no entry lists the point as
        /// an input, the entry is kept, so the check in Create fails.
        /// </summary>
        private void RemoveConnectionPoint(ConnectionPoint connectionPoint)
        {
            NetListEntry nethListEntryToRemove = null;
            foreach (NetListEntry nle in netList)
            {
                if (nle.OutputConnectionPoint == connectionPoint)
                {
                    nethListEntryToRemove = nle;
                    netList.Remove(nle);
                    // The break is required. netList was just modified, so letting the foreach
                    // continue would throw InvalidOperationException.
                    break;
                }
            }

            if (nethListEntryToRemove == null)
                return;
            if (!netList.Any(nle => nle.InputConnectionPoints.Contains(connectionPoint)))
            {
                netList.Add(nethListEntryToRemove);
                return;
            }

            foreach (NetListEntry nle in netList)
            {
                if (nle.InputConnectionPoints.Contains(nethListEntryToRemove.OutputConnectionPoint))
                {
                    nle.InputConnectionPoints.Remove(nethListEntryToRemove.OutputConnectionPoint);
                    nle.InputConnectionPoints.AddRange(nethListEntryToRemove.InputConnectionPoints);
                    nle.Nets.AddRange(nethListEntryToRemove.Nets);
                }
            }
        }

        private void ExtractBlockList(CompositeBlock compositeBlock)
        {
            foreach (BlockInstantiation bi in compositeBlock.SubBlocks)
            {
                CompositeBlock nestedCompositeBlock = bi.Block as CompositeBlock;
                if (nestedCompositeBlock != null)
                {
                    // Pairs by position, so the nested block's InternalConnectors must follow the
                    // same order as the instance's ConnectionPoints and have at least as many
                    // entries. The key side depends on cp1.Direction. A point reached twice makes
                    // Add throw.
                    for (int i = 0; i < bi.ConnectionPoints.Count; i++)
                    {
                        InternalConnector ic = nestedCompositeBlock.InternalConnectors[i];
                        ConnectionPoint cp1 = ic.ConnectionPoint;
                        ConnectionPoint cp2 = bi.ConnectionPoints[i];
                        if (cp1.Direction == SignalDirection.Input)
                            connectionPointPairs.Add(cp1, cp2);
                        else
                            connectionPointPairs.Add(cp2, cp1);
                    }

                    // Recurses depth first, so blocks at every nesting level are flattened into
                    // one list.
                    ExtractBlockList(nestedCompositeBlock);
                }
                else
                {
                    //LinkFrom and LinkTo blocks are virtual blocks only used for graphic representation layout
                    if (bi.Block.Type == BlockType.LinkFrom)
                    {
                        linkFromBlocks.Add(bi);
                    }
                    else if (bi.Block.Type == BlockType.LinkTo)
                    {
                        linkToBlocks.Add(bi);
                    }
                    else
                    {
                        MappableBlock mappableBlock = new MappableBlock(bi);
                        blocks.Add(mappableBlock);

                        // Pins are split by direction with their order kept. PlcContainerMapping
                        // pairs these lists by index with the controller entry's pins.
                        foreach (ConnectionPoint cp in bi.ConnectionPoints)
                        {
                            if (cp.Direction == SignalDirection.Input)
                                mappableBlock.InputConnectionPoints.Add(new MappableConnectionPoint(mappableBlock, cp));
                            else
                                mappableBlock.OutputConnectionPoints.Add(new MappableConnectionPoint(mappableBlock, cp));
                        }
                    }
                }
            }
        }

        private void ExtractNetList(CompositeBlock compositeBlock)
        {
            // Produces one entry per drawn net at every nesting level. A composite's own nets come
            // before those of its nested blocks.
            foreach (Net net in compositeBlock.Nets)
            {
                NetListEntry netListEntry = new NetListEntry();
                netListEntry.Nets.Add(net);
                netList.Add(netListEntry);
                netListEntry.OutputConnectionPoint = net.OutputConnectionPoint;
                foreach (ConnectionPoint cp in net.InputConnectionPoints)
                    netListEntry.InputConnectionPoints.Add(cp);
            }

            foreach (BlockInstantiation bi in compositeBlock.SubBlocks)
            {
                CompositeBlock nestedCompositeBlock = bi.Block as CompositeBlock;
                if (nestedCompositeBlock != null)
                    ExtractNetList(nestedCompositeBlock);
            }
        }

        /// <summary>
        /// Holds one driving point and any number of inputs. Nets gathers every drawn wire merged
        /// into the entry, so a live value reaches all of them.
        /// </summary>
        private class NetListEntry
        {
            public ConnectionPoint OutputConnectionPoint { get; set; }
            public List<Net> Nets { get; } = new List<Net>();
            public List<ConnectionPoint> InputConnectionPoints { get; } = new List<ConnectionPoint>();
        }
    }
}
