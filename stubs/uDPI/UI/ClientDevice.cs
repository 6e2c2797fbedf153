// Stand-in for the device package runtime (uDPI), UI part: the client device of the DTM UI. It reads
// and writes parameters by name through the frame UI (IFrameUi Read/Write, which the DTM routes to its
// business object) and builds the views from the package's UI definition. WPF-free.
using System;
using System.Collections.Generic;
using System.Reflection;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Interfaces;
using uDPI.ISA100;
using uDPI.Log;
using uDPI.UI;
using uDPI.UI.Adapters;

namespace uDPI.Device
{
    /// <summary>
    /// Client device on a package description: reads and writes go through the frame UI; they run on
    /// the caller's thread (the frame's Read/Write answer at once) and have completed, callback
    /// included, when Read/Write return.
    /// </summary>
    internal class ClientDevice : DeviceBase, IClientDevice
    {
        #region Members

        private IFrameUi _FrameUi;
        private ControlFactory _ControlFactory;
        private List<IWidgetController> _WidgetCollection = new List<IWidgetController>();

        #endregion

        public ClientDevice(uint languageId, string dtmName, Assembly package, ISA100CommandConfiguration configuration, IFrameUi frameUi, ILogger logger)
            : base(languageId, dtmName, package, configuration, logger)
        {
            _FrameUi = frameUi;
            _ControlFactory = new ControlFactory(this, _DPIPackage, logger);
        }

        protected override IDeviceBase Self { get { return this; } }

        #region Properties

        public IFrameUi FrameUi { get { return _FrameUi; } }
        public IUIConfiguration UIConfiguration { get { return _DPIPackage.UI; } }
        public IControlFactory ControlFactory { get { return _ControlFactory; } }
        public List<IWidgetController> WidgetCollection { get { return _WidgetCollection; } }
        public bool IsObserver { get { return _FrameUi != null && _FrameUi.IsObserver(); } }

        #endregion

        #region Views

        /// <summary>
        /// The online state changed: the open widgets read their items again.
        /// </summary>
        public void OnOnlineStateChange(bool online)
        {
            RefreshWidgets();
        }

        /// <summary>
        /// Every open widget reads its items again.
        /// </summary>
        public void RefreshWidgets()
        {
            foreach (IWidgetController controller in _WidgetCollection.ToArray())
            {
                controller.RefreshWidgetItems();
            }
        }

        public void LaunchPopup(string popupName)
        {
            if (_FrameUi == null)
            {
                _Log.Error(string.Format("ClientDevice::LaunchPopup:Failed to launch {0}, frame UI is null", popupName));
                return;
            }
            _FrameUi.LaunchPopup(popupName);
        }

        public void LaunchMethod(string methodName)
        {
            if (_FrameUi == null)
            {
                _Log.Error(string.Format("ClientDevice::LaunchMethod:Failed to launch {0}, frame UI is null", methodName));
                return;
            }
            _FrameUi.LaunchMethod(methodName);
        }

        public MessageBoxResult ShowMessageBox(string messageBoxText)
        {
            return _FrameUi == null ? MessageBoxResult.Neutral : _FrameUi.ShowMessageBox(messageBoxText);
        }

        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType, MessageBoxResult defaultResult)
        {
            return _FrameUi == null ? defaultResult : _FrameUi.ShowMessageBox(messageBoxText, caption, button, messageType, defaultResult);
        }

        #endregion

        #region Read, Write

        public IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> readSpecifiers, DeviceReadCallback readCallback, AsyncCallback asyncCallback, object asyncState)
        {
            return Run(asyncCallback, asyncState, () =>
            {
                DpiList<ReadResult> results = ReadNow(context, readSpecifiers);
                if (readCallback != null)
                    readCallback(results);
            });
        }

        public IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, Action<DpiList<ReadResult>> callback)
        {
            return Run(null, null, () =>
            {
                DpiList<ReadResult> results = ReadNow(context, itemsToRead);
                if (callback != null)
                    callback(results);
            });
        }

        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> writeSpecifiers, DeviceWriteCallback writeCallback, AsyncCallback asyncCallback, object asyncState)
        {
            return Run(asyncCallback, asyncState, () =>
            {
                DpiList<WriteResult> results = WriteNow(context, writeSpecifiers);
                if (writeCallback != null)
                    writeCallback(results);
            });
        }

        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, Action<DpiList<WriteResult>> callback)
        {
            return Write(context, itemsToWrite, callback, null, null);
        }

        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, Action<DpiList<WriteResult>> callback, AsyncCallback asyncCallback, object asyncState)
        {
            return Run(asyncCallback, asyncState, () =>
            {
                DpiList<WriteResult> results = WriteNow(context, itemsToWrite);
                if (callback != null)
                    callback(results);
            });
        }

        /// <summary>
        /// The frame's results; null when there is no frame or it failed (logged).
        /// </summary>
        private DpiList<ReadResult> ReadNow(OperationContext context, DpiList<ReadSpecifier> readSpecifiers)
        {
            if (_FrameUi == null)
            {
                _Log.Error("ClientDevice::Read:Failed to read, frame UI is null");
                return null;
            }
            DpiList<ReadResult> results;
            _FrameUi.Read(context ?? new OperationContext(), readSpecifiers ?? new DpiList<ReadSpecifier>(), out results);
            return results;
        }

        private DpiList<WriteResult> WriteNow(OperationContext context, DpiList<WriteSpecifier> writeSpecifiers)
        {
            if (_FrameUi == null)
            {
                _Log.Error("ClientDevice::Write:Failed to write, frame UI is null");
                return null;
            }
            DpiList<WriteResult> results;
            _FrameUi.Write(context ?? new OperationContext(), writeSpecifiers ?? new DpiList<WriteSpecifier>(), out results);
            return results;
        }

        private IAsyncResult Run(AsyncCallback asyncCallback, object asyncState, Action work)
        {
            DeviceAsyncResult asyncResult = new DeviceAsyncResult(asyncState);
            try
            {
                work();
            }
            catch (Exception exception)
            {
                _Log.Exception("ClientDevice::Run:Read or write failed", exception);
            }
            asyncResult.Complete();
            if (asyncCallback != null)
                asyncCallback(asyncResult);
            return asyncResult;
        }

        #endregion

        public void Dispose()
        {
            foreach (IWidgetController controller in _WidgetCollection.ToArray())
            {
                controller.Dispose();
            }
            _WidgetCollection.Clear();
            _FrameUi = null;
            _FeatureManager = null;
            _FormatterManager = null;
        }
    }
}
