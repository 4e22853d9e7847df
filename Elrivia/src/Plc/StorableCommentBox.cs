namespace Elrivia.Plc
{
	using System;
    using System.Xml.Serialization;

	/// <summary>
	/// Class of objects that hold the details of a comment box to be used for serialisation of a block diagram.
	/// </summary>
	[XmlRoot("CommentBox")]
	[Serializable]
	public class StorableCommentBox
	{
		/// <summary>
		/// Width of comment box.
		/// </summary>
		[XmlAttribute("Width")]
		public Int32 Width { get; set; }

        /// <summary>
        /// Height of comment box.
        /// </summary>
        [XmlAttribute("Height")]
		public Int32 Height { get; set; }

        /// <summary>
        /// Position on block diagram of comment box.
        /// </summary>
        [XmlElement("Position")]
		public Position Position { get; set; }

        /// <summary>
        /// Text of comment box.
        /// </summary>
        [XmlElement("Text")]
		public String Text { get; set; }

		/// <summary>
		/// Visibility of border around comment box.
		/// </summary>
		[XmlAttribute("BorderVisible")]
		public Boolean BorderVisible { get; set; }
    }
}
