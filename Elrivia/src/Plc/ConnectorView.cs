/*
 * Exposes one connector of a block instance for editing. Name, direction and the connection-point
 * limits come from the connector. The current connection-point count is read from and written to
 * the block, and each write raises Changed.
 */
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    public class ConnectorView
    {
        public delegate void ChangedEventHandler();
        public event ChangedEventHandler Changed;

        private readonly BlockInstantiation block;
        private readonly Connector connector;

        public ConnectorView(BlockInstantiation block, Connector connector)
        {
            this.block = block;
            this.connector = connector;
        }

        public string Name
        {
            get { return connector.Name; }
        }

        public SignalDirection Direction
        {
            get { return connector.Direction; }
        }

        public int MinConnectionPoints
        {
            get { return connector.MinConnectionPoints; }
        }

        public int MaxConnectionPoints
        {
            get { return connector.MaxConnectionPoints; }
        }

        public int ConnectionPointCount
        {
            get { return block.GetConnectionPointCount(connector); }
            // The new count goes straight to the block; Changed is raised only after that call
            // returns, so any subscriber that reads the count back sees the new value.
            set
            {
                block.SetConnectionPointCount(connector, value);

                if (Changed != null)
                    Changed();
            }
        }

        public bool IsSimulationRunning { get; set; }
    }
}
