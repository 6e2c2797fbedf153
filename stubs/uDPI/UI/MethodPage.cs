// Stand-in for the device package runtime (uDPI), UI part: the base of the pages of a method
// (wizard) widget and the wizard interface the pages drive. WPF-free.
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.Presentation;

namespace uDPI.Presentation
{
    /// <summary>
    /// A page of a method widget.
    /// </summary>
    public interface IMethodPage
    {
        string Name { get; set; }
        void Enter();
        void OnNext(uDPI.UI.LoadNextCallback callback);
    }
}

namespace uDPI.UI
{
    /// <summary>Called by a page when the wizard may load the next page.</summary>
    public delegate void LoadNextCallback();

    /// <summary>Raised by a method widget when its method has finished.</summary>
    public delegate void FinishMethodDelegate(object sender, IMethodPage currentPage);

    /// <summary>State of the wizard's action buttons.</summary>
    public enum MethodPageButtonState
    {
        Hidden,
        VisibleNextEnabled
    }

    /// <summary>
    /// The wizard a method page runs in: the pages to come, the action buttons, the abort and
    /// error pages.
    /// </summary>
    public interface IMethodWizard
    {
        bool IsWidgetEnabled { get; set; }
        void SetActionButtonState(MethodPageButtonState state);
        void AddMethodPage(string pageName);
        void AddAbortMethod(string pageName, bool isAbort);
        void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> writeResults, string message, string abortPage, string errorPage, LoadNextCallback callback);
    }

    /// <summary>
    /// Base of the package's method pages, created by class name with (ILogger); the wizard sets
    /// Wizard and Controller before Enter.
    /// </summary>
    public abstract class MethodPage : IMethodPage
    {
        protected ILogger _Log;

        protected MethodPage(ILogger logger)
        {
            _Log = logger;
        }

        public string Name { get; set; }
        public IMethodWizard Wizard { get; set; }
        public IWidgetController Controller { get; set; }

        public virtual void Enter()
        {
        }

        public virtual void OnNext(LoadNextCallback callback)
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
