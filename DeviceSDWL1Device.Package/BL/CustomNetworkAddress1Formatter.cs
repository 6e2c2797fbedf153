/*
 * Formats a value as upper-case hexadecimal, padded with zeros to at least eight digits.
 * StringFormat can be set and read, but the returned text is the same whether it is empty or not.
 * The formatter requests no device items, and UpdateValues ignores read results.
 */
using System;

using uDPI.DataAccess;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Core;
using uDPI.Common;
using uDPI.Formatters;
using uDPI.Log;

namespace DeviceSDWL1Device.BL
{
	public class CustomNetworkAddress1Formatter : FormatterBase
	{
		private string _StringFormat = String.Empty;
		public CustomNetworkAddress1Formatter(IDeviceBase device, FormatterDefinition definition, ILogger logger)
			: base(device, definition, logger)
		{
		}

		public string StringFormat
		{
			get
			{
				return _StringFormat;
			}
			set
			{
				_StringFormat = value;
			}
		}

		public override string Format(object value, string formatString)
		{
			string formattedValue = String.Empty;
			if (value == null)
			{
				_Log.Error("CustomNetworkAddress1Formatter::Format: Failed to format. value is Null", LogType.FileOnly);
				return formattedValue;
			}
			// X8 pads to eight digits and keeps longer values whole. Int32 255 gives "000000FF",
			// Int32 -1 gives "FFFFFFFF", and Int64 -1 gives sixteen F digits.
			formattedValue = String.Format("{0:X8}", value);
			if (String.IsNullOrEmpty(_StringFormat))
			{
				_Log.Debug("CustomNetworkAddress1Formatter::Format: Failed to format. FormatString isEmpty, Returning a String without Formatting", LogType.FileOnly);
				return formattedValue;
			}
			return formattedValue;
		}
		public override void UpdateValues(DpiList<ReadResult> readResults)
		{

		}

		public override DpiList<ReadSpecifier> GetFormatterItems()
		{
			return null;
		}
	}
}
