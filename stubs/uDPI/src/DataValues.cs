// Stand-in for the device package runtime (uDPI): typed parameter values.
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace uDPI.DataTypes.DataValues
{
    /// <summary>
    /// Kind of a parameter value.
    /// </summary>
    public enum DpiDataType
    {
        Null,
        Bool,
        Int,
        UInt,
        Float,
        Double,
        String
    }

    /// <summary>
    /// A parameter value with its kind.
    /// </summary>
    [XmlInclude(typeof(NullValue))]
    [XmlInclude(typeof(BoolValue))]
    [XmlInclude(typeof(IntValue))]
    [XmlInclude(typeof(UIntValue))]
    [XmlInclude(typeof(FloatValue))]
    [XmlInclude(typeof(DoubleValue))]
    [XmlInclude(typeof(StringValue))]
    public abstract class DataValue
    {
        [XmlIgnore]
        public abstract DpiDataType DataType { get; }

        [XmlIgnore]
        public abstract object Value { get; set; }

        public override string ToString()
        {
            return Value == null ? string.Empty : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a value (plain or text) to the DataValue of the given kind; null or an unknown
        /// kind gives a NullValue.
        /// </summary>
        public static DataValue GetDataValue(DpiDataType dataType, object value)
        {
            if (value == null)
                return new NullValue();
            CultureInfo culture = CultureInfo.InvariantCulture;
            switch (dataType)
            {
                case DpiDataType.Bool:
                    if (value is string)
                    {
                        string text = ((string)value).Trim();
                        return new BoolValue(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
                    }
                    return new BoolValue(Convert.ToBoolean(value, culture));
                case DpiDataType.Int:
                    return new IntValue(Convert.ToInt32(value, culture));
                case DpiDataType.UInt:
                    return new UIntValue(Convert.ToUInt32(value, culture));
                case DpiDataType.Float:
                    return new FloatValue(Convert.ToSingle(value, culture));
                case DpiDataType.Double:
                    return new DoubleValue(Convert.ToDouble(value, culture));
                case DpiDataType.String:
                    return new StringValue(Convert.ToString(value, culture));
                default:
                    return new NullValue();
            }
        }
    }

    public class NullValue : DataValue
    {
        public override DpiDataType DataType { get { return DpiDataType.Null; } }
        [XmlIgnore]
        public override object Value { get { return null; } set { } }
    }

    public class BoolValue : DataValue
    {
        public BoolValue() { }
        public BoolValue(bool value) { Data = value; }
        [XmlAttribute("value")]
        public bool Data { get; set; }
        public override DpiDataType DataType { get { return DpiDataType.Bool; } }
        [XmlIgnore]
        public override object Value { get { return Data; } set { Data = Convert.ToBoolean(value, CultureInfo.InvariantCulture); } }
    }

    public class IntValue : DataValue
    {
        public IntValue() { }
        public IntValue(int value) { Data = value; }
        [XmlAttribute("value")]
        public int Data { get; set; }
        public override DpiDataType DataType { get { return DpiDataType.Int; } }
        [XmlIgnore]
        public override object Value { get { return Data; } set { Data = Convert.ToInt32(value, CultureInfo.InvariantCulture); } }
    }

    public class UIntValue : DataValue
    {
        public UIntValue() { }
        public UIntValue(uint value) { Data = value; }
        [XmlAttribute("value")]
        public uint Data { get; set; }
        public override DpiDataType DataType { get { return DpiDataType.UInt; } }
        [XmlIgnore]
        public override object Value { get { return Data; } set { Data = Convert.ToUInt32(value, CultureInfo.InvariantCulture); } }
    }

    public class FloatValue : DataValue
    {
        public FloatValue() { }
        public FloatValue(float value) { Data = value; }
        [XmlAttribute("value")]
        public float Data { get; set; }
        public override DpiDataType DataType { get { return DpiDataType.Float; } }
        [XmlIgnore]
        public override object Value { get { return Data; } set { Data = Convert.ToSingle(value, CultureInfo.InvariantCulture); } }
    }

    public class DoubleValue : DataValue
    {
        public DoubleValue() { }
        public DoubleValue(double value) { Data = value; }
        [XmlAttribute("value")]
        public double Data { get; set; }
        public override DpiDataType DataType { get { return DpiDataType.Double; } }
        [XmlIgnore]
        public override object Value { get { return Data; } set { Data = Convert.ToDouble(value, CultureInfo.InvariantCulture); } }
    }

    public class StringValue : DataValue
    {
        public StringValue() { }
        public StringValue(string value) { Data = value; }
        [XmlAttribute("value")]
        public string Data { get; set; }
        public override DpiDataType DataType { get { return DpiDataType.String; } }
        [XmlIgnore]
        public override object Value { get { return Data; } set { Data = Convert.ToString(value, CultureInfo.InvariantCulture); } }
    }
}
