/*
 * Shows a PLC register as a scaled decimal output and keeps it current. The raw integer is divided
 * by 10 to the power of Resolution, so a raw 1234 with Resolution 2 becomes 12.34. Two
 * subscriptions feed Value: the register's own change event supplies the new raw number, while the
 * container's output-change event makes this view re-read the register.
 */
using System;
using System.Windows;

using DriveSupport;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc {
    public class SimulationDataOutputView: SimulationOutputView {
        private PlcContainer container;
        private double outputValue;

        public SimulationDataOutputView(PlcRegisterEntryWrapper register, PlcContainer container)
            : base(register.RegisterName) {
            this.Register = register;
            this.container = container;

            this.Resolution = register.Resolution;
            this.ShowAsPercent = register.ShowAsPercentage;
            this.ShowAsSpeed = register.ShowAsSpeed;
            // Assigned to the field rather than to Value, so construction raises no ValueChanged.
            this.outputValue = (double) register.getValue() / Math.Pow(10, this.Resolution);

            register.ValueChange += OnRegisterValueChanged;
            container.OutputValueChanged += OnOutputValueChanged;
        }

        public int Resolution {
            get;
            set;
        }

        public bool ShowAsPercent {
            get;
            set;
        }

        public bool ShowAsSpeed {
            get;
            set;
        }

        public PlcRegisterEntryWrapper Register {
            get;
            private set;
        }

        public double Value {
            get { return this.outputValue; }
            set {
                // ValueChanged fires on every assignment, even when the number equals the current
                // one.
                this.outputValue = value;
                if (ValueChanged != null)
                    ValueChanged(this, this.outputValue);
            }
        }

        public delegate void ValueChangedEventHandler(SimulationDataOutputView simulationOutput, double value);

        public event ValueChangedEventHandler ValueChanged;

        private void OnRegisterValueChanged(PlcRegisterEntryWrapper register, int newValue) {
            this.Value = (double) newValue / Math.Pow(10, this.Resolution);
        }

        /// <summary>
        /// The register is re-read here because this event carries only the container, not a new
        /// raw value.
        /// </summary>
        private void OnOutputValueChanged(PlcContainer sender) {
            this.Value = (double) Register.getValue() / Math.Pow(10, this.Resolution);
        }
    }
}
