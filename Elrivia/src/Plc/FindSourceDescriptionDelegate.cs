/*
 * Delegate returning description text for a signal's direction, type and source.
 */
namespace Elrivia.Plc
{
    public delegate string FindSourceDescriptionDelegate(
        SignalDirection direction,
        SignalType type,
        string source);
}
