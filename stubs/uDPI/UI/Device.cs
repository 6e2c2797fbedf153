// Stand-in for the device package runtime (uDPI), UI part: the client device the DTM UI works
// with, its frame UI, resource provider and the UI delegates. WPF-free.
using System;
using System.Collections.Generic;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Interfaces;
using uDPI.Core;
using uDPI.UI;
using uDPI.UI.Adapters;

namespace uDPI.Device
{
    /// <summary>
    /// The device as the UI sees it: reads and writes go through the frame UI (IFrameUi) to the
    /// DTM business object; the package's UI definition builds the views.
    /// </summary>
    public interface IClientDevice : IDeviceBase, IDisposable
    {
        IFrameUi FrameUi { get; }
        IUIConfiguration UIConfiguration { get; }
        IControlFactory ControlFactory { get; }
        List<IWidgetController> WidgetCollection { get; }
        bool IsObserver { get; }

        bool Initialize();
        void OnOnlineStateChange(bool online);
        void RefreshWidgets();
        bool IsFeatureSetMatch(string featureSet);
        void LaunchPopup(string popupName);
        void LaunchMethod(string methodName);

        MessageBoxResult ShowMessageBox(string messageBoxText);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType, MessageBoxResult defaultResult);

        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, Action<DpiList<WriteResult>> callback);
        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, Action<DpiList<WriteResult>> callback, AsyncCallback asyncCallback, object asyncState);
        IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, Action<DpiList<ReadResult>> callback);
    }
}

namespace uDPI.Delegates
{
    /// <summary>Raised with the new culture name when the UI language changes.</summary>
    public delegate void LanguageChangedDelegate(string culture);

    /// <summary>Asks the view to show the popup widget of that name.</summary>
    public delegate void ShowPopupDelegate(string popupName);

    /// <summary>Asks the view to show the method (wizard) widget of that name.</summary>
    public delegate void ShowMethodDelegate(string methodName);

    /// <summary>Called when the user cancels a running progress.</summary>
    public delegate void CancelEventHandler();
}

namespace uDPI.Common
{
    /// <summary>Answer of a message box.</summary>
    public enum MessageBoxResult
    {
        Neutral = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>Buttons of a message box.</summary>
    public enum MessageButtons
    {
        None,
        OK,
        YesNoCancel
    }

    /// <summary>Kind of a message box.</summary>
    public enum MessageType
    {
        Information,
        Question,
        Exclamation
    }
}
