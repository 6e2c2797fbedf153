// Stand-in for the DTM base library (uDTM.Core, uDTMBase.Common, uDTMBase.DeviceDtm.DeviceModel,
// uDTMBase.DeviceDtm.Channels): DTM information and state, the connectors between the DTM business
// object and its UI, the device model interfaces, the package folder and the FDT channel object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Jigfdt.Fdt100;
using uDTM.DataTypes;

namespace uDTM.Core
{
    /// <summary>
    /// Events the DTM business object sends to its open user interfaces.
    /// </summary>
    public enum EventTypes
    {
        OnlineStateChange,
        LanguageChanged,
        DeviceDisconnected,
        UploadFinished,
        EVENT_RELEASE_COMMUNICATION
    }

    /// <summary>
    /// The UI side of a DTM: receives the business object's events.
    /// </summary>
    public interface IUDtmBOConnector
    {
        bool NotifyDtmEvent(EventTypes eventType, string eventArg);
    }

    /// <summary>
    /// The business object as its user interface sees it.
    /// </summary>
    public interface IUDtmUIConnector
    {
        string OnActiveXInit(string invokeId, string functionCall, IUDtmBOConnector boConnector, ref IFdtContainer fdtContainer, ref int operationMode);
        void OnActiveXRelease(string invokeId);
        string GetDtmInfo();
        void Read(string context, string itemsToRead, ref string readResult);
        void Write(string context, string itemsToWrite, ref string writeResult);
        string ShowUserDialog(string fdtUserMessage);
        void DisplayProgressBar(short percent, string message, bool show);
        void LogAuditTrailEvent(string fdtAuditTrailEvent);
    }

    /// <summary>
    /// The DTM as owner of its channels and of the UI notifications: the protocol implementation
    /// and the FDT channel objects call back through it.
    /// </summary>
    public interface IUDtmChannel
    {
        string GetChannelData(string parameterPath, string protocolId, string channelId);
        bool SetChannelData(string parameterPath, string protocolId, string channelId, string channelParameterXml);
        bool NotifyDtmEvent(EventTypes eventType, string eventArg);
    }
}

namespace uDTMBase.Common
{
    /// <summary>
    /// State of the DTM. The UI names (Operational, OnlineConnected, OfflineConnected) are the
    /// same states as the protocol implementation's names.
    /// </summary>
    public enum DTMState
    {
        Created = 0,
        ModelLoaded = 1,
        Disconnect = 2,
        ConnectedViaSlave = 3,
        ConnectedViaUDtmOffline = 4,
        ConnectedViaUDtmOnline = 5,
        [XmlIgnore] OfflineConnected = ConnectedViaUDtmOffline,
        [XmlIgnore] OnlineConnected = ConnectedViaUDtmOnline,
        [XmlIgnore] Operational = ConnectedViaUDtmOnline
    }

    /// <summary>
    /// What the DTM knows of itself; serialized for its user interface (GetDtmInfo).
    /// </summary>
    public class DtmInfo
    {
        public string Name { get; set; }
        public string VendorName { get; set; }
        public string Version { get; set; }
        public DateTime Date { get; set; }
        public string Descriptor { get; set; }
        public string Path { get; set; }
        public string AssemblyName { get; set; }
        public string ActivexProgId { get; set; }
        public string DtmDevTypeID { get; set; }
        public string DtmDevTypeIDVersion { get; set; }
        public string ManufacturerId { get; set; }
        public string DeviceTypeID { get; set; }
        public string ClassificationID { get; set; }
        public string DeviceImagePath { get; set; }
        public string SystemTag { get; set; }
        public string Tag { get; set; }
        public uint LanguageID { get; set; } = 1033;
        public DTMState StateMachine { get; set; }
        public DtmDataState DtmDataState { get; set; } = DtmDataState.ValidUnmodified;
        public string DtmStorageState { get; set; } = "persistent";
        public List<string> SupportedLanguages { get; set; } = new List<string>();
        public List<BusCategory> SupportedProtocols { get; set; } = new List<BusCategory>();
        public UserInfo UserInfo { get; set; }
    }

    /// <summary>
    /// One persisted entry of the DTM.
    /// </summary>
    public class PersistantStorage
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The files the DTM is installed with.
    /// </summary>
    public interface IFdtDtmPackage
    {
        Stream GetFileStream(string fileName);
    }

    /// <summary>
    /// The DTM's files are those of its installation folder.
    /// </summary>
    public class FdtDtmPackage : IFdtDtmPackage
    {
        private string _Folder;

        public FdtDtmPackage(string folder)
        {
            _Folder = folder;
        }

