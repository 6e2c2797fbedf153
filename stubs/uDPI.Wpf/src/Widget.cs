// Stand-in for the WPF widget library of the device package runtime (uDPI): the widget that
// shows the controls of one WidgetDefinition. Compile-only; WPF does not run here.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;

namespace uDPI.UI
{
    /// <summary>
    /// A widget: the controls its controller created from the definition, in a stack.
    /// </summary>
    public class Widget : UserControl, IWidget
    {
        private readonly StackPanel _Panel = new StackPanel();

        public Widget(IClientDevice device, WidgetDefinition definition, IWidgetController controller, OperationMode mode)
        {
            Device = device;
            WidgetDefinition = definition;
            Controller = controller;
            Mode = mode;
            WidgetName = definition.Name;
            Widgets = new UIWidgetCollection();
            Content = _Panel;
            if (!(definition is MethodWidgetDefinition))
            {
                WidgetController widgetController = controller as WidgetController;
                ShowControls(widgetController == null ? new List<IControl>() : widgetController.Controls);
            }
        }

        public ILogger Logger { get; set; }
        public IClientDevice Device { get; private set; }
        public WidgetDefinition WidgetDefinition { get; private set; }
        public IWidgetController Controller { get; private set; }
        public string WidgetName { get; set; }
        public OperationMode Mode { get; set; }
        public UIWidgetCollection Widgets { get; private set; }

        public bool IsDirty
        {
            get { return Controller != null && Controller.GetHotItems().Count > 0; }
        }

        /// <summary>
        /// Shows the controls; one that is no WPF element is shown by the theme's data template.
        /// </summary>
        protected void ShowControls(IEnumerable<IControl> controls)
        {
            _Panel.Children.Clear();
            foreach (IControl control in controls)
            {
                UIElement element = control as UIElement;
                _Panel.Children.Add(element ?? new ContentPresenter() { Content = control });
            }
        }

        public void ClearHotItems()
        {
            if (Controller != null)
            {
                Controller.ClearHotItems(null);
            }
        }

        public void SetEnableState(bool state)
        {
            IsEnabled = state;
        }

        public virtual void Dispose()
        {
            _Panel.Children.Clear();
            if (Controller != null)
            {
                Controller.Dispose();
                Controller = null;
            }
        }
    }
}
