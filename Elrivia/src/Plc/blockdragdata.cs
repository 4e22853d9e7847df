namespace Elrivia.Plc
{
    using System.Windows;

    /// <summary>Block drag data.</summary>
    public class BlockDragData
    {
        /// <summary>Instantiate a new instance of the BlockDragData class.</summary>
        public BlockDragData(BlockLibraryEntry entry, Point grabPosition)
        {
            this.Entry = entry;
            this.GrabPosition = grabPosition;
        }


        /// <summary>Get or set the block library entry.</summary>
        public BlockLibraryEntry Entry { get; set; }

        /// <summary>Get or set the grab position.</summary>
        public Point GrabPosition { get; set; }
    }
}
