// Stand-in for the DTM base library (uDTM.Common.JobManager): jobs run on their own thread, tracked
// by id; Begin/End pairs over AsyncOperation.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace uDTM.Common.JobManager
{
    #region AsyncOperation
    /// <summary>
    /// The IAsyncResult of a job or a transaction; Id is the job id.
    /// </summary>
    public class AsyncOperation : IAsyncResult
    {
        private ManualResetEvent _WaitHandle = new ManualResetEvent(false);
        private AsyncCallback _Callback;
        private volatile bool _IsCompleted;
        private volatile bool _IsCancelled;
        protected object _Result;

        public AsyncOperation(Guid id, AsyncCallback callback, object asyncState)
        {
            Id = id;
            _Callback = callback;
            AsyncState = asyncState;
        }

        public Guid Id { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return _WaitHandle; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return _IsCompleted; } }
        public bool IsCancelled { get { return _IsCancelled; } }

        /// <summary>
        /// Completes with the result: wakes the waiters, then calls the callback. Only the first
        /// completion counts.
        /// </summary>
        protected void SetComplete(object result)
        {
            lock (_WaitHandle)
            {
                if (_IsCompleted)
                {
                    return;
                }
                _Result = result;
                _IsCompleted = true;
                _WaitHandle.Set();
            }
            if (_Callback != null)
            {
                _Callback(this);
            }
        }

        /// <summary>
        /// Blocks until completed and gives the result.
        /// </summary>
        public object WaitForResult()
        {
            _WaitHandle.WaitOne();
            return _Result;
        }

        public void Cancel()
        {
            _IsCancelled = true;
        }
    }

    public class AsyncOperation<T> : AsyncOperation
    {
        public AsyncOperation(Guid id, AsyncCallback callback, object asyncState) : base(id, callback, asyncState)
        {
        }

        public void Complete(T result)
        {
            SetComplete(result);
        }

        public T Result
        {
            get { return (T)_Result; }
        }
    }
    #endregion

    #region Job
    public interface IJobManager
    {
        Job CreateJob(Type jobType, params object[] args);
        IAsyncResult BeginJob(Guid jobId, AsyncCallback callback, object asyncState);
        object EndJobWithResult(Guid jobId);
        void CancelJob(Guid jobId);
    }

    /// <summary>
    /// A unit of work of the device model. Execute runs on its own thread and completes
    /// _AsyncResult (an AsyncOperation&lt;object&gt;), at once or from a later callback.
    /// </summary>
    public abstract class Job : IDisposable
    {
        protected IAsyncResult _AsyncResult;
        protected IJobManager _JobManager;
        private volatile bool _CancellationRequested;

        protected Job(IJobManager jobManager) : this(Guid.NewGuid(), jobManager)
        {
        }

        protected Job(Guid jobId, IJobManager jobManager)
        {
            JobId = jobId == Guid.Empty ? Guid.NewGuid() : jobId;
            _JobManager = jobManager;
        }

        public Guid JobId { get; private set; }

        internal IAsyncResult AsyncResult
        {
            get { return _AsyncResult; }
            set { _AsyncResult = value; }
        }

        protected abstract void Execute();

        internal void Run()
        {
            try
            {
                Execute();
            }
            catch (Exception)
            {
                // A cancelled or failed job completes without a result.
                (_AsyncResult as AsyncOperation<object>).Complete(null);
            }
        }

        public virtual void Cancel()
        {
            _CancellationRequested = true;
            AsyncOperation operation = _AsyncResult as AsyncOperation;
            if (operation != null)
            {
                operation.Cancel();
            }
        }

        protected void ThrowIfCancellationRequested()
        {
            if (_CancellationRequested)
            {
                throw new OperationCanceledException("Job " + JobId + " was cancelled.");
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposable)
        {
            _JobManager = null;
        }
    }
    #endregion

    #region JobManager
    /// <summary>
    /// Creates jobs by type (the constructor is chosen from the arguments' runtime types, a null
    /// argument fits any reference type), runs each on its own thread and hands back its result.
    /// </summary>
    public class JobManager : IJobManager
    {
        private Dictionary<Guid, Job> _Jobs = new Dictionary<Guid, Job>();

        public Job CreateJob(Type jobType, params object[] args)
        {
            if (args == null)
            {
                args = new object[] { null };
            }
            foreach (ConstructorInfo constructor in jobType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                bool fits = true;
                for (int i = 0; i < parameters.Length && fits; i++)
                {
                    Type parameterType = parameters[i].ParameterType;
                    if (args[i] == null)
                    {
                        fits = !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
                    }
                    else
                    {
                        fits = parameterType.IsInstanceOfType(args[i]);
                    }
                }
                if (!fits)
                {
                    continue;
                }
                Job job = constructor.Invoke(args) as Job;
                if (job != null)
                {
                    lock (_Jobs)
                    {
                        _Jobs[job.JobId] = job;
                    }
                }
                return job;
            }
            return null;
        }

        public IAsyncResult BeginJob(Guid jobId, AsyncCallback callback, object asyncState)
        {
            Job job = GetJob(jobId);
            if (job == null)
            {
                return null;
            }
            AsyncOperation<object> operation = new AsyncOperation<object>(jobId, callback, asyncState);
            job.AsyncResult = operation;
            Thread thread = new Thread(job.Run);
            thread.IsBackground = true;
            thread.Name = "Job " + job.GetType().Name;
            thread.Start();
            return operation;
        }

        /// <summary>
        /// Blocks until the job completes, then removes it and gives its result.
        /// </summary>
        public object EndJobWithResult(Guid jobId)
        {
            Job job = GetJob(jobId);
            if (job == null)
            {
                return null;
            }
            object result = (job.AsyncResult as AsyncOperation).WaitForResult();
            lock (_Jobs)
            {
                _Jobs.Remove(jobId);
            }
            job.Dispose();
            return result;
        }

        public void CancelJob(Guid jobId)
        {
            Job job = GetJob(jobId);
            if (job != null)
            {
                job.Cancel();
            }
        }

        private Job GetJob(Guid jobId)
        {
            lock (_Jobs)
            {
                Job job = null;
                _Jobs.TryGetValue(jobId, out job);
                return job;
            }
        }
    }
    #endregion
}
