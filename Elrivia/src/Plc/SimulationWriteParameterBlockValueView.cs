/*
 * Exposes one named parameter-block value of a PLC container as editable text. Reading Value asks
 * the container every time. Writing converts the text to a 16-bit integer, stores it in the
 * container under the same name and raises ValueChanged. When the container reports a written
 * parameter value, the handler asks it for this name's text and passes any non-empty result back
 * through the setter.
 */
using System;
using System.Windows;

using DriveSupport;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc {
    public class SimulationWriteParameterBlockValueView : SimulationOutputView {
        public delegate void ValueChangedEventHandler(SimulationWriteParameterBlockValueView writeParamOutput, string value);

        private PlcContainer container;
        private string name;

        public SimulationWriteParameterBlockValueView(string name, PlcContainer container)
            : base(name) {
            this.name = name;
            this.container = container;
            container.WriteParamValueChanged += new ParamBlockValueChangedEventHandler(OnParamValueChanged);
        }

        public string Value {
            get { 
                return container.GetParameterBlockValue(name).ToString();
            }
            set {
                if (!IsValueValid(value))
                    throw new ApplicationException("Invalid value");
                Int16 val = Convert.ToInt16(value);
                container.SetParameterBlockValue(name, val);
                if (ValueChanged != null)
                    ValueChanged(this, value);
            }
        }

        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// A value is valid when it converts to Int16, so "40000" and "abc" fail while "-32768"
        /// passes.
        /// </summary>
        public bool IsValueValid(string value) {
            try {
                Convert.ToInt16(value);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        private void OnParamValueChanged(PlcContainer sender, PlcContainerFunctionBlock block) {
            string temp = container.WriteParamValue(name, block);
            // An empty result leaves Value and its listeners untouched.
            if (temp != "")
                Value = temp;
        }
    }
}
