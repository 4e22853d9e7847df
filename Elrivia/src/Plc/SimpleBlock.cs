/*
 * A Block that also exposes the id passed to its constructor.
 */
namespace Elrivia.Plc
{
    public class SimpleBlock : Block
    {
        public SimpleBlock(string name, int id, BlockType type) : base(name, id, type)
        {
            Id = id;
        }

        public int Id { get; private set; }
    }
}
