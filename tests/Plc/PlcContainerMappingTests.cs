/*
 * Builds small block diagrams from library blocks of the first PLC definition, maps them into the
 * PLC container of a scanned drive, and checks both the mapping result and the simulated register
 * values. Each test places blocks on the first sheet of one shared system with Place, wires them
 * with Connect and calls Map. Map makes a new PlcContainerMapping over the same entry and register
 * mappings that the PlcDataView tool holds. Map has to succeed before Simulate, and Register reads
 * and writes the container's registers by name. xUnit builds a new instance for each test, so the
 * drive, the system and the block cache start fresh each time.
 */
using System.Collections.Generic;
using System.Linq;
using DriveSupport;
using Elrivia.Plc;
using Xunit;

namespace Tests.Plc
{
    /// <summary>A diagram mapped into the PLC container of the simulated drive, then simulated.</summary>
    public partial class PlcContainerMappingTests
    {
        /// <summary>
        /// Library ids in the tests refer to entries of this first description only.
        /// </summary>
        private readonly plcDescription definition = PlcDefinitionFile.Descriptions[0];
        private readonly PlcContainer container;
        /// <summary>
        /// These two mapping objects go to the tool and also to every PlcContainerMapping made in
        /// Map, so both work from one set of mappings.
        /// </summary>
        private readonly PlcEntryMapping entryMapping = new PlcEntryMapping();
        private readonly PlcRegisterMapping registerMapping = new PlcRegisterMapping();
        private readonly PlcDataView tool;
        private readonly Dictionary<int, SimpleBlock> library = new Dictionary<int, SimpleBlock>();
        /// <summary>
        /// The first constructor argument becomes the container's program name after mapping, as
        /// the first test checks.
        /// </summary>
        private readonly BlockDiagramSystem system = new BlockDiagramSystem("Pump", "P2", 1.00m) { Id = "7", Revision = "2" };

        public PlcContainerMappingTests()
        {
            // The container and the tool come from this one scanned drive, so registers written
            // through Register are the ones the mapped program simulates against.
            global::DriveSupport.Drive drive = Drive.DriveModelTests.ScanDrive();
            container = drive.plcContainer;
            tool = new PlcDataView(drive, entryMapping, registerMapping);
        }

        /// <summary>The library block of a definition entry, made by the PLC tool's own block creation.</summary>
        private SimpleBlock Library(int id)
        {
            // The first request for an id creates and stores the block, and later requests return
            // the stored one. Places of one id therefore share a single SimpleBlock.
            if (!library.TryGetValue(id, out SimpleBlock block))
                library.Add(id, block = tool.CreateSimpleBlock(definition.group.SelectMany(group => group.entry).Single(e => e.id == id)));
            return block;
        }

        private BlockInstantiation Place(SimpleBlock block, string source = null)
        {
            var instance = new BlockInstantiation(block, new Position(0, 0));
            system.Blocks[0].SubBlocks.Add(instance);
            // Property 0 is cast to a selection holding the register name. A null source keeps its
            // default, which the second test shows is not enough for a valid program.
            if (source != null)
                ((SelectionPropertyInstantiation)instance.Properties[0]).Value = source;
            return instance;
        }

        private Net Connect(BlockInstantiation from, BlockInstantiation to, int toPoint)
        {
            // Takes the first output point of the source and the toPoint-th input of the target,
            // counted among inputs only. For example, toPoint 1 on the AND gate is its second
            // input. ElementAt throws if there are fewer inputs.
            ConnectionPoint output = from.ConnectionPoints.First(point => point.Connector.Direction == SignalDirection.Output);
            ConnectionPoint input = to.ConnectionPoints.Where(point => point.Connector.Direction == SignalDirection.Input).ElementAt(toPoint);
            return system.Blocks[0].Connect(output, input);
        }

        private PlcRegisterEntryWrapper Register(string name)
        {
            // Single throws if the name is missing or appears more than once.
            return container.RegisterArray.Single(register => register.RegisterName == name);
        }

        private bool Map()
        {
            // A fresh mapping over the same container is made on each call. The first test shows
            // that mapping twice still leaves four blocks.
            var mapping = new PlcContainerMapping(container, entryMapping, registerMapping);
            var mappable = new MappableBlockSystem(system);
            mapping.Map(mappable);
            // Returns true only when the container accepts the program and the flattened diagram
            // also reports itself fully connected.
            return mapping.IsProgramValid && mappable.IsFullyConnected;
        }

