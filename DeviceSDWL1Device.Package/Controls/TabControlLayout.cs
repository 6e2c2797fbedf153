/*
 * Builds a WPF tab control from a TabControlDefinition and exposes it through IControl. After
 * Definition, Device, Controller and Logger are assigned, Initialize applies the maximum width,
 * parses the margin string and asks Device.ControlFactory for one control per child definition,
 * adding each to Items in order. Enabled and Visible move their WPF property changes onto the
 * control's dispatcher and then raise PropertyChanged. Dispose disposes the added controls, clears
 * Items on the UI thread and drops the Device, Controller and Definition references.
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
    public class TabControlLayout : TabControl, IControl
    {
        #region Properties
        /// <summary>
        /// Backs Visible; the getter returns this field, not the control's current Visibility, so
        /// it reads false until the setter runs or the field is assigned.
        /// </summary>
        public bool _Visible = false;
        public ControlDefinition Definition { get; set; }
        public IClientDevice Device { get; set; }
        public IWidgetController Controller { get; set; }
        public ILogger Logger { get; set; }
        #endregion

        #region Set In XML
        /// <summary>
        /// Starts true; Initialize sets IsEnabled directly from Definition.Enabled, which leaves
        /// this field and the PropertyChanged event untouched.
        /// </summary>
        public bool _Enabled = true;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // Off the UI thread, Invoke blocks the caller until the dispatcher reaches
                // ApplicationIdle priority and applies the value; PropertyChanged is then raised
                // on the calling thread, not the UI thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => { this.IsEnabled = _Enabled; }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                OnPropertyChanged("Enabled");
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                // Same marshalling as Enabled; the lambda uses the captured value, and false maps
                // to Collapsed, so the hidden control takes no layout space.
                if (!this.Dispatcher.CheckAccess())
                {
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
        /// The explicit add and remove forward to the protected _PropertyChanged field so that
        /// OnPropertyChanged can null-check and invoke it directly.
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
            if (_PropertyChanged == null)
            {
                return;
            }
            _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Logger is used without a check, so it must be set before this runs; a missing or
        /// wrong-typed Definition logs and returns before any layout is touched.
        /// </summary>
        public virtual void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Definition is null");
                return;
            }

            TabControlDefinition ctrlLayout = Definition as TabControlDefinition;
            if (ctrlLayout == null)
            {
                Logger.Error("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Unable to typecast Definition to TabControlDefinition");
                return;
            }
            // A MaxWidth of zero or less in the definition keeps the control's current MaxWidth.
            this.MaxWidth = (Definition.MaxWidth > 0) ? Definition.MaxWidth : this.MaxWidth;
            SetMargin(ctrlLayout);
            BuildLayout(ctrlLayout);
            this.IsEnabled = Definition.Enabled;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Expects at least four comma-separated numbers in left, top, right, bottom order. Empty
        /// entries are dropped first, so "5,,10,5,10" yields 5, 10, 5, 10, and entries past the
        /// fourth are ignored. Any failure logs at debug level and leaves Margin unchanged.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            double leftMargin = 0.0d;
            double topMargin = 0.0d;
            double rightMargin = 0.0d;
            double bottomMargin = 0.0d;

            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("TabControlLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            string[] charSeparator = new string[] { "," };
            string[] marginArray = ctrlDefinition.Margin.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (marginArray.Count() < 4)
            {
                Logger.Debug("TabControlLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            if (double.TryParse(marginArray[0], out leftMargin) == false)
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginArray[0]));
                return;
            }

            if (double.TryParse(marginArray[1], out topMargin) == false)
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", marginArray[1]));
                return;
            }

            if (double.TryParse(marginArray[2], out rightMargin) == false)
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", marginArray[2]));
                return;
            }

            if (double.TryParse(marginArray[3], out bottomMargin) == false)
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", marginArray[3]));
                return;
            }

            // Margin is assigned only after all four values parse, so a bad bottom value never
            // leaves a partly applied thickness.
            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        private void BuildLayout(TabControlDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Layout Definition is null");
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Children control definition is null ");
                return;
            }

            // Checked once before the loop because every child needs both the factory and the
            // controller.
            if ((Device == null) || (Device.ControlFactory == null) || (Controller == null))
            {
                Logger.Error("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Device or ControlFactory or Controller object is null");
                return;
            }

            foreach (var child in layout.Children)
            {
                // This is a direct cast: a null child passes as null and is caught below, but a
                // child of another type throws InvalidCastException.
                TabItemDefinition def = (TabItemDefinition)child;
                if (def == null)
                {
                    Logger.Error("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Children control definition is null");
                    // Returning here or after a failed creation stops the loop; tabs already added
                    // stay in Items.
                    return;
                }

                IControl control = Device.ControlFactory.CreateControl(Controller, def);
                if (control == null)
                {
                    Logger.Error(string.Format("TabControlLayout::AddControl: Failed to create control for the definition {0} ", def.Name));
                    return ;
                }
                this.Items.Add(control);
            }
        }
        #endregion

        #region Dispose Functions
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Items are enumerated as IControl, which holds for everything BuildLayout added. The
        /// child Dispose calls run on the calling thread, while Clear is marshalled to the UI
        /// thread with a blocking Invoke. Logger is kept.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable == true)
            {
                if (this.Items != null)
                {
                    foreach (IControl ctrl in this.Items)
                    {
                        if (ctrl != null)
                        {
                            ctrl.Dispose();
                        }
                    }
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.Items.Clear();
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() => { this.Items.Clear(); }));
                    }
                    
                }
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion
    }
}
