namespace Elrivia.Plc
{
    /// <summary>
    /// Named setting of a block, given a value per block by a PropertyInstantiation.
    /// </summary>
    public abstract class Property
    {
        public Property(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Description { get; set; }
    }
}
