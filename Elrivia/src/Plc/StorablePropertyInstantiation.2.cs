using System.Xml.Serialization;

namespace Elrivia.Plc
{
    /// <summary>
    /// Serializable XML structure for storing information about the instantiation of an IEC 61131-3 PropertyView
    /// </summary>
    [System.Serializable]
    [XmlRoot("PropertyInstantiation")]
    public class StorablePropertyInstantiation
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Value of the property
        /// </summary>
        [XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Indicates whether the properties should be displayed in hexadecimal
        /// </summary>
        [XmlAttribute("Hexformat")]
        public bool HexFormat { get; set; }
    }
}
