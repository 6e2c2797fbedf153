/*
 * Keeps the detector-information controls in step with the device's product_type. Activation and
 * each product_type change event run the same routine. It issues an asynchronous read of that one
 * item and, in the read's callback, sets the visibility of the voltage, sensor-temperature and
 * atmospheric-pressure controls. The outcome depends only on the value read back, never on the
 * event payload. Every failure along the way, from a missing controller to an unparsable value or
 * a missing control, is logged and leaves the controls as they were.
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
    /// <summary>
    /// Mediator for detector information. It shows the voltage and sensor temperature only for
    /// product type 2, and atmospheric pressure only for type 3.
    /// </summary>
    class DetectorInfoMediators : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor
        public DetectorInfoMediators(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            // Every error path in this class logs through _Log.
            _Log = logger;
        }

        #endregion

        #region public Methods

        public override void OnWidgetActivate()
        {
            
            // Activation sets the first visibility state from a fresh read. Later changes arrive
            // through OnDeviceValueChanged.
            SensorVoltageOnAndOffVisibility();
        }

        /// <summary>
        /// Only a change to product_type triggers a fresh read. Other item changes are ignored.
        /// </summary>
        public override void OnDeviceValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            // With no controller there is nothing to read, so the event is logged and dropped.
            if (_WidgetController == null)
            {
                _Log.Error($"DetectorInfoMediators :: OnDeviceValueChanged : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            // The item name is checked for null here, so the Equals call below is never made on a
            // null name.
            if (eventArgs == null || eventArgs.Item == null || eventArgs.Item.Name == null)
            {
                _Log.Error($"DetectorInfoMediators :: OnDeviceValueChanged : eventArgs,eventArgs.Item or eventArgs.Item.Name is null", LogType.ApplicationError);
                return;
            }

            // Equals is case-sensitive, so a differently cased name does not match.
            if (eventArgs.Item.Name.Equals("product_type"))
            {
                // The event's own value is not used. The routine reads product_type again, so both
                // entry points go through the same validation.
                SensorVoltageOnAndOffVisibility();
            }
        }

        #endregion

        #region private Methods

        private void SensorVoltageOnAndOffVisibility()
        {
            if (_WidgetController == null)
            {
                _Log.Error($"DetectorInfoMediators :: SensorVoltageOnAndOffVisibility : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            var nameSpecifierList = new DpiList<ReadSpecifier>();
            nameSpecifierList.Add(new ReadSpecifier("product_type"));
            // The read uses the widget's current mode. The lambda runs when the read completes,
            // and every control change happens inside it.
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, nameSpecifierList, delegate (DpiList<ReadResult> readResponse)
            {
                if (readResponse == null)
                {
                    _Log.Error($"DetectorInfoMediators :: SensorVoltageOnAndOffVisibility : readResponse is null", LogType.ApplicationError);
                    return;
                }
                // Only the product_type entry of the response is looked at.
                var productType = readResponse.Find(R => R.Name.Equals("product_type"));
                // A missing item or a bad status aborts the update before the value is read.
                if (productType == null || productType.IsStatusBad())
                {
                    _Log.Error($"DetectorInfoMediators :: SensorVoltageOnAndOffVisibility : productType value is null or status is Bad", LogType.ApplicationError);
                    return;
                }
                else if (productType.GetValue() == null)
                {
                    _Log.Error($"DetectorInfoMediators :: SensorVoltageOnAndOffVisibility : productType value is null", LogType.ApplicationError);
                    return;
                }

                // This start value never reaches the visibility checks. TryParse overwrites it,
                // and a failed parse returns first.
                int productTypeValue = DetectorInfoConstants.Zero;
                // Parsing the ToString form accepts both integer and numeric-string values. A text
                // such as "2.0" fails and aborts the update.
                if (!int.TryParse(productType.GetValue().ToString(), out productTypeValue))
                {
                    _Log.Error($"DetectorInfoMediators :: SensorVoltageOnAndOffVisibility : Failed to convert itemSetPoint value {productType.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                // Controls are looked up by name inside the callback, after the read has finished.
                var voltageControl = _WidgetController.GetControl("ec_set_voltage");
                var sensorTempControl = _WidgetController.GetControl("ec_sensor_temperature");  
                var atmPressureControl = _WidgetController.GetControl("ox_atom");

                // All three controls must exist, or nothing is changed.
                if (voltageControl == null || sensorTempControl == null || atmPressureControl == null)
                {
                    _Log.Error($"DetectorInfoMediators :: SensorVoltageOnAndOffVisibility : voltageControl,sensorTempControl or atmPressureControl control is null", LogType.ApplicationError);
                    return;
                }
                // The two checks are independent. Type 1 or any unknown type hides all three
                // controls, type 2 shows two of them and type 3 shows one.
                if (productTypeValue == DetectorInfoConstants.ProductTypeEC)
                {
                    voltageControl.Visible = true;
                    sensorTempControl.Visible = true;      
                }
                else
                {
                    voltageControl.Visible = false;
                    sensorTempControl.Visible = false;
                }
                if (productTypeValue == DetectorInfoConstants.ProductTypeOX)
                {
                    atmPressureControl.Visible = true;   
                }
                else
                {
                    atmPressureControl.Visible = false;
                }
            });
        }
        /// <summary>
        /// The explicit interface members forward Name and Dispose to the base class.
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
