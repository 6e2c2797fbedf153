// Stand-in for the device package runtime (uDPI), UI part: the frame services a client device
// uses (IFrameUi) and the audit trail notifications handed to it. WPF-free.
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Delegates;

namespace uDPI.Interfaces
{
    /// <summary>
    /// Frame services of the DTM UI: dialogs, popups and methods, and
    /// reads and writes routed to the DTM business object.
    /// </summary>
    public interface IFrameUi
    {
        event ShowPopupDelegate ShowPopup;
        event ShowMethodDelegate ShowMethod;

        MessageBoxResult ShowMessageBox(string messageBoxText);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType, MessageBoxResult defaultResult);
        void LaunchPopup(string popupName);
        void LaunchMethod(string methodName);
        void Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, out DpiList<ReadResult> readResults);
        void Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, out DpiList<WriteResult> resultCollection);
        bool IsObserver();
    }

    /// <summary>A name and value of a parameter in an audit trail notification.</summary>
    public class AuditTrailValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Base of the audit trail notifications.</summary>
    public abstract class AuditTrailNotification
    {
    }

    /// <summary>A parameter changed from BeforeChange to AfterChange.</summary>
    public class ParameterChangeNotification : AuditTrailNotification
    {
        public AuditTrailValue BeforeChange { get; set; }
        public AuditTrailValue AfterChange { get; set; }
    }

    /// <summary>Base of the function notifications.</summary>
    public abstract class FunctionNotication : AuditTrailNotification
    {
        public string Name { get; set; }
        public string Descriptor { get; set; }
    }

    /// <summary>A function started.</summary>
    public class FunctionStartNotification : FunctionNotication
    {
    }

    /// <summary>A function ended with a result.</summary>
    public class FunctionEndNotification : FunctionNotication
    {
        public string ExecutionResult { get; set; }
        public string FailureInfo { get; set; }
    }
}
