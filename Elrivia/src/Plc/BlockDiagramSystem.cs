using System;
using System.Collections.Generic;
using Elrivia.Collections;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Represents a block diagram system.
    /// </summary>
    public class BlockDiagramSystem
    {
        #region Members

        /// <summary>
        /// The block at index 0 is the main block, and RemoveBlock refuses it.
        /// </summary>
        private readonly BasicCollection<CompositeBlock> compositeBlocks = new BasicCollection<CompositeBlock>();

        #endregion

        #region Properties

        public string Name { get; set; }

        public string Author { get; set; }

        public string Revision { get; set; }

        public string Id { get; set; }

        public string DateLastModified { get; set; }

        public decimal FirmwareVersion { get; set; }

        /// <summary>
        /// DriveType and BadgeName are fixed at construction.
        /// </summary>
        public string DriveType { get; }

        /// <summary>
        /// Gets the badging name used in saved files.
        /// </summary> 
        public string BadgeName { get; }

        /// <summary>
        /// Gets the collection of composite blocks in the system.
        /// </summary>
        public IReadCollection<CompositeBlock> Blocks { get { return compositeBlocks; } }

        #endregion

        #region Construction

        /// <summary>
        /// Instantiates a new block diagram system, containing a composite block with the specified name.
        /// </summary>
        /// <param name="name">The name of the block diagram system.</param>
        /// <param name="driveType">The drive model with which this block diagram system is associated.</param>
        /// <param name="firmwareVersion">The version of firmware on the drive with which that this section is associated.</param>
        public BlockDiagramSystem(string name, string driveType, decimal firmwareVersion)
        {
            Name = name;
            FirmwareVersion = firmwareVersion;
            DriveType = driveType;
            // Taken from branding resources, not from the caller.
            BadgeName = BrandingStrings.companyNameInSavedFiles;
            // Metadata strings start empty rather than null.
            Author = "";
            Revision = "";
            Id = "";
            DateLastModified = "";
            // A new system always starts with one main composite block, named from string
            // resources, at index 0.
            CompositeBlock block = new CompositeBlock(Strings.plcBlockDiagramMainBlockName);
            AddBlock(block);
        }

        /// <summary>
        /// Instantiates a new block diagram system, containing the specified composite block.
        /// </summary>
        /// <param name="name">The name of the block diagram system.</param>
        /// <param name="block">A composite block</param>
        /// <param name="driveType">The drive model with which this block diagram system is associated.</param>
        /// <param name="firmwareVersion">The version of firmware on the drive with which that this section is associated.</param>
        public BlockDiagramSystem(string name, CompositeBlock block, string driveType, decimal firmwareVersion)
        {
            Name = name;
            FirmwareVersion = firmwareVersion;
            DriveType = driveType;
            BadgeName = BrandingStrings.companyNameInSavedFiles;
            Author = "";
            Revision = "";
            Id = "";
            DateLastModified = "";

            // The given block becomes the first block and cannot be removed later.
            AddBlock(block);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new composite block to the block diagram system.
        /// </summary>
        /// <param name="name">The name for the new composite block.</param>
        public void AddBlock(string name)
        {
            CompositeBlock block = new CompositeBlock(name);
            compositeBlocks.Add(block);
            // Shuffle requests raised through this composite are handled here, so renumbering
            // spans every composite in the system.
            block.RequestSequenceShuffle += OnBlockRequestSequenceShuffle;
        }

        public void AddBlock(CompositeBlock block)
        {
            compositeBlocks.Add(block);
            block.RequestSequenceShuffle += OnBlockRequestSequenceShuffle;
        }

        
        /// <summary>
        /// Removes the specified composite block instance from the block diagram system.
        /// </summary>
        /// <param name="block">The composite block instance to be removed.</param>
        public void RemoveBlock(CompositeBlock block)
        {
            // Refuses the block at index 0, and any block for which IndexOf gives a value below 1.
            if (compositeBlocks.IndexOf(block) < 1)
            {
                throw new ApplicationException("Cannot remove first block");
            }

            compositeBlocks.Remove(block);
        }

        /// <summary>
        /// Renumbers function blocks in all composites, including nested ones, as 1..N in their
        /// current order. For example, numbers 2, 5, 9 become 1, 2, 3. N is then written as
        /// MaxSequenceNumber on every block and every composite.
        /// </summary>
        public void UpdateSequenceNumbers()
        {
            List<BlockInstantiation> blocks = new List<BlockInstantiation>();

            foreach (CompositeBlock compositeBlock in Blocks)
            {
                FindSequencedBlocks(compositeBlock, blocks);
            }

            // List.Sort is not stable, so blocks with equal numbers may come out in either order.
            blocks.Sort(CompareBlockSequences);

            for (int i = 0; i < blocks.Count; i++)
            {
                blocks[i].SequenceNumber = i + 1;
                blocks[i].MaxSequenceNumber = blocks.Count;
            }

            foreach (CompositeBlock compositeBlock in Blocks)
            {
                NotifyMaximumSequenceNumber(compositeBlock, blocks.Count);
            }
        }

        private void OnBlockRequestSequenceShuffle(BlockInstantiation block, int sequenceNumber)
        {
            // Only function blocks are reordered; requests from other blocks are ignored.
            if (block.HasSequenceNumber)
            {
                List<BlockInstantiation> blocks = new List<BlockInstantiation>();

                List<BlockInstantiation> sequencedSubBlocks = new List<BlockInstantiation>();

                foreach (CompositeBlock compositeBlock in Blocks)
                {
                    FindSequencedBlocks(compositeBlock, blocks);
                }

                // Sort sub blocks which have sequence numbers into the existing sequence order (sequence number ascending)
                for (int i = 0; i < blocks.Count; i++)
                {
                    foreach (BlockInstantiation subBlock in blocks)
                    {
                        if (subBlock.SequenceNumber == i + 1)
                        {
                            sequencedSubBlocks.Add(subBlock);
                            break;
                        }
                    }
                }

                // Shuffle the sequence numbers of the sub-blocks to have the new sequence number, and all others updated accordingly.
                sequencedSubBlocks.Remove(block);
                // Example: with order A1 B2 C3 D4, moving D to 2 removes D and inserts it at index
                // 1, giving A1 D2 B3 C4.
                sequencedSubBlocks.Insert(sequenceNumber - 1, block);

                for (int i = 0; i < sequencedSubBlocks.Count; i++)
                {
                    sequencedSubBlocks[i].SequenceNumber = i + 1;
                    // Set on the last block only, so AllSequenceNumberChanged fires once, after
                    // every number has been assigned.
                    if (i == sequencedSubBlocks.Count - 1)
                    {
                        sequencedSubBlocks[i].IsSequenceNumberChanged = true;
                    }
                }
            }
        }

        private void NotifyMaximumSequenceNumber(CompositeBlock compositeBlock, int maxSequenceNumber)
        {
            // The same maximum is pushed down through nested composites.
            compositeBlock.MaxSequenceNumber = maxSequenceNumber;

            foreach (BlockInstantiation subBlock in compositeBlock.SubBlocks)
            {
                var subCompositeBlock = subBlock.Block as CompositeBlock;

                if (subCompositeBlock != null)
                {
                    NotifyMaximumSequenceNumber(subCompositeBlock, maxSequenceNumber);
                }
            }
        }

        /// <summary>
        /// Depth-first in SubBlocks order. Composite instances are descended into and are never
        /// added themselves.
        /// </summary>
        private void FindSequencedBlocks(CompositeBlock compositeBlock, List<BlockInstantiation> blocks)
        {
            foreach (BlockInstantiation subBlock in compositeBlock.SubBlocks)
            {
                var subCompositeBlock = subBlock.Block as CompositeBlock;

                if (subCompositeBlock != null)
                {
                    FindSequencedBlocks(subCompositeBlock, blocks);
                }
                else if (subBlock.HasSequenceNumber)
                {
                    blocks.Add(subBlock);
                }
            }
        }

        /// <summary>
        /// Orders by ascending SequenceNumber; equal numbers compare as 0.
        /// </summary>
        private static int CompareBlockSequences(BlockInstantiation blockA, BlockInstantiation blockB)
        {
            if (blockA.SequenceNumber == blockB.SequenceNumber)
            {
                return 0;
            }

            if (blockA.SequenceNumber > blockB.SequenceNumber)
            {
                return 1;
            }

            return -1;
        }

        #endregion
    }
}
