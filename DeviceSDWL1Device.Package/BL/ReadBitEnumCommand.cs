/*
 * Unpacks an ISA100 read response in two passes over the command's _Responses list. The first pass
 * copies each plain parameter's bytes from the buffer at its Position and Length and unpacks them.
 * The second pass handles parameters that name a ProcessItemName: each takes the already unpacked
 * value of the parameter with that name, converts it to Int64, and unpacks those bytes. The
 * process item must therefore be a plain parameter in the same list. The fields cache the current
 * process item between consecutive bit-enum parameters.
 */
using System;
using System.Text;

using uDPI.BoilerPlate;
using uDPI.Diagnostics;
using uDPI.ISA100;
using uDPI.ISA100.Controls;
using uDPI.ISA100.Commands;
using uDPI.ISA100.Formatters;
using uDPI.ISA100.Mediators;
using uDPI.ISA100.Parsers;
using uDPI.ISA100.Widgets;
using uDPI.Configuration;
using uDPI.DataAccess;
using uDPI.DataTypes;
using uDPI.DataTypes.Communication;
using uDPI.DataTypes.Communication.ISA100;
using uDPI.DataTypes.DataParsers;
using uDPI.Device;
using uDPI.Core;
using uDPI.Delegates;
using uDPI.Common;
using uDPI.Log;
namespace DeviceSDWL1Device.BL
{
	public class ReadBitEnumCommand : ISA100Command
	{
		/// <summary>
		/// Bit width of the current process item. It is the bit parameter's Length * 8 when the
		/// process item's type is "Byte", otherwise the process item's Length * 8. For example, a
		/// 2-byte process item gives 16.
		/// </summary>
		private Int32 _ProcessItemLength;
		/// <summary>
		/// Holds the cached process item value as decimal text. Empty means the next bit-enum
		/// parameter must fetch and convert the value again.
		/// </summary>
		public String _ProcessItemValue = String.Empty;
		private String _ProcessItemName = String.Empty;

		public ReadBitEnumCommand(IDataSource dataSource, ISA100CommandDefinition commandDefinition, ISA100CommandConfiguration commandConfiguration, ILogger logger)
			: base(dataSource, commandDefinition, commandConfiguration, logger)
		{
		}

		public override StatusCode Unpack(TransactionResponse response, out DpiList<Parameter> responseParameter, out String errorCode, out String errorInfo)
		{
			responseParameter = null;
			errorInfo = String.Empty;
			errorCode = String.Empty;
			// A null or non-ISA100 response is reported as BadAttributeIdInvalid before any data
			// is read.
			if (response == null || !(response is ISA100TransactionResponse))
			{
				_Log.Error(String.Format("ReadBitEnumCommand::Unpack:Failed to unpack the response data for command Object ID : {0} and Attrubute ID : {1}, input arguments are invalid.", _CommandDefinition.ObjectId, _CommandDefinition.AttributeId), LogType.FileOnly);

				return StatusCode.BadAttributeIdInvalid;
			}

			ISA100TransactionResponse isa100TransactionResponse = response as ISA100TransactionResponse;
			if (isa100TransactionResponse == null)
			{
				_Log.Error(String.Format("ReadBitEnumCommand::Unpack:Failed to unpack the response data for command  Object ID : {0} and Attrubute ID : {1}, Received response is not ISA100 Response.", _CommandDefinition.ObjectId, _CommandDefinition.AttributeId), LogType.FileOnly);
				return StatusCode.BadTypeMismatch;
			}

			if (isa100TransactionResponse != null)
			{
				// A non-zero transaction status returns Bad without unpacking. A null Status is
				// treated as success.
				if (isa100TransactionResponse.Status != null && isa100TransactionResponse.Status.StatusCode != 0)
				{
					return StatusCode.Bad;
				}
			}

			// Any failure while unpacking the data is reported as BadConfigurationError.
			if (!UnpackResponseData(isa100TransactionResponse.CommunicationData))
			{
				_Log.Error("ReadBitEnumCommand::Unpack:Unpack failed for the received response data.", LogType.FileOnly);
				return StatusCode.BadConfigurationError;
			}

			// The returned list is the command's own _Responses, with each parameter's value
			// filled by the passes below.
			responseParameter = _Responses;

			return StatusCode.Good;
		}

