/*
 * Holds what is known about one device. Defaults are set at construction, and parsed data from the
 * device's configuration XML is copied in through the moduleData and EiPData setters. The
 * moduleData setter turns a firmware string like "V1.50 R012 S0345" into Version 150, Revision 12
 * and SVN 345, and reads HardwareVersion as decimal. VersionString formats these values back for
 * display. The file selection code compares HardwareVersion, Fieldbus_Name, Version and SVN
 * against each update file.
 */
using System.Globalization;
using System.Linq;

namespace ENET  // ReSharper disable once CheckNamespace
{
    /// <summary>
    /// Information we have on the connected ENET device.
    /// </summary>
    public class EnetModuleInfo
    {
        public EnetModuleInfo(bool discovered, string ip = null)
        {
            Discovered = discovered;
            ProtocolVersion = 0;
            SerialNumberConnectedDevice = null;
            ProductCode = EthernetStrings.UnknownParameter;
            ManufacturerCode = EthernetStrings.UnknownParameter;
            Version = 0;
            Revision = 0;
            SerialNumber = EthernetStrings.UnknownParameter;
            MacAddress = null;
            BuildData = null;
            IpAddress = ip;
            Fieldbus_Name = null;
            Fieldbus_Version = 0;
            Fieldbus_Revision = 0;
            // The default used until moduleData is set. File selection compares it with the file's
            // HW_Version read as hex.
            HardwareVersion = 1041;
            SVN = 0;
            UpdateAvailble = false;
            OnLocalSubnet = true;

            WebPagePort = 80;
        }

        public int WebPagePort { get; }

        public bool Discovered { get; }
        public int ProtocolVersion { get; set; }
        public string SerialNumberConnectedDevice { get; set; }
        public string ProductCode { get; set; }
        public string ManufacturerCode { get; set; }
        public int Version { get; set; }
        public int Revision { get; set; }
        public string SerialNumber { get; set; }
        public byte[] MacAddress { get; set; }
        public string BuildData { get; set; }
        public string IpAddress { get; set; }
        public string Fieldbus_Name { get; set; }

        public string VersionString
        {
            get
            {
                // With SVN 0 the S part is left out: Version 150 and Revision 12 give "V1.50
                // R012", and SVN 345 adds " S0345".
                if (SVN == 0)
                {
                    return $"V{Version / 100f,3:f2} R{Revision,3:d3}";
                }

                return $"V{Version / 100f,3:f2} R{Revision,3:d3} S{SVN,4:d4}";
            }
        }

        public int Fieldbus_Version { get; set; }
        public int Fieldbus_Revision { get; set; }
        public int HardwareVersion { get; set; }
        public int SVN { get; set; }
        public bool UpdateAvailble { get; set; }
        public bool OnLocalSubnet { get; set; }

        private SystemConfigurationModule _moduleData;

        public SystemConfigurationModule moduleData
        {
            get => _moduleData;
            set
            {
                _moduleData = value;
                // Each of the three parts has its first character dropped before parsing. With any
                // other part count the version fields keep their old values, but HardwareVersion
                // is still parsed.
                var values = _moduleData.FirmwareVersion.Split(' ');
                if (values.Count() == 3)
                {
                    Version = (int)(float.Parse(values[0].Remove(0, 1), CultureInfo.InvariantCulture) * 100);
                    Revision = int.Parse(values[1].Remove(0, 1));
                    SVN = int.Parse(values[2].Remove(0, 1));
                }
                HardwareVersion = int.Parse(_moduleData.HardwareVersion);
            }
        }

        private SystemConfigurationEIP _EiPData;

        public SystemConfigurationEIP EiPData
        {
            get => _EiPData;
            set
            {
                _EiPData = value;
                // The name is set before the version is checked, so it stays set even when the
                // version text is not two dot-separated parts; "2.3" gives Fieldbus_Version 2 and
                // Fieldbus_Revision 3.
                Fieldbus_Name = EthernetStrings.FieldBusEthernetIp;
                var values = _EiPData.Version.Split('.');
                if (values.Count() != 2) return;
                Fieldbus_Version = int.Parse(values[0]);
                Fieldbus_Revision = int.Parse(values[1]);
            }
        }
    }
}
