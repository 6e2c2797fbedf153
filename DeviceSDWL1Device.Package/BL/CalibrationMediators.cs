/*
 * Enables or disables the calibration controls, and shows or hides the two zero/span controls,
 * according to two device parameters read whenever the widget is activated. OnWidgetActivate
 * starts one asynchronous read of "mainte_on_off" and "product_type", and every control change
 * happens inside that read's callback. A failure at any step (missing response or result, bad
 * status, null or non-integer value, missing control) is logged and leaves every control as it
 * was. The two values act independently: the first sets the Enabled state of four controls, the
 * second the visibility of two others.
 */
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
    class CalibrationMediators : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Stores the supplied logger in _Log, which every error path below writes to.
        /// </summary>
        public CalibrationMediators(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            _Log = logger;
        }

        #endregion


        #region public Methods
        /// <summary>
        /// Every call issues a fresh read, so the control states reflect the parameter values at
        /// that moment.
        /// </summary>
        public override void OnWidgetActivate()
        {
            CalibrationModeOnAndOffVisibility();
        }
        #endregion

        #region private Methods
        private void CalibrationModeOnAndOffVisibility()
        {
            // Checked before the read is built, because the read's context takes its mode from
            // _WidgetController.Widget.Mode.
            if (_WidgetController == null)
            {
                _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            var nameSpecifierList = new DpiList<ReadSpecifier>();
            nameSpecifierList.Add(new ReadSpecifier("mainte_on_off"));
            nameSpecifierList.Add(new ReadSpecifier("product_type"));
            // The read runs in the widget's current mode, and the delegate receives the list of
            // results and does all the checking and updating.
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, nameSpecifierList, delegate (DpiList<ReadResult> readResponse)
            {
                if (readResponse == null)
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : readResponse is null", LogType.ApplicationError);
                    return;
                }
                // Results are matched by name, so their order in the response does not matter.
                var maintOnOff = readResponse.Find(Z => Z.Name.Equals("mainte_on_off"));
                var productType = readResponse.Find(A => A.Name.Equals("product_type"));
                if (maintOnOff == null || productType == null)
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : maintOnOff, alarmTest, productType value is null", LogType.ApplicationError);
                    return;
                }
                else if (maintOnOff.IsStatusBad() || productType.IsStatusBad())
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : maintOnOff, alarmTest, productType status is bad", LogType.ApplicationError);
                    return;
                }
                else if (maintOnOff.GetValue() == null || productType.GetValue() == null)
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : maintOnOff,alramTest or productType value is null", LogType.ApplicationError);
                    return;
                }
                int maintOnOffValue = 0;
                // Each value is turned to text and parsed as an integer, so text such as "1.0" or
                // "on" fails here and nothing changes.
                if (!int.TryParse(maintOnOff.GetValue().ToString(), out maintOnOffValue))
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : Failed to convert itemSetPoint value {maintOnOff.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                int productTypeValue = 0;
                if (!int.TryParse(productType.GetValue().ToString(), out productTypeValue))
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : Failed to convert itemSetPoint value {productType.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                var zeroCalControl = _WidgetController?.GetControl("zero_cal");
                var spanCalControl = _WidgetController?.GetControl("span_cal");
                var spanDenstControl = _WidgetController?.GetControl("span_denst");
                var firstSpanControl = _WidgetController?.GetControl("firstZeroSpan");
                var secondSpanControl = _WidgetController?.GetControl("secondZeroSpan");
                var zeroSpanInitializeControl = _WidgetController?.GetControl("zero_span_init");
                // All six controls are looked up and checked before any is changed, so a missing
                // control never leaves the screen half updated.
                if (zeroCalControl == null || spanCalControl == null || spanDenstControl == null || firstSpanControl == null || secondSpanControl == null || zeroSpanInitializeControl == null)
                {
                    _Log.Error($"CalibrationMediators :: CalibrationModeOnAndOffVisibility : zerocalControl,zeroSpanInitializeControl, alarmTestControl,alarmTestDenstControl, alarmTestContactControl, spanCalibrationControl, secondSpanControl, firstSpanControl value is null", LogType.ApplicationError);
                    return;
                }
                // Only exactly 1 enables the four calibration controls; 0, 2 or any other integer
                // disables them. The two zero/span controls keep their Enabled state.
                if (maintOnOffValue == 1)
                {
                    zeroCalControl.Enabled = true;
                    spanCalControl.Enabled = true;
                    spanDenstControl.Enabled = true;
                    zeroSpanInitializeControl.Enabled = true;

                }
                else
                {
                    zeroCalControl.Enabled = false;
                    spanCalControl.Enabled = false;
                    spanDenstControl.Enabled = false;
                    zeroSpanInitializeControl.Enabled = false;
                }
                // Example: mainte_on_off 1 and product_type 1 enable the calibration controls and
                // hide both zero/span controls, while product_type 0 would show them instead.
                if (productTypeValue == 1)
                {
                    firstSpanControl.Visible = false;
                    secondSpanControl.Visible = false;
                }
                else
                {
                    firstSpanControl.Visible = true;
                    secondSpanControl.Visible = true;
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
