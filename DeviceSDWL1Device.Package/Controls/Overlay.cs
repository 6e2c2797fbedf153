/*
 * Builds an overlay in code: a bordered panel with a title bar (Close button docked right, title
 * text filling the rest) above a content area. Launch looks up the widget definition of the given
 * name, then creates and launches a WidgetPlaceHolderControl for the device. It shows that control
 * in the content area, with the definition's label as the title. The Close button only raises
 * CloseOverlayClicked, so removing the overlay is left to the subscriber. Dispose detaches the
 * button handler and disposes the current launcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using uDPI.Device;
using uDPI.Log;
using uDPI.Common;
using uDTMBase.Common;
using uDPI.UI;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Raised when the user closes the popup overlay.
    /// </summary>
    public delegate void CloseOverlayEventHandler(object sender);

    /// <summary>
    /// The popup twin of MethodOverlay: shows the popup widget of a given name with its title
    /// and a Close button over the device view.
    /// </summary>
    public class Overlay : UserControl, IDisposable
    {
        #region Private Data Members

        /// <summary>
        /// The explicit backing delegate of CloseOverlayClicked lets OnCloseClicked test for
        /// subscribers before invoking.
        /// </summary>
        private CloseOverlayEventHandler _CloseOverlayClicked;
        private IClientDevice _Device;
        private ILogger _Log;
        private DtmInfo _DtmInfo;
        private TextBlock _Title = new TextBlock();
        private Button _CloseButton = new Button();
        private ContentControl _PopupContent = new ContentControl();

        #endregion Private Data Members

        #region Constructor

        public Overlay(IClientDevice device, DtmInfo dtmInfo, ILogger log)
        {
            _Device = device;
            _Log = log;
            _DtmInfo = dtmInfo;

            DockPanel panel = new DockPanel();
            DockPanel titleBar = new DockPanel();
            // Falls back to the fixed text "Close" when there is no device or resource provider.
            _CloseButton.Content = (_Device != null && _Device.ResourceProvider != null) ? _Device.ResourceProvider.GetString("res_Close") : "Close";
            _CloseButton.Click += OnCloseClicked;
            // The button is added first and docked right; the title, as the last child, fills the
            // remaining width because DockPanel fills with its last child by default.
            DockPanel.SetDock(_CloseButton, Dock.Right);
            titleBar.Children.Add(_CloseButton);
            titleBar.Children.Add(_Title);
            DockPanel.SetDock(titleBar, Dock.Top);
            panel.Children.Add(titleBar);
            // Added last, so it fills the space under the title bar.
            panel.Children.Add(_PopupContent);
            Content = new Border() { Child = panel };
        }

        #endregion Constructor

        #region Properties

        public event CloseOverlayEventHandler CloseOverlayClicked
        {
            add { _CloseOverlayClicked += value; }
            remove { _CloseOverlayClicked -= value; }
        }

        /// <summary>
        /// The launcher showing the popup widget.
        /// </summary>
        public WidgetPlaceHolderControl SelectedLauncher { get; private set; }

        #endregion Properties

        #region Public Functions

        /// <summary>
        /// Shows the popup widget of that name in the given mode ("Online" or other).
        /// </summary>
        public void Launch(string popupName, string mode)
        {
            // A missing dependency logs and returns, leaving any earlier popup and title on
            // screen; _Log must be set for this path.
            if (_Device == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                _Log.Error(string.Format("Overlay :: Launch : Failed to launch popup {0}. Device or Configuration is Null", popupName), LogType.FILE);
                return;
            }

            // The definition is used here only for its label, but if it is missing the launch
            // stops before any launcher is created.
            WidgetDefinition widgetDefinition = _Device.UIConfiguration.GetWidgetDefinition(popupName);
            if (widgetDefinition == null)
            {
                _Log.Error(string.Format("Overlay :: Launch : No widget definition for popup {0}.", popupName), LogType.FILE);
                return;
            }

            // Each successful launch creates a new launcher and puts it in place of the one shown
            // before.
            SelectedLauncher = new WidgetPlaceHolderControl() { Device = _Device };
            SelectedLauncher.Launch(popupName, mode);
            _PopupContent.Content = SelectedLauncher;
            // The label is treated as a resource key when a provider exists; otherwise it is shown
            // as is.
            _Title.Text = (_Device.ResourceProvider != null) ? _Device.ResourceProvider.GetString(widgetDefinition.Label) : widgetDefinition.Label;
        }

        #endregion Public Functions

        #region Private Functions

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            // With no subscriber, a click does nothing.
            if (_CloseOverlayClicked == null)
            {
                return;
            }
            _CloseOverlayClicked(this);
        }

        #endregion Private Functions

        #region Dispose Functions

        public void Dispose()
        {
            // The handler is detached first, so a late click cannot raise the close event while
            // the overlay is torn down.
            _CloseButton.Click -= OnCloseClicked;
            if (SelectedLauncher != null)
            {
                SelectedLauncher.Dispose();
                SelectedLauncher = null;
            }
            _PopupContent.Content = null;
            _Device = null;
        }

        #endregion Dispose Functions
    }
}
