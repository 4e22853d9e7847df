/*
 * Delegate that looks up a SimpleBlock by its integer id.
 */
namespace Elrivia.Plc
{
    public delegate SimpleBlock FindSimpleBlockDelegate(int id);
}
