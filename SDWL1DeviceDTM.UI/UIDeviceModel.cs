using System;
using System.Windows.Controls;
using DeviceSDWL1Device.Controls;
using uDPI.Core;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDTM.Core;
using uDTM.DataTypes;
using uDTMBase.Common;
using uDTMBase.DeviceDtm.DeviceModel;
using uDTM.Common;
using System.IO;
using uDPI.Common;

namespace SDWL1DeviceDTM.UI
{
    /// <summary>
    /// Drives the device view for the host: builds the device and view on load, disposes the device
    /// on unload, and forwards online, language and upload changes to them.
    /// </summary>
    public class UIDeviceModel : IUDeviceDtmUIModel, IDisposable
    {
        #region Private Members
        private IClientDevice _Device;
        private ILogger _Log;
        private DtmInfo _DtmInfo;
        private IUDtmUIConnector _DtmUIConnector;

        private IDeviceUIView _View;

        /// <summary>
        /// Operation Mode
        /// </summary>
        public uDPI.Common.OperationMode OperationMode { get; set; }

        /// <summary>
        /// ProgressBar
        /// </summary>
        private System.Windows.Threading.DispatcherObject _ProgressBar;

        #endregion

        #region public methods


        /// <summary>
        /// Initializes a new instance of the <see cref="UIDeviceModel"/> class.
        /// </summary>
        /// <param name="dtmUIConnector">The instance of udtmUIConnector<see cref="IUDtmUIConnector"/></param>
        public UIDeviceModel(IUDtmUIConnector dtmUIConnector)
        {
            _DtmUIConnector = dtmUIConnector;
        }

        /// <summary>
        /// intializes the logger for the DTM life time
        /// </summary>
        /// <returns> return a ILogger instace.</returns>
        public ILogger InitializeLogger()
        {
            string logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SDWL1DeviceDTM");
            // The ProgressBar is never shown; its Dispatcher is used in BeginLoadDeviceUI, so this
            // method must run on the UI thread, and before any load.
            _ProgressBar = new ProgressBar();
            _Log = new Logger("uDPI", logFolderPath);           

            return _Log;
        }

        /// <summary>
        /// Updates the UI according to dtm operatio mode when the device dtm UI started.
        /// </summary>
        /// <param name="onlineState">true when the DTM is online</param>
        public void OnlineStateChanged(bool onlineState)
        {
            if (_View != null)
            {
                _View.OnOnlineStateChanged(onlineState);
            }

            if (_Device != null)
            {
                _Device.OnOnlineStateChange(onlineState);
            }
        }

        /// <summary>
        /// Updates the UI according to language selected.
        /// </summary>
        /// <param name="languageId">System.Int32</param>
        /// <returns>Returns status code true or false</returns>
        public bool LanguageChanged(int languageId)
        {
            if (_Device == null || _Device.ResourceProvider == null || _Device.DeviceDefinition == null)
            {
                // _Log is set only in InitializeLogger; calling this before that throws here
                // instead of logging.
                _Log.Error("UIDeviceModel::LanguageChanged: Failed to update the language, Device instance is null", LogType.FileOnly);
                return false;
            }

            if (_Device.DeviceDefinition.SupportedLanguages == null || _Device.DeviceDefinition.SupportedLanguages.Lanuguages == null)
            {
                _Log.Error("UIDeviceModel::LanguageChanged: Failed to update the language, Supported language is not defined for loaded device dtm", LogType.FileOnly);
                return false;
            }

            // Language codes are stored as strings, so the numeric id is compared in its decimal
            // text form, e.g. 1033 matches the code "1033".
            Language language = _Device.DeviceDefinition.SupportedLanguages.Lanuguages.Find(L => L.Code.Equals(languageId.ToString()));
            if (language == null || language.Culture == null)
            {
                _Log.Error(string.Format("UIDeviceModel::LanguageChanged: Failed to update the language, Unable to get the Culture code for language Id {0}", languageId), LogType.FileOnly);
                return false;
            }

            _Device.ResourceProvider.LoadLanguageCulture(language.Culture);          
            return true;
        }

        /// <summary>
        /// Informs the FDT application interface that the device was disconnected without the DTM
        ///  performing a disconnect, for example when the physical plug was removed accidentally.
        /// </summary>
        /// <param name="isOnlyConnection">System.Boolean</param>
        /// <returns>returns true or fales</returns>
        public bool OnDeviceDisconnect(bool isOnlyConnection)
        {
            return true;
        }

        /// <summary>
        /// Updates the view after a succesful upload
        /// </summary>
        /// <param name="uploadSuccess">Upload true or false</param>
        public void OnUploadFinished(bool uploadSuccess)
        {
            if (_View != null)
            {
                _View.Refresh();
            }
        }

        /// <summary>
        /// GetDtmBOConnector to BO application
        /// </summary>
        /// <returns>SDWL1DeviceDTMBOConnector connector object.</returns> 
        public IUDtmBOConnector GetDtmBOConnector()
        {
            return new SDWL1DeviceDTMBOConnector(this);
        }

