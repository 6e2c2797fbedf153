using System;
using System.Collections.Generic;
using System.Linq;
using uDTM.Core;
using uDTM.DataTypes;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.Delegates;
using uDPI.Interfaces;
using uDTMBase.Common;
using uDTM.Common;
using uDPI.Util;

namespace SDWL1DeviceDTM.UI
{
    /// <summary>
    /// Class to handle generic frameUi functions
    /// </summary>
    public class SDWL1DeviceDTMFrameUi : IFrameUi, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Instance of DPI UDTM connector
        /// </summary>
        private IUDtmUIConnector _UDtmUIConnector;

        /// <summary>
        /// Logger instance
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// DTM progress handler delegate
        /// </summary>
        private CancelEventHandler _CancelCallback;

        /// <summary>
        /// ProgressId of the DTM
        /// </summary>
        private Guid _ProgressId;

        /// <summary>
        /// Peogress message
        /// </summary>
        private string _ProgressMessage;

        /// <summary>
        /// DTM information
        /// </summary>
        private DtmInfo _DtmInfo;

        #endregion

        #region Public delegates

        /// <summary>
        /// Event is used to show the DTM overlay.
        /// </summary>
        public event ShowPopupDelegate ShowPopup
        {
            add
            {
                _ShowPopup += value;
            }
            remove
            {
                _ShowPopup -= value;
            }
        }

        /// <summary>
        /// Event is used to show the DTM method overlay.
        /// </summary>
        public event ShowMethodDelegate ShowMethod
        {
            add
            {
                _ShowMethod += value;
            }
            remove
            {
                _ShowMethod -= value;
            }
        }

        #endregion

        #region Protected delegates

        /// <summary>
        /// Event is used to show the DTM overlay.
        /// </summary>
        protected ShowPopupDelegate _ShowPopup;

        /// <summary>
        /// Event is used to show the DTM method overlay.
        /// </summary>
        protected ShowMethodDelegate _ShowMethod;

