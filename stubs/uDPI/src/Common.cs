// Stand-in for the device package runtime (uDPI): operation context, delegates, container and resource strings.
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Common;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.UI;

namespace uDPI.Common
{
    /// <summary>
    /// Where a read or write goes. Offline, OfflineOperation, Local and Data: the data set (offline
    /// channel; Local and Data are the modes of an offline view); EventedCacheRead: the last value known
    /// from the device; every other mode (View, NormalControlMode, ...): the device (online channel).
    /// </summary>
    public enum OperationMode
    {
        Online,
        Offline,
        OfflineOperation,
        RealTimeOperation,
        READ_PARAMETER,
        Read,
        EventedCacheRead,
        Operational,
        NormalControlMode,
        View,
        Data,
        Local
    }

    public enum Priorities
    {
        LowPriority,
        Low,
        High,
        VeryHigh,
        Highest
    }

    /// <summary>
    /// How a read or write is carried out.
    /// </summary>
    public class OperationContext
    {
        public OperationMode OperationMode { get; set; }
        public Priorities Priority { get; set; }
    }
}

namespace uDPI.Delegates
{
    /// <summary>Receives the results of a device read.</summary>
    public delegate void DeviceReadCallback(DpiList<ReadResult> readResults);
    /// <summary>Receives the results of a device write.</summary>
    public delegate void DeviceWriteCallback(DpiList<WriteResult> writeResults);
    /// <summary>Receives upload/download progress.</summary>
    public delegate void DeviceProgressCallback(ProgressInfo progressInfo);
    /// <summary>Tells that an upload/download was aborted.</summary>
    public delegate void DeviceAbortCallback(AbortMessage abortMessage);
    /// <summary>Receives an error text of an upload/download.</summary>
    public delegate void DeviceErrorCallback(string errorMessage);
    /// <summary>Raised when a feature's value changed (the feature name).</summary>
    public delegate void FeatureValueChanged(string featureName);
    /// <summary>Raised when every feature (formatter) has read its items.</summary>
    public delegate void ReadCompleteEventHandler();
}

namespace uDPI.Core
{
    /// <summary>
    /// Instances a device keeps by type (the BO registers its offline channel here).
    /// </summary>
    public class DeviceContainer : IDPIContainer
    {
        private Dictionary<Type, object> _Instances = new Dictionary<Type, object>();

        public void RegisterInstanceWithLifetimeManager<T>(T instance)
        {
            lock (_Instances)
            {
                _Instances[typeof(T)] = instance;
            }
        }

        public T Resolve<T>()
        {
            lock (_Instances)
            {
                object instance;
                return _Instances.TryGetValue(typeof(T), out instance) ? (T)instance : default(T);
            }
        }
    }

    /// <summary>
    /// The package's strings by key, in the current UI language.
    /// </summary>
    public interface IResourceProvider
    {
        event LanguageChangedDelegate LanguageChanged;

        string GetString(string key);
        void LoadLanguageCulture(string culture);
    }

    /// <summary>
    /// Strings of the package: those of the UI definition (PackageUI.xml) in the current language,
    /// else those of the package description (String elements: Name is the key, Value the text).
    /// </summary>
    internal class ResourceProvider : IResourceProvider
    {
        private Dictionary<string, string> _Strings = new Dictionary<string, string>();
        private DeviceConfiguration _Configuration;
        private DPIPackage _Package;
        private string _LanguageCode;

        public ResourceProvider(DeviceConfiguration configuration, DPIPackage package)
        {
            _Configuration = configuration;
            _Package = package;
            foreach (var item in configuration.Strings)
            {
                if (item.Name != null)
                    _Strings[item.Name] = item.Value;
            }
            DeviceDefinition deviceDefinition = configuration.DeviceDefinition;
            _LanguageCode = deviceDefinition == null ? null : deviceDefinition.LanguageId.ToString();
        }

        public event LanguageChangedDelegate LanguageChanged;

        /// <summary>
        /// The text of the key, or null for a null or unknown key.
        /// </summary>
        public string GetString(string key)
        {
            if (key == null)
                return null;
            PackageUI packageUI = _Package == null ? null : _Package.UI;
            string text = packageUI == null ? null : packageUI.GetString(_LanguageCode, key);
            if (text != null || _Strings.TryGetValue(key, out text))
                return text;
            return null;
        }

        /// <summary>
        /// Makes the supported language of that culture (e.g. "en-US") the current one and raises LanguageChanged.
        /// </summary>
        public void LoadLanguageCulture(string culture)
        {
            DeviceDefinition deviceDefinition = _Configuration.DeviceDefinition;
            Language language = deviceDefinition == null || deviceDefinition.SupportedLanguages == null || deviceDefinition.SupportedLanguages.Lanuguages == null
                ? null : deviceDefinition.SupportedLanguages.Lanuguages.Find(L => L.Culture == culture);
            if (language == null)
                return;
            _LanguageCode = language.Code;
            if (LanguageChanged != null)
                LanguageChanged(culture);
        }
    }
}
