/*
 * Carries ISA100 read and write transactions between queued request handlers and an
 * IFdtCommunication object that it fetches from a global interface table. Start fetches that
 * interface and launches a background thread that runs the inherited ProcessTransactionRequest.
 * ExecuteRequest turns the current handler's request into a request document and passes it to the
 * interface through Send. When a reply arrives, HandleTransactionResponse parses it and copies its
 * status into the handler's prepared response. Every path that finishes a handler calls
 * HandleResponse on it, and the reply paths then signal the transaction event. Dispose fails all
 * pending and unfinished handlers with TimedOut and unregisters the interface.
 */
using System;
using System.Threading;
using Jigfdt.Fdt100;
using uDTM.Common;
using uDTM.Common.Core;
using uDTM.Common.DataContracts;
using uDTM.Common.Utilities;
using uDTM.Common.TransactionManager;
using uDTM.DataTypes;
using uDTM.DataTypes.ISA100;
using uDTMBase.Common;
using uDPI.Log;

namespace uDTM.ISA100
{
    /// <summary>
    /// Implements the TransactionManager for the ISA100 Communication Channel
    /// </summary>
    public class ISA100TransactionManager : TransactionManager
    {
        #region | Private Members |
        /// <summary>
        /// Supplies the IFdtCommunication interface by its type GUID in Start, and Dispose
        /// unregisters that same GUID; it is set to null once disposed.
        /// </summary>
        private GlobalInterfaceTableManger _GIT;
        /// <summary>
        /// Stays null until Start succeeds and is set back to null by Dispose; while it is null,
        /// Send logs an error and returns false.
        /// </summary>
        private IFdtCommunication _FdtCommunication;
        #endregion

        /// <summary>
        /// Stores the interface table and replaces the inherited transaction timeout with 180000;
        /// the communication reference and logger go to the base class.
        /// </summary>
        public ISA100TransactionManager( GlobalInterfaceTableManger git, string communicationReference, ILogger log) : base( communicationReference, log )
        {
            _GIT = git;
            // No unit is applied here; the value is only stored in the inherited field.
            _TransactionTimeout = 180000;
        }

        #region | Methods |

        /// <summary>
        /// Starts the Transaction Manager
        /// </summary>
        public override bool Start()
        {
            // The GUID of the IFdtCommunication type is the key used both here and in Dispose.
            Guid GID_IFdtCommunication = typeof(IFdtCommunication).GUID;
            try
            {
                // The as cast gives null instead of throwing if the object does not implement
                // IFdtCommunication. In that case Start still returns true, and each later Send
                // fails with a log entry.
                _FdtCommunication = _GIT.GetInterfaceFromGlobal( GID_IFdtCommunication ) as IFdtCommunication ;
            }
            catch( Exception ex )
            {
                _Log.Exception( "ISA100TransactionManager::Start: Unable to get the IFdtCommunication interface from GIT. {0}", ex );
                // If the table lookup throws, no worker thread is started and the caller gets
                // false.
                return false;
            }
            Thread threadExecuteTransactionRequest = new Thread( ProcessTransactionRequest );
            // As a background thread it does not keep the process alive on exit.
            threadExecuteTransactionRequest.IsBackground = true;
            // A new GUID gives each manager's worker thread a unique name.
            threadExecuteTransactionRequest.Name = Guid.NewGuid().ToString(); 
            threadExecuteTransactionRequest.Start();
            return true;
        }

