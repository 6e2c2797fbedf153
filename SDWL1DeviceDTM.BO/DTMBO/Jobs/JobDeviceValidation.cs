/*
 * Checks that the connected device matches its device definition by reading its vendor_id and
 * model_id and completing the job's async result with true or false. Execute builds the two-item
 * read request and hands it to IServerDevice.Read, and all the decisions are made later in the
 * DeviceReadCallback lambda. The lambda parses each value as an integer, compares both with
 * DeviceDefinition as strings, and reports each failure through the error callback before
 * completing with false. The lambda reads the _Device, _ErrorCallback and _Log fields when it
 * fires, and Dispose clears those same fields.
 */
using System;
using uDPI.Device;
using uDTM.Common.JobManager;
using uDPI.Log;
using uDPI.Common;
using uDPI.DataTypes;
using uDTM.Common;
using uDPI.Delegates;
using System.Diagnostics;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Job class for Device Validation.
    /// </summary>
    public class JobDeviceValidation: Job
    {
         #region Variables

        /// <summary>
        /// Execute checks only this field up front; the logger and error callback are used without
        /// a prior null check.
        /// </summary>
        private IServerDevice _Device = null;
        private ILogger _Log=null;
        /// <summary>
        /// Receives the messages for each failure case; if it is null, the read callback completes
        /// with false without looking at the response.
        /// </summary>
        private ErrorCallback _ErrorCallback = null;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        public JobDeviceValidation(IJobManager jobManager, IServerDevice serverDevice,ILogger logger, ErrorCallback errorCallback)
            : base(jobManager)
        {
            _Device = serverDevice;
            _Log=logger;
            _ErrorCallback=errorCallback;
        }
        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="jobManager"></param>
        /// <param name="serverDevice"></param>
        /// <param name="logger"></param>
        /// <param name="errorCallback"></param>
        public JobDeviceValidation(Guid jobId, IJobManager jobManager, IServerDevice serverDevice, ILogger logger, ErrorCallback errorCallback)
            : base(jobId, jobManager)
        {
            _Device = serverDevice;
            _Log = logger;
            _ErrorCallback = errorCallback;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Calls the Execute method and retrieves the result and sets it in async result.
        /// </summary>
        protected override void Execute()
        {
            // Declared here but filled only inside the callback, and a new instance is created
            // each time the callback runs.
            DeviceIdentity deviceIdentity = null;
            DpiList<ReadSpecifier> testParams = new DpiList<ReadSpecifier>();
            // These names must match the Find lookups in the callback exactly, since the lookups
            // use a case-sensitive string Equals.
            testParams.Add(new ReadSpecifier("vendor_id"));
            testParams.Add(new ReadSpecifier("model_id"));
            OperationContext context = new OperationContext() { OperationMode = OperationMode.READ_PARAMETER };

            // A missing device is logged and the job completes with false.
            if (_Device == null)
            {
                _Log.Error("JobDeviceValidation :: Execute : _Device is nulll", LogType.FILE);
                (_AsyncResult as AsyncOperation<Object>).Complete(false);
                return;
            }
            // Read does not return the values, so the async result is completed only from the
            // callback; the two trailing arguments are passed as null.
            _Device.Read(context, testParams,
                // Notified once execution of read has been completed by server and returns the result
                new DeviceReadCallback((readResponse) =>
                {
                    // The -1 values mark codes that are not read yet; SoftwareRevision and
                    // BoardType keep these starting values because nothing later assigns them.
                    deviceIdentity = new DeviceIdentity
                    {
                        VendorCode = -1,
                        DeviceTypeCode = -1,
                        SoftwareRevision = 1,
                        BoardType = -1
                    };
                    // With no response or no error callback the job completes with false.
                    if (readResponse == null || _ErrorCallback==null)
                    {
                        (_AsyncResult as AsyncOperation<Object>).Complete(false);
                        return;
                    }

                    //Vendor Code
                    var readResult = readResponse.Find(x => x.Name.Equals("vendor_id"));
                    // A missing entry and an entry with a null value take the same path, differing
                    // only in the log text.
                    if (readResult != null && readResult.GetValue() != null)
                    {
                        int code = 0;
                        // For example, a value of "42" sets VendorCode to 42, while "0x2A" fails
                        // TryParse and ends the check with false.
                        if (int.TryParse(readResult.GetValue().ToString(), out code))
                        {
                            deviceIdentity.VendorCode = code;
                        }
                        else
                        {
                            // A parse failure completes the result with false and ends the check.
                            _ErrorCallback.Invoke("Invalid vendor_id specific device is connected.");
                            (_AsyncResult as AsyncOperation<Object>).Complete(false);
                            _Log.Error("JobDeviceValidation :: Execute : Failed to convert the vendor code value {0}" + readResult.GetValue().ToString(), LogType.FILE); 
                            return;
                        }
                    }
                    else
                    {
                        // The error callback runs before Complete, so the message is delivered
                        // before the job's result is set.
                        _ErrorCallback.Invoke("Invalid vendor_id specific device is connected.");
                        (_AsyncResult as AsyncOperation<Object>).Complete(false);
                        _Log.Error("JobDeviceValidation ::  Execute : Failed to read the Vendor code value.", LogType.FILE);
                        return;
                       
                    }
                    //Device Type Code
                    readResult = readResponse.Find(x => x.Name.Equals("model_id"));
                    if (readResult != null && readResult.GetValue() != null)
                    {
                        // TryParse assigns code whether it succeeds or not, so this starting value
                        // is never used.
                        int code = 1;
                        if (int.TryParse(readResult.GetValue().ToString(), out code))
                        {
                            deviceIdentity.DeviceTypeCode = code;
                        }
                        else
                        {
                            _ErrorCallback.Invoke("Device with invalid device type code is connected.");
                            (_AsyncResult as AsyncOperation<Object>).Complete(false);
                            _Log.Error("JobDeviceValidation ::  Execute : Failed to convert the Device Type Code value {0}" + readResult.GetValue().ToString(), LogType.FILE); 
                            return;
                           
                        }
                    }
                    else
                    {
                        _ErrorCallback.Invoke("Device with invalid device type code is connected.");
                        (_AsyncResult as AsyncOperation<Object>).Complete(false);
                        _Log.Error("JobDeviceValidation ::  Execute : Failed to read the Device Type code value.", LogType.FILE);
                        return;
                       
                    }
                    // The match is done on strings: a VendorCode of 42 becomes "42", which must
                    // equal DeviceDefinition.VendorCode exactly, so a definition holding "042"
                    // does not match.
                    if (deviceIdentity.VendorCode.ToString().Equals(_Device.DeviceDefinition.VendorCode))
                    {
                        // The model check runs only after the vendor matches, and DeviceModel is
                        // turned into a string before the comparison.
                        if (deviceIdentity.DeviceTypeCode.ToString().Equals(_Device.DeviceDefinition.DeviceModel.ToString()))
                        {
                            (_AsyncResult as AsyncOperation<Object>).Complete(true);
                            return;
                            
                        }
                      
                    }
                    // Reached on a mismatch of codes that were both read.
                    _ErrorCallback.Invoke("Device Validation failed.");
                    (_AsyncResult as AsyncOperation<Object>).Complete(false);
                    // A mismatch is logged at Debug level, while read and parse failures are
                    // logged at Error level.
                    _Log.Debug("JobDeviceValidation :: Execute : Invalid Vendor ID or Model is connected.", LogType.FILE);
                    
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
            // Only this object's references are dropped; base.Dispose runs whether or not
            // isDisposable is true.
            if (isDisposable)
            {
                _Device = null;
                _ErrorCallback = null;
                _Log=null;
            }
            base.Dispose(isDisposable);
        }
        #endregion Methods
    }
}
