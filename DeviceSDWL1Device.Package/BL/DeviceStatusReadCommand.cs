/*
 * Produces a device fault status without decoding the transaction response bytes. It loads the
 * "DeviceFaultStatus" expression definition from the command configuration and walks its state
 * definitions in ascending Priority. For each state it reads that state's child items
 * synchronously through the ISA100 data source. The first state whose condition holds writes its
 * Value into one Int32 parameter, which is returned as the only response parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
	public class DeviceStatusReadCommand : ISA100Command
	{
		public DeviceStatusReadCommand(IDataSource dataSource, ISA100CommandDefinition tag, ISA100CommandConfiguration config, ILogger logger)
			: base(dataSource, tag, config, logger)
		{
		}

		public override StatusCode Unpack(TransactionResponse response, out DpiList<Parameter> responseParameter, out String errorCode, out String errorInfo)
		{
			responseParameter = null;
			errorInfo = String.Empty;
			errorCode = String.Empty;

			// A missing expression section or definition makes the whole unpack Bad, and
			// responseParameter stays null.
			Section expressionSection = _CommandConfiguration.GetSection("expressionSection");
			if (expressionSection == null)
			{
				_Log.Error("DeviceStatusReadCommand::Unpack:ExpressionSection is not defined in ISA100 Configuration xml", LogType.FileOnly);
				return StatusCode.Bad;
			}
			ExprCommandDefinition expressionCommandDefinition = expressionSection.GetElement("DeviceFaultStatus") as ExprCommandDefinition;
			if (expressionCommandDefinition == null)
			{
				_Log.Error(String.Format("DeviceStatusReadCommand::Unpack:Unable to get expressionCommandDefinition for the item {0}", "DeviceFaultStatus"), LogType.FileOnly);
				return StatusCode.Bad;
			}
			DpiList<ReadSpecifier> readItemList = new DpiList<ReadSpecifier>();
			// Cast is lazy: a child that is not a StateDefinition throws InvalidCastException when
			// the loop below enumerates it.
			IEnumerable<StateDefinition> stateDefinitions = expressionCommandDefinition.GetChildren().Cast<StateDefinition>();

			if (stateDefinitions == null)
			{
				return StatusCode.Bad;
			}

			DpiList<Parameter> responses = new DpiList<Parameter>();
			// One 4-byte Int32 parameter is created up front and receives the Value of whichever
			// state wins.
			ISA100Parameter isa100Param = new ISA100Parameter("DeviceFaultStatus", "Int32", 4, _Log);

			// Order decides the result. If FailedState has Priority 1 and GoodState Priority 5, a
			// device with a set failure item reports the failed value before GoodState is reached.
			foreach (StateDefinition StateDef in stateDefinitions.OrderBy(p => p.Priority))
			{
				// The list is reused, so it is cleared to make each read hold only the current
				// state's items.
				readItemList.Clear();

				foreach (IConfigurationElement configurationElement in StateDef.GetChildren())
				{
					// Every child of a state must be an ItemDefinition; the direct cast throws
					// otherwise.
					ItemDefinition itemDefinition = (ItemDefinition)configurationElement;
					readItemList.Add(new ReadSpecifier(itemDefinition.Name));
				}

				// The data source must be an ISA100DataSource for this read. A null result list
				// ends the unpack as Bad.
				DpiList<ReadResult> readResults = (_DataSource as ISA100DataSource).Read(readItemList);
				if (readResults == null)
				{
					return StatusCode.Bad;
				}
				foreach (ReadResult readResult in readResults)
				{
					// Results with no value are skipped and never trigger a state.
					if (readResult != null && readResult.Value != null && readResult.Value.Value != null)
					{
						// For each named fault state, the first item whose value converts to true
						// wins. False items move on to the next item, and if all are false the
						// next state is tried. Convert.ToBoolean treats non-zero numbers and
						// "True" as true; other text throws.
						if (StateDef.Name == "FailedState")
						{
							if (Convert.ToBoolean(readResult.Value.Value) == false)
							{
								continue;
							}
							isa100Param.Value = StateDef.Value;
							responses.Add(isa100Param);
							responseParameter = responses;

							return StatusCode.Good;
						}
						else if (StateDef.Name == "OutofSpecificationState")
						{
							if (Convert.ToBoolean(readResult.Value.Value) == false)
							{
								continue;
							}
							isa100Param.Value = StateDef.Value;
							responses.Add(isa100Param);
							responseParameter = responses;

							return StatusCode.Good;
						}
						else if (StateDef.Name == "MaintananceRequiredState")
						{
							if (Convert.ToBoolean(readResult.Value.Value) == false)
							{
								continue;
							}
							isa100Param.Value = StateDef.Value;
							responses.Add(isa100Param);
							responseParameter = responses;

							return StatusCode.Good;
						}
						else if (StateDef.Name == "FunctionCheckState")
						{
							if (Convert.ToBoolean(readResult.Value.Value))
							{
								isa100Param.Value = StateDef.Value;
								responses.Add(isa100Param);
								responseParameter = responses;

								return StatusCode.Good;
							}
						}
					}
				}
				// GoodState is checked after its items are read, and it wins whatever those values
				// are. Any state with a higher Priority number than GoodState is never reached.
				if (StateDef.Name == "GoodState")
				{
					isa100Param.Value = StateDef.Value;
					responses.Add(isa100Param);
					responseParameter = responses;

					return StatusCode.Good;
				}
			}
			// If no state matches, the result is still Good, but responseParameter is left null.
			return StatusCode.Good;
		}
	}
}