        /// <summary>
        /// Executes a Transaction request
        /// </summary>
        protected override bool ExecuteRequest()
        {
            // Stays false on every early exit, so the caller sees failure whenever the request was
            // not handed to the communication object.
            bool result = false;
            if( _CurrentRequestHandler == null ) 
            {
                _Log.Error( "ISA100TransactionManager::ExecuteRequest: Current request handler is Null." );
                return result;
            }

            if( _CurrentRequestHandler.TransactionRequest == null )
            {
                _Log.Error("ISA100TransactionManager::ExecuteRequest: Unable to get the transaction request, Failed to execute the transaction");
                // The handler is completed without a response being attached in this method.
                _CurrentRequestHandler.HandleResponse();
                return result;
            }

            TransactionResponse transactionResponse = null;

            // Only an ISA100ReadRequest gets a read response; any other request type is treated as
            // a write.
            if (_CurrentRequestHandler.TransactionRequest is ISA100ReadRequest)
            {
                transactionResponse = new ISA100ReadResponse();
            }
            else
            {
                transactionResponse = new ISA100WriteResponse();
            }
            // Setting the Id, an empty error and the handler's response before the reference check
            // means every later failure path, and the reply handlers, fill in this same object.
            transactionResponse.Id = _CurrentRequestHandler.TransactionRequest.Id;
            transactionResponse.ErrorInformation = new CommunicationError();
            _CurrentRequestHandler.TransactionResponse = transactionResponse;

            if( _CommunicationReference == null ) 
            {
                _Log.Error("ISA100TransactionManager::ExecuteRequest: Failed to execute the transaction, Communication reference is invalid");
                // This error is recorded on the response that was just attached, before the
                // handler is completed.
                _CurrentRequestHandler.TransactionResponse.ErrorInformation.Error = CommunicationErrors.InvalidCommunicationChannelReference;
                _CurrentRequestHandler.TransactionResponse.ErrorInformation.ErrorDescriptor = "Invalid Communication Reference";
                _CurrentRequestHandler.HandleResponse();
                return result;
            }

            ISA100TransactionRequest isa100Request = _CurrentRequestHandler.TransactionRequest as ISA100TransactionRequest;
            string transactionRequestData = GetTransactionRequestXml( isa100Request );
            if( String.IsNullOrEmpty( transactionRequestData ) )
            {
                _Log.Error( String.Format( "ISA100TransactionManager::ExecuteRequest:Failed to execute the command for attribute Id : {0} and object ID : {1}. Unable to get the transaction request xml.", isa100Request.AttributeID, isa100Request.ObjectID ));
                // The handler is completed with the empty CommunicationError created above, so no
                // error code is set on this path.
                _CurrentRequestHandler.HandleResponse();
                return result;
            }
            _Log.Debug(String.Format("ISA100TransactionManager::ExecuteRequest:Request Data for attribute Id : {0} and object ID : {1} and request data {2}", isa100Request.AttributeID, isa100Request.ObjectID, transactionRequestData ));

            // The count goes up before Send, so a rejected send still counts as an executed
            // transaction.
            _CurrentRequestHandler.NumberOfExecutedTransactions++;
            // A true result only means the communication object accepted the request. The handler
            // is then left open until HandleTransactionResponse or Dispose completes it.
            result = Send(isa100Request.Id, transactionRequestData);

            if (result == false)
            {
                _Log.Error(String.Format("ISA100TransactionManager::ExecuteRequest:Communication pointer is rejecting transaction request for attribute Id : {0} and object ID : {1}", isa100Request.AttributeID, isa100Request.ObjectID));
                // A false result from Send covers both a refusal by the interface and a missing
                // interface or exception inside Send; all of them are reported as
                // CommunicationObjectReject.
                _CurrentRequestHandler.TransactionResponse.ErrorInformation.Error = CommunicationErrors.CommunicationObjectReject;
                _CurrentRequestHandler.TransactionResponse.ErrorInformation.ErrorDescriptor = "Transaction failed, Dtm Communication Channel rejected the transaction request.";
                _CurrentRequestHandler.HandleResponse();
            }
            return result;
        }

