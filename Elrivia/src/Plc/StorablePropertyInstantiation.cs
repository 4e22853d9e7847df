namespace Elrivia.Plc
{
	using System;
    using System.Xml.Serialization;

	/// <summary>
	/// Class for objects that hold the details of a property instantiation to be used for serialisation of a block diagram.
	/// </summary>
	[XmlRoot("PropertyInstantiation")]
	[Serializable]
	public class StorablePropertyInstantiation
	{
		/// <summary>
		/// Name of property.
		/// </summary>
		[XmlAttribute("Name")]
		public String Name { get; set; }

        /// <summary>
        /// Value of property.
        /// </summary>
        [XmlAttribute("Value")]
		public String Value { get; set; }

		/// <summary>
		/// Format of parameter value.
		/// </summary>
		[XmlAttribute("Hexformat")]
		public Boolean HexFormat { get; set; }
    }
}
