/*
 * Writes the variables a user changed into the device's offline database and completes the job
 * with true or false. Execute hands the result of SetDtmVariables to the job's async result. That
 * method first flattens the nested DtmVariables tree into _DtmVariableCollection, then rejects the
 * whole set through the error callback if any name is unknown to the device configuration.
 * Otherwise it turns each variant into a string by data type, builds a typed DataValue and writes
 * it offline, waiting for each write before the next.
 */
using System;
using System.Collections.Generic;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Represents the job to set the parameters
    /// </summary>
    public class JobSetParameters : Job
    {
        private ILogger _Logger;
        private IServerDevice _Device;
        private DtmVariables _DtmVariables;
        /// <summary>
        /// Called with a message only when a changed variable has no definition in the device
        /// configuration.
        /// </summary>
        private ErrorCallback _ErrorCallback;
        /// <summary>
        /// Flat list built from the nested DtmVariables tree; both the unknown-name check and the
        /// write loop read it.
        /// </summary>
        private List<DtmVariable> _DtmVariableCollection;


        /// <summary>
        /// Initiates JobSetParameters.
        /// </summary>
        /// <param name="jobManager">IJobManager</param>
        /// <param name="device">IServerDevice</param>
        /// <param name="dtmVariables">DTMVariables</param>
        /// <param name="errorCallback">delegate ErrorCallback</param>
        public JobSetParameters(IJobManager jobManager, IServerDevice device, DtmVariables dtmVariables, ErrorCallback errorCallback, ILogger logger)
            : base(jobManager)
        {
            _Device = device;
            _DtmVariables = dtmVariables;
            _ErrorCallback = errorCallback;
            // Starts empty; GetDtmVariableCollection appends to it, so it must run before the
            // check and the writes.
            _DtmVariableCollection = new List<DtmVariable>();
            _Logger = logger;
        }

        /// <summary>
        /// Executes the process.
        /// </summary>
        protected override void Execute()
        {
            (this._AsyncResult as AsyncOperation<Object>).Complete(SetDtmVariables());
        }

        /// <summary>
        /// Encode the values and calls the corresponded FDA API to export.
        /// </summary>
        private Boolean SetDtmVariables()
        {
            if (_DtmVariables == null)
            {
                this._Logger.Error("JobSetParameters::SetDtmVariables:Failed to load DtmVariables.DtmVariables object is NULL.", LogType.LogOnly);
                return false;
            }

            // Fills _DtmVariableCollection; the check below and the write loop both depend on it.
            GetDtmVariableCollection(_DtmVariables);

            // One unknown name stops the job before any write, so nothing is half written for that
            // reason.
            if (IsUnknownParametersAreChanged() == true)
            {
                this._ErrorCallback("Unknown Parameters are Changed");
                return false;
            }

            // Turns false when the offline database rejects a write; the other writes go on.
            Boolean result = true;
            foreach (DtmVariable item in _DtmVariableCollection)
            {
                // Null entries, and entries without a value or variant, are skipped and do not
                // change the result.
                if ((item == null) || (item.Value == null) || (item.Value.Variant == null))
                {
                    continue;
                }

                String Name = String.Empty;
                String Value = String.Empty;

                // Each case sets Name and reduces the variant to the string form that
                // DataValue.GetDataValue parses below.
                switch (item.Value.Variant.DataType)
                {
                    // Numeric, boolean, date and time types all carry their value as the text in
                    // NumberData.Number.
                    case FdtDataType.boolean:
                    case FdtDataType.date:
                    case FdtDataType.floatingPoint:
                    case FdtDataType.integer:
                    case FdtDataType.unsigned:
                    case FdtDataType.time:
                        {
                            Name = item.Name;
                            Value = item.Value.Variant.NumberData.Number;
                            break;
                        }
                    case FdtDataType.enumerator:
                    case FdtDataType.multibleEnumerator:
                        {
                            Name = item.Name;
                            // Only the first entry's index is written; with entries of index 2 and
                            // then 5, the value is "2". This holds for multiple enumerators too.
                            Value = item.Value.Variant.EnumeratorVariable.EnumeratorEntries.EnumeratorEntry[0].Index.ToString();
                            break;
                        }
                    case FdtDataType.fixedLengthBinaryString:
                    case FdtDataType.string8:
                    case FdtDataType.string16:
                    case FdtDataType.string32:
                    case FdtDataType.string8_Password:
                        {
                            Name = item.Name;
                            Value = item.Value.Variant.StringData.String;
                            break;
                        }
                    case FdtDataType.dateTime:
                        {
                            Name = item.Name;

                            String DateText = item.Value.Variant.StringData.String;
                            DateTime DateValue = DateTime.MinValue;
                            // The date is passed on with its time of day; a date that cannot be
                            // parsed fails the set.
                            if (DateTime.TryParse(DateText, out DateValue))
                            {
                                // The "s" format yields the sortable pattern yyyy-MM-ddTHH:mm:ss,
                                // with no fraction and no offset.
                                Value = DateValue.ToString("s");
                            }
                            else
                            {
                                // Returning here ends the loop, so variables later in the list are
                                // not written.
                                return false;
                            }
                            break;
                        }
                    case FdtDataType.timeData:
                    case FdtDataType.dateTimeData:
                        {
                            Name = item.Name;
                            // Uses the default ToString of the Time member, so its text follows
                            // that type's formatting.
                            Value = item.Value.Variant.TimeData.Time.ToString();
                            break;
                        }
                    case FdtDataType.fixedLengthByteString:
                    case FdtDataType.longByteString:
                    {
                        Name = item.Name;
                        // BinData is passed as it is, with no conversion.
                        Value = item.Value.Variant.BinaryVariable.BinData;
                        break;
                    }

                }

                // Each write is checked against the configuration again; a missing definition
                // returns false and skips the rest of the list.
                var variableInfo = this._Device.FDADeviceConfiguration.GetVariableDefinition(Name);
                if (variableInfo == null)
                {
                    return false;
                }
                // A value that does not fit the data type fails the set, as an unknown name does.
                DataValue dataValue;
                try
                {
                    // The configured data type is mapped to the DPI type, so the string is parsed
                    // by the device's type and not by the variant's.
                    dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(variableInfo.DataType), Value);
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    this._Logger.Error(string.Format("JobSetParameters::SetDtmVariables:Value {0} does not fit the data type of {1}", Value, Name), LogType.LogOnly);
                    return false;
                }


                // One write specifier per variable; the device gets one write request for each
                // item.
                var dpilist = new DpiList<WriteSpecifier> { new WriteSpecifier(Name, dataValue) };

                // Offline mode targets the stored database and not the live device. WaitOne blocks
                // until the callback has run, so writes happen one at a time and result is final
                // before the method returns.
                this._Device.Write(new OperationContext() { OperationMode = uDPI.Common.OperationMode.Offline }, dpilist, (writeResponse) =>
                {
                    // Any bad status in the response counts as a failed write for this variable.
                    var error = writeResponse.Find(W => W.IsStatusBad());

                    if (error != null)
                    {
                        this._Logger.Error(string.Format("JobSetParameters::SetDtmVariables:Exported Variable {0} failed to write OfflineDatabase", Name), LogType.LogOnly);
                        // Sets the captured result; the loop goes on with the next variable.
                        result = false;
                        return;
                    }

                    return;
                }, null, null).AsyncWaitHandle.WaitOne();
            }

            // True only if no item failed to map, parse or write.
            return result;
        }

        /// <summary>
        /// Collects the list of variables changed by the user.
        /// </summary>
        /// <param name="dtmVariables">user changed variables list.</param>
        private void GetDtmVariableCollection(DtmVariables dtmVariables)
        {
            if (dtmVariables == null)
            {

                this._Logger.Error("JobSetParameters::GetDtmVariableCollection:failed to load DtmVariables.", LogType.LogOnly);
                return;
            }

            // Direct variables of a list are added before those of its nested lists, depth first,
            // so writes follow that order.
            foreach (var item in dtmVariables.DtmVariable)
            {
                this._DtmVariableCollection.Add(item);
            }

            foreach (var item in dtmVariables.DtmVariableList)
            {
                // Recursion walks nested lists of any depth into the same flat collection.
                GetDtmVariableCollection(item);
            }
            return;
        }

        /// <summary>
        /// Check for unknown variables are changed by the user.
        /// </summary>
        /// <returns></returns>
        private Boolean IsUnknownParametersAreChanged()
        {
            foreach (DtmVariable dtmVariable in this._DtmVariableCollection)
            {
                // Null entries are ignored here as in the write loop.
                if (dtmVariable == null)
                    continue;

                // Uses the same lookup as the write loop, so a name that passes here also passes
                // there unless the configuration changes between the two.
                if (this._Device.FDADeviceConfiguration.GetVariableDefinition(dtmVariable.Name) == null)
                {
                    _Logger.Error(string.Format("JobSetParameters::IsUnknownParametersAreChanged:VariableDefinition is not found for {0}", dtmVariable.Name), LogType.LogOnly);
                    // Stops at the first unknown name; only that name is logged.
                    return true;
                }
            }
            return false;
        }

        protected override void Dispose(bool isDisposed)
        {
            // Fields are released only on an explicit dispose; the base class is called in both
            // cases.
            if (isDisposed == true)
            {
                if (this._DtmVariables != null)
                {
                    this._DtmVariables = null;
                }

                if (_ErrorCallback != null)
                {
                    _ErrorCallback = null;
                }
                if (_DtmVariableCollection != null)
                {
                    // Clearing before dropping the reference empties the list for any other holder
                    // of it.
                    _DtmVariableCollection.Clear();
                    _DtmVariableCollection = null;
                }
                if (_Logger != null)
                    _Logger = null;
            }
            // Called last so the base class cleans up after this job's own fields are released.
            base.Dispose(isDisposed);
        }
    }
}
