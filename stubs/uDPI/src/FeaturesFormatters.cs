// Stand-in for the device package runtime (uDPI): features and formatters of a package and their managers.
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;

namespace uDPI.Feature
{
    /// <summary>
    /// A package feature: reads its items and says whether it is enabled.
    /// </summary>
    public abstract class FeatureBase
    {
        protected string _Name;
        protected IDeviceBase _Device;
        protected ILogger _Log;
        /// <summary>Called by the feature when its value changed; raises ValueChanged.</summary>
        protected FeatureValueChanged _FeatureValueChanged;

        protected FeatureBase(string name, IDeviceBase device, ILogger logger)
        {
            _Name = name;
            _Device = device;
            _Log = logger;
            _FeatureValueChanged = (featureName) =>
            {
                if (ValueChanged != null)
                    ValueChanged(featureName);
            };
        }

        public string Name
        {
            get { return _Name; }
        }

        public event FeatureValueChanged ValueChanged;

        public abstract DpiList<ReadSpecifier> GetFeatureItems();
        public abstract void UpdateFeatureValues(DpiList<ReadResult> readResults);
        public abstract bool IsFeatureEnabled(string name);
    }

    /// <summary>
    /// The features of a device.
    /// </summary>
    public class FeatureManager
    {
        private IDeviceBase _Device;
        private List<FeatureBase> _Features;

        public FeatureManager(IDeviceBase device, List<FeatureBase> features)
        {
            _Device = device;
            _Features = features;
        }

        public event ReadCompleteEventHandler FeaturesReadComplete;

        /// <summary>
        /// Reads every feature's items in the given mode, hands them to the feature, then raises FeaturesReadComplete.
        /// </summary>
        public void SubscribeAll(OperationMode operationMode)
        {
            foreach (FeatureBase feature in _Features)
            {
                DpiList<ReadSpecifier> items = feature.GetFeatureItems();
                if (items == null || items.Count == 0)
                    continue;
                _Device.Read(new OperationContext { OperationMode = operationMode }, items, (readResults) => feature.UpdateFeatureValues(readResults), null, null).AsyncWaitHandle.WaitOne();
            }
            if (FeaturesReadComplete != null)
                FeaturesReadComplete();
        }

        /// <summary>
        /// Whether the feature of that name is enabled; false for an unknown name.
        /// </summary>
        public bool IsFeatureEnabled(string name)
        {
            FeatureBase feature = _Features.FirstOrDefault(F => F.Name == name);
            return feature != null && feature.IsFeatureEnabled(name);
        }
    }
}

namespace uDPI.Formatters
{
    /// <summary>
    /// A package formatter: turns a value into display text.
    /// </summary>
    public abstract class FormatterBase
    {
        protected IDeviceBase _Device;
        protected FormatterDefinition _Definition;
        protected ILogger _Log;

        protected FormatterBase(IDeviceBase device, FormatterDefinition definition, ILogger logger)
        {
            _Device = device;
            _Definition = definition;
            _Log = logger;
        }

        public string Name
        {
            get { return _Definition.Name; }
        }

        public abstract string Format(object value, string formatString);
        public abstract void UpdateValues(DpiList<ReadResult> readResults);
        public abstract DpiList<ReadSpecifier> GetFormatterItems();
    }

    /// <summary>
    /// The formatters of a device.
    /// </summary>
    public class FormatterManager
    {
        private IDeviceBase _Device;
        private List<FormatterBase> _Formatters;

        public FormatterManager(IDeviceBase device, List<FormatterBase> formatters)
        {
            _Device = device;
            _Formatters = formatters;
        }

        public event ReadCompleteEventHandler FormattersReadComplete;

        /// <summary>
        /// Reads every formatter's items in the given mode, hands them to it, then raises FormattersReadComplete.
        /// </summary>
        public void SubscribeAll(OperationMode operationMode)
        {
            foreach (FormatterBase formatter in _Formatters)
            {
                DpiList<ReadSpecifier> items = formatter.GetFormatterItems();
                if (items == null || items.Count == 0)
                    continue;
                _Device.Read(new OperationContext { OperationMode = operationMode }, items, (readResults) => formatter.UpdateValues(readResults), null, null).AsyncWaitHandle.WaitOne();
            }
            if (FormattersReadComplete != null)
                FormattersReadComplete();
        }

        /// <summary>
        /// The value formatted by the named formatter; the plain text of the value when there is no such formatter.
        /// </summary>
        public string Format(string formatterName, object value, string formatString)
        {
            FormatterBase formatter = _Formatters.FirstOrDefault(F => F.Name == formatterName);
            if (formatter == null)
                return value == null ? null : value.ToString();
            return formatter.Format(value, formatString);
        }
    }
}
