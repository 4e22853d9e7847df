/*
 * A view model that holds only the name of a simulation output.
 */
namespace Elrivia.Plc
{
    public class SimulationOutputView
    {
        public string Name { get; }

        public SimulationOutputView(string name)
        {
            this.Name = name;
        }
    }
}
