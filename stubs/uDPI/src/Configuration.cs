// Stand-in for the device package runtime (uDPI): the configuration elements of a package description and the device configuration built from it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using uDPI.Common;

namespace uDPI.Configuration
{
    /// <summary>
    /// An element of the package description.
    /// </summary>
    public interface IConfigurationElement
    {
        string Name { get; }
        string Label { get; }
        string TypeOf { get; }
        ReadOnlyObservableConfigurationElementCollection Children { get; }
    }

    /// <summary>
    /// The child elements of a configuration element.
    /// </summary>
    public class ReadOnlyObservableConfigurationElementCollection : ReadOnlyObservableCollection<IConfigurationElement>
    {
        public ReadOnlyObservableConfigurationElementCollection(IEnumerable<IConfigurationElement> elements)
            : base(new ObservableCollection<IConfigurationElement>(elements))
        {
        }
    }

    /// <summary>
    /// Base of every description element. In the XML an element is named after its class without the
    /// "Definition" suffix (VariableDefinition: &lt;Variable&gt;); attributes are the properties marked XmlAttribute.
    /// </summary>
    public class ConfigurationElement : IConfigurationElement
    {
        private List<ConfigurationElement> _Elements = new List<ConfigurationElement>();
        private ReadOnlyObservableConfigurationElementCollection _Children;

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Label { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        [XmlAttribute]
        public string IncludeIf { get; set; }

        /// <summary>
        /// The element name of this kind ("Variable", "FixedUnitVariable", "PrintGroup", ...).
        /// </summary>
        [XmlIgnore]
        public string TypeOf
        {
            get { return ElementName(GetType()); }
        }

        /// <summary>
        /// Child elements as read from the XML (element names are mapped when the description is read).
        /// </summary>
        public List<ConfigurationElement> Elements
        {
            get { return _Elements; }
            set { _Elements = value; _Children = null; }
        }

        [XmlIgnore]
        public ReadOnlyObservableConfigurationElementCollection Children
        {
            get
            {
                if (_Children == null)
                    _Children = new ReadOnlyObservableConfigurationElementCollection(_Elements.Cast<IConfigurationElement>());
                return _Children;
            }
        }

        public ReadOnlyObservableConfigurationElementCollection GetChildren()
        {
            return Children;
        }

        /// <summary>
        /// The child with the given name, or null.
        /// </summary>
        public IConfigurationElement GetElement(string name)
        {
            return _Elements.FirstOrDefault(E => E != null && E.Name == name);
        }

        internal static string ElementName(Type type)
        {
            string name = type.Name;
            return name.EndsWith("Definition") && name.Length > "Definition".Length ? name.Substring(0, name.Length - "Definition".Length) : name;
        }

        /// <summary>
        /// Reads a description: root element PackageDescription, every ConfigurationElement kind of this
        /// assembly known by its element name.
        /// </summary>
        internal static ConfigurationElement Read(Stream stream)
        {
            XmlAttributes elementAttributes = new XmlAttributes();
            foreach (Type type in typeof(ConfigurationElement).Assembly.GetTypes())
            {
                if (typeof(ConfigurationElement).IsAssignableFrom(type) && !type.IsAbstract && type.IsPublic)
                    elementAttributes.XmlElements.Add(new XmlElementAttribute(ElementName(type), type));
            }
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(ConfigurationElement), "Elements", elementAttributes);
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationElement), overrides, new Type[0], new XmlRootAttribute("PackageDescription"), null);
            return (ConfigurationElement)serializer.Deserialize(stream);
        }
    }

    /// <summary>
    /// The device configuration of a package: its definitions looked up by name.
    /// </summary>
    public class DeviceConfiguration
    {
        protected ConfigurationElement _Root;

        public DeviceConfiguration(ConfigurationElement root)
        {
            _Root = root;
        }

        public DeviceDefinition DeviceDefinition
        {
            get { return _Root.Elements.OfType<DeviceDefinition>().FirstOrDefault(); }
        }

        public IEnumerable<VariableDefinition> Variables
        {
            get { return _Root.Elements.OfType<VariableDefinition>(); }
        }

        public IEnumerable<FeatureDefinition> Features
        {
            get { return _Root.Elements.OfType<FeatureDefinition>(); }
        }

        public IEnumerable<FormatterDefinition> Formatters
        {
            get { return _Root.Elements.OfType<FormatterDefinition>(); }
        }

        public IEnumerable<StringDefinition> Strings
        {
            get { return _Root.Elements.OfType<StringDefinition>(); }
        }

        public VariableDefinition GetVariableDefinition(string name)
        {
            return Variables.FirstOrDefault(V => V.Name == name);
        }

        public EnumerationDefinition GetEnumeration(string name)
        {
            return _Root.Elements.OfType<EnumerationDefinition>().FirstOrDefault(E => E.Name == name);
        }

        public Section GetSection(string name)
        {
            return _Root.Elements.OfType<Section>().FirstOrDefault(S => S.Name == name);
        }

        public PrintDefinition GetPrintDefinition(string name)
        {
            return _Root.Elements.OfType<PrintDefinition>().FirstOrDefault(P => P.Name == name);
        }
    }
}

namespace uDPI.Common
{
    using uDPI.Configuration;

