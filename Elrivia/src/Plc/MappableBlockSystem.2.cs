/*
 * Flattens a hierarchical block diagram into leaf blocks and point-to-point nets. The constructor
 * runs Create once. ExtractBlockList walks nested composite blocks, wraps each leaf block and
 * records which points pair up across composite ports, while link-from and link-to blocks are set
 * aside. After the link names pass their check, MatchLinkBlocks adds a synthetic net and point
 * pairs for each link, ExtractNetList gathers every drawn net, and RemoveConnectionPoint splices
 * nets across each paired point. The result is exposed through Blocks and Nets, and
 * IsFullyConnected reports whether every stage succeeded.
 */
namespace Elrivia.Plc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.IO;

    public class MappableBlockSystem
    {
        /// <summary>
        /// Holds leaf blocks only; composite, link-from and link-to blocks never get an entry here.
        /// </summary>
        private readonly Elrivia.Collections.BasicCollection<MappableBlock> blocks= new Elrivia.Collections.BasicCollection<MappableBlock>();
        /// <summary>
        /// Maps a point that a net lists as a sink to the point that drives the net continuing from
        /// it. ExtractBlockList fills it for composite ports and MatchLinkBlocks for link pins;
        /// Create rewrites sinks through it and then splices away every value.
        /// </summary>
        private readonly Dictionary<ConnectionPoint, ConnectionPoint> connectionPointPairs = new Dictionary<ConnectionPoint, ConnectionPoint>();
        /// <summary>
        /// Link blocks found during the walk are kept apart here, checked by name and matched into
        /// nets before any drawn net is read.
        /// </summary>
        private readonly List<BlockInstantiation> linkFromBlocks = new List<BlockInstantiation>();
        private readonly List<BlockInstantiation> linkToBlocks = new List<BlockInstantiation>();
        /// <summary>
        /// Working net list with one entry per link and one per drawn net, merged in place as
        /// paired points are spliced out.
        /// </summary>
        private readonly List<NetListEntry> netList = new List<NetListEntry>();
        private readonly Elrivia.Collections.BasicCollection<MappableNet> nets = new Elrivia.Collections.BasicCollection<MappableNet>();

        internal MappableBlockSystem(BlockDiagramSystem diagramSystem)
        {
            this.BlockDiagramSystem = diagramSystem;
            // Create runs here; when it returns false, Blocks and Nets may hold only part of the
            // system.
            this.IsFullyConnected = this.Create();
        }

        internal BlockDiagramSystem BlockDiagramSystem { get; }
        public bool IsFullyConnected { get; }
        public Elrivia.Collections.IReadCollection<MappableBlock> Blocks { get { return this.blocks;} }
        public Elrivia.Collections.IReadCollection<MappableNet> Nets { get { return this.nets;} }

        /// <summary>
        /// Returns false at the first failure: a link name that does not check out, or a net whose
        /// driver or a sink is not a leaf block point after splicing.
        /// </summary>
        private bool Create()
        {            
           foreach(CompositeBlock subSystem in this.BlockDiagramSystem.Blocks)
           {
                ExtractBlockList(subSystem);
           }

            // Links are checked first so that MatchLinkBlocks only runs when each name has exactly
            // one link-from and at least one link-to.
            if (!CheckLinkBlocksConnected())
            {
                return false;
            }

            MatchLinkBlocks();

            foreach (CompositeBlock subSystem in this.BlockDiagramSystem.Blocks)
            {
                ExtractNetList(subSystem);
            }
            
            // Rewrites every sink that is a key in the pair map to its paired driver point.
            // Example: a net feeding a link-from pin now ends at the link's synthetic driver
            // point, and the link's own net now ends at the link-to pin.
            foreach(var netListEntry in this.netList)
            {
                for(int i =0; i< netListEntry.InputConnectionPoints.Count;i++)
                {
                    if (this.connectionPointPairs.ContainsKey(netListEntry.InputConnectionPoints[i]))
                    {
                        netListEntry.InputConnectionPoints[i] = this.connectionPointPairs[netListEntry.InputConnectionPoints[i]];
                    }
                }
            }

            // Each paired value now both drives a net and appears as a sink, so splicing merges
            // the net it drives into the net that ends at it; chains through nested composites and
            // links collapse one value at a time.
            foreach( var connectionPoint in new List<ConnectionPoint>(this.connectionPointPairs.Values))
            {
                RemoveConnectionPoint(connectionPoint);
            }

            // Indexes every leaf point so nets can be resolved to wrapped points; Add throws if
            // the same point appears twice.
            Dictionary<ConnectionPoint, MappableConnectionPoint> mappableConnectionPoints = new Dictionary<ConnectionPoint, MappableConnectionPoint>();

            foreach(var block in this.blocks)
            {
                foreach(var inputConnectionPoint in block.InputConnectionPoints)
                {
                    mappableConnectionPoints.Add(inputConnectionPoint.ConnectionPoint, inputConnectionPoint);
                }
                foreach (var outputConnectionPoint in block.OutputConnectionPoints)
                {
                    mappableConnectionPoints.Add(outputConnectionPoint.ConnectionPoint, outputConnectionPoint);
                }
            }

            foreach( var netListEntry in this.netList)
            {
                // A net is kept only if its driver and all sinks are leaf points; a leftover
                // composite port or link pin means splicing did not close the path, and the whole
                // system is rejected.
                bool valid = mappableConnectionPoints.ContainsKey(netListEntry.OutputConnectionPoint);
                foreach (var inputConnectionPoint in netListEntry.InputConnectionPoints)
                {
                    if (!mappableConnectionPoints.ContainsKey(inputConnectionPoint))
                    {
                        valid = false;
                        break;
                    }
                }

                if (valid)
                {
                    // The drawn nets merged into this entry are handed on so that later value
                    // updates can reach each of them.
                    var mappableNet = new MappableNet(netListEntry.Nets);
                    this.nets.Add(mappableNet);

                    mappableNet.OutputConnectionPoint = mappableConnectionPoints[netListEntry.OutputConnectionPoint];

                    foreach (var inputConnectionPoint in netListEntry.InputConnectionPoints)
                    {
                        mappableNet.InputConnectionPoints.Add(mappableConnectionPoints[inputConnectionPoint]);
                    }                        
                }
                else
                {
                    return false;
                }
            }            
            return true;   
        }
        /// <summary>
        /// Each link block must be wired on its single pin and carry a non-empty name in its first
        /// property. Every name must appear on exactly one link-from and at least one link-to
        /// block. One link-from may feed any number of link-to blocks.
        /// </summary>
        private bool CheckLinkBlocksConnected()
        {
            foreach (var linkFromBlock in this.linkFromBlocks)
            {
                if (!linkFromBlock.ConnectionPoints[0].IsConnected)
                {
                    return false;
                }
            }

            foreach (var linkToBlock in this.linkToBlocks)
            {
                if (!linkToBlock.ConnectionPoints[0].IsConnected)
                {
                    return false;
                }
            }

            foreach (var linkFromBlock in this.linkFromBlocks)
            {
                string      txName = (linkFromBlock.Properties[0] as StringPropertyInstantiation)?.Value;
                // The count includes this block itself, so a count above one means another
                // link-from shares the name.
                if (txName == "" || this.linkFromBlocks.Count(b => (b.Properties[0] as StringPropertyInstantiation)?.Value == txName) > 1)
                {
                    return false;
                }
                bool foundMatch = false;
                foreach(var linkToBlock in this.linkToBlocks)
                {
                    string blockName = (linkToBlock.Properties[0] as StringPropertyInstantiation)?.Value;
                    if( blockName == txName)
                    {
                        foundMatch= true;
                        break;
                    }
                }
                if (!foundMatch)
                {
                    return false;
                }
            }

            // This reverse pass catches link-to names with no link-from, which the first pass
            // cannot see because it only looks from link-from blocks.
            foreach (var linkToBlock in this.linkToBlocks)
            {
                string blockName = (linkToBlock.Properties[0] as StringPropertyInstantiation)?.Value;
                if (blockName == "")
                {
                    return false;
                }

                bool foundMatch = false;
                foreach (var linkFromBlock in this.linkFromBlocks)
                {
                    string      txName = (linkFromBlock.Properties[0] as StringPropertyInstantiation)?.Value;
                    if (blockName == txName)
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// For each link-from, adds a synthetic net from a new internal connector to one new
        /// internal connector per same-named link-to. It pairs the link-from pin with that driver
        /// and each new sink with its link-to pin. Example: name A with one link-from and two
        /// link-tos gives one net with two sinks and three pairs.
        /// </summary>
        private void MatchLinkBlocks()
        {
            foreach (var linkFromBlock in this.linkFromBlocks)
            {
                string      txName = (linkFromBlock.Properties[0] as StringPropertyInstantiation)?.Value;
                ConnectionPoint fromConnectionPoint = linkFromBlock.ConnectionPoints[0];
                List<ConnectionPoint> toConnectionPoints = new List<ConnectionPoint>();
                foreach(var toBlock in this.linkToBlocks)
                {
                    string blockName = (toBlock.Properties[0] as StringPropertyInstantiation)?.Value;
                    if( blockName == txName)
                    {
                        toConnectionPoints.Add(toBlock.ConnectionPoints[0]);
                    }
                }

                InternalConnector fromCoonector = new InternalConnector(fromConnectionPoint.Connector);
                this.connectionPointPairs.Add(fromConnectionPoint, fromCoonector.ConnectionPoint);

                List<InternalConnector> toInternalConnectors = new List<InternalConnector>();
                foreach(var toCp in toConnectionPoints)
                {
                    InternalConnector toConnector = new InternalConnector(toCp.Connector);
                    toInternalConnectors.Add(toConnector);
                    this.connectionPointPairs.Add(toConnector.ConnectionPoint, toCp);
                }

                NetListEntry netEntry = new NetListEntry();
                netEntry.OutputConnectionPoint = fromCoonector.ConnectionPoint;
                foreach (var toCp in toInternalConnectors)
                {
                    netEntry.InputConnectionPoints.Add(toCp.ConnectionPoint);
                }
                this.netList.Add(netEntry);
            }
        }

        /// <summary>
        /// Removes the net driven by the given point and moves its sinks and drawn nets into every
        /// net that lists the point as a sink. Does nothing if no net is driven by the point. If no
        /// net lists the point as a sink, the net is kept, so the check in Create fails.
        /// </summary>
        private void RemoveConnectionPoint( ConnectionPoint connectionPoint)
        {
            NetListEntry removableNetListEntry = null;
            foreach (var netListEntry in this.netList)
            {
                if (netListEntry.OutputConnectionPoint == connectionPoint)
                {
                    removableNetListEntry = netListEntry;
                    // The break right after Remove stops enumeration before the changed list is
                    // read again.
                    this.netList.Remove(netListEntry);
                    break;
                }                
            }
            if (removableNetListEntry == null)
            {
                return;
            }
            if (!this.netList.Any(e => e.InputConnectionPoints.Contains(connectionPoint)))
            {
                this.netList.Add(removableNetListEntry);
                return;
            }
            foreach (var netListEntry in this.netList)
            {
                if (netListEntry.InputConnectionPoints.Contains(removableNetListEntry.OutputConnectionPoint))
                {
                    netListEntry.InputConnectionPoints.Remove(removableNetListEntry.OutputConnectionPoint);
                    // The removed point is replaced by the removed net's sinks, and its drawn nets
                    // are appended too so value updates still reach them.
                    netListEntry.InputConnectionPoints.AddRange(removableNetListEntry.InputConnectionPoints);
                    netListEntry.Nets.AddRange(removableNetListEntry.Nets);
                }
            }            
        }
        /// <summary>
        /// Walks sub-blocks depth first. For a composite instance, the i-th outer point is paired
        /// with the composite's i-th internal connector, stored with the sink as key and the driver
        /// as value. An Input-direction internal point is fed by the inside and drives out through
        /// the outer point; otherwise the outer point feeds in to the internal one.
        /// </summary>
        private void ExtractBlockList(CompositeBlock compositeBlock)
        {
            foreach (var bi in compositeBlock.SubBlocks)
            {
                if (bi.Block is CompositeBlock)
                {
                    CompositeBlock compositeBlock1 = (CompositeBlock)bi.Block;
                    for(int i=0; i<bi.ConnectionPoints.Count; i++)
                    {
                        ConnectionPoint connectionPoint1 = compositeBlock1.InternalConnectors[i].ConnectionPoint;
                        ConnectionPoint connectionPoint2 = bi.ConnectionPoints[i];
                        if (connectionPoint1.Direction==ConnectionDirection.Input)
                        {
                            this.connectionPointPairs.Add(connectionPoint1, connectionPoint2);
                        }
                        else
                        {
                            this.connectionPointPairs.Add(connectionPoint2, connectionPoint1);
                        }
                    }                    
                    ExtractBlockList(compositeBlock1);
                }
                else
                {
                    if (bi.Block.Type == BlockType.LinkFrom)
                    {
                        this.linkFromBlocks.Add(bi);
                    }
                    else if (bi.Block.Type == BlockType.LinkTo)
                    {
                        this.linkToBlocks.Add(bi);
                    }
                    else
                    {
                        // Points are split by direction in their original order, which
                        // PlcContainerMapping relies on when it pairs them with entry pins by
                        // position.
                        MappableBlock mappableBlock = new MappableBlock(bi);
                        this.blocks.Add(mappableBlock);
                        foreach (var cp in bi.ConnectionPoints)
                        {
                            if (cp.Direction == ConnectionDirection.Input)
                            {
                                mappableBlock.InputConnectionPoints.Add(new MappableConnectionPoint(mappableBlock, cp));
                            }
                            else
                            {
                                mappableBlock.OutputConnectionPoints.Add(new MappableConnectionPoint(mappableBlock, cp));
                            }
                        }
                    }                    
                }     
            }       
        }
        /// <summary>
        /// Nets are read only from composite blocks, at every depth of nesting.
        /// </summary>
        private void ExtractNetList( CompositeBlock compositeBlock)
        {
            foreach(var net in compositeBlock.Nets)
            {
                NetListEntry netListEntry = new NetListEntry();
                netListEntry.Nets.Add(net);
                this.netList.Add(netListEntry);
                netListEntry.OutputConnectionPoint = net.OutputConnectionPoint;                         
                // Sinks are copied into the entry's own list, so the splicing in Create does not
                // alter the drawn net's list.
                foreach( var inputCP in net.InputConnectionPoints)
                {
                    netListEntry.InputConnectionPoints.Add(inputCP);
                }
            }
            foreach (var bi in compositeBlock.SubBlocks)
            {
                if (bi.Block is CompositeBlock)
                {
                    ExtractNetList(bi.Block as CompositeBlock);
                }
            }
        }
        /// <summary>
        /// One net during flattening: a driver point, its sinks, and the drawn nets merged into it.
        /// </summary>
        private class NetListEntry
        {
            public List<Net> Nets { get; } = new List<Net>();
            public ConnectionPoint OutputConnectionPoint { get; set; }
            public List<ConnectionPoint> InputConnectionPoints { get; } = new List<ConnectionPoint>();
        }
    }
}
