// Stand-in for the DTM base library (uDTM.DataTypes.ISA100): the ISA100 communication XML (connect,
// connect port, read, write, disconnect requests and responses), the ISA100 channels and the ISA100
// device identification.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using uDTM.Common.Utilities;

namespace uDTM.DataTypes.ISA100
{
    #region Communication
    /// <summary>
    /// One ISA100 communication document: the request or response it holds is the one set.
    /// GetRequest gives its XML, ParseResponse reads one.
    /// </summary>
    [Serializable]
    [XmlRoot("FDT", Namespace = ISA100Communication.CommunicationSchema)]
    public class ISA100Communication
    {
        public const string CommunicationSchema = "x-schema:FdtISA100CommunicationSchema.xml";
        public const string FdtDataTypesSchema = "x-schema:FDTDataTypesSchema.xml";

        public ISA100ConnectRequest ConnectRequest { get; set; }
        public ISA100ConnectResponse ConnectResponse { get; set; }
        public ISA100ConnectPortRequest ConnectPortRequest { get; set; }
        public ISA100ConnectPortResponse ConnectPortResponse { get; set; }
        public ReadRequest ReadRequest { get; set; }
        public ReadResponse ReadResponse { get; set; }
        public WriteRequest WriteRequest { get; set; }
        public WriteResponse WriteResponse { get; set; }
        public ISA100DisconnectPortRequest DisconnectPortRequest { get; set; }
        public ISA100DisconnectPortResponse DisconnectPortResponse { get; set; }
        public ISA100DisconnectRequest DisconnectRequest { get; set; }
        public ISA100DisconnectResponse DisconnectResponse { get; set; }

        /// <summary>
        /// The XML of this document.
        /// </summary>
        public string GetRequest()
        {
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
            xmlNamespaces.Add("fdt", FdtDataTypesSchema);
            return uDPI.Util.Serializer<ISA100Communication>.Serialize(this, xmlNamespaces);
        }

        /// <summary>
        /// The document of the XML text; null when it cannot be read.
        /// </summary>
        public static ISA100Communication ParseResponse(string xml)
        {
            return uDPI.Util.Serializer<ISA100Communication>.Deserialize(xml);
        }

        /// <summary>
        /// The bytes of the read response.
        /// </summary>
        public byte[] GetTransactionResponse()
        {
            if (ReadResponse == null || ReadResponse.CommunicationData == null)
            {
                return new byte[0];
            }
            return HexConverter.ConvertToByteArray(ReadResponse.CommunicationData.ByteArray);
        }
    }

    /// <summary>
    /// Status of an ISA100 service response; ServiceFeedbackCode 0 is success.
    /// </summary>
    public class ISA100ServiceStatus
    {
        [XmlAttribute("serviceFeedbackCode")] public uint ServiceFeedbackCode { get; set; }
        [XmlAttribute("statusCode")] public uint StatusCode { get; set; }
        [XmlAttribute("additionalCode")] public uint AdditionalCode { get; set; }
        [XmlAttribute("additionalDescription")] public string AdditionalDescription { get; set; }
        [XmlAttribute("serviceFeedbackDescription")] public string ServiceFeebackDescription { get; set; }
        [XmlAttribute("statusDescription")] public string StatusDescription { get; set; }
    }

    public class ISA100ConnectRequest
    {
        [XmlAttribute("tag", Namespace = ISA100Communication.FdtDataTypesSchema)] public string Tag { get; set; }
    }

    public class ISA100ConnectResponse
    {
        [XmlAttribute("communicationReference")] public string CommunicationReference { get; set; }
        public ISA100ServiceStatus Status { get; set; }
    }

    public class ISA100ConnectPortRequest
    {
        [XmlAttribute("communicationReference")] public string CommunicationReference { get; set; }
        [XmlAttribute("shortPort")] public ushort ShortPort { get; set; }
    }

