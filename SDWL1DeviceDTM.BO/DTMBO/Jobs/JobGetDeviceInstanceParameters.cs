/*
 * Builds a DtmItemInfoList describing the device parameters listed in an item-id to variable-name
 * map, and completes the job with it. For each entry it looks up the variable definition in the
 * device configuration and fills in the name, data type, access, texts, unit, range or enumeration
 * details. Unit and limit references are turned into item ids by searching the map's values.
 * GetRangeDescByType turns a literal limit into number, string or time data by the definition's
 * type name, and GetValueDescription copies a configured enumeration. A missing device,
 * configuration or map still completes the job, with a list that has no items assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// This class represents job to retreive the device download parameters
    /// </summary>
    internal class JobGetDeviceInstanceParameters : Job
    {
        #region Members

        /// <summary>
        /// The Device instance
        /// </summary>
        private IServerDevice _Device;

        /// <summary>
        /// The instance of the logger
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// The dictionary of item id and variable name
        /// </summary>
        private Dictionary<string, string> _ExportItemMap;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for GetDeviceInstance job
        /// </summary>
        /// <param name="jobManager">The instance of job manager</param>
        /// <param name="exportItemMap">diction of ItemId and corresponding variable name</param>
        /// <param name="device">The instance of device</param>
        /// <param name="logger">The instance of logger</param>
        public JobGetDeviceInstanceParameters(IJobManager jobManager, Dictionary<string, string> exportItemMap, IServerDevice device, ILogger logger)
            : base(jobManager)
        {
            // The map's keys become item ids and its values are variable names looked up in the
            // device configuration, e.g. "1" to "temp"; references between items are resolved
            // against this same map.
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
        }

        /// <summary>
        /// Constructor for GetDeviceInstance job
        /// </summary>
        /// <param name="jobId">The job ID</param>
        /// <param name="jobManager">The instance of job manager</param>
        /// <param name="exportItemMap">diction of ItemId and corresponding variable name</param>
        /// <param name="device">The instance of device</param>
        /// <param name="logger">The instance of logger</param>
        public JobGetDeviceInstanceParameters(Guid jobId, IJobManager jobManager, Dictionary<string, string> exportItemMap, IServerDevice device, ILogger logger)
            : base(jobId, jobManager)
        {
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes this instance.
        /// </summary>
        protected override void Execute()
        {
            // Created before the checks so that each early exit still completes the job with a
            // list object; in those cases DtmItemInfo is left unassigned.
            var dataItemList = new DtmItemInfoList();

            if (_Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobGetDeviceInstanceParameters::Execute:Failed to get the device instance item list, Device or FDAConfiguration is null");
                (_AsyncResult as AsyncOperation<object>).Complete(dataItemList);
                return;
            }

            // A map with no entries gives nothing to describe, so the same unfilled list is
            // returned.
            if (_ExportItemMap == null || _ExportItemMap.Count == 0)
            {
                _Log.Error("JobGetDeviceInstanceParameters::Execute:Failed to get the device instance item list, DTM doesn't defined export Items");
                (_AsyncResult as AsyncOperation<object>).Complete(dataItemList);
                return;
            }

            // Only a build that passed both checks gets an item collection, which may still end up
            // empty when no variable resolves.
            dataItemList.DtmItemInfo = new List<DtmItemInfo>();

            //Iterate through ItemId (eg: "1","2",etc)
            foreach (var itemId in _ExportItemMap.Keys)
            {
                var item = new DtmItemInfo
                {
                    Id = itemId
                };

                //Get the variable name corresponding to the item Id
                string variableName = _ExportItemMap[itemId];

                // Entries whose variable has no definition are skipped without a log entry. This
                // check comes before the id 0 test, so the diagnostic item is added only when the
                // variable mapped to 0 is defined too.
                var configurationElement = _Device.FDADeviceConfiguration.GetVariableDefinition(variableName);
                if (configurationElement == null)
                {
                    // Skip the Can't populate variable
                    continue;
                }

                //if item Id is 0, it is the device diagnostic item - add it as special case
                if (itemId == "0")
                {
                    // Item id 0 is replaced by the fixed item from GetDeviceDiagnosticItem; the
                    // definition found for it is not used further.
                    dataItemList.DtmItemInfo.Add(GetDeviceDiagnosticItem());
                    continue;
                }

                item.SemanticInformations = new List<SemanticInformation>();
                var semanticInformation = new SemanticInformation
                {
                    SemanticId = configurationElement.Name, //Pass the variable name as semantic ID
                    ApplicationDomain = "DTMMaster"
                };

                item.SemanticInformations.Add(semanticInformation);
                item.Name = configurationElement.Name;//Pass the variable name as semantic ID

                //write access and Read access will be always true (As we cannot have Readonly parameter in dtmSettings by default)
                item.WriteAccess = BooleanType.YES;
                item.ReadAccess = BooleanType.YES;

                // The definition's type text is converted by GetFdtDataType; the same text drives
                // GetRangeDescByType for literal limits.
                item.DataType = configurationElement.DataType.GetFdtDataType();
                item.ItemType = ItemType.Item;
                // Descriptor and label are resource strings looked up by the keys held in the
                // definition's Description and Label.
                item.Descriptor = _Device.ResourceProvider.GetString(configurationElement.Description);
                item.Label = _Device.ResourceProvider.GetString(configurationElement.Label);

                // A non-empty Source marks the item as Data; items without a Source get no
                // ItemKind list.
                if (!string.IsNullOrEmpty(configurationElement.Source))
                {
                    item.ItemKind = new List<ItemKind>();
                    item.ItemKind.Add(new ItemKind
                    {
                        ItemKindAttr = ItemKindEnum.Data
                    });
                }

                if (!string.IsNullOrEmpty(configurationElement.Unit))
                {
                    item.UnitDescription = new UnitDescription();
                    item.UnitDescription.ItemReference = new ItemReference();
                    // The unit is resolved by finding the map entry whose variable name equals the
                    // definition's Unit: with {"1":"temp","2":"temp_unit"} and Unit temp_unit,
                    // Idref becomes "2". With no match, FirstOrDefault yields a default pair whose
                    // Key is null, and the empty ItemReference is kept without an Idref.
                    string unitItemId = _ExportItemMap.FirstOrDefault(E => E.Value.Equals(configurationElement.Unit)).Key; //Get the itemId of assosiated variable (Reffered in Unit node in parameter element)
                    if (!string.IsNullOrEmpty(unitItemId))
                    {
                        item.UnitDescription.ItemReference.Idref = unitItemId;
                    }
                }

                // Ranges take precedence over enumerations: a definition with a limit gets a range
                // description, and its Enum is not examined.
                if (!string.IsNullOrEmpty(configurationElement.LowerLimit) ||
                    !string.IsNullOrEmpty(configurationElement.UpperLimit))
                {
                    item.RangeDescriptions = new RangeDescriptions();
                    item.RangeDescriptions.RangeDescription = new List<RangeDescription>();
                    var rangeDescription = new RangeDescription();
                    if (!string.IsNullOrEmpty(configurationElement.LowerLimit))
                    {
                        rangeDescription.LowerRangeDescription = new RangeDescriptionType();
                        // A limit that names a mapped variable becomes a reference to that item's
                        // id; otherwise the limit text is taken as a literal value.
                        string lowerLimitItemId = _ExportItemMap.FirstOrDefault(E => E.Value.Equals(configurationElement.LowerLimit)).Key; //Get the itemId of assosiated variable (Reffered in LowerLimit node in parameter element)
                        if (!string.IsNullOrEmpty(lowerLimitItemId))
                        {
                            rangeDescription.LowerRangeDescription.ItemReference = new ItemReference { Idref = lowerLimitItemId };
                        }
                        else
                        {
                            // For a literal such as "-40" on an Int16 definition this yields
                            // NumberData with Number "-40"; for a type name the switch does not
                            // list, it yields null, leaving the lower bound empty.
                            rangeDescription.LowerRangeDescription = GetRangeDescByType(configurationElement.DataType, configurationElement.LowerLimit);
                        }
                    }
                    if (!string.IsNullOrEmpty(configurationElement.UpperLimit))
                    {
                        rangeDescription.UpperRangeDescription = new RangeDescriptionType();
                        string upperLimitItemId = _ExportItemMap.FirstOrDefault(E => E.Value.Equals(configurationElement.UpperLimit)).Key; //Get the itemId of assosiated variable (Reffered in UpperLimit node in parameter element)
                        if (!string.IsNullOrEmpty(upperLimitItemId))
                        {
                            rangeDescription.UpperRangeDescription.ItemReference = new ItemReference { Idref = upperLimitItemId };
                        }
                        else
                        {
                            // Upper limits follow the same rule as lower ones, and each side is
                            // resolved on its own, so one can be a reference and the other a
                            // literal.
                            rangeDescription.UpperRangeDescription = GetRangeDescByType(configurationElement.DataType, configurationElement.UpperLimit);
                        }
                    }
                    item.RangeDescriptions.RangeDescription.Add(rangeDescription);
                }
                else if (!string.IsNullOrEmpty(configurationElement.Enum))
                {
                    // An Enum name that does not resolve drops the whole item from the list,
                    // unlike a missing unit or limit reference, which only leaves a field empty.
                    var enumerationDefinition = _Device.FDADeviceConfiguration.GetEnumeration(configurationElement.Enum);
                    if (enumerationDefinition == null)
                    {
                        continue;
                    }
                    // GetValueDescription repeats the enumeration lookup and copies its entries.
                    item.ValueDescription = GetValueDescription(configurationElement);
                }
                // Items with neither limits nor Enum also reach here and are added with the basic
                // fields only.
                dataItemList.DtmItemInfo.Add(item);
            }
            (_AsyncResult as AsyncOperation<object>).Complete(dataItemList);
        }

        /// <summary>
        /// Maps a literal limit onto the RangeDescriptionType member that matches the definition's
        /// type name. Numeric names keep the text as a number string, String and Packed keep it as
        /// string data, and Date and Time parse it as a time; any other name returns null.
        /// </summary>
        private RangeDescriptionType GetRangeDescByType(string dataType, string value)
        {
            RangeDescriptionType rangeDescriptionType = null;
            // The switch matches the exact, case-sensitive type name, so "int16" falls to the
            // default case and yields null.
            switch (dataType)
            {
                case "Int8":// FdtDataType.Integer
                case "Int16":
                case "Int24":
                case "Int32":
                case "UInt16":
                case "UInt32":
                case "Float":
                case "Double":
                case "UInt64":
                    rangeDescriptionType = new RangeDescriptionType
                    {
                        NumberData = new NumberData
                        {
                            Number = value
                        }
                    };
                    break;
                case "String"://FdtDataType.StringType:
                case "Packed":
                    rangeDescriptionType = new RangeDescriptionType
                    {
                        StringData = new StringData
                        {
                            String = value
                        }
                    };
                    break;
                case "Date":// FdtDataType.TimeType:
                case "Time":
                    rangeDescriptionType = new RangeDescriptionType();
                    var timeValue = DateTime.MinValue;
                    // A text that DateTime.TryParse rejects gives a bound of DateTime.MinValue
                    // rather than null.
                    if (!DateTime.TryParse(value, out timeValue))
                    {
                        rangeDescriptionType.TimeData = new TimeData
                        {
                            Time = DateTime.MinValue
                        };
                    }
                    else
                    {
                        rangeDescriptionType.TimeData = new TimeData
                        {
                            Time = timeValue
                        };
                    }
                    break;
                default:
                    break;
            }
            return rangeDescriptionType;
        }

        /// <summary>
        /// Builds the possible-enumeration list from the children of the enumeration named by the
        /// definition's Enum, or returns null when no such enumeration exists.
        /// </summary>
        private ValueDescription GetValueDescription(VariableDefinition variableDefinition)
        {
            var enumerationDefinition = _Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum);

            if (enumerationDefinition == null)
            {
                return null;
            }

            var valueDescription = new ValueDescription();
            valueDescription.PossibleEnumerations = new PossibleEnumerations();
            valueDescription.PossibleEnumerations.EnumeratorEntries = new EnumeratorEntries();
            valueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            foreach (var enumItemDefinition in enumerationDefinition.Children)
            {
                // Each child is cast to EnumItemDefinition. The entry keeps its Name and takes as
                // Index the unsigned integer parsed from its Value text, so a Value of "3" gives
                // Index 3.
                var enumItemDef = (EnumItemDefinition)enumItemDefinition;
                if (enumItemDef != null)
                {
                    var enumeratorEntry = new EnumeratorEntry
                    {
                        Name = enumItemDef.Name,
                        Index = uint.Parse(enumItemDef.Value)
                    };
                    valueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(enumeratorEntry);
                }
            }

            return valueDescription;
        }

        /// <summary>
        /// Builds the fixed entry for item id 0. It does not depend on the device configuration,
        /// and its seven enumerator entries are fixed name and index pairs.
        /// </summary>
        private DtmItemInfo GetDeviceDiagnosticItem()
        {
            var item = new DtmItemInfo
            {
                Id = "0",
                Name = "DeviceState", //Devicediagnostic item name will be always same
                DataType = FdtDataType.UnsignedInt, //DataType always FdtDataType.UnsignedInt
                ItemType = ItemType.Item, //ItemType alwyas will be ItemType.Item
                Label = "PACTware device status",	//Label always be the same
                SemanticInformations = new List<SemanticInformation>()
            };

            // This semantic information uses a different application domain from the one given to
            // the ordinary items built in Execute.
            var semanticInformation = new SemanticInformation
            {
                SemanticId = "DeviceState",
                ApplicationDomain = "PACTware"
            };
            item.SemanticInformations.Add(semanticInformation);

            item.ItemKind = new List<ItemKind>();
            item.ItemKind.Add(new ItemKind
            {
                ItemKindAttr = ItemKindEnum.Data
            });

            item.ValueDescription = new ValueDescription();
            item.ValueDescription.PossibleEnumerations = new PossibleEnumerations();
            item.ValueDescription.PossibleEnumerations.EnumeratorEntries = new EnumeratorEntries();
            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "DIAGNOSIS_ACTIVE",
                Index = 0
            });

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "MAINTENANCE_REQUIRED",
                Index = 1
            });

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "FAILURE",
                Index = 3
            });

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "OUT_OF_SPECIFICATION",
                Index = 4
            });

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "CHECK_FUNCTION",
                Index = 7
            });

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "DIAGNOSIS_PASSIVE",
                Index = 254
            });

            item.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry
            {
                Name = "NOT_SUPPORTED",
                Index = 255
            });
            return item;
        }

        #endregion
    }
}
