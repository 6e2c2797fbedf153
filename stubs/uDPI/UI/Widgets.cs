// Stand-in for the device package runtime (uDPI), UI part: the WPF-free interfaces of controls,
// widgets, widget controllers, launchers and the UI configuration that the package's controls
// (002), mediators and wizard pages (001) and the DTM UI (004) use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Data;
using uDPI.Core;
using uDPI.Log;

namespace uDPI.UI
{
    /// <summary>
    /// A control built from a ControlDefinition by the control factory.
    /// </summary>
    public interface IControl : IDisposable
    {
        ControlDefinition Definition { get; set; }
        IClientDevice Device { get; set; }
        IWidgetController Controller { get; set; }
        ILogger Logger { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void Initialize();
    }

    /// <summary>
    /// A widget: a set of controls with one controller.
    /// </summary>
    public interface IWidget : IDisposable
    {
        string WidgetName { get; set; }
        OperationMode Mode { get; set; }
        bool IsDirty { get; }
        IWidgetController Controller { get; }
        UIWidgetCollection Widgets { get; }
        void ClearHotItems();
        void SetEnableState(bool state);
    }

    /// <summary>
    /// The widgets held by a widget set (one tab each).
    /// </summary>
    public class UIWidgetCollection : List<IWidget>
    {
    }

    /// <summary>
    /// Raised when the dirty (hot) state of a widget changes.
    /// </summary>
    public delegate void WidgetHotStateChangeDelegate();

    /// <summary>
    /// Shows one widget, found by name, in a given mode.
    /// </summary>
    public interface IWidgetLauncher : IDisposable
    {
        IClientDevice Device { get; set; }
        IWidget ActiveWidget { get; }
        void Launch(string widgetName, string mode);
    }

    /// <summary>
    /// Controls, data items and device access of one widget; drives its mediators.
    /// </summary>
    public interface IWidgetController : IDisposable
    {
        IWidget Widget { get; }
        IClientDevice Device { get; }
        IResourceProvider ResourceProvider { get; }
        List<IDataItem> BindableItemCollection { get; }

        void Activate();
        void Deactivate();
        IControl GetControl(string name);
        IDataItem GetItem(string name);
        IDataItem GetOrCreateBindableDataItem(string name);
        void ExecuteEvent(string action);
        void RefreshWidgetItems();

        IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, Action<DpiList<ReadResult>> callback);
        IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, Action<DpiList<WriteResult>> callback);
        IAsyncResult WriteHotItemsAsync(Priorities priority, Action<DpiList<WriteResult>> callback);
        DpiList<WriteSpecifier> GetHotItems();
        void ClearHotItems(DpiList<WriteResult> writeResults);
        bool HandleErrorWarningMessages(DpiList<WriteResult> writeResults);
    }

    /// <summary>
    /// The package's UI definition (PackageUI.xml).
    /// </summary>
    public interface IUIConfiguration
    {
        MenuGroupDefinition GetMenuGroupDefinition(string menuName);
        MenuItemDefinition GetMenuItemDefinition(string menuName);
        WidgetDefinition GetWidgetDefinition(string widgetName);
    }

    /// <summary>
    /// Arguments of a change of a data item's device value.
    /// </summary>
    public class DataItemEventArgs : EventArgs
    {
        public DataItemEventArgs(IDataItem item)
        {
            Item = item;
        }

        public IDataItem Item { get; private set; }
    }
}

namespace uDPI.UI.Adapters
{
    /// <summary>
    /// Creates controls and widgets from their definitions (the control class named by
    /// ControlDefinition.Type; the widget classes of the WPF widget library).
    /// </summary>
    public interface IControlFactory
    {
        IControl CreateControl(IWidgetController controller, ControlDefinition definition);
        IWidget CreateWidget(IClientDevice device, WidgetDefinition definition, OperationMode mode);
    }
}

namespace uDPI.Core
{
    /// <summary>
    /// Instances kept by type for a device or view.
    /// </summary>
    public interface IDPIContainer
    {
    }
}
