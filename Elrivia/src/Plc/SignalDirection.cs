namespace Elrivia.Plc
{
    /// <summary>
    /// Possible signal directions.
    /// </summary>
    public enum SignalDirection
    {
        /// <summary>
        /// Direction is seen from the block that owns the signal.
        /// </summary>
        Input
        ,Output
    };
}
