using System.Xml.Serialization;

namespace Elrivia.Plc
{
    /// <summary>
    /// Serializable XML structure to store information about a CommentBox
    /// </summary>
    [System.Serializable]
    [XmlRoot("CommentBox")]
    public class StorableCommentBox
    {
        /// <summary>
        /// The horizontal size of the CommentBox
        /// </summary>
        [XmlAttribute("Width")]
        public int Width { get; set; }

        /// <summary>
        /// The vertical size of the CommentBox
        /// </summary>
        [XmlAttribute("Height")]
        public int Height { get; set; }

        /// <summary>
        /// The location of the CommentBox
        /// </summary>
        [XmlElement("Position")]
        public Position Position { get; set; }

        /// <summary>
        /// The comment text
        /// </summary>
        [XmlElement("Text")]
        public string Text { get; set; }

        /// <summary>
        /// Indicates whether the border of the CommentBox is currently visible
        /// </summary>
        [XmlAttribute("BorderVisible")]
        public bool BorderVisible { get; set; }
    }
}
