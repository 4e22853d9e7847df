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

        /// <summary>Reads the PLC definition again (texts follow the language) and gives it to the container.</summary>
        public void ReloadDriveSupportFileForPLC()
        {
            PlcDefinitionFile.Reload();
            plcContainer.currentPlcDef = GetSupportedPlcDefinitions();
        }
    }
}
