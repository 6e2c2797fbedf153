/*
 * Builds one WPF tab from a definition. Initialize checks that the definition is a
 * TabItemDefinition and applies MaxWidth. It then asks the device's control factory for the header
 * and body controls, and applies the margin and the definition's enabled and visible state. The
 * Enabled and Visible setters marshal the UI update to the dispatcher when called from another
 * thread, then raise PropertyChanged. Dispose disposes the header and content controls, then drops
 * the device, controller and definition so the tab can no longer build.
 */
using System;
using System.ComponentModel;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using System.Windows.Controls;
using System.Windows;
using uDPI.Configuration;
using System.Linq;
using System.Windows.Threading;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Single tab built from a TabItemDefinition whose "Header" and "Body" elements each supply one
    /// child control. Device, Controller, Logger and Definition must be set before Initialize is
    /// called.
    /// </summary>
    public class TabItemControl : TabItem, IControl
    {
        #region Properties
        /// <summary>
        /// Public backing field; writing it directly changes neither Visibility nor raises
        /// PropertyChanged. Initialize overwrites it from the definition.
        /// </summary>
        public bool _Visible = false;
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }
        public ILogger Logger { get; set; }
        #endregion

        #region Set In XML
        /// <summary>
        /// Public backing field; a direct write skips both the IsEnabled update and the change
        /// event.
        /// </summary>
        public bool _Enabled = true;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    // The lambda reads _Enabled when the dispatcher runs it, not the value passed
                    // in. Two quick sets from another thread therefore both apply whichever value
                    // was written last. Invoke blocks the caller until the dispatcher reaches idle
                    // priority.
                    this.Dispatcher.Invoke(new Action(() => { this.IsEnabled = _Enabled; }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                // Raised on the calling thread on every set, even when the value did not change.
                OnPropertyChanged("Enabled");
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    // Captures value, so each call applies its own setting even if _Visible
                    // changes before the dispatcher runs it.
                    this.Dispatcher.Invoke(new Action(() => { this.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }
        #endregion

        #region Events
        protected event PropertyChangedEventHandler _PropertyChanged;
        /// <summary>
        /// Handlers are stored in the protected field so that OnPropertyChanged, and subclasses,
        /// can raise the event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _PropertyChanged += value;
            }

            remove
            {
                _PropertyChanged -= value;
            }
        }

        protected void OnPropertyChanged(string info)
        {
            // With no subscribers, nothing is raised.
            if (_PropertyChanged == null)
            {
                return;
            }
            _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region Public Functions
        public virtual void Initialize()
        {
            if (Definition == null)
            {
                // Logger is used on these early returns, so it must be set before Initialize even
                // when the definition is bad.
                Logger.Error("TabItemControl::Initialize: Failed to Initialize TabItemControl. Definition is null");
                return;
            }

            TabItemDefinition ctrlLayout = Definition as TabItemDefinition;
            if (ctrlLayout == null)
            {
                Logger.Error("TabItemControl::Initialize: Failed to Initialize TabItemControl. Unable to typecast Definition to TabItemDefinition");
                return;
            }
            // A MaxWidth of zero or less keeps the current MaxWidth, which is PositiveInfinity
            // unless set elsewhere.
            this.MaxWidth = (Definition.MaxWidth > 0) ? Definition.MaxWidth : this.MaxWidth;
            // The layout is built before the margin is applied here, the reverse of
            // TabControlLayout.
            BuildLayout(ctrlLayout);
            // Runs even when BuildLayout returned early, so the margin is applied to a tab with no
            // header or content.
            SetMargin(ctrlLayout);
            // IsEnabled, Visibility and the backing fields of Enabled and Visible are written
            // directly, so no change event is raised.
            this.IsEnabled = _Enabled = Definition.Enabled;
            _Visible = Definition.Visible;
            // Unlike the tab panel, the tab item applies visibility from the definition, so a
            // definition with Visible false gives a collapsed tab.
            this.Visibility = _Visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Private Functions
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            double leftMargin = 0.0d;
            double topMargin = 0.0d;
            double rightMargin = 0.0d;
            double bottomMargin = 0.0d;

            // A null or empty Margin leaves the current margin unchanged.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("TabItemControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            string[] charSeparator = new string[] { "," };
            // Empty entries are dropped, so "4,,4" counts as two values and is rejected below.
            string[] marginArray = ctrlDefinition.Margin.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
            // A single value sets all four sides alike; for example "8" gives Thickness(8).
            if (marginArray.Count() == 1)
            {
                // Parsing uses the current culture, so the decimal separator follows the machine's
                // locale.
                if (double.TryParse(marginArray[0], out leftMargin) == false)
                {
                    Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginArray[0]));
                    return;
                }
                this.Margin = new Thickness(leftMargin);
                return;
            }
            else if (marginArray.Count() < 4)
            {
                // Two or three values are rejected, for example "4,4". More than four values use
                // the first four and ignore the rest.
                Logger.Debug("TabItemControl::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            if (double.TryParse(marginArray[0], out leftMargin) == false)
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginArray[0]));
                return;
            }

            if (double.TryParse(marginArray[1], out topMargin) == false)
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", marginArray[1]));
                return;
            }

            if (double.TryParse(marginArray[2], out rightMargin) == false)
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", marginArray[2]));
                return;
            }

            if (double.TryParse(marginArray[3], out bottomMargin) == false)
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", marginArray[3]));
                return;
            }

            // Reached only when all four values parse; any failure leaves the margin as it was.
            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        private void BuildLayout(TabItemDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to build TabItemControl. Layout Definition is null");
                return;
            }

            // Checked before either element is read, so a missing Device, factory or Controller
            // leaves both Header and Content unset.
            if ((Device == null) || (Device.ControlFactory == null) || (Controller == null))
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to build TabItemControl. Device or ControlFactory or Controller object is null");
                return;
            }

            // A missing or wrongly typed Header stops the build before the Body is read, so the
            // tab gets no content either.
            TabHeaderDefinition header = layout.GetElement("Header") as TabHeaderDefinition;
            if (header == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to Get Element Header. Unable to typeCast Header to TabHeaderDefinition");
                return;
            }
            // Only the first header child is used; the break skips the rest. No children leaves
            // Header unset.
            foreach (var child in header.Children)
            {
                // A direct cast throws for a child that is not a ControlDefinition, rather than
                // giving null.
                ControlDefinition headerDefinition = (ControlDefinition)child;
                // A null result from the factory is stored as-is, without logging.
                this.Header = Device.ControlFactory.CreateControl(Controller, headerDefinition);
                break;
            }

            // Body is read only after the header succeeds.
            TabBodyDefinition body = layout.GetElement("Body") as TabBodyDefinition;
            if (body == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to Get Element Body. Unable to typeCast Body to TabBodyDefinition");
                return;
            }
            // Only the first body child becomes Content; further children are ignored.
            foreach (var child in body.Children)
            {
                ControlDefinition bodyDefinition = (ControlDefinition)child;
                // As with the header, a null from the factory becomes Content without logging.
                this.Content = Device.ControlFactory.CreateControl(Controller, bodyDefinition);
                break;
            }
        }
        #endregion

        #region Dispose Functions
        /// <summary>
        /// Same as Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {
            // Passing false does nothing.
            if (disposable == true)
            {
                // Header and Content are disposed only when they implement IControl; other values
                // are left alone.
                IControl headerControl = (this.Header as IControl);
                if (headerControl != null)
                {
                    headerControl.Dispose();
                    // Clearing the local variable does not clear Header or Content. They still
                    // reference the disposed controls after this method.
                    headerControl = null;
                }
                IControl contentControl = (this.Content as IControl);
                if (contentControl != null)
                {
                    contentControl.Dispose();
                    contentControl = null;
                }
                // Logger is kept, so a later call that logs can still do so after disposal.
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion
    }
}