    public class ISA100ConnectPortResponse
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
        public ISA100ServiceStatus Status { get; set; }
    }

    public class ISA100DisconnectPortRequest
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
    }

    public class ISA100DisconnectPortResponse
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
        public ISA100ServiceStatus Status { get; set; }
    }

    public class ISA100DisconnectRequest
    {
        [XmlAttribute("communicationReference")] public string CommunicationReference { get; set; }
    }

    public class ISA100DisconnectResponse
    {
        [XmlAttribute("communicationReference")] public string CommunicationReference { get; set; }
        public ISA100ServiceStatus Status { get; set; }
    }

    /// <summary>
    /// The attribute of an object a read or write addresses.
    /// </summary>
    public class AccessSpecificationVar
    {
        [XmlAttribute("objectId")] public ushort ObjectId { get; set; }
        [XmlAttribute("attributeId")] public ushort AttributeId { get; set; }
    }

    /// <summary>
    /// Bytes of a read or write as a hex string.
    /// </summary>
    public class CommunicationData
    {
        [XmlAttribute("byteArray")] public string ByteArray { get; set; }
    }

    public class ReadRequest
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
        public AccessSpecificationVar AccessSpecificationVar { get; set; }
    }

    public class ReadResponse
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
        public ISA100ServiceStatus Status { get; set; }
        public CommunicationData CommunicationData { get; set; }
    }

    public class WriteRequest
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
        public AccessSpecificationVar AccessSpecificationVar { get; set; }
        public CommunicationData CommunicationData { get; set; }
    }

    public class WriteResponse
    {
        [XmlAttribute("portCommunicationReference")] public string PortCommunicationReference { get; set; }
        public ISA100ServiceStatus Status { get; set; }
    }
    #endregion

    #region Channels
    /// <summary>
    /// The ISA100 channels of the DTM (the file Device1Isa100Channels.xml holds one).
    /// </summary>
    [XmlRoot("ISA100ChannelConfigurations")]
    public class ISA100ChannelConfigurations : FdtXmlType, IDisposable
    {
        [XmlAttribute("channelType")] public string ChannelType { get; set; }
        [XmlElement("ISA100Channel")] public List<ISA100Channel> Channels { get; set; } = new List<ISA100Channel>();

        public ISA100Channel GetChannelByID(string channelId)
        {
            return Channels.Find(C => C != null && C.Id == channelId);
        }

        public void AddChannel(ISA100Channel channel)
        {
            Channels.Add(channel);
        }

        /// <summary>
        /// Replaces the channel of that id (or adds it).
        /// </summary>
        public void SetChannel(ISA100Channel channel, string channelId)
        {
            int index = Channels.FindIndex(C => C != null && C.Id == channelId);
            if (index < 0)
            {
                Channels.Add(channel);
            }
            else
            {
                Channels[index] = channel;
            }
        }

        public static string Serialize(ISA100ChannelConfigurations configurations)
        {
            return FdtXml.ToXml(configurations);
        }

        public static ISA100ChannelConfigurations Deserialize(string xml)
        {
            return uDPI.Util.Serializer<ISA100ChannelConfigurations>.Deserialize(xml);
        }

        public void Dispose()
        {
            Channels.Clear();
        }
    }

    public class ISA100Channel
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("tag")] public string Tag { get; set; }
        [XmlAttribute("dataType")] public string DataType { get; set; }
        [XmlElement("SemanticInformation")] public List<SemanticInformation> SemanticInformation { get; set; }

        /// <summary>
        /// Drops the semantic information (the SP100 channel schema has none).
        /// </summary>
        public void RemoveSemanticInfo()
        {
            SemanticInformation = null;
        }
    }
    #endregion

    #region Device identification
    public enum busProtocolEnum
    {
        [XmlEnum("ISA_100_11a_6LoWPAN")] ISA_100_11a_6LoWPAN
    }

    /// <summary>
    /// ISA100 device identification document; ToString() gives the XML.
    /// </summary>
    [XmlRoot("FDT")]
    public class FDTISA100DeviceIdentification : FdtXmlType
    {
        public ISA100DeviceIdentifications DeviceIdentifications { get; set; }
    }

    public class ISA100DeviceIdentifications
    {
        [XmlAttribute("busCategory")] public string BusCategory { get; set; }
        [XmlElement("DeviceIdentification")] public List<ISA100DeviceIdentification> DeviceIdentification { get; set; }
    }

    public class ISA100DeviceIdentification
    {
        [XmlAttribute("idDTMSupportLevel")] public string idDTMSupportLevel { get; set; }
        public ISA100IdBusProtocol IdBusProtocol { get; set; }
        public ISA100IdBusProtocolVersion IdBusProtocolVersion { get; set; }
        public ISA100IdManufacturer IdManufacturer { get; set; }
        public ISA100IdTypeID IdTypeID { get; set; }
        public ISA100IdSoftwareRevision IdSoftwareRevision { get; set; }
        public ISA100IdHardwareRevision IdHardwareRevision { get; set; }
    }

    public class ISA100IdBusProtocol
    {
        [XmlAttribute("busProtocol")] public busProtocolEnum BusProtocol { get; set; }
    }

    public class ISA100IdBusProtocolVersion
    {
        [XmlAttribute("busProtocolMajorVersion")] public int BusProtocolMajorVersion { get; set; }
    }

    public class ISA100IdManufacturer
    {
        [XmlAttribute("vendorId")] public uint VendorId { get; set; }
    }

    public class ISA100IdTypeID
    {
        [XmlAttribute("modelId")] public uint ModelId { get; set; }
    }

    public class ISA100IdSoftwareRevision
    {
        [XmlAttribute("deviceRevision")] public byte DeviceRevision { get; set; }
    }

    public class ISA100IdHardwareRevision
    {
        [XmlAttribute("deviceRevision")] public byte DeviceRevision { get; set; }
    }
    #endregion
}
