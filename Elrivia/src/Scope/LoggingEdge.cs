namespace Elrivia.Scope
{
    /// <summary>
    /// Possible trigger logging edge types.
    /// </summary>
    public enum LoggingEdge
    {
        /// <summary>
        /// Which transition of the trigger signal starts logging.
        /// </summary>
        RisingEdge,
        FallingEdge
    }
}
