// Stand-in for the maker's drive-communication library (not available): the PLC members of a
// drive: its PLC definition and the PLC program container built for it.
using System.Linq;

namespace DriveSupport
{
    public partial class Drive
    {
        private PlcContainer plcProgram;

        public PlcContainer plcContainer
        {
            get { return plcProgram ?? (plcProgram = new PlcContainer(GetSupportedPlcDefinitions())); }
        }

        /// <summary>The PLC definition of the newest firmware of the drive type, null when it has no PLC.</summary>
        public plcDescription GetSupportedPlcDefinitions()
        {
            return PlcDefinitionFile.Descriptions?.OrderBy(description => description.firmwareVersion).LastOrDefault();
        }

        /// <summary>The drive type has a PLC when the stand-in's PLC data file defines one.</summary>
        public bool SupportsPlc => GetSupportedPlcDefinitions() != null;

        /// <summary>
        /// Serial number (11 characters, as the PLC data file dialog asks for), PLC firmware version
        /// and type of the online drive at the address.
        /// </summary>
        public bool B0GTSLNRFDE(int address, out string serialNumber, out int firmwareVersion, out string driveType)
        {
            var device = DriveSupport?.DeviceAt(address);
            serialNumber = device == null ? "" : device.DriveType + address.ToString().PadLeft(11 - device.DriveType.Length, '0');
            firmwareVersion = (int)(GetSupportedPlcDefinitions()?.firmwareVersion ?? 0);
            driveType = device?.DriveType ?? "";
            return device != null;
        }

        /// <summary>Reads the PLC definition again (texts follow the language) and gives it to the container.</summary>
        public void ReloadDriveSupportFileForPLC()
        {
            PlcDefinitionFile.Reload();
            plcContainer.currentPlcDef = GetSupportedPlcDefinitions();
        }
    }
}
