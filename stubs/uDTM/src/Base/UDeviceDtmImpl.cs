// Stand-in for the DTM base library (uDTMBase.DeviceDtm.UDeviceDtmImpl): the protocol-specific part
// of a device DTM. It holds the frame's communication, runs the connect sequence (the protocol class
// builds and reads the protocol XML), keeps the connection state and the transaction manager, and
// persists what the protocol part owns.
using System;
using System.Collections.Generic;
using System.Threading;
using Jigfdt.Fdt100;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.Core;
using uDTM.Core;
using uDTM.DataTypes;
using uDTMBase.Common;
using uDTMBase.DeviceDtm.Channels;
using uDTMBase.DeviceDtm.DeviceModel;
using TransactionManagerBase = uDTM.Common.TransactionManager.TransactionManager;

namespace uDTMBase.DeviceDtm
{
    /// <summary>
    /// State of the communication with the device.
    /// </summary>
    public enum CommunicationStatus
    {
        Offline,
        Online,
        Faulty
    }

    public abstract class UDeviceDtmImpl : IDisposable
    {
        #region Fields
        protected DtmInfo _DtmInfo;
        protected FrameInformation _FrameInfo;
        protected IUDeviceDtmBOModel _DeviceModel;
        protected IFdtContainer _FdtContainer;
        protected IFdtDtmPackage _Package;
        protected ILogger _Log;
        protected IUDtmChannel _UDtmChannel;
        protected IFdtCommunication _Communication;
        protected GlobalInterfaceTableManger _GIT = new GlobalInterfaceTableManger();
        protected TransactionManagerBase _TransactionManager;
        protected Dictionary<string, UFdtDtmChannel> _ChannelsDictionary = new Dictionary<string, UFdtDtmChannel>();
        protected string _ApplicationDomain = string.Empty;
        protected string _ProtocolID = string.Empty;
        protected string _CommunicationReference = string.Empty;
        protected string _DeviceTag = string.Empty;
        protected CommunicationStatus _ConnectionStatus = CommunicationStatus.Offline;
        protected AutoResetEvent _OnlineEvent;
        protected AutoResetEvent _OfflineEvent;
        protected AutoResetEvent _ReadRequestEvent;
        protected bool _PrepareToReleaseCalled;
        protected bool _UploadDownloadInProgress;
        protected bool _DataModifiedInDevice;
        protected bool _IsParameterChangCalled;
        #endregion

        #region Constructor
        protected UDeviceDtmImpl(DtmInfo dtmInfo, FrameInformation frameInfo, ParentInformation parentDtmInfo, IUDeviceDtmBOModel deviceModel,
            IFdtContainer fdtContainer, IFdtDtmPackage package, ILogger log, IUDtmChannel channel)
        {
            _DtmInfo = dtmInfo;
            _FrameInfo = frameInfo;
            _DeviceModel = deviceModel;
            _FdtContainer = fdtContainer;
            _Package = package;
            _Log = log;
            _UDtmChannel = channel;
        }
        #endregion

        #region Properties
        public CommunicationStatus ConnectionStatus
        {
            get { return _ConnectionStatus; }
        }

        public TransactionManagerBase TransactionManager
        {
            get { return _TransactionManager; }
        }

        public IEnumerable<UFdtDtmChannel> Channels
        {
            get { return _ChannelsDictionary.Values; }
        }
        #endregion

        #region Protocol part (overridden by the protocol class)
        public abstract string GetChannelData(string parameterPath, string protocolId, string channelID);
        public abstract bool SetChannelData(string parameterPath, string protocolId, string channelId, string channelParamXML);
        public abstract string GetParameters(string parameterPath);
        public abstract bool SetParameters(string parameterPath, string FdtXmlDocument);
        protected abstract string GetConnectionRequest();
        protected abstract string GetDisconnectRequest();
        protected abstract bool HandleConnectResponse(string responseXml);
        protected abstract bool HandleDisconnectResponse(string responseXml);
        protected abstract void StartTransactionManager();
        protected internal abstract void InitializeChannels(string dtmChannels);