        /// <summary>
        /// Gets the complete transaction request xml which can be sent to the port
        /// </summary>
        private string GetTransactionRequestXml(ISA100TransactionRequest isaTransactionRequest)
        {
            // Exactly one of ReadRequest or WriteRequest is filled, and GetRequest serializes
            // whichever is set. Both carry this manager's communication reference and the object
            // and attribute IDs.
            ISA100Communication isa100Communication = new ISA100Communication();
            if ( isaTransactionRequest is ISA100ReadRequest )
            {
                ISA100ReadRequest isa100ReadRequest = isaTransactionRequest as ISA100ReadRequest;
                isa100Communication.ReadRequest = new ReadRequest()
                {
                    PortCommunicationReference = _CommunicationReference,
                    AccessSpecificationVar = new AccessSpecificationVar()
                    {
                        ObjectId = isa100ReadRequest.ObjectID,
                        AttributeId = isa100ReadRequest.AttributeID
                    }
                };
            }
            else
            {
                // Reaching this branch assumes the request is an ISA100WriteRequest; its bytes are
                // sent as the hex text produced by HexConverter.
                ISA100WriteRequest isa100WriteRequest = isaTransactionRequest as ISA100WriteRequest;
                string dataString = HexConverter.ConvertToHexString( isa100WriteRequest.CommunicationData );
                isa100Communication.WriteRequest = new WriteRequest()
                {
                    PortCommunicationReference = _CommunicationReference,
                    CommunicationData = new CommunicationData()
                    {
                        ByteArray = dataString
                    },
                    AccessSpecificationVar = new AccessSpecificationVar()
                    {
                        ObjectId = isa100WriteRequest.ObjectID,
                        AttributeId = isa100WriteRequest.AttributeID
                    }
                };
            }
            return isa100Communication.GetRequest();
        }

        /// <summary>
        /// Sends the ISA100 Request to the ISA100 Protocol using FDT interface IFdtCommunication
        /// </summary>
        protected bool Send(string requestID, string xmlRequestData)
        {
            // Any exception is logged and turns into a false result, so callers only need to check
            // the return value.
            bool communicationResult = false;
            try
            {
                if( _FdtCommunication != null )
                {
                    // The request Id goes with the data so the communication object can identify
                    // the transaction.
                    communicationResult = _FdtCommunication.TransactionRequest( requestID, xmlRequestData );
                }
                else
                {
                    _Log.Error(string.Format("ISA100TransactionManager::Send: Unable to get the IFdtCommunication interface from GIT"));
                }
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException comEx)
            {
                // Each of the three catch blocks logs the same message and leaves the result
                // false; they differ only in the exception type caught.
                _Log.Exception("ISA100TransactionManager::Send: Unable to typecast the IFdtCommunication interface from GIT. {0}", comEx);
            }
            catch (System.Reflection.TargetException refEx)
            {
                _Log.Exception("ISA100TransactionManager::Send: Unable to typecast the IFdtCommunication interface from GIT. {0}", refEx);
            }
            catch (Exception ex)
            {
                _Log.Exception("ISA100TransactionManager::Send: Unable to typecast the IFdtCommunication interface from GIT. {0}", ex);
            }
            return communicationResult;
        }

        /// <summary>
        /// Handles the transaction response event args
        /// </summary>
        public override void HandleTransactionResponse(EventArgs responseEventArg)
        {
            if( _CurrentRequestHandler == null ) 
            {
                _Log.Error( "ISA100TransactionManager::HandleTransactionResponse: Failed to handle transaction response.Current request is null" );
                return;
            }
            // The response is the one ExecuteRequest attached to the current handler, so this
            // method depends on ExecuteRequest having run for the same handler first.
            ISA100TransactionResponse isa100Response = _CurrentRequestHandler.TransactionResponse as ISA100TransactionResponse;
            TransactionResponseEventArgs eventArg = responseEventArg as TransactionResponseEventArgs ;
            if( eventArg == null )
            {
                // Arguments of the wrong type clear the status and mark the response as rejected.
                // The handler is completed before the event is signalled, the same order as on the
                // normal path.
                isa100Response.Status = null;
                isa100Response.ErrorInformation = new CommunicationError()
                {
                    Error = CommunicationErrors.CommunicationObjectReject,
                    ErrorDescriptor = "Invalid Transaction Event Arguments"
                };
                _CurrentRequestHandler.HandleResponse();
                SignalTransactionEvent();
                return;
            }
            // ParseResponse returning null is treated the same way as invalid event arguments.
            ISA100Communication parsedResponse = ISA100Communication.ParseResponse( eventArg.Response );
            if( parsedResponse == null ) 
            {
                _Log.Error( String.Format( "ISA100TransactionManager::HandleTransactionResponse: Failed to load Xml response {0}, Failed to parse the response data", eventArg.Response ));
                isa100Response.Status = null;
                isa100Response.ErrorInformation = new CommunicationError()
                {
                    Error = CommunicationErrors.CommunicationObjectReject,
                    ErrorDescriptor = "Invalid Transaction Event Arguments"
                };
                _CurrentRequestHandler.HandleResponse();
                SignalTransactionEvent();
                return;
            }
            // A reply with a ReadResponse is handled as a read; every other reply goes to the
            // write path.
            if( parsedResponse.ReadResponse != null )
            {
                ProcessReadResponseData( parsedResponse );
            }
            else
            {
                ProcessWriteResponseData( parsedResponse );
            }
            // The handler is completed here even when the processing method returned early, in
            // which case the response keeps the empty error and no status.
            _CurrentRequestHandler.HandleResponse();
            base.SignalTransactionEvent();
        }

