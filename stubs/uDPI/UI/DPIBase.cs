// Stand-in for the device package runtime (uDPI), UI part: the base of the package's view
// models (property change notification, logger, dispose). WPF-free.
using System;
using System.ComponentModel;
using uDPI.Log;

namespace uDPI
{
    /// <summary>
    /// Base of view models: raises PropertyChanged and keeps the logger.
    /// </summary>
    public abstract class DPIBase : INotifyPropertyChanged, IDisposable
    {
        protected ILogger _Log;

        protected DPIBase(ILogger logger)
        {
            _Log = logger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                PropertyChanged = null;
            }
        }
    }
}
