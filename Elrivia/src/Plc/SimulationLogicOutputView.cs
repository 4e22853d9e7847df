/*
 * Shows a PLC register as an on/off output that follows the register. Any nonzero raw value reads
 * as true and zero reads as false, so 5 and -1 both give true. Updates come from the register's
 * change event, which carries the new number, and from the container's output-change event, which
 * makes the view re-read the register.
 */
using System.Windows;

using DriveSupport;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc {
    public class SimulationLogicOutputView: SimulationOutputView {
        public delegate void ValueChangedEventHandler(SimulationLogicOutputView simulationOutput, bool value);

        private PlcContainer container;
        private bool outputValue;
        private readonly PlcRegisterEntryWrapper register;

        public SimulationLogicOutputView(PlcRegisterEntryWrapper register, PlcContainer container)
            : base(register.RegisterName) {
            this.register = register;
            this.container = container;
            // Set on the field, so construction raises no ValueChanged.
            this.outputValue = (register.getValue() != 0);
            register.ValueChange += OnRegisterValueChanged;
            container.OutputValueChanged += OnOutputValueChanged;
        }

        public bool Value {
            get { return outputValue; }
            set {
                // Every assignment is announced, even one equal to the current value.
                outputValue = value;
                if (ValueChanged != null)
                    ValueChanged(this, outputValue);
            }
        }

        public event ValueChangedEventHandler ValueChanged;

        private void OnRegisterValueChanged(PlcRegisterEntryWrapper register, int newValue) {
            this.Value = (newValue != 0);
        }

        private void OnOutputValueChanged(PlcContainer sender) {
                        this.Value = (register.getValue() != 0);
        }
    }
}
