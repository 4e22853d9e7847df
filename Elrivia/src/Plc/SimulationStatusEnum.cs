namespace Elrivia.Plc
{
    /// <summary>
    /// Possible states of the simulation.
    /// </summary>
    public enum SimulationStatusEnum
    {
        /// <summary>
        /// Paused keeps the simulation state; Stopped ends the run.
        /// </summary>
        Running,
        Paused,
        Stopped
    }
}
