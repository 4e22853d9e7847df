/*
 * Delegate that builds a FixedPage from a page size and origin.
 */
using System.Windows.Documents;
using System.Windows;

namespace Elrivia.Plc
{
    public delegate FixedPage CreatePrintablePageDelegate(Size pageSize, Point pageOrigin);
}
