/*
 * Two parallel tool lists; only Tools has a None member.
 */
namespace Elrivia.OptiToolsStudio
{
    public enum Tools
    {
        Parameter,
        Monitor,
        Scope,
        Plc,
        None
    }

    public enum ViewMode
    {
        Parameter,
        Monitor,
        Scope,
        PLC
    }
}
