/*
 * Hosts a tree of child controls inside a WPF user control built from a LayoutDefinition.
 * Initialize applies width and margin. BuildLayout then walks the child definitions, filtering by
 * the IncludeIf feature set and LazyLoad, and hands each remaining one to AddControl. AddControl
 * creates the control through Device.ControlFactory and places it in tree.Items by ElementIndex.
 * Children of a WaveOptionSet definition are added at the same level as the set. Mouse-wheel input
 * is re-raised on tree, and Dispose disposes the items, clears them and unhooks the wheel handler.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using System.Linq;
using uDPI.Configuration;
using System.Windows;
using System.ComponentModel;
using uDPI.UI;
using System.Windows.Threading;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Interaction logic for TreeViewLayout.xaml
    /// </summary>
    public partial class TreeViewLayout : UserControl, IControl
    {
        #region Properties
        /// <summary>
        /// These are plain public fields; the getters report them, not the actual IsEnabled and
        /// Visibility, so both read false until a setter runs or the fields are assigned.
        /// </summary>
        public bool _Enabled = false;
        public bool _Visible = false;
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }
        public ILogger Logger { get; set; }
        #endregion

        #region set in XML
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // Off the UI thread, Invoke at default priority blocks the caller until the
                // assignment runs; PropertyChanged then fires on the calling thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => { this.IsEnabled = _Enabled; }));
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
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => { this.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }));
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
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Public Functions
        public TreeViewLayout()
        {
            // InitializeComponent loads the XAML, which supplies the tree element used by
            // AddControl, OnPreviewMouseWheel and Dispose.
            InitializeComponent();
        }

        /// <summary>
        /// Logger must already be set, since the error paths use it unchecked; Definition.Enabled
        /// is not applied here.
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("TreeViewLayout::Initialize: Failed to Initialize TreeView Layout. Definition is null");
                return;
            }

            LayoutDefinition layout = Definition as LayoutDefinition;
            if (layout == null)
            {
                Logger.Error("TreeViewLayout::Initialize: Failed to Initialize TreeView Layout. Unable to typecast Definition to LayoutDefinition");
                return;
            }
            // A Width of -1 leaves the control's own width in place; any other value is assigned.
            if (Definition.Width != -1)
            {
                this.Width = Definition.Width;
            }
            SetMargin(layout);
            BuildLayout(layout);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Parses the same way as the tab layout: at least four comma-separated numbers, empty
        /// entries dropped, extras ignored. For example "0,4,0,4" gives Thickness(0, 4, 0, 4), and
        /// any bad entry leaves Margin unchanged.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            double leftMargin = 0.0d;
            double topMargin = 0.0d;
            double rightMargin = 0.0d;
            double bottomMargin = 0.0d;

            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("TreeViewLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            string[] charSeparator = new string[] { "," };
            string[] marginArray = ctrlDefinition.Margin.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (marginArray.Count() < 4)
            {
                Logger.Debug("TreeViewLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            if (double.TryParse(marginArray[0], out leftMargin) == false)
            {
                Logger.Debug(string.Format("TreeViewLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginArray[0]));
                return;
            }

            if (double.TryParse(marginArray[1], out topMargin) == false)
            {
                Logger.Debug(string.Format("TreeViewLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", marginArray[1]));
                return;
            }

            if (double.TryParse(marginArray[2], out rightMargin) == false)
            {
                Logger.Debug(string.Format("TreeViewLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", marginArray[2]));
                return;
            }

            if (double.TryParse(marginArray[3], out bottomMargin) == false)
            {
                Logger.Debug(string.Format("TreeViewLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", marginArray[3]));
                return;
            }

            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        private void BuildLayout(LayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("TreeViewLayout::BuildLayout: Failed to build TreeView Layout. Layout Definition is null");
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("TreeViewLayout::BuildLayout: Failed to build TreeView Layout. Children control definition is null ");
                return;
            }

            foreach (var child in layout.Children)
            {
                ControlDefinition childDefinition = (ControlDefinition)child;
                // A child is built when it has no IncludeIf or when the device reports that
                // feature set as matching; LazyLoad children are skipped and never added by this
                // method.
                if (string.IsNullOrEmpty(childDefinition.IncludeIf) || Device.IsFeatureSetMatch(childDefinition.IncludeIf))
                {
                    if (childDefinition.LazyLoad == false)
                    {
                        AddControl(childDefinition);
                        // For a WaveOptionSet, the set itself is added first, then each of its
                        // children through AddControl. The children become entries of tree beside
                        // the set, not nested under it, and they are not checked against IncludeIf
                        // or LazyLoad.
                        if (childDefinition.TypeOf == "WaveOptionSet" && childDefinition.Children.Count > 0)
                        {
                            foreach (var optionChild in childDefinition.Children)
                            {
                                ControlDefinition optionDefinition =  (ControlDefinition)(optionChild);
                                if (optionDefinition == null)
                                {
                                    Logger.Error("TreeViewLayout::BuildLayout: Failed to build TreeView Layout. Children control definition is null");
                                    // This return exits all of BuildLayout, so the remaining
                                    // top-level children are not added either.
                                    return;
                                }
                                AddControl(optionDefinition);

                            }
                        }



                    }
                }
            }
        }

        /// <summary>
        /// Creates one control and positions it by ElementIndex, where a negative index or one
        /// above the current count appends. With three items, index 1 inserts at position 1 and
        /// shifts the old items at 1 and 2 to 2 and 3, while index 5 appends as the fourth item.
        /// Children are added in definition order, so an index refers to the position at the time
        /// of insertion.
        /// </summary>
        private void AddControl(ControlDefinition controlDefinition)
        {
            // Checked for each control; on failure it logs with the definition name and adds
            // nothing, while BuildLayout goes on with the next child.
            if ((Device == null) || (Device.ControlFactory == null) || (Controller == null))
            {
                Logger.Error(string.Format("TreeViewLayout::AddControlHandler: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }

            IControl control = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (control == null)
            {
                Logger.Error(string.Format("TreeViewLayout::AddControlHandler: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }
            if (controlDefinition.ElementIndex >= 0)
            {
                if (controlDefinition.ElementIndex <= tree.Items.Count)
                {
                    tree.Items.Insert(controlDefinition.ElementIndex, control);
                }
                else
                {
                    tree.Items.Add(control);
                }
            }
            else
            {
                tree.Items.Add(control);
            }
        }

        /// <summary>
        /// Marking the preview handled also marks the paired MouseWheel event for the original
        /// source, so elements inside the tree do not react to it. The copy raised on tree carries
        /// the same device, timestamp and delta and bubbles from tree up through its ancestors.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            MouseWheelEventArgs eventArgs = new MouseWheelEventArgs(e.MouseDevice,e.Timestamp, e.Delta);
            eventArgs.RoutedEvent = MouseWheelEvent;
            tree.RaiseEvent(eventArgs); 
        }
        #endregion


        #region IControl
        public void Close()
        {
            if (Device == null)
            {
                Logger.Error("TreeViewLayout::Close: Failed to Remove Control. Device object is null");
                return;
            }

        }

        public void OnCultureChanged(string culture)
        {
        }
        #endregion

        #region Dispose Functions
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Every tree item is enumerated as IControl, which matches what AddControl inserts.
        /// tree.Items is touched without marshalling, so WPF requires this call on the thread that
        /// owns the control. Only Device is cleared; Controller, Definition and Logger keep their
        /// references.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable == true)
            {
                if (tree.Items != null)
                {
                    foreach (IControl ctrl in tree.Items)
                    {
                        if (ctrl != null)
                        {
                            ctrl.Dispose();
                        }
                    }
                    tree.Items.Clear();
                }
                this.PreviewMouseWheel -= OnPreviewMouseWheel;
                if (Device != null)
                {
                    Device = null;
                }
            }
        }
        #endregion


    }
}
