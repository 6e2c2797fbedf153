using System.Globalization;
using System.Resources;

namespace DeviceSDWL1Device.Properties
{
    /// <summary>
    /// The package's resources class. The package strings come from the package UI definition
    /// (res_* keys through the device's resource provider); no key is read from here.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _ResourceManager;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                {
                    _ResourceManager = new ResourceManager("DeviceSDWL1Device.Properties.Resources", typeof(Resources).Assembly);
                }
                return _ResourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }
    }
}
