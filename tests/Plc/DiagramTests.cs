/*
 * Unit tests of the PLC diagram model. MakeBlock and Place build block definitions and placed
 * instances, and the clipboard tests reuse them. The tests check how CompositeBlock.Connect forms
 * nets, which connections CanConnect refuses and how removing a sub-block updates nets. They also
 * check that connection points follow position edits and how sequence shuffle requests travel up
 * from nested blocks.
 */
using System;
using Elrivia.Plc;
using Xunit;

namespace Tests.Plc
{
    public class DiagramTests
    {
        /// <summary>
        /// Connectors are added in argument order, and the tests index ConnectionPoints in that
        /// same order.
        /// </summary>
        internal static SimpleBlock MakeBlock(string name, int id, BlockType type, params Connector[] connectors)
        {
            var block = new SimpleBlock(name, id, type);
            foreach (Connector connector in connectors)
            {
                block.Connectors.Add(connector);
            }
            return block;
        }

        /// <summary>
        /// Adding the instance to SubBlocks is what places its points in the diagram; an instance
        /// never added counts as foreign to CanConnect.
        /// </summary>
        internal static BlockInstantiation Place(CompositeBlock diagram, Block block, int x, int y)
        {
            var instance = new BlockInstantiation(block, new Position(x, y));
            diagram.SubBlocks.Add(instance);
            return instance;
        }

        [Fact]
        public void OutputConnectsToInputAndSecondDriverIsRefused()
        {
            var diagram = new CompositeBlock("Main");
            var and = MakeBlock("AND", 10, BlockType.Function,
                new Connector("In", SignalDirection.Input, SignalType.Logic, 2, 4, 2),
                new Connector("Out", SignalDirection.Output, SignalType.Logic));
            var input = MakeBlock("DI", 1, BlockType.Input, new Connector("Out", SignalDirection.Output, SignalType.Logic));
            BlockInstantiation source = Place(diagram, input, 0, 0);
            BlockInstantiation other = Place(diagram, input, 0, 20);
            BlockInstantiation gate = Place(diagram, and, 30, 0);

            ConnectionPoint output = source.ConnectionPoints[0];
            // Takes point 1 of the AND's multi-point input connector; point 0 joins the same net
            // further down.
            ConnectionPoint gateInput = gate.GetConnectionPoint(and.Connectors[0], 1);
            Net net = diagram.Connect(output, gateInput);

            // A single net with the output as its driver, the gate input as its only input and
            // first segment, and the Logic type of its connectors.
            Assert.Same(net, Assert.Single(diagram.Nets));
            Assert.Same(output, net.OutputConnectionPoint);
            Assert.Same(gateInput, Assert.Single(net.InputConnectionPoints));
            Assert.Same(gateInput, net.Segments[0].InputConnectionPoint);
            Assert.True(output.IsConnected && gateInput.IsConnected);
            Assert.Equal(SignalType.Logic, net.Type);

            // An input already on a net takes no second driver.
            Assert.False(diagram.CanConnect(other.ConnectionPoints[0], gateInput));
            Assert.Throws<CannotConnectException>(() => diagram.Connect(other.ConnectionPoints[0], gateInput));

            // The same output feeding a second input joins the net it already drives.
            ConnectionPoint secondInput = gate.GetConnectionPoint(and.Connectors[0], 0);
            // Connect returns the existing net, so the diagram still holds one net, now with two
            // inputs.
            Assert.Same(net, diagram.Connect(output, secondInput));
            Assert.Equal(2, net.InputConnectionPoints.Count);
            Assert.Single(diagram.Nets);
        }

        [Fact]
        public void ConnectRefusesWrongDirectionTypeAndForeignPoints()
        {
            var diagram = new CompositeBlock("Main");
            var logicOut = MakeBlock("DI", 1, BlockType.Input, new Connector("Out", SignalDirection.Output, SignalType.Logic));
            var dataIn = MakeBlock("AO", 2, BlockType.Output, new Connector("In", SignalDirection.Input, SignalType.Data));
            var logicIn = MakeBlock("DO", 3, BlockType.Output, new Connector("In", SignalDirection.Input, SignalType.Logic));
            ConnectionPoint output = Place(diagram, logicOut, 0, 0).ConnectionPoints[0];
            ConnectionPoint dataInput = Place(diagram, dataIn, 20, 0).ConnectionPoints[0];
            ConnectionPoint logicInput = Place(diagram, logicIn, 20, 10).ConnectionPoints[0];
            ConnectionPoint foreignInput = new BlockInstantiation(logicIn, new Position(0, 0)).ConnectionPoints[0];

            // Refused in turn: the input given before the output, a Logic output to a Data input,
            // and an input of an instance outside the diagram.
            Assert.False(diagram.CanConnect(logicInput, output));
            Assert.False(diagram.CanConnect(output, dataInput));
            Assert.False(diagram.CanConnect(output, foreignInput));
            Assert.True(diagram.CanConnect(output, logicInput));

            // A second Output block on the same net is refused.
            diagram.Connect(output, logicInput);
            // Another placement of the DO output block; once a net reaches one Output-type block,
            // a second one is refused.
            ConnectionPoint secondOutputBlock = Place(diagram, logicIn, 20, 20).ConnectionPoints[0];
            Assert.False(diagram.CanConnect(output, secondOutputBlock));
        }

