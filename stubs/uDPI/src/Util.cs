// Stand-in for the device package runtime (uDPI): XML serializer helper, enum descriptions, data type names.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using uDPI.DataTypes.DataValues;

namespace uDPI.Util
{
    /// <summary>
    /// Serializes objects of type T to XML text and back with XmlSerializer.
    /// </summary>
    public static class Serializer<T>
    {
        public static string Serialize(T value)
        {
            return Serialize(value, null);
        }

        public static string Serialize(T value, XmlSerializerNamespaces namespaces)
        {
            return Serialize(value, namespaces, null);
        }

        /// <summary>
        /// Serializes with the given namespaces and writer settings (either may be null).
        /// </summary>
        public static string Serialize(T value, XmlSerializerNamespaces namespaces, XmlWriterSettings settings)
        {
            if (value == null)
                return null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                if (settings == null)
                {
                    if (namespaces != null)
                        serializer.Serialize(writer, value, namespaces);
                    else
                        serializer.Serialize(writer, value);
                    return writer.ToString();
                }
                using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                {
                    if (namespaces != null)
                        serializer.Serialize(xmlWriter, value, namespaces);
                    else
                        serializer.Serialize(xmlWriter, value);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Returns default(T) when the text is empty or is not XML of T.
        /// </summary>
        public static T Deserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(xml))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
        }

        public static T Deserialize(Stream stream)
        {
            if (stream == null)
                return default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }
    }

    /// <summary>
    /// Enum helpers.
    /// </summary>
    public class EnumUtility
    {
        /// <summary>
        /// The text of the member's [Description], or the member name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            if (value == null)
                return string.Empty;
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null)
                return value.ToString();
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }

    /// <summary>
    /// Thrown by EndUpload/EndDownload when the operation was cancelled.
    /// </summary>
    public class DpiAsyncOperationCancelledException : Exception
    {
        public DpiAsyncOperationCancelledException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Data type names of the package description.
    /// </summary>
    public static class DPIUtility
    {
        /// <summary>
        /// Maps a description data type name (Bool, UInt8..UInt32, Int8..Int32, Byte, Float, Double, String,
        /// BitString8..64) to the value kind; unknown names give Null.
        /// </summary>
        public static DpiDataType GetDataType(string dataType)
        {
            switch (dataType)
            {
                case "Bit":
                case "Bool":
                    return DpiDataType.Bool;
                case "Byte":
                case "UInt8":
                case "UInt16":
                case "UInt24":
                case "UInt32":
                case "BitString8":
                case "BitString16":
                case "BitString32":
                    return DpiDataType.UInt;
                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    return DpiDataType.Int;
                case "Float":
                    return DpiDataType.Float;
                case "Double":
                    return DpiDataType.Double;
                case "String":
                    return DpiDataType.String;
                default:
                    return DpiDataType.Null;
            }
        }

        /// <summary>
        /// Byte length of a data type on the wire (String: 0, the definition gives it).
        /// </summary>
        public static int GetLength(string dataType)
        {
            switch (dataType)
            {
                case "Bit":
                case "Bool":
                case "Byte":
                case "UInt8":
                case "Int8":
                case "BitString8":
                    return 1;
                case "UInt16":
                case "Int16":
                case "BitString16":
                    return 2;
                case "UInt24":
                case "Int24":
                    return 3;
                case "UInt32":
                case "Int32":
                case "Float":
                case "BitString32":
                    return 4;
                case "Double":
                    return 8;
                default:
                    return 0;
            }
        }
    }
}
