/*
 * Extends the ISA100 device implementation with a burst value. When the protocol id matches
 * ISA100, it builds the ISA100 connect request XML from the DTM tag and that burst value.
 */
using System;
using System.Xml.Serialization;
using uDPI.Util;

namespace SDWL1DeviceDTM.BO {
    public class SDWLDeviceDtmImpln : uDTM.ISA100.UISA100DeviceDtmImpln {
        private short _BurstField;
        [XmlAttribute("burst", Namespace = "x-schema:FdtISA100DataTypesSchema.xml")]
        public short Burst {
            get { return this._BurstField; }
            set { this._BurstField = value; }
        }

        public SDWLDeviceDtmImpln(uDTMBase.Common.DtmInfo dtmInfo,
          uDTM.DataTypes.FrameInformation frameInfo,
          uDTM.DataTypes.ParentInformation parentDtmInfo,
          uDTMBase.DeviceDtm.DeviceModel.IUDeviceDtmBOModel deviceModel,
          Jigfdt.Fdt100.IFdtContainer fdtContainer,
          uDTMBase.Common.IFdtDtmPackage package,
          uDPI.Log.ILogger log,
          uDTM.Core.IUDtmChannel channel)
            : base(dtmInfo, frameInfo, parentDtmInfo, deviceModel, fdtContainer, package, log, channel) {
        }

        protected override string GetConnectionRequest() {
            string connectionRequest = string.Empty;
            // The protocol id is compared in lower case with the description of
            // BusProtocol_ISA100_11a_6LoWPAN, which is the same text ComRegister uses as a
            // registry subkey name.
            if (this._ProtocolID.ToLower() == uDTM.Common.EnumUtility.GetEnumDescription(uDTM.Common.BusProtocols.BusProtocol_ISA100_11a_6LoWPAN).ToLower()) {
                connectionRequest = PrepareISA100ConnectRequest();
            }
            else {
                // On a mismatch, the error is logged and an empty string, not null, is returned.
                this._Log.Error(string.Format("SDWLDeviceDtmImpln :: GetConnectionRequest : Failed to get connect request , Protocol ID {0} not matching with ISA100", this._ProtocolID));
            }
            return connectionRequest;
        }

        /// <summary>
        /// Method to prepare a connect request to use for a ISA100 network.
        /// </summary>
        /// <returns></returns>
        private string PrepareISA100ConnectRequest() {
            // Only Tag and Burst are set and Address stays null; XmlSerializer leaves null string
            // attributes out, so the request carries no address attribute.
            string request = new ISA100DeviceDTMCommunication {
                ConnectRequest = new ISA100ConnectRequest {
                    Tag = this._DtmInfo.Tag,
                    Burst = this.Burst
                }
            }.GetRequest();
            this._Log.Debug("SDWLDeviceDtmImpln :: PrepareISA100ConnectRequest: Returning Connect Request xml = " + request);
            return request;
        }
    }
}