        [Fact]
        public void RemovingABlockClearsItsNets()
        {
            var diagram = new CompositeBlock("Main");
            var source = MakeBlock("DI", 1, BlockType.Input, new Connector("Out", SignalDirection.Output, SignalType.Logic));
            var sink = MakeBlock("NOT", 4, BlockType.Function,
                new Connector("In", SignalDirection.Input, SignalType.Logic),
                new Connector("Out", SignalDirection.Output, SignalType.Logic));
            BlockInstantiation from = Place(diagram, source, 0, 0);
            BlockInstantiation first = Place(diagram, sink, 20, 0);
            BlockInstantiation second = Place(diagram, sink, 20, 20);
            Net net = diagram.Connect(from.ConnectionPoints[0], first.ConnectionPoints[0]);
            diagram.Connect(from.ConnectionPoints[0], second.ConnectionPoints[0]);

            // Losing one input shrinks the net; losing the driver removes it.
            diagram.SubBlocks.Remove(first);
            // Removing first drops only its input from the net and marks that point unconnected.
            Assert.Same(second.ConnectionPoints[0], Assert.Single(net.InputConnectionPoints));
            Assert.False(first.ConnectionPoints[0].IsConnected);

            // Removing the driver deletes the whole net and disconnects the remaining input as
            // well.
            diagram.SubBlocks.Remove(from);
            Assert.Empty(diagram.Nets);
            Assert.False(second.ConnectionPoints[0].IsConnected);
        }

        [Fact]
        public void EditingTheStartPositionInPlaceMovesTheConnectionPoints()
        {
            var not = MakeBlock("NOT", 4, BlockType.Function,
                new Connector("In", SignalDirection.Input, SignalType.Logic),
                new Connector("Out", SignalDirection.Output, SignalType.Logic));
            var block = new BlockInstantiation(not, new Position(10, 20));
            // Read before the move, because a point's Position is the block's Position plus this
            // relative offset.
            int relativeX = block.ConnectionPoints[0].RelativePosition.X;
            int moves = 0;
            block.Moved += (moved, position) => moves++;

            // Position is edited in place rather than replaced, yet the instance still moves its
            // points and raises Moved once.
            block.Position.X = 30;

            Assert.Equal(30 + relativeX, block.ConnectionPoints[0].Position.X);
            Assert.Equal(1, moves);

            // A composite's internal connector follows the same rule.
            var connector = new InternalConnector(new Connector("In", SignalDirection.Input, SignalType.Logic));
            // InternalConnector follows the same rule: setting Y to 8 puts its point at 8 plus the
            // relative Y.
            connector.Position.Y = 8;
            Assert.Equal(8 + connector.ConnectionPoint.RelativePosition.Y, connector.ConnectionPoint.Position.Y);
        }

        [Fact]
        public void ShuffleRequestsAreForwardedOnceAndStopWhenTheBlockIsRemoved()
        {
            var diagram = new CompositeBlock("Main");
            var not = MakeBlock("NOT", 4, BlockType.Function, new Connector("In", SignalDirection.Input, SignalType.Logic));
            int requests = 0;
            diagram.RequestSequenceShuffle += (block, number) => requests++;

            BlockInstantiation simple = Place(diagram, not, 0, 0);
            // A removed instance forwards nothing, so the count stays at zero.
            diagram.SubBlocks.Remove(simple);
            simple.ShuffleSequenceNumber(1);
            Assert.Equal(0, requests);

            // Two instances of one composite forward a request from inside it once.
            var inner = new CompositeBlock("Inner");
            BlockInstantiation nested = Place(inner, not, 0, 0);
            // inner is placed twice, yet a request from its nested block reaches
            // RequestSequenceShuffle only once.
            BlockInstantiation first = Place(diagram, inner, 0, 0);
            Place(diagram, inner, 0, 20);
            nested.ShuffleSequenceNumber(1);
            Assert.Equal(1, requests);

            // Removing one instance keeps the other forwarding.
            diagram.SubBlocks.Remove(first);
            // With first removed, the remaining instance still forwards, which brings the count to
            // 2.
            nested.ShuffleSequenceNumber(1);
            Assert.Equal(2, requests);
        }
    }
}
