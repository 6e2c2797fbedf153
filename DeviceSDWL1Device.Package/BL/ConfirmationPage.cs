/*
 * Runs a wizard step that confirms whether to go on with the reset. Entering the page enables the
 * widget and shows an enabled Next button. On Next, the page queues the finish page when the no
 * option is checked, or the selection page otherwise.
 */
using DeviceSDWL1Device.Controls;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSDWL1Device.BL
{
    public class ConfirmationPage : MethodPage
    {
        #region Constructor

        public ConfirmationPage(ILogger logger)
            : base(logger)
        {
            _Log = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Enter
        /// </summary>
        public override void Enter()
        {
            if (Wizard == null)
            {
                _Log.Error($"ConfirmationPage :: Enter : Wizard is NULL");
                return;
            }
            Wizard.IsWidgetEnabled = true;
            Wizard.SetActionButtonState(MethodPageButtonState.VisibleNextEnabled);
        }

        /// <summary>
        /// OnNext
        /// </summary>
        /// <param name="callback"></param>
        public override void OnNext(LoadNextCallback callback)
        {
            // When either reference is missing, the callback is not invoked, so the wizard does
            // not advance.
            if (Controller == null || Wizard == null)
            {
                _Log.Error($"ConfirmationPage :: OnNext :: Controller or Wizard is NULL");
                return;
            }
            // Disabled so the choice cannot change while the next page loads; SelectionPage's
            // Enter turns it back on.
            Wizard.IsWidgetEnabled = false;
            RadioButton noRadioButton = Controller.GetControl("ResetConfirmNo") as RadioButton;
            // Any state other than checked, including neither option being picked, leads to
            // SelectionPage.
            if (noRadioButton.IsChecked())
            {
                Wizard.AddMethodPage("MethodFinished");
                callback.Invoke();
            }
            else
            {
                Wizard.AddMethodPage("SelectionPage");
                callback.Invoke();
            }
        }

        #endregion
    }
}
