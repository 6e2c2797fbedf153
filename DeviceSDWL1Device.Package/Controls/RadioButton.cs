using System;
using System.ComponentModel;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// A choice of a method page (e.g. ResetConfirmNo, Execute, Cancel), the sibling of CheckBox.
    /// It holds the choice only and names no WPF type, so the wizard pages that read it run
    /// wherever the widget controller runs; the package theme shows it with a DataTemplate
    /// (a WPF RadioButton bound to Label, GroupName, Checked and Enabled).
    /// </summary>
    public class RadioButton : IControl
    {
        #region Private Data Members

        private bool _Checked = false;
        private bool _Enabled = true;
        private bool _Visible = true;
        private string _Label = string.Empty;

        #endregion Private Data Members

        #region Properties

        public ControlDefinition Definition { get; set; }
        public IClientDevice Device { get; set; }
        public IWidgetController Controller { get; set; }
        public ILogger Logger { get; set; }

        public string GroupName { get; private set; }

        public string Label
        {
            get { return _Label; }
            private set { _Label = value; OnPropertyChanged("Label"); }
        }

        /// <summary>
        /// The checked state; set by the view (two-way binding) or by code.
        /// </summary>
        public bool Checked
        {
            get { return _Checked; }
            set { _Checked = value; OnPropertyChanged("Checked"); }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; OnPropertyChanged("Enabled"); }
        }

        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value; OnPropertyChanged("Visible"); }
        }

        #endregion Properties

        #region Events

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
        /// Takes label, group, state and the initial choice (IsDefault) from the definition.
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("RadioButton:: Initialize : Failed to initialize. Definition is Null", LogType.FileAndService);
                return;
            }
            RadioButtonDefinition radioButtonDefinition = Definition as RadioButtonDefinition;
            GroupName = radioButtonDefinition != null ? radioButtonDefinition.GroupName : null;
            Label = (Device != null && Device.ResourceProvider != null) ? Device.ResourceProvider.GetString(Definition.Label) : Definition.Label;
            Enabled = Definition.Enabled;
            Visible = Definition.Visible;
            Checked = Definition.IsDefault;
        }

        /// <summary>
        /// Whether this choice is checked.
        /// </summary>
        public bool IsChecked()
        {
            return Checked;
        }

        #endregion Public Functions

        #region Dispose Functions

        public void Dispose()
        {
            Device = null;
            Controller = null;
            Definition = null;
        }

        #endregion Dispose Functions
    }
}
