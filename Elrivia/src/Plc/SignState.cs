/*
 * Two states, Signed and Unsigned; Signed is the default value.
 */
namespace Elrivia.Plc
{
    public enum SignState
    {
        Signed,
        Unsigned
    }
}
