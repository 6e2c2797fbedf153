// Stand-in for the device package runtime (uDPI), UI part: the bindable data items a widget
// controller keeps for its controls. WPF-free.
using System.ComponentModel;
using uDPI.Common;
using uDPI.Data;

namespace uDPI.Data
{
    /// <summary>
    /// A named value a widget binds to.
    /// </summary>
    public interface IDataItem : INotifyPropertyChanged
    {
        string Name { get; }
        object Value { get; set; }
        object DeviceValue { get; set; }
        bool IsInvalidData { get; set; }
        void SetValue(object value);
    }
}

namespace uDPI.DataTypes
{
    /// <summary>State of a data item against the device.</summary>
    public enum IOStatus
    {
        Ok,
        Detected,
        Updated,
        Observable,
        Bad
    }

    /// <summary>
    /// A bindable item: the value shown (Value), the value last read from or written to the
    /// device (DeviceValue) and whether the two differ (IsHot).
    /// </summary>
    public class DataItem : IDataItem
    {
        private object _Value;
        private object _DeviceValue;
        private bool _IsHot;
        private bool _Checked;
        private bool _Enabled = true;
        private bool _Visible = true;
        private IOStatus _Status = IOStatus.Ok;

        public DataItem(string name, VariableDefinition definition)
        {
            Name = name;
            Definition = definition;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }
        public VariableDefinition Definition { get; private set; }
        public bool IsInvalidData { get; set; }
        public object Source { get; set; }
        public string StatusToolTip { get; set; }

        public object Value
        {
            get { return _Value; }
            set { _Value = value; OnPropertyChanged("Value"); }
        }

        public object DeviceValue
        {
            get { return _DeviceValue; }
            set { _DeviceValue = value; OnPropertyChanged("DeviceValue"); }
        }

        public bool IsHot
        {
            get { return _IsHot; }
            set { _IsHot = value; OnPropertyChanged("IsHot"); }
        }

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

        public IOStatus Status
        {
            get { return _Status; }
            set { _Status = value; OnPropertyChanged("Status"); }
        }

        /// <summary>
        /// Sets the value the device has (after a read or a write): shown and device value agree.
        /// </summary>
        public void SetValue(object value)
        {
            DeviceValue = value;
            Value = value;
            IsHot = false;
        }

        /// <summary>
        /// Sets a value the user entered; the item is hot while it differs from the device value.
        /// </summary>
        public void SetUserValue(object value)
        {
            Value = value;
            IsHot = !Equals(value == null ? null : value.ToString(), _DeviceValue == null ? null : _DeviceValue.ToString());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
