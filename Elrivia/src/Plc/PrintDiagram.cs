using System.Windows;
using System.Windows.Documents;

namespace Elrivia.Plc
{
    /// <summary>
    /// creates a printable page of the given size and origin
    /// </summary>
    public delegate FixedPage CreatePrintablePageDelegate(Size pageSize, Point pageOrigin);


    /// <summary>
    /// orientation of a printed page
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Inside Elrivia.Plc, this name takes precedence over System.Windows.Controls.Orientation
        /// even where that namespace is imported. Code outside this namespace that imports both
        /// must qualify the name.
        /// </summary>
        Horizontal,
        Vertical
    }


    /// <summary>
    /// supported paper sizes
    /// </summary>
    public enum PaperSizes
    {
        /// <summary>
        /// Each value fixes both the sheet size and its orientation.
        /// </summary>
        A4Portrait,
        A4Landscape,
        A3Portrait,
        A3Landscape
    }
}
