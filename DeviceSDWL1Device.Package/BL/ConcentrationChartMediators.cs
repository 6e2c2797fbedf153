/*
 * Reads the device limits "eu_0" and "eu_100" and writes them as floats into the widget data items
 * "lowerLimitValue" and "upperLimitValue", refreshing them on each widget activation. The read is
 * asynchronous and all the work happens in its callback. Nothing is written until both results are
 * present, with good status, non-null values and text that parses as a float. The lower item is
 * written before the upper item is looked up, so a missing upper item leaves only the lower limit
 * updated.
 */
using System;

using DeviceSDWL1Device.Controls;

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
    class ConcentrationChartMediators : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Stores the supplied logger in _Log for the error paths below.
        /// </summary>
        public ConcentrationChartMediators(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            _Log = logger;
        }

        #endregion

        #region public Methods

        public override void OnWidgetActivate()
        {
            ReadChartLimits();
        }
        #endregion

        #region private Methods
        private void ReadChartLimits()
        {
            if (_WidgetController == null)
            {
                _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            var nameSpecifierList = new DpiList<ReadSpecifier>();
            nameSpecifierList.Add(new ReadSpecifier("eu_0"));
            nameSpecifierList.Add(new ReadSpecifier("eu_100"));
            // The read runs in the widget's current mode, and the delegate receives the list of
            // results.
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, nameSpecifierList, delegate (DpiList<ReadResult> readResponse)
            {
                if (readResponse == null)
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : readResponse is null", LogType.ApplicationError);
                    return;
                }
                // Both limits are matched by name, so their order in the response does not matter.
                var LowerLimit = readResponse.Find(L => L.Name.Equals("eu_0"));
                var UpperLimit = readResponse.Find(U => U.Name.Equals("eu_100"));
                if (LowerLimit == null || UpperLimit == null)
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : lowerLimit, upperLimit is null", LogType.ApplicationError);
                    return;
                }
                else if (LowerLimit.IsStatusBad() || UpperLimit.IsStatusBad())
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : lowerLimit, upperLimit Status is bad", LogType.ApplicationError);
                    return;
                }
                else if (LowerLimit.GetValue() == null || UpperLimit.GetValue() == null)
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : lowerLimit, upperLimit value is null", LogType.ApplicationError);
                    return;
                }
                float LowerLimitValue = 0;
                // float.TryParse uses the current culture, so the decimal separator in the value's
                // text must match it. Example: "0" and "100" become 0f and 100f.
                if (!float.TryParse(LowerLimit.GetValue().ToString(), out LowerLimitValue))
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : Failed to convert itemSetPoint value {LowerLimit.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                float UpperLimitValue = 0;
                if (!float.TryParse(UpperLimit.GetValue().ToString(), out UpperLimitValue))
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : Failed to convert itemSetPoint value {UpperLimit.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                // The as cast yields null when GetItem returns null or returns something other
                // than a DataItem. Either way the problem is logged and the update stops.
                DataItem LowerLimitControl = _WidgetController.GetItem("lowerLimitValue") as DataItem;
                if (LowerLimitControl == null)
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : lowerLimitControl value is null", LogType.ApplicationError);
                    return;
                }
                // Written at once, before the upper item is checked, so a missing upper item
                // leaves the lower limit updated on its own.
                LowerLimitControl.SetValue(LowerLimitValue);
                DataItem UpperLimitControl = _WidgetController.GetItem("upperLimitValue") as DataItem;
                if (UpperLimitControl == null)
                {
                    _Log.Error($"ConcentrationChartMediators :: ReadChartLimits : upperLimitControl value is null", LogType.ApplicationError);
                    return;
                }
                UpperLimitControl.SetValue(UpperLimitValue);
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
