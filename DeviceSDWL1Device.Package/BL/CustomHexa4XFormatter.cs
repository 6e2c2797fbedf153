/*
 * Formats a value as upper-case hexadecimal, padded with zeros to at least four digits.
 * StringFormat can be set and read, but Format returns the same text whether it is empty or not.
 * The formatter asks for no extra device items, and UpdateValues does nothing with read results.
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
	public class CustomHexa4XFormatter : FormatterBase
	{
		private string _StringFormat = String.Empty;
		public CustomHexa4XFormatter(IDeviceBase device, FormatterDefinition definition, ILogger logger)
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
			// A null value yields an empty string, not an exception.
			if (value == null)
			{
				_Log.Error("CustomHexa4XFormatter::Format: Failed to format. value is Null", LogType.FileOnly);
				return formattedValue;
			}
			// The X4 specifier pads but never truncates: Int32 255 gives "00FF", 0x12345 gives
			// "12345", and Int32 -1 gives "FFFFFFFF". The value must be an integral type for X to
			// apply.
			formattedValue = String.Format("{0:X4}", value);
			if (String.IsNullOrEmpty(_StringFormat))
			{
				_Log.Debug("CustomHexa4XFormatter::Format: Failed to format. FormatString isEmpty, Returning a String without Formatting", LogType.FileOnly);
				return formattedValue;
			}
			return formattedValue;
		}
		public override void UpdateValues(DpiList<ReadResult> readResults)
		{

		}

		/// <summary>
		/// Returning null means this formatter adds no read items of its own.
		/// </summary>
		public override DpiList<ReadSpecifier> GetFormatterItems()
		{
			return null;
		}
	}
}
