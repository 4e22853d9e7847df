namespace Elrivia.Plc
{
    /// <summary>
    /// Represents an entry in the events/state block library.
    /// </summary>
    public class BlockLibraryEntry
    {
        #region Construction

        /// <summary>
        /// Creates a new block library entry.
        /// </summary> 
        public BlockLibraryEntry()
        {
        }

        #endregion
    }
    /// <summary>
    /// Represents an entry in the events/state block library which represents a simple block.
    /// </summary>
    public class SimpleBlockLibraryEntry : BlockLibraryEntry
    {
        /// <summary>
        /// Wraps a SimpleBlock so that BlockLibrary.FindSimpleBlock can find it by Id.
        /// </summary>
        public SimpleBlockLibraryEntry(SimpleBlock block)
        {
            Block = block;
        }

        public SimpleBlock Block { get; }
    }

    /// <summary>
    /// Holds a composite block that serves as a template for new ones.
    /// </summary>
    public class CompositeBlockLibraryEntry : BlockLibraryEntry
    {

        public CompositeBlockLibraryEntry(CompositeBlock templateBlock)
        {
            TemplateBlock = templateBlock;
        }

        public CompositeBlock TemplateBlock { get; }

        /// <summary>
        /// Only the template's Name is passed to the new CompositeBlock. Each call returns a
        /// separate instance.
        /// </summary>
        public CompositeBlock CreateBlock()
        {
            return new CompositeBlock(TemplateBlock.Name);
        }
    }

    /// <summary>
    /// Represents an entry in the events/state block library which represents an internal connector.
    /// </summary>
    public class InternalConnectorLibraryEntry : BlockLibraryEntry
    {
        /// <summary>
        /// Entry for an internal connector. The constructor takes direction first, then signal
        /// type.
        /// </summary>
        public InternalConnectorLibraryEntry(SignalDirection direction, SignalType type)
        {
            Type = type;
            Direction = direction;
        }
        public SignalDirection Direction { get;  }

        public SignalType Type { get;  }
    }  
}
