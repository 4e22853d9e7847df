/*
 * Mirrors one description and value text pair from the container for display. Element 0 of the
 * Keys of DisplayDescriptionAndValue becomes Description, and element 0 of its Values becomes
 * Value. This happens at construction and again each time the container raises
 * DriveDescriptionChanged. When the collection is empty nothing is taken, so both texts keep their
 * previous content, which is empty at the start.
 */
using System.Collections.Generic;
using System.Windows;

using DriveSupport;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc {
    public class SimulationDisplayValueOutputView: SimulationOutputView {
        public delegate void ValueChangedEventHandler(SimulationDisplayValueOutputView simulationOutput, string value);

        public delegate void DescriptionChangedEventHandler(SimulationDisplayValueOutputView simulationOutput, string description);

        private readonly PlcContainer container;
        private string displayDescription = "";
        private string displayValue = "";

        /// <summary>
        /// The base is given the localized display-value label rather than a register name.
        /// </summary>
        public SimulationDisplayValueOutputView(PlcContainer container): base(Strings.plcDisplayValueLabel) {
            this.container = container;
            var items = container.DisplayDescriptionAndValue;
            if (items.Values.Count > 0) {
                var values = new List<string>(items.Values);
                var keys = new List<string>(items.Keys);
                this.displayValue = values[0];
                this.displayDescription = keys[0];
            }
            container.DriveDescriptionChanged += OnDescriptionChanged;
        }

        public string Value {
            get { return displayValue; }
            set {
                // Only a differing string is stored and announced, so repeated container events
                // carrying the same text raise nothing.
                if (value != displayValue) {
                    displayValue = value;
                    if (ValueChanged != null)
                        ValueChanged(this, displayValue);
                }
            }
        }

        public string Description {
            get { return displayDescription; }
            set {
                if (value != displayDescription) {
                    displayDescription = value;
                    if (DescriptionChanged != null)
                        DescriptionChanged(this, displayDescription);
                }
            }
        }

        public event ValueChangedEventHandler ValueChanged;

        public event DescriptionChangedEventHandler DescriptionChanged;

        private void OnDescriptionChanged(PlcContainer sender) {
            var items = container.DisplayDescriptionAndValue;
            if (items.Values.Count > 0) {
                var values = new List<string>(items.Values);
                var keys = new List<string>(items.Keys);
                // Value is set before Description, so a listener to both events sees ValueChanged
                // first.
                this.Value = values[0];
                this.Description = keys[0];
            }
        }
    }
}
