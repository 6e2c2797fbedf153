/*
 * Hosts a device method widget inside a popup-style user control, showing a variant-specific icon
 * and a localized title. The constructor stores the device, DTM info and logger, loads the icon
 * from the device package and subscribes to language changes. LaunchMethodWidget then builds the
 * widget from the device's UI configuration and control factory, places it in popupContent and
 * starts it. When the widget reports it has finished, the overlay raises CloseMethodOverlayClicked
 * so the owner can close it. Dispose reverses the subscriptions and clears the hosted content.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using uDPI.Device;
using uDPI.Log;
using uDPI.Common;
using uDTMBase.Common;
using uDPI.Presentation;
using uDPI.UI;

namespace DeviceSDWL1Device.Controls
{
    public delegate void CloseMethodOverlayEventHandler(object sender);

    public partial class MethodOverlay : UserControl, IDisposable
    {
      

        public uDPI.Core.IDPIContainer _Container { get; set; }
        /// <summary>
        /// Explicit accessors route subscriptions into the private delegate field, so
        /// OnMethodFinish can invoke it directly.
        /// </summary>
        public event CloseMethodOverlayEventHandler CloseMethodOverlayClicked
        {
            add { _CloseMethodOverlayClicked += value; }
            remove { _CloseMethodOverlayClicked -= value; }
        }
        private CloseMethodOverlayEventHandler _CloseMethodOverlayClicked;
        private IClientDevice _Device;
        ILogger Logger;
        private DtmInfo _DtmInfo;

        public MethodOverlay(IClientDevice device, DtmInfo dtmInfo, ILogger log)
        {
            InitializeComponent();
          
            _Device = device;
            Logger = log;
            _DtmInfo = dtmInfo;

            // The icon is loaded only when the device has a definition with a non-empty path; the
            // path itself is passed on only for logging.
            if ((_Device != null) && (_Device.DeviceDefinition != null) && ((!String.IsNullOrEmpty(_Device.DeviceDefinition.Path))))
            {
                SetIcon(_Device.DeviceDefinition.Path);
            }

            if (_Device != null && _Device.ResourceProvider != null)
                _Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }

      
        void OnLanguageChanged(string culture)
        {
        }

        /// <summary>
        /// The fileName argument appears only in the null-device error message; the icon actually
        /// loaded is chosen from the DTM tag.
        /// </summary>
        protected void SetIcon(string fileName)
        {
            if (_Device == null || _Device.Package == null)
            {
                Logger.Error(String.Format("MethodOverlay :: SetIcon : Failed to load Image Source {0}. Device is Null", fileName), LogType.FILE);
                return;
            }
            try
            {
                
                string iconFileName=string.Empty;
                
                //Assigning different icon for every variant.
                if (!string.IsNullOrEmpty(_DtmInfo.Tag))
                {
                    // Unrecognized tags fall back to the RI icon, so for example an unknown
                    // variant tag still gets "SDWL-1RI_image.ico".
                    switch (_DtmInfo.Tag)
                    {
                        case "SDWL-1EC-DTM":
                            iconFileName = "SDWL-1EC_image_1.ico";
                            break;

                        case "SDWL-1RI-DTM":
                            iconFileName = "SDWL-1RI_image.ico";
                            break;

                        case "SDWL-1OX-DTM":
                            iconFileName = "SDWL-1OX_image.ico";
                            break;

                        default:
                            iconFileName = "SDWL-1RI_image.ico";
                            break;
                    }
                }

                using (Stream stream = _Device.Package.GetFileStream(iconFileName))
                {
                    if (stream != null)
                    { 
                        // OnLoad caching reads the whole image before the stream is disposed at
                        // the end of the using block, so the image stays valid afterwards.
                        imgIcon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        stream.Close();
                    }
                    else
                    {
                        Logger.Error(String.Format("MethodOverlay::SetIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", iconFileName), LogType.FILE);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while reading or decoding the icon is logged and swallowed, leaving
                // the image without a source.
                Logger.Error(String.Format("MethodOverlay::SetIcon.Failed to load Image Source.Exception occurred {0}", ex.Message), LogType.FILE);
            }
        }

        public void LaunchMethodWidget(string widgetName, string mode)
        {
            // All four device services are needed below: the configuration for the definition, the
            // factory for the widget, and the resource provider for the title.
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                Logger.Error(String.Format("MethodOverlay :: LaunchMethodWidget : Failed to launch method widget for {0}. Device or Configuration is Null", widgetName), LogType.FILE);
                return;
            }


            MethodWidgetDefinition widgetDefinition = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;

            if (widgetDefinition == null)
            {
                Logger.Error("MethodOverlay :: LaunchMethodWidget : Failed to create MethodWidgetDefinition.", LogType.FILE);
                return;
            }

            // The comparison is exact and case-sensitive, so "Online" selects online mode while
            // "online", null or any other value selects offline.
            OperationMode opMode = (mode == "Online") ? OperationMode.Online : OperationMode.Offline;
            MethodWidget widget = _Device.ControlFactory.CreateWidget(_Device, widgetDefinition, opMode) as MethodWidget;

            if (widget == null)
            {
                Logger.Error("MethodOverlay :: LaunchMethodWidget : Failed to create method widget.", LogType.FILE);
                return;
            }

            // The widget is wired and configured before it is placed in the popup and launched, so
            // it starts with its logger, name and close option in place.
            widget.FinishMethodClicked += OnMethodFinish;
            widget.Logger = Logger;
            widget.WidgetName = widgetName;
            widget.EnableCloseWidget = true;
            popupContent.Content = widget;
            widget.Launch();
            // The definition's label is used as a resource key when a resource provider exists;
            // otherwise it is shown as is.
            this.SetTitle(widgetDefinition.Label);

        }

        private void SetTitle(string title)
        {
            if (_Device != null && _Device.ResourceProvider != null)
            {
                txtTitle.Text = _Device.ResourceProvider.GetString(title);
            }
            else
                txtTitle.Text = title;
        }


        /// <summary>
        /// Forwards the widget as the sender and ignores the current page; with no subscribers
        /// nothing happens.
        /// </summary>
        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            if (_CloseMethodOverlayClicked == null)
                return;

            _CloseMethodOverlayClicked(sender);
        }
        public void Dispose()
        {
            Dispose(true);
            // After releasing handlers and content, a full collection is forced and waited on.
            GC.Collect();
            GC.WaitForFullGCComplete();

        }
        private void Dispose(bool isDisposable)
        {
            if (!isDisposable)
                return;

            if (popupContent.Content is MethodWidget)
            {
                MethodWidget widget = popupContent.Content as MethodWidget;
                if (widget != null)
                {
                    widget.FinishMethodClicked -= OnMethodFinish;
                    // The finish handler is always detached, but the widget is disposed only when
                    // it has a controller.
                    if (widget.Controller != null)
                    {
                        widget.Dispose();
                        widget = null;
                    }
                }
            }

            // Undoes the language subscription made in the constructor.
            if (_Device != null && _Device.ResourceProvider != null)
            {
                _Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
            }


            // Clearing the content removes the widget from the control after it has been disposed.
            if (popupContent != null)
                popupContent.Content = null;

        }
    }
}