        #endregion
 
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SDWL1DeviceDTMFrameUi"/> class.
        /// </summary>
        /// <param name="uDtmUIConnector">The Instance of UDtmUICOnnector</param>
        /// <param name="logger">Instance of <see cref="uDPI.Log"/></param>
        public SDWL1DeviceDTMFrameUi(IUDtmUIConnector uDtmUIConnector, ILogger logger)
        {
            // The connector may be null; every later call that uses it without a check will then
            // throw, so callers must pass a live connector if they show messages, progress, popups
            // or methods.
            this._UDtmUIConnector = uDtmUIConnector;
            this._Log = logger;
            // Without a connector no DtmInfo is read, so _DtmInfo stays null and IsObserver will
            // throw.
            if (_UDtmUIConnector != null)
            {
                // DtmInfo is read once here and cached for IsObserver; LaunchPopup and
                // LaunchMethod read it again each time so they see the current state.
                string dtmInfoXml = _UDtmUIConnector.GetDtmInfo();

                if (dtmInfoXml == null)
                {
                    _Log.Error("SDWL1DeviceDTMFrameUi:DtmInfo is null", LogType.FileOnly);
                    return;
                }

                // A failed deserialize leaves _DtmInfo null; the constructor still completes and
                // the instance stays usable for everything except IsObserver.
                _DtmInfo = Serializer<DtmInfo>.Deserialize(dtmInfoXml);

                if (_DtmInfo == null)
                {
                    _Log.Error("SDWL1DeviceDTMFrameUi:DtmInfo is null.Failed to get DTM State", LogType.FileOnly);
                    return;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Informs the application that trail event data is available.
        /// </summary>
        /// <param name="auditTrailNotifications">A list of pending AuditTrailNotification objects.</param>
        /// <param name="additionalDescription">The provided additional description.</param>
        /// <param name="isOnlineNotification">The is->A notification is an online notification.</param>
        public void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> auditTrailNotifications, string additionalDescription, bool isOnlineNotification)
        {
            // The frame takes one AuditTrailEvent a document, so each notification is logged in
            // an event of its own.
            FdtAuditTrail fdtAuditTrailEvent = new FdtAuditTrail();
            // Null entries are skipped, and so is a parameter change without BeforeChange or
            // AfterChange; the other notifications of the call are still logged.
            foreach (AuditTrailNotification auditNotification in auditTrailNotifications)
            {
                if (auditNotification != null)
                {
                    AuditTrailEvent auditTrailEvent = new AuditTrailEvent();
                    auditTrailEvent.Descriptor = additionalDescription;
                    AuditTrailVariableEvent variableEvent = null;
                    AuditTrailFunctionEvent functionEvent = null;

                    if (auditNotification is ParameterChangeNotification)
                    {
                        variableEvent = new AuditTrailVariableEvent();

                        ParameterChangeNotification parameterChange = auditNotification as ParameterChangeNotification;

                        // The type test above makes this cast succeed, so this branch never runs.
                        if (parameterChange == null)
                        {
                            return;
                        }

                        if (parameterChange.BeforeChange == null)
                        {
                            continue;
                        }

                        variableEvent.Name = parameterChange.BeforeChange.Name;
                        variableEvent.ChangedFrom = new ChangedFrom();
                        variableEvent.ChangedFrom.AuditTrailVariable = new AuditTrailVariable();
                        variableEvent.ChangedFrom.AuditTrailVariable.Display = string.Format("Name: {0} & Value: {1}", parameterChange.BeforeChange.Name, parameterChange.BeforeChange.Value);

                        variableEvent.ChangedTo = new ChangedTo();
                        variableEvent.ChangedTo.AuditTrailVariable = new AuditTrailVariable();
                        // ChangedTo is attached before this check, but skipping here drops the
                        // event entirely.
                        if (parameterChange.AfterChange == null)
                        {
                            continue;
                        }

                        variableEvent.ChangedTo.AuditTrailVariable.Display = string.Format("Name: {0} & Value: {1}", parameterChange.AfterChange.Name, parameterChange.AfterChange.Value);

                        auditTrailEvent.AuditTrailVariableEvent = variableEvent;
                    }
                    else if (auditNotification is FunctionNotication)
                    {
                        functionEvent = new AuditTrailFunctionEvent();

                        // A function notification that is neither a start nor an end still sets an
                        // empty function event with no Display text.
                        if (auditNotification is FunctionStartNotification)
                        {
                            FunctionStartNotification functionStart = auditNotification as FunctionStartNotification;

                            if (functionStart == null)
                            {
                                return;
                            }

                            functionEvent.Display = string.Format("Function Name: {0} & Descriptor: {1}", functionStart.Name, functionStart.Descriptor);
                        }
                        else if (auditNotification is FunctionEndNotification)
                        {
                            FunctionEndNotification functionEnd = auditNotification as FunctionEndNotification;

                            if (functionEnd == null)
                            {
                                return;
                            }

                            functionEvent.Display = string.Format("Function Name: {0} & Descriptor: {1} & Result {2} & FailureInfo {3}", functionEnd.Name, functionEnd.Descriptor, functionEnd.ExecutionResult, functionEnd.FailureInfo);
                        }

                        auditTrailEvent.AuditTrailFunctionEvent = functionEvent;
                    }

                    fdtAuditTrailEvent.AuditTrailEvent = auditTrailEvent;

                    var fdtAuditTrailEventString = fdtAuditTrailEvent.ToString();
                    if (string.IsNullOrEmpty(fdtAuditTrailEventString))
                    {
                        _Log.Error("SDWL1DeviceDTMFrameUi::NotifyAuditTrailEvents:Unable to invoke audit trail event, failed to serialize the fdtAuditTrailEvent", LogType.FileOnly);
                        continue;
                    }

                    // Only this method and Read and Write check the connector; the message box, progress
                    // and launch methods call it unchecked.
                    if (_UDtmUIConnector != null)
                    {
                        _UDtmUIConnector.LogAuditTrailEvent(fdtAuditTrailEventString);
                    }
                }
            }
        }

        /// <summary>
        /// Show a notification for a user with a message. The notification is dismissed
        /// automatically or through the user if he prefers.
        /// </summary>
        /// <param name="messageBoxText">notification message text</param>
        /// <returns>notification result.</returns>
        public MessageBoxResult ShowMessageBox(string messageBoxText)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.TextLine.Add(new TextLine() { String = messageBoxText });

            fdtUserMessage.MessageButtons = MessageButtons.None;
            fdtUserMessage.MessageType = MessageType.Information;
            fdtUserMessage.ResultStatus = ResultStatus.Succeeded;

            string fdtUserMessageXML = Serializer<FDTUserMessage>.Serialize(fdtUserMessage);

            if (string.IsNullOrEmpty(fdtUserMessageXML))
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::ShowMessageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.FileOnly);
                return MessageBoxResult.Neutral;
            }

