using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Common;
using uDTM.Common;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Represents the job for reading parameters
    /// </summary>
    internal class JobReadDeviceInstanceParameters : Job
    {
        #region Class DeviceStatusType
        /// <summary>
        /// ISA section no:7.3.2 defines the kind of device status
        /// </summary>
        public class DeviceStatusType {

            /// <summary>
            /// Failed value of status
            /// </summary>
            public const String Failed = "Failed";
            /// <summary>
            /// Maintenance value of status
            /// </summary>
            public const String Maintenance = "Maintenance";
            /// <summary>
            /// Advisory value of status
            /// </summary>
            public const String Advisory = "Advisory";
            /// <summary>
            /// Out of Specification value of status
            /// </summary>
            public const String OutOfSpecification = "OutOfSpecification";
            /// <summary>
            /// FunctionCheck value of status
            /// </summary>
            public const String FunctionCheck = "FunctionCheck";
            /// <summary>
            /// Good value of status
            /// </summary>
            public const String Good = "Good";

        }
        #endregion Class DeviceStatusType


        private IServerDevice _Device;
        private ILogger _Log;
        private DtmItemSelectionList _DtmSelectionItemIDs;
        private Dictionary<String, String> _ExportItemMap;

        /// <summary>
        /// JobReadDeviceInstanceParameters constructor 
        /// </summary>
        /// <param name="jobManager">IJobManager</param>
        /// <param name="exportItemMap">Dictionary of exported item ids and names</param>
        /// <param name="device">IServerDevice</param>
        /// <param name="logger">ILogger</param>
        /// <param name="dtmSelectionItemIDs">Variables selected by the FDT client</param>
        public JobReadDeviceInstanceParameters(IJobManager jobManager, Dictionary<String, String> exportItemMap, IServerDevice device, ILogger logger, DtmItemSelectionList dtmSelectionItemIDs)
            :base(jobManager)
        {
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
            _DtmSelectionItemIDs = dtmSelectionItemIDs;
        }

        /// <summary>
        /// JobReadDeviceInstanceParameters constructor 
        /// </summary>
        /// <param name="jobId">Guid</param>
        /// <param name="jobManager">IJobManager</param>
        public JobReadDeviceInstanceParameters(Guid jobId, IJobManager jobManager)
            : base(jobId, jobManager)
        { 

        }

        /// <summary>
        /// Executes the job reads the device parameters
        /// </summary>
        protected override void Execute()
        {
            // Results from every selection are gathered into this one list; the job completes with
            // it once every selection has been read.
            DtmItemList item = new DtmItemList { DtmItem = new List<DtmItem>() };

            // Without a device or its configuration the job completes with the empty item list.
            if (this._Device == null)
            {
                _Log.Error("JobReadDeviceInstanceParameters:Execute:Failed to get the device instance parameters,_Device is null", LogType.LogOnly);
                (this._AsyncResult as AsyncOperation<Object>).Complete(item);
                return;
            }
                        
            if (this._Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobReadDeviceInstanceParameters:Execute:Failed to get the device instance parameters,FDADeviceConfiguration is null", LogType.LogOnly);
                (this._AsyncResult as AsyncOperation<Object>).Complete(item);
                return;
            }

            // Selections are read one at a time, because each device read below is waited on
            // before the next selection starts.
            foreach (var DtmItemSelection in _DtmSelectionItemIDs.DtmItemSelections)
            {
                if (DtmItemSelection != null)
                {
                    String Id = DtmItemSelection.Id;	// Get's device instances DTM variable Id
                    // The current time is turned into text and parsed back, which drops fractions
                    // of a second, so 13:46:38.512 becomes 13:46:38.
                    DateTime TimeStamp = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));   //Format : 2016-05-24T13:46:38
                    // When the export map is null, no item is added for this selection.
                    if (this._ExportItemMap != null)
                    {
                        // An id that is not in the export map has no name, so it gets the "Item not
                        // found" item below.
                        String Name = this._ExportItemMap.ContainsKey(Id) ? this._ExportItemMap[Id] : null;	// Get's device instances DTM variable Name;
                        if ((this._Device != null) || (this._Device.FDADeviceConfiguration != null))
                        {
                            VariableDefinition variableInfo = this._Device.FDADeviceConfiguration.GetVariableDefinition(Name);
                            // A name the offline configuration does not know still adds an item,
                            // without any device read.
                            if (variableInfo == null)
                            {
                                item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                                        new TimeData { Time = TimeStamp },
                                        QualityBitsEnum.Bad_DataNotAvailable,
                                        LimitBitsEnum.NotLimited,
                                        String.Format("Item not found"),
                                        ItemErrorDescriptionEnum.ItemDoesntExist,
                                        null));
                            }
                            else
                            {
                                // Only the one variable for this selection is read, online from
                                // the device.
                                var dpilist = new DpiList<uDPI.DataTypes.ReadSpecifier> { new uDPI.DataTypes.ReadSpecifier(variableInfo.Name) };

                                this._Device.Read(new uDPI.Common.OperationContext() { OperationMode = uDPI.Common.OperationMode.Online }, dpilist, (readresults) =>
                                    {
                                        // A bad status is reported as an item only when diagnostic
                                        // info is present; a bad status without it goes on to the
                                        // lookup by name.
                                        var error = readresults.Find(R => R.IsStatusBad());
                                        if ((error != null)&&(error.DiagnosticInfo != null))
                                        {
                                            String Message = String.Format("Device return statusCode {0}, Message {1}", error.StatusCode, error.DiagnosticInfo.ErrorText.Text);
                                            item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                                                    new TimeData { Time = TimeStamp },
                                                    QualityBitsEnum.Bad,
                                                    LimitBitsEnum.NotLimited,
                                                    Message,
                                                    ItemErrorDescriptionEnum.ItemDoesntExist,
                                                    null));
                                            return;
                                        }


                                        // The result is matched by variable name rather than by
                                        // position in the list.
                                        var valueRead = readresults.Find(R => R.Name.Equals(variableInfo.Name));

                                        if (valueRead != null)
                                        {
                                            var Value = valueRead.GetValue();
                                            // A null value adds no item and returns early; the job
                                            // then completes after the last selection without it.
                                            if (Value == null)
                                            {
                                                return;
                                            }

                                            FdtDataType variableDataType = variableInfo.DataType.GetFdtDataType();
                                            // Enumerated values are replaced by an enumerator
                                            // object that lists every entry of the enumeration and
                                            // marks the one that matches.
                                            if (variableDataType == FdtDataType.enumerator || variableDataType == FdtDataType.multibleEnumerator)
                                            {
                                                Value = this.GetEnumeratorVariable(variableInfo.Name, Value);
                                            }

                                            Variant Variant = Variant.GetVariant(variableDataType, Value);

                                            // Selection id "0" is the device status; its text from
                                            // the device is mapped to a numeric code instead of
                                            // the generic variant.
                                            if (Id == "0") // Device Status
                                            {
                                                Variant = GetDiagnosticVariant(Value.ToString());

                                                item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                                                new TimeData { Time = TimeStamp },
                                                QualityBitsEnum.Good | QualityBitsEnum.NonSpecific | QualityBitsEnum.NonSpecific_NonSpecific,
                                                LimitBitsEnum.NotLimited,
                                                String.Empty,
                                                ItemErrorDescriptionEnum.ValidValue,
                                                Variant));
                                            }
                                            else
                                            {
                                                item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                                                new TimeData { Time = TimeStamp },
                                                QualityBitsEnum.Good | QualityBitsEnum.NonSpecific | QualityBitsEnum.NonSpecific_NonSpecific,
                                                LimitBitsEnum.NotLimited,
                                                String.Empty,
                                                ItemErrorDescriptionEnum.ValidValue,
                                                Variant));
                                            }
                                        }
                                        else
                                        {
                                            return;
                                        }

                                        // Completion is tested inside each read callback, so the
                                        // job completes on the callback that adds the last missing
                                        // item; otherwise it completes after the last selection.
                                        if (item.DtmItem.Count == this._DtmSelectionItemIDs.DtmItemSelections.Count)
                                        {
                                            (this._AsyncResult as AsyncOperation<Object>).Complete(item);
                                        }


                                        // The callback waits on AsyncWaitHandle, so each read
                                        // finishes before the loop moves to the next selection.
                                        return;
                                    }, null, null).AsyncWaitHandle.WaitOne();
                                
                                
                            }
                        }
                    }
                }
            }
            (this._AsyncResult as AsyncOperation<Object>).Complete(item);
            return;

        }
        /// <summary>
        /// Gets the diagnostic variant
        /// </summary>
        /// <param name="result">String</param>
        /// <returns>Variant</returns>
        public static Variant GetDiagnosticVariant(String result)
        {
            Variant variant = new Variant();
            // The match is exact and case-sensitive; text that matches no case is passed through
            // as the number unchanged.
            switch(result)
            {
                case DeviceStatusType.Failed:
                    result = "3";
                    break;
                case DeviceStatusType.Maintenance:
                    result = "1";
                    break;
                case DeviceStatusType.Advisory:
                    result = "255";
                    break;
                case DeviceStatusType.OutOfSpecification:
                    result = "4";
                    break;
                case DeviceStatusType.FunctionCheck:
                    result = "7";
                    break;
                case DeviceStatusType.Good:
                // An empty status string is treated the same as Good and maps to "0".
                case "":
                    result = "0";
                    break;
            }
            variant.NumberData = new NumberData { Number = result };							
            return variant;
            
        }

       
        /// <summary>
        /// Gets the Enumeration Variable.
        /// </summary>
        /// <param name="name">String</param>
        /// <param name="value">Object</param>
        /// <returns>EnumeratorVariable</returns>
        private Object GetEnumeratorVariable(String name, Object value)
        {
            EnumeratorVariable enumerator = new EnumeratorVariable();

            if (string.IsNullOrEmpty(name))
            {
                this._Log.Error("JobReadDeviceInstanceParameters::GetEnumeratorVariable:Failed to create the EnumeratorVariable, argument name is empty", LogType.LogOnly);
                return enumerator;
            }

            if ((this._Device == null) || (this._Device.FDADeviceConfiguration == null))
            {
                this._Log.Error("JobReadDeviceInstanceParameters::GetEnumeratorVariable:Failed to create the EnumeratorVariable, FDA Configuration is null", LogType.LogOnly);
                return enumerator;
            }

            // The `as` cast gives null for a variable that is not an enum definition, so that case
            // takes the same error path as a missing one.
            EnumVariableDefinition variableInfo = this._Device.FDADeviceConfiguration.GetVariableDefinition(name) as EnumVariableDefinition;

            if ((variableInfo == null) || (variableInfo.Enum == null))
            {
                this._Log.Error("JobReadDeviceInstanceParameters::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get variable definition (or) Enumeration for the variable " + name, LogType.LogOnly);
                return enumerator;
            }

            EnumerationDefinition enumeration = this._Device.FDADeviceConfiguration.GetEnumeration(variableInfo.Enum);

            if (enumeration == null)
            {
                this._Log.Error("JobReadDeviceInstanceParameters::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get Enumeration Definition for the variable " + name, LogType.LogOnly);
                return enumerator;
            }

            enumerator.Variable = new FdtVariable();
            enumerator.EnumeratorEntries = new EnumeratorEntries();
            enumerator.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            foreach (var child in enumeration.Children)
            {

                // Each child is cast with `as`; a child that is not an EnumItemDefinition comes
                // out null, and item.Value then throws.
                EnumItemDefinition item = child as EnumItemDefinition;

                // Every entry takes the item's name; the index comes from the item's value
                // converted to UInt32.
                EnumeratorEntry entry = new EnumeratorEntry { Name = item.Name, Index = Convert.ToUInt32(item.Value) };

                // The device value is compared as a string with the item value, so "2" matches
                // only an item whose value is exactly "2".
                if (item.Value.Equals(value.ToString()))
                {
                    // When no item matches, Variable stays a new FdtVariable with no entry
                    // selected.
                    enumerator.Variable.EnumeratorEntry = entry;
                }

                enumerator.EnumeratorEntries.EnumeratorEntry.Add(entry);
            }
            return enumerator;
        }
    }
}
