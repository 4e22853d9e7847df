namespace Elrivia.Plc
{
    /// <summary>
    /// Possible states for the connection state machine.
    /// </summary>
    public enum ConnectionManagerStatus
    {
        /// <summary>
        /// Idle when no wire is being drawn; the other states record what the connection began
        /// from.
        /// </summary>
        Idle,
        ConnectingFromInput,
        ConnectingFromOutput,
        ConnectingFromNet
    }
}
