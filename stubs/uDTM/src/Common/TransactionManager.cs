// Stand-in for the DTM base library (uDTM.Common.TransactionManager): the queue of transactions of
// one communication reference, run one at a time by one worker thread, each with a timeout.
using System;
using System.Collections.Generic;
using System.Threading;
using uDPI.Log;
using uDTM.Common.DataContracts;
using uDTM.Common.JobManager;

namespace uDTM.Common.TransactionManager
{
    /// <summary>
    /// One queued transaction: the request, the response once there is one, and the caller's
    /// async result that HandleResponse completes.
    /// </summary>
    public class TransactionHandler
    {
        private AsyncOperation<TransactionResponse> _AsyncOperation;

        public TransactionHandler(TransactionRequest request, AsyncCallback callback, object asyncState)
        {
            TransactionRequest = request;
            _AsyncOperation = new AsyncOperation<TransactionResponse>(Guid.NewGuid(), callback, asyncState);
        }

        public TransactionRequest TransactionRequest { get; private set; }
        public TransactionResponse TransactionResponse { get; set; }
        public int NumberOfExecutedTransactions { get; set; }
        public IAsyncResult AsyncResultRef { get { return _AsyncOperation; } }

        /// <summary>
        /// Completes the caller's async result with the current response.
        /// </summary>
        public void HandleResponse()
        {
            _AsyncOperation.Complete(TransactionResponse);
        }
    }

    /// <summary>
    /// Queue of transactions; the protocol class sends the current one (ExecuteRequest) and hands
    /// its response back (HandleTransactionResponse, then SignalTransactionEvent).
    /// </summary>
    public abstract class TransactionManager : IDisposable
    {
        protected Queue<TransactionHandler> _RequestQueue = new Queue<TransactionHandler>();
        protected TransactionHandler _CurrentRequestHandler;
        protected string _CommunicationReference;
        protected ILogger _Log;
        /// <summary>
        /// Time in ms the worker waits for the response of a sent transaction.
        /// </summary>
        protected int _TransactionTimeout = 30000;
        private AutoResetEvent _TransactionEvent = new AutoResetEvent(false);
        private AutoResetEvent _QueueEvent = new AutoResetEvent(false);
        private volatile bool _Disposed;

        protected TransactionManager(string communicationReference, ILogger log)
        {
            _CommunicationReference = communicationReference;
            _Log = log;
        }

        public abstract bool Start();

        protected abstract bool ExecuteRequest();

        public abstract void HandleTransactionResponse(EventArgs responseEventArg);

        #region Queue
        public IAsyncResult BeginTransaction(TransactionRequest request, AsyncCallback callback, object asyncState)
        {
            TransactionHandler handler = new TransactionHandler(request, callback, asyncState);
            lock (_RequestQueue)
            {
                _RequestQueue.Enqueue(handler);
            }
            _QueueEvent.Set();
            return handler.AsyncResultRef;
        }

        /// <summary>
        /// The worker loop: takes the next request, executes it and waits for its response up to
        /// _TransactionTimeout; an unanswered request is completed with TimedOut.
        /// </summary>
        protected void ProcessTransactionRequest()
        {
            while (!_Disposed)
            {
                TransactionHandler handler = null;
                lock (_RequestQueue)
                {
                    if (_RequestQueue.Count > 0)
                    {
                        handler = _RequestQueue.Dequeue();
                    }
                }
                if (handler == null)
                {
                    _QueueEvent.WaitOne(1000);
                    continue;
                }
                _TransactionEvent.Reset();
                _CurrentRequestHandler = handler;
                bool sent = false;
                try
                {
                    sent = ExecuteRequest();
                }
                catch (Exception exception)
                {
                    _Log.Exception("TransactionManager::ProcessTransactionRequest: Failed to execute the transaction request", exception);
                }
                if (sent && !_TransactionEvent.WaitOne(_TransactionTimeout) && !handler.AsyncResultRef.IsCompleted)
                {
                    _Log.Error(string.Format("TransactionManager::ProcessTransactionRequest: Transaction {0} timed out after {1} ms", handler.TransactionRequest.Id, _TransactionTimeout));
                    if (handler.TransactionResponse == null)
                    {
                        handler.TransactionResponse = new ISA100TransactionResponse();
                    }
                    handler.TransactionResponse.ErrorInformation = new CommunicationError() { Error = CommunicationErrors.TimedOut, ErrorDescriptor = "Transaction timed out" };
                    handler.HandleResponse();
                }
                else if (!sent && !handler.AsyncResultRef.IsCompleted)
                {
                    handler.HandleResponse();
                }
                _CurrentRequestHandler = null;
            }
        }

        protected void SignalTransactionEvent()
        {
            _TransactionEvent.Set();
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposable)
        {
            _Disposed = true;
            _QueueEvent.Set();
        }
        #endregion
    }
}
