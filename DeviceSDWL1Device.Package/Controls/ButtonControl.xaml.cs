/*
 * Builds a WPF button from a ButtonDefinition and passes each click to the controller as a named
 * action. Initialize must run after Definition, Controller and Device are set. It sizes and places
 * the button, resolves its tooltip and label through the resource provider, then hooks the click
 * and language-change events. A language change repeats the label and tooltip lookups, and a click
 * runs the definition's Action through Controller.ExecuteEvent. Dispose unhooks both handlers and
 * drops the Controller and Definition references.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using uDPI.Device;
using uDPI.Common;
using uDPI.Log;
using uDPI.Util;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Interaction logic for ButtonControl.xaml
    /// </summary>
    public partial class ButtonControl : DataControl
    {
        /// <summary>
        /// Only loads the XAML; the button is not configured until Initialize runs with a
        /// definition and controller in place.
        /// </summary>
        public ButtonControl()
        {
            InitializeComponent();
            
        }

        public override void Initialize()
        {
            // Every later step reads Definition or the controller's resource provider, so
            // initialization stops here and the button keeps its XAML defaults.
            if (Definition == null || Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error("ButtonControl:: Initialize : Failed to Initialize. Definition OR Controller is Null", LogType.FileAndService);
                return;
            }

            // Only a ButtonDefinition carries the size, IsDefault and Action values; any other
            // ControlDefinition is logged and ignored.
            ButtonDefinition btnDefinition = Definition as ButtonDefinition;
            if (btnDefinition == null)
            {
                _Log.Error(string.Format("ButtonControl:: Initialize : Failed to typecast Control definition {0} to Button definition. Button Definition is Null", Definition), LogType.FileAndService);
                return;
            }

            SetTooltip();
            SetMargin(btnDefinition);

            // A zero or negative size falls back to a 40 by 235 button, e.g. Height 0 gives 40
            // while Width 300 stays 300.
            btn.Height = btnDefinition.Height > 0 ? btnDefinition.Height : 40;
            btn.Width = btnDefinition.Width > 0 ? btnDefinition.Width : 235;
            // Minimum sizes override only when positive; otherwise the value from the XAML is
            // kept.
            btn.MinWidth = btnDefinition.MinWidth > 0 ? btnDefinition.MinWidth : btn.MinWidth;
            btn.MinHeight = btnDefinition.MinHeight > 0 ? btnDefinition.MinHeight : btn.MinHeight;
            SetHorizontalAlignment(btnDefinition.HorizontalAlignment);
            SetVerticalAlignment(btnDefinition.VerticalAlignment);
            // Enabled is applied to this control rather than to btn.
            this.IsEnabled = Definition.Enabled;
            Visible = Definition.Visible;
            // The definition becomes the button's data context, so any bindings on btn resolve
            // against its properties.
            btn.DataContext = Definition;
            btn.IsDefault = btnDefinition.IsDefault;
            btn.Tag = btnDefinition.Tag;          
            
            ApplyLabels();

            // The handlers are attached only when initialization gets this far; Dispose removes
            // them unconditionally, which does nothing for a handler never added.
            btn.Click += OnClick;

            if (Device != null && Device.ResourceProvider != null)
            {
                // The subscription is on Device.ResourceProvider, while the strings themselves
                // come from Controller.ResourceProvider; Dispose detaches from the same Device
                // provider.
                Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            }

        }
        
        /// <summary>
        /// On language changed.
        /// </summary>
        /// <param name="culture"> culture.</param>
        private void OnLanguageChanged(string culture)
        {
            // Both lookups are repeated so the label and tooltip are fetched again for the new
            // culture.
            ApplyLabels();
            SetTooltip();
        }

        /// <summary>
        /// Sets the Tooltip.
        /// </summary>
        private void SetTooltip()
        {
            // Without the device configuration no variable lookup is possible, so the current
            // tooltip is left as it is.
            if (Device == null || Device.FDADeviceConfiguration == null)
            {
                _Log.Error(string.Format("ButtonControl :: SetTooltip : Failed to set tooltip for definition {0}. Device is Null", Definition), LogType.FileAndService);
                return;
            }

            // Tooltip precedence: the definition's own Description first, then the Description of
            // the device variable with the same Name, else a collapsed tooltip.
            uDPI.Common.VariableDefinition variableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);
                if (!string.IsNullOrEmpty(Definition.Description))
                {
                    btn.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
                    return;
                }
                else if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Description))
                {
                    btn.ToolTip = Controller.ResourceProvider.GetString(variableDefinition.Description);
                    return;
                }
                else
                {
                // Assigning a collapsed ToolTip, rather than leaving the property alone, replaces
                // any text set by an earlier call and shows no popup.
                var tooltip = new ToolTip();
                tooltip.Visibility = Visibility.Collapsed;
                btn.ToolTip = tooltip;
            }
        }

        /// <summary>
        /// Sets the Margin.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Margin is a comma-separated string; an empty one leaves the current margin
            // untouched.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                _Log.Debug("ButtonControl::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileAndService);
                return;
            }

            double Left, Top, Right;
            double Bottom = 0;
            // Empty entries are dropped, so "5,,5,5,5" counts as four values.
            string[] marginArray = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // A single value means a uniform margin on this control, e.g. "8" gives 8 on every
            // side.
            if ( marginArray.Count() == 1)
            {
                if (!double.TryParse(marginArray[0], out Left))
                {
                    Logger.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginArray[0]), LogType.FileAndService);
                    return;
                }
                this.Margin = new Thickness(Left);
                return;
            }

            // Two or three values are rejected; with four or more, only the first four are read,
            // in left, top, right, bottom order.
            if (marginArray.Count() < 4)
            {
                _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", LogType.FileAndService);
                return;
            }

            // Each part must parse as a double; the first failure returns without changing any
            // margin, e.g. "4,x,4,4" leaves it as it was.
            if (!double.TryParse(marginArray[0], out Left))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data is invalid", marginArray[0]), LogType.FileAndService);
                return;
            }
            if (!double.TryParse(marginArray[1], out Top))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data is invalid", marginArray[1]), LogType.FileAndService);
                return;
            }
            if (!double.TryParse(marginArray[2], out Right))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data is invalid", marginArray[2]), LogType.FileAndService);
                return;
            }
            if (!double.TryParse(marginArray[3], out Bottom))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data is invalid", marginArray[3]), LogType.FileAndService);
                return;
            }

            // The four-value form sets the inner button's margin, whereas the single-value form
            // sets the control's own margin.
            btn.Margin = new Thickness(Left, Top, Right, Bottom);              
        }

        /// <summary>
        /// Button click event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The control is disabled at the start of the click so a second click cannot start the
            // action while it runs; it is enabled again only after ExecuteEvent returns.
            IsEnabled = false;

            if (Definition == null)
            {
                _Log.Error("ButtonControl:: OnClick : Button click event failed. Definition is Null", LogType.FileAndService);
                return;
            }

            if (Device == null || Controller == null)
            {
                _Log.Error("ButtonControl:: OnClick : Button click event failed. Device or Controller is Null", LogType.FileAndService);
                return;
            }

            ButtonDefinition btnDefinition = Definition as ButtonDefinition;
            if (btnDefinition == null)
            {
                _Log.Error(string.Format("ButtonControl:: OnClick : Failed to typecast Control definition {0} to Button definition. Button Definition is Null", Definition), LogType.FileAndService);
                return;
            }

            btn.Focus();

            // An empty Action is logged as an error and nothing is executed.
            if (string.IsNullOrEmpty(btnDefinition.Action))
            {
                _Log.Error(string.Format("ButtonControl:: OnClick : Button click event failed for definition {0}. Button action is null or empty", Definition.Name), LogType.FileAndService);
                return;
            }

            // The action string goes unchanged to the controller, which decides what the name
            // means.
            Controller.ExecuteEvent(btnDefinition.Action);

            IsEnabled = true;
        }

        /// <summary>
        /// Apply labels.
        /// </summary>
        private void ApplyLabels()
        {
            if (Controller == null || Controller.ResourceProvider == null || Definition == null)
            {
                _Log.Error("ButtonControl:: ApplyLabels : Failed to apply label. Controller or Definition is Null", LogType.FileAndService);
                return;
            }

            if (Device == null || Device.FDADeviceConfiguration == null)
            {
                _Log.Error(string.Format("ButtonControl :: SetLabel : Failed to set label for definition {0}. Device or its configuration is Null", Definition), LogType.FileAndService);
                return;
            }

            // The label of the matching device variable wins over the definition's own Label; e.g.
            // a variable labelled "X" yields the resource string for "X" even when
            // Definition.Label is set.
            uDPI.Common.VariableDefinition variableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);
            if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Label))
            {
                btn.Content = Controller.ResourceProvider.GetString(variableDefinition.Label);
            }
            else
            {
                btn.Content = Controller.ResourceProvider.GetString(Definition.Label);
            }
        }

        /// <summary>
        /// Dispose objects.
        /// </summary>
        /// <param name="disposable">disposable value.</param>
        protected override void Dispose(bool disposable)
        {
            // Managed cleanup runs only for an explicit dispose; the base class is called in both
            // cases.
            if (disposable)
            {
                // The resource provider's event holds a reference to this control through the
                // handler, so unhooking it lets the control be released.
                btn.Click -= OnClick;
                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }
                // With Controller and Definition cleared, any later call to OnClick or ApplyLabels
                // hits its null check and returns.
                Controller = null;
                Definition = null;
            }
            base.Dispose(disposable);
        }
       
    }
}
