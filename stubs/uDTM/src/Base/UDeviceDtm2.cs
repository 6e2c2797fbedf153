// Stand-in for the DTM base library (uDTMBase.DeviceDtm.UDeviceDtm2): the FDT-facing device DTM.
// It runs the init sequence, answers the frame's FDT calls, keeps the offline data set and the
// persistence, is the online channel of the device model (routed to the protocol implementation's
// transaction manager) and the connector of the DTM's user interfaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Jigfdt.Fdt100;
using uDPI.DataTypes;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Common.DtmCommunication;
using uDTM.Common.JobManager;
using uDTM.Core;
using uDTM.DataTypes;
using uDTMBase.Common;
using uDTMBase.DeviceDtm.Channels;
using uDTMBase.DeviceDtm.DeviceModel;
using ReadResult = uDTM.Common.DataContracts.ReadResult;
using WriteResult = uDTM.Common.DataContracts.WriteResult;
using ReadSpecifier = uDTM.Common.DataContracts.ReadSpecifier;
using WriteSpecifier = uDTM.Common.DataContracts.WriteSpecifier;
using TransactionRequest = uDTM.Common.DataContracts.TransactionRequest;
using TransactionResponse = uDTM.Common.DataContracts.TransactionResponse;
using OperationMode = uDTM.DataTypes.OperationMode;
using CommunicationError = uDTM.Common.DataContracts.CommunicationError;
using ProgressInfo = uDTM.Common.DataContracts.ProgressInfo;
using AbortMessage = uDTM.Common.DataContracts.AbortMessage;

