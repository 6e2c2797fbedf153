using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using DeviceSDWL1Device.Controls;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDTM.DataTypes;
using uDTMBase.Common;

namespace SDWL1DeviceDTM.UI
{
    public partial class AboutView : UserControl, IDeviceUIView
    {
        #region Private Members

        ILogger _Log = null;
        IClientDevice _Device = null;

        string _InvokeId = string.Empty;
        DtmInfo _DtmInfo = null;

        // Delegate for notifying the parent about closing
        CloseEventDelegate _OnClose; 

        #endregion Private Members


        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="device">IClientDevice parameter. Refers to the reference of IClient Device otherwise null</param>
        /// <param name="log">Refers to the ILog type entity to log message anywhere in the view</param>
        /// <param name="dtmInfo">DtmInfo object which consists of generic information of the device (e.g. Name, Version etc.)</param>
        /// <param name="operationMode">Operation Mode variable. Refer OperationMode enum for further details.</param>
        public AboutView(IClientDevice device,
                         ILogger log,
                         DtmInfo dtmInfo,
                         uDPI.Common.OperationMode operationMode)
        {
            InitializeComponent();
            
            _DtmInfo = dtmInfo;
            _Log = log;
            _Device = device;
        }

        #endregion Constructor


        /// <summary>
        /// Initializes all required components before the view is shown to the user
        /// </summary>
        /// <param name="menuName">MenuName as to identify on which command it is clicked</param>
        /// <returns>Boolean value as success / fail</returns>
        public bool Initialize(string menuName)
        {
            // ApplyLabel runs first so the labels are filled even when the theme cannot be loaded;
            // InitializeControlDictionary runs regardless of its result.
            bool retVal = false;           
            retVal = ApplyLabel();
            InitializeControlDictionary();
            // False here only means _DtmInfo was null; missing resource strings or a missing image
            // still count as success.
            if (retVal == false)
            {
                _Log.Error(String.Format("AboutView::Initialize: Failed to initialize About View, failed to get string for {0} and {1}",
                                             "res_DeviceName",
                                             "res_Version"),
                                             LogType.FileAndServer);

                return retVal;
            }
            return retVal;
        }

        public uDPI.Common.OperationMode OperationMode
        {
            get;
            set;
        }

        #region Private Functions    
        /// <summary>
        /// Initializes control dicstionary which holds and theme dependent information such as colors, background styles etc.
        /// </summary>
        private void InitializeControlDictionary()
        {
            // Without a device, definition, package or package info the view keeps its default
            // styling and nothing is logged.
            if (_Device == null || _Device.DeviceDefinition == null || _Device.Package == null || _Device.DeviceDefinition.PacakgeInfo == null)
            {
                return;
            }
            using (Stream stream = _Device.Package.GetFileStream(_Device.DeviceDefinition.PacakgeInfo.Theme))
            {
                if (stream != null)
                {
                    // The cast throws if the theme file's root is not a ResourceDictionary, and so
                    // does invalid XAML; neither is caught here.
                    ResourceDictionary resourceDictionary = (ResourceDictionary)XamlReader.Load(stream);
                    // Each call appends another dictionary, so calling Initialize twice merges the
                    // theme twice.
                    Resources.MergedDictionaries.Add(resourceDictionary);
                    stream.Close();
                }
                else
                {
                    _Log.Error(String.Format("AboutView:: InitializeControlDictionary : Failed to load Theme file."), LogType.FileAndServer);
                }
            }
        }

