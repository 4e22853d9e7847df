/*
 * Supported paper sizes: A4 and A3, each portrait or landscape.
 */
namespace Elrivia.Plc
{
    public enum PaperSizes
    {
        A4Portrait,
        A4Landscape,
        A3Portrait,
        A3Landscape
    }
}
