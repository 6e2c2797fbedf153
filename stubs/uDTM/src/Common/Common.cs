// Stand-in for the DTM base library (uDTM.Common): file logger, protocol descriptions, enum helper,
// callbacks, the global interface table and the hex converter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using uDPI.Log;

namespace uDTM.Common
{
    #region Logger
    /// <summary>
    /// Writes log lines to the file "name.log" in the given folder. The configuration file is
    /// optional; it is not read by the stand-in.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object _Lock = new object();
        private string _Name;
        private string _FileName;

        public Logger(string name, string folder) : this(name, folder, null)
        {
        }

        public Logger(string name, string folder, string configFile)
        {
            _Name = name;
            string logFolder = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
            try
            {
                Directory.CreateDirectory(logFolder);
            }
            catch (Exception)
            {
                logFolder = Path.GetTempPath();
            }
            _FileName = Path.Combine(logFolder, name + ".log");
        }

        public void Error(string message, LogType logType = LogType.FileOnly) { Write("ERROR", message); }
        public void Debug(string message, LogType logType = LogType.FileOnly) { Write("DEBUG", message); }
        public void Info(string message, LogType logType = LogType.FileOnly) { Write("INFO", message); }
        public void Fatal(string message, LogType logType = LogType.FileOnly) { Write("FATAL", message); }

        public void Exception(string message, Exception exception, LogType logType = LogType.FileOnly)
        {
            Write("EXCEPTION", message + " " + exception);
        }

        private void Write(string level, string message)
        {
            lock (_Lock)
            {
                try
                {
                    File.AppendAllText(_FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3} {4}{5}", DateTime.Now,
                        System.Threading.Thread.CurrentThread.ManagedThreadId, level, _Name, message, Environment.NewLine));
                }
                catch (IOException)
                {
                }
            }
        }
    }
    #endregion

    #region Protocols
    /// <summary>
    /// Bus protocols; the description is the FDT protocol id. ISA100 and
    /// BusProtocol_ISA100_11a_6LoWPAN are one protocol with one description.
    /// </summary>
    public enum BusProtocols
    {
        [Description("{C18DF8C4-7FDD-4B09-BFD1-8D4A0720D36E}")]
        ISA100 = 1,
        [Description("{C18DF8C4-7FDD-4B09-BFD1-8D4A0720D36E}")]
        BusProtocol_ISA100_11a_6LoWPAN = ISA100
    }

    /// <summary>
    /// Protocol variants a device DTM implementation is chosen by.
    /// </summary>
    public enum Protocols
    {
        BusProtocol_ISA100_11a_6LoWPAN = 1
    }

    /// <summary>
    /// Enum helpers of the DTM library: the descriptions, and the way back.
    /// </summary>
    public class EnumUtility : uDPI.Util.EnumUtility
    {
        /// <summary>
        /// The member of enumType whose description (or name) equals the text, ignoring case; null
        /// when none does.
        /// </summary>
        public static object GetEnumFromDescription(string description, Type enumType)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                string text = attributes.Length > 0 ? attributes[0].Description : field.Name;
                if (string.Equals(text, description, StringComparison.OrdinalIgnoreCase))
                {
                    return field.GetValue(null);
                }
            }
            return null;
        }
    }
    #endregion

    #region Callbacks
    public delegate void ProgressCallback(uDTM.Common.DataContracts.ProgressInfo progressInfo);
    public delegate void AbortCallback(uDTM.Common.DataContracts.AbortMessage abortMessage);
    public delegate void ErrorCallback(string errorMessage);
    #endregion

    #region Device identity
    /// <summary>
    /// Identity of a connected device, checked against the device definition.
    /// </summary>
    public class DeviceIdentity
    {
        public int VendorCode { get; set; }
        public int DeviceTypeCode { get; set; }
        public int SoftwareRevision { get; set; }
        public int BoardType { get; set; }
    }
    #endregion

    #region Transaction response event
    /// <summary>
    /// A transaction response handed from the communication sink to the transaction manager.
    /// </summary>
    public class TransactionResponseEventArgs : EventArgs
    {
        public string InvokeId { get; set; }
        public string Response { get; set; }
    }
    #endregion
}

namespace uDTM.Common.Utils
{
    using uDTM.Common;

    public static class ProtocolUtility
    {
        /// <summary>
        /// The protocol variant of a bus protocol.
        /// </summary>
        public static Protocols GetProtocol(BusProtocols busProtocol)
        {
            switch (busProtocol)
            {
                case BusProtocols.ISA100:
                    return Protocols.BusProtocol_ISA100_11a_6LoWPAN;
            }
            throw new ArgumentException("ProtocolUtility::GetProtocol: unknown bus protocol " + busProtocol);
        }
    }
}

namespace uDTM.Common.Utilities
{
    public static class HexConverter
    {
        public static string ConvertToHexString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            return BitConverter.ToString(data).Replace("-", string.Empty);
        }

        public static byte[] ConvertToByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }
            hex = hex.Replace(" ", string.Empty).Replace("-", string.Empty);
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return data;
        }
    }
}

namespace uDTM.Common.Core
{
    /// <summary>
    /// Keeps interfaces under their interface id so another part of the DTM can take them
    /// (the process-wide table of COM stands here as one table per DTM).
    /// </summary>
    public class GlobalInterfaceTableManger
    {
        private Dictionary<Guid, object> _Interfaces = new Dictionary<Guid, object>();

        public void RegisterInterfaceInGlobal(Guid interfaceId, object instance)
        {
            lock (_Interfaces)
            {
                _Interfaces[interfaceId] = instance;
            }
        }

        public object GetInterfaceFromGlobal(Guid interfaceId)
        {
            lock (_Interfaces)
            {
                object instance = null;
                _Interfaces.TryGetValue(interfaceId, out instance);
                return instance;
            }
        }

        public void UnRegisterInterfaceFromGlobal(Guid interfaceId)
        {
            lock (_Interfaces)
            {
                _Interfaces.Remove(interfaceId);
            }
        }
    }
}
