/*
 * Enables or disables the "mainte_on_off" control according to the device's "alarm_test"
 * parameter, which is read asynchronously each time the widget is activated. The callback disables
 * the control only when the parsed value equals MainMenuConstants.One. It enables the control for
 * any other integer and also for a null value. A missing response, control or result, a bad
 * status, or unparsable text is logged and leaves the control as it was.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;

using uDPI;
using uDPI.Common;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Log;
using uDPI.UI;
using uDPI.UI.Mediators;

namespace DeviceSDWL1Device.BL
{
    class MainMenuMediators : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Stores the supplied logger in _Log for the error paths below.
        /// </summary>
        public MainMenuMediators(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            _Log = logger;
        }

        #endregion

        #region public Methods
        public override void OnWidgetActivate()
        {
            MaintenanceModeOnAndOffVisibility();
        }
        #endregion

        #region private Methods

        private void MaintenanceModeOnAndOffVisibility()
        {
            if (_WidgetController == null)
            {
                _Log.Error($"MainMenuMediators :: MaintenanceModeOnAndOffVisibility : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            var nameSpecifierList = new DpiList<ReadSpecifier>();
            nameSpecifierList.Add(new ReadSpecifier("alarm_test"));
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, nameSpecifierList, delegate (DpiList<ReadResult> readResponse)
            {
                if (readResponse == null)
                {
                    _Log.Error($"MainMenuMediators :: MaintenanceModeOnAndOffVisibility : readResponse is null", LogType.ApplicationError);
                    return;
                }
                // The control is fetched before the result is checked, so a missing control ends
                // the update whatever the alarm value is.
                var maintControl = _WidgetController?.GetControl("mainte_on_off");
                if (maintControl == null)
                {
                    _Log.Error($"MainMenuMediators :: MaintenanceModeOnAndOffVisibility : maintControl value is null", LogType.ApplicationError);
                    return;
                }
                var alarmTest = readResponse.Find(R => R.Name.Equals("alarm_test"));
                // A missing result and a bad status are handled alike: both are logged and the
                // control is left unchanged.
                if (alarmTest == null || alarmTest.IsStatusBad())
                {
                    _Log.Error($"MainMenuMediators :: MaintenanceModeOnAndOffVisibility : alarmTest value is null or status is Bad", LogType.ApplicationError);
                    return;
                }
                else if (alarmTest.GetValue() == null)
                {
                    _Log.Error($"MainMenuMediators :: MaintenanceModeOnAndOffVisibility : alarmTest value is null", LogType.ApplicationError);
                    maintControl.Enabled = true;
                    return;
                }
                int alarmTestValue = MainMenuConstants.Zero;
                // Text that does not parse as an int, such as "yes", returns without touching the
                // control.
                if (!int.TryParse(alarmTest.GetValue().ToString(), out alarmTestValue))
                {
                    _Log.Error($"MainMenuMediators :: MaintenanceModeOnAndOffVisibility : Failed to convert itemSetPoint value {alarmTest.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                if (alarmTestValue == MainMenuConstants.One)
                {
                    maintControl.Enabled = false;
                }
                else
                {
                    maintControl.Enabled = true;
                }
            });
        }
        /// <summary>
        /// The explicit interface members pass the name and disposal through to WidgetMediatorBase.
        /// </summary>
        string IWidgetMediator.Name
        {
            get { return base.Name; }
        }

        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
