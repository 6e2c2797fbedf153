/*
 * Each time the widget is activated, reads mainte_on_off and product_type in the widget's current
 * mode. In the read callback it enables or disables twelve settings controls together and shows or
 * hides two of them by product type. A maintenance value of 1 enables all twelve, and any other
 * parsed number disables them all. Visibility follows the same rule as OfflineVisibilityMediator:
 * type 2 shows zero follow and type 3 shows pressure correction. Both results must be present,
 * good, non-null and integers, and all twelve controls must be found; otherwise the update stops
 * with an error logged and no control changes.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;
using uDPI.Common;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.Properties;
using uDPI.UI;
using uDPI.UI.Mediators;

namespace DeviceSDWL1Device.BL
{
    internal class SettingsMediators : WidgetMediatorBase
    {
        #region Fields

        #endregion

        #region Constructor

        public SettingsMediators(string name, IWidgetController deviceWidget, ILogger logger)
            : base(name, deviceWidget, logger)
        {
            _Log = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method to update visibility of Maintenance and second alarm
        /// </summary>
        public override void OnWidgetActivate()
        {
            AlarmSettingsOnAndOffVisibility();
        }

        private void AlarmSettingsOnAndOffVisibility()
        {
            if (_WidgetController == null)
            {
                _Log.Error($"SettingsMediators :: AlarmSettingsOnAndOffVisibility : _WidgetController is null");
                return;
            }
            DpiList<ReadSpecifier> paramToRead = new DpiList<ReadSpecifier>();
            paramToRead.Add(new ReadSpecifier("mainte_on_off"));
            paramToRead.Add(new ReadSpecifier("product_type"));
            // Controls change only later, when this callback runs, not when OnWidgetActivate
            // returns.
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, paramToRead, readResponse =>
            {
                if (readResponse == null)
                {
                    _Log.Error($"SettingsMediators :: AlarmSettingsOnAndOffVisibility : readResponse is null");
                    return;
                }
                // Lookup by name means the order of the ReadSpecifier entries need not match the
                // response.
                ReadResult maintOnOff = readResponse.Find(F => F.Name.Equals("mainte_on_off"));
                ReadResult itemProductType = readResponse.Find(A => A.Name.Equals("product_type"));
                if (maintOnOff == null || itemProductType == null)
                {
                    _Log.Error($"SettingsMediators :: AlarmSettingsOnAndOffVisibility : mainteOnOff , productType value is null");
                    return;
                }
                if (maintOnOff.IsStatusBad() || itemProductType.IsStatusBad())
                {
                    _Log.Error($"SettingsMediators :: AlarmSettingsOnAndOffVisibility : mainteOnOff, productType value is null or status is Bad");
                    return;
                }
                // Unlike OfflineVisibilityMediator, a null value here only logs and returns; no
                // item values are cleared.
                if (maintOnOff.GetValue() == null || itemProductType.GetValue() == null)
                {
                    _Log.Error($"SettingsMediators :: AlarmSettingsOnAndOffVisibility : mainteOnOff,proType value is null");
                    return;
                }
                // Both starting values are overwritten by TryParse, and a parse failure returns
                // before either is used.
                int maintOnOffValue = DetectorInfoConstants.Zero;
                if (!int.TryParse(maintOnOff.GetValue().ToString(), out maintOnOffValue))
                {
                    _Log.Error(String.Format("SettingsMediators :: AlarmSettingsOnAndOffVisibility : Failed to convert itemSetPoint value {0} ", maintOnOff.GetValue()));
                    return;
                }
                int productType = DetectorInfoConstants.Zero;
                if (!int.TryParse(itemProductType.GetValue().ToString(), out productType))
                {
                    _Log.Error(String.Format("SettingsMediators :: AlarmSettingsOnAndOffVisibility : Failed to convert itemSetPoint value {0} ", itemProductType.GetValue()));
                    return;
                }
                IControl firstAlarmPointControl = _WidgetController?.GetControl("alarm1_point");
                IControl secondAlarmPointControl = _WidgetController?.GetControl("alarm2_point");
                IControl alarmDelayTimeControl = _WidgetController?.GetControl("alarm_delay_time");
                IControl alarmTypeControl = _WidgetController?.GetControl("alarm_auto_or_hold");
                IControl troubleTypeControl = _WidgetController?.GetControl("trouble_auto_or_hold");
                IControl alarmLimiterControl = _WidgetController?.GetControl("alarm_limitter");
                IControl suppressTypeControl = _WidgetController?.GetControl("suppress_type");
                IControl suppressValueControl = _WidgetController?.GetControl("suppres_value");
                IControl zeroFollowerControl = _WidgetController?.GetControl("zero_follow");
                IControl maintenancePasswordControl = _WidgetController?.GetControl("mainte_password_onoff");
                IControl pressureCorrectionControl = _WidgetController?.GetControl("press_correction");
                IControl lcdBacklightTimeControl = _WidgetController?.GetControl("lcd_backlight");
                // Every control must resolve before any is touched, so one missing control leaves
                // all of them unchanged rather than partly updated.
                if (firstAlarmPointControl == null || secondAlarmPointControl == null || alarmDelayTimeControl == null || alarmTypeControl == null || troubleTypeControl == null || alarmLimiterControl == null || suppressTypeControl == null || zeroFollowerControl == null || maintenancePasswordControl == null || pressureCorrectionControl == null || lcdBacklightTimeControl == null || suppressValueControl == null)
                {
                    _Log.Error($"SettingsMediators :: AlarmSettingsOnAndOffVisibility : firstAlarmPointControl, secondAlarmPointControl, alarmDelayTimeControl, alarmTypeControl, troubleTypeControl, alarmLimiterControl, suppressTypeControl, zeroFollowerControl, maintenancePasswordControl, pressureCorrectionControl, lcdBacklightTimeControlvalue is null");
                    return;
                }
                // Example: a mainte_on_off of 1 enables all twelve controls, while 0, 2 or -1
                // disables them all, including the two whose visibility is set below.
                if (maintOnOffValue == 1)
                {
                    firstAlarmPointControl.Enabled = true;
                    secondAlarmPointControl.Enabled = true;
                    alarmDelayTimeControl.Enabled = true;
                    alarmTypeControl.Enabled = true;
                    troubleTypeControl.Enabled = true;
                    alarmLimiterControl.Enabled = true;
                    suppressTypeControl.Enabled = true;
                    suppressValueControl.Enabled = true;
                    zeroFollowerControl.Enabled = true;
                    maintenancePasswordControl.Enabled = true;
                    pressureCorrectionControl.Enabled = true;
                    lcdBacklightTimeControl.Enabled = true;
                }
                else
                {
                    firstAlarmPointControl.Enabled = false;
                    secondAlarmPointControl.Enabled = false;
                    alarmDelayTimeControl.Enabled = false;
                    alarmTypeControl.Enabled = false;
                    troubleTypeControl.Enabled = false;
                    alarmLimiterControl.Enabled = false;
                    suppressTypeControl.Enabled = false;
                    suppressValueControl.Enabled = false;
                    zeroFollowerControl.Enabled = false;
                    maintenancePasswordControl.Enabled = false;
                    pressureCorrectionControl.Enabled = false;
                    lcdBacklightTimeControl.Enabled = false;
                }
                // Visibility is set independently of Enabled. With product type 2 and maintenance
                // off, zero follow is shown but disabled and pressure correction is hidden.
                if (productType == DetectorInfoConstants.ProductTypeEC)
                {
                    zeroFollowerControl.Visible = true;
                }
                else
                {
                    zeroFollowerControl.Visible = false;
                }
                // Type 3 shows pressure correction; any other type, including 2, hides it.
                if (productType == DetectorInfoConstants.ProductTypeOX)
                {
                    pressureCorrectionControl.Visible = true;
                }
                else
                {
                    pressureCorrectionControl.Visible = false;
                }
            });
        }

        #endregion
    }
}
