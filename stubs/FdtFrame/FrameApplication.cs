// Stand-in for an FDT 1.2 frame application (and for regasm): it creates the DTM by its ProgId from
// the BO assembly beside it, gives it the frame's container, initializes or loads it, hands it the
// ISA100 gateway for online commands and runs one command per DTM job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Jigfdt.Fdt100;
using Microsoft.Win32;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Util;
using uDTM.Common;
using uDTM.Core;
using uDTM.DataTypes;
using uDTMBase.DeviceDtm;

namespace FdtFrame
{
    public class FrameApplication : IDtmEvents, IFdtContainer, IFdtActiveX, IFdtDialog, IDtmAuditTrailEvents
    {
        #region Constants
        public const string BoProgId = "Altevio Jalderel-SDWL1DeviceD.BO.V10";
        public const string Usage = "usage: FdtFrame.exe [--project FILE] [--device FILE] [--tag TAG] COMMAND [ARGS...]\n" +
            "commands: functions, identify, register, unregister, channel [FILE], read [--offline] NAME..., write [--offline] NAME=VALUE...,\n" +
            "          upload, download, compare, status, parameters [FILE], items, item-read ID..., item-write ID=VALUE..., print FUNCTIONID";
        private static readonly string[] _OnlineCommands = { "read", "write", "upload", "download", "compare", "status", "item-read", "item-write", "print" };
        #endregion

        #region Fields
        private readonly TextWriter _Out;
        private readonly string _Folder;
        private UDeviceDtm2 _Dtm;
        private Isa100Gateway _Gateway;
        private string _ProtocolId;
        private bool _Online;
        #endregion

        #region Frame state seen by tests
        /// <summary>The answer the frame gives to a user dialog.</summary>
        public string DialogAnswer { get; set; }
        public List<string> Messages { get; } = new List<string>();
        public List<string> AuditTrail { get; } = new List<string>();
        public UDeviceDtm2 Dtm { get { return _Dtm; } }
        public SimulatedDevice Device { get; set; }
        #endregion

        public FrameApplication(TextWriter output, string folder = null)
        {
            _Out = output;
            _Folder = folder ?? Path.GetDirectoryName(typeof(FrameApplication).Assembly.Location);
            _ProtocolId = uDTM.Common.EnumUtility.GetEnumDescription(BusProtocols.ISA100);
        }

        #region Run
        /// <summary>
        /// Parses the options, starts the DTM, runs the command and releases the DTM. Returns the exit code.
        /// </summary>
        public int Run(string[] args)
        {
            string project = null, device = null, tag = null;
            var rest = new List<string>(args);
            while (rest.Count > 1 && rest[0].StartsWith("--"))
            {
                if (rest[0] == "--project") project = rest[1];
                else if (rest[0] == "--device") device = rest[1];
                else if (rest[0] == "--tag") tag = rest[1];
                else break;
                rest.RemoveRange(0, 2);
            }
            if (rest.Count == 0 || !IsCommand(rest[0]))
            {
                _Out.WriteLine(Usage);
                return 2;
            }
            string command = rest[0];
            rest.RemoveAt(0);
            if (command == "register" || command == "unregister")
            {
                return Register(command == "register") ? 0 : 1;
            }
            if (!Start(project, tag))
            {
                _Out.WriteLine("error: the DTM could not be started: the device model could not be initialized");
                Release(null, null);
                return 1;
            }
            bool offline = rest.Remove("--offline");
            if (_OnlineCommands.Contains(command) && !offline)
            {
                if (Device == null)
                {
                    Device = SimulatedDevice.Load(device != null && File.Exists(device) ? device : Path.Combine(_Folder, "DeviceSeed.xml"));
                }
                if (!GoOnline())
                {
                    _Out.WriteLine("error: the DTM is offline: the device could not be connected or validated");
                    Release(project, device);
                    return 1;
                }
            }
            bool ok = Execute(command, rest, offline);
            Release(project, device);
            return ok ? 0 : 1;
        }

        private static bool IsCommand(string command)
        {
            return new[] { "functions", "identify", "register", "unregister", "channel", "parameters", "items", "item-write" }.Contains(command) ||
                _OnlineCommands.Contains(command);
        }
        #endregion

        #region Start and release
        /// <summary>
        /// Creates the DTM class with the BO ProgId from the BO assembly beside the frame, gives it the
        /// container and calls InitNew, or Load when the project file exists.
        /// </summary>
        public bool Start(string project, string tag)
        {
            Assembly bo = Assembly.LoadFrom(Path.Combine(_Folder, "SDWL1DeviceDTM.BO.dll"));
            Type type = bo.GetExportedTypes().First(T => T.GetCustomAttributes(typeof(ProgIdAttribute), false)
                .Cast<ProgIdAttribute>().Any(P => P.Value == BoProgId));
            _Dtm = (UDeviceDtm2)Activator.CreateInstance(type);
            if (!((IDtm)_Dtm).Environment(tag ?? "SDWL-1", this))
            {
                return false;
            }
            _Dtm.Config("<FDTUserInformation userLevel=\"maintenance\" userName=\"frame\"/>");
            if (project != null && File.Exists(project))
            {
                using (var stream = File.OpenRead(project))
                {
                    return _Dtm.Load(stream);
                }
            }
            return _Dtm.InitNew(type.GUID.ToString());
        }

