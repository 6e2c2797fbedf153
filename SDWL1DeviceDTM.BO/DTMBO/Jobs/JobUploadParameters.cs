using System;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common;
using uDTM.Common.JobManager;
using DPIDataTypes = uDPI.DataTypes;
using DTMDataContracts = uDTM.Common.DataContracts;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Represents the job for uploading the parameters from the device
    /// </summary>
    internal class JobUploadParameters : Job
    {
        private IServerDevice _Device;
        private ILogger _Logger;
        private ProgressCallback _ProgressCallBack;
        private AbortCallback _AbortCallBack;
        private ErrorCallback _ErrorCallback;
        private IAsyncResult _DeviceAsyncResult;

        /// <summary>
        /// Represents the job for uploading the data from the device.
        /// </summary>
        /// <param name="jobManager">Represents the interface to job process management.</param>
        /// <param name="device">Represents the interface for operations connected to a device in online mode.</param>
        /// <param name="logger">Represents the interface to provide logging feature.</param>
        /// <param name="progressCallback">Delegate used to provide progress information to the caller.</param>
        /// <param name="abortCallback">Delegate used to abort an operation.</param>
        /// <param name="errorCallback">ErrorCallback provides error information.</param>
        public JobUploadParameters(IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback, ErrorCallback errorCallback)
            : base(jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
        }

        /// <summary>
        /// Represents the job for uploading the data from the device.
        /// </summary>
        /// <param name="jobId">Represents the JobId</param>
        /// <param name="jobManager">Represents the interface to job process management.</param>
        /// <param name="device">Represents the interface for operations connected to a device in online mode.</param>
        /// <param name="logger">Represents the interface to provide logging feature.</param>
        /// <param name="progressCallback">Delegate used to provide progress information to the caller.</param>
        /// <param name="abortCallback">Delegate used to abort an operation.</param>
        /// <param name="errorCallback">ErrorCallback provides error information.</param>
        public JobUploadParameters(Guid jobId, IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback, ErrorCallback errorCallback)
            : base(jobId, jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
        }

        /// <summary>
        /// Executes the upload process.
        /// </summary>
        protected override void Execute()
        {
            // Stays true unless EndUpload returns false or fails; a failure to start completes the
            // job with false.
            Boolean uploadResult = true;

            try
            {
                // A job cancelled before it starts throws here, and the catch below completes it
                // with false and skips the upload.
                base.ThrowIfCancellationRequested();

                //Framework Call for upload the parameters
                _DeviceAsyncResult = _Device.BeginUpload(Guid.NewGuid(),
                                   (DPIDataTypes.ProgressInfo progress) =>
                                   {
                                       // The device library's progress type is copied into the
                                       // caller's contract type, keeping the percentage,
                                       // transaction id and message.
                                       DTMDataContracts.ProgressInfo NewProgress = new DTMDataContracts.ProgressInfo(progress.PercentComplete, progress.TransactionId)
                                       {
                                           Message = progress.Message
                                       };
                                       if (_ProgressCallBack != null)
                                       {
                                           _ProgressCallBack(NewProgress);
                                       }
                                   },
                                   (DPIDataTypes.AbortMessage abortMessage) =>
                                   {
                                       if (_AbortCallBack != null)
                                       {
                                           _AbortCallBack(new DTMDataContracts.AbortMessage(abortMessage.Details));
                                       }
                                   },
                                   (errorMessage) =>
                                   {
                                       if (_ErrorCallback != null)
                                       {
                                           _ErrorCallback(errorMessage);
                                       }
                                   },
                                   (resultCallback) =>
                                   {
                                       try
                                       {
                                           uploadResult = _Device.EndUpload(resultCallback);
                                       }
                                       catch (DpiAsyncOperationCancelledException dpiAsyncOperationCancelledException)
                                       {
                                           _Logger.Exception(string.Format("JobUploadParameters::Execute:Exception occured during the upload operations. Exception Message => {0}", dpiAsyncOperationCancelledException.Message), dpiAsyncOperationCancelledException, LogType.LogOnly);
                                           (this._AsyncResult as AsyncOperation<Object>).Complete(false);
                                           return;
                                       }
                                       catch (Exception exception)
                                       {
                                           _Logger.Exception(string.Format("JobUploadParameters::Execute:Exception occured during the upload operations. Exception Message => {0}", exception.Message), exception, LogType.LogOnly);
                                           uploadResult = false;
                                       }
                                       (this._AsyncResult as AsyncOperation<Object>).Complete(uploadResult);
                                   },
                                   null);
            }
            catch (Exception exception)
            {
                _Logger.Exception(string.Format("JobUploadParameters::Execute:Exception occured during the upload operations. Exception Message => {0}", exception.Message), exception, LogType.LogOnly);
                (this._AsyncResult as AsyncOperation<Object>).Complete(false);
            }
        }

        /// <summary>
        /// Cancels the job and the call is raised through framework to stop the operation.
        /// </summary>
        public override void Cancel()
        {
            // With no upload started there is nothing on the device to stop, so only the base
            // cancel runs.
            if (_Device == null || _DeviceAsyncResult == null)
            {
                base.Cancel();
                return;
            }
            // The device operation is cancelled before the job itself, so the result callback can
            // see the cancellation exception.
            _Device.CancelUploadDownload(_DeviceAsyncResult);

            base.Cancel();
        }

        /// <summary>
        /// Release the resources occupied by this job.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            // Callbacks are cleared so a late device callback no longer reaches the caller; each
            // one is checked for null before use.
            if (isDisposed)
            {
                _Device = null;
                _ErrorCallback = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
                _Logger = null;
            }

            base.Dispose(isDisposed);
        }
    }
}
