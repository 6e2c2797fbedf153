// Stand-in for the device package runtime (uDPI), UI part: the runtime's resources class, which
// the package's mediators import. WPF-free.
namespace uDPI.Properties
{
    /// <summary>
    /// The runtime's resources class. Package strings come from the package (resource provider);
    /// no key is read from here.
    /// </summary>
    public class Resources
    {
    }
}
