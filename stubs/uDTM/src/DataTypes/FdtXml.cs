// Stand-in for the DTM base library (uDTM.DataTypes): the FDT XML data types the DTM builds and reads.
// They are XmlSerializer classes; ToString() gives the XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace uDTM.DataTypes
{
    #region Xml helper
    /// <summary>
    /// Serializes the FDT XML data types to text (uDPI.Util.Serializer reads them back).
    /// </summary>
    public static class FdtXml
    {
        public static string ToXml(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
            using (StringWriter writer = new StringWriter())
            using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
            {
                serializer.Serialize(xmlWriter, value);
                xmlWriter.Flush();
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Base of the FDT XML data types: ToString() gives the XML.
    /// </summary>
    public abstract class FdtXmlType
    {
        public override string ToString()
        {
            return FdtXml.ToXml(this);
        }
    }
    #endregion

    #region Enumerations
    /// <summary>
    /// FDT boolean. The second names (Enable, YES) are the same values.
    /// </summary>
    public enum BooleanType
    {
        [XmlEnum("false")] BoolTypeFalse = 0,
        [XmlEnum("true")] BoolTypeTrue = 1,
        [XmlIgnore] Enable = BoolTypeTrue,
        [XmlIgnore] YES = BoolTypeTrue
    }

    /// <summary>
    /// FDT data types. Three spellings are in use: FDT schema names, the short type names of the
    /// device description and a few others; the same data type has the same value.
    /// </summary>
    public enum FdtDataType
    {
        [XmlEnum("boolean")] boolean = 1,
        [XmlEnum("integer")] integer,
        [XmlEnum("unsigned")] unsigned,
        [XmlEnum("float")] floatingPoint,
        [XmlEnum("enumerator")] enumerator,
        [XmlEnum("bitEnumerator")] multibleEnumerator,
        [XmlEnum("string")] string8,
        [XmlEnum("unicode")] string16,
        [XmlEnum("string32")] string32,
        [XmlEnum("password")] string8_Password,
        [XmlEnum("packedAscii")] fixedLengthBinaryString,
        [XmlEnum("date")] date,
        [XmlEnum("time")] time,
        [XmlEnum("dateAndTime")] dateTime,
        [XmlEnum("timeData")] timeData,
        [XmlEnum("dateTimeData")] dateTimeData,
        [XmlEnum("bitString")] fixedLengthByteString,
        [XmlEnum("binary")] longByteString,
        [XmlIgnore] Bit = boolean,
        [XmlIgnore] Int = integer,
        [XmlIgnore] UInt = unsigned,
        [XmlIgnore] UnsignedInt = unsigned,
        [XmlIgnore] Float = floatingPoint,
        [XmlIgnore] Double = floatingPoint,
        [XmlIgnore] String = string8,
        [XmlIgnore] Packed = fixedLengthBinaryString,
        [XmlIgnore] Date = date,
        [XmlIgnore] Duration = time,
        [XmlIgnore] Time_Value = timeData,
        [XmlIgnore] Date_Time = dateTime,
        [XmlIgnore] BitString = fixedLengthByteString
    }

    /// <summary>
    /// Operation mode of an FDT function or a read.
    /// </summary>
    public enum OperationMode
    {
        [XmlEnum("offline")] Offline = 0,
        [XmlEnum("online")] Online = 1,
        [XmlEnum("both")] Both = 2,
        [XmlEnum("read")] Read = 3,
        [XmlEnum("eventedRead")] EventedRead = 4
    }

    public enum DtmDataState
    {
        [XmlEnum("validModified")] ValidModified,
        [XmlEnum("validUnmodified")] ValidUnmodified
    }

    public enum UserLevel
    {
        [XmlEnum("observer")] Observer,
        [XmlEnum("maintenance")] Maintenance
    }

    public enum ChannelModeEnum
    {
        [XmlEnum("enable")] Enable
    }

    public enum ItemType
    {
        [XmlEnum("item")] Item
    }

    public enum ItemKindEnum
    {
        [XmlEnum("data")] Data
    }

    [Flags]
    public enum QualityBitsEnum
    {
        [XmlEnum("bad")] Bad = 0x00,
        [XmlEnum("bad_DataNotAvailable")] Bad_DataNotAvailable = 0x04,
        [XmlEnum("nonSpecific")] NonSpecific = 0x100,
        [XmlEnum("nonSpecific_NonSpecific")] NonSpecific_NonSpecific = 0x200,
        [XmlEnum("good")] Good = 0xC0
    }

    public enum LimitBitsEnum
    {
        [XmlEnum("notLimited")] NotLimited
    }

    public enum ItemErrorDescriptionEnum
    {
        [XmlEnum("validValue")] ValidValue,
        [XmlEnum("itemDoesntExist")] ItemDoesntExist
    }

    public enum StatusFlag
    {
        [XmlEnum("good")] Good,
        [XmlEnum("invalidOrDataNotAvailable")] InvalidOrDataNotAvailable
    }

    /// <summary>
    /// Release of the frame's FDT schema set.
    /// </summary>
    public enum ReleaseVersion
    {
        SP100,
        SP121
    }

    public enum FdtApplicationIds
    {
        [XmlEnum("fdtMenu_Overview")] FdtMenu_Overview,
        [XmlEnum("fdtMenu_Configuration")] FdtMenu_Configuration
    }
    #endregion

    #region Frame and parent information
    /// <summary>
    /// What the DTM knows of the frame: the FDT release its schemas follow.
    /// </summary>
    public class FrameInformation
    {
        private ReleaseVersion _ReleaseVersion = ReleaseVersion.SP121;

        public ReleaseVersion GetReleaseVersion()
        {
            return _ReleaseVersion;
        }
    }

    /// <summary>
    /// What the DTM knows of its parent (communication) component.
    /// </summary>
    public class ParentInformation
    {
    }

    /// <summary>
    /// FDT user information handed by IDtm.Config.
    /// </summary>
    [XmlRoot("FDTUserInformation")]
    public class FDTUserInformation : FdtXmlType
    {
        [XmlAttribute("userLevel")] public UserLevel UserLevel { get; set; } = UserLevel.Maintenance;
    }

    public class UserInfo
    {
        public FDTUserInformation FDTUserInformation { get; set; }
    }
    #endregion
}
