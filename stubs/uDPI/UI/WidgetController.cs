// Stand-in for the device package runtime (uDPI), UI part: the control factory, the widget controller
// that holds a widget's controls and data items and drives its mediators, and the method wizard that
// runs the pages of a method widget. WPF-free: where a control class cannot be loaded (a WPF control
// under Mono) a ControlState holds the control's state in its place.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using uDPI.Common;
using uDPI.Core;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Device;
using uDPI.Log;
using uDPI.Presentation;
using uDPI.Relation;
using uDPI.UI.Adapters;
using uDPI.UI.Events;
using uDPI.UI.Mediators;
using uDPI.Util;

namespace uDPI.UI
{
    #region Control factory

    /// <summary>
    /// Creates controls by the class their definition names (ControlDefinition.Type, a class of the
    /// package) and widgets: a WidgetController with the WPF widget of the widget library on it.
    /// </summary>
    internal class ControlFactory : IControlFactory
    {
        private const string WidgetType = "uDPI.UI.Widget, uDPI.Wpf";
        private const string MethodWidgetType = "uDPI.UI.MethodWidget, uDPI.Wpf";

        private IClientDevice _Device;
        private DPIPackage _Package;
        private ILogger _Log;

        public ControlFactory(IClientDevice device, DPIPackage package, ILogger logger)
        {
            _Device = device;
            _Package = package;
            _Log = logger;
        }

        /// <summary>
        /// Creates the control of the definition, sets Definition, Controller, Device and Logger, registers
        /// it with the controller (GetControl finds it) and initializes it. A class that cannot be loaded
        /// here gets a ControlState in its place.
        /// </summary>
        public IControl CreateControl(IWidgetController controller, ControlDefinition definition)
        {
            if (definition == null)
            {
                _Log.Error("ControlFactory::CreateControl:Failed to create a control, definition is null");
                return null;
            }
            IControl control = null;
            Type type = _Package.GetType(definition.Type, false);
            try
            {
                control = type == null ? null : Activator.CreateInstance(type, true) as IControl;
            }
            catch (Exception exception)
            {
                _Log.Debug(string.Format("ControlFactory::CreateControl:{0} cannot be created here: {1}", definition.Type, exception.Message));
            }
            if (control == null)
            {
                control = new ControlState();
            }
            control.Definition = definition;
            control.Controller = controller;
            control.Device = _Device;
            control.Logger = _Log;
            WidgetController widgetController = controller as WidgetController;
            if (widgetController != null)
            {
                widgetController.RegisterControl(control);
            }
            control.Initialize();
            return control;
        }

        /// <summary>
        /// Creates the widget's controller (controls, items, mediators) and the WPF widget of the widget
        /// library on it; where WPF cannot be loaded the controller's WPF-free widget.
        /// </summary>
        public IWidget CreateWidget(IClientDevice device, WidgetDefinition definition, OperationMode mode)
        {
            if (definition == null)
            {
                _Log.Error("ControlFactory::CreateWidget:Failed to create a widget, definition is null");
                return null;
            }
            WidgetController controller = new WidgetController(device, definition, mode, _Log);
            IWidget widget = null;
            try
            {
                Type type = Type.GetType(definition is MethodWidgetDefinition ? MethodWidgetType : WidgetType, false);
                widget = type == null ? null : Activator.CreateInstance(type, device, definition, controller, mode) as IWidget;
            }
            catch (Exception exception)
            {
                _Log.Exception(string.Format("ControlFactory::CreateWidget:WPF widget of {0} not created", definition.Name), exception);
            }
            if (widget != null)
            {
                controller.Widget = widget;
            }
            return controller.Widget;
        }
    }

    #endregion

    #region Control state

    /// <summary>
    /// The state of a control whose class cannot be loaded here (a WPF control under Mono): enabled,
    /// visible, its data item; a container creates its child controls through the control factory as
    /// the layout would.
    /// </summary>
    public class ControlState : IControl, INotifyPropertyChanged
    {
        private bool _Enabled = true;
        private bool _Visible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ControlDefinition Definition { get; set; }
        public IClientDevice Device { get; set; }
        public IWidgetController Controller { get; set; }
        public ILogger Logger { get; set; }
        public IDataItem DataItem { get; private set; }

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