    /// <summary>
    /// Vendor, model and picture of the device.
    /// </summary>
    public class DeviceDefinition : ConfigurationElement
    {
        [XmlAttribute]
        public string VendorCode { get; set; }
        [XmlAttribute]
        public int DeviceModel { get; set; }
        [XmlAttribute]
        public uint LanguageId { get; set; }
        [XmlAttribute]
        public string Path { get; set; }
        /// <summary>Files of the package the UI uses (theme).</summary>
        [XmlElement("PackageInfo")]
        public PackageInfo PacakgeInfo { get; set; }
        [XmlElement("SupportedLanguages")]
        public SupportedLanguages SupportedLanguages { get; set; }
    }

    /// <summary>
    /// Package files the UI loads by name: Theme is the ResourceDictionary of the views.
    /// </summary>
    public class PackageInfo
    {
        [XmlAttribute]
        public string Theme { get; set; }
    }

    /// <summary>
    /// The languages the package has strings for.
    /// </summary>
    public class SupportedLanguages
    {
        [XmlElement("Language")]
        public List<Language> Lanuguages { get; set; } = new List<Language>();
    }

    /// <summary>
    /// A language: Code is the LCID as text ("1033"), Culture its culture name ("en-US").
    /// </summary>
    public class Language
    {
        [XmlAttribute]
        public string Code { get; set; }
        [XmlAttribute]
        public string Culture { get; set; }
    }

    /// <summary>
    /// A device parameter: its data type and, for a device parameter, its ISA100 object and attribute,
    /// byte position and length in the attribute, or (bit flag) the process item and bit that hold it.
    /// Command names the package's command class for that attribute (default: the plain ISA100 command).
    /// </summary>
    public class VariableDefinition : ConfigurationElement
    {
        [XmlAttribute]
        public string DataType { get; set; }
        [XmlAttribute]
        public string Enum { get; set; }
        [XmlAttribute]
        public string Unit { get; set; }
        [XmlAttribute]
        public string LowerLimit { get; set; }
        [XmlAttribute]
        public string UpperLimit { get; set; }
        [XmlAttribute]
        public string SpecialUnit { get; set; }
        /// <summary>The formatter that displays the value; empty for plain text.</summary>
        [XmlAttribute]
        public string Formatter { get; set; } = string.Empty;
        [XmlAttribute]
        public string DisplayFormat { get; set; }
        [XmlAttribute]
        public ushort ObjectId { get; set; }
        [XmlAttribute]
        public ushort AttributeId { get; set; }
        [XmlAttribute]
        public int Position { get; set; }
        [XmlAttribute]
        public int Length { get; set; }
        [XmlAttribute]
        public string ProcessItem { get; set; }
        [XmlAttribute]
        public int Bit { get; set; }
        [XmlAttribute]
        public string Command { get; set; }
        /// <summary>The process value a data item is taken from.</summary>
        [XmlAttribute]
        public string Source { get; set; }
        /// <summary>"Dynamic" for a value the device changes by itself.</summary>
        [XmlAttribute]
        public string StorageType { get; set; }
        /// <summary>Read from the device into the data set by an upload.</summary>
        [XmlAttribute]
        public bool Upload { get; set; }
    }

    public class EnumVariableDefinition : VariableDefinition
    {
    }

    public class ConditionalEnumVariableDefinition : VariableDefinition
    {
    }

    public class FixedUnitVariableDefinition : VariableDefinition
    {
    }

    public class PVUnitVariableDefinition : VariableDefinition
    {
    }

    public class SpecialUnitVariableDefinition : VariableDefinition
    {
    }

    public class GroupDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// Named values of an enumerated variable (children: EnumItem).
    /// </summary>
    public class EnumerationDefinition : ConfigurationElement
    {
    }

    public class ConditionalEnumerationDefinition : EnumerationDefinition
    {
    }

    public class EnumGroupDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// A value of an enumeration (Value, Label); ImageSource is the package image shown for it,
    /// NavigationWidget the widget a click on it opens.
    /// </summary>
    public class EnumItemDefinition : ConfigurationElement
    {
        [XmlAttribute]
        public string ImageSource { get; set; }
        [XmlAttribute]
        public string NavigationWidget { get; set; }
    }

    /// <summary>
    /// A named section (downloadSection, expressionSection).
    /// </summary>
    public class Section : ConfigurationElement
    {
    }

    /// <summary>
    /// An item naming a parameter.
    /// </summary>
    public class ItemDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// A value worked out from parameters (children: State).
    /// </summary>
    public class ExprCommandDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// A state of an expression: its Value when one of its items is set; states are tried by rising Priority.
    /// </summary>
    public class StateDefinition : ConfigurationElement
    {
        [XmlAttribute]
        public int Priority { get; set; }
    }

    /// <summary>
    /// A print page, named by its function id (children: PrintGroup).
    /// </summary>
    public class PrintDefinition : ConfigurationElement
    {
    }

    public class PrintGroupDefinition : ConfigurationElement
    {
    }

    public class PrintItemDefinition : ConfigurationElement
    {
    }

    /// <summary>
    /// A feature: the package class (Type) that decides whether the feature Name is enabled.
    /// </summary>
    public class FeatureDefinition : ConfigurationElement
    {
        [XmlAttribute]
        public string Type { get; set; }
    }

    /// <summary>
    /// A formatter: the package class (Type) that formats values of variables naming it.
    /// </summary>
    public class FormatterDefinition : ConfigurationElement
    {
        [XmlAttribute]
        public string Type { get; set; }
    }

    /// <summary>
    /// A resource string: Name is the key, Value the text.
    /// </summary>
    public class StringDefinition : ConfigurationElement
    {
    }
}
