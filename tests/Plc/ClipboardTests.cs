/*
 * Checks copy and paste of a diagram selection. Two placed blocks, their nets and a comment box
 * are stored in a StorableBlockNetSelection and run through XmlSerializer to text and back. The
 * deserialized copy then recreates them in the same diagram, shifted by 3, 3.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Elrivia.Plc;
using Xunit;
using static Tests.Plc.DiagramTests;

namespace Tests.Plc
{
    public class ClipboardTests
    {
        /// <summary>
        /// Copy and paste as SelectionManager does them, without the clipboard: the selection is
        /// stored, carried as its XML text, read back and recreated at the paste offset.
        /// </summary>
        [Fact]
        public void CopiedSelectionPastesBackThroughItsXmlForm()
        {
            var input = MakeBlock("DI", 1, BlockType.Input, new Connector("Out", SignalDirection.Output, SignalType.Logic));
            var gain = MakeBlock("GAIN", 12, BlockType.Function,
                new Connector("In", SignalDirection.Input, SignalType.Logic),
                new Connector("Out", SignalDirection.Output, SignalType.Logic));
            gain.Properties.Add(new RealProperty("Gain", 1));
            var output = MakeBlock("DO", 2, BlockType.Output, new Connector("In", SignalDirection.Input, SignalType.Logic));
            // ReCreate looks blocks up by Id through this function; Single throws on an unknown
            // id.
            SimpleBlock Find(int id) => new[] { input, gain, output }.Single(block => block.Id == id);

            var diagram = new CompositeBlock("Main");
            BlockInstantiation source = Place(diagram, input, 0, 0);
            BlockInstantiation function = Place(diagram, gain, 20, 0);
            BlockInstantiation sink = Place(diagram, output, 40, 0);
            ((RealPropertyInstantiation)function.Properties[0]).Value = 2.5;
            Net inner = diagram.Connect(source.ConnectionPoints[0], function.ConnectionPoints[0]);
            Net outward = diagram.Connect(function.ConnectionPoints[1], sink.ConnectionPoints[0]);
            var note = new CommentBox("note") { Width = 30, Position = new Position(5, 30) };
            diagram.CommentBoxes.Add(note);

            // DI and GAIN are selected, DO is not: the net leaving the selection is not copied.
            var copied = new StorableBlockNetSelection();
            // Both nets are offered, but only inner has both of its ends inside the selection.
            copied.Store(new[] { source, function }, new[] { inner, outward }, new[] { note });
            var writer = new StringWriter();
            new XmlSerializer(typeof(StorableBlockNetSelection)).Serialize(writer, copied);
            var pasted = (StorableBlockNetSelection)new XmlSerializer(typeof(StorableBlockNetSelection))
                .Deserialize(new StringReader(writer.ToString()));
            // Pasted items are offset by (3, 3): GAIN at (20, 0) lands at (23, 3) and the note at
            // (5, 30) lands at (8, 33).
            pasted.ReCreate(diagram, 3, 3, Find);

            // Three original blocks plus two pasted ones appended in stored order, so indexes 3
            // and 4 are the new DI and GAIN.
            Assert.Equal(5, diagram.SubBlocks.Count);
            BlockInstantiation pastedSource = diagram.SubBlocks[3];
            BlockInstantiation pastedFunction = diagram.SubBlocks[4];
            Assert.Same(input, pastedSource.Block);
            Assert.Equal((23, 3), (pastedFunction.Position.X, pastedFunction.Position.Y));
            Assert.Equal(2.5, ((RealPropertyInstantiation)pastedFunction.Properties[0]).Value);
            // Exactly one new net exists, joining the pasted DI output to the pasted GAIN input,
            // while the pasted GAIN output stays open.
            Net pastedNet = Assert.Single(diagram.Nets, net => net != inner && net != outward);
            Assert.Same(pastedSource.ConnectionPoints[0], pastedNet.OutputConnectionPoint);
            Assert.Same(pastedFunction.ConnectionPoints[0], Assert.Single(pastedNet.InputConnectionPoints));
            Assert.False(pastedFunction.ConnectionPoints[1].IsConnected);
            // The copied comment box is appended after the original note.
            Assert.Equal((8, 33), (diagram.CommentBoxes[1].Position.X, diagram.CommentBoxes[1].Position.Y));
        }
    }
}
