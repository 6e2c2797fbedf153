// Stand-in for the device package runtime (uDPI), UI part: the base of the package's widget
// mediators (screen logic) and the events the widget controller hands them. WPF-free.
using System;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.UI.Events;

namespace uDPI.UI.Events
{
    /// <summary>
    /// Arguments of the action after a write.
    /// </summary>
    public class WriteResultItemsEventArgs : EventArgs
    {
    }
}

namespace uDPI.UI.Mediators
{
    /// <summary>
    /// Screen logic of a widget, created by class name from the widget's definition with
    /// (string name, IWidgetController, ILogger).
    /// </summary>
    public interface IWidgetMediator : IDisposable
    {
        string Name { get; }
        void OnWidgetActivate();
        void OnDeviceValueChanged(object sender, DataItemEventArgs eventArgs);
        void OnPostWriteAction(object source, WriteResultItemsEventArgs eventArgs);
    }

    /// <summary>
    /// Base of the mediators: keeps the name, the widget controller and the logger; every
    /// handler does nothing unless a mediator overrides it.
    /// </summary>
    public abstract class WidgetMediatorBase : IWidgetMediator
    {
        protected IWidgetController _WidgetController;
        protected ILogger _Log;

        protected WidgetMediatorBase(string name, IWidgetController widgetController, ILogger logger)
        {
            Name = name;
            _WidgetController = widgetController;
            _Log = logger;
        }

        public string Name { get; private set; }

        public virtual void OnWidgetActivate()
        {
        }

        public virtual void OnDeviceValueChanged(object sender, DataItemEventArgs eventArgs)
        {
        }

        public virtual void OnPostWriteAction(object source, WriteResultItemsEventArgs eventArgs)
        {
        }

        public virtual void Dispose()
        {
            _WidgetController = null;
        }
    }
}
