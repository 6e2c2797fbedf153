/*
 * Runs the wizard step that writes reset_energy_left to the device. Next writes 1 when the Execute
 * option is checked and 0 otherwise. It then queues the finish page on success, or hands off to
 * the failed/error page handling when the write fails. Entering the page enables the widget and
 * shows an enabled Next button.
 */
using DeviceSDWL1Device.BL.Mediators;
using DeviceSDWL1Device.Controls;
using DeviceSDWL1Device.Properties;
using System;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSDWL1Device.BL
{
    public class SelectionPage : MethodPage
    {
        #region Constructor

        public SelectionPage(ILogger logger)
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
                _Log.Error($"SelectionPage :: Enter : Wizard is NULL");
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
            if (Controller == null || Wizard == null)
            {
                _Log.Error($"SelectionPage :: OnNext :: Controller or Wizard is NULL");
                return;
            }
            // Disabled before the write so the selection cannot change while the write is pending.
            Wizard.IsWidgetEnabled = false;
            // Cancel is only checked to exist as a radio button; its checked state never affects
            // the value, since 0 is written whenever Execute is unchecked.
            if (!(Controller.GetControl("Cancel") is RadioButton))
            {
                _Log.Error($"SelectionPage:: OnNext :: cancelRB is null ");
                return;
            }
            RadioButton executeRB = Controller.GetControl("Execute") as RadioButton;
            if (executeRB == null)
            {
                _Log.Error($"SelectionPage:: OnNext :: executeRB is null ");
                return;
            }
            int valueToWrite = ResetEnergyLeft.ResetDisable;
            if (executeRB.IsChecked())
            {
                valueToWrite = ResetEnergyLeft.ResetEnable;
            }
            // The write always uses Operational mode regardless of the widget's mode. The callback
            // is invoked only from inside this result handler, so the wizard waits for the write
            // to finish.
            Controller.WriteAsync(new OperationContext { OperationMode = OperationMode.Operational}, new DpiList<WriteSpecifier> { new WriteSpecifier("reset_energy_left", new IntValue(valueToWrite)) }, writeResult =>
            {
                if (writeResult == null)
                {
                    _Log.Error($"SelectionPage:: OnNext :: writeResult is null " );
                    return;
                }
                // Matching by name means the lookup does not depend on result order.
                WriteResult resetEnergyResult = writeResult.Find(R => R.Name.Equals("reset_energy_left"));
                // A missing entry for reset_energy_left counts as a failure, the same as a bad
                // status. FailedPage is registered as the abort page before the result and both
                // page names go to LoadAbortOrErrorPageAfterWriteFail.
                if (resetEnergyResult == null || resetEnergyResult.IsStatusBad())
                {
                    Wizard.AddAbortMethod("FailedPage", true);
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResult, String.Empty, "FailedPage", "ErrorPage", callback);
                }
                else
                {
                    Wizard.AddMethodPage("MethodFinished");
                    callback.Invoke();
                }
            });
        }

        #endregion
    }
}