		protected virtual Boolean UnpackResponseData(Byte[] dataBuffer)
		{
			if (_Responses == null || dataBuffer == null)
			{
				_Log.Error("ReadBitEnumCommand :: UnpackData : Unable to unpack the data buffer. Response is Null.", LogType.FileOnly);
				return false;
			}
			foreach (Parameter parameter in _Responses)
			{
				// Pass one handles only parameters without a process item, so every process item
				// value is ready before pass two reads it.
				if (parameter != null && String.IsNullOrEmpty(parameter.ProcessItemName))
				{
					Byte[] respData = new Byte[parameter.Length];

					// Position + Length must fit in the buffer. For example, Position 4 and Length
					// 4 need at least 8 bytes. A short buffer fails the whole unpack, even though
					// earlier parameters were already unpacked.
					if (dataBuffer.Length < (parameter.Length + parameter.Position))
					{
						return false;
					}
					try
					{
						System.Array.Copy(dataBuffer, parameter.Position, respData, 0, parameter.Length);
						parameter.Unpack(respData);
					}
					catch (Exception ex)
					{
						_Log.Exception(String.Format("ReadBitEnumCommand::UnpackData:Exception thrown while unpacking the response data for the parameter {0}", parameter.Name), ex, LogType.FileOnly);
						return false;
					}
				}
			}
			// Clearing first means a value cached by a previous Unpack call is never reused.
			_ProcessItemValue = String.Empty;
			foreach (Parameter isa100Param in _Responses)
			{
				if (!String.IsNullOrEmpty(isa100Param.ProcessItemName))
				{
					// The process item is found by exact Name and must be an ISA100Parameter. If
					// it is not found, this bit-enum parameter is skipped without error.
					ISA100Parameter isa100ProcessItemParam = _Responses.Find(P => P.Name == isa100Param.ProcessItemName) as ISA100Parameter;
					if (isa100ProcessItemParam != null)
					{
						Int64 processItemValue = -1;
						// The process item value is cached in _ProcessItemValue and reused by the
						// next consecutive bit-enum parameters of the same process item. It is
						// cleared at the start of each unpack and when a plain parameter follows.
						if (String.IsNullOrEmpty(_ProcessItemValue) || _ProcessItemName != isa100Param.ProcessItemName)
						{
							if (isa100ProcessItemParam.DataType == "Bool")
							{
								// A Bool process item becomes 1 or 0. Other types must have
								// integer text, or the unpack fails.
								processItemValue = (Boolean)isa100ProcessItemParam.Value ? 1 : 0;
							}
							else if (!Int64.TryParse(isa100ProcessItemParam.Value.ToString(), out processItemValue))
							{
								_Log.Error("ReadBitEnumCommand :: UnpackData : Failed to typecast value to integer", LogType.FileOnly);
								return false;
							}
							_ProcessItemLength = isa100ProcessItemParam.DataType == "Byte" ? (isa100Param.Length * 8) : (isa100ProcessItemParam.Length * 8);
							_ProcessItemValue = processItemValue.ToString();
							_ProcessItemName = isa100Param.ProcessItemName;
						}
						if (!String.IsNullOrEmpty(_ProcessItemValue))
						{
							Int64 int64Value = 0;
							if (!Int64.TryParse(_ProcessItemValue, out int64Value))
							{
								_Log.Error("ReadBitEnumCommand:: UnpackData : Failed to parse the ProcessItem value", LogType.FileOnly);
								return false;
							}
							// BitConverter gives all eight bytes of the Int64 in machine byte
							// order, and the whole array goes to the bit-enum parameter's Unpack.
							// For example, 5 becomes {5,0,0,0,0,0,0,0} on a little-endian machine.
							byte[] respData = BitConverter.GetBytes(int64Value);
							isa100Param.Unpack(respData);
						}
					}
				}
				else
				{
					// A plain parameter breaks the run, so the next bit-enum parameter reloads its
					// process item value.
					_ProcessItemValue = String.Empty;
				}
			}
			return true;
		}
	}
}
