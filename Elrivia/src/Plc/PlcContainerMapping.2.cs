/*
 * Loads a flattened block system into a PLC container and keeps drawn nets showing live values.
 * Map clears the container and all lookup maps, builds a PlcEntryWrapper per leaf block through
 * CreateEntryWrapper and pairs block points with entry pins by position. It then passes the blocks
 * and every driver-to-sink pair to the container. Afterwards, output pin events from container
 * blocks and value events from mapped registers are routed back through the maps to the nets each
 * output drives, setting their Value and a formatted DisplayString. Map must run before any
 * handler, since the handlers read mappableBlockSystem and the maps it fills.
 */
namespace Elrivia.Plc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DriveSupport;

    class PlcContainerMapping
    {
        private readonly PlcContainer container;
        private readonly PlcEntryMapping plcEntryMapping;
        private readonly PlcRegisterMapping plcRegisterMapping;
        private MappableBlockSystem mappableBlockSystem;
        /// <summary>
        /// Pairs each block point with the entry pin at the same position; Map fills it and reads
        /// it when linking nets and disabling pins.
        /// </summary>
        private readonly Dictionary<MappableConnectionPoint, plcPin> connectionPointMap = new Dictionary<MappableConnectionPoint, plcPin>();
        /// <summary>
        /// The two maps run in opposite directions: container to mappable finds the source of an
        /// output pin event, and mappable to container finds container blocks when linking.
        /// </summary>
        private readonly Dictionary<PlcContainerFunctionBlock, MappableBlock> containerToMappableBlockMap = new Dictionary<PlcContainerFunctionBlock, MappableBlock>();
        private readonly Dictionary<MappableBlock, PlcContainerFunctionBlock> mappableBlockToContainerMap = new Dictionary<MappableBlock, PlcContainerFunctionBlock>();

        /// <summary>
        /// Only stores its collaborators; nothing is mapped until Map is called.
        /// </summary>
        public PlcContainerMapping(PlcContainer container, PlcEntryMapping plcEntryMapping, PlcRegisterMapping plcRegisterMapping)
        {
            this.plcEntryMapping = plcEntryMapping;
            this.plcRegisterMapping = plcRegisterMapping;
            this.container = container;           
        }
        /// <summary>
        /// Set from the container's own check at the end of Map; false until Map first runs.
        /// </summary>
        public bool IsProgramValid {get; private set; }

        public void Map(MappableBlockSystem mappableBlockSys)
        {
            this.mappableBlockSystem = mappableBlockSys;

            // Results of any earlier Map are dropped first, so a second Map does not add to the
            // previous program; Dictionary.Add would otherwise throw on repeated keys.
            this.container.ClearPLC();
            this.connectionPointMap.Clear();
            this.mappableBlockToContainerMap.Clear();
            this.containerToMappableBlockMap.Clear();
            // MappedRegisterList is static, so this clear also drops registrations made by any
            // other instance.
            MappedRegisterList.Clear();

            this.container.ProgramName = mappableBlockSys.BlockDiagramSystem.Name;
            // An empty id or revision becomes 0; any other text goes through Convert.ToInt16,
            // which throws on non-numeric text or values outside the Int16 range.
            this.container.V0STPMID((mappableBlockSys.BlockDiagramSystem.Id == "" ? 0 : System.Convert.ToInt16(mappableBlockSys.BlockDiagramSystem.Id)));
            this.container.V9STPMVN((mappableBlockSys.BlockDiagramSystem.Revision == "" ? 0 : System.Convert.ToInt16(mappableBlockSys.BlockDiagramSystem.Revision)));
           
            foreach ( var mappableBlock in mappableBlockSys.Blocks)
            {
                BlockInstantiation blockInstantiation = mappableBlock.Block;
                SimpleBlock sb = blockInstantiation.Block as SimpleBlock;
                plcEntry                            psymEntry = this.plcEntryMapping.FindEntry(sb);
                PlcEntryWrapper                     entryWrapper = CreateEntryWrapper(psymEntry, mappableBlock);

                // Counts must match because points and pins are paired by position below. Example:
                // a block with two input points needs exactly two valid input pins.
                if ((entryWrapper.ValidInputPins.Count != mappableBlock.InputConnectionPoints.Count) ||
                    (entryWrapper.ValidOutputPins.Count  != mappableBlock.OutputConnectionPoints.Count))
                {
                    throw new ApplicationException("Incompatible entry and mappable block");
                }

                for (int i = 0; i < entryWrapper.ValidInputPins.Count; i++)
                {
                    this.connectionPointMap.Add(mappableBlock.InputConnectionPoints[i], entryWrapper.ValidInputPins[i]);
                }

                for (int i = 0; i < entryWrapper.ValidOutputPins.Count; i++)
                {
                    this.connectionPointMap.Add(mappableBlock.OutputConnectionPoints[i], entryWrapper.ValidOutputPins[i]);
                }

                // A sequence number is copied only when the instantiation has one.
                if (blockInstantiation.HasSequenceNumber)
                {
                    entryWrapper.Sequence_ID = blockInstantiation.SequenceNumber;
                }
                // O3ADBK receives the finished wrapper; its result is cast to the container block
                // type that keys both maps.
                PlcContainerFunctionBlock containerBlock = (PlcContainerFunctionBlock)this.container.O3ADBK(entryWrapper);

                this.mappableBlockToContainerMap.Add(mappableBlock, containerBlock);
                this.containerToMappableBlockMap.Add(containerBlock, mappableBlock);
                // Output value events from this block come back through
                // OnBlockOutputPinValueChange.
                containerBlock.OutputPinValueChange += OnBlockOutputPinValueChange;
            }

            foreach (var mappableBlock in mappableBlockSys.Blocks)
            {
                foreach( var outputCnnectionPoint in mappableBlock.OutputConnectionPoints)
                {
                    // Outputs marked as intentionally unconnected are disabled in the container;
                    // this runs as its own pass after every block is mapped.
                    if (outputCnnectionPoint.ConnectionPoint.IsIntentionallyUnconnected)
                    {
                        PlcContainerFunctionBlock from = this.mappableBlockToContainerMap[outputCnnectionPoint.Block];
                        plcPin fromPin = this.connectionPointMap[outputCnnectionPoint];
                        this.container.DisablePin(from, fromPin);
                    }
                }                
            }
            // V3ADLK is called once per sink of each net with the same driver block and pin each
            // time, so a net with three sinks makes three calls.
            foreach (var mappableNet in mappableBlockSys.Nets)
            {
                foreach (var inputConnectionPoint in mappableNet.InputConnectionPoints)
                {
                    PlcContainerFunctionBlock fromBlock = this.mappableBlockToContainerMap[mappableNet.OutputConnectionPoint.Block];
                    plcPin fromPin = this.connectionPointMap[mappableNet.OutputConnectionPoint];

                    PlcContainerFunctionBlock toBlock = this.mappableBlockToContainerMap[inputConnectionPoint.Block];
                    plcPin toPin = this.connectionPointMap[inputConnectionPoint];

                    this.container.V3ADLK(fromBlock, fromPin, toBlock, toPin);

                }
            }
            this.IsProgramValid = this.container.isValid();
        }
        /// <summary>
        /// Builds the wrapper for one leaf block by setting its pins and then applying settings by
        /// block type. Input and Output blocks may get a register from plcRegisterMapping, Constant
        /// blocks get a register built from their own value, and Function blocks copy each property
        /// into the wrapper.
        /// </summary>
        private PlcEntryWrapper CreateEntryWrapper(        
            plcEntry            psymEntry, 
            MappableBlock mappableBlock)
        {
            BlockInstantiation blockInstantiation = mappableBlock.Block;
            if (!(blockInstantiation.Block is SimpleBlock))
            {
                return null;
            }
            SimpleBlock simpleBlock = (SimpleBlock)blockInstantiation.Block;
            PlcEntryWrapper entryWrapper = new PlcEntryWrapper(psymEntry, simpleBlock.HasEnableInput);
            // Entries with dynamic pins need the number of points each labelled connector has on
            // this instance. Labels are matched to the simple block's connectors by name, and a
            // label with no connector throws.
            if (entryWrapper.numberOfDynamicInputPins > 0 || entryWrapper.numberOfDynamicOutputPins > 0)
            {
                List<System.Collections.Generic.KeyValuePair<string, int>> list = new List<System.Collections.Generic.KeyValuePair<string, int>>();
                for (int i = 0; i < entryWrapper.numberOfDynamicInputPins; i++)
                {
                    string label = entryWrapper.getDynamicInputBlock(i).label;
                    Connector connector = simpleBlock.Connectors.FirstOrDefault<Connector>((Connector testConnector) => testConnector.Name == label);
                    if (connector == null)
                    {
                        throw new System.ApplicationException("Connector not found");
                    }
                    int connectionPointCount = blockInstantiation.GetConnectionPointCount(connector);
                    // Example: a dynamic input whose connector has four points on this instance
                    // adds its label paired with 4.
                    list.Add(new KeyValuePair<string, int>(label, connectionPointCount));
                }
                for (int i = 0; i < entryWrapper.numberOfDynamicOutputPins; i++)
                {
                    string label = entryWrapper.getDynamicOutputBlock(i).label;
                    Connector connector = null;
                    foreach (var connector1 in simpleBlock.Connectors)
                    {
                        if (connector1.Name == label)
                        {
                            connector= connector1;
                            break;
                        }
                    }

                    if (connector == null)
                    {
                        throw new System.ApplicationException("Connector not found");
                    }
                    int connectionPointCount = blockInstantiation.GetConnectionPointCount(connector);
                    list.Add(new KeyValuePair<string, int>(label, connectionPointCount));
                }
                entryWrapper.setPins(list);
            }
            else
            {
                // Without dynamic pins, setPins is called with no counts.
                entryWrapper.setPins();
            }
            // Input and Output blocks always get a default register wrapper. A register matching
            // the selection in property 0 replaces it and is recorded so that its value events can
            // update nets.
            if (simpleBlock.Type == (BlockType.Input) || (simpleBlock.Type == BlockType.Output))
            {
                entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper();
                if (blockInstantiation.Properties.Count > 0)
                {
                    string value = (blockInstantiation.Properties[0] as SelectionPropertyInstantiation)?.Value;
                    PlcRegisterEntryWrapper wrapper = plcRegisterMapping.FindRegister(simpleBlock, value);
                    if (wrapper != null)
                    {
                        entryWrapper.RegisterWrapper = wrapper;
                        MappedRegisterList.Add(new KeyValuePair<MappableBlock, PlcRegisterEntryWrapper>(mappableBlock, entryWrapper.RegisterWrapper));
                        entryWrapper.RegisterWrapper.ValueChange += OnRegisterWrapperValueChange;
                    }
                }
            }
            // Constant blocks take their value from real property 0, truncated toward zero by the
            // int cast (3.7 becomes 3, -3.7 becomes -3), and a second setting from selection
            // property 1 parsed as Int16, or 0 when there is only one property.
            if (simpleBlock.Type == BlockType.Constant)
            {
                entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper();
                if (blockInstantiation.Properties.Count > 0)
                {
                    RealPropertyInstantiation realPropertyInstantiation = blockInstantiation.Properties[0] as RealPropertyInstantiation;
                    if (blockInstantiation.Properties.Count > 1)
                    {
                        SelectionPropertyInstantiation selectionPropertyInstantiation = blockInstantiation.Properties[1] as SelectionPropertyInstantiation;
                        entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper((int)realPropertyInstantiation.Value, (int)System.Convert.ToInt16(selectionPropertyInstantiation.Value));
                    }
                    else
                    {
                        entryWrapper.RegisterWrapper = new PlcRegisterEntryWrapper((int)realPropertyInstantiation.Value, 0);
                    }
                }
            }
            if (simpleBlock.Type == BlockType.Function)
            {
                foreach (var propInst in blockInstantiation.Properties)
                {
                    // A Sign selection equal to its first possible value marks the block unsigned;
                    // any other choice marks it signed.
                    if (propInst.Property.Name == "Sign")
                    {
                        SelectionPropertyInstantiation selectionPropertyInstantiation = propInst as SelectionPropertyInstantiation;
                        if (selectionPropertyInstantiation != null)
                        {
                            SignState blockSignState = selectionPropertyInstantiation.Value == selectionPropertyInstantiation.PossibleValues[0] ? SignState.Unsigned : SignState.Signed;
                            entryWrapper.UnsignedBlock = blockSignState == SignState.Unsigned;
                        }
                    }
                    else
                    {
                        // Other properties are dispatched on their runtime type, and a type not
                        // handled below is ignored.
                        if (propInst is RealPropertyInstantiation)
                        {
                            RealPropertyInstantiation realPropertyInstantiation =  propInst as RealPropertyInstantiation;
                            // Real values are handed over in display form, while string and
                            // selection values are set as internal values.
                            entryWrapper.SetPropertyFromDisplayFormat(propInst.Property.Name, realPropertyInstantiation.Value);
                        }
                        else
                        {
                            if(propInst is StringPropertyInstantiation)
                            {
                                StringPropertyInstantiation  stringPropertyInstantiation =  propInst as StringPropertyInstantiation;
                                entryWrapper.SetPropertyInternalValue(propInst.Property.Name, stringPropertyInstantiation.Value);
                            }
                            else 
                            {
                                if(propInst is SelectionPropertyInstantiation)
                                {
                                    SelectionPropertyInstantiation selectionPropertyInstantiation =  propInst as SelectionPropertyInstantiation;
                                    string textSelected = selectionPropertyInstantiation.Value;
                                    // The selected text is looked up in every index list of the
                                    // entry, and each match sets the property to the code at the
                                    // same position, so with several matches the last one wins.
                                    // Example: texts Low, High with codes 0, 5 and High selected
                                    // sets 5.
                                    foreach(plcIndexedList indexedList in psymEntry.indexList)
                                    {
                                        for (int index = 0; index < indexedList.text.Length; index++)
                                        {
                                            if (indexedList.text[index] == textSelected)
                                            {
                                                entryWrapper.SetPropertyInternalValue(
                                                        propInst.Property.Name, 
                                                        indexedList.index[index]);
                                            }
                                        }
                                    }
                                }
                                else 
                                {
                                    if(propInst is TablePropertyInstantiation)
                                    {
                                        TablePropertyInstantiation tablePropertyInst =  propInst as TablePropertyInstantiation;
                                        // Table rows become look-up items whose Index is the row
                                        // number 0, 1, 2 and so on.
                                        List<PlcFunctionBlockLoopUp> loopUpList= new List<PlcFunctionBlockLoopUp>();
                                        for (int i = 0; i < tablePropertyInst.RowCount; i++)
                                        {
                                            var item  = new PlcFunctionBlockLoopUp();
                                            item.Index= i;
                                            item.Value = tablePropertyInst.GetValue(i);
                                            loopUpList.Add(item);
                                        }
                                        entryWrapper.LookUpList = loopUpList;
                                    }
                                    else
                                    {
                                        if(propInst is InterpolationPropertyInstantiation)
                                        {
                                            InterpolationPropertyInstantiation tablePropertyInst =  propInst as InterpolationPropertyInstantiation;
                                            List<PlcFunctionBlockInterpolation> interpolationList= new List<PlcFunctionBlockInterpolation>();
                                            for (int i = 0; i < tablePropertyInst.RowCount; i++)
                                            {
                                                var item  = new PlcFunctionBlockInterpolation();
                                                // Interpolation items take their index from the
                                                // property row rather than the row number.
                                                item.Index= tablePropertyInst.GetIndex(i);
                                                item.Value = tablePropertyInst.GetValue(i);
                                                interpolationList.Add(item);
                                            }
                                            entryWrapper.InterpolationList = interpolationList;
                                        }
                                        else
                                        {
                                            if(propInst is ReadModbusPropertyInstantiation)
                                            {                                                
                                                ReadModbusPropertyInstantiation readModbusPropertyInstantiation = propInst as ReadModbusPropertyInstantiation;
                                                // The Modbus poll settings are copied field by
                                                // field; one property gives one read block, and a
                                                // later property of the same kind replaces it.
                                                var readModbusBlock = new PlcFunctionBlockReadModbus();
                                                readModbusBlock.MemoryStartAdr = readModbusPropertyInstantiation.PollMemoryStartAdr;
                                                readModbusBlock.SlaveAdr = readModbusPropertyInstantiation.SlaveAddress;
                                                readModbusBlock.RegisterAdr = readModbusPropertyInstantiation.RegisterStartAddress;
                                                readModbusBlock.PollLength = readModbusPropertyInstantiation.RegisterLengths;
                                                readModbusBlock.PollsNum = readModbusPropertyInstantiation.CurrentPollCount;

                                                entryWrapper.ReadModbusList = readModbusBlock;   
                                            }
                                            else
                                            {
                                                if(propInst is WriteModbusPropertyInstantiation)
                                                {                                                   
                                                    WriteModbusPropertyInstantiation writeModbusPropertyInstantiation = propInst as WriteModbusPropertyInstantiation;
                                                    var writeModbusBlock = new PlcFunctionBlockWriteModbus();
                                                    writeModbusBlock.MemoryStartAdr = writeModbusPropertyInstantiation.PollMemoryStartAdr ;
                                                    writeModbusBlock.SlaveAdr = writeModbusPropertyInstantiation.SlaveAddress ;
                                                    writeModbusBlock.RegisterAdr = writeModbusPropertyInstantiation.RegisterStartAddress ;
                                                    writeModbusBlock.PollLength = writeModbusPropertyInstantiation.RegisterLengths;
                                                    writeModbusBlock.PollsNum = writeModbusPropertyInstantiation.CurrentPollCount;

                                                    entryWrapper.WriteModbusList = writeModbusBlock;   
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
        /// Routes a container output event by entry type: entry types go to the input-block
        /// handler, block types to the function-block handler, and any other type is ignored. The
        /// block must have been added by Map, or the dictionary lookup throws.
        /// </summary>
        private void OnBlockOutputPinValueChange(PlcContainerFunctionBlock block, string pinName, int value)
        {            
            MappableBlock mappableBlock= containerToMappableBlockMap[block];
            PlcEntryWrapper entryWrapper = block.Wrapper;
            switch(entryWrapper.PlcEntry.type)
            {
                case plcEntryType.entry:
                {
                    InputBlockOutputChange(pinName, value, entryWrapper, mappableBlock);
                    break;
                }
                case plcEntryType.block:
                {                     
                    FunctionBlockOutputChange(pinName, value, entryWrapper, mappableBlock);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first output pin is watched; an event for another pin, or from a block without
        /// outputs, is ignored. The value goes to every drawn net of each net driven by the block's
        /// first output point.
        /// </summary>
        private void InputBlockOutputChange(string pinName, int value, PlcEntryWrapper entryWrapper, MappableBlock mappableBlock)
        {
            if (entryWrapper.ValidOutputPins.Count <= 0)
            {
                return;
            }
            if (entryWrapper.ValidOutputPins[0].label != pinName)
            {
                return;
            }

            MappableConnectionPoint connectionPoint = mappableBlock.OutputConnectionPoints[0];
            foreach (var net in this.mappableBlockSystem.Nets)
            {
                if (net.OutputConnectionPoint == connectionPoint)
                {
                    foreach (var n in net.Nets)
                    {
                        n.Value = value;
                        // Entries other than id 251 use the register's display flags, while id 251
                        // uses decimal scaling from the register instead.
                        if (entryWrapper.PlcEntry.id != 251)
                        {
                            if (entryWrapper.RegisterWrapper.ShowAsPercentage) 
                            {
                                // Example: value 456 shows as 45.6% (456).
                                n.DisplayString = Convert.ToString(Math.Round((double)value/10, 1)) + "%" + " (" + value + ")";
                            } 
                            else if (entryWrapper.RegisterWrapper.ShowAsSpeed)
                            {
                                // The speed is rounded to whole units when ParamP110 is above zero
                                // and to one decimal otherwise, then followed by the container's
                                // unit and the raw value.
                                n.DisplayString = string.Format("{0}{1} ({2})", Math.Round(this.container.ConvertToRealSpeed(value),this.container.ParamP110 > 0 ? 0 : 1), this.container.SpeedParamUnit, value);
                            } 
                            else
                            {
                                // With ShowHexValue the low 16 bits are added in hex. Example: -1
                                // shows as -1 (0xFFFF) and 300 as 300 (0x012C).
                                n.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xffff).ToString("X4") + ")" : "");
                            }
                        }
                        else
                        {
                            // Example with 2 decimals: 1234 becomes 12.34 under F2 formatting and
                            // shows as 12.34 (1234).
                            string decimalString = "F" + entryWrapper.RegisterWrapper.getDecimalValue();
                            n.DisplayString = Math.Round(value/(Math.Pow(10, entryWrapper.RegisterWrapper.getDecimalValue())), entryWrapper.RegisterWrapper.getDecimalValue()).ToString(decimalString) +
                                                " (" + value + (container.ShowHexValue ? " / 0x" + (value & 0xffff).ToString("X4") : "") + ")";
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the output pin whose label matches the event and uses the mappable output point at
        /// the same index, which Map lined up by position. Each drawn net of every net driven by
        /// that point gets the value and a format chosen by entry id.
        /// </summary>
        private void FunctionBlockOutputChange(string pinName, int value, PlcEntryWrapper entryWrapper, MappableBlock mappableBlock)
        {
            for (int i = 0; i < entryWrapper.ValidOutputPins.Count; i++)
            {
                if (entryWrapper.ValidOutputPins[i].label == pinName)
                {
                    MappableConnectionPoint connectionPoint = mappableBlock.OutputConnectionPoints[i];
                    foreach (var net in this.mappableBlockSystem.Nets)
                    {
                        if (net.OutputConnectionPoint == connectionPoint)
                        {
                            foreach (var n in net.Nets)
                            {
                                n.Value = value;
                                // Entry id 89 always shows tenths as a percentage.
                                if(entryWrapper.PlcEntry.id == 89) 
                                {
                                    n.DisplayString = Convert.ToString(Math.Round((double)value/10, 1)) + "%" + " (" + value + ")";
                                } 
                                else if(entryWrapper.PlcEntry.id == 90) 
                                {
                                    // For id 90 the format follows internal property 0: 3 gives a
                                    // percentage, 1 or less gives a speed, and any other value
                                    // gives the plain number.
                                    if((int)entryWrapper.getPropertyInternalValue(0) == 3)
                                    {
                                        n.DisplayString = Convert.ToString(Math.Round((double)value/10, 1)) + "%" + " (" + value + ")";
                                    } 
                                    else if((int)entryWrapper.getPropertyInternalValue(0) <= 1)
                                    {
                                        n.DisplayString = string.Format("{0}{1} ({2})", Math.Round(this.container.ConvertToRealSpeed(value), this.container.ParamP110 > 0 ? 0 : 1), this.container.SpeedParamUnit, value);
                                    }
                                    else 
                                    {
                                        n.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xffff).ToString("X4") + ")" : "");
                                    }
                                } 
                                else if(entryWrapper.PlcEntry.id == 3)
                                {
                                    // For id 3, property 1 is the number of decimals and property
                                    // 2 an index code whose text in the entry's third index list
                                    // is the unit; code 0 means no unit. Example: 2 decimals and
                                    // value 1500 show 15.00, then the unit, then (1500).
                                    int decimalValue = (int)entryWrapper.getPropertyInternalValue(1);
                                    string decimalString = "F" + decimalValue;
                                    int indexValue = (int)entryWrapper.getPropertyInternalValue(2);
                                    int indexListTextPos = 0;
                                    for (; indexListTextPos < entryWrapper.PlcEntry.indexList[2].index.Length; indexListTextPos++) 
                                    {
                                        if (indexValue == entryWrapper.PlcEntry.indexList[2].index[indexListTextPos]) 
                                        {
                                            break;
                                        }
                                    }      
                                    string unitString = indexValue == 0 ? "" : entryWrapper.PlcEntry.indexList[2].text[indexListTextPos];                          
                                    n.DisplayString = ((double)value/Math.Pow(10, decimalValue)).ToString(decimalString) + unitString +
                                                        " (" + value +  (container.ShowHexValue ? " / 0x" + (value & 0xffff).ToString("X4") : "") + ")";  
                                } 
                                else
                                {
                                    n.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xffff).ToString("X4") + ")" : "");
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds every block recorded for the changed register. Only Input or Constant blocks with
        /// at least one output are updated, and only nets driven by their first output point.
        /// Formatting follows the register's percentage and speed flags, as for input blocks.
        /// </summary>
        private void OnRegisterWrapperValueChange(PlcRegisterEntryWrapper register, int value)
        {
            foreach (var registerAssociation in MappedRegisterList)
            {
                if (registerAssociation.Value == register)
                {
                    MappableBlock mappableBlock = registerAssociation.Key;
                    if ((mappableBlock.Block.Block.Type == BlockType.Input) || (mappableBlock.Block.Block.Type == BlockType.Constant))
                    {
                        if (mappableBlock.OutputConnectionPoints.Count > 0)
                        {
                            MappableConnectionPoint connectionPoint = mappableBlock.OutputConnectionPoints[0];
                            foreach (var net in mappableBlockSystem.Nets)
                            {
                                if (net.OutputConnectionPoint == connectionPoint)
                                {
                                    foreach (var n in net.Nets)
                                    {
                                        n.Value = value;
                                        if (registerAssociation.Value.ShowAsPercentage) 
                                        {
                                            n.DisplayString = Convert.ToString(Math.Round((double)value/10, 1)) + "%" + " (" + value + ")";
                                        } 
                                        else if(registerAssociation.Value.ShowAsSpeed)
                                        {
                                            n.DisplayString = string.Format("{0}{1} ({2})", Math.Round(this.container.ConvertToRealSpeed(value),this.container.ParamP110 > 0 ? 0 : 1), this.container.SpeedParamUnit, value);
                                        }
                                        else 
                                        {
                                        n.DisplayString = value + (container.ShowHexValue ? " (0x" + (value & 0xffff).ToString("X4") + ")" : "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Static, so shared by all instances of this class. Each entry ties a block to the
        /// register recorded for it in CreateEntryWrapper, and Map clears the list.
        /// </summary>
        private static readonly List<KeyValuePair<MappableBlock, PlcRegisterEntryWrapper>> MappedRegisterList = new List<KeyValuePair<MappableBlock, PlcRegisterEntryWrapper>>();
    }
}
