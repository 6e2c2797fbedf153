/*
 * Writes values from the FDT client to the device and answers one item per given item that isn't
 * null. Execute checks the device configuration, the items and the export map, then goes through
 * the items in order. For each one it finds the device variable through the export map and turns
 * the variant into text with GetValue. That text becomes a data value of the variable's type, is
 * written online, and the write is waited on. An item that is missing, has no value or fails to
 * write gets a Bad answer with a message. A written item gets a Good answer that echoes the
 * client's variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.Common;
using uDTM.Common;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Represents the job for writing parameters
    /// </summary>
    internal class JobWriteDeviceInstanceParameters : Job
    {
        #region Members

        private IServerDevice _Device;
        private ILogger _Log;
        private DtmItemList _DtmItems;
        /// <summary>
        /// Maps the client's item ids to the parameter names the device configuration knows; an id
        /// that is not a key here cannot be written.
        /// </summary>
        private Dictionary<String, String> _ExportItemMap;

        #endregion

        #region Constructor

        /// <summary>
        /// JobWriteDeviceInstanceParameters constructor
        /// </summary>
        /// <param name="jobManager">IJobManager</param>
        /// <param name="exportItemMap">Dictionary of exported item ids and names</param>
        /// <param name="device">IServerDevice</param>
        /// <param name="logger">ILogger</param>
        /// <param name="dtmItems">Items and values given by the FDT client</param>
        public JobWriteDeviceInstanceParameters(IJobManager jobManager, Dictionary<String, String> exportItemMap, IServerDevice device, ILogger logger, DtmItemList dtmItems)
            : base(jobManager)
        {
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
            _DtmItems = dtmItems;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the job: writes each given item to the device and answers one item per given
        /// item, with the written value or the reason of the failure.
        /// </summary>
        protected override void Execute()
        {
            // The answer list starts empty and only grows. When a check below fails, the job still
            // completes with this empty list, not null, so the caller gets a list with no entries.
            DtmItemList item = new DtmItemList { DtmItem = new List<DtmItem>() };

            if (this._Device == null || this._Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobWriteDeviceInstanceParameters::Execute:Failed to write the device instance parameters, Device or FDADeviceConfiguration is null", LogType.LogOnly);
                (this._AsyncResult as AsyncOperation<Object>).Complete(item);
                return;
            }

            if (this._DtmItems == null || this._DtmItems.DtmItem == null || this._ExportItemMap == null)
            {
                _Log.Error("JobWriteDeviceInstanceParameters::Execute:Failed to write the device instance parameters, no items or export item map", LogType.LogOnly);
                (this._AsyncResult as AsyncOperation<Object>).Complete(item);
                return;
            }

            // Items are written one at a time, each device write waited on before the next starts.
            foreach (var dtmItem in this._DtmItems.DtmItem)
            {
                // A null entry is skipped without an answer, so the answer can hold fewer items
                // than were given.
                if (dtmItem == null)
                {
                    continue;
                }

                String Id = dtmItem.Id;
                // Formatting to whole seconds and parsing back drops the fractional seconds, so
                // 13:46:38.512 becomes 13:46:38. Every answer for this item carries the same
                // stamp.
                DateTime TimeStamp = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));   //Format : 2016-05-24T13:46:38

                String Name = null;
                VariableDefinition variableInfo = null;
                // Two lookups lead to "Item not found": an id missing from the export map, and a
                // name the device configuration has no variable definition for.
                if (this._ExportItemMap.TryGetValue(Id, out Name))
                {
                    variableInfo = this._Device.FDADeviceConfiguration.GetVariableDefinition(Name);
                }

                if (variableInfo == null)
                {
                    item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                            new TimeData { Time = TimeStamp },
                            QualityBitsEnum.Bad_DataNotAvailable,
                            LimitBitsEnum.NotLimited,
                            String.Format("Item not found"),
                            ItemErrorDescriptionEnum.ItemDoesntExist,
                            null));
                    continue;
                }

                String Value = GetValue(dtmItem.Variant);
                // GetValue gives null for an empty variant, an unlisted data type or an unparsable
                // dateTime. All of these are answered as "Item has no value".
                if (Value == null)
                {
                    item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                            new TimeData { Time = TimeStamp },
                            QualityBitsEnum.Bad,
                            LimitBitsEnum.NotLimited,
                            String.Format("Item has no value"),
                            ItemErrorDescriptionEnum.ItemDoesntExist,
                            null));
                    continue;
                }

                // The value text is converted to the type of the device variable, taken from its
                // definition, not to the data type the variant claims.
                var dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(variableInfo.DataType), Value);
                var dpilist = new DpiList<WriteSpecifier> { new WriteSpecifier(variableInfo.Name, dataValue) };
                // The Good answer echoes the variant the client sent; the value is not read back
                // from the device.
                Variant writtenVariant = dtmItem.Variant;

                // The value goes online to the device.
                this._Device.Write(new uDPI.Common.OperationContext() { OperationMode = uDPI.Common.OperationMode.Online }, dpilist, (writeResponse) =>
                {
                    // Only the first entry with a bad status is looked at. A null response also
                    // counts as a failure, and then there is no status code to report.
                    var error = (writeResponse == null) ? null : writeResponse.Find(W => W.IsStatusBad());
                    if ((writeResponse == null) || (error != null))
                    {
                        // The device's status code and error text are used only when the bad entry
                        // has diagnostic info; otherwise the message just names the variable.
                        String Message = (error != null && error.DiagnosticInfo != null)
                            ? String.Format("Device return statusCode {0}, Message {1}", error.StatusCode, error.DiagnosticInfo.ErrorText.Text)
                            : String.Format("Device write of {0} failed", variableInfo.Name);
                        _Log.Error(string.Format("JobWriteDeviceInstanceParameters::Execute:{0}", Message), LogType.LogOnly);
                        item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                                new TimeData { Time = TimeStamp },
                                QualityBitsEnum.Bad,
                                LimitBitsEnum.NotLimited,
                                Message,
                                ItemErrorDescriptionEnum.ItemDoesntExist,
                                null));
                        return;
                    }

                    item.DtmItem.Add(DtmItem.GetDtmItem(Id,
                            new TimeData { Time = TimeStamp },
                            QualityBitsEnum.Good | QualityBitsEnum.NonSpecific | QualityBitsEnum.NonSpecific_NonSpecific,
                            LimitBitsEnum.NotLimited,
                            String.Empty,
                            ItemErrorDescriptionEnum.ValidValue,
                            writtenVariant));
                }, null, null).AsyncWaitHandle.WaitOne();
            }

            (this._AsyncResult as AsyncOperation<Object>).Complete(item);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the value text of a variant, decoded as JobSetParameters does; null when the variant
        /// holds no value or a data type not listed here.
        /// </summary>
        /// <param name="variant">Variant</param>
        /// <returns>value text</returns>
        private String GetValue(Variant variant)
        {
            // Builds the text that DataValue.GetDataValue parses for the device variable.
            if (variant == null)
            {
                return null;
            }

            switch (variant.DataType)
            {
                // These types all carry their value as number text, so it is passed on unchanged.
                case FdtDataType.boolean:
                case FdtDataType.date:
                case FdtDataType.floatingPoint:
                case FdtDataType.integer:
                case FdtDataType.unsigned:
                case FdtDataType.time:
                    return variant.NumberData.Number;
                case FdtDataType.enumerator:
                case FdtDataType.multibleEnumerator:
                    // Only the first entry's index is used, so a multiple enumerator passes on
                    // just one of its selected entries.
                    return variant.EnumeratorVariable.EnumeratorEntries.EnumeratorEntry[0].Index.ToString();
                case FdtDataType.fixedLengthBinaryString:
                case FdtDataType.string8:
                case FdtDataType.string16:
                case FdtDataType.string32:
                case FdtDataType.string8_Password:
                    return variant.StringData.String;
                case FdtDataType.dateTime:
                    {
                        DateTime DateValue = DateTime.MinValue;
                        // The text is normalised to the sortable "s" form, for example
                        // "2016-05-24T13:46:38"; text that does not parse gives null.
                        if (DateTime.TryParse(variant.StringData.String, out DateValue))
                        {
                            return DateValue.ToString("s");
                        }
                        return null;
                    }
                case FdtDataType.timeData:
                case FdtDataType.dateTimeData:
                    // The time is turned into text with the default DateTime format of the current
                    // culture, unlike the dateTime case above.
                    return variant.TimeData.Time.ToString();
                case FdtDataType.fixedLengthByteString:
                case FdtDataType.longByteString:
                    return variant.BinaryVariable.BinData;
            }
            // Any data type not listed in the switch ends here, and its item is answered as having
            // no value.
            return null;
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            // Only references are dropped; releasing the job itself is left to base.Dispose.
            if (isDisposable)
            {
                _Device = null;
                _Log = null;
                _DtmItems = null;
                _ExportItemMap = null;
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
