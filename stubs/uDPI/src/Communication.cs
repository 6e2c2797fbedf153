// Stand-in for the device package runtime (uDPI): communication requests/responses and the channel interfaces a device talks through.
using System;
using uDPI.DataTypes;

namespace uDPI.DataTypes.Communication
{
    public class ConnectRequest
    {
    }

    public class ConnectResponse
    {
    }

    public class DisconnectRequest
    {
    }

    public class DisconnectResponse
    {
    }

    /// <summary>
    /// A request the device sends through its online channel.
    /// </summary>
    public abstract class TransactionRequest
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// The answer to a TransactionRequest (same Id).
    /// </summary>
    public abstract class TransactionResponse
    {
        public string Id { get; set; }
    }
}

namespace uDPI.DataTypes.Communication.ISA100
{
    /// <summary>
    /// Status of an ISA100 service response; 0 in both codes is success.
    /// </summary>
    public class ISA100Status
    {
        public uint ServiceFeedbackCode { get; set; }
        public uint StatusCode { get; set; }
        public uint AdditionalCode { get; set; }
        public string AdditionalDescription { get; set; }
        public string ServiceFeebackDescription { get; set; }
        public string StatusDescription { get; set; }
    }

    /// <summary>
    /// An ISA100 read or write of one attribute of one object.
    /// </summary>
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
        /// <summary>The attribute's bytes (big-endian values).</summary>
        public byte[] CommunicationData { get; set; }
    }

    public abstract class ISA100TransactionResponse : TransactionResponse
    {
        /// <summary>The attribute's bytes for a read; empty for a write.</summary>
        public byte[] CommunicationData { get; set; }
        public ISA100Status Status { get; set; }
        public CommunicationError ErrorInformation { get; set; }
    }

    public class ISA100ReadResponse : ISA100TransactionResponse
    {
    }

    public class ISA100WriteResponse : ISA100TransactionResponse
    {
    }
}

namespace uDPI.Communication
{
    using uDPI.DataTypes.Communication;

    /// <summary>
    /// A channel a device enables and disables.
    /// </summary>
    public interface ICommunicationChannel : IDisposable
    {
        IAsyncResult BeginEnableCommunication(ConnectRequest connectRequest, AsyncCallback asyncCallback, object asyncState);
        ConnectResponse EndEnableCommunication(IAsyncResult asyncResult);
        IAsyncResult BeginDisableCommunication(DisconnectRequest disconnectRequest, AsyncCallback asyncCallback, object asyncState);
        DisconnectResponse EndDisableCommunication(IAsyncResult asyncResult);
    }

    /// <summary>
    /// The channel to the connected device: protocol transactions.
    /// </summary>
    public interface IOnlineCommunicationChannel : ICommunicationChannel
    {
        IAsyncResult BeginTransaction(TransactionRequest transactionRequest, AsyncCallback asyncCallback, object asyncState);
        TransactionResponse EndTransaction(IAsyncResult asyncResult);
        void CancelTransaction(IAsyncResult asyncResult);
    }

    /// <summary>
    /// The channel to the stored data set: reads and writes by name.
    /// </summary>
    public interface IOfflineCommunicationChannel : ICommunicationChannel
    {
        IAsyncResult BeginRead(ReadSpecifier readRequest, AsyncCallback asyncCallback, object asyncState);
        ReadResult EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(WriteSpecifier writeRequest, AsyncCallback asyncCallback, object asyncState);
        WriteResult EndWrite(IAsyncResult asyncResult);
    }
}
