/*
 * Searches every entry of every library group, in group order, for a simple block with a given ID,
 * returning the first match or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elrivia.Plc
{
    public class BlockLibrary
    {
        #region Properties

        public List<BlockLibraryGroup> Groups { get; } = new List<BlockLibraryGroup>();

        #endregion

        #region Public Methods

        public SimpleBlock FindSimpleBlock(int id)
        {
            IEnumerable<BlockLibraryEntry> allEntries = Groups.SelectMany((group) => group.Entries);

            foreach (BlockLibraryEntry entry in allEntries)
            {
                // Entries of other kinds are skipped, since only simple-block entries carry a
                // block with an ID.
                var blockPaletteEntry = entry as SimpleBlockLibraryEntry;

                if (blockPaletteEntry != null)
                {
                    SimpleBlock block = blockPaletteEntry.Block;

                    if (block.Id == id)
                    {
                        return block;
                    }
                }
            }

            // Reached when no simple entry matches, including when Groups is empty.
            return null;
        }

        #endregion

    }
}
