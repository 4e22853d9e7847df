/*
 * Kinds of PLC diagram; Main is the default value.
 */
namespace Elrivia.Plc
{
    public enum DiagramType
    {
        Main,
        Sheet,
        CompositeBlock
    }
}
