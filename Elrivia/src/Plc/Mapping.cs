/*
 * Wraps PLC block instances, their connection points and groups of nets in nodes that can be
 * linked into a graph. A MappableBlock holds its BlockInstantiation and two lists of
 * MappableConnectionPoint, each pointing back to its owning block. A MappableNet holds its nets, a
 * list of input points and one settable output point. The lists start empty and are filled through
 * the internal members.
 */
using System;
using System.Collections.Generic;

namespace Elrivia.Plc
{
    public class MappableConnectionPoint
    {
        internal MappableConnectionPoint(MappableBlock block, ConnectionPoint connectionPoint)
        {
            this.ConnectionPoint = connectionPoint;
            this.Block = block;
        }

        internal ConnectionPoint ConnectionPoint { get; }

        internal MappableBlock Block { get; }
    }

    public class MappableBlock
    {
        internal List<MappableConnectionPoint> InputConnectionPoints { get; } = new List<MappableConnectionPoint>();

        internal List<MappableConnectionPoint> OutputConnectionPoints { get; } = new List<MappableConnectionPoint>();

        internal MappableBlock(BlockInstantiation block)
        {
            this.Block = block;
        }
        
        internal BlockInstantiation Block { get; }

        /// <summary>
        /// Read through the wrapped instantiation's Block on each access rather than stored here.
        /// </summary>
        public BlockType Type { get { return this.Block.Block.Type; } }
    }

    public class MappableNet
    {
        internal List<MappableConnectionPoint> InputConnectionPoints { get; } = new List<MappableConnectionPoint>();

        internal MappableNet(IEnumerable<Net> nets)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not reach this net.
            this.nets = new List<Net>(nets);
        }

        private readonly List<Net> nets;

        internal IEnumerable<Net> Nets
        {
            get
            {
                return this.nets;
            }
        }

        internal MappableConnectionPoint OutputConnectionPoint { get; set; }
    }
}
