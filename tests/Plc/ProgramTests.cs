/*
 * Tests the diagram model against a hand-built library rather than a PLC definition. It covers
 * flattening composites and link pairs into mappable nets, rejecting unfinished wiring, XML save
 * and load, and undo and redo. The constructor fills the library by id, and BuildProgram wires a
 * small program from it. Loading and undo both resolve stored block ids back to the same
 * SimpleBlock objects through Find. MakeBlock and Place come from DiagramTests through the static
 * using.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Elrivia.Plc;
using Xunit;
using static Tests.Plc.DiagramTests;

namespace Tests.Plc
{
    public class ProgramTests
    {
        // The block library as the PLC tool builds it: simple blocks found by id.
        private readonly Dictionary<int, SimpleBlock> library = new Dictionary<int, SimpleBlock>();

        public ProgramTests()
        {
            // The library keys are 1, 2, 10, 11, 20 and 21. Find and the loaders use them to get
            // blocks back.
            Add(MakeBlock("DI", 1, BlockType.Input, new Connector("Out", SignalDirection.Output, SignalType.Logic)));
            Add(MakeBlock("DO", 2, BlockType.Output, new Connector("In", SignalDirection.Input, SignalType.Logic)));
            Add(MakeBlock("NOT", 10, BlockType.Function,
                new Connector("In", SignalDirection.Input, SignalType.Logic),
                new Connector("Out", SignalDirection.Output, SignalType.Logic)));
            SimpleBlock table = MakeBlock("TABLE", 11, BlockType.Function,
                new Connector("In", SignalDirection.Input, SignalType.Data),
                new Connector("Out", SignalDirection.Output, SignalType.Data));
            // Gain is property 0 and the table is property 1. The save test casts by these
            // indexes.
            table.Properties.Add(new RealProperty("Gain", 1));
            table.Properties.Add(new TableProperty("Table") { MaxRowCount = 8, DefaultRowCount = 2, MaxValue = 100 });
            Add(table);
            // Link blocks carry their label in property 0; the signal enters a LinkFrom and leaves a LinkTo.
            SimpleBlock linkFrom = MakeBlock("LinkFrom", 20, BlockType.LinkFrom, new Connector("In", SignalDirection.Input, SignalType.Logic));
            linkFrom.Properties.Add(new StringProperty("Label", ""));
            Add(linkFrom);
            SimpleBlock linkTo = MakeBlock("LinkTo", 21, BlockType.LinkTo, new Connector("Out", SignalDirection.Output, SignalType.Logic));
            linkTo.Properties.Add(new StringProperty("Label", ""));
            Add(linkTo);
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated id, so each id in the library is unique.
        /// </summary>
        private void Add(SimpleBlock block) => library.Add(block.Id, block);

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown id. Find is also the resolver
        /// handed to Create and UndoRedoManager.
        /// </summary>
        private SimpleBlock Find(int id) => library[id];

        /// <summary>
        /// Returns connection point 0 of the chosen connector, which is enough for these
        /// single-point connectors.
        /// </summary>
        private static ConnectionPoint Pin(BlockInstantiation block, int connector) =>
            block.GetConnectionPoint(block.Block.Connectors[connector], 0);

        private static void SetLabel(BlockInstantiation link, string label) =>
            ((StringPropertyInstantiation)link.Properties[0]).Value = label;

        /// <summary>DI -> [composite: NOT] -> LinkFrom "A" ... LinkTo "A" -> DO.</summary>
        private BlockDiagramSystem BuildProgram(out BlockInstantiation linkTo)
        {
            // The firmware version 1.5 is checked again after the XML round trip.
            var system = new BlockDiagramSystem("Program", "E2", 1.5m);
            CompositeBlock main = system.Blocks[0];

            // Each outer connector of the composite has an internal counterpart. Wiring that
            // counterpart's connection point inside the composite joins the outside signal to NOT.
            var inverter = new CompositeBlock("Inverter");
            inverter.Connectors.Add(new Connector("In", SignalDirection.Input, SignalType.Logic));
            inverter.Connectors.Add(new Connector("Out", SignalDirection.Output, SignalType.Logic));
            BlockInstantiation not = Place(inverter, Find(10), 10, 0);
            inverter.Connect(inverter.InternalConnectors[0].ConnectionPoint, Pin(not, 0));
            inverter.Connect(Pin(not, 1), inverter.InternalConnectors[1].ConnectionPoint);

            // The order of placement fixes the SubBlocks indexes used later. Index 0 is the DI,
            // which is moved in the undo test and removed in the unwired test. Index 1 is the
            // composite, which is cast back to CompositeBlock after loading.
            BlockInstantiation input = Place(main, Find(1), 0, 0);
            BlockInstantiation composite = Place(main, inverter, 20, 0);
            BlockInstantiation linkFrom = Place(main, Find(20), 50, 0);
            linkTo = Place(main, Find(21), 0, 30);
            BlockInstantiation output = Place(main, Find(2), 20, 30);
            // Matching labels join LinkFrom and LinkTo into one signal without a drawn wire
            // between them.
            SetLabel(linkFrom, "A");
            SetLabel(linkTo, "A");
            // These are the three nets of the main sheet that the undo test counts.
            main.Connect(Pin(input, 0), Pin(composite, 0));
            main.Connect(Pin(composite, 1), Pin(linkFrom, 0));
            main.Connect(Pin(linkTo, 0), Pin(output, 0));
            return system;
        }

        [Fact]
        public void MappingFlattensCompositeAndResolvesLinks()
        {
            BlockDiagramSystem system = BuildProgram(out BlockInstantiation linkTo);

            var mapped = new MappableBlockSystem(system);

            Assert.True(mapped.IsFullyConnected);
            // After flattening, only the input, the output and the function block remain; the
            // composite and the link blocks are gone. Sorting makes the check independent of the
            // order Blocks yields them in.
            Assert.Equal(new[] { BlockType.Input, BlockType.Output, BlockType.Function }, mapped.Blocks.Select(b => b.Type).OrderBy(t => t));
            // Each mapped net is reduced to its driver's name, its receiver's name and the count
            // of drawn nets it merges. Single also asserts that there is exactly one receiver.
            var wires = mapped.Nets.Select(n => (n.OutputConnectionPoint.Block.Block.Block.Name,
                                                 n.InputConnectionPoints.Single().Block.Block.Block.Name, n.Nets.Count()))
                                   .OrderBy(w => w.Item1).ToList();
            // DI reaches NOT through the composite's input; NOT reaches DO through the composite's
            // output and the link, four drawn nets in all.
            Assert.Equal(new[] { ("DI", "NOT", 2), ("NOT", "DO", 3) }, wires);

            // A link label without its partner leaves the program unfinished.
            SetLabel(linkTo, "B");
            // No LinkFrom carries "B", so the LinkTo has no driver.
            Assert.False(new MappableBlockSystem(system).IsFullyConnected);
        }

        [Fact]
        public void DuplicateLinkSourceOrUnwiredCompositeInputLeavesProgramUnfinished()
        {
            BlockDiagramSystem system = BuildProgram(out _);
            CompositeBlock main = system.Blocks[0];
            // A second LinkFrom "A" would give the LinkTo two drivers.
            BlockInstantiation second = Place(main, Find(20), 50, 20);
            SetLabel(second, "A");
            main.Connect(Pin(Place(main, Find(1), 30, 20), 0), Pin(second, 0));
            Assert.False(new MappableBlockSystem(system).IsFullyConnected);

            // With the input block gone, the composite's input is wired inside only.
            system = BuildProgram(out _);
            // Removes SubBlocks[0], the DI placed first, so nothing outside drives the composite's
            // In.
            system.Blocks[0].SubBlocks.Remove(system.Blocks[0].SubBlocks[0]);
            Assert.False(new MappableBlockSystem(system).IsFullyConnected);
        }

        private static string ToXml(BlockDiagramSystem system)
        {
            // Store turns the diagram into the serializable form that XmlSerializer writes.
            var stored = new StorableBlockSystem();
            stored.Store(system);
            var writer = new StringWriter();
            new XmlSerializer(typeof(StorableBlockSystem)).Serialize(writer, stored);
            return writer.ToString();
        }

        private BlockDiagramSystem FromXml(string xml) =>
            ((StorableBlockSystem)new XmlSerializer(typeof(StorableBlockSystem)).Deserialize(new StringReader(xml))).Create(Find);

        [Fact]
        public void SavedProgramLoadsBackEqual()
        {
            BlockDiagramSystem system = BuildProgram(out _);
            system.Author = "Tester";
            // AddBlock appends a second sheet, reached as Blocks[1].
            system.AddBlock("Sheet 2");
            CompositeBlock sheet = system.Blocks[1];
            BlockInstantiation table = Place(sheet, Find(11), 5, 5);
            table.IsFlipped = true;
            ((RealPropertyInstantiation)table.Properties[0]).Value = 2.5;
            ((TablePropertyInstantiation)table.Properties[1]).TableAsString = "3,1,2,3,100,0,U";
            sheet.CommentBoxes.Add(new CommentBox("note") { Width = 30, Position = new Position(40, 8) });

            string xml = ToXml(system);
            BlockDiagramSystem loaded = FromXml(xml);

            // Serializing the loaded system again gives the same text, which shows nothing stored
            // was dropped or changed.
            Assert.Equal(xml, ToXml(loaded));
            Assert.Equal("Tester", loaded.Author);
            Assert.Equal(1.5m, loaded.FirmwareVersion);
            BlockInstantiation loadedTable = loaded.Blocks[1].SubBlocks[0];
            // Same checks reference identity, not just an equal copy.
            Assert.Same(library[11], loadedTable.Block);
            Assert.True(loadedTable.IsFlipped);
            Assert.Equal(3, ((TablePropertyInstantiation)loadedTable.Properties[1]).GetValue(2));
            Assert.Equal(40, loaded.Blocks[1].CommentBoxes[0].Position.X);
            CompositeBlock inverter = (CompositeBlock)loaded.Blocks[0].SubBlocks[1].Block;
            // The two inner nets survive: inner In to NOT, and NOT to inner Out.
            Assert.Equal(2, inverter.Nets.Count);
            Assert.True(new MappableBlockSystem(loaded).IsFullyConnected);
        }

        [Fact]
        public void UndoAndRedoRestoreTheDiagram()
        {
            BlockDiagramSystem system = BuildProgram(out _);
            // Find lets the manager rebuild whole systems from saved states.
            var undoRedo = new UndoRedoManager(system, Find);
            var availability = new List<(bool, bool)>();
            undoRedo.UndoRedoAvailabilityChanged += (undo, redo) => availability.Add((undo, redo));
            // Before the first SaveState, nothing can be undone.
            Assert.False(undoRedo.UndoAvailable);

            // An edit: a block is moved and the state saved, as the editor does after each change.
            system.Blocks[0].SubBlocks[0].Position = new Position(4, 12);
            // Saving after the move makes undo available and raises the event with (true, false).
            undoRedo.SaveState(system);

            BlockDiagramSystem undone = undoRedo.Undo();
            Assert.Equal(0, undone.Blocks[0].SubBlocks[0].Position.Y);
            Assert.Equal(3, undone.Blocks[0].Nets.Count);
            // Only one edit was saved, so a second Undo has nothing to return.
            Assert.Null(undoRedo.Undo());

            BlockDiagramSystem redone = undoRedo.Redo();
            Assert.Equal(12, redone.Blocks[0].SubBlocks[0].Position.Y);
            Assert.False(undoRedo.RedoAvailable);
            // Save gives (true, false), Undo gives (false, true) and Redo gives (true, false)
            // again.
            Assert.Equal(new[] { (true, false), (false, true), (true, false) }, availability);
        }
    }
}