        public Stream GetFileStream(string fileName)
        {
            return File.OpenRead(System.IO.Path.Combine(_Folder, fileName));
        }
    }
}

namespace uDTMBase.DeviceDtm.DeviceModel
{
    using uDTM.Common;

    /// <summary>
    /// The device model of the business object: each operation a Begin/End pair.
    /// </summary>
    public interface IUDeviceDtmBOModel
    {
        IAsyncResult BeginInitialize(string dtmName, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState);
        bool EndInitialize(IAsyncResult asyncResult);
        IAsyncResult BeginEnableCommunication(AsyncCallback callback, object asyncState);
        bool EndEnableCommunication(IAsyncResult asyncResult);
        IAsyncResult BeginValidateDevice(Guid invokeId, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndValidateDevice(IAsyncResult asyncResult);
        IAsyncResult BeginDisableCommunication(AsyncCallback callback, object asyncState);
        bool EndDisableCommunication(IAsyncResult asyncResult);
        IAsyncResult BeginRead(string context, string itemsToRead, AsyncCallback callback, object asyncState);
        string EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(string context, string itemToWrite, AsyncCallback callback, object asyncState);
        string EndWrite(IAsyncResult asyncResult);
        IAsyncResult BeginGetParameters(string applicationDomain, AsyncCallback callback, object asyncState);
        DtmVariables EndGetParameters(IAsyncResult asyncResult);
        IAsyncResult BeginSetParameters(DtmVariables dtmVariables, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndSetParameters(IAsyncResult asyncResult);
        IAsyncResult BeginPrint(int funcCallID, OperationMode operationMode, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState);
        DocumentVariables EndPrint(IAsyncResult asyncResult);
        IAsyncResult BeginOnlineCompare(ProgressCallback progressCallBack, AbortCallback abortCallBack, AsyncCallback callback, object asyncState);
        OnlineCompareResult EndOnlineCompare(IAsyncResult asyncResult);
        IAsyncResult BeginGetDeviceStatus(AsyncCallback callback, object asyncState);
        DeviceStatusConfiguration EndGetDeviceStatus(IAsyncResult asyncResult);
        IAsyncResult BeginGetSingleDeviceDataItemList(AsyncCallback callback, object asyncState);
        DtmItemInfoList EndGetSingleDeviceDataItemList(IAsyncResult asyncResult);
        IAsyncResult BeginSingleDeviceDataRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState);
        DtmItemList EndSingleDeviceDataRead(IAsyncResult asyncResult);
        IAsyncResult BeginSingleDeviceDataWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState);
        DtmItemList EndSingleDeviceDataWrite(IAsyncResult asyncResult);
        IAsyncResult BeginUploadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndUploadRequest(IAsyncResult asyncResult);
        IAsyncResult BeginDownloadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndDownloadRequest(IAsyncResult asyncResult);
        void Dispose();
    }

    public delegate void LoadViewCallback(object view);

    /// <summary>
    /// The device model of the user interface.
    /// </summary>
    public interface IUDeviceDtmUIModel
    {
        IAsyncResult BeginLoadDeviceUI(string invokeId, uDTMBase.Common.DtmInfo dtmInfo, string menu, LoadViewCallback loadViewCallback, AsyncCallback callBack, object asyncState);
        bool EndLoadDeviceUI(IAsyncResult asyncResult);
        IAsyncResult BeginUnloadDeviceUI(Guid invokeId, AsyncCallback callBack, object asyncState);
        bool EndUnloadDeviceUI(IAsyncResult asyncResult);
    }
}

namespace uDTMBase.DeviceDtm.Channels
{
    using uDPI.Log;
    using uDTM.Core;
    using uDTMBase.Common;

    /// <summary>
    /// The FDT channel object of one channel of the DTM; its parameters come from the DTM.
    /// </summary>
    public class UFdtDtmChannel : IFdtChannel
    {
        private ILogger _Log;
        private string _ChannelId;
        private IUDtmChannel _UDtmChannel;
        private DtmInfo _DtmInfo;

        public UFdtDtmChannel(ILogger log, string channelId, IUDtmChannel uDtmChannel, DtmInfo dtmInfo)
        {
            _Log = log;
            _ChannelId = channelId;
            _UDtmChannel = uDtmChannel;
            _DtmInfo = dtmInfo;
        }

        public string GetChannelParameters(string parameterPath, string protocolId)
        {
            return _UDtmChannel.GetChannelData(parameterPath, protocolId, _ChannelId);
        }

        public bool SetChannelParameters(string parameterPath, string protocolId, string xmlDocument)
        {
            return _UDtmChannel.SetChannelData(parameterPath, protocolId, _ChannelId, xmlDocument);
        }
    }
}