        [Fact]
        public void MappedProgramRunsInTheSimulatedDrive()
        {
            BlockInstantiation in1 = Place(Library(1), "DI1");
            BlockInstantiation in2 = Place(Library(1), "DI2");
            BlockInstantiation and = Place(Library(20));
            BlockInstantiation relay = Place(Library(10), "DO1");
            Connect(in1, and, 0);
            Connect(in2, and, 1);
            Net andOut = Connect(and, relay, 0);

            Assert.True(Map());
            Assert.Equal("Pump", container.ProgramName);
            // Four blocks: the two inputs, the gate and the relay.
            Assert.Equal(4, container.Blocks.Count());
            // Mapping again starts from an empty container.
            Assert.True(Map());
            Assert.Equal(4, container.Blocks.Count());

            container.Simulate(true);
            // With only DI1 at 1 the AND output stays 0. DO1 turns to 1 once DI2 is also 1, and
            // falls back when DI2 returns to 0.
            Register("DI1").setValue(1);
            Assert.Equal(0, Register("DO1").getValue());
            Register("DI2").setValue(1);
            Assert.Equal(1, Register("DO1").getValue());
            // The gate's output wire shows the simulated value.
            Assert.Equal(1, andOut.Value);
            Register("DI2").setValue(0);
            Assert.Equal(0, Register("DO1").getValue());
            Assert.Equal(0, andOut.Value);
            Assert.False(container.HasError);
        }

        [Fact]
        public void ProgramIsInvalidUntilSourceChosenAndOutputsUsed()
        {
            // No source is given, so the input has no register yet.
            BlockInstantiation input = Place(Library(1));
            BlockInstantiation not = Place(Library(23));
            Connect(input, not, 0);

            // No register chosen for the input, and the NOT output goes nowhere.
            Assert.False(Map());
            ((SelectionPropertyInstantiation)input.Properties[0]).Value = "DI3";
            // The result is still false: the register is now set, but NOT's output is neither
            // wired nor marked.
            Assert.False(Map());
            not.ConnectionPoints.Single(point => point.Connector.Direction == SignalDirection.Output).IsIntentionallyUnconnected = true;
            Assert.True(Map());
        }

        [Fact]
        public void AddedGateInputsBecomePinsOfTheBlock()
        {
            SimpleBlock andBlock = Library(20);
            BlockInstantiation and = Place(andBlock);
            // Connector 0 of the AND block gets three connection points, which Connect then
            // reaches as inputs 0, 1 and 2.
            and.SetConnectionPointCount(andBlock.Connectors[0], 3);
            BlockInstantiation relay = Place(Library(10), "DO2");
            // ToList runs Place once per source. The lazy Select alone would place new blocks on
            // each enumeration of inputs.
            var inputs = new[] { "DI1", "DI2", "DI3" }.Select(source => Place(Library(1), source)).ToList();
            for (int index = 0; index < inputs.Count; index++)
                Connect(inputs[index], and, index);
            Connect(and, relay, 0);

            Assert.True(Map());
            // The gate is found by its definition entry id, 20.
            PlcContainerFunctionBlock gate = container.Blocks.Single(block => block.Wrapper.PlcEntry.id == 20);
            Assert.Equal(new[] { "In1", "In2", "In3" }, gate.Wrapper.ValidInputPins.Select(pin => pin.label));

            container.Simulate(true);
            Register("DI1").setValue(1);
            Register("DI2").setValue(1);
            // Two of the three inputs high leave DO2 at 0. The third makes it 1.
            Assert.Equal(0, Register("DO2").getValue());
            Register("DI3").setValue(1);
            Assert.Equal(1, Register("DO2").getValue());
        }

        [Fact]
        public void SignPropertyChoosesSignedOrUnsignedArithmetic()
        {
            BlockInstantiation sub = Place(Library(31));
            Connect(Place(Library(4), "AI1"), sub, 0);
            Connect(Place(Library(4), "SPEED"), sub, 1);
            Connect(sub, Place(Library(11), "SPEEDREF"), 0);
            // SPEED is written before mapping. The asserted -5 matches AI1 at 0 minus SPEED at 5
            // under signed arithmetic. The unsigned choice turns the same inputs into 0.
            Register("SPEED").setValue(5);

            // The first choice, as the block shows it, is signed.
            Assert.True(Map());
            container.Simulate(true);
            Assert.Equal(-5, Register("SPEEDREF").getValue());

            // Simulation is left before the property change and the new Map, then started again.
            container.ExitSimulation();
            ((SelectionPropertyInstantiation)sub.Properties[0]).Value = "Unsigned";
            Assert.True(Map());
            container.Simulate(true);
            Assert.Equal(0, Register("SPEEDREF").getValue());
        }
    }
}
