/*
 * Each time the widget is activated, reads product_type in the widget's current mode and shows or
 * hides the zero follow and pressure correction controls to match. The read is asynchronous, so
 * visibility changes only when the callback runs, after OnWidgetActivate has returned. If
 * product_type comes back with good status but no value, SetDefaultValue runs instead. It clears
 * the alarm, delay, suppress and backlight items whose device value is zero. A missing response or
 * result, bad status, unparsable value or missing control logs an error and leaves visibility as
 * it was.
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
    public class OfflineVisibilityMediator : WidgetMediatorBase
    {
        #region Fields

        #endregion

        #region Constructor

        public OfflineVisibilityMediator(string name, IWidgetController deviceWidget, ILogger logger)
            : base(name, deviceWidget, logger)
        {
            _Log = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method to update visibility of second press correction in offline.
        /// </summary>
        public override void OnWidgetActivate()
        {
            OfflineParameterOnAndOffVisibility();
        }
        private void OfflineParameterOnAndOffVisibility()
        {
            if (_WidgetController == null)
            {
                _Log.Error("OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : _WidgetController is null");
                return;
            }
            DpiList<ReadSpecifier> paramToRead = new DpiList<ReadSpecifier> ();
            paramToRead.Add(new ReadSpecifier("product_type"));
            // The read uses the widget's own mode, so the same call serves whichever mode the
            // widget is in when activated.
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, paramToRead, readResponse =>
            {
                if (readResponse == null)
                {
                    _Log.Error("OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : readResponse is null");
                    return;
                }
                // Matching by name means the lookup does not depend on the order of results in the
                // response.
                ReadResult itemProductType = readResponse.Find(R => R.Name.Equals("product_type"));
                if (itemProductType == null)
                {
                    _Log.Error("OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : productType value is null");
                    return;
                }
                if (itemProductType.IsStatusBad())
                {
                    _Log.Error("OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : productType value is null or status is Bad");
                    return;
                }
                // This is the only failure path that resets defaults; every other early return
                // changes nothing.
                if (itemProductType.GetValue() == null)
                {
                    _Log.Error("OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : productType value is null");
                    SetDefaultValue();
                    return;
                }
                // The EC starting value never takes effect: TryParse overwrites it, and a failed
                // parse returns before it is read.
                int productType = DetectorInfoConstants.ProductTypeEC;
                if (!int.TryParse(itemProductType.GetValue().ToString(), out productType))
                {
                    _Log.Error(string.Format("OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : Failed to convert itemSetPoint value {0} ", itemProductType.GetValue()));
                    return;
                }
                // Both controls must exist before either is changed, so a missing one leaves both
                // as they were.
                IControl zeroFollowerControl = _WidgetController?.GetControl("zero_follow");
                IControl pressureCorrectionControl = _WidgetController?.GetControl("press_correction");
                if (zeroFollowerControl == null || pressureCorrectionControl == null)
                {
                    _Log.Error($"OfflineVisibilityMediator :: OfflineParameterOnAndOffVisibility : zeroFollowerControl, pressureCorrectionControl are null");
                    return;
                }
                // Example: product type 2 shows zero follow and hides pressure correction, 3 does
                // the reverse, and any other number such as 1 hides both.
                if (productType == DetectorInfoConstants.ProductTypeEC)
                {
                    zeroFollowerControl.Visible = true;
                }
                else
                {
                    zeroFollowerControl.Visible = false;
                }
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

        /// <summary>
        /// Set Default Value
        /// </summary>
        public void SetDefaultValue()
        {
            // Looks up five data items and sets to null each one whose device value prints as "0",
            // leaving nonzero values in place. If any item or any device value is missing, nothing
            // is cleared at all.
            IDataItem alarm1PointItem = _WidgetController?.GetItem("alarm1_point");
            IDataItem alarm2PointItem = _WidgetController?.GetItem("alarm2_point");
            IDataItem alarmDelayTimeItem = _WidgetController?.GetItem("alarm_delay_time");
            IDataItem suppressValueItem = _WidgetController?.GetItem("suppres_value");
            IDataItem backlightItem = _WidgetController?.GetItem("lcd_backlight");
            if (alarm1PointItem == null || alarm2PointItem == null || alarmDelayTimeItem == null || suppressValueItem == null || backlightItem == null)
            {
                _Log.Error($"OfflineVisibilityMediator :: SetDefaultValue : control is null");
                return;
            }
            if (alarm1PointItem.DeviceValue == null || alarm2PointItem.DeviceValue == null || alarmDelayTimeItem.DeviceValue == null || suppressValueItem.DeviceValue == null || backlightItem.DeviceValue == null)
            {
                _Log.Error($"OfflineVisibilityMediator :: SetDefaultValue : DeviceValue is null");
                return;
            }
            // The comparison is on text, so only a device value whose string form is exactly "0"
            // is cleared.
            if (alarm1PointItem.DeviceValue.ToString() == DetectorInfoConstants.Zero.ToString())
            {
                alarm1PointItem.SetValue(null);
            }
            if (alarm2PointItem.DeviceValue.ToString() == DetectorInfoConstants.Zero.ToString())
            {
                alarm2PointItem.SetValue(null);
            }
            if (alarmDelayTimeItem.DeviceValue.ToString() == DetectorInfoConstants.Zero.ToString())
            {
                alarmDelayTimeItem.SetValue(null);
            }
            if (suppressValueItem.DeviceValue.ToString() == DetectorInfoConstants.Zero.ToString())
            {
                suppressValueItem.SetValue(null);
            }
            if (backlightItem.DeviceValue.ToString() == DetectorInfoConstants.Zero.ToString())
            {
                backlightItem.SetValue(null);
            }
        }

        #endregion
  }
}
