using System;
using System.Xml;
using System.Xml.Serialization;
using uDPI.Util;

namespace SDWL1DeviceDTM.BO {
    #region ISA100-Specific DTM Communication Object
    /// <summary>
    /// Class represents the ISA100 Specific DTM Communication
    /// </summary>
    [Serializable]
    [XmlRoot("FDT", Namespace = "x-schema:FdtISA100CommunicationSchema.xml")]
    public class ISA100DeviceDTMCommunication {
        /// <summary>
        /// Holds the single connect request that GetRequest serializes as the child of the FDT root
        /// element.
        /// </summary>
        private ISA100ConnectRequest _ConnectRequestField;

        /// <summary>
        /// Gets or sets the ConnectRequest value.
        /// </summary>
        public ISA100ConnectRequest ConnectRequest {
            get {
                return this._ConnectRequestField;
            }
            set {
                this._ConnectRequestField = value;
            }
        }

        /// <summary>
        /// Method to serialize the <see cref="ISA100DeviceDTMCommunication"/> object to a XML string.
        /// </summary>
        /// <returns></returns>
        public string GetRequest() {
            // The prefixes registered here match the attribute namespaces on ISA100ConnectRequest,
            // so tag and address come out as fdt attributes and burst as isa100_11atypes.
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
            xmlNamespaces.Add("fdt", "x-schema:FDTDataTypesSchema.xml");
            xmlNamespaces.Add("isa100_11atypes", "x-schema:FdtISA100DataTypesSchema.xml");
            // The root element takes the namespace from XmlRoot, so the request is an FDT element
            // in the ISA100 communication schema.
            return Serializer<ISA100DeviceDTMCommunication>.Serialize(this, xmlNamespaces);
        }
    }

    /// <summary>
    /// Class that represents the ISA100 connect request
    /// </summary>
    [Serializable]
    public class ISA100ConnectRequest {
        /// <summary>
        /// Tag and Address are serialized into the fdt namespace, while Burst goes into the ISA100
        /// data types namespace.
        /// </summary>
        private string _TagField;

        private string _AddressField;

        /// <summary>
        /// Burst is a value type, so it is always written, even when it was never set and is zero.
        /// </summary>
        private short _BurstField;

        /// <summary>
        /// Gets or sets the tag value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("tag", Namespace = "x-schema:FDTDataTypesSchema.xml")]
        public string Tag {
            get {
                return this._TagField;
            }
            set {
                this._TagField = value;
            }
        }

        /// <summary>
        /// Gets or sets the Address value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("address", Namespace = "x-schema:FDTDataTypesSchema.xml")]
        public string Address {
            get {
                return this._AddressField;
            }
            set {
                this._AddressField = value;
            }
        }

        /// <summary>
        /// Gets or sets the Burst value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("burst", Namespace = "x-schema:FdtISA100DataTypesSchema.xml")]
        public short Burst {
            get {
                return this._BurstField;
            }
            set {
                this._BurstField = value;
            }
        }
    }
    #endregion ISA100-Specific DTM Communication Object
}
