// Stand-in for the maker's drive-communication library (not available): the schema classes of a
// drive's PLC definition (global namespace, as the callers use them). The one simulated drive
// type's PLC definition is read into these from SimulatedDrivePlc.xml beside the stand-in.
using System.Xml.Serialization;

[XmlRoot("plcDescriptions")]
public class plcDescriptionList
{
    [XmlElement("plcDescription")]
    public plcDescription[] description;
}

/// <summary>The PLC definition of one drive type and firmware version.</summary>
public class plcDescription
{
    [XmlAttribute]
    public string driveID;

    [XmlAttribute]
    public decimal firmwareVersion;

    /// <summary>Lowest firmware version the compiled program format needs.</summary>
    [XmlAttribute]
    public int compilerVersion;

    /// <summary>Program (flash) memory in bytes.</summary>
    [XmlAttribute]
    public int flashSize;

    /// <summary>Working (RAM) memory in bytes.</summary>
    [XmlAttribute]
    public int ramSize;

    [XmlElement("register")]
    public plcRegister[] register;

    [XmlElement("group")]
    public plcGroup[] group;
}

/// <summary>A drive value a PLC input or output block can be tied to.</summary>
public class plcRegister
{
    [XmlAttribute] public string name;
    [XmlAttribute] public string tooltip;
    [XmlAttribute] public bool data;
    [XmlAttribute] public bool readable;
    [XmlAttribute] public bool writeable;
    [XmlAttribute] public int resolution;
    [XmlAttribute] public double minimum;
    [XmlAttribute] public double maximum;
    [XmlAttribute] public bool percentage;
    [XmlAttribute] public bool speed;
}

public class plcGroup
{
    [XmlAttribute]
    public string caption;

    /// <summary>PNG image of the group.</summary>
    [XmlElement(DataType = "base64Binary")]
    public byte[] icon;

    [XmlElement("entry")]
    public plcEntry[] entry;
}

public enum plcEntryType
{
    FunctionBlock,
    ConstantInput,
    DataInput,
    LinkFrom,
    LinkTo,
    CompositeBlock,
    LogicSubroutineIn,
    LogicSubroutineOut
}

public class plcEntry
{
    [XmlAttribute] public int id;
    [XmlAttribute] public string name;
    [XmlAttribute] public string caption;
    [XmlAttribute] public string helpInfo = "";
    [XmlAttribute] public plcEntryType type;
    [XmlAttribute] public bool InputEnablePin;
    [XmlAttribute] public bool useSign;

    /// <summary>What the simulated drive computes for this block (AND, ADD, ...).</summary>
    [XmlAttribute] public string function = "";

    /// <summary>Lowest firmware version that runs this block.</summary>
    [XmlAttribute] public int minVersion;

    /// <summary>Input pins.</summary>
    [XmlArray("inputs")]
    [XmlArrayItem("pin", typeof(plcPin))]
    [XmlArrayItem("dynamicPins", typeof(plcDynamicPinBlock))]
    public object[] Items;

    /// <summary>Output pins.</summary>
    [XmlArray("outputs")]
    [XmlArrayItem("pin", typeof(plcPin))]
    [XmlArrayItem("dynamicPins", typeof(plcDynamicPinBlock))]
    public object[] Items1;

    /// <summary>Properties.</summary>
    [XmlArray("properties")]
    [XmlArrayItem("double", typeof(plcDoubleProperty))]
    [XmlArrayItem("string", typeof(plcStringProperty))]
    [XmlArrayItem("lookUp", typeof(plcLookUp))]
    [XmlArrayItem("interpolation", typeof(plcInterpolation))]
    [XmlArrayItem("readModbus", typeof(plcReadModbus))]
    [XmlArrayItem("writeModbus", typeof(plcWriteModbus))]
    public object[] Items2;

    [XmlArray("symbol")]
    [XmlArrayItem("line", typeof(plcLine))]
    [XmlArrayItem("circle", typeof(plcCircle))]
    [XmlArrayItem("label", typeof(plcLabel))]
    public object[] Symbol;

    [XmlArray("flippedSymbol")]
    [XmlArrayItem("line", typeof(plcLine))]
    [XmlArrayItem("circle", typeof(plcCircle))]
    [XmlArrayItem("label", typeof(plcLabel))]
    public object[] FlippedSymbol;

    [XmlElement("indexList")]
    public plcIndexedList[] indexList;

    [XmlElement("constantDecimalList")]
    public plcIndexedList[] constantDecimalList;
}

public enum plcPinType
{
    Data,
    Logic
}

public class plcPin
{
    [XmlAttribute] public string label = "";
    [XmlAttribute] public plcPinType type;
}

/// <summary>A pin the user may repeat between minNumPins and maxNumPins times.</summary>
public class plcDynamicPinBlock
{
    [XmlAttribute] public string label = "";
    [XmlAttribute] public plcPinType type;
    [XmlAttribute] public int minNumPins;
    [XmlAttribute] public int maxNumPins;
    [XmlAttribute] public int defaultNumPins;
}

/// <summary>A selection: each text stands for the internal value of the same position in index.</summary>
public class plcIndexedList
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlElement("text")] public string[] text;
    [XmlElement("index")] public int[] index;
}

public class plcDoubleProperty
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlAttribute("default")] public int @default;
    [XmlAttribute] public int min;
    [XmlIgnore] public bool minSpecified;
    [XmlAttribute] public int max;
    [XmlIgnore] public bool maxSpecified;
    [XmlAttribute] public int decimalPlaces;
}

public class plcStringProperty
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlAttribute] public string defaultText = "";
    [XmlAttribute] public int maxLength;
}

public class plcLookUp
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlAttribute] public int maxLength;
}

public class plcInterpolation
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlAttribute] public int maxLength;
}

public class plcReadModbus
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlAttribute] public int maxPolls;
}

public class plcWriteModbus
{
    [XmlAttribute] public string id;
    [XmlAttribute] public string description;
    [XmlAttribute] public int maxPolls;
}

public class plcLine
{
    [XmlAttribute] public double X1;
    [XmlAttribute] public double Y1;
    [XmlAttribute] public double X2;
    [XmlAttribute] public double Y2;
    [XmlAttribute] public string Style = "Solid";
}

public class plcCircle
{
    [XmlAttribute] public double X;
    [XmlAttribute] public double Y;
    [XmlAttribute] public double Radius;
}

public class plcLabel
{
    [XmlAttribute] public double X;
    [XmlAttribute] public double Y;
    [XmlAttribute] public double FontSize;
    [XmlAttribute] public string Text;
    [XmlAttribute] public string Property;
}