            // Enum.Parse throws on a null, empty or unknown reply rather than returning null, so
            // the null check below never applies; the two-argument overload guards the empty case
            // first.
            string output = _UDtmUIConnector.ShowUserDialog(fdtUserMessageXML);
            // The reply is parsed here as a plain enum name, while the overload taking buttons
            // deserializes an FDTUserMessageRoot; the host's reply format decides which of the two
            // works.
            object result = Enum.Parse(typeof(MessageBoxResult), output);

            if (result == null)
            {
                result = MessageBoxResult.Neutral;
            }

            return (MessageBoxResult)result;
        }

        /// <summary>
        /// Show a notification for a user with a message and a title. The notification is dismissed
        /// automatically or through the user if he prefers.
        /// </summary>
        /// <param name="messageBoxText">The message text.</param>
        /// <param name="caption">The title of the notification</param>
        /// <returns>notification result.</returns>
        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.Title = caption;
            fdtUserMessage.TextLine.Add(new TextLine() { String = messageBoxText });

            fdtUserMessage.MessageButtons = MessageButtons.None;
            fdtUserMessage.MessageType = MessageType.Information;
            fdtUserMessage.ResultStatus = ResultStatus.Succeeded;

            string fdtUserMessageXML = Serializer<FDTUserMessage>.Serialize(fdtUserMessage);
            if (string.IsNullOrEmpty(fdtUserMessageXML))
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::ShowMessageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.FileOnly);
                return MessageBoxResult.Neutral;
            }

            string output = _UDtmUIConnector.ShowUserDialog(fdtUserMessageXML);

            // An empty reply from the host maps to Neutral instead of reaching Enum.Parse.
            if (string.IsNullOrEmpty(output))
            {
                return MessageBoxResult.Neutral;
            }

            object result = Enum.Parse(typeof(MessageBoxResult), output);

            if (result == null)
            {
                result = MessageBoxResult.Neutral;
            }

            return (MessageBoxResult)result;
        }

        /// <summary>
        /// Show a notification for a user with a message and a title. The notification is dismissed
        /// automatically or through the user if he prefers.
        /// </summary>
        /// <param name="messageBoxText">The message text.</param>
        /// <param name="caption">The title of the notification</param>
        /// <param name="button">The button flags specifies which buttons to be added on notification</param>
        /// <returns>The notification result.</returns>
        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.Title = caption;

            fdtUserMessage.TextLine.Add(new TextLine() { String = messageBoxText });
            fdtUserMessage.MessageButtons = button;
            fdtUserMessage.MessageType = MessageType.Information;
            fdtUserMessage.ResultStatus = ResultStatus.Succeeded;

            string fdtUserMessageXml = Serializer<FDTUserMessage>.Serialize(fdtUserMessage);

            if (string.IsNullOrEmpty(fdtUserMessageXml))
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::ShowMessageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.FileOnly);
                return MessageBoxResult.Neutral;
            }

            string output = _UDtmUIConnector.ShowUserDialog(fdtUserMessageXml);
            ResultMessage messageResult = ResultMessage.Neutral;

            // A reply that does not deserialize, or has no inner message, falls back to Neutral.
            FDTUserMessageRoot fdtUserMessageRoot = Serializer<FDTUserMessageRoot>.Deserialize(output);

            if (fdtUserMessageRoot != null && fdtUserMessageRoot.FDTUserMessage != null)
            {
                messageResult = fdtUserMessageRoot.FDTUserMessage.ResultMessage;
            }

            // This cast keeps the underlying numeric value, so it is correct only while
            // ResultMessage and MessageBoxResult keep matching values.
            return (MessageBoxResult)messageResult;
        }

        /// <summary>
        /// Show a notification for a user with a message and a title. The notification is dismissed
        /// automatically or through the user if he prefers.
        /// </summary>
        /// <param name="messageBoxText">The message text.</param>
        /// <param name="caption">The title of the notification</param>
        /// <param name="button">The button flags specifies which buttons to be added on notification</param>
        /// <param name="messageType">type of the notification</param>
        /// <returns>The notification result.</returns>
        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.Title = caption;

            fdtUserMessage.TextLine.Add(new TextLine() { String = messageBoxText });
            fdtUserMessage.MessageButtons = button;
            fdtUserMessage.MessageType = messageType;
            fdtUserMessage.ResultStatus = ResultStatus.Succeeded;

            string fdtUserMessageXml = Serializer<FDTUserMessage>.Serialize(fdtUserMessage);

            if (string.IsNullOrEmpty(fdtUserMessageXml))
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::ShowMessageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.FileOnly);
                return MessageBoxResult.Neutral;
            }

            string output = _UDtmUIConnector.ShowUserDialog(fdtUserMessageXml);
            object result = Enum.Parse(typeof(MessageBoxResult), output);

            if (result == null)
            {
                result = MessageBoxResult.Neutral;
            }

            return (MessageBoxResult)result;
        }

        /// <summary>
        /// Show a notification for a user with a message and a title. The notification is dismissed
        /// automatically or through the user if he prefers.
        /// </summary>
        /// <param name="messageBoxText">The message text.</param>
        /// <param name="caption">The title of the notification</param>
        /// <param name="button">The button flags specifies which buttons to be added on notification</param>
        /// <param name="messageType">type of the notification</param>
        /// <param name="defaultResult">type of the notification message result</param>
        /// <returns> The notification result. </returns>
        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType, MessageBoxResult defaultResult)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage()
            {
                Title = caption,
                TextLine = new List<TextLine>()
                {
                    new TextLine()
                    {
                        String = messageBoxText
                    }
                },
                MessageButtons = button,
                MessageType = messageType,
                MessageDefault = defaultResult,
                ResultMessage = defaultResult,

                ResultStatus = ResultStatus.Succeeded
            };

            string fdtUserMessageXml = Serializer<FDTUserMessage>.Serialize(fdtUserMessage, null, null);

            if (string.IsNullOrEmpty(fdtUserMessageXml))
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::ShowMessageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.FileOnly);
                // On serialization failure the caller's default is returned, unlike the other
                // overloads, which return Neutral.
                return defaultResult;
            }

            string output = _UDtmUIConnector.ShowUserDialog(fdtUserMessageXml);
            object result = Enum.Parse(typeof(MessageBoxResult), output);

            if (result == null)
            {
                result = MessageBoxResult.Neutral;
            }

            return (MessageBoxResult)result;
        }

        /// <summary>
        /// Starts a progress display.
        /// </summary>
        ///
        /// <remarks> frame starts display of a progress window.</remarks>
        ///
        /// <param name="message"> Current progress message</param>
        /// <param name="cancelCallback"> Response of DTM in case of cancel</param>
        /// <returns> ProgressInfo.id property to finally stop the progress window.</returns>
        public Guid ShowProgress(string message, CancelEventHandler cancelCallback)
        {
            // Only one progress is tracked at a time; a new call replaces the callback, message
            // and id, and updates for the old id are then rejected.
            _CancelCallback = cancelCallback;
            _ProgressMessage = message;

            // The bar starts at zero percent with the given message.
            this._UDtmUIConnector.DisplayProgressBar(0, message, true);
            // The id is assigned here and returned; UpdateProgress and EndShowProgress accept only
            // this value.
            return _ProgressId= Guid.NewGuid();
        }

        /// <summary>
        /// Updates the progress.
        /// </summary>
        ///
        /// <remarks> Frame informs the progress percentage and let the DTM return a text for display if needed .</remarks>
        ///
        /// <param name="progressInfo">
        /// ProgressInfo.PercentComplete to notify the current process percentage.
        /// ProgressInfo.Message to inform the new status text.
        /// ProgressInfo.TransactionId is the id of the progress window (optional again if
        /// only one single progress is used at the same time by a FDT application).</param>
        ///
        public void UpdateProgress(ProgressInfo progressInfo)
        {
            if (progressInfo == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::UpdateProgress:Failed to update progress, invalid input arguments", LogType.FileOnly);
                return;
            }

            if (_ProgressId != progressInfo.TransactionId)
            {
                this._Log.Error("SDWL1DeviceDTMFrameUi::UpdateProgress:Failed to update progress, TransactionId is mismatched", LogType.FileOnly);
                return;
            }

            // PercentComplete is cast to short with no range check, so any range rule is left to
            // the caller and the host.
            this._UDtmUIConnector.DisplayProgressBar((short)progressInfo.PercentComplete, progressInfo.Message, true);
        }

        /// <summary>
        /// Ends the show progress.
        /// </summary>
        ///
        /// <remarks> Stops the progress window.</remarks>
        ///
        /// <param name="progressInfo">
        /// ProgressInfo.Id is the handle of progress window.
        /// ProgressInfo.ResultCode specifies wether the progress has been finished,
        /// has been canceled or an error occurs in the DTM.</param>
        ///
        public void EndShowProgress(ProgressInfo progressInfo)
        {
            if (progressInfo == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::EndShowProgress:Failed to endShow progress, invalid input arguments", LogType.FileOnly);
                return;
            }

            // A mismatched id is logged and ignored, so a stale end leaves the current progress
            // running.
            if (_ProgressId != progressInfo.TransactionId)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::EndShowProgress:Failed to update progress, TransactionId is mismatched", LogType.FileOnly);
                return;
            }

            // Ending redraws the bar with the final percent and message, the same call
            // UpdateProgress makes; _ProgressId is not cleared, so later updates with the same id
            // are still accepted.
            _UDtmUIConnector.DisplayProgressBar((short)progressInfo.PercentComplete, progressInfo.Message, true);
        }

        /// <summary>
        /// Shows the overlay.
        /// </summary>
        ///
        /// <remarks> Shows an overlay menu.
        /// </remarks>
        ///
        /// <param name="popupName"> Name of the overlay to show .</param>
        public void LaunchPopup(string popupName)
        {
            // A popup can only be shown once a subscriber is attached through the ShowPopup event.
            if (this._ShowPopup == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::LaunchPopup: Failed to load ShowOverlay event.", LogType.FileOnly);
                return;
            }

            // The state is fetched fresh instead of using the cached _DtmInfo, so the check
            // reflects the DTM's current connection state.
            string dtmInfoXml = _UDtmUIConnector.GetDtmInfo();

            if (dtmInfoXml == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::LaunchPopup:DtmInfo is null", LogType.FileOnly);
                return;
            }

            DtmInfo dtmInfo = Serializer<DtmInfo>.Deserialize(dtmInfoXml);

            if (dtmInfo == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::LaunchPopup:DtmInfo is null.Failed to get DTM State", LogType.FileOnly);
                return;
            }

            // Popups open in both the online and the offline connected state; in any other state
            // the request is only logged.
            if (dtmInfo.StateMachine == DTMState.OnlineConnected || dtmInfo.StateMachine == DTMState.OfflineConnected)
            {
                _ShowPopup(popupName);
            }
            else
            {
                _Log.Info(string.Format("SDWL1DeviceDTMFrameUi::LaunchPopup:current dtm state is {0}", dtmInfo.StateMachine), LogType.FileOnly);
            }
        }

        /// <summary>
        /// Shows the method overlay.
        /// </summary>
        ///
        /// <remarks> Shows an method overlay menu.
        /// </remarks>
        ///
        /// <param name="methodName"> Name of the overlay to show .</param>
        public void LaunchMethod(string methodName)
        {
            if (this._ShowMethod == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::LaunchMethod: methodOverlay is null.failed to Launch method overlay.", LogType.FileOnly);
                return;
            }

            string dtmInfoXml = _UDtmUIConnector.GetDtmInfo();

            if (dtmInfoXml == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::LaunchMethod:DtmInfo is null", LogType.FileOnly);
                return;
            }

            DtmInfo dtmInfo = Serializer<DtmInfo>.Deserialize(dtmInfoXml);

            if (dtmInfo == null)
            {
                _Log.Error("SDWL1DeviceDTMFrameUi::LaunchMethod:DtmInfo is null.Failed to get DTM State", LogType.FileOnly);
                return;
            }

            // Methods open only in the offline connected state, which is narrower than the rule
            // for popups.
            if (dtmInfo.StateMachine == DTMState.OfflineConnected)
            {
                _ShowMethod(methodName);
            }
            else
            {
                _Log.Info(string.Format("SDWL1DeviceDTMFrameUi::LaunchMethod:current dtm state is {0}", dtmInfo.StateMachine), LogType.FileOnly);
            }
        }

        /// <summary>
        /// Reads the specified collection of items from the DTM.
        /// </summary>
        /// <param name="context"> Operation context in which the items needs to be read.</param>
        /// <param name="itemsToRead">DpiList of read context specified.</param>
        /// <param name="readResults">DpiList of read results.</param>
        ///
        public void Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, out DpiList<ReadResult> readResults)
        {
            // readResults stays null on every failure path, so callers must check for null.
            readResults = null;
            string itemsToReadXML = Serializer<DpiList<ReadSpecifier>>.Serialize(itemsToRead);
            string contextXML = Serializer<OperationContext>.Serialize(context);

            if (string.IsNullOrEmpty(itemsToReadXML) || string.IsNullOrEmpty(contextXML) || _UDtmUIConnector == null)
            {
                if (_Log != null)
                {
                    _Log.Error("SDWL1DeviceDTMFrameUi::Read: Serialization Failed, IUDtmUIConnector or dataList and operationContext pointers are NULL, Returning Bad StatusCode", LogType.FileOnly);
                }

                return;
            }

            string readResultOut = string.Empty;

            // The host fills readResultOut; if it stays empty, deserialization fails and the error
            // branch runs.
            _UDtmUIConnector.Read(contextXML, itemsToReadXML, ref readResultOut);

            object deserializedObject = Serializer<DpiList<ReadResult>>.Deserialize(readResultOut);

            if (deserializedObject is DpiList<ReadResult>)
            {
                readResults = deserializedObject as DpiList<ReadResult>;
            }
            else
            {
                if (_Log != null)
                {
                    _Log.Error("SDWL1DeviceDTMFrameUi::Read: Failed to Deserialize the replyData, Values attribute Contains NULL data", LogType.FileOnly);
                }

                readResults = null;
            }
        }

        /// <summary>
        /// Writes the specified collection of items to the DTM. Used to write multiple arrays
        /// </summary>
        /// <param name="context"> Operation context in which the items needs to be write.</param>
        /// <param name="itemsToWrite">DpiList of write specifier</param>
        /// <param name="resultCollection">DpiList of Write result</param>  
        public void Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, out DpiList<WriteResult> resultCollection)
        {
            // resultCollection stays null on every failure path; the early returns here log
            // nothing, unlike Read.
            resultCollection = null;
            string contextXML = Serializer<OperationContext>.Serialize(context);
            string itemsToWriteXML = Serializer<DpiList<WriteSpecifier>>.Serialize(itemsToWrite);

            if (string.IsNullOrEmpty(contextXML) || string.IsNullOrEmpty(itemsToWriteXML))
            {
                return;
            }

            string resultWriteOut = string.Empty;

            if (_UDtmUIConnector == null)
            {
                return;
            }

            _UDtmUIConnector.Write(contextXML, itemsToWriteXML, ref resultWriteOut);
            object deserializedObject = Serializer<DpiList<WriteResult>>.Deserialize(resultWriteOut);

            if (deserializedObject is DpiList<WriteResult>)
            {
                resultCollection = deserializedObject as DpiList<WriteResult>;
            }
            else
            {
                if (_Log != null)
                {
                    _Log.Error("SDWL1DeviceDTMFrameUi::Write: Failed to Deserialize the writeResults", LogType.FileOnly);
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases all resources used by the <see cref="SDWL1DeviceDTMFrameUi"/> class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="isDisposable"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool isDisposable)
        {
            // The references are only dropped, not disposed, because they are passed in from
            // outside; any later call on this instance then throws on the cleared connector or
            // logger.
            if (isDisposable)
            {
                _UDtmUIConnector = null;
                _Log = null;
                _CancelCallback = null;
                _ShowMethod = null;
                _ShowPopup = null;
            }
        }
        #endregion

        # region CheckObserverMode
        public bool IsObserver()
        {
            // This throws if the constructor could not load DtmInfo, or if UserInfo or
            // FDTUserInformation is missing.
            if (_DtmInfo.UserInfo.FDTUserInformation.UserLevel == UserLevel.Observer)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion CheckObserverMode
    }
}
