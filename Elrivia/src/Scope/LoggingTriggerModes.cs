namespace Elrivia.Scope
{
    /// <summary>
    /// Possible logging trigger modes.
    /// </summary>
    public enum LoggingTriggerModes
    {
        /// <summary>
        /// Continuous re-arms after each capture; SingleShot captures once.
        /// </summary>
        Continuous,
        SingleShot
    }
}
