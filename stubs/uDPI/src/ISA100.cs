// Stand-in for the device package runtime (uDPI): ISA100 parameters, commands and the data source package commands read through.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataAccess;
using uDPI.DataTypes;
using uDPI.DataTypes.Communication;
using uDPI.DataTypes.Communication.ISA100;
using uDPI.ISA100.Parsers;
using uDPI.Log;
using uDPI.Util;

namespace uDPI.DataAccess
{
    /// <summary>
    /// Where a command reads further parameters from (see ISA100DataSource).
    /// </summary>
    public interface IDataSource
    {
    }
}

namespace uDPI.ISA100
{
    /// <summary>
    /// Reads parameters from the connected device, synchronously, for the package's commands.
    /// </summary>
    public class ISA100DataSource : IDataSource
    {
        private Func<DpiList<ReadSpecifier>, DpiList<ReadResult>> _Read;

        public ISA100DataSource(Func<DpiList<ReadSpecifier>, DpiList<ReadResult>> read)
        {
            _Read = read;
        }

        /// <summary>
        /// Reads the parameters online; one result per specifier, in order.
        /// </summary>
        public DpiList<ReadResult> Read(DpiList<ReadSpecifier> readSpecifiers)
        {
            return _Read(readSpecifiers);
        }
    }

    /// <summary>
    /// The device configuration of an ISA100 package; commands look up sections in it.
    /// </summary>
    public class ISA100CommandConfiguration : DeviceConfiguration
    {
        public ISA100CommandConfiguration(ConfigurationElement root) : base(root)
        {
        }
    }
}

namespace uDPI.ISA100.Parsers
{
    /// <summary>
    /// An ISA100 parameter: values travel big-endian in the attribute's bytes. A bit flag (ProcessItemName
    /// set) is unpacked from the 64-bit little-endian image of its process item's value (BitConverter order).
    /// </summary>
    public class ISA100Parameter : Parameter
    {
        private ILogger _Log;

        public ISA100Parameter(string name, string dataType, int length, ILogger logger)
        {
            Name = name;
            DataType = dataType;
            Length = length;
            _Log = logger;
        }

        public override void Unpack(byte[] data)
        {
            if (!string.IsNullOrEmpty(ProcessItemName))
            {
                byte[] image = new byte[8];
                Array.Copy(data, image, Math.Min(8, data.Length));
                long bit = (BitConverter.ToInt64(image, 0) >> Bit) & 1;
                if (DataType == "Bool" || DataType == "Bit")
                    Value = bit == 1;
                else
                    Value = (uint)bit;
                return;
            }
            ulong raw = 0;
            switch (DataType)
            {
                case "Bool":
                case "Bit":
                    Value = data[0] != 0;
                    return;
                case "Float":
                    Value = BitConverter.ToSingle(Reverse(data, 4), 0);
                    return;
                case "Double":
                    Value = BitConverter.ToDouble(Reverse(data, 8), 0);
                    return;
                case "String":
                    Value = Encoding.ASCII.GetString(data, 0, Length).TrimEnd('\0', ' ');
                    return;
            }
            for (int index = 0; index < Length; index++)
            {
                raw = (raw << 8) | data[index];
            }
            switch (DataType)
            {
                case "Int8":
                    Value = (int)(sbyte)raw;
                    break;
                case "Int16":
                    Value = (int)(short)raw;
                    break;
                case "Int24":
                    Value = ((int)(raw << 8)) >> 8;
                    break;
                case "Int32":
                    Value = (int)raw;
                    break;
                default:
                    Value = (uint)raw;
                    break;
            }
        }

        public override byte[] Pack()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            switch (DataType)
            {
                case "Bool":
                case "Bit":
                    return new byte[] { (byte)(Convert.ToBoolean(Value, culture) ? 1 : 0) };
                case "Float":
                    return Reverse(BitConverter.GetBytes(Convert.ToSingle(Value, culture)), 4);
                case "Double":
                    return Reverse(BitConverter.GetBytes(Convert.ToDouble(Value, culture)), 8);
                case "String":
                    byte[] text = new byte[Length];
                    byte[] chars = Encoding.ASCII.GetBytes(Convert.ToString(Value, culture) ?? string.Empty);
                    Array.Copy(chars, text, Math.Min(chars.Length, Length));
                    return text;
            }
            long number = DataType != null && DataType.StartsWith("Int") ? Convert.ToInt64(Value, culture) : (long)Convert.ToUInt64(Value, culture);
            byte[] result = new byte[Length];
            for (int index = Length - 1; index >= 0; index--)
            {
                result[index] = (byte)(number & 0xFF);
                number >>= 8;
            }
            return result;
        }

        private static byte[] Reverse(byte[] data, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, result, length);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }
    }
}

namespace uDPI.ISA100.Commands
{
    /// <summary>
    /// One ISA100 attribute of one object and the parameters (variables) read from it; Type is the command class.
    /// </summary>
    public class ISA100CommandDefinition
    {
        public ISA100CommandDefinition(ushort objectId, ushort attributeId, string type)
        {
            ObjectId = objectId;
            AttributeId = attributeId;
            Type = type;
            Parameters = new List<VariableDefinition>();
        }

        public ushort ObjectId { get; private set; }
        public ushort AttributeId { get; private set; }
        public string Type { get; private set; }
        public List<VariableDefinition> Parameters { get; private set; }
    }

