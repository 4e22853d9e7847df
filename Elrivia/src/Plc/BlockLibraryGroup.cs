using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Elrivia.Plc
{
    /// <summary>
    /// Named palette group with an icon. Entries keep their list order, which FindSimpleBlock
    /// follows.
    /// </summary>
    public class BlockLibraryGroup
    {
        /// <summary>
        /// Initialises a new library group.
        /// </summary>
        /// <param name="name">The name of the group.</param>
        /// <param name="icon">The icon to associate with the group.</param>
        public BlockLibraryGroup(string name, BitmapImage icon)
        {
            Name = name;
            Icon = icon;
        }

        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the icon of the group.
        /// </summary>
        public BitmapImage Icon { get; set; }

        /// <summary>
        /// Gets the collection of block palette group entries.
        /// </summary>
        public List<BlockLibraryEntry> Entries { get; } = new List<BlockLibraryEntry>();
    }
}
