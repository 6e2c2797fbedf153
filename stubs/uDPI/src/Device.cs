// Stand-in for the device package runtime (uDPI): the device factory and the server device that reads and writes parameters by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using uDPI.Common;
using uDPI.Communication;
using uDPI.Configuration;
using uDPI.Core;
using uDPI.DataTypes;
using uDPI.DataTypes.Communication;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.Feature;
using uDPI.Formatters;
using uDPI.Interfaces;
using uDPI.UI;
using uDPI.ISA100;
using uDPI.ISA100.Commands;
using uDPI.Log;
using uDPI.Util;

namespace uDPI.Device
{
    #region Package information and factory

    /// <summary>
    /// Name, version, key token and folder of a device package assembly.
    /// </summary>
    public class AssemblyPackageInformation
    {
        public AssemblyPackageInformation(string name, string version, string publicKeyToken, string path)
        {
            Name = name;
            Version = version;
            Path = path;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Path { get; private set; }
    }

    /// <summary>
    /// Creates devices from device packages.
    /// </summary>
    public static class DeviceFactory
    {
        /// <summary>Name of the embedded package description in a package assembly.</summary>
        public const string PackageDescriptionName = "PackageDescription.xml";

        private static ILogger _Log = new TraceLogger("uDPI.DeviceFactory");

        /// <summary>
        /// Loads the package assembly (Name.dll in Path), reads its description and creates the server
        /// device on it; null (logged) when the assembly or its description cannot be loaded.
        /// </summary>
        public static IServerDevice CreateDevice(uint languageId, string dtmName, AssemblyPackageInformation packageInformation, IOfflineCommunicationChannel offlineChannel)
        {
            Assembly package = LoadPackage(packageInformation);
            if (package == null)
                return null;
            ISA100CommandConfiguration configuration = ReadDescription(package);
            if (configuration == null)
                return null;
            return new ServerDevice(languageId, dtmName, package, configuration, offlineChannel, new TraceLogger("uDPI." + dtmName));
        }

        /// <summary>
        /// Loads the package assembly and its description like the server device and creates the client
        /// device of the UI on it: reads and writes go through the frame UI. Null (logged) on failure.
        /// </summary>
        public static IClientDevice CreateDevice(uint languageId, string dtmName, AssemblyPackageInformation packageInformation, IFrameUi frameUi)
        {
            Assembly package = LoadPackage(packageInformation);
            if (package == null)
                return null;
            ISA100CommandConfiguration configuration = ReadDescription(package);
            if (configuration == null)
                return null;
            return new ClientDevice(languageId, dtmName, package, configuration, frameUi, new TraceLogger("uDPI." + dtmName));
        }

        internal static Assembly LoadPackage(AssemblyPackageInformation packageInformation)
        {
            if (packageInformation == null)
            {
                _Log.Error("DeviceFactory::LoadPackage:Failed to load the package, package information is null");
                return null;
            }
            string file = System.IO.Path.Combine(packageInformation.Path ?? string.Empty, packageInformation.Name + ".dll");
            if (!File.Exists(file))
            {
                _Log.Error(string.Format("DeviceFactory::LoadPackage:Package assembly {0} not found", file));
                return null;
            }
            try
            {
                return Assembly.LoadFrom(file);
            }
            catch (Exception exception)
            {
                _Log.Exception(string.Format("DeviceFactory::LoadPackage:Failed to load the package assembly {0}", file), exception);
                return null;
            }
        }

        internal static ISA100CommandConfiguration ReadDescription(Assembly package)
        {
            using (Stream stream = package.GetManifestResourceStream(PackageDescriptionName))
            {
                if (stream == null)
                {
                    _Log.Error(string.Format("DeviceFactory::ReadDescription:Package {0} has no {1}", package.FullName, PackageDescriptionName));
                    return null;
                }
                try
                {
                    return new ISA100CommandConfiguration(ConfigurationElement.Read(stream));
                }
                catch (InvalidOperationException exception)
                {
                    _Log.Exception(string.Format("DeviceFactory::ReadDescription:Failed to read the description of {0}", package.FullName), exception);
                    return null;
                }
            }
        }
    }