namespace uDTMBase.DeviceDtm
{
    public abstract class UDeviceDtm2 : IDtm, IDtmInformation2, IDtmParameter, IDtmChannel, IFdtCommunicationEvents,
        IDtmOnlineParameter, IDtmOnlineDiagnosis, IDtmDocumentation, IDtmSingleDeviceDataAccess,
        IUDtmUIConnector, IUDtmChannel, IOnlineCommunication, IOfflineCommunication
    {
        #region Fields
        /// <summary>
        /// Time in ms the DTM waits for the connect sequence and for the disconnect response.
        /// </summary>
        private const int ConnectTimeout = 60000;
        private const string DataSetKeyPrefix = "DataSet:";

        protected DtmInfo _DtmInfo;
        protected ILogger _Log;
        protected IDtmEvents _DtmEvents;
        protected IFdtContainer _FdtContainer;
        protected FrameInformation _FrameInfo;
        protected ParentInformation _ParentDtmnfo;
        protected IUDeviceDtmBOModel _DeviceModel;
        protected IFdtDtmPackage _Package;
        protected FdtDtmFunctions _DtmFunctions;
        protected string _ChannelConfigurationFile = string.Empty;
        protected UDeviceDtmImpl _DeviceDtmImpl;
        /// <summary>
        /// The open user interfaces by invoke id.
        /// </summary>
        protected Dictionary<string, IUDtmBOConnector> _ActivexMap = new Dictionary<string, IUDtmBOConnector>();
        /// <summary>
        /// The offline data set: value by parameter name.
        /// </summary>
        private Dictionary<string, object> _DataSet = new Dictionary<string, object>();
        #endregion

        #region Constructor
        /// <summary>
        /// _DtmInfo is made here, before the derived constructor runs; name, vendor, version, date
        /// and descriptor come from the attributes of the derived class's assembly.
        /// </summary>
        protected UDeviceDtm2()
        {
            Assembly assembly = GetType().Assembly;
            _DtmInfo = new DtmInfo();
            _DtmInfo.Name = GetAttribute<AssemblyTitleAttribute>(assembly, A => A.Title) ?? assembly.GetName().Name;
            _DtmInfo.VendorName = GetAttribute<AssemblyCompanyAttribute>(assembly, A => A.Company);
            _DtmInfo.Descriptor = GetAttribute<AssemblyDescriptionAttribute>(assembly, A => A.Description) ?? _DtmInfo.Name;
            _DtmInfo.Version = assembly.GetName().Version.ToString();
            _DtmInfo.DtmDevTypeIDVersion = _DtmInfo.Version;
            _DtmInfo.Date = string.IsNullOrEmpty(assembly.Location) ? DateTime.Today : File.GetLastWriteTime(assembly.Location).Date;
            _DtmInfo.SupportedLanguages.Add("1033");
            _DtmInfo.SupportedProtocols.Add(new BusCategory() { BusCategoryAttr = EnumUtility.GetEnumDescription(BusProtocols.ISA100) });
            _DtmInfo.StateMachine = DTMState.Created;
        }

        private static string GetAttribute<T>(Assembly assembly, Func<T, string> value) where T : Attribute
        {
            T attribute = (T)Attribute.GetCustomAttribute(assembly, typeof(T));
            return attribute == null || string.IsNullOrEmpty(value(attribute)) ? null : value(attribute);
        }
        #endregion

        #region Overridden by the device DTM
        protected abstract void InitializeLogger();
        protected abstract void InitializeDtmFunctions();
        protected abstract IUDeviceDtmBOModel CreateDeviceModel();
        protected abstract UDeviceDtmImpl GetProtocolSpecificDeviceDtmImpln(Protocols protocol);
        protected abstract string GetDeviceIdentificationData(string protocolId);
        #endregion

        #region IDtm
        /// <summary>
        /// The frame hands its container (IDtmEvents; also IFdtContainer, IFdtActiveX, IFdtDialog,
        /// IDtmAuditTrailEvents) and the system tag. The logger starts here.
        /// </summary>
        bool IDtm.Environment(string systemTag, IDtmEvents container)
        {
            return SetEnvironment(systemTag, container);
        }

        /// <summary>
        /// IDtm.Environment (named apart so that the derived DTM's System.Environment stays plain).
        /// </summary>
        protected virtual bool SetEnvironment(string systemTag, IDtmEvents container)
        {
            _DtmInfo.SystemTag = systemTag;
            _DtmEvents = container;
            _FdtContainer = container as IFdtContainer;
            _FrameInfo = new FrameInformation();
            _ParentDtmnfo = new ParentInformation();
            InitializeLogger();
            if (_Log == null)
            {
                return false;
            }
            _Log.Info(string.Format("UDeviceDtm2::Environment: System tag {0}", systemTag));
            return true;
        }

        /// <summary>
        /// A new DTM instance: the init sequence with an empty data set.
        /// </summary>
        public virtual bool InitNew(string deviceType)
        {
            return Initialize();
        }

        /// <summary>
        /// The user information of the frame (FDTUserInformation XML).
        /// </summary>
        public virtual bool Config(string userInformation)
        {
            FDTUserInformation userInfo = uDPI.Util.Serializer<FDTUserInformation>.Deserialize(userInformation);
            if (userInfo == null)
            {
                _Log.Error("UDeviceDtm2::Config: Invalid user information " + userInformation);
                return false;
            }
            _DtmInfo.UserInfo = new UserInfo() { FDTUserInformation = userInfo };
            return true;
        }

        /// <summary>
        /// The function XML of the DTM.
        /// </summary>
        public virtual string GetFunctions(string operationState)
        {
            if (_DtmFunctions == null)
            {
                _Log.Error("UDeviceDtm2::GetFunctions: DTM functions are not initialized");
                return string.Empty;
            }
            return _DtmFunctions.ToString();
        }

        public virtual bool PrepareToRelease()
        {
            return true;
        }

        /// <summary>
        /// Releases the device model and the protocol part.
        /// </summary>
        public virtual bool ReleaseDtm()
        {
            if (_DeviceDtmImpl != null)
            {
                _DeviceDtmImpl.Dispose();
                _DeviceDtmImpl = null;
            }
            if (_DeviceModel != null)
            {
                _DeviceModel.Dispose();
                _DeviceModel = null;
            }
            _ActivexMap.Clear();
            _DtmInfo.StateMachine = DTMState.Created;
            return true;
        }

        /// <summary>
        /// The frame hands the communication of the parent: it is registered for the transaction
        /// manager and the connect sequence runs. Returns when the device is online (true) or the
        /// sequence failed (false).
        /// </summary>
        public virtual bool SetCommunication(IFdtCommunication communication)
        {
            if (_DeviceDtmImpl == null)
            {
                _Log.Error("UDeviceDtm2::SetCommunication: DTM is not initialized");
                return false;
            }
            _DeviceDtmImpl.SetFdtCommunication(communication);
            return _DeviceDtmImpl.Connect(this, ConnectTimeout);
        }

        /// <summary>
        /// The DTM disconnects; the frame may release the communication once
        /// IDtmEvents.OnPreparedToReleaseCommunication came.
        /// </summary>
        public virtual bool PrepareToReleaseCommunication()
        {
            if (_DeviceDtmImpl == null)
            {
                return true;
            }
            return _DeviceDtmImpl.PrepareToReleaseCommunication();
        }

        public virtual bool ReleaseCommunication()
        {
            if (_DeviceDtmImpl != null)
            {
                _DeviceDtmImpl.ReleaseCommunication(ConnectTimeout);
            }
            return true;
        }
        #endregion

        #region Init sequence
        /// <summary>
        /// DTM functions, device model (initialized from the package), protocol implementation and
        /// its channels. A device model that cannot be initialized is reported to the frame.
        /// </summary>
        protected virtual bool Initialize()
        {
            if (_Log == null)
            {
                InitializeLogger();
            }
            InitializeDtmFunctions();
            _Package = new FdtDtmPackage(_DtmInfo.Path);
            _DeviceModel = CreateDeviceModel();
            if (_DeviceModel == null)
            {
                ReportError("UDeviceDtm2::Initialize: The device model could not be created.");
                return false;
            }
            bool result = false;
            try
            {
                IAsyncResult asyncResult = _DeviceModel.BeginInitialize(_DtmInfo.Name, (error) => { ReportError(error); }, null, null);
                result = _DeviceModel.EndInitialize(asyncResult);
            }
            catch (Exception exception)
            {
                _Log.Exception("UDeviceDtm2::Initialize: Device model initialization failed", exception);
                result = false;
            }
            if (!result)
            {
                ReportError("UDeviceDtm2::Initialize: The device model could not be initialized.");
                return false;
            }
            foreach (Protocols protocol in Enum.GetValues(typeof(Protocols)))
            {
                _DeviceDtmImpl = GetProtocolSpecificDeviceDtmImpln(protocol);
                if (_DeviceDtmImpl != null)
                {
                    break;
                }
            }
            if (_DeviceDtmImpl == null)
            {
                ReportError("UDeviceDtm2::Initialize: No protocol implementation.");
                return false;
            }
            _DeviceDtmImpl.InitializeChannels(_ChannelConfigurationFile);
            _DtmInfo.StateMachine = DTMState.ModelLoaded;
            return true;
        }

        private void ReportError(string error)
        {
            if (_Log != null)
            {
                _Log.Error(error);
            }
            if (_DtmEvents != null)
            {
                _DtmEvents.OnErrorMessage(_DtmInfo.SystemTag, error);
            }
        }
        #endregion

        #region Persistence
        /// <summary>
        /// Loads a saved DTM instead of InitNew: the init sequence, then the saved entries (data
        /// set, tag, channels).
        /// </summary>
        public virtual bool Load(Stream stream)
        {
            List<PersistantStorage> persistentStorage = null;
            try
            {
                persistentStorage = uDPI.Util.Serializer<List<PersistantStorage>>.Deserialize(stream);
            }
            catch (InvalidOperationException exception)
            {
                _Log.Exception("UDeviceDtm2::Load: Unable to read the persisted data", exception);
                return false;
            }
            if (!Initialize())
            {
                return false;
            }
            lock (_DataSet)
            {
                _DataSet.Clear();
                foreach (PersistantStorage entry in persistentStorage.Where(E => E.Key != null && E.Key.StartsWith(DataSetKeyPrefix)))
                {
                    _DataSet[entry.Key.Substring(DataSetKeyPrefix.Length)] = entry.Value;
                }
            }
            return _DeviceDtmImpl.Load(persistentStorage.Where(E => E.Key == null || !E.Key.StartsWith(DataSetKeyPrefix)).ToList());
        }

        /// <summary>
        /// Saves the data set and what the protocol part keeps.
        /// </summary>
        public virtual bool Save(Stream stream)
        {
            if (_DeviceDtmImpl == null)
            {
                return false;
            }
            List<PersistantStorage> persistentStorage;
            if (!_DeviceDtmImpl.Save(out persistentStorage))
            {
                _Log.Error("UDeviceDtm2::Save: Protocol implementation failed to save");
                return false;
            }
            lock (_DataSet)
            {
                foreach (KeyValuePair<string, object> entry in _DataSet)
                {
                    persistentStorage.Add(new PersistantStorage() { Key = DataSetKeyPrefix + entry.Key, Value = ValueToText(entry.Value) });
                }
            }
            XmlSerializer serializer = new XmlSerializer(typeof(List<PersistantStorage>));
            serializer.Serialize(stream, persistentStorage);
            _DtmInfo.DtmStorageState = "persistent";
            return true;
        }

        private static string ValueToText(object value)
        {
            if (value is byte[])
            {
                return uDTM.Common.Utilities.HexConverter.ConvertToHexString((byte[])value);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        #endregion

        #region IDtmInformation2
        /// <summary>
        /// The device identification for the protocol id (the description of BusProtocols.ISA100).
        /// </summary>
        public virtual string GetDeviceIdentificationInformation(string deviceTypeId, string protocolId)
        {
            return GetDeviceIdentificationData(protocolId);
        }
        #endregion

        #region IDtmParameter
        public virtual string GetParameters(string parameterPath)
        {
            return _DeviceDtmImpl == null ? string.Empty : _DeviceDtmImpl.GetParameters(parameterPath);
        }

        public virtual bool SetParameters(string parameterPath, string xmlDocument)
        {
            return _DeviceDtmImpl != null && _DeviceDtmImpl.SetParameters(parameterPath, xmlDocument);
        }
        #endregion

        #region IDtmChannel / IUDtmChannel
        public IFdtChannel[] GetChannels()
        {
            return _DeviceDtmImpl == null ? new IFdtChannel[0] : _DeviceDtmImpl.Channels.Cast<IFdtChannel>().ToArray();
        }

        public string GetChannelData(string parameterPath, string protocolId, string channelId)
        {
            return _DeviceDtmImpl.GetChannelData(parameterPath, protocolId, channelId);
        }

        public bool SetChannelData(string parameterPath, string protocolId, string channelId, string channelParameterXml)
        {
            return _DeviceDtmImpl.SetChannelData(parameterPath, protocolId, channelId, channelParameterXml);
        }

        /// <summary>
        /// Sends the event to every open user interface; true when all accept it, and true when
        /// none is open.
        /// </summary>
        public bool NotifyDtmEvent(EventTypes eventType, string eventArg)
        {
            List<IUDtmBOConnector> connectors;
            lock (_ActivexMap)
            {
                connectors = _ActivexMap.Values.ToList();
            }
            bool result = true;
            foreach (IUDtmBOConnector connector in connectors)
            {
                if (connector != null && !connector.NotifyDtmEvent(eventType, eventArg))
                {
                    result = false;
                }
            }
            return result;
        }
        #endregion

        #region IFdtCommunicationEvents
        public void OnConnectResponse(string invokeId, string response)
        {
            _DeviceDtmImpl.OnConnectResponse(invokeId, response);
        }

        public void OnTransactionResponse(string invokeId, string response)
        {
            _DeviceDtmImpl.OnTransactionResponse(invokeId, response);
        }

        public void OnDisconnectResponse(string invokeId, string response)
        {
            _DeviceDtmImpl.OnDisconnectResponse(invokeId, response);
        }
        #endregion

        #region IOnlineCommunication
        /// <summary>
        /// A transaction of the device model goes to the protocol implementation's transaction
        /// manager; without one (not connected) it completes at once with an error.
        /// </summary>
        public IAsyncResult BeginTransaction(TransactionRequest request, AsyncCallback callback, object asyncState)
        {
            if (_DeviceDtmImpl == null || _DeviceDtmImpl.TransactionManager == null)
            {
                _Log.Error("UDeviceDtm2::BeginTransaction: No transaction manager, device is not connected");
                AsyncOperation<TransactionResponse> failed = new AsyncOperation<TransactionResponse>(Guid.NewGuid(), callback, asyncState);
                ISA100TransactionResponse response = request is ISA100ReadRequest ? (ISA100TransactionResponse)new ISA100ReadResponse() : new ISA100WriteResponse();
                response.Id = request.Id;
                response.CommunicationData = new byte[0];
                response.Status = new ISA100Status() { ServiceFeedbackCode = 1, StatusDescription = "Device is not connected" };
                response.ErrorInformation = new CommunicationError() { Error = CommunicationErrors.InvalidCommunicationChannelReference, ErrorDescriptor = "Device is not connected" };
                ThreadPool.QueueUserWorkItem(S => failed.Complete(response));
                return failed;
            }
            return _DeviceDtmImpl.TransactionManager.BeginTransaction(request, callback, asyncState);
        }

        public TransactionResponse EndTransaction(IAsyncResult asyncResult)
        {
            AsyncOperation<TransactionResponse> operation = asyncResult as AsyncOperation<TransactionResponse>;
            return operation == null ? null : operation.WaitForResult() as TransactionResponse;
        }

        public void CancelTransaction(IAsyncResult asyncResult)
        {
            AsyncOperation operation = asyncResult as AsyncOperation;
            if (operation != null)
            {
                operation.Cancel();
            }
        }
        #endregion

        #region IOfflineCommunication
        /// <summary>
        /// Reads a value of the offline data set; a name not in the data set is a bad result.
        /// </summary>
        public IAsyncResult BeginRead(ReadSpecifier readSpecifier, AsyncCallback callback, object asyncState)
        {
            AsyncOperation<ReadResult> operation = new AsyncOperation<ReadResult>(Guid.NewGuid(), callback, asyncState);
            ReadResult result = new ReadResult() { Name = readSpecifier.Name, ServerTimestamp = DateTime.Now, SourceTimestamp = DateTime.Now };
            object value;
            bool found;
            lock (_DataSet)
            {
                found = _DataSet.TryGetValue(readSpecifier.Name, out value);
            }
            if (found)
            {
                result.Value = value;
                result.StatusCode = StatusCode.Good;
            }
            else
            {
                result.StatusCode = StatusCode.Bad;
                result.DiagnosticInfo = new DiagnosticInfo() { ErrorText = new LocalizedText("en-US", string.Format("{0} is not in the data set", readSpecifier.Name)) };
            }
            ThreadPool.QueueUserWorkItem(S => operation.Complete(result));
            return operation;
        }

        public ReadResult EndRead(IAsyncResult asyncResult)
        {
            AsyncOperation<ReadResult> operation = asyncResult as AsyncOperation<ReadResult>;
            return operation == null ? null : operation.WaitForResult() as ReadResult;
        }

        /// <summary>
        /// Writes a value into the offline data set; the data set is then modified.
        /// </summary>
        public IAsyncResult BeginWrite(WriteSpecifier writeSpecifier, AsyncCallback callback, object asyncState)
        {
            AsyncOperation<WriteResult> operation = new AsyncOperation<WriteResult>(Guid.NewGuid(), callback, asyncState);
            lock (_DataSet)
            {
                _DataSet[writeSpecifier.Name] = writeSpecifier.Value;
            }
            _DtmInfo.DtmDataState = DtmDataState.ValidModified;
            _DtmInfo.DtmStorageState = "transient";
            WriteResult result = new WriteResult() { Name = writeSpecifier.Name, ResultCode = StatusCode.Good };
            ThreadPool.QueueUserWorkItem(S => operation.Complete(result));
            return operation;
        }

        public WriteResult EndWrite(IAsyncResult asyncResult)
        {
            AsyncOperation<WriteResult> operation = asyncResult as AsyncOperation<WriteResult>;
            return operation == null ? null : operation.WaitForResult() as WriteResult;
        }
        #endregion

        #region IDtmOnlineParameter
        /// <summary>
        /// The data set takes the device values (device model upload job); progress and errors go
        /// to the frame, the open UIs get UploadFinished.
        /// </summary>
        public virtual bool UploadRequest(string parameterPath)
        {
            IAsyncResult asyncResult = _DeviceModel.BeginUploadRequest(Guid.NewGuid(), ReportProgress, ReportAbort, ReportError, null, null);
            bool result = asyncResult != null && _DeviceModel.EndUploadRequest(asyncResult);
            NotifyDtmEvent(EventTypes.UploadFinished, result.ToString());
            return result;
        }

        /// <summary>
        /// The device takes the data set (device model download job).
        /// </summary>
        public virtual bool DownloadRequest(string parameterPath)
        {
            IAsyncResult asyncResult = _DeviceModel.BeginDownloadRequest(Guid.NewGuid(), ReportProgress, ReportAbort, ReportError, null, null);
            // The download job leaves its operation open when the data set cannot be read, so the
            // wait for it ends after the timeout.
            if (asyncResult != null && !asyncResult.AsyncWaitHandle.WaitOne(ConnectTimeout))
            {
                _Log.Error("UDeviceDtm2::DownloadRequest: The download did not finish");
                return false;
            }
            return asyncResult != null && _DeviceModel.EndDownloadRequest(asyncResult);
        }

        private void ReportProgress(ProgressInfo progressInfo)
        {
            if (_DtmEvents != null && progressInfo != null)
            {
                _DtmEvents.OnProgress(_DtmInfo.SystemTag, progressInfo.Message, progressInfo.PercentComplete, true);
            }
        }

        private void ReportAbort(AbortMessage abortMessage)
        {
            ReportError(abortMessage == null ? "Aborted" : abortMessage.Details);
        }
        #endregion

        #region IDtmOnlineDiagnosis
        /// <summary>
        /// The differences of data set and device (OnlineCompareResult XML).
        /// </summary>
        public virtual string Compare()
        {
            IAsyncResult asyncResult = _DeviceModel.BeginOnlineCompare(ReportProgress, ReportAbort, null, null);
            OnlineCompareResult result = asyncResult == null ? null : _DeviceModel.EndOnlineCompare(asyncResult);
            return result == null ? string.Empty : result.ToString();
        }

        /// <summary>
        /// The device status (DeviceStatusConfiguration XML).
        /// </summary>
        public virtual string OnlineDiagnosis()
        {
            IAsyncResult asyncResult = _DeviceModel.BeginGetDeviceStatus(null, null);
            DeviceStatusConfiguration result = asyncResult == null ? null : _DeviceModel.EndGetDeviceStatus(asyncResult);
            return result == null ? string.Empty : result.ToString();
        }
        #endregion

        #region IDtmDocumentation
        /// <summary>
        /// The DocumentVariables XML of a print page; functionCall is the function id. Online the
        /// values are read from the device, offline from the data set.
        /// </summary>
        public virtual string GetDocumentation(string functionCall)
        {
            int functionId;
            if (!int.TryParse(functionCall, out functionId))
            {
                _Log.Error("UDeviceDtm2::GetDocumentation: Invalid function call " + functionCall);
                return string.Empty;
            }
            bool online = _DeviceDtmImpl != null && _DeviceDtmImpl.ConnectionStatus == CommunicationStatus.Online;
            IAsyncResult asyncResult = _DeviceModel.BeginPrint(functionId, online ? OperationMode.Read : OperationMode.EventedRead, ReportProgress, ReportAbort, ReportError, null, null);
            DocumentVariables result = asyncResult == null ? null : _DeviceModel.EndPrint(asyncResult);
            return result == null ? string.Empty : result.ToString();
        }
        #endregion

        #region IDtmSingleDeviceDataAccess
        public virtual string ItemListRequest()
        {
            IAsyncResult asyncResult = _DeviceModel.BeginGetSingleDeviceDataItemList(null, null);
            DtmItemInfoList result = asyncResult == null ? null : _DeviceModel.EndGetSingleDeviceDataItemList(asyncResult);
            return result == null ? string.Empty : result.ToString();
        }

        /// <summary>
        /// Reads the items of a DtmItemSelectionList XML; gives the DtmItemList XML.
        /// </summary>
        public virtual string ReadRequest(string itemSelectionList)
        {
            DtmItemSelectionList selection = uDPI.Util.Serializer<DtmItemSelectionList>.Deserialize(itemSelectionList);
            if (selection == null)
            {
                _Log.Error("UDeviceDtm2::ReadRequest: Invalid item selection list " + itemSelectionList);
                return string.Empty;
            }
            IAsyncResult asyncResult = _DeviceModel.BeginSingleDeviceDataRead(selection, null, null);
            DtmItemList result = asyncResult == null ? null : _DeviceModel.EndSingleDeviceDataRead(asyncResult);
            return result == null ? string.Empty : result.ToString();
        }

        /// <summary>
        /// Writes the items of a DtmItemList XML; gives the DtmItemList XML of the result.
        /// </summary>
        public virtual string WriteRequest(string itemList)
        {
            DtmItemList items = uDPI.Util.Serializer<DtmItemList>.Deserialize(itemList);
            if (items == null)
            {
                _Log.Error("UDeviceDtm2::WriteRequest: Invalid item list " + itemList);
                return string.Empty;
            }
            IAsyncResult asyncResult = _DeviceModel.BeginSingleDeviceDataWrite(OperationMode.Online, items, null, null);
            DtmItemList result = asyncResult == null ? null : _DeviceModel.EndSingleDeviceDataWrite(asyncResult);
            return result == null ? string.Empty : result.ToString();
        }
        #endregion

        #region IUDtmUIConnector
        /// <summary>
        /// A user interface opens: it is kept by invoke id; gets the frame container and the
        /// operation mode (a uDPI.Common.OperationMode, which the UI parses it into) and returns the name of the called function (its
        /// menu). functionCall is the function id or an FDT function call holding functionId="..".
        /// </summary>
        public string OnActiveXInit(string invokeId, string functionCall, IUDtmBOConnector boConnector, ref IFdtContainer fdtContainer, ref int operationMode)
        {
            lock (_ActivexMap)
            {
                _ActivexMap[invokeId] = boConnector;
            }
            fdtContainer = _FdtContainer;
            bool online = _DeviceDtmImpl != null && _DeviceDtmImpl.ConnectionStatus == CommunicationStatus.Online;
            operationMode = online ? (int)uDPI.Common.OperationMode.Online : (int)uDPI.Common.OperationMode.Offline;
            Function function = FindFunction(functionCall);
            if (function == null)
            {
                _Log.Error(string.Format("UDeviceDtm2::OnActiveXInit: No function for the call {0}", functionCall));
                return string.Empty;
            }
            return function.Name;
        }

        private Function FindFunction(string functionCall)
        {
            if (_DtmFunctions == null || _DtmFunctions.Functions == null || string.IsNullOrEmpty(functionCall))
            {
                return null;
            }
            Match match = Regex.Match(functionCall, "functionId\\s*=\\s*\"(\\d+)\"");
            string idText = match.Success ? match.Groups[1].Value : functionCall.Trim();
            int functionId;
            if (!int.TryParse(idText, out functionId))
            {
                return null;
            }
            Functions functions = _DtmFunctions.Functions;
            IEnumerable<Function> all = (functions.FunctionList ?? new List<Function>())
                .Concat((functions.StandardFunctionsList ?? new List<StandardFunctions>()).SelectMany(S => S.FunctionList ?? new List<Function>()));
            return all.FirstOrDefault(F => F != null && F.FunctionId == functionId);
        }

        public void OnActiveXRelease(string invokeId)
        {
            lock (_ActivexMap)
            {
                _ActivexMap.Remove(invokeId);
            }
        }

        public string GetDtmInfo()
        {
            return FdtXml.ToXml(_DtmInfo);
        }

        /// <summary>
        /// A UI read: the serialized OperationContext and ReadSpecifier list go to the device
        /// model's read job; the result is the serialized ReadResult list.
        /// </summary>
        public void Read(string context, string itemsToRead, ref string readResult)
        {
            IAsyncResult asyncResult = _DeviceModel.BeginRead(context, itemsToRead, null, null);
            readResult = asyncResult == null ? string.Empty : _DeviceModel.EndRead(asyncResult);
        }

        public void Write(string context, string itemsToWrite, ref string writeResult)
        {
            IAsyncResult asyncResult = _DeviceModel.BeginWrite(context, itemsToWrite, null, null);
            writeResult = asyncResult == null ? string.Empty : _DeviceModel.EndWrite(asyncResult);
        }

        /// <summary>
        /// The frame's user dialog (IFdtDialog of the container); its answer.
        /// </summary>
        public string ShowUserDialog(string fdtUserMessage)
        {
            IFdtDialog dialog = _DtmEvents as IFdtDialog;
            if (dialog == null)
            {
                _Log.Error("UDeviceDtm2::ShowUserDialog: Frame has no user dialog");
                return string.Empty;
            }
            return dialog.UserDialog(_DtmInfo.SystemTag, fdtUserMessage);
        }

        public void DisplayProgressBar(short percent, string message, bool show)
        {
            if (_DtmEvents != null)
            {
                _DtmEvents.OnProgress(_DtmInfo.SystemTag, message, percent, show);
            }
        }

        public void LogAuditTrailEvent(string fdtAuditTrailEvent)
        {
            IDtmAuditTrailEvents auditTrail = _DtmEvents as IDtmAuditTrailEvents;
            if (auditTrail != null)
            {
                auditTrail.OnAuditTrailEvent(_DtmInfo.SystemTag, fdtAuditTrailEvent);
            }
        }
        #endregion
    }
}
