// Stand-in for the device package runtime (uDPI), UI part: the runtime's resources class, which
// the package's mediators import. WPF-free.
using System.Globalization;
using System.Resources;

namespace uDPI.Properties
{
    /// <summary>
    /// The runtime's resources class. Package strings come from the package (resource provider);
    /// no key is read from here.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _ResourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                {
                    _ResourceManager = new ResourceManager("uDPI.Properties.Resources", typeof(Resources).Assembly);
                }
                return _ResourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }
    }
}
