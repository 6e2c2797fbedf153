namespace DeviceSDWL1Device.Properties
{
    /// <summary>
    /// The package's resources class. The package strings come from the package UI definition
    /// (res_* keys through the device's resource provider); no key is read from here.
    /// </summary>
    internal class Resources
    {
    }
}
