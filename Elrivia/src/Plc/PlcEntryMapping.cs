/*
 * Keeps lookup tables from SimpleBlock objects to what was generated for them. PlcEntryMapping
 * pairs each block with one plcEntry in both directions. PlcRegisterMapping stores, per block, one
 * register wrapper for each source string. Both are filled with AddMapping and reset with
 * EmptyMapping.
 */
using System;
using System.Collections.Generic;

namespace Elrivia.Plc
{
    /// <summary>
    /// This class stores the relations between PLC Blocks and plcEntry objects.
    /// </summary>
    public class PlcEntryMapping
    {
        Dictionary<SimpleBlock, plcEntry> blockEntryMap = new Dictionary<SimpleBlock, plcEntry>();
        Dictionary<plcEntry, SimpleBlock> entryBlockMap = new Dictionary<plcEntry, SimpleBlock>();

        /// <summary>
        /// Both dictionaries use Add, so a block or entry already present throws ArgumentException.
        /// A duplicate entry throws only after the block-to-entry pair has been stored.
        /// </summary>
        internal void AddMapping(SimpleBlock block, plcEntry entry)
        {
            blockEntryMap.Add(block, entry);
            entryBlockMap.Add(entry, block);
        }

        internal void EmptyMapping()
        {
            blockEntryMap.Clear();
            entryBlockMap.Clear();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a block that was never added, whereas FindRegister
        /// returns null.
        /// </summary>
        internal plcEntry FindEntry(SimpleBlock block)
        {
            return blockEntryMap[block];
        }
    }

    /// <summary>
    /// This class stores the relations between PLC blocks, their sources and register entries.
    /// </summary>
    public class PlcRegisterMapping
    {
        Dictionary<SimpleBlock, Dictionary<string, DriveSupport.PlcRegisterEntryWrapper>> map = new Dictionary<SimpleBlock, Dictionary<string, DriveSupport.PlcRegisterEntryWrapper>>();

        internal void AddMapping(SimpleBlock block, String source, DriveSupport.PlcRegisterEntryWrapper entry)
        {
            // The inner dictionary for a block is created on its first source. Adding the same
            // source twice for one block throws ArgumentException.
            if (!map.ContainsKey(block))
            {
                map.Add(block, new Dictionary<string, DriveSupport.PlcRegisterEntryWrapper>());
            }

            map[block].Add(source, entry);
        }

        internal void EmptyMapping()
        {
            map.Clear();
        }

        internal DriveSupport.PlcRegisterEntryWrapper FindRegister(SimpleBlock block, string source)
        {
            // Checking both levels lets an unknown block or an unknown source return null instead
            // of throwing.
            if (!map.ContainsKey(block) || !map[block].ContainsKey(source))
            {
                return null;
            }
            
            return map[block][source];       
        }
    }
}
