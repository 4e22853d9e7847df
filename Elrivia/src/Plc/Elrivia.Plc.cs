namespace Elrivia.Plc
{
    /// <summary>
    /// Class shows as single input simulation value for PLC.
    /// </summary>
    public class SimulationInputView
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="name">Simulation variable name.</param>
        public SimulationInputView(string name)
        {
            // Name is get-only, so it can only be set here; null or empty is kept as given.
            Name = name;
        }

        /// <summary>
        /// Simulation variable name.
        /// </summary>
        public string Name { get; }
    }
}
