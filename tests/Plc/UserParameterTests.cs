using Elrivia.Plc;
using Xunit;
using static Tests.Plc.DiagramTests;

namespace Tests.Plc
{
    public class UserParameterTests
    {
        /// <summary>A user parameter block as the PLC definition gives it: its number first, then its shared settings.</summary>
        private static BlockInstantiation UserParameterBlock(int id)
        {
            SimpleBlock block = MakeBlock(id == 3 ? "RDUSR" : "WRUSR", id, BlockType.Function);
            block.Properties.Add(new SelectionProperty("Number", "1", new[] { "1", "2", "3" }));
            block.Properties.Add(new SelectionProperty("Decimals", "0", new[] { "0", "1", "2" }));
            return new BlockInstantiation(block, new Position(0, 0));
        }

        private static string Setting(BlockInstantiation block, int index) =>
            ((SelectionPropertyInstantiation)block.Properties[index]).Value;

        [Fact]
        public void BlocksOfOneParameterShareTheirSettings()
        {
            var manager = new UserParameterManager();
            BlockInstantiation read = UserParameterBlock(3);
            BlockInstantiation save = UserParameterBlock(2);
            Assert.True(manager.IsUserParameterBlock(read));
            Assert.True(manager.IsUserParameterBlock(save));
            Assert.False(manager.IsUserParameterBlock(new BlockInstantiation(MakeBlock("AI", 4, BlockType.Input), new Position(0, 0))));
            manager.AddBlock(read);
            manager.AddBlock(save);

            // A setting edited on one block reaches the other block of the same parameter.
            ((SelectionPropertyInstantiation)save.Properties[1]).Value = "2";
            Assert.Equal("2", Setting(read, 1));

            // A block moved to an unused number keeps its settings and no longer follows.
            ((SelectionPropertyInstantiation)save.Properties[0]).Value = "3";
            ((SelectionPropertyInstantiation)read.Properties[1]).Value = "1";
            Assert.Equal("2", Setting(save, 1));

            // Moved back, it takes the settings of that parameter again.
            ((SelectionPropertyInstantiation)save.Properties[0]).Value = "1";
            Assert.Equal("1", Setting(save, 1));
        }
    }
}