        private void ProcessReadResponseData(ISA100Communication isa100Response)
        {
            string targetCommunicationReference = isa100Response.ReadResponse.PortCommunicationReference;
            // A null or empty reference in the reply is accepted. Only a non-empty reference that
            // differs from this manager's causes the reply to be ignored.
            if( !String.IsNullOrEmpty( targetCommunicationReference ) && !_CommunicationReference.Equals( targetCommunicationReference ))
            {
                _Log.Error( String.Format( "ISA100TransactionManager::ProcessReadResponseData: Invalid communication Reference received" ));
                return;
            }
            if (isa100Response.ReadResponse.Status == null)
            {
                _Log.Error(String.Format("ISA100TransactionManager::ProcessReadResponseData: Failed to get read response. Read Response status is Null "));
                return;
            }
            ISA100ReadResponse isa100TransactionResponse = _CurrentRequestHandler.TransactionResponse as ISA100ReadResponse;
            // The payload bytes come from the parsed reply's GetTransactionResponse.
            isa100TransactionResponse.CommunicationData = isa100Response.GetTransactionResponse();
            // Every status field of the reply is copied into the ISA100Status of the handler's
            // response.
            isa100TransactionResponse.Status = new ISA100Status()
            {
                ServiceFeedbackCode = isa100Response.ReadResponse.Status.ServiceFeedbackCode,
                StatusCode = isa100Response.ReadResponse.Status.StatusCode,
                AdditionalCode = isa100Response.ReadResponse.Status.AdditionalCode,
                AdditionalDescription = isa100Response.ReadResponse.Status.AdditionalDescription,
                ServiceFeebackDescription = isa100Response.ReadResponse.Status.ServiceFeebackDescription,
                StatusDescription = isa100Response.ReadResponse.Status.StatusDescription
            };
            // This replaces the error object created in ExecuteRequest. ErrorCode is the text form
            // of the status code and the descriptor is its description; the Error field itself is
            // left unset.
            isa100TransactionResponse.ErrorInformation = new CommunicationError()
            {
                ErrorCode = isa100Response.ReadResponse.Status.StatusCode.ToString(),
                ErrorDescriptor = isa100Response.ReadResponse.Status.StatusDescription
            };
        }