        /// <summary>
        /// Hands the gateway to the DTM; the DTM connects, opens the port and validates the device.
        /// </summary>
        public bool GoOnline()
        {
            _Gateway = new Isa100Gateway(Device);
            _Online = _Dtm.SetCommunication(_Gateway);
            return _Online;
        }

        /// <summary>
        /// Releases communication, saves the project and the device memory, and releases the DTM.
        /// </summary>
        public void Release(string project, string device)
        {
            if (_Dtm == null)
            {
                return;
            }
            if (_Online)
            {
                _Dtm.PrepareToReleaseCommunication();
                _Dtm.ReleaseCommunication();
                _Online = false;
            }
            if (project != null)
            {
                using (var stream = File.Create(project))
                {
                    _Dtm.Save(stream);
                }
            }
            if (device != null && Device != null)
            {
                Device.Save(device);
            }
            _Dtm.PrepareToRelease();
            _Dtm.ReleaseDtm();
            _Dtm = null;
        }
        #endregion

        #region Commands
        private bool Execute(string command, List<string> args, bool offline)
        {
            switch (command)
            {
                case "functions":
                    return Print(_Dtm.GetFunctions(string.Empty));
                case "identify":
                    return Print(_Dtm.GetDeviceIdentificationInformation(_Dtm.GetType().GUID.ToString(), _ProtocolId));
                case "channel":
                    return Channel(args.FirstOrDefault());
                case "read":
                    return Read(args, offline);
                case "write":
                    return Write(args, offline);
                case "upload":
                    return Report("upload", _Dtm.UploadRequest(string.Empty));
                case "download":
                    return Report("download", _Dtm.DownloadRequest(string.Empty));
                case "compare":
                    return Print(_Dtm.Compare());
                case "status":
                    return Print(_Dtm.OnlineDiagnosis());
                case "parameters":
                    return args.Count == 0 ? Print(_Dtm.GetParameters(string.Empty)) :
                        Report("parameters", _Dtm.SetParameters(string.Empty, File.ReadAllText(args[0])));
                case "items":
                    return Print(_Dtm.ItemListRequest());
                case "item-read":
                    return Print(_Dtm.ReadRequest(ItemSelection(args)));
                case "item-write":
                    return Print(_Dtm.WriteRequest(ItemList(args)));
                case "print":
                    return Print(_Dtm.GetDocumentation(args.FirstOrDefault() ?? string.Empty));
            }
            return false;
        }

        private bool Print(string xml)
        {
            _Out.WriteLine(string.IsNullOrEmpty(xml) ? "error: the DTM gave no result" : xml);
            return !string.IsNullOrEmpty(xml);
        }

        private bool Report(string what, bool result)
        {
            _Out.WriteLine(string.Format("{0}: {1}", what, result ? "done" : "failed"));
            return result;
        }

        private bool Channel(string file)
        {
            bool result = true;
            foreach (IFdtChannel channel in _Dtm.GetChannels())
            {
                if (file != null)
                {
                    result &= Report("channel", channel.SetChannelParameters(string.Empty, _ProtocolId, File.ReadAllText(file)));
                }
                result &= Print(channel.GetChannelParameters(string.Empty, _ProtocolId));
            }
            return result;
        }

        /// <summary>
        /// Reads the way the UI reads: IUDtmUIConnector.Read with a serialized context and specifier list.
        /// </summary>
        private bool Read(List<string> names, bool offline)
        {
            var items = new DpiList<ReadSpecifier>();
            items.AddRange(names.Select(N => new ReadSpecifier { Name = N }));
            string result = string.Empty;
            ((IUDtmUIConnector)_Dtm).Read(Context(offline), Serializer<DpiList<ReadSpecifier>>.Serialize(items), ref result);
            var results = Serializer<DpiList<ReadResult>>.Deserialize(result);
            if (results == null)
            {
                _Out.WriteLine("error: no read result");
                return false;
            }
            foreach (ReadResult item in results)
            {
                _Out.WriteLine(string.Format("{0} = {1} ({2})", item.Name, item.Value == null ? string.Empty : item.Value.ToString(), item.StatusCode));
            }
            return true;
        }

