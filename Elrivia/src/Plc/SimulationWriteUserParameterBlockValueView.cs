/*
 * Shows a user parameter block written by the simulated program. When the container reports a
 * change, the block's new value is fetched as text and stored into the container's read user
 * parameter memory under the same name, and ValueChanged is raised with that text. The displayed
 * value is read back from that memory.
 */
namespace Elrivia.Plc
{
    using DriveSupport;
    using System;

    public class SimulationWriteUserParameterBlockValueView : SimulationOutputView
    {
        public SimulationWriteUserParameterBlockValueView(string name, PlcContainer container) : base(name)
        {
            this.name = name;
            this.container = container;
            this.container.WriteUserParamValueChanged += new DriveSupport.UserParamBlockValueChangedEventHandler(this.OnUserParamValueChanged);
        }

        /// <summary>
        /// Accepts any text that Convert.ToDecimal parses in the current culture; no range is
        /// checked.
        /// </summary>
        public bool IsValueValid(string value)
        {
            try
            {
                Convert.ToDecimal(value);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void OnUserParamValueChanged(PlcContainer sender, PlcContainerFunctionBlock block)
        {
            // The handler runs for every change the container reports. An empty string from
            // SetValueForSaveUserParamBlock leaves the value untouched.
            string str = this.container.SetValueForSaveUserParamBlock(this.name, block);
            if (str != "")
            {
                this.Value = str;
            }
        }

        public string Value
        {
            get
            {
                return this.container.GetValueFromReadUserParamBlock(this.name);
            }
            set
            {
                // A non-decimal string throws here, and that includes one returned to the change
                // handler, so it propagates out of the container's event.
                if (!this.IsValueValid(value))
                {
                    throw new ApplicationException("Invalid value");
                }
                decimal newValue = new decimal();
                try
                {
                    newValue = System.Convert.ToDecimal(value);
                }
                catch
                {
                    newValue = new decimal();
                }
                this.container.SetValueForReadUserParamBlock(this.name, newValue);
                // Listeners are told only after the container holds the new value.
                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, value);
                }
            }
        }

        private readonly PlcContainer container;

        private readonly string name;

        public event ValueChangedEventHandler ValueChanged;
        /// <param name="writeUserParamOutput">The instance invoking the event.</param>
        /// <param name="value">The new value of the property.</param>
        public delegate void ValueChangedEventHandler(SimulationWriteUserParameterBlockValueView writeUserParamOutput, string value);
    }
}
