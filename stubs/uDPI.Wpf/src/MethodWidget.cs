// Stand-in for the WPF widget library of the device package runtime (uDPI): the method (wizard)
// widget that shows the pages of a MethodWidgetDefinition and the wizard's Next button. Compile-only;
// WPF does not run here.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common;
using uDPI.Device;

namespace uDPI.UI
{
    /// <summary>
    /// Shows the method wizard (uDPI.UI.MethodWizard, WPF-free) that runs the pages: the controls of
    /// the current page; Next goes on; FinishMethodClicked is raised when the method ends.
    /// </summary>
    public class MethodWidget : Widget
    {
        private MethodWizard _Wizard;
        private MethodWidgetDefinition _Definition;
        /// <summary>The wizard's Next button, shown while the current page enables it.</summary>
        private Button _NextButton = new Button() { Content = "Next", Visibility = Visibility.Collapsed };

        public MethodWidget(IClientDevice device, MethodWidgetDefinition definition, IWidgetController controller, OperationMode mode)
            : base(device, definition, controller, mode)
        {
            _Definition = definition;
            _NextButton.Click += (sender, e) => Next();
            DockPanel.SetDock(_NextButton, Dock.Bottom);
            UIElement pageControls = (UIElement)Content;
            Content = null;
            Content = new DockPanel() { Children = { _NextButton, pageControls } };
        }

        public event FinishMethodDelegate FinishMethodClicked;

        public bool EnableCloseWidget { get; set; }

        public void Launch()
        {
            _Wizard = new MethodWizard(_Definition, Controller, Logger);
            _Wizard.WidgetEnabledChanged += (enabled) => { IsEnabled = enabled; ShowCurrentPage(); };
            _Wizard.FinishMethodClicked += (sender, page) =>
            {
                if (FinishMethodClicked != null)
                {
                    FinishMethodClicked(this, page);
                }
            };
            _Wizard.Launch();
            ShowNextButton();
        }

        public void Next()
        {
            if (_Wizard != null)
            {
                _Wizard.Next();
                ShowNextButton();
            }
        }

        /// <summary>
        /// The page entered last sets the button state: Next is shown while it is VisibleNextEnabled.
        /// </summary>
        private void ShowNextButton()
        {
            _NextButton.Visibility = _Wizard != null && _Wizard.ButtonState == MethodPageButtonState.VisibleNextEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCurrentPage()
        {
            WidgetController controller = Controller as WidgetController;
            MethodPageDefinition page = _Wizard.CurrentPage == null ? null : _Definition.Pages.Find(P => P.Name == _Wizard.CurrentPage.Name);
            if (controller == null || page == null)
            {
                return;
            }
            ShowControls(controller.Controls.Where(C => C.Definition != null && page.Elements.Contains(C.Definition)));
        }
    }
}