        private bool Write(List<string> assignments, bool offline)
        {
            var items = new DpiList<WriteSpecifier>();
            foreach (string assignment in assignments)
            {
                int split = assignment.IndexOf('=');
                items.Add(new WriteSpecifier { Name = assignment.Substring(0, split), Value = new uDPI.DataTypes.DataValues.StringValue(assignment.Substring(split + 1)) });
            }
            string result = string.Empty;
            ((IUDtmUIConnector)_Dtm).Write(Context(offline), Serializer<DpiList<WriteSpecifier>>.Serialize(items), ref result);
            var results = Serializer<DpiList<WriteResult>>.Deserialize(result);
            if (results == null)
            {
                _Out.WriteLine("error: no write result");
                return false;
            }
            foreach (WriteResult item in results)
            {
                _Out.WriteLine(string.Format("{0} ({1})", item.Name, item.StatusCode));
            }
            return true;
        }

        private static string Context(bool offline)
        {
            return Serializer<OperationContext>.Serialize(new OperationContext { OperationMode = offline ? uDPI.Common.OperationMode.Offline : uDPI.Common.OperationMode.Online });
        }

        private static string ItemSelection(List<string> ids)
        {
            var selection = new DtmItemSelectionList();
            selection.DtmItemSelections.AddRange(ids.Select(I => new DtmItemSelection { Id = I }));
            return selection.ToString();
        }

        /// <summary>
        /// Builds the DtmItemList of ID=VALUE pairs, each value a variant of the item's data type.
        /// </summary>
        private string ItemList(List<string> assignments)
        {
            DtmItemInfoList infos = uDPI.Util.Serializer<DtmItemInfoList>.Deserialize(_Dtm.ItemListRequest());
            var list = new DtmItemList { DtmItem = new List<DtmItem>() };
            foreach (string[] pair in assignments.Select(A => A.Split(new[] { '=' }, 2)))
            {
                DtmItemInfo info = infos == null ? null : infos.DtmItemInfo.FirstOrDefault(I => I.Id == pair[0]);
                list.DtmItem.Add(new DtmItem { Id = pair[0], Variant = Variant.GetVariant(info == null ? FdtDataType.String : info.DataType, pair[1]) });
            }
            return list.ToString();
        }
        #endregion

        #region Registration (regasm's part)
        /// <summary>
        /// Creates the class key with its ProgId and an empty "Implemented Categories" key and calls the
        /// class's [ComRegisterFunction]; unregister calls [ComUnregisterFunction]. Prints the category
        /// subkeys found afterwards.
        /// </summary>
        public bool Register(bool register)
        {
            Assembly bo = Assembly.LoadFrom(Path.Combine(_Folder, "SDWL1DeviceDTM.BO.dll"));
            Type type = bo.GetExportedTypes().First(T => T.GetCustomAttributes(typeof(ProgIdAttribute), false).Length > 0);
            string keyName = @"CLSID\{" + type.GUID.ToString() + "}";
            Type attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            MethodInfo function = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(M => M.GetCustomAttributes(attribute, false).Length > 0);
            // regasm also writes the InprocServer32 entries that let COM create the class. This
            // stub writes only the ProgId and an empty Implemented Categories key before calling
            // the register function. On unregister it only calls the unregister function and
            // leaves the class key and ProgId in place, whereas regasm removes the keys it wrote.
            if (register)
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(keyName))
                {
                    using (RegistryKey progId = key.CreateSubKey("ProgId")) { progId.SetValue(string.Empty, BoProgId); }
                    key.CreateSubKey("Implemented Categories").Close();
                }
            }
            function.Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\" + keyName });
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName + @"\Implemented Categories"))
            {
                if (key == null)
                {
                    _Out.WriteLine(keyName + ": not registered");
                    return !register;
                }
                foreach (string category in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(category))
                    {
                        _Out.WriteLine(string.Format("{0}\\Implemented Categories\\{1} = {2}", keyName, category, sub.GetValue(string.Empty)));
                    }
                }
                return register;
            }
        }
        #endregion

        #region IDtmEvents, IFdtContainer, IFdtActiveX, IFdtDialog, IDtmAuditTrailEvents
        public bool OnFunctionChanged(string systemTag) { return true; }
        public bool OnOnlineStateChanged(string systemTag, bool onlineState) { return true; }
        public bool OnPreparedToReleaseCommunication(string systemTag) { return true; }
        public bool OnErrorMessage(string systemTag, string errorMessage)
        {
            Messages.Add(errorMessage);
            _Out.WriteLine("DTM error: " + errorMessage);
            return true;
        }
        public bool OnProgress(string systemTag, string title, short percent, bool show) { return true; }
        /// <summary>
        /// The data set lock is granted every time here, so the DTM never meets a refused lock from
        /// this frame.
        /// </summary>
        public bool LockDataSet(string systemTag) { return true; }
        public bool UnlockDataSet(string systemTag) { return true; }
        public bool SaveRequest(string systemTag) { return true; }
        public bool CloseActiveXControlRequest(string invokeId) { return true; }
        public string UserDialog(string systemTag, string userMessage)
        {
            Messages.Add(userMessage);
            return DialogAnswer ?? string.Empty;
        }
        public bool OnAuditTrailEvent(string systemTag, string xmlDocument)
        {
            AuditTrail.Add(xmlDocument);
            return true;
        }
        #endregion
    }
}
