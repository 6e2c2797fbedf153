// Stand-in for the WPF widget library of the device package runtime (uDPI): the widget set of a
// menu item (one tab per widget), the launcher of a single widget and the collection of widget
// sets. Compile-only; WPF does not run here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;

namespace uDPI.UI
{
    /// <summary>
    /// The widgets named by a menu item, one tab each; the tab header is the widget's label.
    /// </summary>
    public class TabControlWidget : TabControl, IWidget
    {
        /// <summary>The menu name; not the element name, which must be an identifier.</summary>
        public new string Name { get; set; }
        public ILogger Logger { get; set; }
        public IClientDevice Device { get; set; }
        public OperationMode Mode { get; set; }
        public string WidgetName { get { return Name; } set { Name = value; } }
        public IWidgetController Controller { get { return ActiveWidget == null ? null : ActiveWidget.Controller; } }
        public UIWidgetCollection Widgets { get; private set; } = new UIWidgetCollection();

        public event WidgetHotStateChangeDelegate WidgetHotStateChanged;

        public IWidget ActiveWidget
        {
            get
            {
                TabItem item = SelectedItem as TabItem;
                return item == null ? null : item.Content as IWidget;
            }
        }

        public bool IsDirty
        {
            get { return Widgets.Any(W => W != null && W.IsDirty); }
        }

        public void BuildWidget(string menuName)
        {
            MenuItemDefinition menuItem = Device.UIConfiguration.GetMenuItemDefinition(menuName);
            if (menuItem == null || menuItem.Widgets == null)
            {
                Logger.Error(string.Format("TabControlWidget::BuildWidget: no widgets for the menu {0}", menuName));
                return;
            }
            foreach (string widgetName in menuItem.Widgets)
            {
                WidgetDefinition definition = Device.UIConfiguration.GetWidgetDefinition(widgetName);
                IWidget widget = definition == null ? null : Device.ControlFactory.CreateWidget(Device, definition, Mode);
                if (widget == null)
                {
                    Logger.Error(string.Format("TabControlWidget::BuildWidget: failed to create the widget {0}", widgetName));
                    continue;
                }
                Widgets.Add(widget);
                Items.Add(new TabItem() { Header = Device.ResourceProvider.GetString(definition.Label), Content = widget });
            }
            if (Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        public void Initialize()
        {
            if (ActiveWidget != null && ActiveWidget.Controller != null)
            {
                ActiveWidget.Controller.Activate();
            }
        }

        /// <summary>
        /// The widget of the tab that becomes selected is activated (its mediators run).
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Initialize();
        }

        public void RefreshTabItems()
        {
            foreach (IWidget widget in Widgets)
            {
                if (widget.Controller != null)
                {
                    widget.Controller.RefreshWidgetItems();
                }
            }
        }

        public void SetControlState(bool state)
        {
            foreach (IWidget widget in Widgets)
            {
                widget.SetEnableState(state);
            }
        }

        public void SetEnableState(bool state)
        {
            SetControlState(state);
        }

        public void ClearHotItems()
        {
            foreach (IWidget widget in Widgets)
            {
                widget.ClearHotItems();
            }
            OnWidgetHotStateChanged();
        }

        public void ClearTabControlHotStyle()
        {
            foreach (TabItem item in Items)
            {
                item.ClearValue(TabItem.BackgroundProperty);
            }
        }

        public void ClearTabItemHotStyle(IWidget widget)
        {
            foreach (TabItem item in Items)
            {
                if (item.Content == widget)
                {
                    item.ClearValue(TabItem.BackgroundProperty);
                }
            }
            OnWidgetHotStateChanged();
        }

        public void RemoveAll()
        {
            if (ActiveWidget != null && ActiveWidget.Controller != null)
            {
                ActiveWidget.Controller.Deactivate();
            }
        }

        public void Dispose()
        {
            foreach (IWidget widget in Widgets)
            {
                widget.Dispose();
            }
            Widgets.Clear();
            Items.Clear();
        }

        private void OnWidgetHotStateChanged()
        {
            if (WidgetHotStateChanged != null)
            {
                WidgetHotStateChanged();
            }
        }
    }

    /// <summary>
    /// The widget sets built so far, by menu name.
    /// </summary>
    public class TabControlWidgetCollection : List<TabControlWidget>, IDisposable
    {
        public TabControlWidget this[string name]
        {
            get { return Find(W => W.Name == name); }
        }

        public bool Contains(string name)
        {
            return Exists(W => W.Name == name);
        }

        public void Dispose()
        {
            ForEach(W => W.Dispose());
            Clear();
        }
    }

    /// <summary>
    /// Shows one widget, found by name in the UI definition.
    /// </summary>
    public class WidgetPlaceHolderControl : ContentControl, IWidgetLauncher
    {
        public IClientDevice Device { get; set; }
        public IWidget ActiveWidget { get; private set; }

        public void Launch(string widgetName, string mode)
        {
            WidgetDefinition definition = Device.UIConfiguration.GetWidgetDefinition(widgetName);
            if (definition == null)
            {
                return;
            }
            ActiveWidget = Device.ControlFactory.CreateWidget(Device, definition, mode == "Online" ? OperationMode.Online : OperationMode.Offline);
            Content = ActiveWidget;
            if (ActiveWidget != null && ActiveWidget.Controller != null)
            {
                ActiveWidget.Controller.Activate();
            }
        }

        public void Dispose()
        {
            if (ActiveWidget != null)
            {
                ActiveWidget.Dispose();
                ActiveWidget = null;
            }
            Content = null;
        }
    }
}
