// Stand-in for the maker's drive-communication library (not available): the PLC members of the
// library's facade class.
namespace DriveSupport
{
    public partial class DriveSupport
    {
        public delegate void UserParamBlockValueChangedEventHandler(PlcContainer sender, PlcContainerFunctionBlock block);
    }
}
