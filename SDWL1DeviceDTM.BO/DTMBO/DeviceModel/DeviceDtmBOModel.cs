/*
 * Runs an asynchronous Begin/End/Cancel interface on top of one device object and one job manager.
 * Initialization creates the device through DeviceFactory with an offline channel. Enabling
 * communication wraps that device in an online channel, and disabling communication tears that
 * channel down; each of these three steps runs as a delegate invoked on the thread pool. Every
 * other operation creates a job of a given type in _JobManager, passing it the shared _Device and
 * _Log, starts it, and later ends or cancels it by the Guid carried on the returned
 * AsyncOperation. BeginInitialize has to finish before the other calls, because jobs and the
 * online channel take _Device as it is when they are created.
 */
#region Using Directives
using System;
using uDTM.Common;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common.JobManager;
using uDTMBase.DeviceDtm.DeviceModel;
using uDTM.Common.DtmCommunication;
using uDPI.Communication;
using uDTM.DataTypes;
using SDWL1DeviceDTM.BO.DTMBO.Jobs;
using uDPI.Core;
using System.Collections.Generic;
#endregion
namespace SDWL1DeviceDTM.BO.DTMBO.DeviceModel
{
    /// <summary>
    /// One model owns one device instance, one logger and one job manager, and every operation
    /// below hands these same objects to its job or channel.
    /// </summary>
    public class DeviceDtmBOModel : IUDeviceDtmBOModel, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Only the logger, the job manager and the export map are built here. The device is not
        /// created until BeginInitialize runs, and the two communication objects are only stored
        /// for the channels built later. dtmPath goes to the logger and is also kept for
        /// GetPackageAssemblyInfo.
        /// </summary>
        public DeviceDtmBOModel(IOnlineCommunication deviceDtmCommunication, IOfflineCommunication offlineCommunication, string dtmPath, uint languageId)
        {
            _OnlineCommunication = deviceDtmCommunication;
            _OfflineCommunication = offlineCommunication;
            _Log = new Logger("uDPI", dtmPath);
            _DTMPath = dtmPath;
            _JobManager = new JobManager();
            _LanguageID = languageId;
            InitializeExportItemMap();
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Starts device creation on a thread-pool thread and returns at once. The delegate itself
        /// is passed as the async state so that EndInitialize can take it back out of AsyncState
        /// and call EndInvoke. As a result, the callback also sees the delegate as AsyncState, not
        /// the caller's asyncState.
        /// </summary>
        public IAsyncResult BeginInitialize(string dtmName, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState)
        {
            Func<string, bool> initialize = (a) =>
            {
                //Creates Device Instance Directly
                var assemblyInfo = GetPackageAssemblyInfo();
                // The offline channel is built before the device exists and is handed to the
                // factory. It gets its Device back-reference only at the end of this lambda, after
                // initialization.
                var offlineCommChannel = new OfflineCommunicationChannel(_OfflineCommunication, _Log);
                _Device = DeviceFactory.CreateDevice(_LanguageID, dtmName, assemblyInfo, offlineCommChannel);

                // A null device ends the work with false and leaves _Device null, so
                // BeginEnableCommunication and every job created later would receive null.
                if (_Device == null)
                {
                    _Log.Error("DeviceDtmBOModel::BeginInitialize:Failed to create the device instance, device factory return null");
                    return false;
                }

                // A false result is logged but does not return early: the channel is still
                // registered and linked below, and EndInitialize then reports false.
                bool result = _Device.Initialize();

                if (result == false)
                {
                    _Log.Error("DeviceDtmBOModel::BeginInitialize:Device initialization failed, return false");
                }

                if (_Device == null)
                    return result;

                // Registers this same channel instance in the device's container as
                // ICommunicationChannel, so code that resolves that interface from the container
                // gets this instance.
                _Device.Container.RegisterInstanceWithLifetimeManager<ICommunicationChannel>(offlineCommChannel);
                // Completes the two-way link: the channel now refers to the device it was passed
                // into.
                offlineCommChannel.Device = _Device;

                return result;
            };

            //Call Begin Initialize Async.
            return initialize.BeginInvoke(dtmName, callback, initialize);
        }

        /// <summary>
        /// Blocks until the lambda finishes and returns its bool; EndInvoke rethrows any exception
        /// raised inside the lambda. An IAsyncResult not produced by BeginInitialize makes the
        /// as-cast null, and the call then throws NullReferenceException.
        /// </summary>
        public bool EndInitialize(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<string, bool>).EndInvoke(asyncResult);
        }

