// Stand-in for the FDT 1.2 COM interop interfaces (Jigfdt.Fdt100): only the interfaces and members
// that the DTM base library stand-in, the project code or the FdtFrame stand-in call.
using System.Runtime.InteropServices;

namespace Jigfdt.Fdt100
{
    /// <summary>
    /// The DTM as the frame sees it.
    /// </summary>
    [ComVisible(true)]
    public interface IDtm
    {
        bool Environment(string systemTag, IDtmEvents container);
        bool InitNew(string deviceType);
        string GetFunctions(string operationState);
        bool Config(string userInformation);
        bool SetCommunication(IFdtCommunication communication);
        bool PrepareToReleaseCommunication();
        bool ReleaseCommunication();
        bool PrepareToRelease();
        bool ReleaseDtm();
    }

    /// <summary>
    /// Device identification of the DTM.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmInformation2
    {
        string GetDeviceIdentificationInformation(string deviceTypeId, string protocolId);
    }

    /// <summary>
    /// Device parameters (DTMParameters document) of the DTM.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmParameter
    {
        string GetParameters(string parameterPath);
        bool SetParameters(string parameterPath, string xmlDocument);
    }

    /// <summary>
    /// The channel of a DTM.
    /// </summary>
    [ComVisible(true)]
    public interface IFdtChannel
    {
        string GetChannelParameters(string parameterPath, string protocolId);
        bool SetChannelParameters(string parameterPath, string protocolId, string xmlDocument);
    }

    /// <summary>
    /// The channels of a DTM.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmChannel
    {
        IFdtChannel[] GetChannels();
    }

    /// <summary>
    /// Upload and download of the data set.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmOnlineParameter
    {
        bool UploadRequest(string parameterPath);
        bool DownloadRequest(string parameterPath);
    }

    /// <summary>
    /// Comparison of data set and device, and the device status.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmOnlineDiagnosis
    {
        string Compare();
        string OnlineDiagnosis();
    }

    /// <summary>
    /// Documentation of a function.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmDocumentation
    {
        string GetDocumentation(string functionCall);
    }

    /// <summary>
    /// Single device data access: the item list and item values.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmSingleDeviceDataAccess
    {
        string ItemListRequest();
        string ReadRequest(string itemSelectionList);
        string WriteRequest(string itemList);
    }

    /// <summary>
    /// The communication channel the frame hands to the DTM.
    /// </summary>
    [ComVisible(true)]
    public interface IFdtCommunication
    {
        bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string xmlData);
        bool TransactionRequest(string invokeId, string xmlData);
        bool DisconnectRequest(string invokeId, string xmlData);
    }

    /// <summary>
    /// The sink the communication channel answers through.
    /// </summary>
    [ComVisible(true)]
    public interface IFdtCommunicationEvents
    {
        void OnConnectResponse(string invokeId, string response);
        void OnTransactionResponse(string invokeId, string response);
        void OnDisconnectResponse(string invokeId, string response);
    }

    /// <summary>
    /// Events of the DTM to the frame.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmEvents
    {
        bool OnFunctionChanged(string systemTag);
        bool OnOnlineStateChanged(string systemTag, bool onlineState);
        bool OnPreparedToReleaseCommunication(string systemTag);
        bool OnErrorMessage(string systemTag, string errorMessage);
        bool OnProgress(string systemTag, string title, short percent, bool show);
    }

    /// <summary>
    /// The frame's container services.
    /// </summary>
    [ComVisible(true)]
    public interface IFdtContainer
    {
        bool LockDataSet(string systemTag);
        bool UnlockDataSet(string systemTag);
        bool SaveRequest(string systemTag);
    }

    /// <summary>
    /// The frame's ActiveX hosting.
    /// </summary>
    [ComVisible(true)]
    public interface IFdtActiveX
    {
        bool CloseActiveXControlRequest(string invokeId);
    }

    /// <summary>
    /// The frame's user dialog.
    /// </summary>
    [ComVisible(true)]
    public interface IFdtDialog
    {
        string UserDialog(string systemTag, string userMessage);
    }

    /// <summary>
    /// The frame's audit trail.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmAuditTrailEvents
    {
        bool OnAuditTrailEvent(string systemTag, string xmlDocument);
    }

    /// <summary>
    /// The ActiveX user interface of the DTM.
    /// </summary>
    [ComVisible(true)]
    public interface IDtmActiveXControl
    {
        bool Init(string invokeId, string functionCall, IDtm dtm);
        bool PrepareToRelease();
    }
}
