/*
 * Provides a WPF UserControl base that holds a control's definition, widget controller, client
 * device and data item, and turns the definition's text settings into layout. Initialize copies
 * Enabled and Visible from the definition. The Enabled and Visible setters and
 * OnDataItemPropertyChanged all go through ApplyControlState, which moves itself onto the
 * dispatcher thread before it touches IsEnabled and Visibility. SetDataItem looks the item up on
 * the controller, so Controller must be set first, and SetToolTip needs Definition and Device.
 * Dispose drops the data item and device references.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Base of the package's data bound controls (ButtonControl, CheckBox, ImageState,
    /// ImagesState): keeps the definition, controller, device and data item of the control and
    /// applies the common layout settings of the definition. Subclasses subscribe
    /// DataItem.PropertyChanged themselves.
    /// </summary>
    public class DataControl : UserControl, IControl
    {
        #region Private Data Members

        /// <summary>
        /// The logger
        /// </summary>
        protected ILogger _Log = null;

        /// <summary>
        /// The enabled state set through Enabled
        /// </summary>
        private bool _Enabled = true;

        /// <summary>
        /// The visible state set through Visible
        /// </summary>
        private bool _Visible = true;

        #endregion Private Data Members

        #region Properties

        /// <summary>
        /// Backs _Log. SetDataItem, SetMargin and SetToolTip call it without a null check on their
        /// failure paths, so it must be set before those paths can run.
        /// </summary>
        public ILogger Logger
        {
            get { return _Log; }
            set { _Log = value; }
        }

        /// <summary>
        /// Read by Initialize and SetToolTip; SetMargin takes its definition as an argument
        /// instead.
        /// </summary>
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }

        /// <summary>
        /// The bindable data item named by Definition.DataItem (see SetDataItem).
        /// </summary>
        public DataItem DataItem { get; set; }

        /// <summary>
        /// Setting stores the value, shows it through ApplyControlState and then raises
        /// PropertyChanged, even when the value has not changed.
        /// </summary>
        public virtual bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                ApplyControlState();
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// False collapses the control, so it takes no layout space (see ApplyControlState).
        /// </summary>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                ApplyControlState();
                OnPropertyChanged("Visible");
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised by the Enabled and Visible setters; Initialize changes both states without
        /// raising it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged == null)
            {
                return;
            }
            PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion Events

        #region Public Functions

        /// <summary>
        /// Takes the enabled and visible state of the definition.
        /// </summary>
        public virtual void Initialize()
        {
            // Without a definition the control keeps its current states, which are true for both
            // unless already set.
            if (Definition == null)
            {
                return;
            }
            // The fields are set directly, so no PropertyChanged is raised and ApplyControlState
            // runs once rather than twice.
            _Enabled = Definition.Enabled;
            _Visible = Definition.Visible;
            ApplyControlState();
        }

        #endregion Public Functions

        #region Protected Functions

        /// <summary>
        /// Shows the Enabled and Visible state on the control, on the UI thread.
        /// </summary>
        protected virtual void ApplyControlState()
        {
            // The setters can run on any thread, for example from a data item's PropertyChanged.
            // Off the UI thread, the method queues itself on the dispatcher and returns, and the
            // queued call reads the fields as they are when it runs.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ApplyControlState));
                return;
            }
            IsEnabled = _Enabled;
            // Collapsed rather than Hidden, so an invisible control frees its layout space.
            Visibility = _Visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Follows the enabled and visible state of the data item.
        /// </summary>
        protected virtual void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events that arrive after Dispose has cleared DataItem are ignored.
            if (DataItem == null)
            {
                return;
            }
            // Other property names have no effect. Going through the setters re-applies the state
            // and raises this control's own PropertyChanged.
            if (e.PropertyName == "Enabled")
            {
                Enabled = DataItem.Enabled;
            }
            else if (e.PropertyName == "Visible")
            {
                Visible = DataItem.Visible;
            }
        }

        /// <summary>
        /// Takes the controller's bindable data item of that name as DataItem.
        /// </summary>
        protected void SetDataItem(string dataItemName)
        {
            // A missing controller or name leaves DataItem as it was and logs an error.
            if (Controller == null || string.IsNullOrEmpty(dataItemName))
            {
                _Log.Error(string.Format("DataControl::SetDataItem: Failed to set DataItem {0}. Controller or name is Null", dataItemName), LogType.FileAndService);
                return;
            }
            // The as cast gives null when the controller returns an item of another type, so
            // DataItem can be null after this call.
            DataItem = Controller.GetOrCreateBindableDataItem(dataItemName) as DataItem;
        }

        /// <summary>
        /// Sets the margin from the definition: one value for all sides or left, top, right, bottom.
        /// </summary>
        protected void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (ctrlDefinition == null || string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                _Log.Debug("DataControl::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileAndService);
                return;
            }

            // Example: "4,2,4,2" gives left 4, top 2, right 4, bottom 2, and "5" gives 5 on all
            // sides. Empty entries are dropped, so "4,,2" becomes two values.
            string[] marginArray = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            double[] margins = new double[marginArray.Count()];
            for (int index = 0; index < marginArray.Count(); index++)
            {
                // A single unparsable entry abandons the whole margin and leaves the previous
                // Margin in place; parsing uses the current culture.
                if (!double.TryParse(marginArray[index], out margins[index]))
                {
                    _Log.Debug(string.Format("DataControl::SetMargin: Failed to set Margin. Margin data {0} is invalid", marginArray[index]), LogType.FileAndService);
                    return;
                }
            }

            // Two or three values match neither form and are only logged; values past the fourth
            // are ignored.
            if (margins.Length == 1)
            {
                Margin = new Thickness(margins[0]);
            }
            else if (margins.Length >= 4)
            {
                Margin = new Thickness(margins[0], margins[1], margins[2], margins[3]);
            }
            else
            {
                _Log.Debug("DataControl::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileAndService);
            }
        }

        protected void SetHorizontalAlignment(string hAlignment)
        {
            if (string.IsNullOrEmpty(hAlignment))
            {
                return;
            }
            // Matching is case-insensitive through ToLower; an unknown value leaves the alignment
            // unchanged.
            switch (hAlignment.ToLower())
            {
                case "left":
                    HorizontalAlignment = HorizontalAlignment.Left;
                    return;
                case "right":
                    HorizontalAlignment = HorizontalAlignment.Right;
                    return;
                case "center":
                    HorizontalAlignment = HorizontalAlignment.Center;
                    return;
                case "stretch":
                    HorizontalAlignment = HorizontalAlignment.Stretch;
                    return;
            }
        }

        protected void SetVerticalAlignment(string vAlignment)
        {
            if (string.IsNullOrEmpty(vAlignment))
            {
                return;
            }
            // Same rule as SetHorizontalAlignment: case-insensitive, and unknown values change
            // nothing.
            switch (vAlignment.ToLower())
            {
                case "top":
                    VerticalAlignment = VerticalAlignment.Top;
                    return;
                case "bottom":
                    VerticalAlignment = VerticalAlignment.Bottom;
                    return;
                case "center":
                    VerticalAlignment = VerticalAlignment.Center;
                    return;
                case "stretch":
                    VerticalAlignment = VerticalAlignment.Stretch;
                    return;
            }
        }

        /// <summary>
        /// Sets the tooltip from the definition's Description, else from the description of the
        /// device variable of the same name; both are resource keys.
        /// </summary>
        protected void SetToolTip()
        {
            // All three are needed on both paths, because each path resolves its text as a
            // resource key through the provider.
            if (Definition == null || Device == null || Device.ResourceProvider == null)
            {
                _Log.Error(string.Format("DataControl::SetToolTip: Failed to set tooltip for definition {0}. Device is Null", Definition), LogType.FileAndService);
                return;
            }

            // The definition's Description takes precedence; the variable's description is used
            // only when the definition has none.
            if (!string.IsNullOrEmpty(Definition.Description))
            {
                ToolTip = Device.ResourceProvider.GetString(Definition.Description);
                return;
            }

            // The variable is looked up by the control's Name. With no configuration, no matching
            // variable or an empty description, no tooltip is set.
            VariableDefinition variableDefinition = Device.FDADeviceConfiguration == null ? null : Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);
            if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Description))
            {
                ToolTip = Device.ResourceProvider.GetString(variableDefinition.Description);
            }
        }

        #endregion Protected Functions

        #region Dispose Functions

        /// <summary>
        /// Dispose(true) clears DataItem and Device; Definition, Controller and the logger stay
        /// set.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                DataItem = null;
                Device = null;
            }
        }

        #endregion Dispose Functions
    }
}