    #endregion

    #region Device interfaces

    /// <summary>
    /// What every device offers: its description, strings, features, formatters and reads/writes by name.
    /// </summary>
    public interface IDeviceBase : IDisposable
    {
        DeviceConfiguration FDADeviceConfiguration { get; }
        DeviceDefinition DeviceDefinition { get; }
        IDPIPackage Package { get; }
        IResourceProvider ResourceProvider { get; }
        FeatureManager FeatureManager { get; }
        FormatterManager FormatterManager { get; }
        DeviceContainer Container { get; }

        bool Initialize();
        bool IsFeatureSetMatch(string includeIf);
        string GetFormattedText(string formatterName, object value, string displayFormat);
        IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> readSpecifiers, DeviceReadCallback readCallback, AsyncCallback asyncCallback, object asyncState);
        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> writeSpecifiers, DeviceWriteCallback writeCallback, AsyncCallback asyncCallback, object asyncState);
    }

    /// <summary>
    /// The device of the business object: online through the channel it is given, offline through the
    /// offline channel; upload and download between them.
    /// </summary>
    public interface IServerDevice : IDeviceBase
    {
        bool EnableCommunication(IOnlineCommunicationChannel onlineChannel);
        void DisableCommunication();
        IAsyncResult BeginUpload(Guid transactionId, DeviceProgressCallback progressCallback, DeviceAbortCallback abortCallback, DeviceErrorCallback errorCallback, AsyncCallback asyncCallback, object asyncState);
        bool EndUpload(IAsyncResult asyncResult);
        IAsyncResult BeginDownload(Guid transactionId, DpiList<ReadSpecifier> items, DeviceProgressCallback progressCallback, DeviceAbortCallback abortCallback, DeviceErrorCallback errorCallback, AsyncCallback asyncCallback, object asyncState);
        bool EndDownload(IAsyncResult asyncResult);
        void CancelUploadDownload(IAsyncResult asyncResult);
    }

    #endregion

    #region Async result

    /// <summary>
    /// Result of a device operation that runs on its own thread.
    /// </summary>
    internal class DeviceAsyncResult : IAsyncResult
    {
        private ManualResetEvent _Done = new ManualResetEvent(false);

        public DeviceAsyncResult(object asyncState)
        {
            AsyncState = asyncState;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return _Done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }
        public bool Result { get; set; }
        public bool Cancelled { get; set; }

        public void Complete()
        {
            IsCompleted = true;
            _Done.Set();
        }
    }

    #endregion

    #region Package files

    /// <summary>
    /// The files of a device package (theme, images, channel lists) by name.
    /// </summary>
    public interface IDPIPackage
    {
        Stream GetFileStream(string fileName);
    }

    /// <summary>
    /// Files of a package assembly: its embedded resources by logical name, else the files its UI
    /// definition (embedded PackageUI.xml) holds.
    /// </summary>
    internal class DPIPackage : IDPIPackage
    {
        private Assembly _Assembly;
        private ILogger _Log;
        private PackageUI _UI;
        private bool _UIRead;

        public DPIPackage(Assembly assembly, ILogger logger)
        {
            _Assembly = assembly;
            _Log = logger;
        }

        public Assembly Assembly { get { return _Assembly; } }

        /// <summary>
        /// The UI definition of the package (read once), or null when it has none.
        /// </summary>
        public PackageUI UI
        {
            get
            {
                if (_UIRead)
                    return _UI;
                _UIRead = true;
                using (Stream stream = _Assembly.GetManifestResourceStream(PackageUI.ResourceName))
                {
                    if (stream == null)
                        return null;
                    try
                    {
                        _UI = PackageUI.Load(stream);
                    }
                    catch (InvalidOperationException exception)
                    {
                        _Log.Exception(string.Format("DPIPackage::UI:Failed to read {0} of {1}", PackageUI.ResourceName, _Assembly.FullName), exception);
                    }
                }
                return _UI;
            }
        }

        /// <summary>
        /// The file's content, or null (logged) when the package lacks it.
        /// </summary>
        public Stream GetFileStream(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            Stream stream = _Assembly.GetManifestResourceStream(fileName);
            if (stream == null && UI != null)
                stream = UI.GetFileStream(fileName);
            if (stream == null)
                _Log.Error(string.Format("DPIPackage::GetFileStream:Package has no file {0}", fileName));
            return stream;
        }

        /// <summary>
        /// A class of the package by its type name: full name, optionally assembly-qualified (a name
        /// qualified with another assembly is looked up there). Null (logged) when it cannot be loaded.
        /// Under Mono a class naming WPF types cannot be loaded.
        /// </summary>
        public Type GetType(string typeName)
        {
            return GetType(typeName, true);
        }

        /// <summary>
        /// As GetType; a failure is logged only when logFailure is set.
        /// </summary>
        public Type GetType(string typeName, bool logFailure)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            try
            {
                int comma = typeName.IndexOf(',');
                string name = comma < 0 ? typeName.Trim() : typeName.Substring(0, comma).Trim();
                string assemblyName = comma < 0 ? null : typeName.Substring(comma + 1).Split(',')[0].Trim();
                Type type = assemblyName == null || assemblyName == _Assembly.GetName().Name ? _Assembly.GetType(name, false) : Type.GetType(typeName, false);
                if (type == null && logFailure)
                    _Log.Error(string.Format("DPIPackage::GetType:Type {0} not found", typeName));
                return type;
            }
            catch (Exception exception)
            {
                if (logFailure)
                    _Log.Exception(string.Format("DPIPackage::GetType:Type {0} cannot be loaded", typeName), exception);
                return null;
            }
        }

        /// <summary>
        /// Creates a class of the package by its type name with the given constructor arguments, public
        /// or not; null (logged) when it cannot be created.
        /// </summary>
        public object CreateInstance(string typeName, params object[] arguments)
        {
            Type type = GetType(typeName);
            if (type == null)
                return null;
            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
            }
            catch (Exception exception)
            {
                _Log.Exception(string.Format("DPIPackage::CreateInstance:Failed to create {0}", typeName), exception);
                return null;
            }
        }
    }

    #endregion

    /// <summary>
    /// What the server and the client device share: description, package files, strings, features and
    /// formatters (the package's classes, created by type name from the description).
    /// </summary>
    internal abstract class DeviceBase
    {
        #region Members

        protected Assembly _Package;
        protected DPIPackage _DPIPackage;
        protected ISA100CommandConfiguration _Configuration;
        protected ILogger _Log;
        protected DeviceContainer _Container = new DeviceContainer();
        protected IResourceProvider _ResourceProvider;
        protected FeatureManager _FeatureManager;
        protected FormatterManager _FormatterManager;

        #endregion

        protected DeviceBase(uint languageId, string dtmName, Assembly package, ISA100CommandConfiguration configuration, ILogger logger)
        {
            _Package = package;
            _Configuration = configuration;
            _Log = logger;
            _DPIPackage = new DPIPackage(package, logger);
            _ResourceProvider = new ResourceProvider(configuration, _DPIPackage);
        }

        #region Properties

        public DeviceConfiguration FDADeviceConfiguration { get { return _Configuration; } }
        public DeviceDefinition DeviceDefinition { get { return _Configuration == null ? null : _Configuration.DeviceDefinition; } }
        public IDPIPackage Package { get { return _DPIPackage; } }
        public IResourceProvider ResourceProvider { get { return _ResourceProvider; } }
        public FeatureManager FeatureManager { get { return _FeatureManager; } }
        public FormatterManager FormatterManager { get { return _FormatterManager; } }
        public DeviceContainer Container { get { return _Container; } }

        #endregion

        protected abstract IDeviceBase Self { get; }

        #region Initialize

        /// <summary>
        /// Creates the package's features and formatters named in the description; false when one cannot be created.
        /// </summary>
        public bool Initialize()
        {
            bool result = true;
            List<FeatureBase> features = new List<FeatureBase>();
            foreach (FeatureDefinition definition in _Configuration.Features)
            {
                FeatureBase feature = CreatePackageObject(definition.Type, definition.Name, definition.Value, Self, _Log) as FeatureBase;
                if (feature == null)
                {
                    _Log.Error(string.Format("DeviceBase::Initialize:Failed to create the feature {0} of type {1}", definition.Name, definition.Type));
                    result = false;
                    continue;
                }
                features.Add(feature);
            }
            _FeatureManager = new FeatureManager(Self, features);

            List<FormatterBase> formatters = new List<FormatterBase>();
            foreach (FormatterDefinition definition in _Configuration.Formatters)
            {
                FormatterBase formatter = CreatePackageObject(definition.Type, Self, definition, _Log) as FormatterBase;
                if (formatter == null)
                {
                    _Log.Error(string.Format("DeviceBase::Initialize:Failed to create the formatter {0} of type {1}", definition.Name, definition.Type));
                    result = false;
                    continue;
                }
                formatters.Add(formatter);
            }
            _FormatterManager = new FormatterManager(Self, formatters);
            return result;
        }

        #endregion

        #region Features and formatters

        public bool IsFeatureSetMatch(string includeIf)
        {
            return _FeatureManager != null && _FeatureManager.IsFeatureEnabled(includeIf);
        }

        /// <summary>
        /// The value formatted by the named formatter; a value given as text is first converted to the
        /// data type of the variable that names the formatter, as the formatters format typed values.
        /// </summary>
        public string GetFormattedText(string formatterName, object value, string displayFormat)
        {
            if (_FormatterManager == null)
                return value == null ? null : value.ToString();
            VariableDefinition variable = string.IsNullOrEmpty(formatterName) ? null : _Configuration.Variables.FirstOrDefault(V => V.Formatter == formatterName);
            if (variable != null && value is string)
                value = DataValue.GetDataValue(DPIUtility.GetDataType(variable.DataType), value).Value;
            return _FormatterManager.Format(formatterName, value, displayFormat);
        }

        /// <summary>
        /// Creates a class of the package by its type name (full name, optionally assembly-qualified), public or not.
        /// </summary>
        protected object CreatePackageObject(string typeName, params object[] arguments)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            return _DPIPackage.CreateInstance(typeName, arguments);
        }

        #endregion
    }

    /// <summary>
    /// Server device on a package description (ISA100).
    /// </summary>
    internal class ServerDevice : DeviceBase, IServerDevice
    {
        #region Members

        private IOfflineCommunicationChannel _OfflineChannel;
        private IOnlineCommunicationChannel _OnlineChannel;
        private ISA100DataSource _DataSource;
        /// <summary>Last values read from or written to the device.</summary>
        private Dictionary<string, ReadResult> _Cache = new Dictionary<string, ReadResult>();
        /// <summary>Device operations started and not yet ended (lock: _RunningLock).</summary>
        private int _RunningOperations;
        private readonly object _RunningLock = new object();

        #endregion

        public ServerDevice(uint languageId, string dtmName, Assembly package, ISA100CommandConfiguration configuration, IOfflineCommunicationChannel offlineChannel, ILogger logger)
            : base(languageId, dtmName, package, configuration, logger)
        {
            _OfflineChannel = offlineChannel;
            _DataSource = new ISA100DataSource(ReadOnline);
        }

        protected override IDeviceBase Self { get { return this; } }

        #region Communication

        public bool EnableCommunication(IOnlineCommunicationChannel onlineChannel)
        {
            _OnlineChannel = onlineChannel;
            return onlineChannel != null;
        }

        /// <summary>
        /// Lets the operations already started end (a write sent without waiting still reaches the
        /// device), then drops the channel.
        /// </summary>
        public void DisableCommunication()
        {
            lock (_RunningLock)
            {
                while (_RunningOperations > 0)
                    Monitor.Wait(_RunningLock);
            }
            _OnlineChannel = null;
        }

        #endregion

        #region Read, Write

        public IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> readSpecifiers, DeviceReadCallback readCallback, AsyncCallback asyncCallback, object asyncState)
        {
            DeviceAsyncResult asyncResult = new DeviceAsyncResult(asyncState);
            OperationMode mode = context == null ? OperationMode.Online : context.OperationMode;
            DpiList<ReadResult> results = null;
            Run(asyncResult, asyncCallback, () => results = ReadNow(mode, readSpecifiers ?? new DpiList<ReadSpecifier>()), () =>
            {
                if (readCallback != null)
                    readCallback(results);
            });
            return asyncResult;
        }

        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> writeSpecifiers, DeviceWriteCallback writeCallback, AsyncCallback asyncCallback, object asyncState)
        {
            DeviceAsyncResult asyncResult = new DeviceAsyncResult(asyncState);
            OperationMode mode = context == null ? OperationMode.Online : context.OperationMode;
            DpiList<WriteResult> results = new DpiList<WriteResult>();
            Run(asyncResult, asyncCallback, () =>
            {
                foreach (WriteSpecifier specifier in writeSpecifiers ?? new DpiList<WriteSpecifier>())
                {
                    try
                    {
                        results.Add(IsOffline(mode) ? WriteOffline(specifier) : WriteOnline(specifier));
                    }
                    catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                    {
                        results.Add(BadWrite(specifier.Name, "Value does not fit the data type of " + specifier.Name));
                    }
                }
            }, () =>
            {
                if (writeCallback != null)
                    writeCallback(results);
            });
            return asyncResult;
        }

        /// <summary>
        /// Runs the work on its own thread, counted as running until the work (the device access) has
        /// ended; the callback has run when the result completes.
        /// </summary>
        private void Run(DeviceAsyncResult asyncResult, AsyncCallback asyncCallback, Action work, Action callback = null)
        {
            lock (_RunningLock)
                _RunningOperations++;
            Thread thread = new Thread(() =>
            {
                try
                {
                    try
                    {
                        work();
                    }
                    finally
                    {
                        lock (_RunningLock)
                        {
                            _RunningOperations--;
                            Monitor.PulseAll(_RunningLock);
                        }
                    }
                    if (callback != null)
                        callback();
                }
                catch (Exception exception)
                {
                    _Log.Exception("ServerDevice::Run:Exception in a device operation", exception);
                }
                asyncResult.Complete();
                if (asyncCallback != null)
                    asyncCallback(asyncResult);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static bool IsOffline(OperationMode mode)
        {
            return mode == OperationMode.Offline || mode == OperationMode.OfflineOperation || mode == OperationMode.Local || mode == OperationMode.Data;
        }

        private DpiList<ReadResult> ReadNow(OperationMode mode, DpiList<ReadSpecifier> readSpecifiers)
        {
            if (IsOffline(mode))
                return new DpiList<ReadResult>(readSpecifiers.Select(S => ReadOffline(S)));
            if (mode != OperationMode.EventedCacheRead)
                return ReadOnline(readSpecifiers);
            DpiList<ReadResult> results = new DpiList<ReadResult>();
            foreach (ReadSpecifier specifier in readSpecifiers)
            {
                ReadResult cached;
                lock (_Cache)
                {
                    _Cache.TryGetValue(specifier.Name ?? string.Empty, out cached);
                }
                if (cached != null)
                    results.Add(cached);
                else if (_OnlineChannel != null)
                    results.AddRange(ReadOnline(new DpiList<ReadSpecifier> { specifier }));
                else
                    results.Add(ReadOffline(specifier));
            }
            return results;
        }

        private static ReadResult BadRead(string name, string text)
        {
            return new ReadResult(name, new NullValue(), StatusCode.Bad, new DiagnosticInformation(new LocalizedText("en-US", text)));
        }

        private static WriteResult BadWrite(string name, string text)
        {
            return new WriteResult(name, StatusCode.Bad, new DiagnosticInformation(new LocalizedText("en-US", text)));
        }

        /// <summary>
        /// Reads the parameters from the device: one ISA100 read per command (object, attribute, command
        /// class) of the requested parameters; one result per specifier, in order.
        /// </summary>
        private DpiList<ReadResult> ReadOnline(DpiList<ReadSpecifier> readSpecifiers)
        {
            Dictionary<string, ReadResult> byName = new Dictionary<string, ReadResult>();
            List<VariableDefinition> variables = new List<VariableDefinition>();
            foreach (ReadSpecifier specifier in readSpecifiers)
            {
                VariableDefinition variable = _Configuration.GetVariableDefinition(specifier.Name);
                if (variable == null)
                    byName[specifier.Name ?? string.Empty] = BadRead(specifier.Name, "Unknown parameter " + specifier.Name);
                else if (_OnlineChannel == null)
                    byName[specifier.Name] = BadRead(specifier.Name, "Device is not connected");
                else if (!variables.Contains(variable))
                    variables.Add(variable);
            }
            foreach (var group in variables.GroupBy(V => CommandKey(V)))
            {
                VariableDefinition first = group.First();
                ISA100Command command = CreateCommand(first);
                if (command == null)
                {
                    foreach (VariableDefinition variable in group)
                        byName[variable.Name] = BadRead(variable.Name, "No command for " + variable.Name);
                    continue;
                }
                TransactionResponse response = Transact(command.CreateReadRequest());
                DpiList<Parameter> parameters;
                string errorCode, errorInfo;
                StatusCode status = command.Unpack(response, out parameters, out errorCode, out errorInfo);
                foreach (VariableDefinition variable in group)
                {
                    Parameter parameter = parameters == null ? null : parameters.Find(P => P.Name == variable.Name);
                    ReadResult result;
                    if (status != StatusCode.Good)
                        result = new ReadResult(variable.Name, new NullValue(), status, new DiagnosticInformation(new LocalizedText("en-US", string.IsNullOrEmpty(errorInfo) ? status.ToString() : errorInfo)));
                    else if (parameter == null || parameter.Value == null)
                        result = BadRead(variable.Name, "No value for " + variable.Name);
                    else
                    {
                        result = new ReadResult(variable.Name, DataValue.GetDataValue(DPIUtility.GetDataType(variable.DataType), parameter.Value), StatusCode.Good, null);
                        lock (_Cache)
                        {
                            _Cache[variable.Name] = result;
                        }
                    }
                    byName[variable.Name] = result;
                }
            }
            return new DpiList<ReadResult>(readSpecifiers.Select(S => byName[S.Name ?? string.Empty]));
        }

        private WriteResult WriteOnline(WriteSpecifier specifier)
        {
            VariableDefinition variable = _Configuration.GetVariableDefinition(specifier.Name);
            if (variable == null)
                return BadWrite(specifier.Name, "Unknown parameter " + specifier.Name);
            if (_OnlineChannel == null)
                return BadWrite(specifier.Name, "Device is not connected");
            if (specifier.Value == null || specifier.Value.Value == null)
                return BadWrite(specifier.Name, "No value to write");
            DataValue value = DataValue.GetDataValue(DPIUtility.GetDataType(variable.DataType), specifier.Value.Value);
            ISA100Command command = CreateCommand(variable);
            TransactionRequest request = command == null ? null : command.CreateWriteRequest(variable.Name, specifier.Value.Value);
            if (request == null)
                return BadWrite(specifier.Name, "Parameter cannot be written: " + specifier.Name);
            string errorCode, errorInfo;
            StatusCode status = command.UnpackWriteResponse(Transact(request), out errorCode, out errorInfo);
            if (status != StatusCode.Good)
                return BadWrite(specifier.Name, errorInfo);
            lock (_Cache)
            {
                _Cache[variable.Name] = new ReadResult(variable.Name, value, StatusCode.Good, null);
            }
            return new WriteResult(specifier.Name, StatusCode.Good, null);
        }

        private TransactionResponse Transact(TransactionRequest request)
        {
            IOnlineCommunicationChannel channel = _OnlineChannel;
            if (channel == null)
                return null;
            IAsyncResult asyncResult = channel.BeginTransaction(request, null, null);
            if (asyncResult == null)
                return null;
            return channel.EndTransaction(asyncResult);
        }

        private static string CommandKey(VariableDefinition variable)
        {
            return string.Format("{0}/{1}/{2}", variable.ObjectId, variable.AttributeId, variable.Command);
        }

        /// <summary>
        /// The command of the variable's attribute, with every variable of that attribute and command class
        /// as its parameters; the package's class when the variable names one.
        /// </summary>
        private ISA100Command CreateCommand(VariableDefinition variable)
        {
            ISA100CommandDefinition definition = new ISA100CommandDefinition(variable.ObjectId, variable.AttributeId, variable.Command);
            string key = CommandKey(variable);
            definition.Parameters.AddRange(_Configuration.Variables.Where(V => CommandKey(V) == key));
            if (string.IsNullOrEmpty(variable.Command))
                return new ISA100Command(_DataSource, definition, _Configuration, _Log);
            return CreatePackageObject(variable.Command, _DataSource, definition, _Configuration, _Log) as ISA100Command;
        }

        private IOfflineCommunicationChannel OfflineChannel
        {
            get { return (_Container.Resolve<ICommunicationChannel>() as IOfflineCommunicationChannel) ?? _OfflineChannel; }
        }

        private ReadResult ReadOffline(ReadSpecifier specifier)
        {
            IOfflineCommunicationChannel channel = OfflineChannel;
            if (_Configuration.GetVariableDefinition(specifier.Name) == null)
                return BadRead(specifier.Name, "Unknown parameter " + specifier.Name);
            IAsyncResult asyncResult = channel == null ? null : channel.BeginRead(specifier, null, null);
            ReadResult result = asyncResult == null ? null : channel.EndRead(asyncResult);
            return result ?? BadRead(specifier.Name, "No value in the data set for " + specifier.Name);
        }

        /// <summary>
        /// Writes the value, converted to the variable's data type, to the data set.
        /// </summary>
        private WriteResult WriteOffline(WriteSpecifier specifier)
        {
            IOfflineCommunicationChannel channel = OfflineChannel;
            VariableDefinition variable = _Configuration.GetVariableDefinition(specifier.Name);
            if (variable == null)
                return BadWrite(specifier.Name, "Unknown parameter " + specifier.Name);
            if (specifier.Value == null || specifier.Value.Value == null)
                return BadWrite(specifier.Name, "No value to write");
            DataValue value = DataValue.GetDataValue(DPIUtility.GetDataType(variable.DataType), specifier.Value.Value);
            IAsyncResult asyncResult = channel == null ? null : channel.BeginWrite(new WriteSpecifier(specifier.Name, value) { Path = specifier.Path }, null, null);
            WriteResult result = asyncResult == null ? null : channel.EndWrite(asyncResult);
            return result ?? BadWrite(specifier.Name, "Data set refused " + specifier.Name);
        }

        #endregion

        #region Upload, Download

        /// <summary>
        /// Reads every Upload variable from the device and writes it to the data set.
        /// </summary>
        public IAsyncResult BeginUpload(Guid transactionId, DeviceProgressCallback progressCallback, DeviceAbortCallback abortCallback, DeviceErrorCallback errorCallback, AsyncCallback asyncCallback, object asyncState)
        {
            DeviceAsyncResult asyncResult = new DeviceAsyncResult(asyncState);
            List<string> names = _Configuration.Variables.Where(V => V.Upload).Select(V => V.Name).ToList();
            Run(asyncResult, asyncCallback, () =>
            {
                asyncResult.Result = Transfer(asyncResult, transactionId, names, (name) =>
                {
                    ReadResult read = ReadOnline(new DpiList<ReadSpecifier> { new ReadSpecifier(name) })[0];
                    if (read.IsStatusBad())
                        return ErrorText(read.DiagnosticInfo, name);
                    WriteResult written = WriteOffline(new WriteSpecifier(name, read.Value));
                    return written.IsStatusBad() ? ErrorText(written.DiagnosticInfo, name) : null;
                }, progressCallback, abortCallback, errorCallback);
            });
            return asyncResult;
        }

        public bool EndUpload(IAsyncResult asyncResult)
        {
            return EndTransfer(asyncResult, "Upload");
        }

        /// <summary>
        /// Reads the items from the data set and writes them to the device.
        /// </summary>
        public IAsyncResult BeginDownload(Guid transactionId, DpiList<ReadSpecifier> items, DeviceProgressCallback progressCallback, DeviceAbortCallback abortCallback, DeviceErrorCallback errorCallback, AsyncCallback asyncCallback, object asyncState)
        {
            DeviceAsyncResult asyncResult = new DeviceAsyncResult(asyncState);
            List<string> names = (items ?? new DpiList<ReadSpecifier>()).Select(I => I.Name).ToList();
            Run(asyncResult, asyncCallback, () =>
            {
                asyncResult.Result = Transfer(asyncResult, transactionId, names, (name) =>
                {
                    ReadResult read = ReadOffline(new ReadSpecifier(name));
                    if (read.IsStatusBad())
                        return ErrorText(read.DiagnosticInfo, name);
                    WriteResult written = WriteOnline(new WriteSpecifier(name, read.Value));
                    return written.IsStatusBad() ? ErrorText(written.DiagnosticInfo, name) : null;
                }, progressCallback, abortCallback, errorCallback);
            });
            return asyncResult;
        }

        public bool EndDownload(IAsyncResult asyncResult)
        {
            return EndTransfer(asyncResult, "Download");
        }

        public void CancelUploadDownload(IAsyncResult asyncResult)
        {
            DeviceAsyncResult deviceAsyncResult = asyncResult as DeviceAsyncResult;
            if (deviceAsyncResult != null)
                deviceAsyncResult.Cancelled = true;
        }

        private static string ErrorText(DiagnosticInformation diagnosticInfo, string name)
        {
            return diagnosticInfo != null && diagnosticInfo.ErrorText != null ? diagnosticInfo.ErrorText.Text : "Failed to transfer " + name;
        }

        /// <summary>
        /// Transfers each name in turn (the step returns an error text or null); true when every step succeeded.
        /// </summary>
        private bool Transfer(DeviceAsyncResult asyncResult, Guid transactionId, List<string> names, Func<string, string> step,
            DeviceProgressCallback progressCallback, DeviceAbortCallback abortCallback, DeviceErrorCallback errorCallback)
        {
            bool result = true;
            for (int index = 0; index < names.Count; index++)
            {
                if (asyncResult.Cancelled)
                {
                    if (abortCallback != null)
                        abortCallback(new AbortMessage("Cancelled"));
                    return false;
                }
                string error = step(names[index]);
                if (error != null)
                {
                    result = false;
                    _Log.Error("ServerDevice::Transfer:" + error);
                    if (errorCallback != null)
                        errorCallback(error);
                }
                if (progressCallback != null)
                    progressCallback(new ProgressInfo((short)((index + 1) * 100 / names.Count), transactionId) { Message = names[index] });
            }
            return result;
        }

        private static bool EndTransfer(IAsyncResult asyncResult, string operation)
        {
            DeviceAsyncResult deviceAsyncResult = (DeviceAsyncResult)asyncResult;
            deviceAsyncResult.AsyncWaitHandle.WaitOne();
            if (deviceAsyncResult.Cancelled)
                throw new DpiAsyncOperationCancelledException(operation + " cancelled");
            return deviceAsyncResult.Result;
        }

        #endregion

        public void Dispose()
        {
            _OnlineChannel = null;
            _OfflineChannel = null;
            _FeatureManager = null;
            _FormatterManager = null;
        }
    }
}