        /// <summary>
        /// Assigns the labels on buttons, textboxes and wriite it to the screen
        /// </summary>
        private bool ApplyLabel()
        {
            // The left-hand captions come only from the resource provider; without one they stay
            // empty while the values below are still filled.
            if (_Device != null && _Device.ResourceProvider != null)
            {
                deviceName.Text = _Device.ResourceProvider.GetString("res_deviceName");
                vendorName.Text = _Device.ResourceProvider.GetString("res_vendorName");
                version.Text = _Device.ResourceProvider.GetString("res_version");
                date.Text = _Device.ResourceProvider.GetString("res_date");
                classifications.Text = _Device.ResourceProvider.GetString("res_classification");
                description.Text = _Device.ResourceProvider.GetString("res_description");
            }
            if (_DtmInfo == null)
            {
                return false;
            }

            // Only DTMState.Operational counts as online; every other state picks the offline
            // image.
            string mode = _DtmInfo.StateMachine == DTMState.Operational ? "Online" : "Offline";

            DeviceName.Text = _DtmInfo.Name;
            DeviceVendor.Text = _DtmInfo.VendorName;
            DeviceVersion.Text = _DtmInfo.Version;
            DeviceDate.Text = _DtmInfo.Date.ToShortDateString();
            // The classification value is a localized resource string rather than a field of
            // _DtmInfo, so it is empty when no resource provider exists.
            DeviceClassifications.Text = _Device != null && _Device.ResourceProvider != null ? _Device.ResourceProvider.GetString("res_classificationtype") : string.Empty;
            DeviceDescription.Text = _DtmInfo.Descriptor;

            string imagename = string.Empty;
            // DeviceImagePath is only checked for null here; the file actually loaded is chosen by
            // tag and mode below.
            if (_DtmInfo.DeviceImagePath != null && _Device != null && _Device.Package != null)
            {
                if (mode == "Online")
                {
                    // Since these DTMs are slightly different from eachother, we find out them here
                    switch (_DtmInfo.Tag)
                    {
                        case "SDWL-1EC-DTM":
                            imagename = "SDWL-1EC_image_1.ico";
                            break;
                        case "SDWL-1RI-DTM":
                            imagename = "SDWL-1RI_image.ico";
                            break;
                        case "SDWL-1OX-DTM":
                            imagename = "SDWL-1OX_image.ico";
                            break;
                        default:
                            imagename = "SDWL-1RI_image.ico";
                            break;
                    }
                }
                else
                {
                    imagename = "SDWL-1RI_image.ico"; //<< Generic image for offline mode
                }

                using (Stream stream = _Device.Package.GetFileStream(imagename))
                {
                    if (stream != null)
                    {
                        // The frame is decoded while the stream is open, as the stream is disposed at
                        // the end of the using block.
                        image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        stream.Close();
                    }
                    else
                    {
                        // The prefix names a different class and method from this one, so search
                        // the log for this text and not for AboutView.
                        _Log.Error(String.Format("AboutView::ApplyLabel:Failed to load Image Source. Unable to get stream object for the resource {0}", imagename), LogType.FileAndServer);
                    }
                }
            }
            return true;
        }
        #endregion Private Functions

        #region FdtEventHandlers

        /// <summary>
        /// Left empty: the image is only chosen when the labels are applied, so a change of online
        /// state does not update it.
        /// </summary>
        public void OnOnlineStateChanged(bool state)
        {
        }

        #endregion FdtEventHandlers

        #region IDeviceUIView

        /// <summary>
        /// Event to notify to parent about full closure of view
        /// </summary>
        public event CloseEventDelegate Close
        {
            // The explicit accessors store handlers in _OnClose, which OnCancel invokes when the
            // Close button is clicked.
            add
            {
                _OnClose += value;
            }
            remove
            {
                _OnClose -= value;
            }
        }

        /// <summary>
        /// Refreshes the view
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Validates if the view is ready to release, asks the user to confirm or cancel the uploaded changes etc. if any.
        /// </summary>
        public bool PrepareToRelease()
        {
            return true;
        }

        #endregion IDeviceUIView

        /// <summary>
        /// Disposes unmanaged and managed objects after the Property Dialog is created and is shown to user
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes all unmanaged and managed objects. Since this object consists of WPF control, we are unable to dispose it, but 
        /// set the reference to null wherever its possible to do so
        /// </summary>
        /// <param name="isDisposable">Parameter as bool datatype</param>
        protected void Dispose(bool isDisposable)
        {
            if (isDisposable == true)
            {
                // Clearing Source drops the reference to the decoded bitmap; the control itself
                // cannot be disposed and is only released.
                if (image != null)
                {
                    if (image.Source != null)
                    {
                        image.Source = null;
                    }
                    image = null;
                }
                _DtmInfo = null;
                _Device = null;
            }
        }

        /// <summary>
        /// Wired to the Close button in the XAML; with no subscriber, clicking it does nothing.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (_OnClose != null)
            {
                _OnClose();
            }
        }
    }
}
