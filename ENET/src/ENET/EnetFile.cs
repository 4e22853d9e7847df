/*
 * Loads the FLASH record of an update file with XmlSerializer and derives integer version fields
 * from its APP_Version text. A .upgas file's text comes from the static OpenEthernetFile delegate,
 * and a .upga file is read straight from disk. For any other extension Details stays null. The
 * version parse then fails inside the catch and leaves all version fields at zero.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ENET
{
    public class EnetFile
    {
        public delegate string EthernetFileOpen(string FileName);

        public enum FileRating
        {
            Unknown,
            Older,
            Equal,
            Newer,
            Preferred
        }

        /// <summary>
        /// Starts as Unknown; the file selection code sets it after comparing the file with a
        /// module.
        /// </summary>
        public FileRating fileRating = FileRating.Unknown;
        public readonly string filename;

        public readonly FLASH Details;
        public readonly int APP_Version;
        public readonly int APP_Revision;
        public readonly int SVN;

        /// <summary>
        /// Must be assigned before a .upgas file is constructed. The call is made outside the try,
        /// so a null delegate throws from the constructor.
        /// </summary>
        public static EthernetFileOpen OpenEthernetFile;

        public EnetFile(string file)
        {
            filename = file;

            var settings = new XmlReaderSettings();
            switch (Path.GetExtension(filename))
            {
                case ".upgas":
                    {
                        Details = GetFlashDataFromReader(XmlReader.Create(new StringReader(OpenEthernetFile(filename)), settings));
                    }
                    break;
                case ".upga":
                    {
                        Details = GetFlashDataFromReader(XmlReader.Create(File.OpenRead(file), settings));
                    }
                    break;
            }

            try
            {
                var versions = Details.APP_Version.Split(' ');
                // Any split that does not give exactly three space-separated parts leaves
                // APP_Version, APP_Revision and SVN at zero.
                if (versions.Count() != 3)
                {
                    return;
                }
                // Parsed with the "en" culture so that a dot is the decimal point, then scaled by
                // 100: "1.50 12 345" gives APP_Version 150, APP_Revision 12 and SVN 345.
                APP_Version = (int)(float.Parse(versions[0], NumberStyles.Any, new CultureInfo("en")) * 100);

                APP_Revision = int.Parse(versions[1]);
                SVN = int.Parse(versions[2]);
            }
            catch
            {
                // unable to interpret version number, we already have the file open so must take it and make an informed decision later
            }
        }

        private FLASH GetFlashDataFromReader(XmlReader reader)
        {
            var ser = new XmlSerializer(typeof(FLASH));
            return (FLASH)ser.Deserialize(reader);
        }
    }
}
