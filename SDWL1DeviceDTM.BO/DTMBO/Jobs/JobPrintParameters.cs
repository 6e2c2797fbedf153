/*
 * Builds a printable document tree of device parameter values for one print definition and hands
 * it to the job's async result. Execute first blocks until the device's feature and formatter
 * managers report that their reads are complete. It then looks up the print definition and counts
 * its items for the progress bar. It requests the product type to pick an image, and reads each
 * included variable one at a time, waiting on each read before starting the next. Each read
 * callback fills a DocumentVariable through SetValue, SetUnit and the limit lookups, and adds it
 * to its group; the event subscriptions and wait handles made by the manager reads are released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using uDPI.DataTypes;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Core;
using uDPI.Device;
using uDPI.Log;
using uDTM.DataTypes;
using uDTM.Common;
using uDTM.Common.JobManager;

namespace SDWL1DeviceDTM.BO.DTMBO.Jobs
{
    /// <summary>
    /// Job to print device parameters
    /// </summary>
    class JobPrintParameters : Job
    {
        /// <summary>
        /// Function ID of the print definition to print
        /// </summary>
        private int _FuncCallID;

        /// <summary>
        /// index field for fixed unit
        /// </summary>
        uint _Index;

        /// <summary>
        /// Device object
        /// </summary>
        private IServerDevice _Device;

        /// <summary>
        /// Instance of Application logging component
        /// </summary>
        private ILogger _Logger;

        /// <summary>
        /// Progress Callback delegate to update progress bar status
        /// </summary>
        private ProgressCallback _ProgressCallBack;

        /// <summary>
        /// Abort Callback delegate to notify job abortion 
        /// </summary>
        private AbortCallback _AbortCallBack;

        /// <summary>
        /// Error Callback delegate to notify errors
        /// </summary>
        private ErrorCallback _ErrorCallback;

        /// <summary>
        /// Wait Handle for Read Feature operation.
        /// </summary>
        private AutoResetEvent _FeatureResetEvent;

        /// <summary>
        /// Wait Handle for Read Formatter operation.
        /// </summary>
        private AutoResetEvent _FormatterResetEvent;

        /// <summary>
        /// Operation Mode
        /// </summary>
        uDTM.DataTypes.OperationMode _OperationMode;

        #region Constructor
        /// <summary>
        /// Stores everything Execute needs; operationMode later decides whether variable reads go
        /// straight to the device or through the evented cache.
        /// </summary>
        public JobPrintParameters(IJobManager jobManager, int funcCallId, IServerDevice serverDevice, uDTM.DataTypes.OperationMode operationMode, ILogger logger,  ProgressCallback progressCallback,
            AbortCallback abortCallback, ErrorCallback errorCallback)
            : base(jobManager)
        {
            _FuncCallID = funcCallId;
            _Device = serverDevice;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
            _OperationMode = operationMode;
        }

        /// <summary>
        /// Sets only the base job identity, so the device, logger, callbacks and function id keep
        /// their default values.
        /// </summary>
        public JobPrintParameters(Guid jobId, IJobManager jobManager)
            : base(jobId, jobManager)
        { 
        }
        #endregion

        #region Events

        /// <summary>
        /// Event handler for on all formatters executions complete event
        /// </summary>
        private void FormatterManager_OnAllFormattersReadComplete()
        {
            // Raised by the formatter manager once all formatters are read; setting the handle
            // releases the WaitOne in ReadFormatterManager, and the null check skips the Set when
            // no handle exists or Dispose has cleared it.
            if (_FormatterResetEvent != null)
            {
                _FormatterResetEvent.Set();
            }
        }

        /// <summary>
        /// Event handler for on all features executions complete event
        /// </summary>
        private void FeatureManager_OnAllFeaturesReadComplete()
        {
            // Counterpart of the formatter handler: releases the WaitOne in ReadFeatureManager,
            // and does nothing when the handle is absent.
            if (_FeatureResetEvent != null)
            {
                _FeatureResetEvent.Set();
            }
        }
        #endregion

        #region Job Abstract Method

        /// <summary>
        /// Execute reading of device parameters specified in
        /// the print definition identified by this calls function id.
        /// </summary>
        protected override void Execute()
        {
            // Root of the result tree; its children are one DocumentVariables per included print
            // group, and it is passed to Complete at the end.
            DocumentVariables deviceDocumentVariables = new DocumentVariables();

            // Completing with null on every early exit releases whoever waits on the async result
            // instead of leaving the operation pending.
            if (_Device == null)
            {
                _Logger.Error("JobPrintParameters:Execute:Unable to load Device instance. Device is null.", LogType.FileAndEvtLog);
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }
            //Read features and formatters
            ReadFeatureManager();
            ReadFormatterManager();
            // Print definitions are looked up by the function id as a string, so id 12 looks up
            // "12".
            PrintDefinition printDefinition = this._Device.FDADeviceConfiguration.GetPrintDefinition(this._FuncCallID.ToString());

            // A definition with no groups is handled the same as a missing one: logged, then
            // completed with null.
            if (printDefinition == null || printDefinition.GetChildren().Count == 0)
            {
                _Logger.Error(string.Format("JobPrintParameters:Execute:Unable to find the print definition for function ID {0}", this._FuncCallID.ToString()), LogType.FileAndEvtLog);
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }

            // Labels in the configuration are resource keys; the resolved text becomes the
            // document's title.
            deviceDocumentVariables.Name = this._Device.ResourceProvider.GetString(printDefinition.Label);


            // numOfItems counts finished read callbacks, and printItemcount is the progress
            // denominator, which shrinks whenever an item is skipped so that the bar can still
            // reach 100.
            int numOfItems = 0;
            int printItemcount = 0;
            List<PrintItemDefinition> printItems = new List<PrintItemDefinition>();

            // This first pass only flattens the groups to count their items, and it casts every
            // child of the definition to PrintGroupDefinition.
            foreach (PrintGroupDefinition printGroup in printDefinition.GetChildren())
            {
                foreach (PrintItemDefinition printItem in printGroup.Children)
                {
                    printItems.Add(printItem);
                }
            }
            // For example, two groups holding 3 and 2 items give a starting count of 5.
            printItemcount = printItems.Count;
            // Groups that exist but hold no items at all also end the job with a null result.
            if (printItemcount == 0)
            {
                _Logger.Error(string.Format("JobPrintParameters:Execute:No Print Items available in the Print {0}", this._FuncCallID.ToString()), LogType.FileAndEvtLog);
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }
            deviceDocumentVariables.ChildDocumentVariables = new List<DocumentVariables>();

            // add device image to the print
            this._Device.Read(new OperationContext() { OperationMode = uDPI.Common.OperationMode.EventedCacheRead },
                new DpiList<ReadSpecifier>()
                {
                   new ReadSpecifier("product_type")
                }, (readResults) =>
                {
                    // Callback for the product_type read from the evented cache; it chooses the
                    // image for the document. The handle returned by this Read is not waited on,
                    // so GraphicReference is set whenever this callback runs.
                    if (readResults != null)
                    {
                        // The result is matched by exact name against the single item that was
                        // requested.
                        ReadResult productType = readResults.Find(I => I.Name.Equals("product_type"));

                        if (productType != null && productType.GetValue() != null)
                        {
                            int productValue = -1;
                            // The value is parsed from its string form; a non-integer value falls
                            // through to the device definition path in the else branch.
                            if (Int32.TryParse(productType.GetValue().ToString(), out productValue))
                            {
                                // Product types 1, 2 and 3 each select a fixed icon under
                                // AppData/Resources; any other integer uses the device
                                // definition's path.
                                switch (productValue)
                                {
                                    case 1:
                                        deviceDocumentVariables.GraphicReference = new List<GraphicReference>()
                                        {
                                            new GraphicReference
                                            {
                                                // setting the image path directly for SDWLDTM
                                                Path = "AppData/Resources/SDWL-1RI_image.ico"
                                            }
                                        };
                                        break;

                                    case 2:
                                        deviceDocumentVariables.GraphicReference = new List<GraphicReference>()
                                        {
                                            new GraphicReference
                                            {
                                                Path = "AppData/Resources/SDWL-1EC_image.ico"
                                            }
                                        };
                                        break;

                                    case 3:
                                        deviceDocumentVariables.GraphicReference = new List<GraphicReference>()
                                        {
                                            new GraphicReference
                                            {
                                                Path = "AppData/Resources/SDWL-1OX_image.ico"
                                            }
                                        };
                                        break;

                                    // Unknown product types fall back to the image referenced by
                                    // the device definition.
                                    default:
                                        deviceDocumentVariables.GraphicReference = new List<GraphicReference>()
                                        {
                                            new GraphicReference
                                            {
                                                Path = this._Device.DeviceDefinition.Path
                                            }
                                        };
                                        break;
                                }
                            }
                            else
                            {
                                deviceDocumentVariables.GraphicReference = new List<GraphicReference>()
                                        {
                                            new GraphicReference
                                            {
                                                Path = this._Device.DeviceDefinition.Path
                                            }
                                        };
                            }

                        }
                    }

                    // Covers null results, a missing product_type entry and a null value, so each
                    // run of this callback leaves an image reference in place.
                    if (deviceDocumentVariables.GraphicReference == null)
                    {
                        deviceDocumentVariables.GraphicReference = new List<GraphicReference>()
                                        {
                                            new GraphicReference
                                            {
                                                Path = this._Device.DeviceDefinition.Path
                                            }
                                        };
                    }
                }
                , null, null
                );



            // The second pass builds the output, one DocumentVariables per group, again casting
            // each child to PrintGroupDefinition.
            foreach (IConfigurationElement variableGroup in printDefinition.GetChildren())
            {
                PrintGroupDefinition definition = (PrintGroupDefinition)variableGroup;
                DocumentVariables documentVariables = new DocumentVariables();

                documentVariables.Name = this._Device.ResourceProvider.GetString(definition.Label);
                documentVariables.DocumentVariable = new List<DocumentVariable>();

                // A group whose include condition fails is dropped as a whole. Its items come off
                // the progress denominator, and continue skips adding the group to the root. For
                // example, 5 items with an excluded group of 2 leave a denominator of 3.
                if (!string.IsNullOrEmpty(definition.IncludeIf) && !this._Device.IsFeatureSetMatch(definition.IncludeIf))
                {
                    printItemcount = printItemcount - definition.Children.Count;
                    continue;
                }

                foreach (IConfigurationElement groupItem in definition.Children)
                {
                    PrintItemDefinition itemDefinition = (PrintItemDefinition)groupItem;
                    // One DocumentVariable per item; the read callback below captures and fills
                    // this instance.
                    DocumentVariable documentVariable = new DocumentVariable();

                    // Print items refer to variables by name, and an unknown name is skipped and
                    // taken off the progress count.
                    VariableDefinition variableDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(itemDefinition.Name);

                    if (variableDefinition == null)
                    {
                        printItemcount = printItemcount - 1;
                        continue;
                    }

                    // Variables carry their own include condition, checked separately from the
                    // group's condition.
                    if (!string.IsNullOrEmpty(variableDefinition.IncludeIf) && !this._Device.IsFeatureSetMatch(variableDefinition.IncludeIf))
                    {
                        printItemcount = printItemcount - 1;
                        continue;
                    }
                    else
                    {
                        // Collects the variable plus its unit, special-unit and limit items into
                        // one deduplicated request, so a single callback sees every value it
                        // needs.
                        DpiList<ReadSpecifier> items = GetItemsToRead(variableDefinition);
                        // Reads run at low priority. Read mode maps to a direct device read and
                        // every other mode to the evented cache, which differs from the manager
                        // reads, where only EventedRead maps to the cache. WaitOne on the returned
                        // handle keeps the reads strictly one at a time.
                        this._Device.Read(new OperationContext() { Priority = Priorities.LowPriority, OperationMode = _OperationMode == uDTM.DataTypes.OperationMode.Read ? uDPI.Common.OperationMode.Read : uDPI.Common.OperationMode.EventedCacheRead }, items,
                            (readResponse) =>
                            {
                                // Float division avoids integer truncation to 0 before scaling.
                                // For example, with a denominator of 4 the third callback reports
                                // 3/4*100 = 75, and with 3 the first reports 33 after the short
                                // cast truncates 33.3.
                                numOfItems++;
                                short percentage = (short)(((float)numOfItems / printItemcount) * 100);
                                _ProgressCallBack(new uDTM.Common.DataContracts.ProgressInfo(percentage));
                                // Looks for any result in the response whose status is bad.
                                ReadResult badDataResult = readResponse.Find(R => R.IsStatusBad());

                                documentVariable.StatusFlag = badDataResult == null ? StatusFlag.InvalidOrDataNotAvailable : StatusFlag.Good;

                                if (variableDefinition == null)
                                {
                                    _Logger.Error("JobPrintParameters:Execute:Unable to find the variableDefinition", LogType.FileAndEvtLog);
                                    return;
                                }
                                // Name and descriptor are resource keys from the variable
                                // definition, resolved to display text.
                                documentVariable.Name = this._Device.ResourceProvider.GetString(variableDefinition.Label);
                                documentVariable.Descriptor = this._Device.ResourceProvider.GetString(variableDefinition.Description);

                                if (readResponse == null)
                                {
                                    _Logger.Error("JobPrintParameters:Execute:Unable to load the ItemValueResultCollection", LogType.FileAndEvtLog);
                                    return;
                                }

                                documentVariable.StatusFlag = StatusFlag.Good;
                                /* Find the result for variable according to the names */
                                ReadResult varResult = readResponse.Where(R => R.Name.Equals(variableDefinition.Name)).FirstOrDefault();

                                // When the variable's own result is missing or null, Display is
                                // left unset and the flag marks the data as unavailable.
                                if (varResult == null || varResult.GetValue() == null)
                                {
                                    documentVariable.StatusFlag = StatusFlag.InvalidOrDataNotAvailable;
                                }
                                else
                                {
                                    // The value is passed as a string; SetValue turns it into enum
                                    // label text or formatted text.
                                    SetValue(varResult.GetValue().ToString(), variableDefinition, ref documentVariable);
                                }

                                /* Find the result for unit variable according to the names */
                                ReadResult unitResult = readResponse.Where(R => R.Name.Equals(variableDefinition.Unit)).FirstOrDefault();

                                // A unit value present in the response goes through SetUnit.
                                // _Index is advanced after each unit is set, so successive unit
                                // entries carry increasing Index values.
                                if (unitResult != null && unitResult.GetValue() != null)
                                {
                                    SetUnit(unitResult.GetValue().ToString(), variableDefinition, ref documentVariable);
                                    _Index++;
                                }
                                else
                                {
                                    // Fallback when the unit variable itself was not in the
                                    // response: a special unit uses its companion field's value,
                                    // and a fixed unit uses its label.
                                    if (!string.IsNullOrEmpty(variableDefinition.Unit))
                                    {
                                        VariableDefinition unitVarDefn = this._Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);
                                        if (unitVarDefn != null)
                                        {
                                            if (unitVarDefn is SpecialUnitVariableDefinition)
                                            {
                                                // The SpecialUnit item was added to the request by
                                                // GetUnitVariable, so its value can be found in this
                                                // same response.
                                                ReadResult unitFieldResult = readResponse.Where(R => R.Name.Equals(unitVarDefn.SpecialUnit)).FirstOrDefault();

                                                if (unitFieldResult != null && unitFieldResult.GetValue() != null)
                                                {
                                                    SetUnit(unitFieldResult.GetValue().ToString(), variableDefinition, ref documentVariable);
                                                }
                                            }
                                            if (unitVarDefn is FixedUnitVariableDefinition)
                                            {
                                                // For a fixed unit the label is passed as the value,
                                                // but SetUnit's fixed-unit branch ignores the value
                                                // and resolves the label itself.
                                                this.SetUnit(unitVarDefn.Label, variableDefinition, ref documentVariable);
                                                _Index++;
                                            }
                                        }
                                    }
                                }
                                /* Check wheter the variable definition contains lower limit and upper limit */
                                if (!string.IsNullOrEmpty(variableDefinition.LowerLimit) && !string.IsNullOrEmpty(variableDefinition.UpperLimit))
                                {
                                    // A range is built only when both limit names are configured;
                                    // a limit missing from the response leaves that side's
                                    // NumberData.Number unset.
                                    RangeType lowerRange = new RangeType();
                                    RangeType upperRange = new RangeType();
                                    // Each range has its own NumberData instance, so LowerRange
                                    // shows the lower limit and UpperRange the upper limit.
                                    lowerRange.NumberData = new NumberData(); upperRange.NumberData = new NumberData();
                                    /* Find the result for lower limit variable according to the name */
                                    ReadResult lowerLimitResult = readResponse.Where(R => R.Name.Equals(variableDefinition.LowerLimit)).FirstOrDefault();

                                    if (lowerLimitResult != null && lowerLimitResult.GetValue() != null)
                                    {
                                        lowerRange.NumberData.Number = lowerLimitResult.GetValue().ToString();
                                    }

                                    /* Find the result for upper limit variable according to the name */
                                    ReadResult upperLimitResult = readResponse.Where(R => R.Name.Equals(variableDefinition.UpperLimit)).FirstOrDefault();

                                    if (upperLimitResult != null && upperLimitResult.GetValue() != null)
                                    {
                                        upperRange.NumberData.Number = upperLimitResult.GetValue().ToString();
                                    }

                                    // Each variable gets exactly one Range holding its lower and
                                    // upper limit.
                                    documentVariable.Ranges = new Ranges();
                                    Range newRange = new Range
                                    {
                                        LowerRange = lowerRange,
                                        UpperRange = upperRange
                                    };

                                    documentVariable.Ranges.Range = new List<Range>();
                                    documentVariable.Ranges.Range.Add(newRange);
                                }
                                // Callbacks that return early above never reach this add, so those
                                // items are missing from their group.
                                documentVariables.DocumentVariable.Add(documentVariable);
                            },
                            resultCallback =>
                            {
                            }, null
                            ).AsyncWaitHandle.WaitOne();
                    }
                }
                // Groups that passed the include check are added even when every item in them was
                // skipped, so an empty group can appear in the output.
                deviceDocumentVariables.ChildDocumentVariables.Add(documentVariables);
            }
            (_AsyncResult as AsyncOperation<object>).Complete(deviceDocumentVariables);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Read Formattermanager synchronously
        /// </summary>
        private void ReadFormatterManager()
        {
            // Without a formatter manager there is nothing to wait for, and the method returns at
            // once.
            if (this._Device.FormatterManager != null)
            {
                // Created unsignaled, so the WaitOne below blocks until the completion handler
                // calls Set.
                _FormatterResetEvent = new AutoResetEvent(false);
                // The handler subscribes before SubscribeAll, so a completion raised during that
                // call is not missed. Dispose removes it when the job ends.
                this._Device.FormatterManager.FormattersReadComplete += FormatterManager_OnAllFormattersReadComplete;
                // EventedRead maps to the evented cache and every other mode maps to a direct
                // device read.
                var operationMode = this._OperationMode == uDTM.DataTypes.OperationMode.EventedRead ? uDPI.Common.OperationMode.EventedCacheRead : uDPI.Common.OperationMode.Read;
                this._Device.FormatterManager.SubscribeAll(operationMode);
                // Blocks the job thread with no timeout until FormattersReadComplete fires.
                _FormatterResetEvent.WaitOne();
            }
        }

        /// <summary>
        /// Read Featuremanager synchronously
        /// </summary>
        private void ReadFeatureManager()
        {
            // Same pattern as the formatter read: create the handle, subscribe, start the reads
            // and block until the completion event fires.
            if (this._Device.FeatureManager != null)
            {
                _FeatureResetEvent = new AutoResetEvent(false);
                this._Device.FeatureManager.FeaturesReadComplete += FeatureManager_OnAllFeaturesReadComplete;
                // Uses the same mode mapping as the formatter read: EventedRead maps to the cache,
                // anything else to Read.
                var operationMode = this._OperationMode == uDTM.DataTypes.OperationMode.EventedRead ? uDPI.Common.OperationMode.EventedCacheRead : uDPI.Common.OperationMode.Read;
                this._Device.FeatureManager.SubscribeAll(operationMode);
                _FeatureResetEvent.WaitOne();
            }
        }

        /// <summary>
        /// Get the enum value with the specified value from EnumDefinition 
        /// </summary>
        /// <param name="value">Value to be fetched</param>
        /// <param name="enumDefinition">Configuration to be fetched</param>
        /// <returns>EnumItemDefinition object for that value</returns>
        private EnumItemDefinition GetMatchingEnumItemValue(object value, EnumerationDefinition enumDefinition)
        {
            // Linear search through the enumeration. The first item whose include condition passes
            // and whose value string equals the given value is returned, so a value of 3 matches
            // an item whose Value is "3". Null is returned when nothing matches.
            if (value == null)
            {
                _Logger.Error("JobPrintParameters :: GetMatchingEnumItemValue : Failed to get item, value is null", LogType.FileAndEvtLog);
                return null;
            }

            if (_Device == null)
            {
                _Logger.Error("JobPrintParameters :: GetMatchingEnumItemValue : Failed to get item, Device pointer is null", LogType.FileAndEvtLog);
                return null;
            }

            // Every child of the enumeration is cast to EnumItemDefinition.
            foreach (IConfigurationElement enumGroup in enumDefinition.Children)
            {
                EnumItemDefinition enumItem = (EnumItemDefinition)enumGroup;

                // Items hidden by the device's feature set cannot match, even when their value is
                // equal.
                if (!string.IsNullOrEmpty(enumItem.IncludeIf) && !this._Device.IsFeatureSetMatch(enumItem.IncludeIf))
                {
                    continue;
                }

                if (enumItem.Value.ToString() == value.ToString())
                {
                    return enumItem;
                }

            }
            return null;
        }

        /// <summary>
        /// Get the enum value with the specified value from a conditional enumeration
        /// </summary>
        /// <param name="value">Value to be fetched</param>
        /// <param name="enumGroup">Enum group to be searched</param>
        /// <param name="variableDefinition">Configuration definition of the variable</param>
        /// <returns>EnumItemDefinition object for that value</returns>
        private EnumItemDefinition GetMatchingConditionalEnumItemValue(object value, EnumGroupDefinition enumGroup, VariableDefinition variableDefinition)
        {
            // Two search paths: for conditional enum variables the whole enumeration is fetched
            // again and the enumGroup argument is not used; otherwise the children of enumGroup
            // are searched as nested groups. In both paths the first visible item with an equal
            // value string wins.
            if (value == null)
            {
                _Logger.Error("JobPrintParameters::GetMatchingConditionalEnumItemValue:Failed to get item, value is null", LogType.FileAndEvtLog);
                return null;
            }

            if (_Device == null)
            {
                _Logger.Error("JobPrintParameters::GetMatchingConditionalEnumItemValue:Failed to get item, Device pointer is null", LogType.FileAndEvtLog);
                return null;
            }

            // Groups are walked in configuration order, then the items within each group, so an
            // earlier group's match takes precedence.
            if (variableDefinition is ConditionalEnumVariableDefinition)
            {
                ConditionalEnumerationDefinition enumDef = this._Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum) as ConditionalEnumerationDefinition;
                if (enumDef != null)
                {
                    foreach (IConfigurationElement enumAttrCol in enumDef.Children)
                    {
                        foreach (IConfigurationElement enumattr in ((EnumGroupDefinition)enumAttrCol).Children)
                        {
                            EnumItemDefinition enumItem = (EnumItemDefinition)enumattr;

                            if (!string.IsNullOrEmpty(enumItem.IncludeIf) && !this._Device.IsFeatureSetMatch(enumItem.IncludeIf))
                            {
                                continue;
                            }

                            if (enumItem.Value.ToString() == value.ToString())
                            {
                                return enumItem;
                            }
                        }
                    }
                }
            }
            else
            {
                // Each child of enumGroup is cast to EnumGroupDefinition and its own children are
                // searched.
                foreach (IConfigurationElement enumAttrCol in enumGroup.Children)
                {
                    foreach (IConfigurationElement enumattr in ((EnumGroupDefinition)enumAttrCol).Children)
                    {
                        EnumItemDefinition enumItem = (EnumItemDefinition)enumattr;

                        if (!string.IsNullOrEmpty(enumItem.IncludeIf) && !this._Device.IsFeatureSetMatch(enumItem.IncludeIf))
                        {
                            continue;
                        }

                        if (enumItem.Value.ToString() == value.ToString())
                        {
                            return enumItem;
                        }
                    }
                }
            }
            return null;
        }




        /// <summary>
        /// Set the variable value for provided value of variable and variabel definition
        /// </summary>
        /// <param name="value">Variable value</param>
        /// <param name="variableDefinition">Configuration definition of the variable</param>
        /// <param name="documentVariable">DocumentVariable to be filled</param>
        private void SetValue(string value, VariableDefinition variableDefinition, ref DocumentVariable documentVariable)
        {
            // An empty value or a missing definition leaves Display untouched.
            if (string.IsNullOrEmpty(value) || variableDefinition == null)
            {
                return;
            }

            // Without device configuration the raw value string is shown as is.
            if (this._Device == null || this._Device.FDADeviceConfiguration == null)
            {
                _Logger.Error("JobPrintParameters::SetValue:Failed to set value, _Device pointer is null", LogType.FileAndEvtLog);
                documentVariable.Display = value;
                return;
            }

            // Plain enums show the resource text of the matching item's label; when no item
            // matches, Display stays unset.
            if (variableDefinition is EnumVariableDefinition)
            {
                EnumerationDefinition enumDef = this._Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum);
                if (enumDef != null)
                {
                    EnumItemDefinition enumItem = GetMatchingEnumItemValue(value, enumDef);
                    if (enumItem != null)
                    {
                        documentVariable.Display = this._Device.ResourceProvider.GetString(enumItem.Label);
                    }
                }
            }
            else if (variableDefinition is ConditionalEnumVariableDefinition)
            {
                // The helper is called once per group of the conditional enumeration. Display ends
                // with the label from the last call that returns a match.
                ConditionalEnumerationDefinition enumDef = this._Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum) as ConditionalEnumerationDefinition;
                if (enumDef != null)
                {
                    foreach (IConfigurationElement enumGroupCol in enumDef.Children)
                    {
                        EnumGroupDefinition enumGroup = (EnumGroupDefinition)enumGroupCol;
                        if (enumGroup != null)
                        {
                            EnumItemDefinition enumItem = GetMatchingConditionalEnumItemValue(value.ToString(), enumGroup, variableDefinition);
                            if (enumItem != null)
                            {
                                documentVariable.Display = this._Device.ResourceProvider.GetString(enumItem.Label);
                            }

                        }
                    }
                }
            }
            else if (variableDefinition.Formatter != null)
            {
                // Variables that are not enums use the device formatter named in the definition,
                // together with its DisplayFormat; with no formatter, Display stays unset.
                documentVariable.Display = this._Device.GetFormattedText(variableDefinition.Formatter, value, variableDefinition.DisplayFormat);
            }
        }

        /// <summary>
        /// Set Unit to Document Variable
        /// </summary>
        /// <param name="value">Unit value</param>
        /// <param name="variableDefinition">Variable Definition</param>
        /// <param name="documentVariable">Document Variable</param>
        protected void SetUnit(string value, VariableDefinition variableDefinition, ref DocumentVariable documentVariable)
        {
            // Variables with no unit name get no Unit object at all.
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.Unit))
            {
                return;
            }

            // The empty chain is built first, so the parse-failure returns below still leave a
            // Unit holding an empty EnumeratorEntry.
            documentVariable.Unit = new Unit();
            documentVariable.Unit.EnumeratorVariable = new EnumeratorVariable();
            documentVariable.Unit.EnumeratorVariable.Variable = new FdtVariable();
            documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new EnumeratorEntry();

            // The variable's Unit names another variable definition, whose type selects the branch
            // below.
            VariableDefinition unitVariableDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);
            if (unitVariableDefinition != null)
            {
                /* If the unit variable is the Fixed unit variable set the unit name as label of the variable */
                if (unitVariableDefinition is FixedUnitVariableDefinition)
                {
                    // Fixed units take their name from the unit definition's label, and the value
                    // argument is not used.
                    documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new EnumeratorEntry
                    {
                        Name = this._Device.ResourceProvider.GetString(unitVariableDefinition.Label),
                        Index = _Index
                    };
                }
                else if (unitVariableDefinition is PVUnitVariableDefinition)
                {
                    // Process-value units need an integer code; a non-numeric value keeps the
                    // empty entry. The text is looked up through the unit variable's own name.
                    int unitCode = 0;
                    if (!int.TryParse(value, out unitCode))
                    {
                        return;
                    }
                    string unitText = this.GetUnitText(unitVariableDefinition.Name, unitCode);
                    documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new EnumeratorEntry
                    {
                        Name = this._Device.ResourceProvider.GetString(unitText),
                        Index = _Index
                    };
                }
                else
                {
                    int unitCode = 0;
                    if (!int.TryParse(value, out unitCode))
                    {
                        return;
                    }

                    // Codes 255 and 253 take a separate branch. The literal "Special" is used when
                    // no SpecialUnit is configured; otherwise the value itself is resolved as a
                    // resource key.
                    if (unitCode == 255 || unitCode == 253)
                    {
                        if (string.IsNullOrEmpty(unitVariableDefinition.SpecialUnit))
                        {
                            documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new EnumeratorEntry
                            {
                                Name = "Special",
                                Index = _Index
                            };
                        }
                        else
                        {
                            documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new EnumeratorEntry
                            {
                                Name = this._Device.ResourceProvider.GetString(value),
                                Index = _Index
                            };
                        }
                    }
                    else
                    {
                        // All other codes map to unit text through GetUnitText, which starts from
                        // the data variable's name.
                        string unitText = this.GetUnitText(variableDefinition.Name, unitCode);
                        documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new EnumeratorEntry
                        {
                            Name = this._Device.ResourceProvider.GetString(unitText),
                            Index = _Index
                        };
                    }                    
                }
            }
        }

        /// <summary>
        /// Get the items to read from the device for the provided variable definition.
        /// </summary>
        /// <param name="variableDefinition">Variable Definition</param>
        /// <returns>List of item</returns>
        private DpiList<ReadSpecifier> GetItemsToRead(VariableDefinition variableDefinition)
        {
            // Builds the request in a fixed order: the variable, its unit items, the lower limit,
            // then the upper limit. A name already in the list is not added again, so limits that
            // share one name are read once.
            DpiList<ReadSpecifier> items = new DpiList<ReadSpecifier>();

            ReadSpecifier varItem = new ReadSpecifier(variableDefinition.Name);
            if (varItem != null && items.Find(I => I.Name.Equals(varItem.Name)) == null)
            {
                items.Add(varItem);
            }

            // GetUnitVariable returns an empty list rather than null when there is no unit to
            // read.
            DpiList<ReadSpecifier> readList = GetUnitVariable(variableDefinition);

            if (readList != null)
            {
                foreach (ReadSpecifier item in readList)
                {
                    if (item != null && items.Find(I => I.Name.Equals(item.Name)) == null)
                    {
                        items.Add(item);
                    }
                }
            }

            // Limits are optional; a null result from either helper just adds nothing.
            ReadSpecifier lowerLimitItem = GetLowerLimitVariable(variableDefinition);
            if (lowerLimitItem != null && items.Find(I => I.Name.Equals(lowerLimitItem.Name)) == null)
            {
                items.Add(lowerLimitItem);
            }

            ReadSpecifier upperLimitItem = GetUpperLimitVariable(variableDefinition);
            if (upperLimitItem != null && items.Find(I => I.Name.Equals(upperLimitItem.Name)) == null)
            {
                items.Add(upperLimitItem);
            }

            return items;
        }

        /// <summary>
        /// Get the Unit variable to read from the device for the variable definition provided.
        /// </summary>
        /// <param name="variableDefinition">Variable Definition</param>
        /// <returns>List of item</returns>
        private DpiList<ReadSpecifier> GetUnitVariable(VariableDefinition variableDefinition)
        {
            // Callers get an empty list, never null, when nothing needs reading.
            DpiList<ReadSpecifier> item = new DpiList<ReadSpecifier>();

            if (variableDefinition == null || (variableDefinition.Unit == null))
            {
                return item;
            }

            VariableDefinition unitVariableDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);
            // Fixed units need no device read, and a missing unit definition (null) has
            // nothing to read.
            if (unitVariableDefinition != null && !(unitVariableDefinition is FixedUnitVariableDefinition))
            {
                // Special units need both the unit variable and the field named by SpecialUnit.
                if (unitVariableDefinition is SpecialUnitVariableDefinition)
                {
                    item.Add(new ReadSpecifier(unitVariableDefinition.Name));
                    item.Add(new ReadSpecifier(unitVariableDefinition.SpecialUnit));
                }
                else if (unitVariableDefinition is PVUnitVariableDefinition)
                {
                    // Process-value units add every item of every child group, and each child is
                    // cast to GroupDefinition.
                    foreach (GroupDefinition groupDefinition in unitVariableDefinition.Children)
                    {
                        if(groupDefinition != null)
                        {
                            groupDefinition.Children.ToList().ForEach(GI =>
                            {
                                if (GI != null)
                                {
                                    item.Add(new ReadSpecifier(GI.Name));
                                }
                            });
                        }
                    }
                }

                else
                {
                    // Any other unit type reads just the unit variable itself.
                    item.Add(new ReadSpecifier(unitVariableDefinition.Name));
                }

            }

            return item;
        }

        /// <summary>
        /// Get the Lower Limit variable name to read from the device for the variable definition provided.
        /// </summary>
        /// <param name="variableDefinition">Variable Definition</param>
        /// <returns>Read item of the lower limit, or null</returns>
        private ReadSpecifier GetLowerLimitVariable(VariableDefinition variableDefinition)
        {
            // A missing limit is normal configuration; it is logged at info level and null is
            // returned, which GetItemsToRead then skips.
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.LowerLimit))
            {
                _Logger.Info("JobPrintParameters::GetLowerLimitVariable:Failed to get LowerLimit variable, VariableDefinition is null", LogType.FileAndEvtLog);
                return null;
            }
            return new ReadSpecifier(variableDefinition.LowerLimit);
        }

        /// <summary>
        /// Get the Upper Limit variable to read from the device for the variable definition provided.
        /// </summary>
        /// <param name="variableDefinition">Variable Definition</param>
        /// <returns>Read item of the upper limit, or null</returns>
        private ReadSpecifier GetUpperLimitVariable(VariableDefinition variableDefinition)
        {
            // Same rule as the lower limit: no configured upper limit means no read item.
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.UpperLimit))
            {
                _Logger.Info("JobPrintParameters::GetUpperLimitVariable:Failed to get unit variable, VariableDefinition is null", LogType.FileAndEvtLog);
                return null;
            }
            return new ReadSpecifier(variableDefinition.UpperLimit);
        }

        /// <summary>
        /// Returns unit text
        /// </summary>
        /// <param name="name"> name </param>
        /// <param name="unitCode"> unitCode </param>
        /// <returns> returns the unit text based on the label</returns>
        private string GetUnitText(string name, int unitCode)
        {
            // Resolves in two steps: the name gives a variable definition, and that definition's
            // Unit gives the unit definition. A fixed unit returns its Value; an enum unit returns
            // the label of the item whose parsed value equals unitCode. Any missing step returns
            // an empty string.
            string unitText = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                _Logger.Error("JobPrintParameters::GetUnitText:Failed to get unit Text, Item name is empty", LogType.FileAndEvtLog);
                return unitText;
            }
            if (this._Device == null || this._Device.FDADeviceConfiguration == null)
            {
                return unitText;
            }

            VariableDefinition variableDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(name);
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.Unit))
            {
                _Logger.Error(string.Format("JobPrintParameters::GetUnitText:Failed to get Unit Defintion for {0}, DataItemDefinition is null", name), LogType.FileAndEvtLog);
                return unitText;
            }

            VariableDefinition varDef = this._Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);
            if (varDef == null)
            {
                return unitText;
            }

            // The fixed-unit case is detected by the TypeOf string rather than the definition's
            // class.
            if (varDef.TypeOf == "FixedUnitVariable")
            {
                unitText = varDef.Value;
            }
            else
            {
                // Unit definitions that are not enum-based yield an empty string.
                EnumVariableDefinition enumVarDef = varDef as EnumVariableDefinition;
                if (enumVarDef == null || string.IsNullOrEmpty(enumVarDef.Enum))
                {
                    return unitText;
                }
                EnumerationDefinition enumDefinition = this._Device.FDADeviceConfiguration.GetEnumeration(enumVarDef.Enum);

                if (enumDefinition != null)
                {
                    foreach (IConfigurationElement enumAttr in enumDefinition.Children)
                    {
                        EnumItemDefinition enumItemDefinition = (EnumItemDefinition)enumAttr;

                        int value = 0;
                        // An item value that fails to parse becomes 0, so it can match a unitCode
                        // of 0.
                        Int32.TryParse(enumItemDefinition.Value, out value);

                        if (value == unitCode)
                        {
                            // The label returned is a resource key; callers resolve it with
                            // ResourceProvider.GetString, and the first matching item wins.
                            unitText = enumItemDefinition.Label;
                            break;
                        }
                    }
                }
            }
            return unitText;
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// The complete handlers are removed from the device, and the wait handles are closed and nulled.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            // Cleanup happens only on an explicit dispose. Each handler is removed before its
            // handle is closed, so a later completion event cannot Set a closed handle.
            if (isDisposed)
            {
                if (_FormatterResetEvent != null)
                {
                    // The manager is known to be non-null here, because the handle is only created
                    // when the manager exists.
                    this._Device.FormatterManager.FormattersReadComplete -= FormatterManager_OnAllFormattersReadComplete;
                    _FormatterResetEvent.Close();
                    _FormatterResetEvent = null;
                }
                if (_FeatureResetEvent != null)
                {
                    this._Device.FeatureManager.FeaturesReadComplete -= FeatureManager_OnAllFeaturesReadComplete;
                    _FeatureResetEvent.Close();
                    _FeatureResetEvent = null;
                }
                // Dropping the callbacks and logger releases references held by the caller once
                // the job is finished.
                _ProgressCallBack = null;
                _ErrorCallback = null;
                _Logger = null;
            }

            // The base job's own cleanup runs whether or not managed resources were released.
            base.Dispose(isDisposed);
        }

        #endregion
    }
}
