namespace Elrivia.Plc
{
    /// <summary>
    /// Possible signal types
    /// </summary>
    public enum SignalType
    {
        /// <summary>
        /// Logic signals are on or off; Data signals carry values.
        /// </summary>
        Logic
        ,Data
    };
}
