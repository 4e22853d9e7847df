/*
 * Builds the content of the PLC simulation panel from a PlcContainer when the view is created:
 * drive status functions, input and output views for the container's blocks, and three drive
 * parameter views. Register-backed inputs and outputs are deduplicated by register name and sorted
 * by name, with numeric suffixes compared as numbers. The block-based views are appended after
 * that sort in container order. The handlers for P1-01, P1-09 and P1-10 keep MotorPoles,
 * DisplayGear and InternalValue consistent with one another whenever one of the parameters
 * changes.
 */
namespace Elrivia.Plc
{
    using System;
    using System.Collections.Generic;
    using DriveSupport;

    /// <summary>
    /// A view that is shown when a simulation container is simulated.
    /// </summary>
    public class SimulationView
    {
        private readonly PlcContainer container;
        /// <summary>
        /// A value indicating if drive status functions are shown in the simulation.
        /// </summary>
        public bool ShowDriveStatus { get; }
        /// <summary>
        /// A value indicating if values are shown in hexadecimal form.
        /// </summary>
        public bool ShowHexValue {
            // ShowHexValue and ReserveInputSetting pass straight through to the container, so
            // every view built on the same container sees the same settings.
            get {
                return container.ShowHexValue;
            }
            set {
                container.ShowHexValue = value;
            }
        }

        public bool ReserveInputSetting
        {
            get
            {
                return container.ReserveInput;
            }
            set
            {
                container.ReserveInput = value;
            }
        }

        /// <summary>
        /// The Unit of the values to be simulated
        /// </summary>
        public string Unit { get; private set; }
        /// <summary>
        /// The maximum value that is allowed to supply the motor with.
        /// </summary>
        public int InternalMaxSpeedValue
        {
            get
            {
                return container.InternalMaxSpeedValue;
            }
        }
        /// <summary>
        /// Gets the user block values
        /// 101 (Frequency),
        /// 109 (Maximum Frequency)
        /// 110 (Motor Pole)
        /// for simulation
        /// </summary>
        public IEnumerable<SimulationParameterView> SimulationParameters
        {
            get
            {
                return this.simulationParameters;
            }
        }

        /// <summary>
        /// Derived as floor(60 * P1-09 / P1-10). It is 0 when P1-10 is 0 or larger than 60 * P1-09,
        /// and P1-01 is then converted with a factor of 60 instead.
        /// </summary>
        private int MotorPoles;

        /// <summary>
        /// Divisor derived from P1-09 in Param109ValueChanged: 1 up to 100, 2 above 100, and 4
        /// above 200.
        /// </summary>
        private int DisplayGear = 1;

        /// <summary>
        /// P1-01 expressed in the internal unit. It is 60 * P1-01 / DisplayGear when MotorPoles is
        /// 0, and P1-01 * MotorPoles / DisplayGear otherwise.
        /// </summary>
        private int InternalValue = 3000;

        private readonly SimulationParameterView param101;
        private readonly SimulationParameterView param109;
        private readonly SimulationParameterView param110;

        /// <summary>
        /// Filled only in the constructor, and left empty when ShowDriveStatus is false.
        /// </summary>
        private readonly List<SimulationDriveStatusView> simulationDriveStatusFunctions = new List<SimulationDriveStatusView>();
        /// <summary>
        /// The simulation inputs shown in the plc simulation panel
        /// </summary>
        private readonly List<SimulationInputView> simulationInputs = new List<SimulationInputView>();
        /// <summary>
        /// The simulation outputs shown in the plc simulation panel
        /// </summary>
        private readonly List<SimulationOutputView> simulationOutputs = new List<SimulationOutputView>();
        /// <summary>
        /// The simulationparameters used in the plc simulation panel
        /// The parameters:
        /// 1-01 Frequency
        /// 1-09 Maximum Frequency
        /// 1-10 Motor Pole
        /// </summary>
        private readonly List<SimulationParameterView> simulationParameters = new List<SimulationParameterView>();