        /// <summary>
        /// Sends the connect request through the frame's communication with commEvent as the
        /// response sink.
        /// </summary>
        protected internal abstract bool SetCommunication(IFdtCommunicationEvents commEvent);

        public abstract bool OnConnectResponse(string invokeId, string response);
        public abstract void OnTransactionResponse(string invokeId, string response);
        public abstract bool PrepareToReleaseCommunication();
        #endregion

        #region Communication
        /// <summary>
        /// Takes the frame's communication and registers it in the global interface table, where
        /// the transaction manager takes it from.
        /// </summary>
        public void SetFdtCommunication(IFdtCommunication communication)
        {
            _Communication = communication;
            if (communication != null)
            {
                _GIT.RegisterInterfaceInGlobal(typeof(IFdtCommunication).GUID, communication);
            }
            else
            {
                _GIT.UnRegisterInterfaceFromGlobal(typeof(IFdtCommunication).GUID);
            }
        }

        /// <summary>
        /// Runs the connect sequence and waits until it ends (online, faulty or offline) or the
        /// timeout passes. True when the device is online.
        /// </summary>
        public bool Connect(IFdtCommunicationEvents commEvent, int timeout)
        {
            if (!SetCommunication(commEvent))
            {
                _Log.Error("UDeviceDtmImpl::Connect: Connect request failed");
                return false;
            }
            AutoResetEvent onlineEvent = _OnlineEvent;
            if (onlineEvent != null && !onlineEvent.WaitOne(timeout))
            {
                _Log.Error(string.Format("UDeviceDtmImpl::Connect: No connection within {0} ms", timeout));
            }
            return _ConnectionStatus == CommunicationStatus.Online;
        }

        /// <summary>
        /// The disconnect response: the protocol class checks it; then the device model stops
        /// communicating, the transaction manager ends and the state goes offline.
        /// </summary>
        public virtual bool OnDisconnectResponse(string invokeId, string response)
        {
            bool result = HandleDisconnectResponse(response);
            if (!result)
            {
                _Log.Error(string.Format("UDeviceDtmImpl::OnDisconnectResponse: Disconnect response rejected {0}", response));
            }
            DisableDeviceCommunication();
            _ConnectionStatus = CommunicationStatus.Offline;
            _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
            if (_OfflineEvent != null)
            {
                _OfflineEvent.Set();
            }
            OnOnlineStateChanged(false);
            NotifyDtmEvent(EventTypes.DeviceDisconnected, true.ToString());
            OnFunctionChanged();
            return result;
        }

        /// <summary>
        /// Waits for a pending disconnect response, then drops the communication.
        /// </summary>
        public virtual void ReleaseCommunication(int timeout)
        {
            if (_DtmInfo.StateMachine == DTMState.Disconnect && _OfflineEvent != null)
            {
                _OfflineEvent.WaitOne(timeout);
            }
            if (_TransactionManager != null)
            {
                _TransactionManager.Dispose();
                _TransactionManager = null;
            }
            SetFdtCommunication(null);
            _ConnectionStatus = CommunicationStatus.Offline;
            if (_DtmInfo.StateMachine != DTMState.ModelLoaded)
            {
                _DtmInfo.StateMachine = DTMState.ConnectedViaUDtmOffline;
            }
        }

        private void DisableDeviceCommunication()
        {
            if (_DeviceModel == null || _TransactionManager == null)
            {
                return;
            }
            try
            {
                IAsyncResult asyncResult = _DeviceModel.BeginDisableCommunication(null, null);
                _DeviceModel.EndDisableCommunication(asyncResult);
            }
            catch (Exception exception)
            {
                _Log.Exception("UDeviceDtmImpl::DisableDeviceCommunication: Failed to disable the device communication", exception);
            }
        }

        protected void SetOnlineSignalEvent()
        {
            if (_OnlineEvent != null)
            {
                _OnlineEvent.Set();
            }
        }
        #endregion

