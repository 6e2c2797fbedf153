// Stand-in for the DTM base library (uDTM.DataTypes): FDT user message and audit trail documents,
// device status and online compare results.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using uDPI.Common;

namespace uDTM.DataTypes
{
    #region User message
    public enum ResultStatus
    {
        [XmlEnum("succeeded")] Succeeded
    }

    /// <summary>
    /// The answer of a user dialog. Its values are those of MessageBoxResult, so the two convert
    /// into each other.
    /// </summary>
    public struct ResultMessage
    {
        private MessageBoxResult _Value;

        public ResultMessage(MessageBoxResult value)
        {
            _Value = value;
        }

        public static readonly ResultMessage Neutral = new ResultMessage(MessageBoxResult.Neutral);

        public static implicit operator ResultMessage(MessageBoxResult value) { return new ResultMessage(value); }
        public static implicit operator MessageBoxResult(ResultMessage value) { return value._Value; }

        public override string ToString() { return _Value.ToString(); }
    }

    public class TextLine
    {
        [XmlAttribute("string")] public string String { get; set; }
    }

    /// <summary>
    /// A message for the frame's user dialog.
    /// </summary>
    [XmlRoot("FDTUserMessage")]
    public class FDTUserMessage : FdtXmlType
    {
        [XmlAttribute("title")] public string Title { get; set; }
        [XmlAttribute("messageType")] public MessageType MessageType { get; set; }
        [XmlAttribute("messageButtons")] public MessageButtons MessageButtons { get; set; }
        [XmlAttribute("messageDefault")] public MessageBoxResult MessageDefault { get; set; }
        [XmlAttribute("resultStatus")] public ResultStatus ResultStatus { get; set; }
        [XmlElement("TextLine")] public List<TextLine> TextLine { get; set; } = new List<TextLine>();

        [XmlIgnore]
        public ResultMessage ResultMessage { get; set; }

        [XmlAttribute("resultMessage")]
        public MessageBoxResult ResultMessageValue
        {
            get { return ResultMessage; }
            set { ResultMessage = value; }
        }
    }

    [XmlRoot("FDT")]
    public class FDTUserMessageRoot : FdtXmlType
    {
        public FDTUserMessage FDTUserMessage { get; set; }
    }
    #endregion

    #region Audit trail
    [XmlRoot("FDT")]
    public class FdtAuditTrail : FdtXmlType
    {
        public AuditTrailEvent AuditTrailEvent { get; set; }
    }

    public class AuditTrailEvent
    {
        [XmlAttribute("descriptor")] public string Descriptor { get; set; }
        public AuditTrailVariableEvent AuditTrailVariableEvent { get; set; }
        public AuditTrailFunctionEvent AuditTrailFunctionEvent { get; set; }
    }

    public class AuditTrailVariableEvent
    {
        [XmlAttribute("name")] public string Name { get; set; }
        public ChangedFrom ChangedFrom { get; set; }
        public ChangedTo ChangedTo { get; set; }
    }

    public class ChangedFrom
    {
        public AuditTrailVariable AuditTrailVariable { get; set; }
    }

    public class ChangedTo
    {
        public AuditTrailVariable AuditTrailVariable { get; set; }
    }

    public class AuditTrailVariable
    {
        [XmlAttribute("display")] public string Display { get; set; }
    }

    public class AuditTrailFunctionEvent
    {
        [XmlAttribute("display")] public string Display { get; set; }
    }
    #endregion

    #region Device status and compare
    /// <summary>
    /// The texts of the device status (the state names of the DeviceFaultStatus expression).
    /// </summary>
    public static class DeviceStatusType
    {
        public const string Good = "GoodState";
        public const string Failed = "FailedState";
        public const string Maintanance = "MaintananceRequiredState";
        public const string OutOfSpecification = "OutofSpecificationState";
        public const string FunctionCheck = "FunctionCheckState";
        public const string Advisory = "AdvisoryState";
    }

    /// <summary>
    /// The device status: the state text and its FDT diagnosis value.
    /// </summary>
    [XmlRoot("DeviceStatus")]
    public class DeviceStatusConfiguration : FdtXmlType
    {
        [XmlAttribute("status")] public string Status { get; set; }
        public Variant Variant { get; set; }
    }

    /// <summary>
    /// Result of comparing the data set with the device: the differing parameters.
    /// </summary>
    [XmlRoot("OnlineCompare")]
    public class OnlineCompareResult : FdtXmlType
    {
        [XmlElement("OnlineCompareItem")] public List<OnlineCompareItem> OnlineCompareItem { get; set; } = new List<OnlineCompareItem>();
    }

    public class OnlineCompareItem
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("offlineValue")] public string OfflineValue { get; set; }
        [XmlAttribute("onlineValue")] public string OnlineValue { get; set; }
    }
    #endregion
}
