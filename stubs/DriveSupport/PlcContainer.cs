// Stand-in for the maker's drive-communication library (not available): the PLC program of a
// drive, built block by block from the editor's diagram, compiled to the bytes that are
// downloaded, and simulated in memory (no drive is needed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DriveSupport
{
    public delegate void PlcContainerEventHandler(PlcContainer sender);

    public delegate void ParamBlockValueChangedEventHandler(PlcContainer sender, PlcContainerFunctionBlock block);

    public delegate void PlcSimulationErrorEventHandler(bool error);

    public class PlcContainer
    {
        public enum DriveStatusElements
        {
            Stop,
            Run,
            Trip,
            Healthy,
            Auto,
            Hand,
            Inhibit,
            External,
            Fire,
            Standby,
            UdcOTorq,
            PumpInVDCStir,
            MainlossRegulation,
            Overload,
            Foldback
        }

        private const int RamBytesPerBlock = 4;
        private const int RamBytesPerPin = 2;

        private readonly List<PlcContainerFunctionBlock> blocks = new List<PlcContainerFunctionBlock>();
        private plcDescription description;
        private int programId;
        private int programVersion;
        private bool locked;
        private byte[] code;
        private bool linkError;
        private bool hasError;
        private bool simulating;
        private bool running;
        private bool scanning;
        private readonly Dictionary<string, int> writtenParameters = new Dictionary<string, int>();
        private readonly Dictionary<string, decimal> writtenMemory = new Dictionary<string, decimal>();
        private readonly Dictionary<DriveStatusElements, bool> driveStatus = new Dictionary<DriveStatusElements, bool>();

        internal PlcContainer(plcDescription description)
        {
            currentPlcDef = description;
            ProgramName = "";
            ParamP101 = 50.0;
            ParamP109 = 50.0;
            RegisterButtonStatus = new Dictionary<string, bool>();
            RegisterReadMemory = new Dictionary<string, decimal>();
            RegisterReadParameter = new Dictionary<string, int>();
            DisplayDescriptionAndValue = new Dictionary<string, string>();
        }

        public event PlcContainerEventHandler OutputValueChanged;

        public event PlcContainerEventHandler DriveDescriptionChanged;

        public event ParamBlockValueChangedEventHandler WriteParamValueChanged;

        public event DriveSupport.UserParamBlockValueChangedEventHandler WriteUserParamValueChanged;

        public event PlcSimulationErrorEventHandler SimulationErrorChanged;

        /// <summary>The PLC definition the program is built from; setting it renews the registers.</summary>
        public plcDescription currentPlcDef
        {
            get { return description; }
            set
            {
                description = value;
                RegisterArray = (value.register ?? new plcRegister[0]).Select(r => new PlcRegisterEntryWrapper(r)).ToArray();
                foreach (PlcRegisterEntryWrapper register in RegisterArray)
                    register.Written += OnInputChanged;
            }
        }

        public PlcRegisterEntryWrapper[] RegisterArray { get; private set; }

        public IEnumerable<PlcContainerFunctionBlock> Blocks
        {
            get { return blocks; }
        }

        public string ProgramName { get; set; }

        public bool ShowHexValue { get; set; }

        public bool ReserveInput { get; set; }

        // ---- building the program ----

        public void ClearPLC()
        {
            blocks.Clear();
            linkError = false;
            code = null;
        }

        /// <summary>Sets the program ID.</summary>
        public void V0STPMID(int id)
        {
            programId = id;
            code = null;
        }

        /// <summary>Sets the program version.</summary>
        public void V9STPMVN(int version)
        {
            programVersion = version;
            code = null;
        }

        /// <summary>Adds a block to the program.</summary>
        public PlcContainerFunctionBlock O3ADBK(PlcEntryWrapper entryWrapper)
        {
            var block = new PlcContainerFunctionBlock(entryWrapper);
            blocks.Add(block);
            code = null;
            return block;
        }

        /// <summary>Marks an output pin as meant to stay unconnected.</summary>
        public void DisablePin(PlcContainerFunctionBlock block, plcPin pin)
        {
            int index = block.Wrapper.ValidOutputPins.IndexOf(pin);
            if (index < 0)
                throw new ArgumentException("Not an output pin of the block", nameof(pin));
            block.OutputUsed[index] = true;
            code = null;
        }

        /// <summary>Links an output pin of one block to an input pin of another.</summary>
        public void V3ADLK(PlcContainerFunctionBlock sourceBlock, plcPin sourcePin, PlcContainerFunctionBlock targetBlock, plcPin targetPin)
        {
            int output = sourceBlock.Wrapper.ValidOutputPins.IndexOf(sourcePin);
            int input = targetBlock.Wrapper.ValidInputPins.IndexOf(targetPin);
            if (output < 0 || input < 0)
                throw new ArgumentException("Pin does not belong to its block");
            // An input fed twice or a data pin fed by a logic pin (or the reverse) makes the program invalid.
            if (targetBlock.Sources[input] != null || sourcePin.type != targetPin.type)
                linkError = true;
            targetBlock.Sources[input] = sourceBlock;
            targetBlock.SourcePins[input] = output;
            sourceBlock.OutputUsed[output] = true;
            code = null;
        }

        /// <summary>
        /// The program is valid when every input pin is linked, every function output is linked
        /// or marked unconnected, every input and output block has a register, and the compiled
        /// program fits the drive's memory.
        /// </summary>
        public bool isValid()
        {
            if (linkError)
                return false;
            foreach (PlcContainerFunctionBlock block in blocks)
            {
                if (block.Sources.Any(source => source == null))
                    return false;
                plcEntryType type = block.Wrapper.BlockType;
                if (type == plcEntryType.FunctionBlock && block.OutputUsed.Any(used => !used))
                    return false;
                if ((type == plcEntryType.ConstantInput || type == plcEntryType.DataInput) && block.Wrapper.RegisterWrapper.IsEmpty)
                    return false;
            }
            MemoryUsage(out int flashSize, out int flashUsed, out int ramSize, out int ramUsed);
            return flashUsed <= flashSize && ramUsed <= ramSize;
        }

        public void MemoryUsage(out int maxEPFsize, out int maxEEOTsize, out int maxCPMsize, out int cpmoffset)
        {
            maxEPFsize = description.flashSize;
            maxEEOTsize = BG3CECE.Length;
            maxCPMsize = description.ramSize;
            cpmoffset = blocks.Sum(block => RamBytesPerBlock + RamBytesPerPin * block.Outputs.Length);
        }

        public int CompilerMinVersion()
        {
            return description.compilerVersion;
        }

        public int MinVersionRequested()
        {
            return blocks.Count == 0 ? 0 : blocks.Max(block => block.Wrapper.PlcEntry.minVersion);
        }

        /// <summary>Compiles the program.</summary>
        public void V11CEPM()
        {
            code = Compile();
        }

        /// <summary>Locks the compiled program against reading back.</summary>
        public void V7LKCTPM(bool lockProgram)
        {
            locked = lockProgram;
            code = null;
        }

        /// <summary>The compiled program.</summary>
        public byte[] BG3CECE
        {
            get { return code ?? (code = Compile()); }
        }

        /// <summary>
        /// Program bytes: ID, version, lock flag and block count, then per block in execution order
        /// its entry id, flags, the block and pin feeding each input, its property values,
        /// register, constant and tables.
        /// </summary>
        private byte[] Compile()
        {
            List<PlcContainerFunctionBlock> order = ExecutionOrder();
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((short)programId);
            writer.Write((short)programVersion);
            writer.Write(locked);
            writer.Write((short)order.Count);
            foreach (PlcContainerFunctionBlock block in order)
            {
                PlcEntryWrapper wrapper = block.Wrapper;
                writer.Write((short)wrapper.PlcEntry.id);
                writer.Write((byte)((wrapper.HasEnableInput ? 1 : 0) | (wrapper.UnsignedBlock ? 2 : 0)));
                writer.Write((byte)block.Inputs.Length);
                for (int input = 0; input < block.Inputs.Length; input++)
                {
                    writer.Write((short)order.IndexOf(block.Sources[input]));
                    writer.Write((byte)block.SourcePins[input]);
                }
                writer.Write((byte)block.Outputs.Length);
                List<double> properties = wrapper.PropertyValues.ToList();
                writer.Write((byte)properties.Count);
                foreach (double value in properties)
                    writer.Write((int)value);
                writer.Write((short)Array.IndexOf(RegisterArray, wrapper.RegisterWrapper));
                writer.Write(wrapper.RegisterWrapper.getValue());
                foreach (PlcFunctionBlockLoopUp row in wrapper.LookUpList ?? new List<PlcFunctionBlockLoopUp>())
                    writer.Write(row.Value);
                foreach (PlcFunctionBlockInterpolation row in wrapper.InterpolationList ?? new List<PlcFunctionBlockInterpolation>())
                {
                    writer.Write(row.Index);
                    writer.Write(row.Value);
                }
            }
            writer.Flush();
            return stream.ToArray();
        }

        private List<PlcContainerFunctionBlock> ExecutionOrder()
        {
            return blocks.OrderBy(block => block.Wrapper.Sequence_ID).ToList();
        }

        // ---- what the program holds, for the simulation panel ----

        public List<DriveStatusElements> HasMotorStatusFunction
        {
            get
            {
                var elements = new List<DriveStatusElements>();
                foreach (PlcContainerFunctionBlock block in BlocksOf("DRIVESTATUS"))
                {
                    foreach (plcPin pin in block.Wrapper.ValidOutputPins)
                    {
                        if (Enum.TryParse(pin.label, out DriveStatusElements element) && !elements.Contains(element))
                            elements.Add(element);
                    }
                }
                return elements;
            }
        }

        public List<string> ButtonList
        {
            get { return NamesOf("BUTTON"); }
        }

        public List<string> ReadMemoryBlock
        {
            get { return NamesOf("READUSERPARAM"); }
        }

        public List<string> WriteMemoryBlock
        {
            get { return NamesOf("WRITEUSERPARAM"); }
        }

        public List<string> ReadParameterBlock
        {
            get { return NamesOf("READPARAM"); }
        }

        public List<string> WriteParameterBlock
        {
            get { return NamesOf("WRITEPARAM"); }
        }

        /// <summary>The name of the trip code block, "" when the program has none.</summary>
        public string TripCodeBlock
        {
            get { return NamesOf("TRIPCODE").FirstOrDefault() ?? ""; }
        }

        public bool HasDisplayValueBlock
        {
            get { return BlocksOf("DISPLAY").Any(); }
        }

        private IEnumerable<PlcContainerFunctionBlock> BlocksOf(string function)
        {
            return blocks.Where(block => block.Wrapper.BlockType == plcEntryType.FunctionBlock && block.Wrapper.PlcEntry.function == function);
        }

        private List<string> NamesOf(string function)
        {
            return BlocksOf(function).Select(BlockName).Distinct().ToList();
        }

        /// <summary>The block's caption and number, e.g. "User parameter 3".</summary>
        private static string BlockName(PlcContainerFunctionBlock block)
        {
            return block.Wrapper.PlcEntry.caption + " " + (int)block.Wrapper.GetProperty("Number");
        }

        // ---- simulation ----

        public bool HasError
        {
            get { return hasError; }
            set
            {
                if (value != hasError)
                {
                    hasError = value;
                    SimulationErrorChanged?.Invoke(hasError);
                }
            }
        }

        /// <summary>Enters simulation (from rest all pins are 0) and runs it or holds it paused.</summary>
        public void Simulate(bool run)
        {
            if (!simulating)
            {
                simulating = true;
                ResetPins();
            }
            running = run;
            if (running)
                Scan();
        }

        public void PauseSimulation()
        {
            running = false;
        }

        public void StopSimulation()
        {
            running = false;
            ResetPins();
        }

        public void ExitSimulation()
        {
            running = false;
            simulating = false;
            ResetPins();
        }

        private void ResetPins()
        {
            foreach (PlcContainerFunctionBlock block in blocks)
            {
                Array.Clear(block.Inputs, 0, block.Inputs.Length);
                for (int output = 0; output < block.Outputs.Length; output++)
                    block.SetOutput(output, 0);
            }
        }

        private void OnInputChanged(PlcRegisterEntryWrapper register, int value)
        {
            OnInputChanged();
        }

        private void OnInputChanged()
        {
            if (running && !scanning)
                Scan();
        }

        /// <summary>
        /// Runs the program in execution order until no output changes; a program that does not
        /// settle (a loop that keeps toggling) sets HasError.
        /// </summary>
        private void Scan()
        {
            scanning = true;
            try
            {
                List<PlcContainerFunctionBlock> order = ExecutionOrder();
                bool settled = false;
                for (int pass = 0; pass <= order.Count + 1 && !settled; pass++)
                {
                    settled = true;
                    foreach (PlcContainerFunctionBlock block in order)
                    {
                        if (Execute(block))
                            settled = false;
                    }
                }
                if (!settled)
                    HasError = true;
            }
            finally
            {
                scanning = false;
            }
            OutputValueChanged?.Invoke(this);
        }

        /// <summary>Runs one block; returns whether one of its outputs changed.</summary>
        private bool Execute(PlcContainerFunctionBlock block)
        {
            for (int input = 0; input < block.Inputs.Length; input++)
            {
                PlcContainerFunctionBlock source = block.Sources[input];
                block.Inputs[input] = source == null ? 0 : source.Outputs[block.SourcePins[input]];
            }

            PlcEntryWrapper wrapper = block.Wrapper;
            int first = wrapper.HasEnableInput ? 1 : 0;
            // A block whose enable input is off keeps its outputs.
            if (first == 1 && block.Inputs[0] == 0)
                return false;
            int[] inputs = block.Inputs.Skip(first).ToArray();

            switch (wrapper.BlockType)
            {
                case plcEntryType.ConstantInput:
                    return block.Outputs.Length > 0 && block.SetOutput(0, wrapper.RegisterWrapper.getValue());
                case plcEntryType.DataInput:
                    if (!wrapper.RegisterWrapper.IsEmpty && inputs.Length > 0)
                        wrapper.RegisterWrapper.setValue(inputs[0]);
                    return false;
                case plcEntryType.FunctionBlock:
                    return ExecuteFunction(block, inputs);
                default:
                    // Link and subroutine connectors hand their inputs on.
                    bool changed = false;
                    for (int output = 0; output < block.Outputs.Length && output < inputs.Length; output++)
                        changed |= block.SetOutput(output, inputs[output]);
                    return changed;
            }
        }

        private bool ExecuteFunction(PlcContainerFunctionBlock block, int[] inputs)
        {
            PlcEntryWrapper wrapper = block.Wrapper;
            string name = BlockName(block);
            switch (wrapper.PlcEntry.function)
            {
                case "AND":
                    return block.SetOutput(0, inputs.All(value => value != 0) ? 1 : 0);
                case "OR":
                    return block.SetOutput(0, inputs.Any(value => value != 0) ? 1 : 0);
                case "XOR":
                    return block.SetOutput(0, inputs.Count(value => value != 0) % 2);
                case "NOT":
                    return block.SetOutput(0, inputs[0] == 0 ? 1 : 0);
                case "ADD":
                    return block.SetOutput(0, Limit(wrapper, inputs.Sum(value => (long)value)));
                case "SUB":
                    return block.SetOutput(0, Limit(wrapper, (long)inputs[0] - inputs[1]));
                case "MUL":
                    return block.SetOutput(0, Limit(wrapper, (long)inputs[0] * inputs[1]));
                case "GT":
                    return block.SetOutput(0, inputs[0] > inputs[1] ? 1 : 0);
                case "EQ":
                    return block.SetOutput(0, inputs[0] == inputs[1] ? 1 : 0);
                case "DRIVESTATUS":
                    bool changed = false;
                    for (int output = 0; output < block.Outputs.Length; output++)
                    {
                        if (Enum.TryParse(wrapper.ValidOutputPins[output].label, out DriveStatusElements element))
                            changed |= block.SetOutput(output, GetDriveStatus(element) ? 1 : 0);
                    }
                    return changed;
                case "BUTTON":
                    return block.SetOutput(0, RegisterButtonStatus.TryGetValue(name, out bool pressed) && pressed ? 1 : 0);
                case "READUSERPARAM":
                    RegisterReadMemory.TryGetValue(name, out decimal memory);
                    return block.SetOutput(0, (int)(memory * (decimal)Math.Pow(10, Decimals(wrapper))));
                case "WRITEUSERPARAM":
                    decimal written = inputs[0] / (decimal)Math.Pow(10, Decimals(wrapper));
                    if (!writtenMemory.TryGetValue(name, out decimal old) || old != written)
                    {
                        writtenMemory[name] = written;
                        RegisterReadMemory[name] = written;
                        WriteUserParamValueChanged?.Invoke(this, block);
                    }
                    return false;
                case "READPARAM":
                    RegisterReadParameter.TryGetValue(name, out int parameter);
                    return block.SetOutput(0, parameter);
                case "WRITEPARAM":
                    if (!writtenParameters.TryGetValue(name, out int oldParameter) || oldParameter != inputs[0])
                    {
                        writtenParameters[name] = inputs[0];
                        WriteParamValueChanged?.Invoke(this, block);
                    }
                    return false;
                case "TRIPCODE":
                    // The drive trips with the set code while the input is on.
                    IsDriveTripped = inputs[0] != 0 && RegisterTripCode != 0;
                    return false;
                case "DISPLAY":
                    string text = inputs[0].ToString();
                    if (!DisplayDescriptionAndValue.TryGetValue(wrapper.PlcEntry.caption, out string shown) || shown != text)
                    {
                        DisplayDescriptionAndValue.Clear();
                        DisplayDescriptionAndValue[wrapper.PlcEntry.caption] = text;
                        DriveDescriptionChanged?.Invoke(this);
                    }
                    return false;
                case "LOOKUP":
                    // The input picks the table row; outside the table gives 0.
                    List<PlcFunctionBlockLoopUp> rows = wrapper.LookUpList ?? new List<PlcFunctionBlockLoopUp>();
                    return block.SetOutput(0, inputs[0] >= 0 && inputs[0] < rows.Count ? rows[inputs[0]].Value : 0);
                case "INTERPOLATE":
                    return block.SetOutput(0, Interpolate(wrapper.InterpolationList, inputs[0]));
                case "READMODBUS":
                case "WRITEMODBUS":
                    // No Modbus device is on the simulated link.
                    return false;
                default:
                    throw new NotSupportedException("Unknown function " + wrapper.PlcEntry.function);
            }
        }

        private static int Limit(PlcEntryWrapper wrapper, long value)
        {
            long min = wrapper.UnsignedBlock ? 0 : short.MinValue;
            long max = wrapper.UnsignedBlock ? ushort.MaxValue : short.MaxValue;
            return (int)Math.Max(min, Math.Min(max, value));
        }

        /// <summary>Straight line between the two table points around the input, held flat outside them.</summary>
        private static int Interpolate(List<PlcFunctionBlockInterpolation> table, int input)
        {
            List<PlcFunctionBlockInterpolation> points = (table ?? new List<PlcFunctionBlockInterpolation>()).OrderBy(point => point.Index).ToList();
            if (points.Count == 0)
                return 0;
            if (input <= points[0].Index)
                return points[0].Value;
            for (int i = 1; i < points.Count; i++)
            {
                if (input <= points[i].Index)
                    return points[i - 1].Value + (int)((long)(points[i].Value - points[i - 1].Value) * (input - points[i - 1].Index) / (points[i].Index - points[i - 1].Index));
            }
            return points[points.Count - 1].Value;
        }

        private static int Decimals(PlcEntryWrapper wrapper)
        {
            return (int)wrapper.GetProperty("Decimals");
        }

        private PlcContainerFunctionBlock FindBlock(string function, string name)
        {
            return BlocksOf(function).FirstOrDefault(block => BlockName(block) == name);
        }

        // ---- simulated buttons, memory, parameters, trip code and display ----

        public Dictionary<string, bool> RegisterButtonStatus { get; }

        public void SetButtonStatus(string name, bool pressed)
        {
            RegisterButtonStatus[name] = pressed;
            OnInputChanged();
        }

        /// <summary>The user parameter memory of the drive.</summary>
        public Dictionary<string, decimal> RegisterReadMemory { get; }

        public int GetDecimalValueAndSignFlagFromReadUserParamBlock(string name, ref bool signed)
        {
            PlcContainerFunctionBlock block = FindBlock("READUSERPARAM", name);
            if (block == null)
                return 0;
            signed = !block.Wrapper.UnsignedBlock;
            return Decimals(block.Wrapper);
        }

        public string GetValueFromReadUserParamBlock(string name)
        {
            return RegisterReadMemory.TryGetValue(name, out decimal value) ? value.ToString() : "0";
        }

        public void SetValueForReadUserParamBlock(string name, decimal value)
        {
            RegisterReadMemory[name] = value;
            OnInputChanged();
        }

        /// <summary>The value a user-parameter write block put in memory, "" for any other block.</summary>
        public string SetValueForSaveUserParamBlock(string name, PlcContainerFunctionBlock block)
        {
            if (block.Wrapper.PlcEntry.function != "WRITEUSERPARAM" || BlockName(block) != name)
                return "";
            return writtenMemory[name].ToString();
        }

        /// <summary>The drive parameters the program reads or writes.</summary>
        public Dictionary<string, int> RegisterReadParameter { get; }

        public int GetParameterBlockValue(string name)
        {
            if (writtenParameters.TryGetValue(name, out int written) && FindBlock("WRITEPARAM", name) != null)
                return written;
            return RegisterReadParameter.TryGetValue(name, out int value) ? value : 0;
        }

        public void SetParameterBlockValue(string name, int value)
        {
            if (FindBlock("WRITEPARAM", name) != null)
                writtenParameters[name] = value;
            RegisterReadParameter[name] = value;
            OnInputChanged();
        }

        /// <summary>The value a parameter write block wrote, "" for any other block.</summary>
        public string WriteParamValue(string name, PlcContainerFunctionBlock block)
        {
            if (block.Wrapper.PlcEntry.function != "WRITEPARAM" || BlockName(block) != name)
                return "";
            return writtenParameters[name].ToString();
        }

        public int RegisterTripCode { get; private set; }

        public int GetTripCodeBlockValue()
        {
            return RegisterTripCode;
        }

        public void SetTripCodeBlockValue(int value)
        {
            RegisterTripCode = value;
            OnInputChanged();
        }

        public Dictionary<string, string> DisplayDescriptionAndValue { get; }

        // ---- simulated drive state ----

        private bool GetDriveStatus(DriveStatusElements element)
        {
            switch (element)
            {
                case DriveStatusElements.Stop:
                    return !GetStatus(DriveStatusElements.Run);
                case DriveStatusElements.Healthy:
                    return !GetStatus(DriveStatusElements.Trip);
                case DriveStatusElements.Hand:
                    return !GetStatus(DriveStatusElements.Auto);
                default:
                    return GetStatus(element);
            }
        }

        private bool GetStatus(DriveStatusElements element)
        {
            return driveStatus.TryGetValue(element, out bool state) && state;
        }

        private void SetStatus(DriveStatusElements element, bool state)
        {
            if (GetStatus(element) != state)
            {
                driveStatus[element] = state;
                OnInputChanged();
            }
        }

        public bool IsDriveRunning
        {
            get { return GetStatus(DriveStatusElements.Run); }
            set { SetStatus(DriveStatusElements.Run, value); }
        }

        public bool IsDriveTripped
        {
            get { return GetStatus(DriveStatusElements.Trip); }
            set { SetStatus(DriveStatusElements.Trip, value); }
        }

        public bool IsDriveAutoInMode
        {
            get { return GetStatus(DriveStatusElements.Auto); }
            set { SetStatus(DriveStatusElements.Auto, value); }
        }

        public bool IsDriveInhibited
        {
            get { return GetStatus(DriveStatusElements.Inhibit); }
            set { SetStatus(DriveStatusElements.Inhibit, value); }
        }

        public bool IsDriveInExternal24VMode
        {
            get { return GetStatus(DriveStatusElements.External); }
            set { SetStatus(DriveStatusElements.External, value); }
        }

        public bool IsDriveInFireMode
        {
            get { return GetStatus(DriveStatusElements.Fire); }
            set { SetStatus(DriveStatusElements.Fire, value); }
        }

        public bool IsDriveStandby
        {
            get { return GetStatus(DriveStatusElements.Standby); }
            set { SetStatus(DriveStatusElements.Standby, value); }
        }

        public bool IsDriveUOTorq
        {
            get { return GetStatus(DriveStatusElements.UdcOTorq); }
            set { SetStatus(DriveStatusElements.UdcOTorq, value); }
        }

        public bool IsDrivePumpStir
        {
            get { return GetStatus(DriveStatusElements.PumpInVDCStir); }
            set { SetStatus(DriveStatusElements.PumpInVDCStir, value); }
        }

        public bool IsDriveMainloss
        {
            get { return GetStatus(DriveStatusElements.MainlossRegulation); }
            set { SetStatus(DriveStatusElements.MainlossRegulation, value); }
        }

        public bool IsDriveOverload
        {
            get { return GetStatus(DriveStatusElements.Overload); }
            set { SetStatus(DriveStatusElements.Overload, value); }
        }

        public bool IsDriveFoldback
        {
            get { return GetStatus(DriveStatusElements.Foldback); }
            set { SetStatus(DriveStatusElements.Foldback, value); }
        }

        // ---- speed scaling of the simulated drive ----

        /// <summary>Internal speed value at the maximum speed P1-01.</summary>
        public int InternalMaxSpeedValue
        {
            get { return 3000; }
        }

        /// <summary>Maximum speed limit (P1-01), Hz.</summary>
        public double ParamP101 { get; set; }

        /// <summary>Rated motor frequency (P1-09), Hz.</summary>
        public double ParamP109 { get; set; }

        /// <summary>Rated motor speed (P1-10), rpm; 0 shows speeds in Hz.</summary>
        public double ParamP110 { get; set; }

        public string SpeedParamUnit
        {
            get { return ParamP110 > 0.0 ? "rpm" : "Hz"; }
        }

        public double ConvertToRealSpeed(int value)
        {
            double hertz = value * ParamP101 / InternalMaxSpeedValue;
            return ParamP110 > 0.0 && ParamP109 > 0.0 ? hertz * ParamP110 / ParamP109 : hertz;
        }
    }
}
