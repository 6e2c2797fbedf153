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
    /// Represents the job to get the parameters: the values of the exported variables are taken
    /// from the data set, the mirror of JobSetParameters.
    /// </summary>
    public class JobGetParameters : Job
    {
        #region Members

        private ILogger _Logger;
        private IServerDevice _Device;
        private String _ApplicationDomain;
        private Dictionary<String, String> _ExportItemMap;

        #endregion

        #region Constructor

        /// <summary>
        /// Initiates JobGetParameters.
        /// </summary>
        /// <param name="jobManager">IJobManager</param>
        /// <param name="applicationDomain">Application domain of the semantic information</param>
        /// <param name="exportItemMap">Dictionary of exported item ids and names</param>
        /// <param name="device">IServerDevice</param>
        /// <param name="logger">ILogger</param>
        public JobGetParameters(IJobManager jobManager, String applicationDomain, Dictionary<String, String> exportItemMap, IServerDevice device, ILogger logger)
            : base(jobManager)
        {
            _ApplicationDomain = applicationDomain;
            _ExportItemMap = exportItemMap;
            _Device = device;
            _Logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the process.
        /// </summary>
        protected override void Execute()
        {
            (this._AsyncResult as AsyncOperation<Object>).Complete(GetDtmVariables());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the exported variables from the data set and encodes them as DtmVariables.
        /// </summary>
        private DtmVariables GetDtmVariables()
        {
            // Both lists are always set, so the caller can iterate them even when nothing is
            // exported.
            DtmVariables dtmVariables = new DtmVariables { DtmVariable = new List<DtmVariable>(), DtmVariableList = new List<DtmVariables>() };

            if (this._Device == null || this._Device.FDADeviceConfiguration == null)
            {
                this._Logger.Error("JobGetParameters::GetDtmVariables:Failed to get the parameters, Device or FDADeviceConfiguration is null", LogType.LogOnly);
                return dtmVariables;
            }

            if (this._ExportItemMap == null)
            {
                this._Logger.Error("JobGetParameters::GetDtmVariables:Failed to get the parameters, export item map is null", LogType.LogOnly);
                return dtmVariables;
            }

            // Only the exported names the device configuration knows are read, in the order of the
            // export item map.
            var dpilist = new DpiList<ReadSpecifier>();
            foreach (String name in this._ExportItemMap.Values)
            {
                if (this._Device.FDADeviceConfiguration.GetVariableDefinition(name) == null)
                {
                    this._Logger.Error(string.Format("JobGetParameters::GetDtmVariables:VariableDefinition is not found for {0}", name), LogType.LogOnly);
                    continue;
                }
                dpilist.Add(new ReadSpecifier(name));
            }

            if (dpilist.Count == 0)
            {
                return dtmVariables;
            }

            // Values come from the offline database, not the device.
            this._Device.Read(new OperationContext() { OperationMode = uDPI.Common.OperationMode.Offline }, dpilist, (readResponse) =>
            {
                if (readResponse == null)
                {
                    this._Logger.Error("JobGetParameters::GetDtmVariables:Failed to read the OfflineDatabase, read response is null", LogType.LogOnly);
                    return;
                }

                foreach (ReadSpecifier readSpecifier in dpilist)
                {
                    ReadResult readResult = readResponse.Find(R => R != null && R.Name.Equals(readSpecifier.Name));

                    // A variable without a value in the data set is not exported.
                    if (readResult == null || readResult.IsStatusBad() || readResult.GetValue() == null)
                    {
                        this._Logger.Error(string.Format("JobGetParameters::GetDtmVariables:Exported Variable {0} failed to read OfflineDatabase", readSpecifier.Name), LogType.LogOnly);
                        continue;
                    }

                    dtmVariables.DtmVariable.Add(GetDtmVariable(readSpecifier.Name, readResult.GetValue()));
                }
            }, null, null).AsyncWaitHandle.WaitOne();

            return dtmVariables;
        }

        /// <summary>
        /// Encodes one value as a DtmVariable, in the form JobSetParameters decodes.
        /// </summary>
        /// <param name="name">variable name</param>
        /// <param name="value">value from the data set</param>
        /// <returns>DtmVariable</returns>
        private DtmVariable GetDtmVariable(String name, Object value)
        {
            VariableDefinition variableInfo = this._Device.FDADeviceConfiguration.GetVariableDefinition(name);

            FdtDataType variableDataType = variableInfo.DataType.GetFdtDataType();
            Object variantValue = value;

            // An enumerated variable carries the selected entry, which JobSetParameters takes as
            // the first of the enumerator entries.
            if (!string.IsNullOrEmpty(variableInfo.Enum))
            {
                variableDataType = FdtDataType.enumerator;
                variantValue = GetEnumeratorVariable(variableInfo, value);
            }

            return new DtmVariable
            {
                Name = name,
                SemanticInformation = new List<SemanticInformation>
                {
                    new SemanticInformation
                    {
                        SemanticId = name,
                        ApplicationDomain = this._ApplicationDomain
                    }
                },
                Value = new Value { Variant = Variant.GetVariant(variableDataType, variantValue) }
            };
        }

        /// <summary>
        /// Gets the enumerator variable holding the enumeration entry of the value.
        /// </summary>
        /// <param name="variableInfo">VariableDefinition</param>
        /// <param name="value">value from the data set</param>
        /// <returns>EnumeratorVariable</returns>
        private EnumeratorVariable GetEnumeratorVariable(VariableDefinition variableInfo, Object value)
        {
            EnumeratorVariable enumerator = new EnumeratorVariable();
            enumerator.Variable = new FdtVariable();
            enumerator.EnumeratorEntries = new EnumeratorEntries();
            enumerator.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            EnumerationDefinition enumeration = this._Device.FDADeviceConfiguration.GetEnumeration(variableInfo.Enum);

            if (enumeration == null)
            {
                this._Logger.Error("JobGetParameters::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get Enumeration Definition for the variable " + variableInfo.Name, LogType.LogOnly);
                return enumerator;
            }

            foreach (var child in enumeration.Children)
            {
                EnumItemDefinition item = child as EnumItemDefinition;

                if (item != null && item.Value.Equals(value.ToString()))
                {
                    EnumeratorEntry entry = new EnumeratorEntry { Name = item.Name, Index = Convert.ToUInt32(item.Value) };
                    enumerator.Variable.EnumeratorEntry = entry;
                    enumerator.EnumeratorEntries.EnumeratorEntry.Add(entry);
                    break;
                }
            }
            return enumerator;
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// References are released so the job holds no device or map after it is disposed.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed == true)
            {
                _ExportItemMap = null;
                _Device = null;
                _Logger = null;
            }
            base.Dispose(isDisposed);
        }

        #endregion
    }
}
