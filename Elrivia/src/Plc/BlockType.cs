namespace Elrivia.Plc
{
    /// <summary>
    /// An enumeration of the PLC block types supported by the designer.
    /// </summary>
    public enum BlockType
    {
        /// <summary>
        /// LinkTo and LinkFrom are paired block types that carry a signal between places without a
        /// drawn wire.
        /// </summary>
        Input
        , Output
        , Constant
        , Function
        , Composite
        , LinkTo
        , LinkFrom
    }
}