        /// <summary>
        /// begin asynchronous operation for loading UI
        /// </summary>
        /// <param name="invokeId">unique Identification for the call back for the asynchronous operation</param>
        /// <param name="dtmInfo">DtmInfo <see cref="DtmInfo"/></param>
        /// <param name="menu">current menu name</param>
        /// <param name="loadViewCallback">Delegate to handle call backs <see cref="LoadViewCallback"/></param>
        /// <param name="callBack">The instance of AsyncCallback<see cref="AsyncCallback"/></param>
        /// <param name="asyncState">the properties which are required to be set when this call goes to callback</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginLoadDeviceUI(string invokeId, DtmInfo dtmInfo, string menu, LoadViewCallback loadViewCallback, AsyncCallback callBack, object asyncState)
        {
            // The delegate runs on the calling (UI) thread and waits for the work it hands to the
            // UI dispatcher, so its result is the outcome of the load; the view itself reaches
            // the caller through loadViewCallback.
            Func<bool> dtmLoadView = delegate
            {
                bool result = false;

                // Device and view are created on the UI thread because the views are WPF controls;
                // Background priority lets pending rendering and input run first.
                _ProgressBar.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    if (InitializeDevice(dtmInfo))
                    {
                        // The "About" menu gets its own view; any other menu name loads the full
                        // device view.
                        if (menu == "About")
                        {
                            _View = new AboutView(_Device, _Log, dtmInfo, this.OperationMode);
                        }
                        else
                        {
                            _View = new DeviceUIView(_Device, _Log, dtmInfo, dtmInfo.Version);
                        }

                        result = _View.Initialize(menu);
                        if (result)
                        {
                            loadViewCallback(_View);                         
                        }
                        else
                        {
                            // Every failure path still calls loadViewCallback with null, so the
                            // host never waits forever for a view.
                            _Device.ShowMessageBox("Failed to initialize the view");
                            loadViewCallback(null);
                        }
                    }
                    else
                    {
                        _Log.Error("UIDeviceModel::BeginLoadDeviceUI: Failed to initialize the view,InitializeDevice failed.", LogType.FileOnly);
                        loadViewCallback(null);
                    }
                }));
                return result;
            };

            // The load result is handed back through a delegate passed as the async state, so the
            // End method can recover it and call EndInvoke.
            bool loaded = dtmLoadView();
            Func<bool> loadResult = () => loaded;
            return loadResult.BeginInvoke(callBack, loadResult);
        }

        /// <summary>
        /// Method to end asynchronous operation for loading UI
        /// </summary>
        /// <param name="asyncResult"><see cref="IAsyncResult"/> reference to state of the asynchronous operation</param>
        /// <returns>bool</returns>
        public bool EndLoadDeviceUI(IAsyncResult asyncResult)
        {
            // This only works with an IAsyncResult returned by BeginLoadDeviceUI; any other
            // AsyncState gives a null delegate and throws.
            return (asyncResult.AsyncState as Func<bool>).EndInvoke(asyncResult);
        }

        /// <summary>
        /// begin asynchronous operation for unloading UI
        /// </summary>
        /// <param name="invokeId">unique Guid for the call back for the asynchronous operation</param>
        /// <param name="callBack">The instance of AsyncCallback<see cref="AsyncCallback"/></param>
        /// <param name="asyncState">the properties which are required to be set when this call goes to callback</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginUnloadDeviceUI(Guid invokeId, AsyncCallback callBack, object asyncState)
        {
            // Only the device is disposed here; the view is left alive until Dispose.
            Func<bool> dtmUnloadView = delegate
            {
                if (_Device != null)
                {
                    _Device.Dispose();
                    _Device = null;
                }
                return true;
            };

            return dtmUnloadView.BeginInvoke(callBack, dtmUnloadView);
        }

        /// <summary>
        /// Method to end asynchronous operation for unloading UI
        /// </summary>
        /// <param name="asyncResult"><see cref="IAsyncResult"/> reference to state of the asynchronous operation</param>
        /// <returns>bool</returns>
        public bool EndUnloadDeviceUI(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<bool>).EndInvoke(asyncResult);
        }
        #endregion

        #region private
        /// <summary>
        /// Get DTM assembly information
        /// </summary>
        /// <returns>AssemblyPackageInformation assembly object</returns>
        private AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            // Fixed package name, version and key token; _DtmInfo must already be set, which
            // InitializeDevice does just before calling this.
            return new AssemblyPackageInformation("DeviceSDWL1Device.Package", "1.0.3.0", "1ea0aff21333019e", _DtmInfo.Path);
        }

        /// <summary>
        /// Method to Initialize the device
        /// </summary>
        /// <param name="dtmInfo">DtmInfo reference <see cref="DtmInfo"/></param>
        /// <returns>bool</returns>
        private bool InitializeDevice(DtmInfo dtmInfo)
        {           
            if (dtmInfo == null)
            {
                return false;
            }

            this._DtmInfo = dtmInfo;
            AssemblyPackageInformation assemblyPackageInfo = GetPackageAssemblyInfo();
            // The frame reads DtmInfo from the host in its constructor, so it needs a connector
            // and logger already in place.
            SDWL1DeviceDTMFrameUi genericFrame = new SDWL1DeviceDTMFrameUi(_DtmUIConnector, _Log);
            _Device = DeviceFactory.CreateDevice(_DtmInfo.LanguageID, _DtmInfo.Name, assemblyPackageInfo, genericFrame);

            if (_Device == null)
            {
                _Log.Error("UIDeviceModel::Initialize:Failed to create the IClient Device instance, devicefactory return null", LogType.FileOnly);
                return false;
            }

            bool status = _Device.Initialize();
            if (!status)
            {
                _Log.Error("UIDeviceModel :: InitializeDevice: Build Device Failed.", LogType.FileOnly);
            }

            return status;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {

            Dispose(true);

        }

        private void Dispose(bool isDisposable)
        {

            if (isDisposable)
            {
                // The view is disposed before the device it was built on.
                if (_View != null)
                {
                    _View.Dispose();
                    _View = null;
                }
                if (_Device != null)
                {
                    _Device.Dispose();
                    _Device = null;
                }
                _DtmInfo = null;
                _Log = null;
            }

        }

        #endregion
    }
}
