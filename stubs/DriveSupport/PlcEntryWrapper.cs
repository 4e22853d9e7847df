// Stand-in for the maker's drive-communication library (not available): one function-block
// definition (plcEntry) set up for one block of a PLC program: its pins, property values, tables
// and register.
using System.Collections.Generic;
using System.Linq;

namespace DriveSupport
{
    public class PlcEntryWrapper
    {
        private readonly bool hasEnableInput;
        private readonly List<plcDynamicPinBlock> dynamicInputs;
        private readonly List<plcDynamicPinBlock> dynamicOutputs;
        /// <summary>Property ids in definition order: index lists, typed properties, constant decimal lists.</summary>
        private readonly List<string> propertyIds = new List<string>();
        private readonly Dictionary<string, double> internalValues = new Dictionary<string, double>();
        private readonly Dictionary<string, string> textValues = new Dictionary<string, string>();

        public PlcEntryWrapper(plcEntry entry, bool hasEnableInput)
        {
            PlcEntry = entry;
            this.hasEnableInput = hasEnableInput;
            dynamicInputs = (entry.Items ?? new object[0]).OfType<plcDynamicPinBlock>().ToList();
            dynamicOutputs = (entry.Items1 ?? new object[0]).OfType<plcDynamicPinBlock>().ToList();

            foreach (plcIndexedList list in entry.indexList ?? new plcIndexedList[0])
            {
                propertyIds.Add(list.id);
                internalValues[list.id] = list.index != null && list.index.Length > 0 ? list.index[0] : 0;
            }
            foreach (object property in entry.Items2 ?? new object[0])
            {
                var real = property as plcDoubleProperty;
                if (real != null)
                {
                    propertyIds.Add(real.id);
                    internalValues[real.id] = real.@default;
                }
                var text = property as plcStringProperty;
                if (text != null)
                {
                    propertyIds.Add(text.id);
                    textValues[text.id] = text.defaultText;
                }
            }
            foreach (plcIndexedList list in entry.constantDecimalList ?? new plcIndexedList[0])
            {
                propertyIds.Add(list.id);
                internalValues[list.id] = list.index != null && list.index.Length > 0 ? list.index[0] : 0;
            }

            RegisterWrapper = new PlcRegisterEntryWrapper();
            ValidInputPins = new List<plcPin>();
            ValidOutputPins = new List<plcPin>();
        }

        public plcEntry PlcEntry { get; }

        public plcEntryType BlockType
        {
            get { return PlcEntry.type; }
        }

        /// <summary>The program's input pins, in connection point order (enable pin first).</summary>
        public List<plcPin> ValidInputPins { get; private set; }

        public List<plcPin> ValidOutputPins { get; private set; }

        public int Sequence_ID { get; set; }

        public PlcRegisterEntryWrapper RegisterWrapper { get; set; }

        public bool UnsignedBlock { get; set; }

        public List<PlcFunctionBlockLoopUp> LookUpList { get; set; }

        public List<PlcFunctionBlockInterpolation> InterpolationList { get; set; }

        public PlcFunctionBlockReadModbus ReadModbusList { get; set; }

        public PlcFunctionBlockWriteModbus WriteModbusList { get; set; }

        public int numberOfDynamicInputPins
        {
            get { return dynamicInputs.Count; }
        }

        public int numberOfDynamicOutputPins
        {
            get { return dynamicOutputs.Count; }
        }

        internal bool HasEnableInput
        {
            get { return hasEnableInput; }
        }

        public plcDynamicPinBlock getDynamicInputBlock(int index)
        {
            return dynamicInputs[index];
        }

        public plcDynamicPinBlock getDynamicOutputBlock(int index)
        {
            return dynamicOutputs[index];
        }

        /// <summary>Every dynamic pin block gets its default number of pins.</summary>
        public void setPins()
        {
            setPins(dynamicInputs.Concat(dynamicOutputs)
                                 .Select(pins => new KeyValuePair<string, int>(pins.label, pins.defaultNumPins))
                                 .ToList());
        }

        /// <summary>
        /// Lays out the pins: the enable pin, then the inputs, then the outputs in definition order;
        /// a dynamic pin block gives as many pins as its count in pinCounts (inputs listed before
        /// outputs), numbered from 1.
        /// </summary>
        public void setPins(List<KeyValuePair<string, int>> pinCounts)
        {
            int next = 0;
            ValidInputPins = new List<plcPin>();
            if (hasEnableInput)
                ValidInputPins.Add(new plcPin { label = "EN", type = plcPinType.Logic });
            foreach (object pin in PlcEntry.Items ?? new object[0])
                AddPins(ValidInputPins, pin, pinCounts, ref next);

            ValidOutputPins = new List<plcPin>();
            foreach (object pin in PlcEntry.Items1 ?? new object[0])
                AddPins(ValidOutputPins, pin, pinCounts, ref next);
        }

        private static void AddPins(List<plcPin> pins, object pin, List<KeyValuePair<string, int>> pinCounts, ref int next)
        {
            var single = pin as plcPin;
            if (single != null)
            {
                pins.Add(single);
                return;
            }
            var dynamic = (plcDynamicPinBlock)pin;
            if (next >= pinCounts.Count || pinCounts[next].Key != dynamic.label)
                throw new System.ArgumentException("Pin counts do not match the dynamic pins of " + dynamic.label);
            int count = pinCounts[next++].Value;
            if (count < dynamic.minNumPins || count > dynamic.maxNumPins)
                throw new System.ArgumentOutOfRangeException(nameof(pinCounts), count, "Pin count out of range for " + dynamic.label);
            for (int index = 1; index <= count; index++)
                pins.Add(new plcPin { label = dynamic.label + index, type = dynamic.type });
        }

        /// <summary>A real property as shown to the user: the value with its decimal places already in it.</summary>
        public void SetPropertyFromDisplayFormat(string id, double value)
        {
            internalValues[id] = value;
        }

        public void SetPropertyInternalValue(string id, int value)
        {
            internalValues[id] = value;
        }

        public void SetPropertyInternalValue(string id, string value)
        {
            textValues[id] = value;
        }

        /// <summary>The value of the index-th property in definition order.</summary>
        public double getPropertyInternalValue(int index)
        {
            string id = propertyIds[index];
            return internalValues.TryGetValue(id, out double value) ? value : 0;
        }

        internal double GetProperty(string id)
        {
            return internalValues.TryGetValue(id, out double value) ? value : 0;
        }

        internal IEnumerable<double> PropertyValues
        {
            get { return propertyIds.Select(id => internalValues.TryGetValue(id, out double value) ? value : 0); }
        }
    }
}