        #endregion

        #region EnableCommunication

        /// <summary>
        /// Needs BeginInitialize to have completed, because the online channel is built with
        /// _Device as it is when the lambda runs. Each call replaces _OnlineCommChannel with a new
        /// channel.
        /// </summary>
        public IAsyncResult BeginEnableCommunication(AsyncCallback callback, object asyncState)
        {
            //Anonymous method to establish communication

            Func<bool> enableComm = () =>
            {
                _OnlineCommChannel = new OnlineCommunicationChannel(_Device, _OnlineCommunication, _Log);
                // The inner begin and end are called back to back, so the wait happens on this
                // pool thread rather than on the caller's. A null end result counts as failure and
                // yields false.
                var result = _OnlineCommChannel.BeginEnableCommunication(null, null, null);
                if (_OnlineCommChannel.EndEnableCommunication(result) == null)
                {
                    _Log.Error("DeviceDtmBOModel::BeginEnableCommunication:Failed to establish communication with device model, return false");
                    return false;
                }
                return true;
            };

            // As with initialization, the delegate is the async state that EndEnableCommunication
            // casts back to call EndInvoke.
            return enableComm.BeginInvoke(callback, enableComm);
        }


        public bool EndEnableCommunication(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<bool>).EndInvoke(asyncResult);
        }

        #endregion

        #region Validate Device

        /// <summary>
        /// This shows the job pattern used by the operations below. CreateJob receives the job type
        /// followed by the arguments in the order written, the result is cast with as, and only a
        /// job of the expected type is started. If creation yields null or another type, null is
        /// returned and no callback will run.
        /// </summary>
        public IAsyncResult BeginValidateDevice(Guid invokeId, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobDeviceValidation = _JobManager.CreateJob(typeof(JobDeviceValidation), invokeId, _JobManager, _Device, _Log, errorCallback) as JobDeviceValidation;
            if (jobDeviceValidation != null)
            {
                asyncResult = _JobManager.BeginJob(jobDeviceValidation.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        /// <summary>
        /// The Guid on the AsyncOperation identifies the job in the job manager. The result object
        /// is unboxed to bool, so a null result throws NullReferenceException and a result of
        /// another type throws InvalidCastException.
        /// </summary>
        public bool EndValidateDevice(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (bool)_JobManager.EndJobWithResult(guid);
        }

        /// <summary>
        /// Cancellation is forwarded by the same Guid. A handle that is not an AsyncOperation makes
        /// the cast null, and reading Id then throws NullReferenceException.
        /// </summary>
        public void CancelValidateDevice(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }

        /// <summary>
        /// Requires BeginEnableCommunication to have set _OnlineCommChannel first. The lambda
        /// returns true once the channel's end call returns, so EndDisableCommunication either
        /// returns true or rethrows.
        /// </summary>
        public IAsyncResult BeginDisableCommunication(AsyncCallback callback, object asyncState)
        {
            Func<bool> disableComm = () =>
            {
                var result = _OnlineCommChannel.BeginDisableCommunication(null, null, null);
                _OnlineCommChannel.EndDisableCommunication(result);
                return true;
            };
            return disableComm.BeginInvoke(callback, disableComm);
        }

        public bool EndDisableCommunication(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<bool>).EndInvoke(asyncResult);
        }

        #endregion

        #region Dispose DeviceModel data
        /// <summary>
        /// Releases the job manager, both communication objects, the online channel, the device and
        /// the logger; the export map, the path and the language id are left as they are. Any Begin
        /// call made afterwards works with null fields.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the true branch does anything, so a call with false releases nothing. Of the
        /// objects held, only the device is disposed; the other references are simply dropped.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable == true)
            {
                _JobManager = null;
                _OnlineCommunication = null;
                _OfflineCommunication = null;
                _OnlineCommChannel = null;
                // Disposing twice does nothing more, because _Device is already null the second
                // time.
                if (_Device != null)
                {
                    _Device.Dispose();
                }

                _Device = null;
                _Log = null;
            }
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Unlike the other cancel methods, this one checks its argument: null, or any handle that
        /// is not an AsyncOperation&lt;bool&gt;, throws before Cancel is called. The cancel goes
        /// straight to the operation rather than through the job manager.
        /// </summary>
        public void CancelDisconnect(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("CancelDisConnect : Argument asyncResult  is null.");
            }

            if (!(asyncResult is AsyncOperation<bool>))
            {
                throw new InvalidCastException("CancelDisConnect : Argument asyncResult is not a AsyncOperation<bool> type.");
            }

            (asyncResult as AsyncOperation<bool>).Cancel();
        }

        /// <summary>
        /// Combines a fixed package name, version string and token with the DTM path.
        /// DeviceFactory.CreateDevice receives this together with the language id and the DTM name.
        /// </summary>
        private AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            return new AssemblyPackageInformation("DeviceSDWL1Device.Package", "1.0.3.0", "1ea0aff21333019e", _DTMPath);
        }

        #endregion

        #region Print
        /// <summary>
        /// funcCallID and operationMode are passed to the print job together with the progress,
        /// abort and error callbacks. EndPrint casts the job's result to DocumentVariables.
        /// </summary>
        public IAsyncResult BeginPrint(int funcCallID, OperationMode operationMode, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobPrintDataset = _JobManager.CreateJob(typeof(JobPrintParameters), _JobManager, funcCallID, _Device, operationMode, _Log, progressCallBack, abortCallBack, errorCallBack) as JobPrintParameters;
            if (jobPrintDataset != null)
            {
                asyncResult = _JobManager.BeginJob(jobPrintDataset.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DocumentVariables EndPrint(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DocumentVariables)_JobManager.EndJobWithResult(guid);
        }

        public void CancelPrint(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }
        #endregion

        #region OnlineCompare
        /// <summary>
        /// Online compare takes no error callback; only the progress and abort callbacks reach the
        /// job.
        /// </summary>
        public IAsyncResult BeginOnlineCompare(ProgressCallback progressCallBack, AbortCallback abortCallBack, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobOnlineCompare = _JobManager.CreateJob(typeof(JobOnlineCompare), _JobManager, _Device, _Log, progressCallBack, abortCallBack) as JobOnlineCompare;
            if (jobOnlineCompare != null)
            {
                asyncResult = _JobManager.BeginJob(jobOnlineCompare.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public OnlineCompareResult EndOnlineCompare(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (OnlineCompareResult)_JobManager.EndJobWithResult(guid);
        }

        public void CancelOnlineCompare(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }
        #endregion

        #region Read
        /// <summary>
        /// context and itemsToRead are handed to the read job as given, and EndRead casts the job's
        /// result to string.
        /// </summary>
        public IAsyncResult BeginRead(string context, string itemsToRead, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobDeviceRead = _JobManager.CreateJob(typeof(JobDeviceRead), _JobManager, context, itemsToRead, _Device, _Log) as JobDeviceRead;
            if (jobDeviceRead != null)
            {
                asyncResult = _JobManager.BeginJob(jobDeviceRead.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public string EndRead(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (string)_JobManager.EndJobWithResult(guid);
        }

        public void CancelRead(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }
        #endregion

        #region Write
        /// <summary>
        /// Has the same shape as BeginRead but creates the write job, and EndWrite also returns the
        /// job's result as a string.
        /// </summary>
        public IAsyncResult BeginWrite(string context, string itemToWrite, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobDeviceWrite = _JobManager.CreateJob(typeof(JobDeviceWrite), _JobManager, context, itemToWrite, _Device, _Log) as JobDeviceWrite;
            if (jobDeviceWrite != null)
            {
                asyncResult = _JobManager.BeginJob(jobDeviceWrite.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public string EndWrite(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (string)_JobManager.EndJobWithResult(guid);
        }

        public void CancelWrite(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }
        #endregion

        #region GetParameters
        /// <summary>
        /// The get-parameters job receives applicationDomain and the export map built in
        /// InitializeExportItemMap.
        /// </summary>
        public IAsyncResult BeginGetParameters(string applicationDomain, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobGetParameters = _JobManager.CreateJob(typeof(JobGetParameters), _JobManager, applicationDomain, _ExportItemMap, _Device, _Log) as JobGetParameters;
            if (jobGetParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobGetParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmVariables EndGetParameters(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmVariables)_JobManager.EndJobWithResult(guid);
        }

        /// <summary>
        /// The set-parameters job takes the caller's DtmVariables and error callback, and
        /// EndSetParameters unboxes its result to bool.
        /// </summary>
        public IAsyncResult BeginSetParameters(DtmVariables dtmVariables, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobSetParameters = _JobManager.CreateJob(typeof(JobSetParameters), _JobManager, _Device, dtmVariables, errorCallback, _Log) as JobSetParameters;
            if (jobSetParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobSetParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public bool EndSetParameters(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (bool)_JobManager.EndJobWithResult(guid);
        }

        #endregion

        #region GetDeviceStatus
        /// <summary>
        /// The status job needs only the device and the log, and EndGetDeviceStatus casts its
        /// result to DeviceStatusConfiguration.
        /// </summary>
        public IAsyncResult BeginGetDeviceStatus(AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobGetDeviceStatus = _JobManager.CreateJob(typeof(JobGetDeviceStatus), _JobManager, _Device, _Log) as JobGetDeviceStatus;
            if (jobGetDeviceStatus != null)
            {
                asyncResult = _JobManager.BeginJob(jobGetDeviceStatus.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DeviceStatusConfiguration EndGetDeviceStatus(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DeviceStatusConfiguration)_JobManager.EndJobWithResult(guid);
        }

        #endregion

        #region SingleDeviceDataOperations
        /// <summary>
        /// This method and BeginGetSingleInstanceItemList create the same job type with the same
        /// arguments, so both end with a DtmItemInfoList built from the export map.
        /// </summary>
        public IAsyncResult BeginGetSingleDeviceDataItemList(AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobGetDeviceInstanceParameters = _JobManager.CreateJob(typeof(JobGetDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log) as JobGetDeviceInstanceParameters;
            if (jobGetDeviceInstanceParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobGetDeviceInstanceParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmItemInfoList EndGetSingleDeviceDataItemList(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmItemInfoList)_JobManager.EndJobWithResult(guid);
        }

        /// <summary>
        /// BeginSingleInstanceRead builds an identical read job, with itemConfig passed after the
        /// log.
        /// </summary>
        public IAsyncResult BeginSingleDeviceDataRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobReadDeviceInstanceParameters = _JobManager.CreateJob(typeof(JobReadDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobReadDeviceInstanceParameters;
            if (jobReadDeviceInstanceParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobReadDeviceInstanceParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmItemList EndSingleDeviceDataRead(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(guid);
        }

        /// <summary>
        /// BeginSingleInstanceWrite builds an identical write job, with the item list passed after
        /// the log.
        /// </summary>
        public IAsyncResult BeginSingleDeviceDataWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobWriteDeviceInstanceParameters = _JobManager.CreateJob(typeof(JobWriteDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobWriteDeviceInstanceParameters;
            if (jobWriteDeviceInstanceParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobWriteDeviceInstanceParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmItemList EndSingleDeviceDataWrite(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(guid);
        }
        public IAsyncResult BeginGetSingleInstanceItemList(AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobGetDeviceInstanceParameters = _JobManager.CreateJob(typeof(JobGetDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log) as JobGetDeviceInstanceParameters;
            if (jobGetDeviceInstanceParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobGetDeviceInstanceParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmItemInfoList EndGetSingleInstanceItemList(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmItemInfoList)_JobManager.EndJobWithResult(guid);
        }

        public IAsyncResult BeginSingleInstanceRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobReadDeviceInstanceParameters = _JobManager.CreateJob(typeof(JobReadDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobReadDeviceInstanceParameters;
            if (jobReadDeviceInstanceParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobReadDeviceInstanceParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmItemList EndSingleInstanceRead(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(guid);
        }

        public IAsyncResult BeginSingleInstanceWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobWriteDeviceInstanceParameters = _JobManager.CreateJob(typeof(JobWriteDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobWriteDeviceInstanceParameters;
            if (jobWriteDeviceInstanceParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobWriteDeviceInstanceParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public DtmItemList EndSingleInstanceWrite(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(guid);
        }

        /// <summary>
        /// One cancel method serves all six single-device and single-instance operations, since
        /// each of them is identified only by its job Guid.
        /// </summary>
        public void CancelSingleDeviceDataOperation(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }
        #endregion

        #region UploadDownloadOperations
        /// <summary>
        /// invokeId comes first in the argument list, ahead of the job manager, as in
        /// BeginValidateDevice. CreateJob gets the arguments in exactly this order, so reordering
        /// them changes what the job receives.
        /// </summary>
        public IAsyncResult BeginUploadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobUploadParameters = _JobManager.CreateJob(typeof(JobUploadParameters), invokeId, _JobManager, _Device, _Log, progressCallBack, abortCallBack, errorCallback) as JobUploadParameters;
            if (jobUploadParameters != null)
            {
                asyncResult = _JobManager.BeginJob(jobUploadParameters.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public bool EndUploadRequest(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (bool)_JobManager.EndJobWithResult(guid);
        }

        public IAsyncResult BeginDownloadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = null;
            var jobDeviceDownload = _JobManager.CreateJob(typeof(JobDownloadParameters), invokeId, _JobManager, _Device, _Log, progressCallBack, errorCallback, abortCallBack) as JobDownloadParameters;
            if (jobDeviceDownload != null)
            {
                asyncResult = _JobManager.BeginJob(jobDeviceDownload.JobId, callback, asyncState);
            }
            return asyncResult;
        }

        public bool EndDownloadRequest(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            return (bool)_JobManager.EndJobWithResult(guid);
        }

        /// <summary>
        /// Shared by upload and download; both are cancelled through the job manager by Guid.
        /// </summary>
        public void CancelUploadDownloadOperation(IAsyncResult asyncResult)
        {
            Guid guid = ((asyncResult as AsyncOperation)).Id;
            _JobManager.CancelJob(guid);
        }

        #endregion

        #region ExportItemMap
        /// <summary>
        /// Maps string indexes to item names for the get-parameters job and the single-device and
        /// single-instance jobs; for example, key "3" gives "alarm1_point". Dictionary.Add throws
        /// ArgumentException on a repeated key, so a new entry needs an unused key. The names are
        /// used exactly as spelled here.
        /// </summary>
        private void InitializeExportItemMap()
        {
            _ExportItemMap = new Dictionary<string, string>();
            _ExportItemMap.Add("0", "DeviceFaultStatus");
            _ExportItemMap.Add("1", "inhibit");
            _ExportItemMap.Add("2", "alarm_reset");
            _ExportItemMap.Add("3", "alarm1_point");
            _ExportItemMap.Add("4", "alarm2_point");
            _ExportItemMap.Add("5", "alarm_delay_time");
            _ExportItemMap.Add("6", "alarm_auto_or_hold");
            _ExportItemMap.Add("7", "trouble_auto_or_hold");
            _ExportItemMap.Add("8", "alarm_limitter");
            _ExportItemMap.Add("9", "suppress_type");
            _ExportItemMap.Add("10", "suppres_value");
            _ExportItemMap.Add("11", "mainte_password_onoff");
            _ExportItemMap.Add("12", "press_correction");
            _ExportItemMap.Add("13", "lcd_backlight");
            _ExportItemMap.Add("14", "zero_follow");
        }
        #endregion

        /// <summary>
        /// Set by the initialization lambda on a pool thread and passed to every job and to the
        /// online channel. It stays null if the factory fails.
        /// </summary>
        private IServerDevice _Device = null;
        private ILogger _Log = null;
        /// <summary>
        /// Created once in the constructor and cleared in Dispose. Every job is created, started,
        /// ended and cancelled through this one instance.
        /// </summary>
        private JobManager _JobManager;
        private IOnlineCommunication _OnlineCommunication;
        private IOfflineCommunication _OfflineCommunication;
        /// <summary>
        /// Stays null until BeginEnableCommunication runs, and BeginDisableCommunication uses it
        /// without a null check.
        /// </summary>
        private IOnlineCommunicationChannel _OnlineCommChannel;
        protected string _DTMPath = string.Empty;
        /// <summary>
        /// The constructor always overwrites this default with its languageId argument.
        /// </summary>
        private uint _LanguageID = 1033;
        /// <summary>
        /// Filled once by the constructor; the same dictionary instance is passed to each job that
        /// takes it.
        /// </summary>
        Dictionary<string, string> _ExportItemMap;
    }
}