        private void ProcessWriteResponseData(ISA100Communication isa100Response)
        {
            string targetCommunicationReference = isa100Response.WriteResponse.PortCommunicationReference;
            // The reference check matches the read path: a blank reference passes, a different
            // non-empty one makes the reply be ignored.
            if( !String.IsNullOrEmpty( targetCommunicationReference ) && !_CommunicationReference.Equals( targetCommunicationReference ))
            {
                _Log.Error( String.Format( "ISA100TransactionManager::ProcessWriteResponseData: Invalid communication Reference received" ));
                return;
            }
            if (isa100Response.WriteResponse.Status == null)
            {
                _Log.Error(String.Format("ISA100TransactionManager::ProcessWriteResponseData: Failed to get write response. Write Response status is Null "));
                return;
            }

            ISA100WriteResponse isa100TransactionResponse = _CurrentRequestHandler.TransactionResponse as ISA100WriteResponse;
            isa100TransactionResponse.Status = new ISA100Status()
            {
                ServiceFeedbackCode = isa100Response.WriteResponse.Status.ServiceFeedbackCode,
                StatusCode = isa100Response.WriteResponse.Status.StatusCode,
                AdditionalCode = isa100Response.WriteResponse.Status.AdditionalCode,
                AdditionalDescription = isa100Response.WriteResponse.Status.AdditionalDescription,
                ServiceFeebackDescription = isa100Response.WriteResponse.Status.ServiceFeebackDescription,
                StatusDescription = isa100Response.WriteResponse.Status.StatusDescription
            };

            ISA100TransactionRequest isaTransactionRequest = _CurrentRequestHandler.TransactionRequest as ISA100TransactionRequest;
            // A nonzero ServiceFeedbackCode is only logged; it does not change the status or error
            // copied into the response.
            if (isa100TransactionResponse.Status.ServiceFeedbackCode != 0U && isaTransactionRequest != null)
            {
                _Log.Error(String.Format("ISA100TransactionManager :: ProcessWriteResponseData : Failed to write parameter of attributeId : {0} & objectId : {1} and its response seviceFeedbackCode : {2} & serviceFeedbackDescription : {3} ", isaTransactionRequest.AttributeID, isaTransactionRequest.ObjectID, isa100TransactionResponse.Status.ServiceFeedbackCode, isa100TransactionResponse.Status.ServiceFeebackDescription));
            }
            // Write replies carry no payload, so the response always gets an empty array rather
            // than data.
            isa100TransactionResponse.CommunicationData = new byte[] { };
            // As on the read path, the error information mirrors the status code and description
            // without setting the Error field.
            isa100TransactionResponse.ErrorInformation = new CommunicationError()
            {
                ErrorCode = isa100Response.WriteResponse.Status.StatusCode.ToString(),
                ErrorDescriptor = isa100Response.WriteResponse.Status.StatusDescription
            };
        }

        protected override void Dispose(bool isDisposable)
        {
            if( isDisposable ) 
            {
                // Every queued handler that never ran is completed with a fresh response whose
                // only content is a TimedOut error; no request Id is copied into it.
                while( _RequestQueue.Count > 0 ) 
                {
                    TransactionHandler invalidRequestHandler = _RequestQueue.Dequeue();
                    if( invalidRequestHandler != null )
                    {
                        invalidRequestHandler.TransactionResponse = new ISA100TransactionResponse() 
                        {
                            ErrorInformation = new CommunicationError()
                            {
                                Error = CommunicationErrors.TimedOut
                            }
                        };
                        invalidRequestHandler.HandleResponse();
                    }
                }
                // The current handler is finished only if its async result is not yet complete, so
                // a handler that was already completed is not completed a second time.
                if ( _CurrentRequestHandler != null  && !_CurrentRequestHandler.AsyncResultRef.IsCompleted ) 
                {
                    _CurrentRequestHandler.TransactionResponse = new ISA100TransactionResponse()
                    {
                        ErrorInformation = new CommunicationError()
                        {
                            Error = CommunicationErrors.TimedOut
                        }
                    };
                    _CurrentRequestHandler.HandleResponse();
                }
                // The transaction event is signalled after the handlers are completed, matching
                // the order used by the reply paths.
                base.SignalTransactionEvent();

                if( _GIT != null )
                {
                    // Unregisters the interface that Start fetched. Setting both fields to null
                    // means any Send after disposal logs an error and returns false instead of
                    // using the released interface.
                    _GIT.UnRegisterInterfaceFromGlobal(typeof(IFdtCommunication).GUID);
                    _GIT = null;
                }
                _FdtCommunication = null;
            }
            // The base Dispose runs whether or not isDisposable is true.
            base.Dispose( isDisposable );
        }
        #endregion 
    }
}
