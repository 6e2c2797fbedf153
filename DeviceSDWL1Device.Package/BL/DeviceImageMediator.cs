/*
 * Chooses which of three device pictures is visible from the device's product_type. Activation and
 * any product_type change event both call one routine. That routine reads product_type
 * asynchronously in the widget's current mode and, in the callback, validates the result, parses
 * it as an integer and toggles the three image controls. Any failure is logged and leaves the
 * current picture as it is: no controller, no response, a missing item, a bad status, a null or
 * non-integer value, or a missing image control. The image controls are fetched only after parsing
 * succeeds, so a bad value never touches them.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;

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
    /// Mediator for the device picture. It shows one of three images by product type and updates
    /// when product_type changes.
    /// </summary>
    class DeviceImageMediator : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor

        public DeviceImageMediator(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            // Every error path in this class logs through _Log.
            _Log = logger;
        }

        #endregion

        #region public Methods

        public override void OnWidgetActivate()
        {
            // The first picture is chosen on activation, from a fresh read.
            UpdateDeviceImage();
        }

        /// <summary>
        /// The picture is refreshed only when product_type itself changes, by re-reading the value
        /// rather than using the event's value.
        /// </summary>
        public override void OnDeviceValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            // A change event that arrives with no controller is logged and dropped, and no read is
            // attempted.
            if (_WidgetController == null)
            {
                _Log.Error($"DeviceImageMediator :: OnDeviceValueChanged : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            // Malformed events are ignored, so the Equals call below is never made on a null name.
            if (eventArgs == null || eventArgs.Item == null || eventArgs.Item.Name == null)
            {
                _Log.Error($"DeviceImageMediator :: OnDeviceValueChanged : eventArgs,eventArgs.Item or eventArgs.Item.Name is null", LogType.ApplicationError);
                return;
            }
            // The match is case-sensitive. Any other item name, including one that differs only in
            // case, leaves the picture alone.
            if (eventArgs.Item.Name.Equals("product_type"))
            {
                UpdateDeviceImage();
            }
        }

        #endregion public Methods

        #region private Methods

        private void UpdateDeviceImage()
        {
            if (_WidgetController == null)
            {
                _Log.Error($"DeviceImageMediator :: UpdateDeviceImage : _WidgetController is null", LogType.ApplicationError);
                return;
            }
            var nameSpecifierList = new DpiList<ReadSpecifier>();
            nameSpecifierList.Add(new ReadSpecifier("product_type"));
            // The callback runs when the read finishes. The control lookups and visibility changes
            // all happen inside it.
            _WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode }, nameSpecifierList, delegate (DpiList<ReadResult> readResponse)
            {
                if (readResponse == null)
                {
                    _Log.Error($"DeviceImageMediator :: UpdateDeviceImage : readResponse is null", LogType.ApplicationError);
                    return;
                }
                // Only the product_type entry matters, and the other entries in the response are
                // not looked at.
                var productType = readResponse.Find(R => R.Name.Equals("product_type"));
                // Unlike the header picture, a bad status or a null value leaves the images
                // unchanged instead of falling back to type 1.
                if (productType == null || productType.IsStatusBad())
                {
                    _Log.Error($"DeviceImageMediator :: UpdateDeviceImage : productType value is null or status is Bad", LogType.ApplicationError);
                    return;
                }
                else if (productType.GetValue() == null)
                {
                    _Log.Error($"DeviceImageMediator :: UpdateDeviceImage : productType value is null", LogType.ApplicationError);
                    return;
                }
                // The zero start value never selects a branch, because a failed parse returns
                // before the switch.
                int productTypeValue = 0;
                // A non-integer value aborts the update, and the previous image stays visible.
                if (!int.TryParse(productType.GetValue().ToString(), out productTypeValue))
                {
                    _Log.Error($"DeviceImageMediator :: UpdateDeviceImage : Failed to convert itemSetPoint value {productType.GetValue()} ", LogType.ApplicationError);
                    return;
                }
                // The controls are looked up by name each time a read completes, and they are not
                // kept between updates.
                var ecControl = _WidgetController.GetControl("DeviceimageEC");
                var oxControl = _WidgetController.GetControl("DeviceimageOX");
                var riControl = _WidgetController.GetControl("DeviceimageRI");

                // All three controls must exist before any visibility changes, so the images are
                // never left partly switched.
                if (ecControl == null || oxControl == null || riControl == null)
                {
                    _Log.Error($"DeviceImageMediator :: UpdateDeviceImage : ecControl,oxControl or riControl control is null", LogType.ApplicationError);
                    return;
                }
                // Exactly one image is visible after each successful read.
                switch (productTypeValue)
                {
                    // Each case sets all three controls, so the previously shown image is hidden
                    // whenever another one is chosen.
                    case SwitchDeviceType.IRIImageDefinition:
                        riControl.Visible = true;
                        ecControl.Visible = false;
                        oxControl.Visible = false;
                        break;
                    case SwitchDeviceType.IECImageDefinition:
                        riControl.Visible = false;
                        ecControl.Visible = true;
                        oxControl.Visible = false;
                        break;
                    case SwitchDeviceType.IOXImageDefinition:
                        riControl.Visible = false;
                        ecControl.Visible = false;
                        oxControl.Visible = true;
                        break;
                    // Unknown types, such as 0, show the type-1 image.
                    default: // by Default
                        riControl.Visible = true;
                        ecControl.Visible = false;
                        oxControl.Visible = false;
                        break;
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
