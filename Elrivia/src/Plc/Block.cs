using Elrivia.Collections;
using Elrivia.Geometry;

namespace Elrivia.Plc
{
    /// <summary>
    /// Implements a block in the block diagram editor tool.
    /// </summary>
    public abstract class Block
    {
        /// <summary>
        /// Delegate called when the block name changes.
        /// </summary>
        /// <param name="block">The block whose name changed.</param>
        /// <param name="name">The new name of the block.</param>
        public delegate void NameChangedEventHandler(Block block, string name);
        
        /// <summary>
        /// Event raised when the block name changes.
        /// </summary>
        public event NameChangedEventHandler NameChanged;

        /// <summary>
        /// Delegate called when the block description changes.
        /// </summary>
        /// <param name="block">The block whose description changed.</param>
        /// <param name="description">The new description of the block.</param>
        public delegate void DescriptionChangedEventHandler(Block block, string description);

        /// <summary>
        /// Event raised when the block description changes.
        /// </summary>
        public event DescriptionChangedEventHandler DescriptionChanged;

        private string description;
        private string name;

        private readonly BasicCollection<Connector> connectors = new BasicCollection<Connector>();
        private readonly BasicCollection<Property> properties = new BasicCollection<Property>();

        /// <summary>
        /// Instantiates a new block with the specified name, unique ID, and block type.
        /// </summary>
        /// <param name="name">The name of the block.</param>
        /// <param name="id">The unique ID of the block.</param>
        /// <param name="type">The type of the block.</param>
        public Block(string name, int id, BlockType type)
        {
            this.name = name;
            // ID and Type are fixed at construction. Type selects the layout used by
            // BlockInstantiation.UpdateGeometry.
            ID = id;
            Type = type;
        }

        /// <summary>
        /// Setting Name raises NameChanged even when the new value equals the old one. Listeners
        /// receive the stored value.
        /// </summary>
        public string Name
        {
            get { return name; }

            set
            {
                name = value;
                if (NameChanged != null)
                {
                    NameChanged(this, name);
                }
            }
        }

        public int ID { get; }
        
        public BlockType Type { get; }

        public string Description
        {
            get { return description; }

            set
            {
                description = value;
                if (DescriptionChanged != null)
                {
                    DescriptionChanged(this, description);
                }
            }
        }
        
        public SymbolGeometry Symbol { get; set; }

        public SymbolGeometry FlippedSymbol { get; set; }

        public string HelpInfo { get; set; } = "";

        /// <summary>
        /// Only Function blocks take part in execution ordering. Composite, input, output, constant
        /// and link blocks report false here.
        /// </summary>
        public bool HasSequenceNumber { get { return Type == BlockType.Function; } }

        public bool HasEnableInput { get; set; }

        /// <summary>
        /// Connectors and Properties are writable. Each BlockInstantiation subscribes to their
        /// Added and Removed events, so edits here reshape every existing instantiation of this
        /// block.
        /// </summary>
        public IReadWriteCollection<Connector> Connectors { get { return connectors; } }

        public IReadWriteCollection<Property> Properties { get { return properties; } }
    }
}
