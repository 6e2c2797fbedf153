/*
 * Routes DTM events to the matching method on the UI device model. Each event carries its argument
 * as a string, which is parsed into a bool or a culture number first. The returned bool reports
 * the model's result only for language changes and disconnects; other events and unparsable
 * arguments return false.
 */
using uDTM.Core;
using uDTM.DataTypes;

namespace SDWL1DeviceDTM.UI
{
    public class SDWL1DeviceDTMBOConnector : IUDtmBOConnector
    {
        private UIDeviceModel _UIDeviceModel;

        public SDWL1DeviceDTMBOConnector(UIDeviceModel uIDeviceModel)
        {
            _UIDeviceModel = uIDeviceModel;
        }

        public bool NotifyDtmEvent(EventTypes eventType, string eventArg)
        {
            bool result = false;
            switch (eventType)
            {
                case EventTypes.OnlineStateChange:
                    bool onlineState = false;
                    // bool.TryParse accepts only "True" or "False", in any case and with
                    // surrounding whitespace; any other text skips the call.
                    if (bool.TryParse(eventArg, out onlineState))
                    {
                        _UIDeviceModel.OnlineStateChanged(onlineState);
                    }
                    break;
                case EventTypes.LanguageChanged:
                    int culture = 1033;
                    // For example, "1031" calls LanguageChanged(1031); non-numeric text skips the
                    // call and returns false.
                    if (int.TryParse(eventArg, out culture))
                    {
                        result = _UIDeviceModel.LanguageChanged(culture);
                    }
                    break;
                case EventTypes.DeviceDisconnected:
                    bool isOnlyConnection = false;
                    if (bool.TryParse(eventArg, out isOnlyConnection))
                    {
                        result = _UIDeviceModel.OnDeviceDisconnect(isOnlyConnection); 
                    }
                    break;
                case EventTypes.UploadFinished:
                    bool onlyActiveParameters = false;
                    if (bool.TryParse(eventArg, out onlyActiveParameters))
                    {
                        _UIDeviceModel.OnUploadFinished(onlyActiveParameters);
                    }
                    break;
                default:                    
                    break;
            }

            return result;
        }
    }
}
