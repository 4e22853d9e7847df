namespace Elrivia.Plc
{
	using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

	/// <summary>
	/// Class for objects that hold the details of a block instantiation to be used for serialisation of a block diagram.
	/// </summary>
	[XmlRoot("BlockInstantiation")]
	[Serializable]
	public class StorableBlockInstantiation
	{
		/// <summary>
		/// Create an instance of this class.
		/// </summary>
		public StorableBlockInstantiation()
		{
			// Both lists start empty, so an object built by the XML serializer, or one with no
			// counts or properties, never has them null. XmlElement on a list writes each entry as
			// a repeated sibling element with no wrapper, so three counts give three
			// ConnectionPointCount elements.
			this.ConnectionPointCounts = new List<Int32>();
            this.Properties = new List<StorablePropertyInstantiation>();
		}

        /// <summary>
        /// Identifier of block instantiation.
        /// </summary>
        [XmlAttribute("Id")]
		public Int32 Id { get; set; }

        /// <summary>
        /// Sequence number of block instantiation.
        /// </summary>
        [XmlAttribute("SequenceNumber")]
		public Int32 SequenceNumber { get; set; }

        /// <summary>
        /// Details of the block for this instantiation.
        /// </summary>
        [XmlElement("CompositeBlock")]
		public StorableCompositeBlock CompositeBlock { get; set; }

        /// <summary>
        /// Position on block diagram of instantiation.
        /// </summary>
        [XmlElement("Position")]
		public Position Position { get; set; }

        /// <summary>
        /// Flip state of instantiation.
        /// </summary>
        [XmlAttribute("Flipped")]
		public Boolean Flipped { get; set; }

        /// <summary>
        /// Number of connection points of each type of instantiation.
        /// </summary>
        [XmlElement("ConnectionPointCount")]
        public List<Int32> ConnectionPointCounts { get; set; }

        /// <summary>
        /// Set of property values of instantiation.
        /// </summary>
        [XmlElement("Property")]
        public List<StorablePropertyInstantiation> Properties { get; set; }
    }
}
