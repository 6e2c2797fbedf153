using System;
using System.Collections.Generic;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using ProgressCallback = uDTM.Common.ProgressCallback;
using AbortCallback = uDTM.Common.AbortCallback;
using DTMDataContracts = uDTM.Common.DataContracts;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Represents the job for comparing the data set with the device
    /// </summary>
    internal class JobOnlineCompare : Job
    {
        #region Members

        /// <summary>
        /// The section naming the parameters of the data set; a download writes the same ones.
        /// </summary>
        private string _DownloadSection = "downloadSection";

        private IServerDevice _Device;
        private ILogger _Logger;
        private ProgressCallback _ProgressCallBack;
        private AbortCallback _AbortCallBack;

        #endregion

        #region Constructor

        /// <summary>
        /// Represents the job for comparing the data set with the device.
        /// </summary>
        /// <param name="jobManager">Represents the interface to job process management.</param>
        /// <param name="device">Represents the interface for operations connected to a device in online mode.</param>
        /// <param name="logger">Represents the interface to provide logging feature.</param>
        /// <param name="progressCallback">Delegate used to provide progress information to the caller.</param>
        /// <param name="abortCallback">Delegate used to abort an operation.</param>
        public JobOnlineCompare(IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback)
            : base(jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the compare: each parameter of the download section is read from the data set
        /// and from the device, and the ones whose values differ make up the result. A compare
        /// that cannot run is aborted and completes with null.
        /// </summary>
        protected override void Execute()
        {
            OnlineCompareResult compareResult = null;

            try
            {
                base.ThrowIfCancellationRequested();

                if (_Device == null || _Device.FDADeviceConfiguration == null)
                {
                    Abort("JobOnlineCompare::Execute:Failed to compare, Device or FDADeviceConfiguration is null");
                    return;
                }

                var downloadSection = _Device.FDADeviceConfiguration.GetSection(_DownloadSection);
                if (downloadSection == null || downloadSection.Children == null)
                {
                    Abort("JobOnlineCompare::Execute:Failed to compare, unable to get download section");
                    return;
                }

                DpiList<ReadSpecifier> parameters = new DpiList<ReadSpecifier>();
                foreach (var downloadParameter in downloadSection.Children)
                {
                    if (downloadParameter == null)
                    {
                        continue;
                    }
                    parameters.Add(new ReadSpecifier(downloadParameter.Name));
                }

                // The data set is read in one go; it needs no device.
                DpiList<ReadResult> offlineResults = null;
                _Device.Read(new OperationContext() { OperationMode = uDPI.Common.OperationMode.Offline }, parameters, (readResponse) =>
                {
                    offlineResults = readResponse;
                }, null, null).AsyncWaitHandle.WaitOne();

                if (offlineResults == null)
                {
                    Abort("JobOnlineCompare::Execute:Failed to compare, unable to read the data set");
                    return;
                }

                compareResult = new OnlineCompareResult { OnlineCompareItem = new List<OnlineCompareItem>() };
                int numOfItems = 0;

                // The device is read one parameter at a time, each read waited on, so progress
                // follows the parameters compared.
                foreach (ReadSpecifier parameter in parameters)
                {
                    base.ThrowIfCancellationRequested();

                    ReadResult offlineResult = offlineResults.Find(R => R != null && R.Name.Equals(parameter.Name));
                    ReadResult onlineResult = null;

                    _Device.Read(new OperationContext() { OperationMode = uDPI.Common.OperationMode.Online },
                        new DpiList<ReadSpecifier> { new ReadSpecifier(parameter.Name) }, (readResponse) =>
                        {
                            if (readResponse != null)
                            {
                                onlineResult = readResponse.Find(R => R != null && R.Name.Equals(parameter.Name));
                            }
                        }, null, null).AsyncWaitHandle.WaitOne();

                    // A value that cannot be read on one side counts as a difference.
                    String offlineValue = GetValueText(offlineResult);
                    String onlineValue = GetValueText(onlineResult);
                    if (offlineValue == null || onlineValue == null || !offlineValue.Equals(onlineValue))
                    {
                        compareResult.OnlineCompareItem.Add(new OnlineCompareItem
                        {
                            Name = parameter.Name,
                            OfflineValue = offlineValue,
                            OnlineValue = onlineValue
                        });
                    }

                    numOfItems++;
                    if (_ProgressCallBack != null)
                    {
                        short percentage = (short)(((float)numOfItems / parameters.Count) * 100);
                        _ProgressCallBack(new DTMDataContracts.ProgressInfo(percentage));
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Exception(string.Format("JobOnlineCompare::Execute:Exception occured during the compare operation. Exception Message => {0}", exception.Message), exception, LogType.LogOnly);
                compareResult = null;
            }

            (this._AsyncResult as AsyncOperation<Object>).Complete(compareResult);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Logs the reason, tells the caller through the abort callback and completes with null.
        /// </summary>
        /// <param name="message">reason of the abort</param>
        private void Abort(String message)
        {
            _Logger.Error(message, LogType.LogOnly);
            if (_AbortCallBack != null)
            {
                _AbortCallBack(new DTMDataContracts.AbortMessage(message));
            }
            (this._AsyncResult as AsyncOperation<Object>).Complete(null);
        }

        /// <summary>
        /// Text of a read value, or null when the read gave no good value.
        /// </summary>
        /// <param name="readResult">ReadResult</param>
        /// <returns>value text</returns>
        private String GetValueText(ReadResult readResult)
        {
            if (readResult == null || readResult.IsStatusBad() || readResult.GetValue() == null)
            {
                return null;
            }
            return readResult.GetValue().ToString();
        }

        #endregion

        #region Inherited Methods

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
                _ProgressCallBack = null;
                _AbortCallBack = null;
                _Logger = null;
            }

            base.Dispose(isDisposed);
        }

        #endregion
    }
}
