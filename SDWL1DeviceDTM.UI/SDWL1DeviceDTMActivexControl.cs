using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using uDPI.Util;

using uDTMBase.Common;

using Jigfdt.Fdt100;
using uDTM.Common;
using uDTM.Core;
using uDPI.Log;
using uDPI.Common;

namespace SDWL1DeviceDTM.UI
{
    /// <summary>
    /// Definition of delegate for InvokeControl
    /// </summary>
    internal delegate void InvokeDelegate();

    /// <summary>
    /// SDWL1 Device DTM Activex control
    /// </summary>
    [Guid("ba41e0a4-dc4f-4a49-a3b7-f6eb6eee38a5")]
    [ProgId("Altevio Jalderel-SDWL1DeviceD.UI.V10")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SDWL1DeviceDTMActivexControl : UserControl, IDtmActiveXControl
    {
        #region members

        private DTMUIElementHost _ElementHost = null;

        /// <summary>
        /// SDWL1 Device UI View
        /// </summary>
        protected DeviceSDWL1Device.Controls.IDeviceUIView _View = null;

        /// <summary>
        /// Activex invoke Id
        /// </summary>
        private string _InvokeID;

        /// <summary>
        /// DTM UI Connector
        /// </summary>
        private IUDtmUIConnector _DtmUIConnector = null;

        /// <summary>
        /// Log instance
        /// </summary>
        protected ILogger _Log = null;

        /// <summary>
        /// Dtm information pointer
        /// </summary>
        private DtmInfo _DtmInfo = null;

        /// <summary>
        /// Pointer to the frame container
        /// </summary>
        private IFdtContainer _FdtContainer = null;

        /// <summary>
        /// SDWL1 Device Device UI Model
        /// </summary>
        private UIDeviceModel _UIDeviceModel = null;

        /// <summary>
        /// OperationMode
        /// </summary>
        private OperationMode _OperationMode;

        /// <summary>
        /// Function call
        /// </summary>
        private string _FunctionCall;

        /// <summary>
        /// Dtm pointer
        /// </summary>
        private IDtm _Dtm = null;

        #endregion members

        #region .Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public SDWL1DeviceDTMActivexControl()
        {
            InitializeComponent();
        }

        #endregion .Ctor

        #region IDtmActiveXControl Implementations

        /// <summary>
        /// Initialization call to all ActiveX implementors. Before invocation of
        /// determine whether device ActiveX has been initialized. Once the device
        /// AciveX is invoked, basic activities such as Loading of the DCF parameters,
        /// Getting the operation Mode, Loading the Common UI and the Device Specific UI
        /// should be complete in this function. It is mandatory for all implementor
        /// to initialize the local parameters such as Data contaner, port Number etc.,
        /// before return from this function.
        /// </summary>
        /// <param name="invokeId">ActiveX InvokeID</param>
        /// <param name="functionCall">Function to be invoked in Hex</param>
        /// <param name="dtm">Handle to the device dtm</param>
        /// <returns>True , if the control is successfully initialized else false</returns>
        public bool Init(string invokeId, string functionCall, IDtm dtm)
        {
            //SDWL1 Device Device DTM UI connector
            _DtmUIConnector = dtm as IUDtmUIConnector;
            _FunctionCall = functionCall;
            _InvokeID = invokeId;
            _Dtm = dtm;

            _UIDeviceModel = new UIDeviceModel(_DtmUIConnector);

            // Init only stores its arguments and queues the real setup on the panel's UI thread,
            // then returns true at once. A true result therefore doesn't mean that the logger,
            // menu or view exist yet; any failure shows up later only in the log.
            panel.BeginInvoke(new InvokeDelegate(InvokeActiveX));

            return true;
        }

        #endregion IDtmActiveXControl Implementations

        #region ActiveX events

        /// <summary>
        /// Handles the ActiveX Close request
        /// </summary>
        private void OnClose()
        {
            //Checking whether the Frame container is Valid
            if (_FdtContainer == null)
            {
                // _FdtContainer is only set once InvokeActiveX has reached OnActiveXInit. A close
                // before that point, or after a failed start, only gets logged.
                _Log.Error(string.Format("SDWL1DeviceDTMActivexControl::OnActivexClose:Frame Container pointer is Null.Unable to release the ActivexControl {0}", _InvokeID), LogType.FileOnly);
                return;
            }

            //get instance of IFdtActiveX.
            IFdtActiveX activeX = _FdtContainer as IFdtActiveX;
            if (activeX == null)
            {
                _Log.Error("SDWL1DeviceDTMActivexControl::OnActivexClose : IFdtActiveX is NULL. Not able to close the ActiveX control.", LogType.FileOnly);
                return;
            }

            // The frame may refuse to close; then the control stays open and only the refusal is
            // logged.
            if (!activeX.CloseActiveXControlRequest(_InvokeID))
            {
                _Log.Error(string.Format("SDWL1DeviceDTMActivexControl::OnActivexClose: Frame container rejecting CloseActiveXControlRequest for the invoke ID: {0}", _InvokeID), LogType.FileOnly);
                return;
            }
        }

        #endregion ActiveX events

        #region Destructor

        /// <summary>
        /// Dispose the resource before destruction
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed before the fields below are released.
            base.Dispose(disposing);

            // Managed members are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing == false)
                return;

            // Cleaning out the user controls
            if (null != _ElementHost)
            {
                // The host goes first; it holds the view as its child, and the view is disposed
                // next.
                _ElementHost.Dispose();
                _ElementHost = null;
            }

            if (null != _View)
            {
                _View.Dispose();
                _View = null;
            }

            // Deleting the allocated resource for Logger
            _Log = null;
            // The model is released after the view, and only when it exists; it is null when Init
            // was never called.
            if (null != _UIDeviceModel)
            {
                _UIDeviceModel.Dispose();
                _UIDeviceModel = null;
            }

            return;
        }

        #endregion Destructor

        #region IDtmActiveXControl Implementations

        /// <summary>
        /// <para>
        /// Call to the all ActiveX implementation. This function is invoked on
        /// the receipt of the close event from the device UI. This function
        /// does the event clean up to be done.It is mandatory for all implementor
        /// to clean up the local parameters in this function. The clean up should
        /// include GUI components(e.g.UserControl, Elemenethosts) and other variable
        /// such as data container pointer, port object etc.
        /// </para>
        /// </summary>
        /// <returns>True , if  the ActiveX views are successfully released else false</returns>
        public bool PrepareToRelease()
        {
            // The view gets its own PrepareToRelease call before the model unloads the device UI.
            if (_ElementHost != null && null != _ElementHost.Child)
            {
                DeviceSDWL1Device.Controls.IDeviceUIView view = _ElementHost.Child as DeviceSDWL1Device.Controls.IDeviceUIView;
                if (null != view)
                {
                    view.PrepareToRelease();
                }
            }

            //Unload UI
            IAsyncResult handle = _UIDeviceModel.BeginUnloadDeviceUI(Guid.NewGuid(), delegate (IAsyncResult response) { }, null);
            // This blocks the calling thread until the unload completes, so OnActiveXRelease never
            // runs while the unload is still in progress.
            handle.AsyncWaitHandle.WaitOne();

            // The connector is told about the release only when the unload succeeded, and the
            // method returns whether it did.
            bool released = _UIDeviceModel.EndUnloadDeviceUI(handle);
            if (released)
            {
                _DtmUIConnector.OnActiveXRelease(_InvokeID);
            }

            return released;
        }

        #endregion IDtmActiveXControl Implementations

        /// <summary>
        /// Sets up the control
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(750, 600);

            this.SuspendLayout();
            // 
            // panel
            // 
            panel = new Panel();
            panel.Dock = System.Windows.Forms.DockStyle.Fill;
            panel.Location = new System.Drawing.Point(0, 0);
            panel.Name = "panel";
            panel.Size = new System.Drawing.Size(750, 600);
            panel.TabIndex = 0;
            //
            // SDWL1DeviceDTMActivexControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SDWL1DeviceDTMActivexControl";
            this.Controls.Add(panel);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// To load the SDWL1 Device Device UI
        /// </summary>
        /// <param name="view">IDeviceView instance</param>
        private void OnDeviceViewLoaded(object view)
        {
            // A null view leaves the panel empty, and no Close handler is attached.
            if (view == null)
            {
                return;
            }

            //Create a device UI
            _View = view as DeviceSDWL1Device.Controls.IDeviceUIView;

            //Create an ElementHost UIelements
            _ElementHost = new DTMUIElementHost()
            {
                Child = _View as System.Windows.FrameworkElement,
                Dock = DockStyle.Fill
            };

            //Add Elementhost to the parent form
            panel.Controls.Add(_ElementHost);

            // The view's Close event is routed to OnClose, which asks the frame to shut this
            // control down.
            _View.Close += new DeviceSDWL1Device.Controls.CloseEventDelegate(OnClose);
        }

        /// <summary>
        /// To initialize the activex control
        /// </summary>
        private void InvokeActiveX()
        {
            #region Initialize logger

            // Everything after this point logs through _Log, so when the logger can't be created
            // the setup stops here. Nothing is written in that case and no view is ever loaded.
            _Log = _UIDeviceModel.InitializeLogger();

            //Failed to initialize the Logger.
            //Test logs will not be generated due to this reason.
            if (_Log == null)
            {
                return;
            }

            #endregion Initialize logger

            #region Check whether dtm is valid

            if (_Dtm == null)
            {
                // _Dtm is checked here rather than in Init because the logger only exists from
                // this point on.
                _Log.Error(string.Format("SDWL1DeviceDTMActivexControl::Init: IDtm is null"), LogType.FileOnly);
                return;
            }

            // _DtmUIConnector was set with "as" in Init, so it is null exactly when this check
            // fails; every later connector call depends on it.
            if (!(_Dtm is IUDtmUIConnector))
            {
                _Log.Error(string.Format("SDWL1DeviceDTMActivexControl::Init: IDtm is not type of IUDtmUIConnector"), LogType.FileOnly);
                return;
            }

            #endregion Check whether dtm is valid

            IUDtmBOConnector dtmBOConnector = _UIDeviceModel.GetDtmBOConnector();

            // nMode is passed by ref, so the frame may overwrite it. If the frame leaves it as is,
            // 2 becomes the operation mode.
            int nMode = 2;
            // The frame hands back the container pointer through _FdtContainer. OnClose depends on
            // that pointer, so if this call fails or returns early, close requests can't reach the
            // frame.
            string strDeviceMenu = _DtmUIConnector.OnActiveXInit(_InvokeID, _FunctionCall, dtmBOConnector, ref _FdtContainer, ref nMode);

            // Without a device menu there is nothing to load, so the setup stops before the mode
            // is read.
            if (string.IsNullOrEmpty(strDeviceMenu))
            {
                _Log.Error("SDWL1DeviceDTMActivexControl::Init:Menu not available", LogType.FileOnly);
                return;
            }

            // Enum.Parse turns the number text into OperationMode, e.g. 2 becomes "2". A numeric
            // string parses even when no member has that value, so an unknown mode passes through
            // without an error.
            _OperationMode = (OperationMode)Enum.Parse(typeof(OperationMode), nMode.ToString());

            //Get DTMInfo
            string strDtmInfo = _DtmUIConnector.GetDtmInfo();

            // Only null is rejected here; other bad content surfaces in Deserialize.
            if (strDtmInfo == null)
            {
                _Log.Error("SDWL1DeviceDTMActivexControl::Init:DtmInfo is null", LogType.FileOnly);
                return;
            }

            //Get configuration data
            _DtmInfo = Serializer<DtmInfo>.Deserialize(strDtmInfo);

            // The model gets the mode before the load starts, so the view is built for that mode.
            _UIDeviceModel.OperationMode = _OperationMode;

            // OnDeviceViewLoaded gets the view object from the model and places it in the panel.
            // The completion callback does nothing; the result is read through EndLoadDeviceUI
            // below.
            IAsyncResult asyncResult = _UIDeviceModel.BeginLoadDeviceUI(_InvokeID, _DtmInfo, strDeviceMenu, delegate (object view) { OnDeviceViewLoaded(view); }, delegate (IAsyncResult callback) { return; }, null);

            //Wait until the are device UI done.
            asyncResult.AsyncWaitHandle.WaitOne();

            // A failed load is only logged; the control stays up with an empty panel.
            bool isloaded = _UIDeviceModel.EndLoadDeviceUI(asyncResult);

            if (!isloaded)
            {
                _Log.Error("SDWL1DeviceDTMActivexControl::InvokeActiveX:Failed to load an Device UI, EndLoaddeviceUI return result false", LogType.FileOnly);
            }
        }

        #region UI

        /// <summary>
        /// UserControl
        /// </summary>
        private Panel panel;

        #endregion UI
    }
}
