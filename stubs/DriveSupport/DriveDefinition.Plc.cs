// Stand-in for the maker's drive-communication library (not available): the PLC definitions of a
// drive type.
namespace DriveSupport
{
    public partial class DriveDefinition
    {
        /// <summary>One PLC definition per firmware version; null for a drive type without PLC.</summary>
        public plcDescription[] plcDescriptions
        {
            get { return PlcDefinitionFile.Descriptions; }
        }
    }
}