        #region Frame notifications
        protected bool IsFdtDeviceTypeSupported(string protocolId)
        {
            return !string.IsNullOrEmpty(protocolId) && string.Equals(protocolId, _ProtocolID, StringComparison.OrdinalIgnoreCase);
        }

        protected void OnOnlineStateChanged(bool onlineState)
        {
            IDtmEvents dtmEvents = _FdtContainer as IDtmEvents;
            if (dtmEvents != null)
            {
                dtmEvents.OnOnlineStateChanged(_DtmInfo.SystemTag, onlineState);
            }
            NotifyDtmEvent(EventTypes.OnlineStateChange, onlineState.ToString());
        }

        protected void OnFunctionChanged()
        {
            IDtmEvents dtmEvents = _FdtContainer as IDtmEvents;
            if (dtmEvents != null)
            {
                dtmEvents.OnFunctionChanged(_DtmInfo.SystemTag);
            }
        }

        protected void OnPreparedToReleaseCommunication(string systemTag)
        {
            IDtmEvents dtmEvents = _FdtContainer as IDtmEvents;
            if (dtmEvents != null)
            {
                dtmEvents.OnPreparedToReleaseCommunication(systemTag);
            }
        }

        protected void ReportErrorToFrame(string error)
        {
            _Log.Error("UDeviceDtmImpl::ReportErrorToFrame: " + error);
            IDtmEvents dtmEvents = _FdtContainer as IDtmEvents;
            if (dtmEvents != null)
            {
                dtmEvents.OnErrorMessage(_DtmInfo.SystemTag, error);
            }
        }

        protected bool NotifyDtmEvent(EventTypes eventType, string eventArg)
        {
            return _UDtmChannel == null || _UDtmChannel.NotifyDtmEvent(eventType, eventArg);
        }

        /// <summary>
        /// Asks the frame for the data set lock before it changes; true when granted.
        /// </summary>
        protected bool LockDataSet()
        {
            if (_FdtContainer == null)
            {
                _Log.Error("UDeviceDtmImpl::LockDataSet: Frame container is null");
                return false;
            }
            _IsParameterChangCalled = _FdtContainer.LockDataSet(_DtmInfo.SystemTag);
            return _IsParameterChangCalled;
        }

        /// <summary>
        /// Asks the frame to save the changed data set; the lock is given back.
        /// </summary>
        protected void SaveRequest()
        {
            if (_FdtContainer == null)
            {
                _Log.Error("UDeviceDtmImpl::SaveRequest: Frame container is null");
                return;
            }
            _FdtContainer.SaveRequest(_DtmInfo.SystemTag);
            if (_IsParameterChangCalled)
            {
                _FdtContainer.UnlockDataSet(_DtmInfo.SystemTag);
                _IsParameterChangCalled = false;
            }
        }
        #endregion

        #region Persistence
        /// <summary>
        /// Saves the device tag and the data state.
        /// </summary>
        public virtual bool Save(out List<PersistantStorage> persistentStorage)
        {
            persistentStorage = new List<PersistantStorage>();
            persistentStorage.Add(new PersistantStorage() { Key = "Tag", Value = _DtmInfo.Tag });
            persistentStorage.Add(new PersistantStorage() { Key = "DtmDataState", Value = _DtmInfo.DtmDataState.ToString() });
            return true;
        }

        public virtual bool Load(List<PersistantStorage> persistentStorage)
        {
            if (persistentStorage == null)
            {
                return false;
            }
            PersistantStorage tag = persistentStorage.Find(K => K.Key == "Tag");
            if (tag != null)
            {
                _DtmInfo.Tag = tag.Value;
            }
            PersistantStorage dataState = persistentStorage.Find(K => K.Key == "DtmDataState");
            DtmDataState state;
            if (dataState != null && Enum.TryParse(dataState.Value, out state))
            {
                _DtmInfo.DtmDataState = state;
            }
            return true;
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_TransactionManager != null)
                {
                    _TransactionManager.Dispose();
                    _TransactionManager = null;
                }
                _ChannelsDictionary.Clear();
                _Communication = null;
            }
        }
        #endregion
    }
}
