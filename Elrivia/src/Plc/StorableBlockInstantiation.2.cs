using System.Collections.Generic;
using System.Xml.Serialization;

namespace Elrivia.Plc
{
    /// <summary>
    /// Serializable XML structure for storing information about the instantiation of an IEC 61131-3 BlockView
    /// </summary>
    [System.Serializable]
    [XmlRoot("BlockInstantiation")]
    public class StorableBlockInstantiation
    {
        /// <summary>
        /// Construct a StorableBlockInstantiation
        /// </summary>
        public StorableBlockInstantiation()
        {
            // The lists start empty instead of null, so a block built in code can be appended to
            // directly. Each int is written as its own ConnectionPointCount element directly under
            // BlockInstantiation, with no wrapper; for example, counts 2 and 1 give two elements
            // in that order.
            ConnectionPointCounts = new List<int>();
            // Each property becomes a repeated Property element in list order, and an empty list
            // writes no Property elements.
            Properties = new List<StorablePropertyInstantiation>();
        }

        /// <summary>
        /// Id of the block
        /// </summary>
        [XmlAttribute("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Source code sequence number of the block
        /// </summary>
        [XmlAttribute("SequenceNumber")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Information about the CompositeBlock
        /// </summary>
        [XmlElement("CompositeBlock")]
        public StorableCompositeBlock CompositeBlock { get; set; }

        /// <summary>
        /// The location of the block on a diagram
        /// </summary>
        [XmlElement("Position")]
        public Position Position { get; set; }

        /// <summary>
        /// Indicates whether the block has been determined to require flipping in order to be displayed in a natural direction
        /// as per the antiparallel convention.
        /// </summary>
        [XmlAttribute("Flipped")]
        public bool Flipped { get; set; }

        /// <summary>
        /// Number of connection points of each type of variable
        /// </summary>
        [XmlElement("ConnectionPointCount")]
        public List<int> ConnectionPointCounts { get; set; }

        /// <summary>
        /// Union of the instantiations of the properties of this block
        /// </summary>
        [XmlElement("Property")]
        public List<StorablePropertyInstantiation> Properties { get; set; }
    }
}
