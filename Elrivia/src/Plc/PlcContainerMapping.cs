/*
 * Loads a MappableBlockSystem into a PlcContainer and then writes live PLC values back onto the
 * diagram's drawn nets. Map clears the container and every map, then sets the program name and two
 * numbers taken from the diagram. It then makes three passes: it builds one entry wrapper per
 * mappable block through CreateEntryWrapper and adds it as a container block, it disables output
 * pins marked intentionally unconnected, and it adds one link per net input. The dictionaries
 * filled during Map are what the event handlers later use to turn a container block's output pin
 * change, or a register value change, into Value and DisplayString updates on Net objects. Map
 * must run before any event arrives, since the handlers read mappableBlockSystem and these maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriveSupport;

namespace Elrivia.Plc
{
    class PlcContainerMapping
    {
        /// <summary>
        /// Keys each mappable connection point to the plcPin at the same position in its entry
        /// wrapper's valid pin list. Map fills it, and Map uses it to add links and disable pins.
        /// </summary>
        private readonly Dictionary<MappableConnectionPoint, plcPin> connectionPointMap = new Dictionary<MappableConnectionPoint, plcPin>();
        /// <summary>
        /// Reverse of mappableBlockToContainerMap. The output pin handler uses it to find which
        /// mappable block raised a change.
        /// </summary>
        private readonly Dictionary<PlcContainerFunctionBlock, MappableBlock> containerToMappableBlockMap = new Dictionary<PlcContainerFunctionBlock, MappableBlock>();
        /// <summary>
        /// Static, so one list is shared by every PlcContainerMapping instance, and each Map call
        /// clears it. It pairs Input and Output blocks with the register wrapper found for them, so
        /// register change events can be traced back to a block.
        /// </summary>
        private static readonly List<KeyValuePair<MappableBlock, PlcRegisterEntryWrapper>> MappedRegisterList = new List<KeyValuePair<MappableBlock, PlcRegisterEntryWrapper>>();
        private readonly Dictionary<MappableBlock, PlcContainerFunctionBlock> mappableBlockToContainerMap = new Dictionary<MappableBlock, PlcContainerFunctionBlock>();

        private readonly PlcEntryMapping plcEntryMapping;
        private readonly PlcRegisterMapping plcRegisterMapping;
        private readonly PlcContainer container;
        /// <summary>
        /// Null until Map runs. The handlers read its Nets to find the wires that a changed output
        /// drives.
        /// </summary>
        private MappableBlockSystem mappableBlockSystem;

        public PlcContainerMapping(PlcContainer container, PlcEntryMapping plcEntryMapping, PlcRegisterMapping plcRegisterMapping)
        {
            this.plcEntryMapping = plcEntryMapping;
            this.plcRegisterMapping = plcRegisterMapping;
            this.container = container;
        }

        /// <summary>
        /// Result of container.isValid() after the most recent Map. It stays false until Map has
        /// run once.
        /// </summary>
        public bool IsProgramValid { get; private set; }

        public void Map(MappableBlockSystem mappableBlockSys)
        {
            mappableBlockSystem = mappableBlockSys;

            // All state is reset so that Map can be called again. Without this,
            // connectionPointMap.Add and the other Dictionary.Add calls would throw
            // ArgumentException on the keys left from the earlier run.
            container.ClearPLC();
            connectionPointMap.Clear();
            mappableBlockToContainerMap.Clear();
            containerToMappableBlockMap.Clear();
            MappedRegisterList.Clear();

            container.ProgramName = mappableBlockSys.BlockDiagramSystem.Name;
            // An empty Id gives 0. Any other text goes through Convert.ToInt16, which throws
            // FormatException for non-numeric text and OverflowException outside -32768..32767,
            // for example "40000". Revision below is handled the same way.
            container.V0STPMID(mappableBlockSys.BlockDiagramSystem.Id != "" ? Convert.ToInt16(mappableBlockSys.BlockDiagramSystem.Id) : 0);
            container.V9STPMVN(mappableBlockSys.BlockDiagramSystem.Revision != "" ? Convert.ToInt16(mappableBlockSys.BlockDiagramSystem.Revision) : 0);

            foreach (MappableBlock mappableBlock in mappableBlockSys.Blocks)
            {
                BlockInstantiation blockInstantiation = mappableBlock.Block;

                SimpleBlock simpleBlock = blockInstantiation.Block as SimpleBlock;

                plcEntry plcEntry = plcEntryMapping.FindEntry(simpleBlock);
                PlcEntryWrapper entryWrapper = CreateEntryWrapper(plcEntry, mappableBlock);
                // Pins are paired with connection points by position, so the counts must agree.
                // For example, a block with two input points whose wrapper reports three valid
                // input pins throws.
                if (entryWrapper.ValidInputPins.Count != mappableBlock.InputConnectionPoints.Count ||
                    entryWrapper.ValidOutputPins.Count != mappableBlock.OutputConnectionPoints.Count)
                    throw new ApplicationException("Incompatible entry and mappable block");

                // Input point i is paired with ValidInputPins[i], and output point i with
                // ValidOutputPins[i]. FunctionBlockOutputChange relies on this same ordering when
                // it maps a pin label back to a connection point.
                for (int index = 0; index < entryWrapper.ValidInputPins.Count; index++)
                    connectionPointMap.Add(mappableBlock.InputConnectionPoints[index], entryWrapper.ValidInputPins[index]);
                for (int index = 0; index < entryWrapper.ValidOutputPins.Count; index++)
                    connectionPointMap.Add(mappableBlock.OutputConnectionPoints[index], entryWrapper.ValidOutputPins[index]);
                // The sequence number is copied only when the instantiation has one; otherwise the
                // wrapper keeps its own Sequence_ID.
                if (blockInstantiation.HasSequenceNumber)
                    entryWrapper.Sequence_ID = blockInstantiation.SequenceNumber;

                // The result of O3ADBK is cast directly, so a result of any other type throws
                // InvalidCastException. Both maps get the block before the event subscription, so
                // a pin change raised later can be traced back.
                PlcContainerFunctionBlock block = (PlcContainerFunctionBlock)container.O3ADBK(entryWrapper);
                mappableBlockToContainerMap.Add(mappableBlock, block);
                containerToMappableBlockMap.Add(block, mappableBlock);
                block.OutputPinValueChange += OnBlockOutputPinValueChange;
            }
            // This runs as a separate pass after every block has been added, because DisablePin
            // needs the container block looked up from the map. Only output points are checked.
            foreach (MappableBlock mappableBlock in mappableBlockSys.Blocks)
            {
                foreach (MappableConnectionPoint connectionPoint in mappableBlock.OutputConnectionPoints)
                {
                    if (connectionPoint.ConnectionPoint.IsIntentionallyUnconnected)
                    {
                        PlcContainerFunctionBlock block = mappableBlockToContainerMap[connectionPoint.Block];
                        plcPin pin = connectionPointMap[connectionPoint];
                        container.DisablePin(block, pin);
                    }
                }
            }
            // Each net gives one link per input point, all from the same source pin. For example,
            // a net with three inputs adds three links. MappableBlockSystem builds nets only from
            // connection points owned by its Blocks, so every lookup here finds a key.
            foreach (MappableNet mappableNet in mappableBlockSys.Nets)
            {
                foreach (MappableConnectionPoint inputConnectionPoint in mappableNet.InputConnectionPoints)
                {
                    PlcContainerFunctionBlock sourceBlock = mappableBlockToContainerMap[mappableNet.OutputConnectionPoint.Block];
                    plcPin sourcePin = connectionPointMap[mappableNet.OutputConnectionPoint];
                    PlcContainerFunctionBlock targetBlock = mappableBlockToContainerMap[inputConnectionPoint.Block];
                    plcPin targetPin = connectionPointMap[inputConnectionPoint];
                    container.V3ADLK(sourceBlock, sourcePin, targetBlock, targetPin);
                }
            }

            IsProgramValid = container.isValid();
        }

        /// <summary>
        /// Builds the wrapper for one block. It sizes dynamic pins from the drawn connection
        /// counts, attaches register data for Input, Output and Constant blocks, and copies
        /// properties into the wrapper for Function blocks. It returns null when the instantiated
        /// block is not a SimpleBlock.
        /// </summary>
        private PlcEntryWrapper CreateEntryWrapper(plcEntry entry, MappableBlock mappableBlock)
        {
            BlockInstantiation blockInstantiation = mappableBlock.Block;
            SimpleBlock simpleBlock = blockInstantiation.Block as SimpleBlock;
            if (simpleBlock == null)
                return null;

            PlcEntryWrapper entryWrapper = new PlcEntryWrapper(entry, simpleBlock.HasEnableInput);

            // Each dynamic pin label is matched by name to a connector of the block, and the
            // number of connection points the instantiation has for that connector becomes the pin
            // count. For example, a dynamic input "In" drawn with four points adds ("In", 4).
            // Input entries come first in pinList, then output entries.
            if (entryWrapper.numberOfDynamicInputPins > 0 || entryWrapper.numberOfDynamicOutputPins > 0)
            {
                List<KeyValuePair<string, int>> pinList = new List<KeyValuePair<string, int>>();
                for (int index = 0; index < entryWrapper.numberOfDynamicInputPins; index++)
                {
                    string name = entryWrapper.getDynamicInputBlock(index).label;

                    Connector connector = simpleBlock.Connectors.FirstOrDefault((Connector testConnector) =>
                    {
                        return testConnector.Name == name;
                    });
                    // A dynamic pin whose label matches no connector name stops the mapping with
                    // an exception.
                    if (connector == null)
                        throw new ApplicationException("Connector not found");
                    int connectionCount = blockInstantiation.GetConnectionPointCount(connector);
                    pinList.Add(new KeyValuePair<string, int>(name, connectionCount));
                }
                for (int index = 0; index < entryWrapper.numberOfDynamicOutputPins; index++)
                {
                    string name = entryWrapper.getDynamicOutputBlock(index).label;
                    Connector connector = null;

                    foreach (Connector c in simpleBlock.Connectors)
                    {
                        if (c.Name == name)
                        {
                            connector = c;
                            break;
                        }
                    }
                    if (connector == null)
                        throw new ApplicationException("Connector not found");
                    int connectionCount = blockInstantiation.GetConnectionPointCount(connector);
                    pinList.Add(new KeyValuePair<string, int>(name, connectionCount));
                }
                entryWrapper.setPins(pinList);
            }
            else
                entryWrapper.setPins();

            // Input and Output blocks start with a default register wrapper. It is replaced only
            // when the first property's selection finds a register. Only a found register is added
            // to MappedRegisterList and subscribed for value changes.
            if (simpleBlock.Type == BlockType.Input || simpleBlock.Type == BlockType.Output)
            {
                entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper();

                if (blockInstantiation.Properties.Count > 0)
                {
                    // If the first property is not a selection, value is null and that is what
                    // FindRegister receives.
                    string value = (blockInstantiation.Properties[0] as SelectionPropertyInstantiation)?.Value;

                    PlcRegisterEntryWrapper registerWrapper = plcRegisterMapping.FindRegister(simpleBlock, value);
                    if (registerWrapper != null)
                    {
                        entryWrapper.RegisterWrapper = registerWrapper;
                        MappedRegisterList.Add(new KeyValuePair<MappableBlock, PlcRegisterEntryWrapper>(mappableBlock, entryWrapper.RegisterWrapper));
                        entryWrapper.RegisterWrapper.ValueChange += OnRegisterWrapperValueChange;
                    }
                }
            }

            // A Constant takes its value from the first property, truncated by the int cast, so
            // 12.7 becomes 12. Its decimals come from the second property parsed as Int16, and are
            // 0 when there is only one property. With no properties it keeps the default register
            // wrapper.
            if (simpleBlock.Type == BlockType.Constant)
            {
                entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper();

                if (blockInstantiation.Properties.Count > 0)
                {
                    RealPropertyInstantiation real = blockInstantiation.Properties[0] as RealPropertyInstantiation;
                    if (blockInstantiation.Properties.Count > 1)
                    {
                        SelectionPropertyInstantiation decimalsProperty = blockInstantiation.Properties[1] as SelectionPropertyInstantiation;
                        entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper((int)real.Value, Convert.ToInt16(decimalsProperty.Value));
                    }
                    else
                        entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper((int)real.Value, 0);
                }
            }

            // Each property of a Function block is dispatched first by name (Sign), then by
            // runtime type in this order: real, string, selection, lookup table, interpolation
            // table, read Modbus, write Modbus. A property of any other type is ignored.
            if (simpleBlock.Type == BlockType.Function)
            {
                foreach (PropertyInstantiation propertyInstantiation in blockInstantiation.Properties)
                {
                    if (propertyInstantiation.Property.Name == "Sign")
                    {
                        SelectionPropertyInstantiation signProperty = propertyInstantiation as SelectionPropertyInstantiation;
                        if (signProperty != null)
                        {
                            // The first of PossibleValues (the signed label) means signed, and
                            // any other choice means unsigned, as BlockView shows it.
                            SignState state = (signProperty.Value == signProperty.PossibleValues[0]) ? SignState.Signed : SignState.Unsigned;
                            // UnsignedBlock is true exactly when the chosen value differs from
                            // PossibleValues[0].
                            entryWrapper.UnsignedBlock = state == SignState.Unsigned;
                        }
                    }
                    else
                    {
                        RealPropertyInstantiation real = propertyInstantiation as RealPropertyInstantiation;
                        // Real values go through the display format setter. String values are
                        // stored as the internal value unchanged.
                        if (real != null)
                            entryWrapper.SetPropertyFromDisplayFormat(propertyInstantiation.Property.Name, real.Value);
                        else
                        {
                            StringPropertyInstantiation sprop = propertyInstantiation as StringPropertyInstantiation;
                            if (sprop != null)
                                entryWrapper.SetPropertyInternalValue(propertyInstantiation.Property.Name, sprop.Value);
                            else
                            {
                                SelectionPropertyInstantiation selProp = propertyInstantiation as SelectionPropertyInstantiation;
                                if (selProp != null)
                                {
                                    // The selected text is searched in every indexed list of the
                                    // entry, and each match sets the internal value to the
                                    // parallel index entry. If the text appears more than once,
                                    // the last match wins. With no match, the property is not set.
                                    string value = selProp.Value;
                                    foreach (plcIndexedList list in entry.indexList)
                                    {
                                        for (int index = 0; index < list.text.Length; index++)
                                        {
                                            if (list.text[index] == value)
                                                entryWrapper.SetPropertyInternalValue(propertyInstantiation.Property.Name, list.index[index]);
                                        }
                                    }
                                }
                                else
                                {
                                    TablePropertyInstantiation lookUpTableProp = propertyInstantiation as TablePropertyInstantiation;
                                    if (lookUpTableProp != null)
                                    {
                                        // Lookup rows are indexed by position, 0 to RowCount-1.
                                        // Interpolation rows below take their index from GetIndex
                                        // instead.
                                        List<PlcFunctionBlockLoopUp> table = new List<PlcFunctionBlockLoopUp>();
                                        for (int index = 0; index < lookUpTableProp.RowCount; index++)
                                        {
                                            PlcFunctionBlockLoopUp row = new PlcFunctionBlockLoopUp()
                                            {
                                                Index = index,
                                                Value = lookUpTableProp.GetValue(index),
                                            };
                                            table.Add(row);
                                        }
                                        entryWrapper.LookUpList = table;
                                    }
                                    else
                                    {
                                        InterpolationPropertyInstantiation interpolationTableProp = propertyInstantiation as InterpolationPropertyInstantiation;
                                        if (interpolationTableProp != null)
                                        {
                                            List<PlcFunctionBlockInterpolation> table = new List<PlcFunctionBlockInterpolation>();
                                            for (int index = 0; index < interpolationTableProp.RowCount; index++)
                                            {
                                                PlcFunctionBlockInterpolation row = new PlcFunctionBlockInterpolation()
                                                {
                                                    Index = interpolationTableProp.GetIndex(index),
                                                    Value = interpolationTableProp.GetValue(index),
                                                };
                                                table.Add(row);
                                            }
                                            entryWrapper.InterpolationList = table;
                                        }
                                        else
                                        {
                                            ReadModbusPropertyInstantiation readModbusProperty = propertyInstantiation as ReadModbusPropertyInstantiation;
                                            if (readModbusProperty != null)
                                            {
                                                // The poll settings are copied field by field. Only
                                                // the last Modbus property seen stays on the
                                                // wrapper.
                                                PlcFunctionBlockReadModbus settings = new PlcFunctionBlockReadModbus()
                                                {
                                                    MemoryStartAdr = readModbusProperty.PollMemoryStartAdr,
                                                    SlaveAdr = readModbusProperty.SlaveAddress,
                                                    RegisterAdr = readModbusProperty.RegisterStartAddress,
                                                    PollLength = readModbusProperty.RegisterLengths,
                                                    PollsNum = readModbusProperty.CurrentPollCount,
                                                };
                                                entryWrapper.ReadModbusList = settings;
                                            }
                                            else
                                            {
                                                WriteModbusPropertyInstantiation writeModbusProperty = propertyInstantiation as WriteModbusPropertyInstantiation;
                                                if (writeModbusProperty != null)
                                                {
                                                    PlcFunctionBlockWriteModbus settings = new PlcFunctionBlockWriteModbus()
                                                    {
                                                        MemoryStartAdr = writeModbusProperty.PollMemoryStartAdr,
                                                        SlaveAdr = writeModbusProperty.SlaveAddress,
                                                        RegisterAdr = writeModbusProperty.RegisterStartAddress,
                                                        PollLength = writeModbusProperty.RegisterLengths,
                                                        PollsNum = writeModbusProperty.CurrentPollCount,
                                                    };
                                                    entryWrapper.WriteModbusList = settings;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return entryWrapper;
        }

        /// <summary>
        /// Fired by container blocks subscribed in Map. The block must have been added by the
        /// latest Map, or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        private void OnBlockOutputPinValueChange(PlcContainerFunctionBlock block, string pinName, int value)
        {
            MappableBlock mappableBlock = containerToMappableBlockMap[block];
            PlcEntryWrapper entryWrapper = block.Wrapper;
            // Only ConstantInput and FunctionBlock entries update wires. Pin changes from other entry types are
            // ignored.
            switch (entryWrapper.PlcEntry.type)
            {
                case plcEntryType.ConstantInput:
                    InputBlockOutputChange(pinName, value, entryWrapper, mappableBlock);
                    break;
                case plcEntryType.FunctionBlock:
                    FunctionBlockOutputChange(pinName, value, entryWrapper, mappableBlock);
                    break;
            }
        }

        /// <summary>
        /// Only the first valid output pin is reported. A change on any other pin label returns
        /// without effect, as does an entry with no valid output pins.
        /// </summary>
        private void InputBlockOutputChange(string pinName, int value, PlcEntryWrapper entryWrapper, MappableBlock mappableBlock)
        {
            if (entryWrapper.ValidOutputPins.Count <= 0)
                return;

            if (entryWrapper.ValidOutputPins[0].label != pinName)
                return;

            // Every MappableNet driven by this point is updated. One MappableNet can hold several
            // drawn Net objects after MappableBlockSystem merges link chains, and each of them
            // gets the same value and text.
            MappableConnectionPoint cp = mappableBlock.OutputConnectionPoints[0];
            foreach (MappableNet net in mappableBlockSystem.Nets)
            {
                if (net.OutputConnectionPoint == cp)
                {
                    foreach (Net netItem in net.Nets)
                    {
                        netItem.Value = value;

                        // For ids other than 251, the register's flags decide the text. Percentage
                        // divides by 10 to one decimal, so 456 becomes "45.6% (456)". Speed rounds
                        // to 0 decimals when ParamP110 > 0, else to 1. Otherwise the raw value is
                        // shown, with the low 16 bits in hex if enabled, so -1 becomes "-1
                        // (0xFFFF)".
                        if (entryWrapper.PlcEntry.id != 251)
                        {
                            if (entryWrapper.RegisterWrapper.ShowAsPercentage)
                                netItem.DisplayString = Convert.ToString(Math.Round(value / 10.0, 1)) + "% (" + value + ")";
                            else if (entryWrapper.RegisterWrapper.ShowAsSpeed)
                                netItem.DisplayString = Math.Round(container.ConvertToRealSpeed(value), container.ParamP110 > 0.0 ? 0 : 1) + container.SpeedParamUnit + " (" + value + ")";
                            else
                                netItem.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xFFFF).ToString("X4") + ")" : "");
                        }
                        else
                        {
                            // For id 251 the value is scaled by the register's decimal count. With
                            // 2 decimals, 1234 shows as "12.34 (1234)".
                            string decimalDisplayString = "F" + entryWrapper.RegisterWrapper.getDecimalValue();
                            netItem.DisplayString = Math.Round(value / Math.Pow(10, entryWrapper.RegisterWrapper.getDecimalValue()), entryWrapper.RegisterWrapper.getDecimalValue()).ToString(decimalDisplayString) + " (" + value + (container.ShowHexValue ? " / 0x" + (value & 0xFFFF).ToString("X4") : "") + ")";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pin label may match at any index. That index also selects the output connection
        /// point, which is correct only because Map paired pins and points in the same order.
        /// </summary>
        private void FunctionBlockOutputChange(string pinName, int value, PlcEntryWrapper entryWrapper, MappableBlock mappableBlock)
        {
            for (int index = 0; index < entryWrapper.ValidOutputPins.Count; index++)
            {
                if (entryWrapper.ValidOutputPins[index].label != pinName)
                    continue;

                MappableConnectionPoint cp = mappableBlock.OutputConnectionPoints[index];
                foreach (MappableNet net in mappableBlockSystem.Nets)
                {
                    if (net.OutputConnectionPoint == cp)
                    {
                        foreach (Net netItem in net.Nets)
                        {
                            netItem.Value = value;
                            // Id 89 always shows as a percentage. For example, 1000 shows as "100%
                            // (1000)".
                            if (entryWrapper.PlcEntry.id == 89)
                                netItem.DisplayString = Convert.ToString(Math.Round(value / 10.0, 1)) + "% (" + value + ")";
                            else if (entryWrapper.PlcEntry.id == 90)
                            {
                                // For id 90, the internal value of property 0 picks the format: 3
                                // gives percentage, 0 or 1 gives speed, and any other value gives
                                // the raw value.
                                if ((int)entryWrapper.getPropertyInternalValue(0) == 3)
                                    netItem.DisplayString = Convert.ToString(Math.Round(value / 10.0, 1)) + "% (" + value + ")";
                                else if ((int)entryWrapper.getPropertyInternalValue(0) <= 1)
                                    netItem.DisplayString = Math.Round(container.ConvertToRealSpeed(value), container.ParamP110 > 0.0 ? 0 : 1) + container.SpeedParamUnit + " (" + value + ")";
                                else
                                    netItem.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xFFFF).ToString("X4") + ")" : "");
                            }
                            else if (entryWrapper.PlcEntry.id == 3)
                            {
                                // For id 3, property 1 gives the decimal count and property 2
                                // gives a unit, looked up as text in indexList[2] at the position
                                // whose index equals the internal value. An internal value of 0
                                // gives no unit. For example, 1 decimal and value 250 gives "25.0"
                                // plus the unit plus " (250)".
                                int decimals = (int)entryWrapper.getPropertyInternalValue(1);
                                string decimalDisplayString = "F" + decimals;
                                int degreeInternalvalue = (int)entryWrapper.getPropertyInternalValue(2);
                                int degreeIndex = 0;
                                while (degreeIndex < entryWrapper.PlcEntry.indexList[2].index.Length)
                                {
                                    if (degreeInternalvalue == entryWrapper.PlcEntry.indexList[2].index[degreeIndex])
                                        break;
                                    degreeIndex++;
                                }
                                string degreeString = degreeInternalvalue == 0 ? "" : entryWrapper.PlcEntry.indexList[2].text[degreeIndex];

                                netItem.DisplayString = (value / Math.Pow(10, decimals)).ToString(decimalDisplayString) + degreeString + " (" + value + (container.ShowHexValue ? " / 0x" + (value & 0xFFFF).ToString("X4") : "") + ")";
                            }
                            else
                                netItem.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xFFFF).ToString("X4") + ")" : "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single register can be listed for several blocks, and every matching block is updated.
        /// Only Input and Constant blocks that have outputs are handled, and only nets driven by
        /// their first output change. Output blocks are recorded in the list but skipped here.
        /// </summary>
        private void OnRegisterWrapperValueChange(PlcRegisterEntryWrapper register, int value)
        {
            foreach (KeyValuePair<MappableBlock, PlcRegisterEntryWrapper> registerEntryWrapper in MappedRegisterList)
            {
                if (registerEntryWrapper.Value == register)
                {
                    var block = registerEntryWrapper.Key;
                    if (block.Block.Block.Type == BlockType.Input || block.Block.Block.Type == BlockType.Constant)
                    {
                        if (block.OutputConnectionPoints.Count > 0)
                        {
                            MappableConnectionPoint cp = block.OutputConnectionPoints[0];
                            foreach (MappableNet net in mappableBlockSystem.Nets)
                            {
                                if (net.OutputConnectionPoint == cp)
                                {
                                    foreach (Net netItem in net.Nets)
                                    {
                                        netItem.Value = value;
                                        if (registerEntryWrapper.Value.ShowAsPercentage)
                                            netItem.DisplayString = Convert.ToString(Math.Round(value / 10.0, 1)) + "% (" + value + ")";
                                        else if (registerEntryWrapper.Value.ShowAsSpeed)
                                            netItem.DisplayString = Math.Round(container.ConvertToRealSpeed(value), container.ParamP110 > 0.0 ? 0 : 1) + container.SpeedParamUnit + " (" + value + ")";
                                        else
                                            netItem.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xFFFF).ToString("X4") + ")" : "");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
