using System;
using uDPI.Device;
using uDPI.Log;
using uDPI.Common;
using uDPI.DataTypes;
using uDTM.Common.JobManager;
using uDTM.Common;
using uDTM.DataTypes;
using uDPI.Util;
using uDPI.Delegates;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Job class for writing a device parameter.
    /// </summary>
    public class JobDeviceWrite : Job
    {
        #region Variables
        private IServerDevice _Device;
        private ILogger _Log;
        /// <summary>
        /// Both inputs are serialized strings: an OperationContext and a DpiList of WriteSpecifier,
        /// deserialized only when the job runs.
        /// </summary>
        private string _Context=string.Empty;
        private string _ItemsToWrite=string.Empty;
        #endregion Variables

        #region Constructors

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="jobManager"></param>
        /// <param name="context"></param>
        /// <param name="itemsToWrite"></param>
        /// <param name="device"></param>
        /// <param name="logger"></param>
        public JobDeviceWrite(IJobManager jobManager,string context,string itemsToWrite, IServerDevice device, ILogger logger)
            : base(jobManager)
        {
            _Context = context;
            _ItemsToWrite = itemsToWrite;
            _Device = device;
            _Log=logger;
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="jobManager"></param>
        /// <param name="context"></param>
        /// <param name="itemsToWrite"></param>
        /// <param name="device"></param>
        /// <param name="logger"></param>
        public JobDeviceWrite(Guid jobId, IJobManager jobManager,string context,string itemsToWrite, IServerDevice device, ILogger logger)
            : base(jobId, jobManager)
        {
            _Context = context;
            _ItemsToWrite = itemsToWrite;
            _Device=device;
            _Log = logger;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Calls the Execute method and retrieves the result and sets it in async result.
        /// </summary>
        protected override void Execute()
        {
            // Every failure path completes the async result with an empty string, so the caller
            // sees empty text as a failed write.
            if (string.IsNullOrEmpty(_Context) || string.IsNullOrEmpty(_ItemsToWrite))
            {
                _Log.Error("JobDeviceWrite::Execute:Failed to write the parameters, input arguments are invalid", LogType.FILE);
                (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
                return;
            }
            //Get the deserialized version of the input
            OperationContext context = Serializer<OperationContext>.Deserialize(_Context);
            if (context == null)
            {
                _Log.Error("JobDeviceWrite::Execute:Failed to write the parameters, unable to deserialize the operation context", LogType.FILE);
                (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
                return;
            }
            DpiList<WriteSpecifier> list = Serializer<DpiList<WriteSpecifier>>.Deserialize(_ItemsToWrite);
            if (list == null)
            {
                _Log.Error("JobDeviceWrite::Execute:Failed to write the parameters, unable to deserialize the WriteSpecifiers", LogType.FILE);
                (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
                return;
            }
           
            // The async result is completed only in the write callback, so the job stays pending
            // until the device reports back.
            _Device.Write(context, list,
                // Notified once execution of write has been completed by server and returns the result
                new DeviceWriteCallback((writeResult) =>
                {
                    // A null write result from the device is reported the same way as bad input:
                    // as an empty string.
                    if (writeResult == null)
                    {
                        (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
                        return;
                    }
                    //Set the Write Result
                    string result = Serializer<DpiList<WriteResult>>.Serialize(writeResult);
                    (_AsyncResult as AsyncOperation<Object>).Complete(result);
                    return;
                }),
                // Call back
                null, null
            );
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Device = null;
                _Log = null;
            }
            base.Dispose(isDisposable);
        }
        #endregion Methods
    }
}
