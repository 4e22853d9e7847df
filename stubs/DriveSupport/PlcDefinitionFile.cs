// Stand-in for the maker's drive-communication library (not available): reads the PLC definition
// of the one simulated drive type from SimulatedDrivePlc.xml beside the stand-in.
using System.IO;
using System.Xml.Serialization;

namespace DriveSupport
{
    internal static class PlcDefinitionFile
    {
        private static plcDescription[] descriptions;

        internal static string FilePath
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(PlcDefinitionFile).Assembly.Location);
                return Path.Combine(folder, "SimulatedDrivePlc.xml");
            }
        }

        /// <summary>The PLC definitions of the simulated drive type, one per firmware version.</summary>
        internal static plcDescription[] Descriptions
        {
            get { return descriptions ?? (descriptions = Load()); }
        }

        internal static void Reload()
        {
            descriptions = Load();
        }

        private static plcDescription[] Load()
        {
            using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                var serializer = new XmlSerializer(typeof(plcDescriptionList));
                return ((plcDescriptionList)serializer.Deserialize(stream)).description;
            }
        }
    }
}
