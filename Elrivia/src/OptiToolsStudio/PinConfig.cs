/*
 * Names whether a PIN is being entered, changed or created.
 */
namespace Elrivia.OptiToolsStudio
{
    public enum PinConfig
    {
        Entering,
        Changing,
        Creating
    }
}
