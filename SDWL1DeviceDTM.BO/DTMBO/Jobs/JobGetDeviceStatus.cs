/*
 * Reads the DeviceFaultStatus parameter from the device in online mode. The job's asynchronous
 * result is completed with a DeviceStatusConfiguration holding the status text and its diagnostic
 * variant. It is completed with null when the device is missing or the read fails. Execute blocks
 * on the read's wait handle, so the callback has filled deviceStatus, or left it null, before
 * Complete is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Common;
using uDTM.Common;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Represents the job for getting the device status from DeviceFaultStatus
    /// </summary>
    internal class JobGetDeviceStatus : Job
    {
        #region Members

        /// <summary>
        /// Name of the parameter holding the device status
        /// </summary>
        private const String DeviceFaultStatus = "DeviceFaultStatus";

        /// <summary>
        /// Cleared by Dispose; a null device makes Execute log an error and complete with null.
        /// </summary>
        private IServerDevice _Device;
        private ILogger _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// JobGetDeviceStatus constructor
        /// </summary>
        /// <param name="jobManager">IJobManager</param>
        /// <param name="device">IServerDevice</param>
        /// <param name="logger">ILogger</param>
        public JobGetDeviceStatus(IJobManager jobManager, IServerDevice device, ILogger logger)
            : base(jobManager)
        {
            _Device = device;
            _Log = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the job: reads DeviceFaultStatus from the device and completes with the
        /// device status. Every failure path completes with null.
        /// </summary>
        protected override void Execute()
        {
            // Stays null on every failure path, because the read callback assigns it only after a
            // good value; the job then completes with null.
            DeviceStatusConfiguration deviceStatus = null;

            if (this._Device == null)
            {
                _Log.Error("JobGetDeviceStatus::Execute:Failed to get the device status, _Device is null", LogType.LogOnly);
                (this._AsyncResult as AsyncOperation<Object>).Complete(deviceStatus);
                return;
            }

            // A single read request, for DeviceFaultStatus only.
            var dpilist = new DpiList<uDPI.DataTypes.ReadSpecifier> { new uDPI.DataTypes.ReadSpecifier(DeviceFaultStatus) };

            // Online mode reads from the device itself. WaitOne on the returned handle blocks this
            // job thread until the read has completed.
            this._Device.Read(new uDPI.Common.OperationContext() { OperationMode = uDPI.Common.OperationMode.Online }, dpilist, (readresults) =>
            {
                // Returning from the callback leaves deviceStatus null, which the code after the
                // wait then completes with.
                if (readresults == null)
                {
                    _Log.Error("JobGetDeviceStatus::Execute:Failed to get the device status, read result is null", LogType.LogOnly);
                    return;
                }

                // The result is matched by name rather than by position, and null entries are
                // skipped.
                var valueRead = readresults.Find(R => R != null && R.Name.Equals(DeviceFaultStatus));

                // A missing entry, a bad status or a null value all count as a failed read.
                if (valueRead == null || valueRead.IsStatusBad() || valueRead.GetValue() == null)
                {
                    _Log.Error("JobGetDeviceStatus::Execute:Failed to get the device status, DeviceFaultStatus is not read", LogType.LogOnly);
                    return;
                }

                // The status is kept as text, and GetDiagnosticVariant derives the variant from
                // that same string.
                String status = valueRead.GetValue().ToString();
                deviceStatus = new DeviceStatusConfiguration
                {
                    Status = status,
                    Variant = JobReadDeviceInstanceParameters.GetDiagnosticVariant(status)
                };
            }, null, null).AsyncWaitHandle.WaitOne();

            (this._AsyncResult as AsyncOperation<Object>).Complete(deviceStatus);
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            // References are dropped before base.Dispose runs.
            if (isDisposable)
            {
                _Device = null;
                _Log = null;
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
