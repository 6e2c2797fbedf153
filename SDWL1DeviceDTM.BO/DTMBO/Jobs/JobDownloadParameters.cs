/*
 * Downloads a configured set of device parameters while managing the device's maintenance mode, as
 * a job whose bool result is passed to the job's async operation. Execute starts ReadMaintenance,
 * which reads the live mainte_on_off and write_protection values. A write-protected device ends
 * the job. When maintenance is off, it is switched on through WriteMaintenanceValue, and either
 * path then enters DownloadStart. DownloadStart reads the names listed under the configured
 * download section, filters the response into a download list and hands it to the device's
 * BeginDownload, forwarding progress, abort and error notices to the caller's callbacks. Its
 * failure and completion paths switch maintenance back off through WriteMaintenanceValueToDevice
 * when this job switched it on, and Cancel stops a transfer that has already begun.
 */
using System;
using System.Windows.Forms;
using uDPI.Common;
using uDPI.Core;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.Common.DataContracts;
using ProgressCallback = uDTM.Common.ProgressCallback;
using AbortCallback = uDTM.Common.AbortCallback;
using ErrorCallback = uDTM.Common.ErrorCallback;
using ProgressInfo = uDTM.Common.DataContracts.ProgressInfo;
using AbortMessage = uDTM.Common.DataContracts.AbortMessage;
using ReadSpecifier = uDPI.DataTypes.ReadSpecifier;
using WriteSpecifier = uDPI.DataTypes.WriteSpecifier;
using ReadResult = uDPI.DataTypes.ReadResult;
using WriteResult = uDPI.DataTypes.WriteResult;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// JobDownloadParameters
    /// </summary>
    internal class JobDownloadParameters : Job
    {
        #region Members

        /// <summary>
        /// The Download Section
        /// </summary>
        private string _DownloadSection = "downloadSection";

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        private IServerDevice _Device;

        /// <summary>
        /// Receives the error and exception text from the read, write and download steps; calls to
        /// it are not null-checked.
        /// </summary>
        private ILogger _Logger;

        /// <summary>
        /// The three caller callbacks are optional: each forwarding lambda passed to BeginDownload
        /// checks its own callback for null and drops the notice when none was given.
        /// </summary>
        private ProgressCallback _ProgressCallBack;

        private AbortCallback _AbortCallBack;

        private ErrorCallback _ErrorCallback;

        /// <summary>
        /// Handle returned by BeginDownload; it stays null until the transfer has been started, and
        /// Cancel uses it to decide whether there is a device transfer to stop.
        /// </summary>
        private IAsyncResult _DeviceAsyncResult;

        /// <summary>
        /// Member for maintenance on off value
        /// </summary>
        public int _MaintenanceMode;

        /// <summary>
        /// Member for write protection value
        /// </summary>
        public int _WriteProtection;

        /// <summary>
        /// Member for downloadable parameters
        /// </summary>
        private DpiList<ReadSpecifier> parameters;

        /// <summary>
        /// True when the maintenance value read by ReadMaintenance was already nonzero, so the job
        /// leaves maintenance on at the end. False means the job itself wrote 1, and the restore
        /// steps check this flag before writing 0 again.
        /// </summary>
        private bool _IsMaintOnEnabled;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JobDownloadParameters" /> class.
        /// </summary>
        /// <param name="jobManager">The job manager.</param>
        /// <param name="device">The device.</param>
        /// <param name="logger">The logger.</param>
        public JobDownloadParameters(IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, ErrorCallback errorCallback, AbortCallback abortCallback)
            : base(jobManager)
        {
            // Both constructors only store their arguments; no device call happens until Execute
            // runs.
            this._Device = device;
            this._Logger = logger;
            this._ProgressCallBack = progressCallback;
            this._ErrorCallback = errorCallback;
            this._AbortCallBack = abortCallback;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobDownloadParameters" /> class.
        /// </summary>
        /// <param name="jobId">Guid jobId</param>
        /// <param name="jobManager">The job manager.</param>
        /// <param name="device">The device.</param>
        /// <param name="logger">The logger.</param>
        public JobDownloadParameters(Guid jobId, IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, ErrorCallback errorCallback, AbortCallback abortCallback)
            : base(jobId, jobManager)
        {
            _Device = device;
            this._Logger = logger;
            this._ProgressCallBack = progressCallback;
            this._ErrorCallback = errorCallback;
            this._AbortCallBack = abortCallback;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes this instance.
        /// </summary>
        protected override void Execute()
        {
            // Only starts the chain: the remaining steps run inside device read and write
            // callbacks, and the job's result is set later through _AsyncResult rather than by
            // this method's return.
            ReadMaintenance();
        }

        /// <summary>
        /// This start point of download
        /// </summary>
        public void DownloadStart()
        {
            // Captured by the result callback and passed to Complete; stays true if EndDownload
            // never assigns it, and turns false when EndDownload fails.
            var downloadResult = true;

            try
            {
                // Collects the names that pass the value filter in the read callback; this list,
                // not dpiReadParameters, is what BeginDownload receives.
                var downloadableItems = new DpiList<ReadSpecifier>();

                // Without a device configuration there is no download section to read, so the job
                // completes with false.
                if (_Device == null || _Device.FDADeviceConfiguration == null)
                {
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                //Get the device download list sections
                var downloadSection = _Device?.FDADeviceConfiguration?.GetSection(_DownloadSection);

                // A missing section or missing children means nothing can be listed for download;
                // the job switches maintenance mode back off when it switched it on and completes
                // with false.
                if (downloadSection == null || downloadSection.Children == null)
                {
                    _Logger.Error("JobDownloadParameters::Execute:Failed to get Get download section for the Name, unable to get download section");
                    if (!_IsMaintOnEnabled)
                    {
                        WriteMaintenanceValueToDevice(0);
                    }
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                //Get all download groups from the download section
                var operationContext = new OperationContext
                {
                    OperationMode = OperationMode.OfflineOperation,
                    Priority = Priorities.High
                };

                // Read request for every named child of the section. Null children are skipped
                // with a log entry and the rest are read by name, so a section with children a,
                // null and b yields a read of a and b.
                DpiList<ReadSpecifier> dpiReadParameters = new DpiList<ReadSpecifier>();

                foreach (var downloadParameter in downloadSection.Children)
                {
                    if (downloadParameter == null)
                    {
                        _Logger.Error("JobDownloadParameters::Execute:Failed to get download group defination is null");
                        continue;
                    }

                    // Only the child's name is carried into the request; the same names come back
                    // in the response and are reused for the download list.
                    dpiReadParameters.Add(new ReadSpecifier(downloadParameter.Name));
                }

                // Checked before the device read is issued; a cancellation here throws into the
                // outer catch, which restores maintenance and completes with false.
                ThrowIfCancellationRequested();

                //Get the download parameters and then download it
                _Device?.Read(operationContext, dpiReadParameters, response =>
                {
                    // A single bad status anywhere in the response aborts the whole download; the
                    // job switches maintenance mode back off when it switched it on and completes
                    // with false.
                    if (response.Find(R => R.IsStatusBad()) != null)
                    {
                        if (!_IsMaintOnEnabled)
                        {
                            WriteMaintenanceValueToDevice(0);
                        }
                        (_AsyncResult as AsyncOperation<object>).Complete(false);
                        return;
                    }

                    // Chooses what to download from the values just read: the five named settings
                    // below are sent only when their value is not 0, and every other name only
                    // when its value's data type is not Null.
                    foreach (var readResult in response)
                    {
                        if (readResult.Name.Equals("alarm1_point") || readResult.Name.Equals("alarm2_point") ||
                            readResult.Name.Equals("alarm_delay_time") || readResult.Name.Equals("suppres_value") ||
                            readResult.Name.Equals("lcd_backlight"))
                        {
                            // Compares the value's text with "0", so alarm_delay_time read as 0
                            // stays out of the download while a reading of 30 adds it.
                            if (readResult.Value.Value.ToString() != "0")
                            {
                                downloadableItems.Add(new ReadSpecifier(readResult.Name));
                            }
                        }
                        else
                        {
                            // The data type is compared as text, so items whose value carries the
                            // Null data type are left out of the download.
                            if (readResult.Value.DataType.ToString() != "Null")
                            {
                                downloadableItems.Add(new ReadSpecifier(readResult.Name));
                            }
                        }
                    }

                    // Checked again because the read callback can arrive after the job was
                    // cancelled; a cancelled job ends here as the bad status above does.
                    try
                    {
                        ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException operationCanceledException)
                    {
                        _Logger.Exception(string.Format("JobDownloadParameters::Execute:Exception occured during the download operation. Exception Message => {0}", operationCanceledException.Message), operationCanceledException);
                        if (!_IsMaintOnEnabled)
                        {
                            WriteMaintenanceValueToDevice(0);
                        }
                        (_AsyncResult as AsyncOperation<object>).Complete(false);
                        return;
                    }

                    // Starts the transfer under a fresh transaction Guid and keeps the handle for
                    // Cancel. The four lambdas that follow handle progress, abort, error and the
                    // final result, and only the last of them completes the job.
                    _DeviceAsyncResult = _Device.BeginDownload(Guid.NewGuid(), downloadableItems,
                                                               progress =>
                                                               {
                                                                   // Progress is converted to the caller's ProgressInfo
                                                                   // type, keeping the same percentage, transaction id
                                                                   // and message.
                                                                   var progressInfo = new ProgressInfo(progress.PercentComplete, progress.TransactionId);
                                                                   progressInfo.Message = progress.Message;
                                                                   if (_ProgressCallBack == null)
                                                                   {
                                                                       return;
                                                                   }

                                                                   // Progress notices are forwarded as they arrive and
                                                                   // do not affect the job's result.
                                                                   _ProgressCallBack.Invoke(progressInfo);
                                                               }, abortMessage =>
                                                               {
                                                                   if (_AbortCallBack == null)
                                                                   {
                                                                       return;
                                                                   }

                                                                   // Only the abort details are passed on, wrapped in
                                                                   // the caller-side AbortMessage type; the job is not
                                                                   // completed here.
                                                                   _AbortCallBack.Invoke(new AbortMessage(abortMessage.Details));
                                                               }, errorMessage =>
                                                               {
                                                                   if (_ErrorCallback == null)
                                                                   {
                                                                       return;
                                                                   }

                                                                   _ErrorCallback.Invoke(errorMessage);
                                                               }, resultCallback =>
                                                               {
                                                                   try
                                                                   {
                                                                       // EndDownload is called inside the result callback
                                                                       // with the callback's own result, which is set even
                                                                       // before BeginDownload has returned its handle.
                                                                       downloadResult = _Device.EndDownload(resultCallback);
                                                                   }
                                                                   catch (DpiAsyncOperationCancelledException dpiAsyncOperationCancelledException)
                                                                   {
                                                                       // A cancelled transfer completes the job with false,
                                                                       // and maintenance mode is switched back off when
                                                                       // this job switched it on.
                                                                       _Logger.Exception(
                                                                           string.Format(
                                                                               "JobDownloadParameters::Execute:Exception occured during the upload operations. Exception Message => {0}",
                                                                               dpiAsyncOperationCancelledException.Message), dpiAsyncOperationCancelledException);
                                                                       if (!_IsMaintOnEnabled)
                                                                       {
                                                                           WriteMaintenanceValueToDevice(0);
                                                                       }
                                                                       (_AsyncResult as AsyncOperation<object>).Complete(false);
                                                                       return;
                                                                   }
                                                                   catch (Exception exception)
                                                                   {
                                                                       // Any other failure to end the transfer counts as
                                                                       // a failed download.
                                                                       _Logger.Exception(string.Format("JobDownloadParameters::Execute:Exception occured during the download operation. Exception Message => {0}", exception.Message), exception);
                                                                       // Unlike the cancelled case, this path falls
                                                                       // through, so the maintenance restore and the
                                                                       // completion below run once for both success and
                                                                       // failure.
                                                                       downloadResult = false;
                                                                   }
                                                                   if (!_IsMaintOnEnabled)
                                                                   {
                                                                       WriteMaintenanceValueToDevice(0);
                                                                   }

                                                                   (_AsyncResult as AsyncOperation<object>).Complete(downloadResult);
                                                               }, null);
                }, null, null);
            }
            catch (Exception exception)
            {
                // Any exception while setting up the read or download completes the job with false
                // after logging; maintenance mode is switched back off when this job switched it on.
                _Logger.Exception(string.Format("JobDownloadParameters::Execute:Exception occured during the download operation. Exception Message => {0}", exception.Message), exception);
                if (!_IsMaintOnEnabled)
                {
                    WriteMaintenanceValueToDevice(0);
                }
                (_AsyncResult as AsyncOperation<object>).Complete(false);
            }
        }

        /// <summary>
        /// Reads the live maintenance and write protection values and decides whether the download
        /// may start and whether maintenance must be switched on first. Every failure in the read
        /// callback completes the job with false before anything is written.
        /// </summary>
        public void ReadMaintenance()
        {
            DpiList<ReadSpecifier> dpiReadParameters = new DpiList<ReadSpecifier>();
            dpiReadParameters.Add(new ReadSpecifier("mainte_on_off"));
            dpiReadParameters.Add(new ReadSpecifier("write_protection"));
            // Everything after this read, including DownloadStart, is driven from this callback.
            _Device.Read(new OperationContext { OperationMode = OperationMode.RealTimeOperation },
                        dpiReadParameters, (readResponse) =>
            {
                if (readResponse == null)
                {
                    _Logger.Error("JobDownloadParameters :: ReadMaintenance : readResponse is null");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                // Each value is found by name, so the order of the response does not matter.
                ReadResult resultItem = readResponse.Find(R => R.Name.Equals("mainte_on_off"));

                ReadResult resultItemWrite = readResponse.Find(R => R.Name.Equals("write_protection"));

                // Both values must be present, otherwise the job stops here and completes with
                // false.
                if ((resultItem == null) || (resultItem.GetValue() == null) || (resultItemWrite == null) || (resultItemWrite.GetValue() == null))
                {
                    _Logger.Error("JobDownloadParameters :: ReadMaintenance : resultItem,resultItemWrite is null");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                // The value is parsed from its text. "0" means maintenance is off and leads to a
                // write of 1; "1" or any other integer counts as already on; non-numeric text ends
                // the job with false.
                if (!Int32.TryParse(resultItem.GetValue().ToString(), out _MaintenanceMode))
                {
                    _Logger.Error("JobDownloadParameters :: ReadMaintenance : resultItem is null");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                // Parsed the same way; only the exact value 1 blocks the download, so 0 or 2 let
                // it continue.
                if (!Int32.TryParse(resultItemWrite.GetValue().ToString(), out _WriteProtection))
                {
                    _Logger.Error("JobDownloadParameters :: ReadMaintenance : resultItemWrite is null");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                // The message text is fetched before the write protection check, so a missing
                // resource string ends the job with false even when the device is not protected.
                var writeProtectedMessage = _Device.ResourceProvider.GetString("writepopup_lbl");
                if (writeProtectedMessage == null)
                {
                    _Logger.Error("JobDownloadParameters :: ReadMaintenance : WriteProtectedMessage is null");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    return;
                }

                // A write protection value of 1 ends the job as completed with false and shows a
                // modal message; nothing is written to the device.
                if (_WriteProtection == 1)
                {
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    // Complete runs before the modal message box, so the result is already set
                    // while the box blocks this callback until it is closed.
                    MessageBox.Show(writeProtectedMessage, "SDWL-1 Device DTM", MessageBoxButtons.OK);
                    return;
                }
                if (_MaintenanceMode == 0)
                {
                    // Maintenance is off, so it is switched on first. DownloadStart then runs from
                    // the write callback only if the write succeeds, and _IsMaintOnEnabled stays
                    // false so the download's exit paths write 0 again.
                    WriteMaintenanceValue(1);
                }
                else
                {
                    // Maintenance was already on, so this flag stops the restore steps from
                    // switching it off when the download ends.
                    _IsMaintOnEnabled = true;
                    DownloadStart();
                }
            }, null, null);
        }


        /// <summary>
        /// Writes mainte_on_off and, for a value of 1 that the device accepts, continues to
        /// DownloadStart. A missing response or a bad result completes the job with false; for any
        /// other value a successful write does nothing further.
        /// </summary>
        public void WriteMaintenanceValue(int value)
        {
            DpiList<WriteSpecifier> dpiWriteParameters = new DpiList<WriteSpecifier>();
            // The value is sent as an IntValue under the same parameter name that ReadMaintenance
            // reads.
            dpiWriteParameters.Add(new WriteSpecifier("mainte_on_off", new IntValue(value)));

            _Device.Write(new OperationContext { OperationMode = OperationMode.RealTimeOperation },
                            dpiWriteParameters, (writeResponse) =>
                            {
                                if (writeResponse == null)
                                {
                                    _Logger.Error("JobDownloadParameters :: WriteMaintenanceValue : writeResponse is null");
                                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                                    return;
                                }
                                WriteResult resultItem = writeResponse.Find(R => R.Name.Equals("mainte_on_off"));
                                // A missing or bad write result stops the chain, so the download
                                // never starts and the job completes with false.
                                if (resultItem == null || resultItem.IsStatusBad())
                                {
                                    _Logger.Error("JobDownloadParameters :: WriteMaintenanceValue : writeResponse is null");
                                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                                    return;
                                }
                                if (value == 1)
                                {
                                    DownloadStart();
                                }
                            }, null, null);
        }

        /// <summary>
        /// Same write as WriteMaintenanceValue, but used for the restore steps. Its callback only
        /// logs a missing or bad result and never completes the job or starts anything, so it can
        /// follow a Complete call without changing the outcome.
        /// </summary>
        public void WriteMaintenanceValueToDevice(int value)
        {
            DpiList<WriteSpecifier> dpiWriteParameters = new DpiList<WriteSpecifier>();
            dpiWriteParameters.Add(new WriteSpecifier("mainte_on_off", new IntValue(value)));

            _Device.Write(new OperationContext { OperationMode = OperationMode.RealTimeOperation },
                            dpiWriteParameters, (writeResponse) =>
                            {
                                if (writeResponse == null)
                                {
                                    _Logger.Error("JobDownloadParameters :: WriteMaintenanceValue : writeResponse is null");
                                    return;
                                }
                                WriteResult resultItem = writeResponse.Find(R => R.Name.Equals("mainte_on_off"));
                                if (resultItem == null || resultItem.IsStatusBad())
                                {
                                    _Logger.Error("JobDownloadParameters :: WriteMaintenanceValue : writeResponse is null");
                                    return;
                                }

                            }, null, null);
        }
        /// <summary>
        /// Cancel this job.
        /// </summary>
        public override void Cancel()
        {
            // _DeviceAsyncResult is null until BeginDownload has returned, so a job cancelled
            // during the maintenance or read steps only runs base.Cancel.
            if (_Device == null || _DeviceAsyncResult == null)
            {
                base.Cancel();
                return;
            }

            // Stops the running transfer through the device before the base cancellation runs.
            _Device.CancelUploadDownload(_DeviceAsyncResult);

            base.Cancel();
        }

        /// <summary>
        /// Dispose managed resources
        /// </summary>
        /// <param name="isDisposed">The is disposed.</param>
        protected override void Dispose(bool isDisposed)
        {
            // When disposing, the device, logger and callbacks are released so the job no longer
            // holds references to them; base.Dispose runs in both cases.
            if (isDisposed)
            {
                _Device = null;
                _Logger = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
                _ErrorCallback = null;
            }

            base.Dispose(isDisposed);
        }

        #endregion
    }
}
