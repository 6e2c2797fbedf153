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
    /// Job class for reading a device parameter.
    /// </summary>
    public class JobDeviceRead : Job
    {
        #region Variables

        private IServerDevice _Device;
        private ILogger _Log;
        /// <summary>
        /// Both inputs are serialized strings: an OperationContext and a DpiList of ReadSpecifier,
        /// deserialized only when the job runs.
        /// </summary>
        private string _Context = string.Empty;
        private string _ItemsToRead = string.Empty;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="jobManager"></param>
        /// <param name="context"></param>
        /// <param name="itemsToRead"></param>
        /// <param name="device"></param>
        /// <param name="logger"></param>
        public JobDeviceRead(IJobManager jobManager,string context,string itemsToRead, IServerDevice device, ILogger logger) : base(jobManager)
        {
            _Context = context;
            _ItemsToRead = itemsToRead;
            _Device = device;
            _Log=logger;
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="jobManager"></param>
        /// <param name="context"></param>
        /// <param name="itemsToRead"></param>
        /// <param name="device"></param>
        /// <param name="logger"></param>
        public JobDeviceRead(Guid jobId, IJobManager jobManager,string context,string itemsToRead, IServerDevice device, ILogger logger) : base(jobId, jobManager)
        {
            _Context = context;
            _ItemsToRead = itemsToRead;
            _Device=device;
            _Log=logger;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Calls the Execute method and retrieves the result and sets it in async result.
        /// </summary>
        protected override void Execute()
        {
            // Every failure path completes the async result with an empty string rather than null,
            // so the caller sees empty text as a failed read.
            if (string.IsNullOrEmpty(_Context) || string.IsNullOrEmpty(_ItemsToRead))
            {
                _Log.Error("JobDeviceRead::Execute:Failed to read the parameters, input arguments are invalid", LogType.FILE);
                (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
                return;
            }
            //Get the deserialized version of the input
           OperationContext context= Serializer<OperationContext>.Deserialize(_Context);
           if (context == null)
           {
               _Log.Error("JobDeviceRead::Execute:Failed to read the parameters, unable to deserialize the operation context", LogType.FILE);
               (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
               return;
           }
           DpiList<ReadSpecifier> list= Serializer<DpiList<ReadSpecifier>>.Deserialize(_ItemsToRead);
           if (list == null)
           {
               _Log.Error("JobDeviceRead::Execute:Failed to read the parameters, unable to deserialize the ReadSpecifiers", LogType.FILE);
               (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
               return;
           }

           // The job's async result is completed only inside the callback, so the job stays
           // pending until the device reports back.
           _Device.Read(context, list,
               // Notifies the Caller once the reading paramters is completed
               new DeviceReadCallback((readResult) =>
               {
                   // A null read result from the device is reported the same way as bad input: as
                   // an empty string.
                   if (readResult == null)
                   {
                       (_AsyncResult as AsyncOperation<Object>).Complete(string.Empty);
                       return;
                   }
                   
                   //Set the Read Result
                   string result = Serializer<DpiList<ReadResult>>.Serialize(readResult);
                   (_AsyncResult as AsyncOperation<Object>).Complete(result);
                   return;
               }
                   ),
                   null, null);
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
                _Log=null;
            }
            base.Dispose(isDisposable);
        }


        #endregion Methods
    }
}
