// Stand-in for the DTM base library (uDTM.DataTypes): DTMParameters, exported variables, values,
// item lists and documentation variables of the FDT XML schemas.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace uDTM.DataTypes
{
    #region DTMParameters
    [XmlRoot("DTMParameters")]
    public class DTMParameters : FdtXmlType
    {
        [XmlAttribute("storageState")] public string StorageState { get; set; }
        [XmlAttribute("dataSetState")] public DtmDataState DataSetState { get; set; }
        [XmlAttribute("modifiedInDevice")] public bool ModifiedInDevice { get; set; }
        public DtmDeviceType DtmDeviceType { get; set; }
        public DtmDevice DtmDevice { get; set; }
    }

    public class DtmDeviceType
    {
        [XmlAttribute("manufacturerId")] public string ManufacturerId { get; set; }
        [XmlAttribute("deviceTypeId")] public string DeviceTypeId { get; set; }
        [XmlAttribute("classificationId")] public string ClassificationId { get; set; }
        [XmlAttribute("readAccess")] public BooleanType ReadAccess { get; set; }
        [XmlAttribute("writeAccess")] public BooleanType WriteAccess { get; set; }
        [XmlAttribute("dtmDevTypeID")] public string DtmDevTypeID { get; set; }
        [XmlAttribute("dtmDevTypeIDVersion")] public string DtmDevTypeIDVersion { get; set; }
        public VersionInformation VersionInformation { get; set; }
        [XmlArrayItem("LanguageId")] public List<string> SupportedLanguages { get; set; }
        public BusCategories BusCategories { get; set; }
    }

    public class VersionInformation
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("vendor")] public string Vendor { get; set; }
        [XmlAttribute("version")] public string Version { get; set; }
        [XmlAttribute("date", DataType = "date")] public DateTime Date { get; set; }
        [XmlAttribute("descriptor")] public string Descriptor { get; set; }
    }

    public class BusCategories
    {
        [XmlElement("BusCategory")] public List<BusCategory> BusCategory { get; set; }
    }

    public class BusCategory
    {
        [XmlAttribute("busCategory")] public string BusCategoryAttr { get; set; }
    }

    public class DtmDevice
    {
        [XmlAttribute("tag")] public string Tag { get; set; }
        [XmlElement("BusInformation")] public List<BusInformation> BusInformation { get; set; }
        public ChannelReferences ChannelReferences { get; set; }
        public ExportedVariables ExportedVariables { get; set; }
    }

    public class BusInformation
    {
        [XmlElement("UserDefinedBus")] public List<UserDefinedBus> UserDefinedBus { get; set; }
    }

    public class UserDefinedBus
    {
    }

    public class ChannelReferences
    {
        [XmlElement("ChannelReference")] public List<ChannelReference> ChannelReference { get; set; }
    }

    public class ChannelReference
    {
        [XmlAttribute("idref")] public string Idref { get; set; }
        public ChannelInformation ChannelInformation { get; set; }
    }

    public class ChannelInformation
    {
        public ChannelModes ChannelModes { get; set; }
        public BusCategories BusCategories { get; set; }
    }

    public class ChannelModes
    {
        [XmlElement("ChannelMode")] public List<ChannelMode> ChannelModesElement { get; set; }
    }

    public class ChannelMode
    {
        [XmlAttribute("channelMode")] public ChannelModeEnum ChannelModeAttr { get; set; }
    }

    public class ExportedVariables
    {
        public DtmVariables DtmVariables { get; set; }
    }

    /// <summary>
    /// A named group of exported variables; groups nest.
    /// </summary>
    [XmlRoot("DtmVariables")]
    public class DtmVariables : FdtXmlType
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlElement("DtmVariable")] public List<DtmVariable> DtmVariable { get; set; } = new List<DtmVariable>();
        [XmlElement("DtmVariables")] public List<DtmVariables> DtmVariableList { get; set; } = new List<DtmVariables>();
    }

    public class DtmVariable
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("descriptor")] public string Descriptor { get; set; }
        [XmlElement("SemanticInformation")] public List<SemanticInformation> SemanticInformation { get; set; }
        public Value Value { get; set; }
    }

    public class Value
    {
        public Variant Variant { get; set; }
    }

    public class SemanticInformation
    {
        [XmlAttribute("applicationDomain")] public string ApplicationDomain { get; set; }
        [XmlAttribute("semanticId")] public string SemanticId { get; set; }
    }
    #endregion

    #region Values
    /// <summary>
    /// An FDT value: the part that is set depends on the data type.
    /// </summary>
    public class Variant
    {
        [XmlAttribute("dataType")] public FdtDataType DataType { get; set; }
        // A variant built without a data type (the device status of the item read) carries no dataType attribute.
        [XmlIgnore] public bool DataTypeSpecified { get { return DataType != 0; } set { } }
        public NumberData NumberData { get; set; }
        public StringData StringData { get; set; }
        public TimeData TimeData { get; set; }
        public BinaryVariable BinaryVariable { get; set; }
        public EnumeratorVariable EnumeratorVariable { get; set; }

        /// <summary>
        /// Builds the variant of a value: numbers (boolean, integer, unsigned, float, date, time)
        /// as NumberData, enumerators from an EnumeratorVariable, strings and date-time text as
        /// StringData, time data as TimeData and byte strings as BinaryVariable.
        /// </summary>
        public static Variant GetVariant(FdtDataType dataType, object value)
        {
            Variant variant = new Variant() { DataType = dataType };
            switch (dataType)
            {
                case FdtDataType.boolean:
                case FdtDataType.date:
                case FdtDataType.floatingPoint:
                case FdtDataType.integer:
                case FdtDataType.unsigned:
                case FdtDataType.time:
                    variant.NumberData = new NumberData { Number = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
                    break;
                case FdtDataType.enumerator:
                case FdtDataType.multibleEnumerator:
                    variant.EnumeratorVariable = value as EnumeratorVariable;
                    break;
                case FdtDataType.timeData:
                case FdtDataType.dateTimeData:
                    DateTime time = DateTime.MinValue;
                    if (value is DateTime)
                    {
                        time = (DateTime)value;
                    }
                    else
                    {
                        DateTime.TryParse(Convert.ToString(value), out time);
                    }
                    variant.TimeData = new TimeData { Time = time };
                    break;
                case FdtDataType.fixedLengthByteString:
                case FdtDataType.longByteString:
                    variant.BinaryVariable = new BinaryVariable { BinData = Convert.ToString(value) };
                    break;
                default:
                    variant.StringData = new StringData { String = Convert.ToString(value) };
                    break;
            }
            return variant;
        }
    }

    public class NumberData
    {
        [XmlAttribute("number")] public string Number { get; set; }
    }

    public class StringData
    {
        [XmlAttribute("string")] public string String { get; set; }
    }

    public class TimeData
    {
        [XmlAttribute("time")] public DateTime Time { get; set; }
    }

    public class BinaryVariable
    {
        [XmlAttribute("binData")] public string BinData { get; set; }
    }

    public class EnumeratorVariable
    {
        public FdtVariable Variable { get; set; }
        public EnumeratorEntries EnumeratorEntries { get; set; }
    }

    public class FdtVariable
    {
        public EnumeratorEntry EnumeratorEntry { get; set; }
    }

    public class EnumeratorEntries
    {
        [XmlElement("EnumeratorEntry")] public List<EnumeratorEntry> EnumeratorEntry { get; set; }
    }

    public class EnumeratorEntry
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("index")] public uint Index { get; set; }
    }
    #endregion

    #region Item lists (single device / instance data access)
    [XmlRoot("DtmItemInfoList")]
    public class DtmItemInfoList : FdtXmlType
    {
        [XmlElement("DtmItemInfo")] public List<DtmItemInfo> DtmItemInfo { get; set; }
    }

    public class DtmItemInfo
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("label")] public string Label { get; set; }
        [XmlAttribute("descriptor")] public string Descriptor { get; set; }
        [XmlAttribute("dataType")] public FdtDataType DataType { get; set; }
        [XmlAttribute("itemType")] public ItemType ItemType { get; set; }
        [XmlAttribute("readAccess")] public BooleanType ReadAccess { get; set; }
        [XmlAttribute("writeAccess")] public BooleanType WriteAccess { get; set; }
        [XmlElement("SemanticInformation")] public List<SemanticInformation> SemanticInformations { get; set; }
        [XmlElement("ItemKind")] public List<ItemKind> ItemKind { get; set; }
        public UnitDescription UnitDescription { get; set; }
        public RangeDescriptions RangeDescriptions { get; set; }
        public ValueDescription ValueDescription { get; set; }
    }

    public class ItemKind
    {
        [XmlAttribute("itemKind")] public ItemKindEnum ItemKindAttr { get; set; }
    }

    public class ItemReference
    {
        [XmlAttribute("idref")] public string Idref { get; set; }
    }

    public class UnitDescription
    {
        public ItemReference ItemReference { get; set; }
    }

    public class RangeDescriptions
    {
        [XmlElement("RangeDescription")] public List<RangeDescription> RangeDescription { get; set; }
    }

    public class RangeDescription
    {
        public RangeDescriptionType LowerRangeDescription { get; set; }
        public RangeDescriptionType UpperRangeDescription { get; set; }
    }

    public class RangeDescriptionType
    {
        public ItemReference ItemReference { get; set; }
        public NumberData NumberData { get; set; }
        public StringData StringData { get; set; }
        public TimeData TimeData { get; set; }
    }

    public class ValueDescription
    {
        public PossibleEnumerations PossibleEnumerations { get; set; }
    }

    public class PossibleEnumerations
    {
        public EnumeratorEntries EnumeratorEntries { get; set; }
    }

    [XmlRoot("DtmItemSelectionList")]
    public class DtmItemSelectionList : FdtXmlType
    {
        [XmlElement("DtmItemSelection")] public List<DtmItemSelection> DtmItemSelections { get; set; } = new List<DtmItemSelection>();
    }

    public class DtmItemSelection
    {
        [XmlAttribute("id")] public string Id { get; set; }
    }

    [XmlRoot("DtmItemList")]
    public class DtmItemList : FdtXmlType
    {
        [XmlElement("DtmItem")] public List<DtmItem> DtmItem { get; set; }
    }

    /// <summary>
    /// One item value with its quality, limit and error description.
    /// </summary>
    public class DtmItem
    {
        [XmlAttribute("id")] public string Id { get; set; }
        public TimeData TimeStamp { get; set; }
        public ItemStatus ItemStatus { get; set; }
        public ItemError ItemError { get; set; }
        public Variant Variant { get; set; }

        public static DtmItem GetDtmItem(string id, TimeData timeStamp, QualityBitsEnum quality, LimitBitsEnum limit, string errorText,
            ItemErrorDescriptionEnum errorDescription, Variant variant)
        {
            return new DtmItem()
            {
                Id = id,
                TimeStamp = timeStamp,
                ItemStatus = new ItemStatus() { QualityBits = quality, LimitBits = limit },
                ItemError = new ItemError() { Descriptor = errorText, ItemErrorDescription = errorDescription },
                Variant = variant
            };
        }
    }

    public class ItemStatus
    {
        [XmlAttribute("qualityBits")] public QualityBitsEnum QualityBits { get; set; }
        [XmlAttribute("limitBits")] public LimitBitsEnum LimitBits { get; set; }
    }

    public class ItemError
    {
        [XmlAttribute("descriptor")] public string Descriptor { get; set; }
        [XmlAttribute("itemErrorDescription")] public ItemErrorDescriptionEnum ItemErrorDescription { get; set; }
    }
    #endregion

    #region Documentation
    [XmlRoot("DocumentVariables")]
    public class DocumentVariables : FdtXmlType
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlElement("GraphicReference")] public List<GraphicReference> GraphicReference { get; set; }
        [XmlElement("DocumentVariable")] public List<DocumentVariable> DocumentVariable { get; set; }
        [XmlElement("DocumentVariables")] public List<DocumentVariables> ChildDocumentVariables { get; set; }
    }

    public class GraphicReference
    {
        [XmlAttribute("path")] public string Path { get; set; }
    }

    public class DocumentVariable
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("descriptor")] public string Descriptor { get; set; }
        [XmlAttribute("display")] public string Display { get; set; }
        [XmlAttribute("statusFlag")] public StatusFlag StatusFlag { get; set; }
        public Unit Unit { get; set; }
        public Ranges Ranges { get; set; }
    }

    public class Unit
    {
        public EnumeratorVariable EnumeratorVariable { get; set; }
    }

    public class Ranges
    {
        [XmlElement("Range")] public List<Range> Range { get; set; }
    }

    public class Range
    {
        public RangeType LowerRange { get; set; }
        public RangeType UpperRange { get; set; }
    }

    public class RangeType
    {
        public NumberData NumberData { get; set; }
    }
    #endregion

    #region Channels
    /// <summary>
    /// A channel with id and tag only, for frames that do not know the DTM's protocol.
    /// </summary>
    [XmlRoot("BasicChannelParameter")]
    public class BasicChannelParameter : FdtXmlType
    {
        [XmlAttribute("channelType")] public string ChannelType { get; set; }
        public BasicChannel BasicChannel { get; set; }

        public static string Serialize(BasicChannelParameter parameter)
        {
            return FdtXml.ToXml(parameter);
        }
    }

    public class BasicChannel
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("tag")] public string Tag { get; set; }
    }
    #endregion
}