        /// <summary>
        /// Takes Enabled and Visible from the definition, binds the data item it names and creates the
        /// child controls (those whose IncludeIf the device matches).
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("ControlState::Initialize:Failed to initialize, Definition is null");
                return;
            }
            Enabled = Definition.Enabled;
            Visible = Definition.Visible;
            if (!string.IsNullOrEmpty(Definition.DataItem) && Controller != null)
            {
                DataItem = Controller.GetOrCreateBindableDataItem(Definition.DataItem);
            }
            if (Device == null || Device.ControlFactory == null)
            {
                return;
            }
            foreach (ControlDefinition child in Definition.Elements.OfType<ControlDefinition>())
            {
                if (string.IsNullOrEmpty(child.IncludeIf) || Device.IsFeatureSetMatch(child.IncludeIf))
                {
                    Device.ControlFactory.CreateControl(Controller, child);
                }
            }
        }

        public void Dispose()
        {
            Device = null;
            Controller = null;
            DataItem = null;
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

    #endregion

    #region Widget

    /// <summary>
    /// The widget as its controller knows it where no WPF widget is on it: name, mode, dirty state.
    /// </summary>
    public class WidgetModel : IWidget
    {
        private WidgetController _Controller;

        public WidgetModel(WidgetController controller, string widgetName, OperationMode mode)
        {
            _Controller = controller;
            WidgetName = widgetName;
            Mode = mode;
            Widgets = new UIWidgetCollection();
        }

        public string WidgetName { get; set; }
        public OperationMode Mode { get; set; }
        public bool IsEnabled { get; private set; } = true;
        public IWidgetController Controller { get { return _Controller; } }
        public UIWidgetCollection Widgets { get; private set; }

        public bool IsDirty
        {
            get { return _Controller != null && _Controller.GetHotItems().Count > 0; }
        }

        public void ClearHotItems()
        {
            if (_Controller != null)
            {
                _Controller.ClearHotItems(null);
            }
        }

        public void SetEnableState(bool state)
        {
            IsEnabled = state;
        }

        public void Dispose()
        {
            if (_Controller != null)
            {
                WidgetController controller = _Controller;
                _Controller = null;
                controller.Dispose();
            }
        }
    }

    #endregion

    #region Widget controller

    /// <summary>
    /// Controls, data items and device access of one widget. Built from the widget's definition: the
    /// widget's own items (Item), its controls (through the device's control factory; those of a
    /// method widget's pages too) with the data items they name, then its mediators by class name with
    /// (string name, IWidgetController, ILogger). Activate reads the data items and calls every
    /// mediator's OnWidgetActivate; a data item whose device value changes is handed to
    /// OnDeviceValueChanged; OnPostWriteAction follows every write. Reads and writes go through the
    /// client device.
    /// </summary>
    public class WidgetController : IWidgetController
    {
        #region Members

        private IClientDevice _Device;
        private WidgetDefinition _Definition;
        private ILogger _Log;
        private List<IControl> _Controls = new List<IControl>();
        private List<IControl> _TopControls = new List<IControl>();
        private List<IDataItem> _BindableItems = new List<IDataItem>();
        private List<IWidgetMediator> _Mediators = new List<IWidgetMediator>();

        #endregion

        public WidgetController(IClientDevice device, WidgetDefinition definition, OperationMode mode, ILogger logger)
        {
            _Device = device;
            _Definition = definition;
            _Log = logger;
            Widget = new WidgetModel(this, definition.Name, mode);
            if (device.WidgetCollection != null)
            {
                device.WidgetCollection.Add(this);
            }
            foreach (WidgetItemDefinition item in definition.Items)
            {
                DataItem dataItem = new DataItem(item.Name, null);
                if (item.Value != null)
                {
                    dataItem.SetValue(DataValue.GetDataValue(DPIUtility.GetDataType(item.DataType), item.Value).Value);
                }
                _BindableItems.Add(dataItem);
            }
            List<ControlDefinition> controls = definition.Elements.OfType<ControlDefinition>().ToList();
            MethodWidgetDefinition methodDefinition = definition as MethodWidgetDefinition;
            if (methodDefinition != null)
            {
                controls.AddRange(methodDefinition.Pages.SelectMany(P => P.Elements.OfType<ControlDefinition>()));
            }
            foreach (ControlDefinition control in controls)
            {
                if (!string.IsNullOrEmpty(control.IncludeIf) && !device.IsFeatureSetMatch(control.IncludeIf))
                {
                    continue;
                }
                IControl created = device.ControlFactory.CreateControl(this, control);
                if (created != null)
                {
                    _TopControls.Add(created);
                }
            }
            DPIPackage package = device.Package as DPIPackage;
            foreach (MediatorDefinition mediator in definition.Mediators)
            {
                IWidgetMediator created = package == null ? null : package.CreateInstance(mediator.Type, mediator.Name, this, logger) as IWidgetMediator;
                if (created == null)
                {
                    _Log.Error(string.Format("WidgetController::WidgetController:Failed to create the mediator {0} of type {1}", mediator.Name, mediator.Type));
                    continue;
                }
                _Mediators.Add(created);
            }
        }

        #region Properties

        /// <summary>The widget on this controller (the WPF widget, else the WPF-free WidgetModel).</summary>
        public IWidget Widget { get; set; }
        public IClientDevice Device { get { return _Device; } }
        public WidgetDefinition Definition { get { return _Definition; } }
        public IResourceProvider ResourceProvider { get { return _Device == null ? null : _Device.ResourceProvider; } }
        public List<IDataItem> BindableItemCollection { get { return _BindableItems; } }
        /// <summary>The controls of the widget's layout root (and of its pages), which the widget shows.</summary>
        public List<IControl> Controls { get { return _TopControls; } }

        #endregion

        #region Controls and items

        /// <summary>
        /// Called by the control factory for every control it creates for this widget.
        /// </summary>
        internal void RegisterControl(IControl control)
        {
            _Controls.Add(control);
        }

        /// <summary>
        /// The control whose definition has that name, or null.
        /// </summary>
        public IControl GetControl(string name)
        {
            return _Controls.FirstOrDefault(C => C.Definition != null && C.Definition.Name == name);
        }

        /// <summary>
        /// The widget item or bound data item of that name, or null.
        /// </summary>
        public IDataItem GetItem(string name)
        {
            return _BindableItems.FirstOrDefault(I => I.Name == name);
        }

        /// <summary>
        /// The data item of that name; a new one on the device parameter of that name when there is none.
        /// </summary>
        public IDataItem GetOrCreateBindableDataItem(string name)
        {
            IDataItem item = GetItem(name);
            if (item != null)
            {
                return item;
            }
            VariableDefinition variable = _Device.FDADeviceConfiguration == null ? null : _Device.FDADeviceConfiguration.GetVariableDefinition(name);
            if (variable == null)
            {
                _Log.Error(string.Format("WidgetController::GetOrCreateBindableDataItem:No parameter {0} in the package", name));
            }
            item = new DataItem(name, variable);
            _BindableItems.Add(item);
            return item;
        }

        #endregion

        #region Activation, events

        /// <summary>
        /// Reads the widget's data items, then calls every mediator's OnWidgetActivate.
        /// </summary>
        public void Activate()
        {
            RefreshWidgetItems();
            foreach (IWidgetMediator mediator in _Mediators.ToArray())
            {
                mediator.OnWidgetActivate();
            }
        }

        public void Deactivate()
        {
        }

        /// <summary>
        /// Reads the data items bound to device parameters in the widget's mode; each item takes the
        /// value read (a bad status leaves it as it was).
        /// </summary>
        public void RefreshWidgetItems()
        {
            DpiList<ReadSpecifier> items = new DpiList<ReadSpecifier>(_BindableItems.OfType<DataItem>().Where(I => I.Definition != null).Select(I => new ReadSpecifier(I.Name)));
            if (items.Count == 0 || _Device == null)
            {
                return;
            }
            _Device.Read(new OperationContext { OperationMode = Widget.Mode }, items, (readResults) =>
            {
                if (readResults == null)
                {
                    _Log.Error("WidgetController::RefreshWidgetItems:Failed to read the widget items, results are null");
                    return;
                }
                foreach (ReadResult result in readResults)
                {
                    if (result != null && !result.IsStatusBad())
                    {
                        SetDeviceValue(result.Name, result.GetValue());
                    }
                }
            });
        }

        /// <summary>
        /// The action of a button: a method widget of that name is launched as a method, any other
        /// widget as a popup.
        /// </summary>
        public void ExecuteEvent(string action)
        {
            WidgetDefinition definition = _Device.UIConfiguration == null ? null : _Device.UIConfiguration.GetWidgetDefinition(action);
            if (definition == null)
            {
                _Log.Error(string.Format("WidgetController::ExecuteEvent:No widget {0} for the action", action));
                return;
            }
            if (definition is MethodWidgetDefinition)
            {
                _Device.LaunchMethod(action);
                return;
            }
            _Device.LaunchPopup(action);
        }

        /// <summary>
        /// Sets the item's device value; a changed value is handed to every mediator's OnDeviceValueChanged.
        /// </summary>
        private void SetDeviceValue(string name, object value)
        {
            IDataItem item = GetItem(name);
            if (item == null)
            {
                return;
            }
            object before = item.DeviceValue;
            item.SetValue(value);
            if (Equals(before == null ? null : before.ToString(), value == null ? null : value.ToString()))
            {
                return;
            }
            foreach (IWidgetMediator mediator in _Mediators.ToArray())
            {
                mediator.OnDeviceValueChanged(this, new DataItemEventArgs(item));
            }
        }

        #endregion

        #region Read, Write

        public IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, Action<DpiList<ReadResult>> callback)
        {
            return _Device.Read(context, itemsToRead, callback);
        }

        /// <summary>
        /// Writes through the device; the items written with good status take the written value, then the
        /// callback runs, then every mediator's OnPostWriteAction.
        /// </summary>
        public IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, Action<DpiList<WriteResult>> callback)
        {
            return _Device.Write(context, itemsToWrite, (writeResults) =>
            {
                if (writeResults != null && itemsToWrite != null)
                {
                    foreach (WriteResult result in writeResults)
                    {
                        WriteSpecifier written = itemsToWrite.Find(W => W.Name == result.Name);
                        if (!result.IsStatusBad() && written != null)
                        {
                            SetDeviceValue(result.Name, written.Value == null ? null : written.Value.Value);
                        }
                    }
                }
                if (callback != null)
                {
                    callback(writeResults);
                }
                foreach (IWidgetMediator mediator in _Mediators.ToArray())
                {
                    mediator.OnPostWriteAction(this, new WriteResultItemsEventArgs());
                }
            });
        }

        public IAsyncResult WriteHotItemsAsync(Priorities priority, Action<DpiList<WriteResult>> callback)
        {
            return WriteAsync(new OperationContext { OperationMode = Widget.Mode, Priority = priority }, GetHotItems(), callback);
        }

        /// <summary>
        /// The items the user changed (hot), as write specifiers of the parameter's data type.
        /// </summary>
        public DpiList<WriteSpecifier> GetHotItems()
        {
            DpiList<WriteSpecifier> hotItems = new DpiList<WriteSpecifier>();
            foreach (DataItem item in _BindableItems.OfType<DataItem>().Where(I => I.IsHot && I.Definition != null))
            {
                hotItems.Add(new WriteSpecifier(item.Name, DataValue.GetDataValue(DPIUtility.GetDataType(item.Definition.DataType), item.Value)));
            }
            return hotItems;
        }

        /// <summary>
        /// Without results every hot item goes back to its device value; with results the items written
        /// with good status are no longer hot.
        /// </summary>
        public void ClearHotItems(DpiList<WriteResult> writeResults)
        {
            foreach (DataItem item in _BindableItems.OfType<DataItem>().Where(I => I.IsHot))
            {
                if (writeResults == null)
                {
                    item.SetValue(item.DeviceValue);
                }
                else if (writeResults.Exists(R => R.Name == item.Name && !R.IsStatusBad()))
                {
                    item.IsHot = false;
                }
            }
        }

        /// <summary>
        /// Shows the errors of the bad results in a message box; true when there were any.
        /// </summary>
        public bool HandleErrorWarningMessages(DpiList<WriteResult> writeResults)
        {
            if (writeResults == null)
            {
                return false;
            }
            List<string> errors = writeResults.Where(R => R.IsStatusBad()).Select(R => R.Name + ": " + (R.DiagnosticInfo != null && R.DiagnosticInfo.ErrorText != null ? R.DiagnosticInfo.ErrorText.Text : R.StatusCode.ToString())).ToList();
            if (errors.Count == 0)
            {
                return false;
            }
            _Device.ShowMessageBox(string.Join(Environment.NewLine, errors));
            return true;
        }

        #endregion

        public void Dispose()
        {
            foreach (IWidgetMediator mediator in _Mediators)
            {
                mediator.Dispose();
            }
            _Mediators.Clear();
            foreach (IControl control in _Controls)
            {
                control.Dispose();
            }
            _Controls.Clear();
            _TopControls.Clear();
            if (_Device != null && _Device.WidgetCollection != null)
            {
                _Device.WidgetCollection.Remove(this);
            }
        }
    }

    #endregion

    #region Method wizard

    /// <summary>
    /// Runs the pages of a method widget: Launch enters the first page; Next calls the current page's
    /// OnNext, and when the page calls back, the page it added is created by its class name with
    /// (ILogger), given Wizard and Controller, and entered. A page name without a class (or none
    /// added) finishes the method: FinishMethodClicked is raised.
    /// </summary>
    public class MethodWizard : IMethodWizard
    {
        private Queue<string> _NextPages = new Queue<string>();
        private MethodWidgetDefinition _Definition;
        private IWidgetController _Controller;
        private ILogger _Log;
        private bool _IsWidgetEnabled = true;

        public MethodWizard(MethodWidgetDefinition definition, IWidgetController controller, ILogger logger)
        {
            _Definition = definition;
            _Controller = controller;
            _Log = logger;
        }

        public event FinishMethodDelegate FinishMethodClicked;
        /// <summary>Raised when a page turns the widget on or off.</summary>
        public event Action<bool> WidgetEnabledChanged;

        public IMethodPage CurrentPage { get; private set; }
        public MethodPageButtonState ButtonState { get; private set; }

        public bool IsWidgetEnabled
        {
            get { return _IsWidgetEnabled; }
            set
            {
                _IsWidgetEnabled = value;
                if (WidgetEnabledChanged != null)
                {
                    WidgetEnabledChanged(value);
                }
            }
        }

        public void Launch()
        {
            LoadPage(_Definition.FirstPage);
        }

        public void Next()
        {
            if (CurrentPage == null)
            {
                _Log.Error("MethodWizard::Next:No page is loaded");
                return;
            }
            CurrentPage.OnNext(() => LoadPage(_NextPages.Count > 0 ? _NextPages.Dequeue() : null));
        }

        public void SetActionButtonState(MethodPageButtonState state)
        {
            ButtonState = state;
        }

        public void AddMethodPage(string pageName)
        {
            _NextPages.Enqueue(pageName);
        }

        public void AddAbortMethod(string pageName, bool isAbort)
        {
            _NextPages.Clear();
            _NextPages.Enqueue(pageName);
        }

        public void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> writeResults, string message, string abortPage, string errorPage, LoadNextCallback callback)
        {
            _NextPages.Clear();
            _NextPages.Enqueue(writeResults == null ? errorPage : abortPage);
            if (callback != null)
            {
                callback();
            }
        }

        private void LoadPage(string pageName)
        {
            MethodPageDefinition pageDefinition = pageName == null ? null : _Definition.Pages.Find(P => P.Name == pageName);
            if (pageDefinition == null || string.IsNullOrEmpty(pageDefinition.Type))
            {
                if (FinishMethodClicked != null)
                {
                    FinishMethodClicked(this, CurrentPage);
                }
                return;
            }
            DPIPackage package = _Controller.Device == null ? null : _Controller.Device.Package as DPIPackage;
            MethodPage page = package == null ? null : package.CreateInstance(pageDefinition.Type, _Log) as MethodPage;
            if (page == null)
            {
                _Log.Error(string.Format("MethodWizard::LoadPage:Failed to create the page {0} of type {1}", pageName, pageDefinition.Type));
                return;
            }
            page.Name = pageName;
            page.Wizard = this;
            page.Controller = _Controller;
            CurrentPage = page;
            page.Enter();
        }
    }

    #endregion
}
