/*
 * Implements an ISA100 device DTM on top of the shared device DTM base. It keeps one channel
 * configuration, read from the package and persisted under a "ChannelData" key, and serves and
 * accepts channel and DTM parameter XML. Connecting takes two stages: SetCommunication sends a
 * device connect request, HandleConnectResponse stores the device-level reference and sends a
 * connect-port request, and OnTransactionResponse hands the port reply to
 * HandleConnectPortResponse. That method starts the transaction manager, enables communication and
 * validates the device. Disconnecting runs the other way, port first and then device. Both paths
 * share _DtmInfo.StateMachine and the two communication reference fields, and the SP100 release
 * version drops semantic and some device-type data from what is returned.
 */
namespace uDTM.ISA100
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using uDTM.Common;
    using uDTM.Core;
    using uDTM.DataTypes;
    using uDTM.DataTypes.ISA100;
    using uDTMBase.Common;
    using uDTMBase.DeviceDtm;
    using uDTMBase.DeviceDtm.Channels;
    using uDTMBase.DeviceDtm.DeviceModel;
    using Jigfdt.Fdt100;
    using uDPI.Log;
    using uDPI.Util;
    using EnumUtility = uDTM.Common.EnumUtility;
    using System.Threading;

    #endregion

    /// <summary>
    /// The base class does connection plumbing and persistence. This subclass adds the ISA100
    /// request and response XML, the channel configuration, and the state changes made at each
    /// connect and disconnect step.
    /// </summary>
    public class UISA100DeviceDtmImpln : UDeviceDtmImpl
    {
        #region Fields
        #region Private Fields
        /// <summary>
        /// Holds every channel. InitializeChannels fills it from the package, Load replaces it
        /// wholesale, and SetChannelData swaps single entries by id. Save serializes it, and
        /// Dispose releases it and sets it to null.
        /// </summary>
        private ISA100ChannelConfigurations _ISA100ChannelConfiguration;
        private string _Address128 = string.Empty;
        /// <summary>
        /// The device-level reference from the connect response. _CommunicationReference is
        /// overwritten with the port reference once the port connects, so this copy is what
        /// DisconnectDevice sends and what HandleDisconnectResponse matches and then clears.
        /// </summary>
        private string _ConnectResponseReference = string.Empty;
        #endregion

        #region Public Fields

        /// <summary>
        /// Sent as ShortPort in the connect-port request. The value is read when the connect
        /// response arrives, so it has to hold the wanted port by then; if it was never set, it is
        /// 0.
        /// </summary>
        public ushort UAPID
        {
            get;
            set;
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The application domain set here is passed to BeginGetParameters. The protocol id is
        /// compared in GetConnectionRequest, passed to ConnectRequest and written as the bus
        /// category of each channel reference.
        /// </summary>
        public UISA100DeviceDtmImpln(DtmInfo dtmInfo, FrameInformation frameInfo, ParentInformation parentDtmInfo, IUDeviceDtmBOModel deviceModel,
            IFdtContainer fdtContainer, IFdtDtmPackage package, ILogger log, IUDtmChannel channel)
            : base(dtmInfo, frameInfo, parentDtmInfo, deviceModel, fdtContainer, package, log, channel)
        {
            _ISA100ChannelConfiguration = new ISA100ChannelConfigurations();
            _ApplicationDomain = "FDT_ISA100_11a";
            _ProtocolID = EnumUtility.GetEnumDescription(BusProtocols.ISA100);
        }
        #endregion

        #region Public Methods 
        /// <summary>
        /// Returns one channel wrapped in a configuration document, or an empty string for an
        /// unknown channel id. For a protocol id this DTM does not support, it returns only the
        /// channel's id and tag in the basic channel schema.
        /// </summary>
        public override string GetChannelData(string parameterPath, string protocolId, string channelID)
        {
            string channelParameterXML = string.Empty;
            ISA100Channel isa100Channel = _ISA100ChannelConfiguration.GetChannelByID(channelID);
            if (null == isa100Channel)
            {
                _Log.Error("UISA100DeviceDtmImpln::GetChannelData: channelDefinition pointer is NUll");
                return string.Empty;
            }

            // For example, a protocol id that IsFdtDeviceTypeSupported rejects still gets an
            // answer for a known channel, but only its Id and Tag, with the configuration's
            // ChannelType.
            if (false == IsFdtDeviceTypeSupported(protocolId))
            {
                channelParameterXML = BasicChannelParameter.Serialize(new BasicChannelParameter()
                {
                    ChannelType = _ISA100ChannelConfiguration.ChannelType,
                    BasicChannel = new BasicChannel()
                    {
                        Id = isa100Channel.Id,
                        Tag = isa100Channel.Tag
                    }
                });
                _Log.Info(string.Format("UISA100DeviceDtmImpln::GetChannelData: Basic ChannelParameter xml for {0} channel => {1}", isa100Channel.Tag, channelParameterXML));
                return channelParameterXML;
            }

            // The SP100 schema has no semantic info: it is removed from a copy, so the stored
            // channel keeps it for later Save calls and later reads.
            if (_FrameInfo.GetReleaseVersion() == ReleaseVersion.SP100)
            {
                // The serialize/deserialize round trip copies the whole configuration before the
                // channel is picked, so RemoveSemanticInfo works on the copy only.
                isa100Channel = ISA100ChannelConfigurations.Deserialize(ISA100ChannelConfigurations.Serialize(_ISA100ChannelConfiguration)).GetChannelByID(channelID);
                isa100Channel.RemoveSemanticInfo();
            }
            // The single channel is wrapped in a new container with the stored ChannelType, in the
            // same schema that SetChannelData parses.
            channelParameterXML = ISA100ChannelConfigurations.Serialize(new ISA100ChannelConfigurations()
            {
                ChannelType = _ISA100ChannelConfiguration.ChannelType,
                Channels = new List<ISA100Channel>() { isa100Channel }
            });

            _Log.Info(string.Format("UISA100DeviceDtmImpln::GetChannelData: ChannelParameter xml for {0} channel => {1}", isa100Channel.Tag, channelParameterXML));
            return channelParameterXML;
        }

        /// <summary>
        /// Builds the full DTMParameters document from _DtmInfo, the channel list and the device
        /// model's variables, and returns it as text. In any other state it returns an empty
        /// string.
        /// </summary>
        public override string GetParameters(string parameterPath)
        {
            string dtmParametersXml = string.Empty;
            // Only these five states are accepted. Any other state, for example one before the
            // model is loaded, ends the call here with an empty string.
            if ((DTMState.ModelLoaded != _DtmInfo.StateMachine) &&
               (DTMState.Disconnect != _DtmInfo.StateMachine) &&
               (DTMState.ConnectedViaUDtmOnline != _DtmInfo.StateMachine) &&
               (DTMState.ConnectedViaSlave != _DtmInfo.StateMachine) &&
               (DTMState.ConnectedViaUDtmOffline != _DtmInfo.StateMachine))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::GetParameters: State machine Failed, Current State = {0},Returning empty string", _DtmInfo.StateMachine));
                return dtmParametersXml;
            }

            DTMParameters dtmParameters = new DTMParameters();
            dtmParameters.StorageState = _DtmInfo.DtmStorageState;
            dtmParameters.DataSetState = _DtmInfo.DtmDataState;
            dtmParameters.DtmDeviceType = new DtmDeviceType()
            {
                ManufacturerId = _DtmInfo.ManufacturerId,
                DeviceTypeId = _DtmInfo.DeviceTypeID,
                ClassificationId = _DtmInfo.ClassificationID,
                ReadAccess = BooleanType.Enable,
                WriteAccess = BooleanType.Enable
            };

            // Under SP100 the document carries no ModifiedInDevice flag and no DtmDevTypeID or
            // DtmDevTypeIDVersion.
            if (_FrameInfo.GetReleaseVersion() != ReleaseVersion.SP100)
            {
                dtmParameters.ModifiedInDevice = _DataModifiedInDevice;
                dtmParameters.DtmDeviceType.DtmDevTypeID = _DtmInfo.DtmDevTypeID;
                dtmParameters.DtmDeviceType.DtmDevTypeIDVersion = _DtmInfo.DtmDevTypeIDVersion;
            }
            dtmParameters.DtmDeviceType.VersionInformation = new VersionInformation()
            {
                Name = _DtmInfo.Name,
                Vendor = _DtmInfo.VendorName,
                Version = _DtmInfo.Version,
                Date = Convert.ToDateTime(_DtmInfo.Date),
                Descriptor = _DtmInfo.Descriptor
            };
            dtmParameters.DtmDeviceType.SupportedLanguages = _DtmInfo.SupportedLanguages;
            dtmParameters.DtmDeviceType.BusCategories = new BusCategories();
            dtmParameters.DtmDeviceType.BusCategories.BusCategory = _DtmInfo.SupportedProtocols;
            dtmParameters.DtmDevice = new DtmDevice()
            {
                Tag = _DtmInfo.Tag
            };
            // Exactly one BusInformation is written, containing one empty UserDefinedBus entry.
            BusInformation busInformation = new BusInformation();
            busInformation.UserDefinedBus = new List<UserDefinedBus>();
            busInformation.UserDefinedBus.Add(new UserDefinedBus());
            dtmParameters.DtmDevice.BusInformation = new List<BusInformation>() { busInformation };
            dtmParameters.DtmDevice.ChannelReferences = new ChannelReferences();
            dtmParameters.DtmDevice.ChannelReferences.ChannelReference = new List<ChannelReference>();
            // One reference per non-null channel, in configuration order. Outside SP100 each
            // reference also gets an Enable channel mode and the DTM protocol id as its bus
            // category; under SP100 only the Idref is written.
            foreach (ISA100Channel isa100Channel in _ISA100ChannelConfiguration.Channels)
            {
                if (isa100Channel != null)
                {
                    if (_FrameInfo.GetReleaseVersion() != ReleaseVersion.SP100)
                    {
                        ChannelReference channelRef = new ChannelReference() { Idref = isa100Channel.Id };
                        channelRef.ChannelInformation = new ChannelInformation();
                        channelRef.ChannelInformation.ChannelModes = new ChannelModes();
                        channelRef.ChannelInformation.ChannelModes.ChannelModesElement =
                            new List<ChannelMode>() { new ChannelMode() { ChannelModeAttr = ChannelModeEnum.Enable } };
                        channelRef.ChannelInformation.BusCategories = new BusCategories();
                        channelRef.ChannelInformation.BusCategories.BusCategory = new List<BusCategory>() 
                        { new BusCategory() { BusCategoryAttr = _ProtocolID} };
                        dtmParameters.DtmDevice.ChannelReferences.ChannelReference.Add(channelRef);
                    }
                    else 
                    { dtmParameters.DtmDevice.ChannelReferences.ChannelReference.Add(new ChannelReference() { Idref = isa100Channel.Id }); }
                }
            }
            dtmParameters.DtmDevice.ExportedVariables = new ExportedVariables();
            dtmParameters.DtmDevice.ExportedVariables.DtmVariables = new DtmVariables() { Name = _DtmInfo.Name, DtmVariableList = new List<DtmVariables>() };
            // The callback is empty and EndGetParameters is called at once. By the Begin/End
            // pattern, that call waits until the device model has produced the variables, so this
            // method blocks on it.
            var asyncResult = _DeviceModel.BeginGetParameters(_ApplicationDomain,
                  delegate(IAsyncResult callBack) { },
            null);
            DtmVariables deviceModelParameters = _DeviceModel.EndGetParameters(asyncResult);
            // Semantic information is cleared on every variable for SP100, matching what
            // GetChannelData strips from channels.
            if (_FrameInfo.GetReleaseVersion() == ReleaseVersion.SP100)
            {
                deviceModelParameters.DtmVariable.ForEach(V => V.SemanticInformation = null);
            }
            dtmParameters.DtmDevice.ExportedVariables.DtmVariables.DtmVariableList.Add(deviceModelParameters);
            // The serializer's ToString output is the XML returned to the caller.
            dtmParametersXml = dtmParameters.ToString();
            return dtmParametersXml;
        }

        /// <summary>
        /// Replaces one stored channel with the channel of the same id found in the incoming XML;
        /// other channels in that XML are ignored. Each failure (unsupported protocol, unparseable
        /// XML or no matching channel) returns false and leaves the stored configuration as it was.
        /// </summary>
        public override bool SetChannelData(string parameterPath, string protocolId, string channelId, string channelParamXML)
        {
            bool ret = false;
            _Log.Info(string.Format("UISA100DeviceDtmImpln::SetChannelData: Set ChannelParameter xml for {0} channel => {1}", channelId, channelParamXML));
            if (false == IsFdtDeviceTypeSupported(protocolId))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetChannelData: Returning false since DTM not support given protocol id = {0}", protocolId));
                return ret;
            }
            var configurations = ISA100ChannelConfigurations.Deserialize(channelParamXML);
            if (null == configurations)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetChannelData: Invalid channelParemeterXml => {0} received for channel {1}", channelParamXML, channelId));
                return ret;
            }

            // The id match uses string.Equals, so it is exact and case-sensitive: "Ch1" does not
            // match "ch1".
            ISA100Channel isa100Channel = configurations.Channels.Find(C => C.Id.Equals(channelId));
            if (null == isa100Channel)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetChannelData: Unable to find channel {0} from  channelParemeterXml => {1}", channelId, channelParamXML));
                return ret;
            }

            // The stored channel is replaced only after all checks pass.
            _ISA100ChannelConfiguration.SetChannel(isa100Channel, channelId);
            return true;
        }

        /// <summary>
        /// Writes the tag and exported variables from an incoming DTMParameters document. The call
        /// must pass the state check, user information must be present and above Observer level,
        /// and the data set must be locked. Afterwards it marks the data as modified and transient
        /// and asks for a save.
        /// </summary>
        public override bool SetParameters(string parameterPath, string FdtXmlDocument)
        {
            bool result = false;
            if ((DTMState.ModelLoaded != _DtmInfo.StateMachine) &&
               (DTMState.Disconnect != _DtmInfo.StateMachine) &&
               (DTMState.ConnectedViaUDtmOnline != _DtmInfo.StateMachine) &&
               (DTMState.ConnectedViaSlave != _DtmInfo.StateMachine) &&
               (DTMState.ConnectedViaUDtmOffline != _DtmInfo.StateMachine))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetParameters: State machine Failed, Current State = {0} and Returning False", _DtmInfo.StateMachine));
                return result;
            }

            // Both the user info and its FDT part are needed, because the next check reads the
            // user level from them.
            if ((null == _DtmInfo.UserInfo) || (null == _DtmInfo.UserInfo.FDTUserInformation))
            {
                _Log.Error("UISA100DeviceDtmImpln::SetParameters: DtmUserInfo is NULL, Returning False");
                return result;
            }
            if (UserLevel.Observer == _DtmInfo.UserInfo.FDTUserInformation.UserLevel)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetParameters: User level observer,rejecting parameter,Returning False"));
                return result;
            }
            // When _IsParameterChangCalled is already true, LockDataSet is not called again;
            // otherwise a failed lock returns false before the document is parsed.
            if (false == _IsParameterChangCalled && false == LockDataSet())
            {
                _Log.Error("UISA100DeviceDtmImpln::SetParameters: Unlock dataset is failed, returning false.");
                return result;
            }

            //Set the Device parameters here
            DTMParameters dtmParameters = Serializer<DTMParameters>.Deserialize(FdtXmlDocument);
            // An empty incoming tag leaves the stored tag as it was and gives the data set lock
            // back.
            if (string.IsNullOrEmpty(dtmParameters.DtmDevice.Tag))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetParameters: Setting the _DeviceTag = {0} and _DeviceTag is empty", dtmParameters.DtmDevice.Tag));
                _FdtContainer.UnlockDataSet(_DtmInfo.SystemTag);
                // The flag is cleared so the next SetParameters call will call LockDataSet again.
                _IsParameterChangCalled = false;
                return result;
            }
            // The tag is stored before the device model write, so it stays changed even if that
            // write then fails.
            _DtmInfo.Tag = dtmParameters.DtmDevice.Tag;

            DtmVariables exportVariables = dtmParameters.DtmDevice.ExportedVariables.DtmVariables;
            // Device model errors go to the frame through ReportErrorToFrame. EndSetParameters
            // blocks until the write completes, and its result becomes the return value.
            var asyncResult = _DeviceModel.BeginSetParameters(exportVariables,
                (error) => { ReportErrorToFrame(error); },
               delegate(IAsyncResult callBack) { },
               null);
            // The data state and storage state are marked modified/transient even when the device
            // model write fails, as the tag and any values written before the failure have changed.
            result = _DeviceModel.EndSetParameters(asyncResult);
            _DtmInfo.DtmDataState = DtmDataState.ValidModified;
            _DtmInfo.DtmStorageState = "transient";

            // SaveRequest is called whether or not the device model write succeeded.
            SaveRequest();
            return result;
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Builds the ISA100 connect request only when the protocol id equals the ISA100
        /// description, ignoring case. Otherwise it logs and returns an empty string, which
        /// SetCommunication still sends.
        /// </summary>
        protected override string GetConnectionRequest()
        {
            string connectRequestData = string.Empty;
            if (_ProtocolID.ToLower() == EnumUtility.GetEnumDescription(BusProtocols.ISA100).ToLower())
            {
                connectRequestData = PrepareISA100ConnectRequest();                
            }
            else
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln :: GetConnectionRequest : Failed to get connect request , Protocol ID {0} not matching with ISA100", _ProtocolID));
            }
            return connectRequestData;
        }

        /// <summary>
        /// The connect request carries only the DTM tag; the reply must supply the communication
        /// reference.
        /// </summary>
        private string PrepareISA100ConnectRequest()
        {
            string connectRequestXml = string.Empty;
            ISA100Communication isa100Communication = new ISA100Communication()
            {
                ConnectRequest = new ISA100ConnectRequest()
                {
                    Tag = _DtmInfo.Tag
                }
            };

            connectRequestXml = isa100Communication.GetRequest();
            _Log.Debug(string.Format("UISA100DeviceDtmImpln::PrepareISA100ConnectRequest: Returning Connect Request xml = {0}", connectRequestXml));
            return connectRequestXml;
        }

        /// <summary>
        /// Returns an empty request. Disconnecting instead goes through DisconnectPort and then
        /// DisconnectDevice.
        /// </summary>
        protected override string GetDisconnectRequest()
        {
            //Not required now.
            return string.Empty;
        }

        /// <summary>
        /// Handles the device-level connect response by storing its reference and sending the
        /// connect-port request. True means the port request was sent, not that the port is
        /// connected; the port result arrives later through OnTransactionResponse.
        /// </summary>
        protected override bool HandleConnectResponse(string responseXml)
        {
            bool result = false;
            ISA100Communication isa100ConnectResponse = ISA100Communication.ParseResponse(responseXml);
            if (isa100ConnectResponse == null)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::HandleConnectResponse: Failed to load the Connect response xml resource {0}", responseXml));
                return result;
            }
            // Both fields are assigned before the checks below, so a failed response still
            // overwrites them with whatever reference it carried.
            _ConnectResponseReference = _CommunicationReference = isa100ConnectResponse.ConnectResponse.CommunicationReference;
            if (string.IsNullOrEmpty(_CommunicationReference))
            {
                _Log.Error("UISA100DeviceDtmImpln::HandleConnectResponse: Failed to get the FDT connect response, CommunicationReference pointer is Null");
                return result;
            }
            // Any non-zero service feedback code counts as a failed connect, even when a reference
            // was returned.
            if (0 != isa100ConnectResponse.ConnectResponse.Status.ServiceFeedbackCode)
            {
                _Log.Error("UISA100DeviceDtmImpln::HandleConnectResponse: Failed to get the FDT connect response, Bad Service FeedBack Code");
                return result;
            }

            // At this point _CommunicationReference still holds the device-level reference, which
            // is what the port request must carry.
            string connectPortRequest = GetConnectPortRequest();
            if (string.IsNullOrEmpty(connectPortRequest))
            {
                _Log.Error("UISA100DeviceDtmImpln::HandleConnectResponse: Failed to build the connect port request xml, invalid data input to ConnectPortRequest");
                return result;
            }
            if (null == _Communication)
            {
                _Log.Error("UISA100DeviceDtmImpln::HandleConnectResponse: Failed to send the Establish Connect Port Request, FdtCommunication pointer is null");
                return result;
            }
            // A fresh GUID is the invoke id; the reply is routed back by OnTransactionResponse.
            result = _Communication.TransactionRequest(Guid.NewGuid().ToString(), connectPortRequest);
            if (result == false)
            {
                _Log.Error("UISA100DeviceDtmImpln::HandleConnectResponse: TransactionRequest failed");
                return result;
            }
            return result;
        }

        /// <summary>
        /// Builds the connect-port request from the current _CommunicationReference and UAPID; for
        /// example, UAPID 5 is sent as ShortPort 5.
        /// </summary>
        private string GetConnectPortRequest()
        {
            ISA100Communication isa100PortRequest = new ISA100Communication()
            {
                ConnectPortRequest = new ISA100ConnectPortRequest()
                {
                    CommunicationReference = _CommunicationReference,
                    ShortPort = UAPID
                }
            };

            return isa100PortRequest.GetRequest();
        }

        /// <summary>
        /// Routes every transaction reply. Connect-port replies go to HandleConnectPortResponse and
        /// disconnect-port replies to HandleDisconnectPortResponse. All others are passed to the
        /// transaction manager as ordinary device traffic.
        /// </summary>
        public override void OnTransactionResponse(string invokeId, string response)
        {
            // ModelLoaded is not among the accepted states, so replies that arrive before any
            // connect attempt are logged and dropped.
            if ((_DtmInfo.StateMachine != DTMState.Disconnect) &&
                    (_DtmInfo.StateMachine != DTMState.ConnectedViaUDtmOnline) &&
                    (_DtmInfo.StateMachine != DTMState.ConnectedViaSlave) &&
                    (_DtmInfo.StateMachine != DTMState.ConnectedViaUDtmOffline))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::OnTransactionResponse: State machine failed, current state = {0}", _DtmInfo.StateMachine));
                return;
            }
            ISA100Communication isa100Response = ISA100Communication.ParseResponse(response);
            if (isa100Response == null)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::OnTransactionResponse: Failed to load the received PortResponse xml {0}. PortResponse is Null", response));
                return;
            }
            // A port reply is handled here and never reaches the transaction manager.
            if (null != isa100Response.ConnectPortResponse)
            {
                HandleConnectPortResponse(invokeId, isa100Response);
                return;
            }
            else if (null != isa100Response.DisconnectPortResponse)
            {
                if (HandleDisconnectPortResponse(isa100Response))
                {
                    _Log.Debug(string.Format("UISA100DeviceDtmImpln::OnTransactionResponse: Port Disconnecting from AP is successful"));
                    return;
                }
                _Log.Error(string.Format("UISA100DeviceDtmImpln::OnTransactionResponse: Failed to handle disconnect port response {0}", isa100Response.DisconnectPortResponse));
                return;
            }

            // The transaction manager only exists after a successful connect-port reply, so
            // ordinary replies arriving before that are dropped silently.
            if (null != _TransactionManager)
            {
                TransactionResponseEventArgs args = new TransactionResponseEventArgs();
                args.InvokeId = invokeId;
                args.Response = response;
                _TransactionManager.HandleTransactionResponse(args);
            }
        }

        /// <summary>
        /// Accepts a disconnect-port reply only if it has a status, a zero feedback code and a port
        /// reference equal to the current _CommunicationReference. It then sends the device-level
        /// disconnect; if that send fails, the state goes back to online.
        /// </summary>
        private bool HandleDisconnectPortResponse(ISA100Communication isa100DisconnectPortResponse)
        {
            bool result = false;
            if (null == isa100DisconnectPortResponse.DisconnectPortResponse.Status)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::HandleDisconnectPortResponse: Failed to load the received DisconnectPortResponse. Status is Null"));
                return result;
            }
            if (string.IsNullOrEmpty(isa100DisconnectPortResponse.DisconnectPortResponse.PortCommunicationReference)
                 || (0 != isa100DisconnectPortResponse.DisconnectPortResponse.Status.ServiceFeedbackCode))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::HandleDisconnectPortResponse: Failed to load the received DisconnectPortResponse for communication reference {0} and status {1}", isa100DisconnectPortResponse.DisconnectPortResponse.PortCommunicationReference, isa100DisconnectPortResponse.DisconnectPortResponse.Status.ServiceFeedbackCode));
                return result;
            }
            string disPortCommunicationRef = isa100DisconnectPortResponse.DisconnectPortResponse.PortCommunicationReference;
            // The comparison uses the port-level reference, which replaced the device reference in
            // HandleConnectPortResponse.
            result = (!string.IsNullOrEmpty(disPortCommunicationRef) && _CommunicationReference == disPortCommunicationRef);

            if (!result)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::HandleDisconnectPortResponse: Got Invalid port response, Actual port reference : {0} and resultant port reference : {1}", _CommunicationReference, disPortCommunicationRef));
                return result;
            }
            // The device disconnect follows the port disconnect, giving the reverse of the connect
            // order.
            result = DisconnectDevice();
            if (result)
            {
                _Log.Debug(string.Format("UISA100DeviceDtmImpln:: HandleDisconnectPortResponse: Disconnect request Processed Successfully."));
            }
            else
            {
                // A failed send leaves the device connected, so the state is put back to online
                // instead of staying in Disconnect.
                _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOnline;
                _Log.Error(string.Format("UISA100DeviceDtmImpln:: HandleDisconnectPortResponse: Disconnect request failed."));
            }
            return result;
        }

        /// <summary>
        /// Sends the device-level disconnect with the reference saved from the connect response,
        /// not the port reference. The state is set to Disconnect before sending, so it stays
        /// Disconnect even when the send returns false.
        /// </summary>
        private bool DisconnectDevice()
        {
            ISA100Communication isa100DisconnectRequest = new ISA100Communication()
            {
                DisconnectRequest = new ISA100DisconnectRequest()
                {
                    CommunicationReference = _ConnectResponseReference
                }
            };
            string disconnectRequestXml = isa100DisconnectRequest.GetRequest();
            _Log.Debug(string.Format("UISA100DeviceDtmImpln:: DisconnectDevice: DisConnect Request Xml = {0}", disconnectRequestXml));
            _DtmInfo.StateMachine = DTMState.Disconnect;
            return _Communication.DisconnectRequest(Guid.NewGuid().ToString(), disconnectRequestXml);
        }

        /// <summary>
        /// Finishes connecting once the port is open. It stores the port reference, starts the
        /// transaction manager, enables device model communication, and then starts device
        /// validation, whose callback sets the final online or faulty state. The finally block
        /// applies the offline state whenever isConnectedOnline is still false, which covers each
        /// early return and any exception.
        /// </summary>
        private void HandleConnectPortResponse(string invokeId, ISA100Communication isa100ConnectPortResponse)
        {
            bool isConnectedOnline = false;
            try
            {
                // From here on _CommunicationReference is the port reference, used by the
                // transaction manager, DisconnectPort and the disconnect-port check.
                _CommunicationReference = isa100ConnectPortResponse.ConnectPortResponse.PortCommunicationReference;
                if (string.IsNullOrEmpty(_CommunicationReference))
                {
                    _Log.Error("UISA100DeviceDtmImpln::HandleConnectPortResponse: Failed to get the FDT connect port response, CommunicationReference pointer is Null");
                    return;
                }
                if (0 != isa100ConnectPortResponse.ConnectPortResponse.Status.ServiceFeedbackCode)
                {
                    _Log.Error("UISA100DeviceDtmImpln::HandleConnectPortResponse: Failed to get the FDT connect port response, Bad Service FeedBack Code");
                    return;
                }
                // The manager is created from the port reference just stored, and only if none
                // exists yet.
                StartTransactionManager();

                var asyncResult = _DeviceModel.BeginEnableCommunication(
                delegate(IAsyncResult callback) { },
                null);
                // EndEnableCommunication blocks until the device model answers. A true result
                // skips the finally block's offline path, so the later validation decides the
                // outcome.
                isConnectedOnline = _DeviceModel.EndEnableCommunication(asyncResult);
                if (false == isConnectedOnline)
                {
                    _Log.Error("UISA100DeviceDtmImpln::HandleConnectPortResponse: _DeviceModel.BeginEnableCommunication is failed.");
                    OnOnlineStateChanged(isConnectedOnline);
                    return;
                }

                // Validation runs asynchronously. An error is reported to the frame and raises
                // offline, and the completion callback sets Online or Faulty. The state moves to
                // ConnectedViaUDtmOnline only on success; in every case the callback signals
                // waiters and raises function and online-state changes.
                asyncResult = _DeviceModel.BeginValidateDevice(new Guid(),
                (error) => { ReportErrorToFrame(error); OnOnlineStateChanged(false); },
                delegate(IAsyncResult callBack)
                {
                    isConnectedOnline = _DeviceModel.EndValidateDevice(callBack);
                    _ConnectionStatus = isConnectedOnline ? CommunicationStatus.Online : CommunicationStatus.Faulty;
                    if (isConnectedOnline)
                        _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOnline;
                    SetOnlineSignalEvent();
                    OnFunctionChanged();
                    OnOnlineStateChanged(isConnectedOnline);
                },
                null);
            }
            finally
            {
                // isConnectedOnline is captured by the validation callback. If that callback runs
                // before this block and sets it to false, this offline path also applies.
                if (false == isConnectedOnline)
                {
                    _ConnectionStatus = CommunicationStatus.Offline;
                    _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
                    SetOnlineSignalEvent();
                    OnFunctionChanged();
                    OnOnlineStateChanged(isConnectedOnline);
                }
            }
        }

        /// <summary>
        /// Accepts the device-level disconnect reply when its reference equals
        /// _ConnectResponseReference, and then clears that field. A missing status is not treated
        /// as an error; only a present status with a non-zero code fails.
        /// </summary>
        protected override bool HandleDisconnectResponse(string responseXml)
        {
            ISA100Communication isa100DisconnectResponse = ISA100Communication.ParseResponse(responseXml);
            if (isa100DisconnectResponse == null || isa100DisconnectResponse.DisconnectResponse == null)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::HandleDisconnectResponse: Failed to load the received DisconnectResponse xml {0}", responseXml));
                return false;
            }
            if ((null != isa100DisconnectResponse.DisconnectResponse.Status) && (0 != isa100DisconnectResponse.DisconnectResponse.Status.ServiceFeedbackCode))
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::HandleDisconnectResponse: Disconnecting Device failed with status code {0}", isa100DisconnectResponse.DisconnectResponse.Status.ServiceFeedbackCode));
                return false;
            }

            string communicationRef = isa100DisconnectResponse.DisconnectResponse.CommunicationReference;
            // For example, with a stored reference of "R1", a reply carrying "R1" returns true and
            // clears it, while "R2" or an empty reference returns false and keeps it.
            bool result = (!string.IsNullOrEmpty(communicationRef) && _ConnectResponseReference == communicationRef);
            if (result)
            {
                _ConnectResponseReference = string.Empty;
            }
            return result;
        }        

        /// <summary>
        /// Reads the package's channel XML and registers one channel object per non-null channel,
        /// keyed by its Id, while also adding that channel to the configuration. Any parse error or
        /// missing channel list is logged and leaves both collections untouched.
        /// </summary>
        protected override void InitializeChannels(string dtmChannels)
        {
            using (Stream channelStream = _Package.GetFileStream(dtmChannels))
            {
                ISA100ChannelConfigurations channelConfig;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ISA100ChannelConfigurations));
                    object configuration = serializer.Deserialize(channelStream);
                    // The is test is also false for null, so any result that is not a channel
                    // configuration ends here.
                    if (null == configuration || false == (configuration is ISA100ChannelConfigurations))
                    {
                        _Log.Error(string.Format("UISA100DeviceDtmImpln::InitializeChannels:Channel Initialization Failed to serialize the Dtm Channel Configuration"));
                        return;
                    }
                    channelConfig = configuration as ISA100ChannelConfigurations;
                    if ((null == channelConfig) || (null == channelConfig.Channels))
                    {
                        _Log.Error(string.Format("UISA100DeviceDtmImpln::InitializeChannels:Channel Initialization Failed DTM doesn't have channel information"));
                        return;
                    }
                }
                catch (Exception exception)
                {
                    _Log.Exception(string.Format("UISA100DeviceDtmImpln::InitializeChannels: Exception while initialize Dtm channels"), exception);
                    return;
                }

                // Channels are added to the existing configuration and are not cleared first, so
                // this method expects to run on an empty configuration.
                _ISA100ChannelConfiguration.ChannelType = channelConfig.ChannelType;
                foreach (ISA100Channel isa100Channel in channelConfig.Channels)
                {
                    if (isa100Channel != null)
                    {
                        UFdtDtmChannel dtmChannel = new UFdtDtmChannel(_Log, isa100Channel.Id, _UDtmChannel, _DtmInfo);
                        _ChannelsDictionary.Add(isa100Channel.Id, dtmChannel);
                        _ISA100ChannelConfiguration.AddChannel(isa100Channel);
                    }
                }
            }
        }

        /// <summary>
        /// Creates and starts the transaction manager on the current _CommunicationReference, only
        /// when none exists. Later calls keep the existing manager and its reference.
        /// </summary>
        protected override void StartTransactionManager()
        {

            if (_TransactionManager == null)
            {
                _TransactionManager = new ISA100TransactionManager(_GIT, _CommunicationReference, _Log);
                _TransactionManager.Start();
            }
        }

        /// <summary>
        /// Entry point for the device connect reply; it passes the reply to HandleConnectResponse.
        /// Whenever the result is false, including a rejected state or an exception, the finally
        /// block sets the offline status and state, raises online-state and function changes, and
        /// signals the online event.
        /// </summary>
        public override bool OnConnectResponse(string invokeId, string response)
        {
            bool result = false;
            try
            {
                // SetCommunication moves to ConnectedViaSlave before sending, so a normal reply
                // passes this check; ModelLoaded does not.
                if ((_DtmInfo.StateMachine != DTMState.Disconnect) &&
                    (_DtmInfo.StateMachine != DTMState.ConnectedViaUDtmOnline) &&
                    (_DtmInfo.StateMachine != DTMState.ConnectedViaSlave) &&
                    (_DtmInfo.StateMachine != DTMState.ConnectedViaUDtmOffline))
                {
                    SetOnlineSignalEvent();
                    _Log.Error(string.Format("UISA100DeviceDtmImpln::OnConnectResponse: State machine failed,Current state = {0} ", _DtmInfo.StateMachine));
                    return false;
                }

                result = HandleConnectResponse(response);
                if (result)
                {
                    _Log.Debug(string.Format("UISA100DeviceDtmImpln::OnConnectResponse: Connection to the device successful with communication reference", _CommunicationReference));
                }
            }
            finally
            {
                if (!result)
                {
                    _ConnectionStatus = CommunicationStatus.Offline;
                    OnOnlineStateChanged(false);
                    _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
                    SetOnlineSignalEvent();
                    OnFunctionChanged();
                }
            }

            return result;
        }

        /// <summary>
        /// Prepares to release the connection. It refuses while an upload or download is running.
        /// Slave or offline connections are released at once. An online connection starts the port
        /// disconnect and reports release right away. Any other state returns false.
        /// </summary>
        public override bool PrepareToReleaseCommunication()
        {
            _PrepareToReleaseCalled = true;
            if (_UploadDownloadInProgress)
            {
                _Log.Error("UISA100DeviceDtmImpln:: PrepareToReleaseCommunication: Upload or Download in progress, unable to release communication and returning false ");
                return false;
            }

            if (null != _ReadRequestEvent)
            {
                // Waits up to 5000 ms for a pending read to signal, then sets the event whether or
                // not the wait timed out, so later waiters are not blocked.
                _ReadRequestEvent.WaitOne(5000);
                _ReadRequestEvent.Set();
            }

            // No port is open in these states, so the release is reported at once without sending
            // anything.
            if (DTMState.ConnectedViaSlave == _DtmInfo.StateMachine || DTMState.ConnectedViaUDtmOffline == _DtmInfo.StateMachine)
            {
                _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
                OnPreparedToReleaseCommunication(_DtmInfo.SystemTag);
                _ConnectionStatus = CommunicationStatus.Offline;
                OnFunctionChanged();
                return true;
            }
            else if (DTMState.ConnectedViaUDtmOnline != _DtmInfo.StateMachine)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln:: PrepareToReleaseCommunication: state machine Failed. Current state : {0}", _DtmInfo.StateMachine));
                return false;
            }

            // Online devices send the port disconnect first; its response sends the device-level
            // disconnect. A new offline event is created for each disconnect, and the Disconnect
            // state makes the release wait for it. Release is signaled and the status set to
            // offline even if sending fails.
            _OfflineEvent = new AutoResetEvent(false);
            _DtmInfo.StateMachine = DTMState.Disconnect;
            bool result = DisconnectPort();
            if (result)
            {
                _Log.Debug(string.Format("UISA100DeviceDtmImpln:: PrepareToReleaseCommunication: Disconnect Port request Processed Successfully."));
            }
            else
            {
                _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOnline;
                _Log.Error(string.Format("UISA100DeviceDtmImpln:: PrepareToReleaseCommunication: Disconnect port request failed."));
            }
            OnPreparedToReleaseCommunication(_DtmInfo.SystemTag);
            _ConnectionStatus = CommunicationStatus.Offline;
            OnFunctionChanged();
            return result;
        }

        /// <summary>
        /// Sends the disconnect-port request with the current port reference. It returns false if
        /// there is no communication object or the transaction request fails. The reply comes back
        /// through OnTransactionResponse.
        /// </summary>
        private bool DisconnectPort()
        {
            bool result = false;

            string disconnectPortRequestXml = string.Empty;
            ISA100Communication isa100DisconnectPortRequest = new ISA100Communication()
            {
                DisconnectPortRequest = new ISA100DisconnectPortRequest()
                {
                    PortCommunicationReference = _CommunicationReference
                }
            };

            disconnectPortRequestXml = isa100DisconnectPortRequest.GetRequest();
            if (null == _Communication)
            {
                _Log.Error("UISA100DeviceDtmImpln::DisconnectPort: Failed to send the Disconnect Port Request, FdtCommunication pointer is null");
                return result;
            }
            result = _Communication.TransactionRequest(Guid.NewGuid().ToString(), disconnectPortRequestXml);
            if (result == false)
            {
                _Log.Error("UISA100DeviceDtmImpln::DisconnectPort: TransactionRequest failed");
                return result;
            }
            return result;
        }
        /// <summary>
        /// Adds the serialized channel configuration under "ChannelData" after the base entries. If
        /// the base save fails, it returns false without adding channel data.
        /// </summary>
        public override bool Save(out List<PersistantStorage> persistentStorage)
        {
            bool result = base.Save(out persistentStorage);
            if (!result)
                return result;
            persistentStorage.Add(new PersistantStorage() { Key = "ChannelData", Value = ISA100ChannelConfigurations.Serialize(_ISA100ChannelConfiguration) });
            return true;
        }

        /// <summary>
        /// Restores base state and then the channel configuration from the "ChannelData" entry. A
        /// missing entry is logged but still returns true, keeping the current configuration. A
        /// found entry replaces the field with whatever Deserialize returns.
        /// </summary>
        public override bool Load(List<PersistantStorage> persistentStorage)
        {
            bool result = base.Load(persistentStorage);
            if (result == false)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::Load: Reading failed for persistManager"));
                return result;
            }
            // The key match is exact and case-sensitive, mirroring the key written in Save.
            PersistantStorage ps = persistentStorage.Find(K => K.Key.Equals("ChannelData"));
            if (null == ps)
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::Load: Reading Bus ChannelConfiguration {0} from Stream Persist Failed", _ISA100ChannelConfiguration));
                return result;
            }
            _ISA100ChannelConfiguration = ISA100ChannelConfigurations.Deserialize(ps.Value);
            return result;
        }

        /// <summary>
        /// Starts a connection. It resets the release flag, creates a fresh online event, clears
        /// the reference, builds the connect request, waits one second and sends it, with the state
        /// at ConnectedViaSlave so OnConnectResponse accepts the reply. A failed send or an
        /// exception sets the state to offline and signals the online event. With no communication
        /// object it returns false after setting the status offline.
        /// </summary>
        protected override bool SetCommunication(IFdtCommunicationEvents commEvent)
        {
            _PrepareToReleaseCalled = false;
            _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;

            _OnlineEvent = new AutoResetEvent(false);
            _CommunicationReference = string.Empty;
            string connectRequestXml = GetConnectionRequest();
            _Log.Debug(string.Format("UISA100DeviceDtmImpln::SetCommunication: Connection Request Xml = {0}", connectRequestXml));

            string invokeId = Guid.NewGuid().ToString();
            // Blocks the calling thread for a fixed 1000 ms before every connect request.
            System.Threading.Thread.Sleep(1000);
            bool result = false;
            if (_Communication != null)
            {
                try
                {
                    _DtmInfo.StateMachine = DTMState.ConnectedViaSlave;
                    result = _Communication.ConnectRequest(commEvent, invokeId, _ProtocolID, connectRequestXml);
                    // Under SP100 the call always reports success; a failed send only moves the
                    // state back to ConnectedViaUDtmOffline and does not signal the online event.
                    if (_FrameInfo.GetReleaseVersion() == ReleaseVersion.SP100)
                    {
                        if (!result)
                            _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
                        result = true;
                    }
                }
                catch (Exception exp)
                {
                    result = false;
                    _Log.Error(string.Format("UISA100DeviceDtmImpln::SetCommunication: ConnectRequest throws exception {0}", exp));
                }
                if (!result)
                {
                    _Log.Error(string.Format("UISA100DeviceDtmImpln::SetCommunication: ConnectRequest Failed Result = {0}", result));
                    _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
                    _ConnectionStatus = CommunicationStatus.Offline;
                    SetOnlineSignalEvent();
                }
            }
            else
            {
                _Log.Error(string.Format("UISA100DeviceDtmImpln::SetCommunication: Communication pointer is Null"));
                _ConnectionStatus = CommunicationStatus.Offline;
            }
            return result;
        }

        /// <summary>
        /// Disposes the channel configuration only when disposing managed resources, and sets the
        /// field to null so a second call skips it. The base Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable && _ISA100ChannelConfiguration != null)
            {
                _ISA100ChannelConfiguration.Dispose();
                _ISA100ChannelConfiguration = null;
            }
            base.Dispose(disposable);
        }
        #endregion

    }
}
