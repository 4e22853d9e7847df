namespace Elrivia.Scope
{
    /// <summary>
    /// Possible events that can trigger logging.
    /// </summary>
    public enum LoggingTriggerEvents
    {
        /// <summary>
        /// Trip, a level crossing or a digital input can start logging.
        /// </summary>
        Trip,
        Level,
        DigitalInput
    }
}
