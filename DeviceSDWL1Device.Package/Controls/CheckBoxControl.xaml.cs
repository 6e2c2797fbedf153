/*
 * Shows a bindable device data item as a WPF check box with a status image. When the user's choice
 * differs from the value read from the device, the item is marked hot and painted yellow; when
 * AutoWrite or IsDefault is set, the value is written at once instead. Initialize binds the
 * control to the controller's DataItem and subscribes to its property changes and to language
 * changes. Device-side Value changes are marshalled to the UI thread and set the box with
 * _IsDeviceChange raised, while user clicks reach OnDataChanged through the Checked and Unchecked
 * handlers. The public setters marshal to the dispatcher before touching the box or the data item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Core;
using uDPI.Common;
using uDPI.Log;
using System.ComponentModel;
using uDPI.Device;
using uDPI.Delegates;
using uDPI.Util;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Interaction logic for CheckBoxControl.xaml
    /// </summary>
    public partial class CheckBox : DataControl
    {
        /// <summary>
        /// Backing field for Source, filled from the data item's Source during Initialize.
        /// </summary>
        private ImageSource _Source;
        private bool _IsInitialize = false;
        /// <summary>
        /// True only while OnProcessPropertyChanged sets the box from a device value, so the
        /// Checked or Unchecked handler passes isResult and no user value is stored.
        /// </summary>
        private bool _IsDeviceChange = false;
        public CheckBox()
        {
            InitializeComponent();

            // Both handlers lead to OnDataChanged; they are attached here and removed in Dispose.
            CheckBoxText.Checked += new RoutedEventHandler(OnChecked);
            CheckBoxText.Unchecked += new RoutedEventHandler(OnUnchecked);
        }

        /// <summary>
        /// Reads and writes the enabled state of CheckBoxGrid rather than of the box itself; writes
        /// from other threads are marshalled synchronously.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return CheckBoxGrid.IsEnabled;
            }
            set
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() => { CheckBoxGrid.IsEnabled = value; }));
                    return;
                }

                CheckBoxGrid.IsEnabled = value;
            }
        }

        /// <summary>
        /// CheckBox image source.
        /// </summary>
        public ImageSource Source
        {
            get
            {
                return this._Source;
            }
            set
            {
                // Raising PropertyChanged lets bindings to Source pick up the new image.
                this._Source = value;
                OnPropertyChanged("Source");
            }
        }

        /// <summary>
        /// Sets the box and the definition's IsDefault, then stores the value on DataItem as both
        /// Checked and Value. Because the box is set first, the Checked or Unchecked handler runs
        /// OnDataChanged while Value still holds the old value.
        /// </summary>
        public void CheckBoxChecked(bool value)
        {
            if (Definition == null || DataItem == null)
            {
                _Log.Error("CheckBox:: CheckBoxChecked : Check Box Checked event failed. Definition or DataItem is Null", LogType.FileAndService);
                return;
            }
                             
            if (Dispatcher.CheckAccess())
            {
                if (value)
                {
                    // IsDefault true makes OnDataChanged skip the hot comparison and take the
                    // write path.
                    Definition.IsDefault = true;
                    this.CheckBoxText.IsChecked = true;
                }
                else
                {
                    Definition.IsDefault = false;
                    this.CheckBoxText.IsChecked = false;
                }

                DataItem.Checked = value;
                DataItem.Value = value;
            }               
            else
                Dispatcher.Invoke(new Action(() => { CheckBoxChecked(value); }));
        }

        /// <summary>
        /// A read from another thread runs synchronously on the dispatcher, and the boxed result is
        /// unboxed here.
        /// </summary>
        public bool IsChecked()
        {
            if (Dispatcher.CheckAccess())
                return (bool)CheckBoxText.IsChecked;
            else
                return (bool)Dispatcher.Invoke(new Func<bool>(IsChecked));
        }

        public void SetDataItemChecked(bool value)
        {
            // All three must exist, including a DeviceValue, so an item with no device reading is
            // not set this way.
            if (DataItem == null || DataItem.Value == null || DataItem.DeviceValue == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem checked. DataItem is Null", LogType.FileAndService);
                return;
            }
                            
            // The values are set before the box, so the Checked or Unchecked handler compares the
            // box with the new device value and leaves the item unmarked.
            if (Dispatcher.CheckAccess())
            {
                this.DataItem.DeviceValue = value;
                this.DataItem.Value = value;
                this.CheckBoxText.IsChecked = this.DataItem.Checked = value;
            }               
            else
                Dispatcher.Invoke(new Action(() => { SetDataItemChecked(value); }));
        }

        /// <summary>
        /// Enables the box and records the state on DataItem; unlike Enabled, the grid is left
        /// alone.
        /// </summary>
        public void SetDataItemEnabled(bool value)
        {
            if (DataItem == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem. DataItem is Null", LogType.FileAndService);
                return;
            }
                 
            if (Dispatcher.CheckAccess())
            {
                this.CheckBoxText.IsEnabled = value;
                this.DataItem.Enabled = value;
            }
            else
                Dispatcher.Invoke(new Action(() => { SetDataItemEnabled(value); }));
        }

        /// <summary>
        /// Clears the yellow hot marking from any thread.
        /// </summary>
        public void SetBackgroundEmpty()
        {
            if (Dispatcher.CheckAccess())
            {
                this.CheckBoxText.Background = null;
            }
            else
                Dispatcher.Invoke(new Action(() => { SetBackgroundEmpty(); }));
        }
        /// <summary>
        /// Runs for user clicks and for programmatic changes alike; _IsDeviceChange tells
        /// OnDataChanged which one it is. The tooltip is refreshed afterwards because OnDataChanged
        /// may change the status.
        /// </summary>
        void OnUnchecked(object sender, RoutedEventArgs e)
        {
           OnDataChanged(isResult: _IsDeviceChange);
           StatusImage.ToolTip = DataItem.StatusToolTip;
        }

        /// <summary>
        /// Same handling as OnUnchecked; OnDataChanged reads the direction back from the box.
        /// </summary>
        void OnChecked(object sender, RoutedEventArgs e)
        {
           OnDataChanged(isResult: _IsDeviceChange);
           StatusImage.ToolTip = DataItem.StatusToolTip;
        }

        /// <summary>
        /// Initializes Check Box.
        /// </summary>
        public override void Initialize()
        {
            // Device, its package and its resource provider are checked first because the labels
            // and the EnableIf test use them.
            if (Device == null || Device.Package == null || Device.ResourceProvider == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to initialize. Device is Null", LogType.FileAndService);
                return;
            }

            if (Controller == null || Controller.ResourceProvider == null || Definition == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to initialize. Controller or Definition is Null", LogType.FileAndService);
                return;
            }

            // The controller's item becomes both DataItem and DataContext; OnDataChanged later
            // reads it back through DataContext.
            DataItem = Controller.GetOrCreateBindableDataItem(Definition.DataItem) as DataItem;
            DataContext = DataItem;

            // A fresh binding starts as Detected, with its status image taken from the item.
            DataItem.Status = IOStatus.Detected;
            Source = DataItem.Source as ImageSource;

            StatusImage.ToolTip = DataItem.StatusToolTip;
            // Label precedence is the definition's Label, then the label of the data item's own
            // definition; OnLanguageChanged repeats the same choice.
            if (!string.IsNullOrEmpty(Definition.Label))
                CheckBoxText.Content = Device.ResourceProvider.GetString(Definition.Label);
            else if (DataItem.Definition != null)
            {
                CheckBoxText.Content = Device.ResourceProvider.GetString(DataItem.Definition.Label);
            }
            CheckBoxText.IsEnabled = Definition.Enabled;
            // IsDefault can only check the box; when it is false the XAML state is kept. Checking
            // the box here raises Checked and runs OnDataChanged.
            CheckBoxText.IsChecked = Definition.IsDefault ? true : CheckBoxText.IsChecked;
            // A Width of -1 means no width is given; any other value sizes both the control and
            // the box.
            if(Definition.Width != -1)
            {
                this.Width = Definition.Width;
                this.CheckBoxText.Width = Definition.Width;
            }

            // Margin handling needs a CheckBoxDefinition; with a plain definition the margin stays
            // as in XAML.
            CheckBoxDefinition checkBoxDefinition = Definition as CheckBoxDefinition;
            SetToolTip();
            if (checkBoxDefinition != null)
            {
                SetMargin(checkBoxDefinition);
            }
            // From here on, Value and IsHot changes on the item drive the box.
            DataItem.PropertyChanged += OnDataItemPropertyChanged;
            CheckBoxText.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
            StatusImage.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;

            //Do not allow to enable if the feature is not allowed 
            if (!string.IsNullOrEmpty(Definition.EnableIf))
            {
                // A feature-set mismatch disables both the control and the box, overriding
                // Definition.Enabled.
                if (!Device.IsFeatureSetMatch(Definition.EnableIf))
                {
                    this.IsEnabled = CheckBoxText.IsEnabled = false;
                }
            }

            Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(string culture)
        {
            if ( Device == null || Device.ResourceProvider == null || Definition == null)
            {
                _Log.Error(string.Format("CheckBox:: ResourceProviderLanguageChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture), LogType.FileAndService);
                return;
            }
            // The label is reloaded as Initialize chose it: the definition's Label, else the
            // DataItem's.
            if (!string.IsNullOrEmpty(Definition.Label))
                CheckBoxText.Content = Device.ResourceProvider.GetString(Definition.Label);         
            else if (DataItem != null && DataItem.Definition != null)
                CheckBoxText.Content = Device.ResourceProvider.GetString(DataItem.Definition.Label);
        }

        /// <summary>
        /// PropertyChanged may be raised off the UI thread; BeginInvoke queues the work so the
        /// raising thread does not wait for it.
        /// </summary>
        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(OnProcessPropertyChanged), sender, e);
        }

        private void OnProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem dataItem = sender as DataItem;
            if (dataItem == null)
            {
                _Log.Error("CheckBox:: ProcessPropertyChanged : Failed to typecast sender as DataItem. DataItem is Null", LogType.FileAndService);
                return;
            }

            // "1" and "0" map to true and false, and other text must parse as a bool. TryParse
            // leaves result false on failure, so "1" checks the box while "False" or "2" unchecks
            // it.
            if (e.PropertyName == "Value")
            {
                if (DataItem.Value == null)
                {
                    _Log.Error("CheckBox:: ProcessPropertyChanged : Process Property changed failed. DataItem value is Null", LogType.FileAndService);
                    return;
                }

                bool result = true;
                string dValue = string.Empty;
                if (DataItem.Value.ToString() == "1" || DataItem.Value.ToString() == "0")
                {
                    dValue = DataItem.Value.ToString() == "1" ? "true" : "false";
                }
                else
                {
                    dValue = DataItem.Value.ToString();
                }

                if (!bool.TryParse(dValue, out result))
                {
                    _Log.Debug(string.Format("CheckBox:: ProcessPropertyChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.Value), LogType.FileAndService);
                }

               
                DataItem.Checked = result;
                // A flip of the box raised here runs OnDataChanged with isResult set, so the device
                // side value is not stored as a user value.
                _IsDeviceChange = true;
                this.CheckBoxText.IsChecked = DataItem.Checked;
                _IsDeviceChange = false;

                // A false value runs OnDataChanged here too. With isResult set, it compares
                // against the device without storing a user value.
                if (!result)
                {
                    OnDataChanged(isResult: true);
                }
               
            }

            // IsHot changes update visibility and the yellow marking; OnDataChanged may also set
            // the marking directly.
            if (e.PropertyName == "IsHot")
            {
                this.Visible = dataItem.Visible;
                if (!DataItem.IsHot)
                    SetBackgroundEmpty();
                else
                {
                    this.CheckBoxText.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// Data changed event.
        /// </summary>
        private void OnDataChanged(bool isResult = false)
        {            

            // The item is read through DataContext, which Initialize set to the same object as
            // DataItem.
            DataItem bindableDataItem = this.DataContext as DataItem;
            if ( bindableDataItem == null)
            {
                _Log.Error("CheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem is Null", LogType.FileAndService);
                return;
            }

            DataItem.IsInvalidData = false;
            // With a DefaultValue on the definition and _IsInitialize set, the change is taken as
            // the initial value: the mark is cleared, the status set to Ok and the flag reset, so
            // this branch runs once.
            if (!string.IsNullOrEmpty((Definition as CheckBoxDefinition).DefaultValue) && _IsInitialize)
            {
                DataItem.IsHot = bindableDataItem.IsHot = false;
                CheckBoxText.Background = null;
                DataItem.Status = IOStatus.Ok;
                _IsInitialize = false;
            }
            else if(!isResult)
            {
                bindableDataItem.SetUserValue(CheckBoxText.IsChecked.Value);
            }

            // Checked follows the box whichever branch ran above.
            bindableDataItem.Checked = CheckBoxText.IsChecked.Value;

            CheckBoxDefinition checkBoxDefinition = Definition as CheckBoxDefinition;
            if ( checkBoxDefinition == null)
            {
                _Log.Error(string.Format("CheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", Definition), LogType.FileAndService);
                return;
            }

            // Without AutoWrite and with IsDefault off, the box is only compared with the device
            // value and marked; nothing is written.
            if (!checkBoxDefinition.AutoWrite && !Definition.IsDefault)
            {
                bool deviceValue;

                bool result = true;
                string dValue = "";
                string value = string.Empty;
               
                // With no device value, dValue stays empty, TryParse fails and deviceValue is
                // false.
                if(DataItem.DeviceValue != null)
                {
                    if (DataItem == null || DataItem.DeviceValue == null)
                    {
                        _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", Definition), LogType.FileAndService);
                        return;
                    }

                    if (DataItem.DeviceValue.ToString() == "1" || DataItem.DeviceValue.ToString() == "0")
                    {
                        dValue = DataItem.DeviceValue.ToString() == "1" ? "true" : "false";
                    }
                    else
                    {
                        dValue = DataItem.DeviceValue.ToString();
                    }
                }
                    

                // Value uses the same "1"/"0" mapping; e.g. DeviceValue "1" and Value "False" give
                // true against false, which marks the item hot.
                if (DataItem.Value.ToString() == "1" || DataItem.Value.ToString() == "0")
                {
                    value = DataItem.Value.ToString() == "1" ? "true" : "false";
                }
                else
                {
                    value = DataItem.Value.ToString();
                }

                if (!bool.TryParse(dValue, out deviceValue))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.DeviceValue), LogType.FileAndService);
                }

                if (!bool.TryParse(value, out result))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.Value), LogType.FileAndService);
                }

                if ( Device == null)
                {
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Device is Null", Definition), LogType.FileAndService);
                    return;
                }
                
                // A mismatch paints the box yellow and sets Updated. Equal values clear the mark
                // and set Observable for a Dynamic variable whose definition is IsDynamic, else
                // Ok.
                if (deviceValue != result)
                {
                    DataItem.IsHot = bindableDataItem.IsHot = true;                    
                    CheckBoxText.Background = new SolidColorBrush(Colors.Yellow);
                    DataItem.Status = IOStatus.Updated;
                }
                else
                {
                    if (DataItem.Definition.StorageType == "Dynamic" && Definition.IsDynamic)
                    {
                        DataItem.IsHot = bindableDataItem.IsHot = false; 
                        CheckBoxText.Background = null;
                        DataItem.Status = IOStatus.Observable;
                    }
                    else
                    {
                        DataItem.IsHot = bindableDataItem.IsHot = false;
                        CheckBoxText.Background = null;
                        DataItem.Status = DataItem.Definition.StorageType == "Dynamic" && Definition.IsDynamic ? IOStatus.Observable : IOStatus.Ok;
                    }
                }

                return;
            }

            // Auto Write is True

            if (Device == null || DataItem == null || Controller == null || Controller.Widget == null)
            {
                _Log.Error("CheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem is Null", LogType.FileAndService);
                return;
            }

            // AutoWrite or IsDefault: the current Value is written to the device at highest
            // priority in the widget's mode.
            OperationContext ctx = new OperationContext { OperationMode = Controller.Widget.Mode, Priority = Priorities.Highest };
            DpiList<WriteSpecifier> listWSpecifier = new DpiList<WriteSpecifier>();
                           
            // The value is converted to the variable's declared data type; if conversion yields
            // nothing, the method ends without writing and the hot state is unchanged.
            DataValue dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(this.DataItem.Definition.DataType), this.DataItem.Value);
            if ( dataValue == null)
            {
                return;
            }

            WriteSpecifier wSpecifier = new WriteSpecifier(this.DataItem.Definition.Name, dataValue);
            listWSpecifier.Add(wSpecifier);

            // The callback clears the hot mark and sets Ok only when no write result has a bad
            // status; otherwise the item keeps its state and an error is logged.
            Device.Write(ctx, listWSpecifier, (writeResponse) =>
            {
                if ( writeResponse == null)
                    return;

                WriteResult result = writeResponse.Find(W => W.IsStatusBad());
                if (result == null)
                {
                    this.DataItem.IsHot = bindableDataItem.IsHot = false;
                    CheckBoxText.Background = null;
                    DataItem.Status = IOStatus.Ok;
                }
                else
                {
                   _Log.Error(string.Format("CheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", this.DataItem.Name), LogType.FileAndService);
                }

            }, null, null);
        }

        /// <summary>
        /// Dispose objects.
        /// </summary>
        /// <param name="disposable">disposable value.</param>
        protected override void Dispose(bool disposable)
        {
            // Managed teardown runs only for an explicit dispose; the base Dispose always runs.
            if(disposable)
            {
                // A new RoutedEventHandler for the same target and method compares equal to the
                // one added in the constructor, so the removal succeeds.
                CheckBoxText.Checked -= new RoutedEventHandler(this.OnChecked);
                CheckBoxText.Unchecked -= new RoutedEventHandler(this.OnUnchecked);

                if (Device != null && Device.ResourceProvider !=null)
                {
                    Device.ResourceProvider.LanguageChanged -= this.OnLanguageChanged;
                }
                if ( DataItem != null)
                {
                    DataItem.PropertyChanged -= OnDataItemPropertyChanged;
                }
                // The named children are unregistered from the name scope and their fields nulled
                // so the visual tree can release them; the grid check guards this block because
                // the fields are nulled inside it.
                if(CheckBoxGrid != null)
                {
                    UnregisterName("StatusImage");
                    CheckBoxGrid.Children.Remove(CheckBoxText);

                    UnregisterName("CheckBoxText");
                    CheckBoxText = null;
                    UnregisterName("CheckBoxGrid");
                    CheckBoxGrid = null;
                }

                // With Definition and Controller cleared, later handlers such as OnLanguageChanged
                // hit their null checks and return.
                Definition = null;
                Controller = null;
            }
            base.Dispose(disposable);
        }
    }
}
