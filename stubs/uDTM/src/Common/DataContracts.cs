// Stand-in for the DTM base library (uDTM.Common.DataContracts): FDT function descriptions, the
// transaction requests and responses of the online channel, offline read/write and progress.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using uDTM.DataTypes;
using uDPI.DataTypes;

namespace uDTM.Common.DataContracts
{
    #region Functions
    /// <summary>
    /// The DTM's functions; ToString() gives the function XML the frame reads.
    /// </summary>
    [XmlRoot("DtmFunctions")]
    public class FdtDtmFunctions : FdtXmlType
    {
        [XmlAttribute("offlineDefaultFunctionId")] public int OfflinedefaultFunctionId { get; set; }
        [XmlAttribute("onlineDefaultFunctionId")] public int OnlinedefaultFunctionId { get; set; }
        public Functions Functions { get; set; }
    }

    public class Functions
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("label")] public string Label { get; set; }
        [XmlAttribute("help")] public string Help { get; set; }
        [XmlElement("Function")] public List<Function> FunctionList { get; set; }
        [XmlElement("StandardFunction")] public List<StandardFunction> StandardFunctionList { get; set; }
        [XmlElement("StandardFunctions")] public List<StandardFunctions> StandardFunctionsList { get; set; }
    }

    public class Function
    {
        [XmlAttribute("functionId")] public int FunctionId { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("label")] public string Label { get; set; }
        [XmlAttribute("help")] public string Help { get; set; }
        [XmlAttribute("hasGUI")] public BooleanType HasGUI { get; set; }
        [XmlAttribute("resizable")] public BooleanType Resizable { get; set; }
        [XmlAttribute("printable")] public BooleanType Printable { get; set; }
        [XmlAttribute("operationMode")] public OperationMode OperationMode { get; set; }
        public Status Status { get; set; }
    }

    /// <summary>
    /// A standard function entry of a menu group.
    /// </summary>
    public class StandardFunction
    {
        [XmlAttribute("functionId")] public int FunctionId { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("help")] public string Help { get; set; }
        [XmlAttribute("printable")] public BooleanType PrintableStandardFunction { get; set; }
        [XmlAttribute("operationMode")] public OperationMode OperationMode { get; set; }
        public FdtApplicationId ApplicationId { get; set; }
        public Status Status { get; set; }
    }

    /// <summary>
    /// A group of functions under one FDT application id. The release decides whether the
    /// application id is written (the SP100 schema has none).
    /// </summary>
    public class StandardFunctions
    {
        private ReleaseVersion _ReleaseVersion = ReleaseVersion.SP121;

        public StandardFunctions()
        {
        }

        public StandardFunctions(ReleaseVersion releaseVersion)
        {
            _ReleaseVersion = releaseVersion;
        }

        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("help")] public string Help { get; set; }
        [XmlAttribute("operationMode")] public OperationMode OperationMode { get; set; }
        public FdtApplicationId ApplicationId { get; set; }
        public Status Status { get; set; }
        [XmlElement("Function")] public List<Function> FunctionList { get; set; } = new List<Function>();

        public bool ShouldSerializeApplicationId()
        {
            return _ReleaseVersion != ReleaseVersion.SP100;
        }
    }

    public class FdtApplicationId
    {
        [XmlAttribute("applicationId")] public FdtApplicationIds ApplicationId { get; set; }
    }

    public class Status
    {
        [XmlAttribute("enabled")] public BooleanType Enabled { get; set; } = BooleanType.BoolTypeTrue;
        [XmlAttribute("toggle")] public BooleanType Toggle { get; set; }
        [XmlAttribute("hidden")] public BooleanType Hidden { get; set; }
    }
    #endregion

    #region Transactions
    /// <summary>
    /// Id of a transaction: the device side keeps it as a Guid, the FDT side as invoke id text.
    /// </summary>
    public struct TransactionId
    {
        private string _Value;

        public TransactionId(string value)
        {
            _Value = value;
        }

        public static implicit operator TransactionId(Guid id) { return new TransactionId(id.ToString()); }
        public static implicit operator TransactionId(string id) { return new TransactionId(id); }
        public static implicit operator string(TransactionId id) { return id._Value; }
        public static implicit operator Guid(TransactionId id)
        {
            Guid guid;
            return Guid.TryParse(id._Value, out guid) ? guid : Guid.Empty;
        }

        public override string ToString() { return _Value; }
    }

    public abstract class TransactionRequest
    {
        public TransactionId Id { get; set; }
    }

    public class TransactionResponse
    {
        public TransactionId Id { get; set; }
        public CommunicationError ErrorInformation { get; set; }
    }

    /// <summary>
    /// Names of communication errors (the error text of a CommunicationError).
    /// </summary>
    public static class CommunicationErrors
    {
        public const string None = "None";
        public const string InvalidCommunicationChannelReference = "InvalidCommunicationChannelReference";
        public const string CommunicationObjectReject = "CommunicationObjectReject";
        public const string TimedOut = "TimedOut";
    }

    public class CommunicationError
    {
        public string Error { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescriptor { get; set; }
    }

    public class ISA100Status
    {
        public uint ServiceFeedbackCode { get; set; }
        public uint StatusCode { get; set; }
        public uint AdditionalCode { get; set; }
        public string AdditionalDescription { get; set; }
        public string ServiceFeebackDescription { get; set; }
        public string StatusDescription { get; set; }
    }

    public abstract class ISA100TransactionRequest : TransactionRequest
    {
        public ushort ObjectID { get; set; }
        public ushort AttributeID { get; set; }
    }

    public class ISA100ReadRequest : ISA100TransactionRequest
    {
    }

    public class ISA100WriteRequest : ISA100TransactionRequest
    {
        public byte[] CommunicationData { get; set; }
    }

    public class ISA100TransactionResponse : TransactionResponse
    {
        public byte[] CommunicationData { get; set; }
        public ISA100Status Status { get; set; }
    }

    public class ISA100ReadResponse : ISA100TransactionResponse
    {
    }

    public class ISA100WriteResponse : ISA100TransactionResponse
    {
    }
    #endregion

    #region Offline read and write
    public class ReadSpecifier
    {
        public ReadSpecifier(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class WriteSpecifier
    {
        public WriteSpecifier(string name, string path, object value)
        {
            Name = name;
            Path = path;
            Value = value;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public object Value { get; set; }
    }

    public class DiagnosticInfo
    {
        public LocalizedText ErrorText { get; set; }
    }

    public class ReadResult
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public DateTime ServerTimestamp { get; set; }
        public DateTime SourceTimestamp { get; set; }
        public StatusCode StatusCode { get; set; }
        public DiagnosticInfo DiagnosticInfo { get; set; }
    }

    public class WriteResult
    {
        public string Name { get; set; }
        public StatusCode ResultCode { get; set; }
        public DiagnosticInfo DiagnosticInfo { get; set; }
    }
    #endregion

    #region Progress
    public class ProgressInfo
    {
        public ProgressInfo(short percentComplete)
        {
            PercentComplete = percentComplete;
        }

        public ProgressInfo(short percentComplete, Guid transactionId)
        {
            PercentComplete = percentComplete;
            TransactionId = transactionId;
        }

        public short PercentComplete { get; set; }
        public Guid TransactionId { get; set; }
        public string Message { get; set; }
    }

    public class AbortMessage
    {
        public AbortMessage(string details)
        {
            Details = details;
        }

        public string Details { get; set; }
    }
    #endregion
}

namespace uDTM.Common.DtmCommunication
{
    using uDTM.Common.DataContracts;

    /// <summary>
    /// The online channel of the DTM the device model sends transactions through.
    /// </summary>
    public interface IOnlineCommunication
    {
        IAsyncResult BeginTransaction(TransactionRequest request, AsyncCallback callback, object asyncState);
        TransactionResponse EndTransaction(IAsyncResult asyncResult);
        void CancelTransaction(IAsyncResult asyncResult);
    }

    /// <summary>
    /// The offline data set of the DTM, by parameter name.
    /// </summary>
    public interface IOfflineCommunication
    {
        IAsyncResult BeginRead(ReadSpecifier readSpecifier, AsyncCallback callback, object asyncState);
        ReadResult EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(WriteSpecifier writeSpecifier, AsyncCallback callback, object asyncState);
        WriteResult EndWrite(IAsyncResult asyncResult);
    }
}
