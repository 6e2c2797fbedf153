// Stand-in for the device package runtime (uDPI): read/write specifiers and results, status codes, progress.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using uDPI.DataTypes.DataValues;

namespace uDPI.DataTypes
{
    /// <summary>
    /// Result status of a read, write or command unpack; every member from Bad on is bad.
    /// </summary>
    public enum StatusCode : uint
    {
        Good = 0,
        Bad = 0x80000000,
        BadAttributeIdInvalid = 0x80350000,
        BadTypeMismatch = 0x80740000,
        BadConfigurationError = 0x80890000
    }

    /// <summary>
    /// A text with its locale.
    /// </summary>
    public class LocalizedText
    {
        public LocalizedText()
        {
        }

        public LocalizedText(string locale, string text)
        {
            Locale = locale;
            Text = text;
        }

        public string Locale { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Error text of a bad result.
    /// </summary>
    public class DiagnosticInformation
    {
        public DiagnosticInformation()
        {
        }

        public DiagnosticInformation(LocalizedText errorText)
        {
            ErrorText = errorText;
        }

        public LocalizedText ErrorText { get; set; }
        /// <summary>Symbolic id of the error, when the source gives one.</summary>
        public string SymbolicId { get; set; }
    }

    /// <summary>
    /// Error part of a transaction response.
    /// </summary>
    public class CommunicationError
    {
        public string Error { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescriptor { get; set; }
    }

    /// <summary>
    /// The list type of the device API (serializable).
    /// </summary>
    public class DpiList<T> : List<T>
    {
        public DpiList()
        {
        }

        public DpiList(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Names a parameter to read.
    /// </summary>
    public class ReadSpecifier
    {
        public ReadSpecifier()
        {
        }

        public ReadSpecifier(string name)
        {
            Name = name;
        }

        public ReadSpecifier(string name, string path)
        {
            Name = name;
            Path = path;
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Path { get; set; }
    }

    /// <summary>
    /// Names a parameter and the value to write.
    /// </summary>
    public class WriteSpecifier
    {
        public WriteSpecifier()
        {
        }

        public WriteSpecifier(string name, DataValue value)
        {
            Name = name;
            Value = value;
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Path { get; set; }
        public DataValue Value { get; set; }
    }

    /// <summary>
    /// Value and status of one read parameter.
    /// </summary>
    public class ReadResult
    {
        public ReadResult()
        {
        }

        public ReadResult(string name, DataValue value, StatusCode statusCode, DiagnosticInformation diagnosticInfo)
        {
            Name = name;
            Value = value;
            StatusCode = statusCode;
            DiagnosticInfo = diagnosticInfo;
            SourceTimestamp = ServerTimestamp = DateTime.Now;
        }

        [XmlAttribute]
        public string Name { get; set; }
        public DataValue Value { get; set; }
        public StatusCode StatusCode { get; set; }
        public DiagnosticInformation DiagnosticInfo { get; set; }
        public DateTime ServerTimestamp { get; set; }
        public DateTime SourceTimestamp { get; set; }

        /// <summary>
        /// The plain value, or null when there is none.
        /// </summary>
        public object GetValue()
        {
            return Value == null ? null : Value.Value;
        }

        public bool IsStatusBad()
        {
            return StatusCode != StatusCode.Good;
        }
    }

    /// <summary>
    /// Status of one written parameter.
    /// </summary>
    public class WriteResult
    {
        public WriteResult()
        {
        }

        public WriteResult(string name, StatusCode statusCode, DiagnosticInformation diagnosticInfo)
        {
            Name = name;
            StatusCode = statusCode;
            DiagnosticInfo = diagnosticInfo;
        }

        [XmlAttribute]
        public string Name { get; set; }
        public StatusCode StatusCode { get; set; }
        public DiagnosticInformation DiagnosticInfo { get; set; }

        public bool IsStatusBad()
        {
            return StatusCode != StatusCode.Good;
        }
    }

    /// <summary>
    /// Progress of an upload or download.
    /// </summary>
    public class ProgressInfo
    {
        public ProgressInfo(short percentComplete, Guid transactionId)
        {
            PercentComplete = percentComplete;
            TransactionId = transactionId;
        }

        public short PercentComplete { get; set; }
        public Guid TransactionId { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Why an upload or download was aborted.
    /// </summary>
    public class AbortMessage
    {
        public AbortMessage(string details)
        {
            Details = details;
        }

        public string Details { get; set; }
    }

    /// <summary>
    /// One parameter of a device command: where it sits in the attribute's bytes and its value.
    /// </summary>
    public abstract class Parameter
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        /// <summary>Byte offset in the attribute data.</summary>
        public int Position { get; set; }
        /// <summary>Byte length in the attribute data.</summary>
        public int Length { get; set; }
        /// <summary>Parameter whose value holds this bit flag, empty for plain parameters.</summary>
        public string ProcessItemName { get; set; }
        /// <summary>Bit of the process item value (0 = least significant).</summary>
        public int Bit { get; set; }
        public object Value { get; set; }

        /// <summary>Sets Value from the parameter's bytes.</summary>
        public abstract void Unpack(byte[] data);

        /// <summary>The bytes of Value.</summary>
        public abstract byte[] Pack();
    }
}