        public SimulationView(PlcContainer container)
        {
            this.container = container;
            List<PlcContainer.DriveStatusElements> elements = container.HasMotorStatusFunction;
            // ShowDriveStatus is true exactly when the container reports at least one drive status
            // element.
            if (elements.Count > 0)
            {
                ShowDriveStatus = true;
                // Paired elements such as Stop and Run map to one combined function view. Each
                // function is therefore added at most once, in this fixed order, whatever the
                // order of the list.
                if (elements.Contains(PlcContainer.DriveStatusElements.Stop) || elements.Contains(PlcContainer.DriveStatusElements.Run))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.RunningStopped, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.Trip) || elements.Contains(PlcContainer.DriveStatusElements.Healthy))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.TrippedHealthy, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.Auto) || elements.Contains(PlcContainer.DriveStatusElements.Hand))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.AutoHand, container));
                if(elements.Contains(PlcContainer.DriveStatusElements.Inhibit))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.Inhibit, container));
                if(elements.Contains(PlcContainer.DriveStatusElements.External))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.External24V, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.Fire))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.Fire, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.Standby))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.Standby, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.UdcOTorq))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.UOTorq, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.PumpInVDCStir))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.PumpStir, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.MainlossRegulation))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.Mainloss, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.Overload))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.Overload, container));
                if (elements.Contains(PlcContainer.DriveStatusElements.Foldback))
                    simulationDriveStatusFunctions.Add(new SimulationDriveStatusView(SimulationDriveStatusView.Functions.Foldback, container));
            }
            else
            {
                ShowDriveStatus = false;
            }

            // Each handler reads or writes the other parameter views, so all three are created
            // before the subscriptions are made.
            param101 = new SimulationParameterView(SimulationParameterView.ParameterList.P1_01, container);
            param109 = new SimulationParameterView(SimulationParameterView.ParameterList.P1_09, container);
            param110 = new SimulationParameterView(SimulationParameterView.ParameterList.P1_10, container);
            param101.ValueChanged += new SimulationParameterView.PLCParameterChangedEventHandler(this.Param101ValueChanged);
            param109.ValueChanged += new SimulationParameterView.PLCParameterChangedEventHandler(this.Param109ValueChanged);
            param110.ValueChanged += new SimulationParameterView.PLCParameterChangedEventHandler(this.Param110ValueChanged);

            simulationParameters.Add(param101);
            simulationParameters.Add(param109);
            simulationParameters.Add(param110);
            // Only ConstantInput and DataInput blocks produce views here; the switch skips every
            // other block type.
            foreach (PlcContainerFunctionBlock containerFunctionBlock in container.Blocks)
            {
                // The block's wrapper type decides the view kind. Its RegisterWrapper is read only
                // for the two handled types.
                PlcEntryWrapper entryWrapper = containerFunctionBlock.Wrapper;
                switch (entryWrapper.BlockType)
                {
                    case plcEntryType.ConstantInput:
                        if (entryWrapper.PlcEntry.id != 251)
                        {
                            PlcRegisterEntryWrapper registerWrapper = entryWrapper.RegisterWrapper;
                            // Data registers become numeric input views and the rest become on/off
                            // views, and both kinds share one list.
                            if (registerWrapper.isData)
                            {
                                bool isIncluded = false;
                                // A linear scan of the inputs so far: a register name already
                                // present, from either kind of input, is not added again, so the
                                // first block with a given name wins.
                                foreach (SimulationInputView view in simulationInputs)
                                {
                                    if (registerWrapper.RegisterName == view.Name)
                                    {
                                        isIncluded = true;
                                    }
                                }

                                if (!isIncluded)
                                {
                                    simulationInputs.Add(new SimulationDataInputView(registerWrapper));
                                }
                            }
                            else
                            {
                                bool isIncluded = false;
                                foreach (SimulationInputView view in simulationInputs)
                                {
                                    if (registerWrapper.RegisterName == view.Name)
                                    {
                                        isIncluded = true;
                                    }
                                }

                                if (!isIncluded)
                                {
                                    simulationInputs.Add(new SimulationLogicInputView(registerWrapper));
                                }
                            }
                        }
                        break;
                    // DataInput blocks become output views, with the same first-wins deduplication
                    // by register name applied to the outputs list.
                    case plcEntryType.DataInput:
                        PlcRegisterEntryWrapper registerWrapper2 = entryWrapper.RegisterWrapper;
                        if (registerWrapper2.isData)
                        {
                            bool isIncluded = false;
                            foreach (SimulationOutputView view in simulationOutputs)
                            {
                                if (registerWrapper2.RegisterName == view.Name)
                                {
                                    isIncluded = true;
                                }
                            }

                            if (!isIncluded)
                            {
                                simulationOutputs.Add(new SimulationDataOutputView(registerWrapper2, container));
                            }
                        }
                        else
                        {
                            bool isIncluded = false;
                            foreach (SimulationOutputView view in simulationOutputs)
                            {
                                if (registerWrapper2.RegisterName == view.Name)
                                {
                                    isIncluded = true;
                                }
                            }

                            if (!isIncluded)
                            {
                                simulationOutputs.Add(new SimulationLogicOutputView(registerWrapper2, container));
                            }
                        }
                        break;
                }
            }

            // Only the register views added so far are sorted. The views appended below keep the
            // container's order and always follow them.
            simulationInputs.Sort(SimulationInputComparer);
            simulationOutputs.Sort(SimulationOutputComparer);

            // Button, read memory and read parameter views are not deduplicated, so a name listed
            // twice in the container yields two views.
            foreach (string name in container.ButtonList)
            {
                simulationInputs.Add(new SimulationButtonStatusView(name, container));
            }

            foreach (string name in container.ReadMemoryBlock)
            {
                simulationInputs.Add(new SimulationReadBlockValueView(name, container));
            }

            foreach (string name in container.ReadParameterBlock)
            {
                simulationInputs.Add(new SimulationReadParameterBlockValueView(name, container));
            }

            string title = container.TripCodeBlock;
            // A trip code view is added only when the container's trip code block name is
            // non-empty.
            if (!(title == ""))
            {
                simulationInputs.Add(new SimulationTripCodeView(title, container));
            }

            if (container.HasDisplayValueBlock)
            {
                simulationOutputs.Add(new SimulationDisplayValueOutputView(container));
            }

            // Write memory and write parameter outputs are appended in the same way, after the
            // display value output when there is one.
            foreach (string name in container.WriteMemoryBlock)
            {
                simulationOutputs.Add(new SimulationWriteUserParameterBlockValueView(name, container));
            }

            foreach (string name in container.WriteParameterBlock)
            {
                simulationOutputs.Add(new SimulationWriteParameterBlockValueView(name, container));
            }
        }

        /// <summary>
        /// The input, output and drive status lists are fixed after construction; only the
        /// parameter list is rebuilt later.
        /// </summary>
        public IEnumerable<SimulationInputView> SimulationInputs => simulationInputs;

        public IEnumerable<SimulationOutputView> SimulationOutputs => simulationOutputs;

        public IEnumerable<SimulationDriveStatusView> SimulationDriveStatusFunctions => simulationDriveStatusFunctions;

        private static int SimulationInputComparer(SimulationInputView inputA, SimulationInputView inputB)
        {
            return NameComparer(inputA.Name, inputB.Name);
        }

        private static int SimulationOutputComparer(SimulationOutputView outputA, SimulationOutputView outputB)
        {
            return NameComparer(outputA.Name, outputB.Name);
        }

        /// <summary>
        /// Splits each name into a prefix and its trailing digits, then compares the prefixes with
        /// the culture-aware string.Compare. Only when the prefixes are equal are the digits
        /// compared as numbers, so "Input10" against "Input2" gives 1 and Input2 sorts first.
        /// </summary>
        private static int NameComparer(string nameA, string nameB)
        {
            char[] removeDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            string preA = nameA.TrimEnd(removeDigits);
            string numA = nameA.Substring(preA.Length);
            string preB = nameB.TrimEnd(removeDigits);
            string numB = nameB.Substring(preB.Length);

            int compRes = string.Compare(preA, preB);
            if (compRes == 0)
            {
                try
                {
                    // When a name has no trailing digits, converting the empty string throws
                    // FormatException, and the names count as equal, just as they do for equal
                    // numbers.
                    int intA = System.Convert.ToInt32(numA);
                    int intB = System.Convert.ToInt32(numB);
                    compRes = Math.Sign(intA - intB);
                }
                catch (FormatException)
                {
                }
            }

            return compRes;
        }

        /// <summary>
        /// Recomputes InternalValue from the new P1-01. With MotorPoles 0, DisplayGear 1 and P1-01
        /// at 50, InternalValue becomes 60 * 50 / 1 = 3000.
        /// </summary>
        private void Param101ValueChanged(object sender, EventArgs e)
        {
            if (this.MotorPoles != 0)
            {
                var speed = this.param101.Value;
                this.InternalValue = (int)((speed * (double)this.MotorPoles) / (double)this.DisplayGear);
            }
            else
            {
                this.InternalValue = (int)(60 * this.param101.Value / this.DisplayGear);
            }

            this.ReloadSimulationParameters();
        }

        private void Param109ValueChanged(object sender, EventArgs e)
        {
            // The thresholds are exclusive: a P1-09 of 200 still gives 2, and 201 gives 4.
            if (this.param109.Value > 200)
            {
                this.DisplayGear = 4;
            }
            else if (this.param109.Value > 100)
            {
                this.DisplayGear = 2;
            }
            else
            {
                this.DisplayGear = 1;
            }

            // A new P1-09 clears P1-10 and the pole count and sets P1-01 to the new maximum.
            // InternalValue is then computed with the factor 60, so a P1-09 of 150 gives
            // DisplayGear 2 and 60 * 150 / 2 = 4500.
            this.MotorPoles = 0;

            this.param110.Value = 0;
            this.param101.Value = this.param109.Value;
            // This uses the DisplayGear set above, so the gear has to be chosen before this line
            // runs.
            this.InternalValue = (int)(60 * this.param101.Value / this.DisplayGear);

            this.ReloadSimulationParameters();
        }

        private void Param110ValueChanged(object sender, EventArgs e)
        {
            // A P1-10 of 0 restores the same state that a P1-09 change leaves: no poles, and P1-01
            // equal to P1-09.
            if (this.param110.Value == 0)
            {
                this.MotorPoles = 0;
                this.param101.Value = this.param109.Value;
                this.InternalValue = (int)(60 * this.param101.Value / this.DisplayGear);
            }
            else
            {
                // With a P1-09 of 50 and a P1-10 of 1500, MotorPoles is floor(3000 / 1500) = 2.
                // P1-01 is then recomputed from the unchanged InternalValue, so 3000 * 1 / 2 =
                // 1500.
                this.MotorPoles = (int)Math.Floor((60 * this.param109.Value) / this.param110.Value);
                // Integer division: 3000 * 1 / 750 = 4; the division is by the derived value,
                // or by 60 when that value is 0 (P1-10 exceeds 60 * P1-09).
                this.param101.Value = (this.InternalValue * this.DisplayGear) / (this.MotorPoles != 0 ? this.MotorPoles : 60);
            }

            // P1-10 sets the P1-01 unit (Hz or rpm), which P1-01 reports even when its value stays.
            this.param101.PLCParameterValueChanged(this, EventArgs.Empty);
            this.ReloadSimulationParameters();
        }

        /// <summary>
        /// Rebuilds the list with the same three instances, in the P1-01, P1-09, P1-10 order the
        /// constructor used.
        /// </summary>
        private void ReloadSimulationParameters()
        {
            this.simulationParameters.Clear();
            this.simulationParameters.Add(this.param101);
            this.simulationParameters.Add(this.param109);
            this.simulationParameters.Add(this.param110);
        }
    }
}
