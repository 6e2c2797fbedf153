using System;
using uDTM.Common.DtmCommunication;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.Device;
using uDPI.Communication;
using uDPI.DataTypes.Communication;
using uDPI.Common;
using uDPI.DataTypes.DataValues;
using uDTM.Common.DataContracts;

namespace SDWL1DeviceDTM.BO.DTMBO
{
    /// <summary>
    /// Online Communication Channel for the channel to retrieve and store data
    /// </summary>
    public class OnlineCommunicationChannel : IOnlineCommunicationChannel
    {
        #region Variables

        /// <summary>
        /// These fields are protected so derived channels can reach the device, the communication
        /// object and the logger.
        /// </summary>
        protected IOnlineCommunication _OnlineCommunication;
        protected IServerDevice _Device;
        protected uDPI.Log.ILogger _Log;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="device">IServerDevice</param>
        /// <param name="onlineCommunication">onlineCommunication</param>
        /// <param name="logger">ILogger</param>
        public OnlineCommunicationChannel(IServerDevice device, IOnlineCommunication onlineCommunication, uDPI.Log.ILogger logger)
        {
            _Device = device;
            _OnlineCommunication = onlineCommunication;
            _Log = logger;
        }

        #endregion Constructor

        #region IOnlineCommunicationChannel Members

        /// <summary>
        /// Receives the asynchronous notification to EnableCommunication. Device will invoke the EnableCommunication when that wish to start communication on the channel. 
        /// The client/server can execute the logic of initializing the communication service/stack if needed in this call.
        /// </summary>
        /// <param name="connectRequest">ConnectRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginEnableCommunication(uDPI.DataTypes.Communication.ConnectRequest connectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            Func<uDPI.DataTypes.Communication.ConnectResponse> enableCommunication =
                () =>
                {
                    // The device is taken once, so a Dispose on another thread cannot null it
                    // between the check and the call.
                    IServerDevice device = this._Device;
                    // A channel with no device, including one already disposed, completes with a
                    // null ConnectResponse instead of throwing.
                    if (device == null)
                        return null;

                    // A failed enable completes with a null ConnectResponse, which the caller
                    // counts as a failed connection.
                    if (!device.EnableCommunication(this))
                    {
                        _Log.Error("OnlineCommunicationChannel::BeginEnableCommunication:Failed to enable the online device communication", LogType.FILE);
                        return null;
                    }
                    return new uDPI.DataTypes.Communication.ConnectResponse();
                };
            // The caller's asyncState is passed on; EndEnableCommunication finds the delegate
            // through the AsyncResult that BeginInvoke returns and calls EndInvoke.
            return enableCommunication.BeginInvoke(asyncCallback, asyncState); // calls the async method                                

        }

        /// <summary>
        /// Handles the End Event of the Connect callback.
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>ConnectResponse</returns>
        public uDPI.DataTypes.Communication.ConnectResponse EndEnableCommunication(IAsyncResult asyncResult)
        {
            // This relies on the AsyncResult returned by BeginEnableCommunication; passing in an
            // IAsyncResult from another source gives a null delegate.
            return ((asyncResult as System.Runtime.Remoting.Messaging.AsyncResult).AsyncDelegate as Func<uDPI.DataTypes.Communication.ConnectResponse>).EndInvoke(asyncResult);
        }

        /// <summary>
        /// Receives the asynchronous notification to DisableCommunication. Device will invoke the DisableCommunication when that wish to close the links with the channel.
        /// </summary>
        /// <param name="disconnectRequest">disconnectRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginDisableCommunication(uDPI.DataTypes.Communication.DisconnectRequest disconnectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            Func<uDPI.DataTypes.Communication.DisconnectResponse> disableCommunication =
                () =>
                {
                    // As with enable, the device is taken once.
                    IServerDevice device = this._Device;
                    // A channel with no device, including one already disposed, completes with a
                    // null DisconnectResponse.
                    if (device == null)
                        return null;

                    device.DisableCommunication();    // disable the communication on the device

                    return new uDPI.DataTypes.Communication.DisconnectResponse();
                };
            // As with enable, the caller's asyncState is passed on and EndDisableCommunication
            // finds the delegate through the returned AsyncResult.
            return disableCommunication.BeginInvoke(asyncCallback, asyncState); // calls the async method                                
        }

        /// <summary>
        /// Handles the End Event of the Disconnect callback
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>DisconnectResponse</returns>
        public uDPI.DataTypes.Communication.DisconnectResponse EndDisableCommunication(IAsyncResult asyncResult)
        {
            return ((asyncResult as System.Runtime.Remoting.Messaging.AsyncResult).AsyncDelegate as Func<uDPI.DataTypes.Communication.DisconnectResponse>).EndInvoke(asyncResult);
        }

        /// <summary>
        /// Receives the asynchronous transaction notification. Device will invoke the BeginTransaction to request the read/write paramater(s).
        /// </summary>
        /// <param name="transactionRequest">transactionRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginTransaction(uDPI.DataTypes.Communication.TransactionRequest transactionRequest, AsyncCallback asyncCallback, object asyncState)
        {
            // Make the call to the DTM for processing the communication
            uDTM.Common.DataContracts.TransactionRequest request = Extension.ToDtmTransactionRequest(transactionRequest);
            // A request that cannot be converted gives a null IAsyncResult; callers must check it
            // before calling EndTransaction.
            if (request == null)
            {
                _Log.Error("OnlineCommunicationChannel::BeginTransaction:Transaction failed, Input Argument is invalid", LogType.FILE);
                return null;
            }

            return _OnlineCommunication.BeginTransaction(request, asyncCallback, asyncState);
        }

        /// <summary>
        /// Receives the end transaction notification for the result of communcation performed. 
        /// Device will invoke the EndTransaction to notify the read/write parameter, events and method execution results.
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>TransactionResponse</returns>
        public uDPI.DataTypes.Communication.TransactionResponse EndTransaction(IAsyncResult asyncResult)
        {
            // The DTM response is converted to the DPI type; a null response is logged and
            // returned as null.
            uDTM.Common.DataContracts.TransactionResponse response = _OnlineCommunication.EndTransaction(asyncResult);
            if (response == null)
            {
                _Log.Error("OnlineCommunicationChannel::EndTransaction:Transaction failed, Response is null", LogType.FILE);
                return null;
            }
            return Extension.ToDpiTransactionResponse(response);
        }

        /// <summary>
        /// Cancels the transaction request/response.
        /// </summary>
        /// <param name="asyncResult">Asynchronous result.</param>
        public void CancelTransaction(IAsyncResult asyncResult)
        {
            _OnlineCommunication.CancelTransaction(asyncResult);
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="isDisposable"></param>
        public void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only the references are dropped; the online communication object is not disposed
                // here.
                _Device=null;
                _OnlineCommunication = null;
            }
        }

        #endregion IOnlineCommunicationChannel Members
    }
}