    /// <summary>
    /// Reads and writes one ISA100 attribute. Packages derive from it to unpack in their own way.
    /// </summary>
    public class ISA100Command
    {
        protected IDataSource _DataSource;
        protected ISA100CommandDefinition _CommandDefinition;
        protected ISA100CommandConfiguration _CommandConfiguration;
        protected ILogger _Log;
        /// <summary>The parameters of the attribute, unpacked by Unpack.</summary>
        protected DpiList<Parameter> _Responses;

        public ISA100Command(IDataSource dataSource, ISA100CommandDefinition commandDefinition, ISA100CommandConfiguration commandConfiguration, ILogger logger)
        {
            _DataSource = dataSource;
            _CommandDefinition = commandDefinition;
            _CommandConfiguration = commandConfiguration;
            _Log = logger;
            _Responses = new DpiList<Parameter>();
            foreach (VariableDefinition variable in commandDefinition.Parameters)
            {
                int length = variable.Length > 0 ? variable.Length : DPIUtility.GetLength(variable.DataType);
                _Responses.Add(new ISA100Parameter(variable.Name, variable.DataType, length, logger)
                {
                    Position = variable.Position,
                    ProcessItemName = variable.ProcessItem,
                    Bit = variable.Bit
                });
            }
        }

        /// <summary>
        /// The read request of the attribute.
        /// </summary>
        public virtual TransactionRequest CreateReadRequest()
        {
            return new ISA100ReadRequest { Id = Guid.NewGuid().ToString(), ObjectID = _CommandDefinition.ObjectId, AttributeID = _CommandDefinition.AttributeId };
        }

        /// <summary>
        /// The write request carrying the packed value of the named parameter, or null when the
        /// attribute has no such plain parameter.
        /// </summary>
        public virtual TransactionRequest CreateWriteRequest(string name, object value)
        {
            Parameter parameter = _Responses.Find(P => P.Name == name && string.IsNullOrEmpty(P.ProcessItemName));
            if (parameter == null)
                return null;
            parameter.Value = value;
            return new ISA100WriteRequest { Id = Guid.NewGuid().ToString(), ObjectID = _CommandDefinition.ObjectId, AttributeID = _CommandDefinition.AttributeId, CommunicationData = parameter.Pack() };
        }

        /// <summary>
        /// Unpacks a read response into the parameters: plain ones sliced by Position and Length,
        /// bit flags from their process item.
        /// </summary>
        public virtual StatusCode Unpack(TransactionResponse response, out DpiList<Parameter> responseParameter, out String errorCode, out String errorInfo)
        {
            responseParameter = null;
            errorCode = String.Empty;
            errorInfo = String.Empty;
            ISA100TransactionResponse isa100Response = response as ISA100TransactionResponse;
            StatusCode status = GetStatus(isa100Response, out errorCode, out errorInfo);
            if (status != StatusCode.Good)
                return status;
            byte[] data = isa100Response.CommunicationData ?? new byte[0];
            foreach (Parameter parameter in _Responses.Where(P => string.IsNullOrEmpty(P.ProcessItemName)))
            {
                if (data.Length < parameter.Position + parameter.Length)
                {
                    errorInfo = string.Format("Response of object {0} attribute {1} too short for {2}", _CommandDefinition.ObjectId, _CommandDefinition.AttributeId, parameter.Name);
                    _Log.Error("ISA100Command::Unpack:" + errorInfo, LogType.FileOnly);
                    return StatusCode.BadConfigurationError;
                }
                byte[] parameterData = new byte[parameter.Length];
                Array.Copy(data, parameter.Position, parameterData, 0, parameter.Length);
                parameter.Unpack(parameterData);
            }
            foreach (Parameter parameter in _Responses.Where(P => !string.IsNullOrEmpty(P.ProcessItemName)))
            {
                Parameter processItem = _Responses.Find(P => P.Name == parameter.ProcessItemName);
                if (processItem == null || processItem.Value == null)
                    continue;
                long value = processItem.Value is bool ? ((bool)processItem.Value ? 1 : 0) : Convert.ToInt64(processItem.Value);
                parameter.Unpack(BitConverter.GetBytes(value));
            }
            responseParameter = _Responses;
            return StatusCode.Good;
        }

        /// <summary>
        /// Good when the write response carries no error status.
        /// </summary>
        public virtual StatusCode UnpackWriteResponse(TransactionResponse response, out String errorCode, out String errorInfo)
        {
            return GetStatus(response as ISA100TransactionResponse, out errorCode, out errorInfo);
        }

        private StatusCode GetStatus(ISA100TransactionResponse response, out String errorCode, out String errorInfo)
        {
            errorCode = String.Empty;
            errorInfo = String.Empty;
            if (response == null)
            {
                errorInfo = string.Format("No ISA100 response for object {0} attribute {1}", _CommandDefinition.ObjectId, _CommandDefinition.AttributeId);
                return StatusCode.Bad;
            }
            if (response.Status == null || response.Status.ServiceFeedbackCode != 0 || response.Status.StatusCode != 0)
            {
                errorCode = response.ErrorInformation != null ? response.ErrorInformation.ErrorCode : string.Empty;
                errorInfo = string.Format("ISA100 error for object {0} attribute {1}: service feedback {2}, status {3} {4}", _CommandDefinition.ObjectId, _CommandDefinition.AttributeId,
                    response.Status == null ? "-" : response.Status.ServiceFeedbackCode.ToString(), response.Status == null ? "-" : response.Status.StatusCode.ToString(),
                    response.Status == null ? string.Empty : response.Status.StatusDescription);
                return StatusCode.Bad;
            }
            return StatusCode.Good;
        }
    }
}
