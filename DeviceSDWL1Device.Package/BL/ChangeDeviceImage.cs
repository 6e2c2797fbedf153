/*
 * Shows exactly one of three header images according to the device's "product_type" parameter,
 * which is read asynchronously whenever the widget is activated. The constructor activates the
 * widget controller, and OnWidgetActivate hands off to UpdateHeaderImage. The read callback there
 * looks up the three image controls and a layout control, parses the value and picks the image. A
 * null value, or an integer that matches none of the SwitchDeviceType cases, falls back to the
 * 1RIImage image. A missing control, a missing result or an unparsable value is logged and leaves
 * visibility unchanged. "DummyLayout" is hidden whenever an image is chosen.
 */
using DeviceSDWL1Device.BL.Mediators;
using System;

using uDPI;
using uDPI.Common;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.UI;
using uDPI.UI.Mediators;

namespace DeviceSDWL1Device.BL
{
    class ChangeDeviceImage : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Activates the controller straight away, before any read is made.
        /// </summary>
        public ChangeDeviceImage(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            _WidgetController.Activate();
        }

        #endregion

        public override void OnWidgetActivate()
        {
            UpdateHeaderImage();
        }

        private void UpdateHeaderImage()
        {
            // This read always runs in NormalControlMode rather than in the widget's own mode,
            // unlike the other reads here.
            OperationContext operationContext =
                new OperationContext
                {
                    OperationMode = OperationMode.NormalControlMode
                };
            var nameSpecifierList = new DpiList<ReadSpecifier>();
            nameSpecifierList.Add(new ReadSpecifier("product_type"));
            // The specifier list is built first, but the read is issued only once the controller
            // is known to exist.
            if (_WidgetController == null)
            {
                _Log.Error($"ChangeDeviceImage :: UpdateHeaderImage::_WidgetController is null", LogType.ApplicationError);
                return;
            }
            _WidgetController.ReadAsync(operationContext, nameSpecifierList, delegate (DpiList<ReadResult> readResult)
            {
                // The controller is checked again inside the callback, which runs only once the
                // read has produced its results.
                if (readResult == null || _WidgetController == null)
                {
                    _Log.Error($"ChangeDeviceImage :: UpdateHeaderImage::readResult or _WidgetController is null", LogType.ApplicationError);
                    return;
                }
                // The four controls are fetched before the result is examined, so a missing
                // control stops the update even when the value is fine.
                var iECImageDefinition = _WidgetController.GetControl("1ECImage");
                var iOXImageDefinition = _WidgetController.GetControl("1OXImage");
                var iRIImageDefinition = _WidgetController.GetControl("1RIImage");
                var dummyLayout = _WidgetController.GetControl("DummyLayout");
                if (iECImageDefinition == null || iOXImageDefinition == null || iRIImageDefinition == null || dummyLayout == null)
                {
                    _Log.Error($"ChangeDeviceImage :: UpdateHeaderImage::iECImageDefinition or  iOXImageDefinition or iRIImageDefinition, dummyLayout is null", LogType.ApplicationError);
                    return;
                }
                var readResultR = readResult.Find(item => item.Name.Equals("product_type"));
                if (readResultR == null)
                {
                    _Log.Error($"ChangeDeviceImage :: UpdateHeaderImage::readResultR is null", LogType.ApplicationError);
                    return;
                }
                // A null value is logged but still handled: the 1RIImage image is shown, the same
                // outcome as the default case below.
                if (readResultR.GetValue() == null)
                {
                    _Log.Error($"ChangeDeviceImage :: UpdateHeaderImage:: readResultR.GetValue() is null ", LogType.ApplicationError);
                    iRIImageDefinition.Visible = true;
                    iECImageDefinition.Visible = false;
                    iOXImageDefinition.Visible = false;
                    dummyLayout.Visible = false;
                    return;
                }
                Int32 productType = -1;
                // Text that does not parse as an Int32, such as "abc", returns without changing
                // any visibility, unlike the null case above.
                if (!Int32.TryParse(readResultR.GetValue().ToString(), out productType))
                {
                    _Log.Error($"ChangeDeviceImage :: UpdateHeaderImage:: Can't parse readResultR.GetValue() to int ", LogType.ApplicationError);
                    return;
                }
                // Each case sets all four visibilities, so the outcome never depends on what was
                // shown before. An integer outside the three cases goes to default and shows
                // 1RIImage.
                switch (productType)
                {
                    case SwitchDeviceType.IRIImageDefinition:
                        iRIImageDefinition.Visible = true;
                        iECImageDefinition.Visible = false;
                        iOXImageDefinition.Visible = false;
                        dummyLayout.Visible = false;
                        break;
                    case SwitchDeviceType.IECImageDefinition:
                        iRIImageDefinition.Visible = false;
                        iECImageDefinition.Visible = true;
                        iOXImageDefinition.Visible = false;
                        dummyLayout.Visible = false;
                        break;
                    case SwitchDeviceType.IOXImageDefinition:
                        iRIImageDefinition.Visible = false;
                        iECImageDefinition.Visible = false;
                        iOXImageDefinition.Visible = true;
                        dummyLayout.Visible = false;
                        break;
                    default:
                        iRIImageDefinition.Visible = true;
                        iECImageDefinition.Visible = false;
                        iOXImageDefinition.Visible = false;
                        dummyLayout.Visible = false;
                        break;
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
    }
}
