using System;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Raised when the view asks its host to close it.
    /// </summary>
    public delegate void CloseEventDelegate();

    /// <summary>
    /// A view the DTM UI host shows for a function: the device view or the About view.
    /// </summary>
    public interface IDeviceUIView : IDisposable
    {
        /// <summary>
        /// Occurs when the user closes the view.
        /// </summary>
        event CloseEventDelegate Close;

        /// <summary>
        /// Builds the view for the given menu name.
        /// </summary>
        /// <param name="menuName">Name of the menu.</param>
        /// <returns>True on success</returns>
        bool Initialize(string menuName);

        /// <summary>
        /// Reloads the values shown.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Called before the view is released; may ask the user about unapplied changes.
        /// </summary>
        /// <returns>True when the view may be released</returns>
        bool PrepareToRelease();

        /// <summary>
        /// Called when the DTM goes online or offline.
        /// </summary>
        /// <param name="state">True when online.</param>
        void OnOnlineStateChanged(bool state);
    }
}
