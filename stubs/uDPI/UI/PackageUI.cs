// Stand-in for the device package runtime (uDPI), UI part: the package's UI definition
// (embedded file PackageUI.xml) read with XmlSerializer. WPF-free.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Localization;

namespace uDPI.Localization
{
    /// <summary>A package string (res_* key) in one language.</summary>
    public class PackageString
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlText] public string Value { get; set; }
    }

    /// <summary>The package strings of one language (LCID, e.g. 1033).</summary>
    public class PackageStrings
    {
        [XmlAttribute] public string Language { get; set; }
        [XmlElement("String")] public List<PackageString> Strings { get; set; } = new List<PackageString>();
    }

}

namespace uDPI.UI
{
    /// <summary>A package file (theme, image) given by name; its text is its content.</summary>
    public class PackageFile
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlText] public string Content { get; set; }
    }

    /// <summary>
    /// The root of PackageUI.xml: strings, files, menu groups, widgets and method widgets.
    /// </summary>
    [XmlRoot("PackageUI")]
    public class PackageUI : IUIConfiguration
    {
        public const string ResourceName = "PackageUI.xml";

        [XmlElement("Strings")] public List<PackageStrings> Strings { get; set; } = new List<PackageStrings>();
        [XmlArray("Files"), XmlArrayItem("File")] public List<PackageFile> Files { get; set; } = new List<PackageFile>();
        [XmlElement("MenuGroup")] public List<MenuGroupDefinition> MenuGroups { get; set; } = new List<MenuGroupDefinition>();
        [XmlElement("Widget", typeof(WidgetDefinition))]
        [XmlElement("MethodWidget", typeof(MethodWidgetDefinition))]
        public List<WidgetDefinition> Widgets { get; set; } = new List<WidgetDefinition>();

        /// <summary>
        /// Reads the UI definition from the stream of the embedded PackageUI.xml.
        /// </summary>
        public static PackageUI Load(Stream stream)
        {
            XmlAttributes elementAttributes = new XmlAttributes();
            foreach (Type type in typeof(ConfigurationElement).Assembly.GetTypes())
            {
                if (typeof(ConfigurationElement).IsAssignableFrom(type) && !type.IsAbstract && type.IsPublic)
                    elementAttributes.XmlElements.Add(new XmlElementAttribute(ConfigurationElement.ElementName(type), type));
            }
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(ConfigurationElement), "Elements", elementAttributes);
            return (PackageUI)new XmlSerializer(typeof(PackageUI), overrides).Deserialize(stream);
        }

        public MenuGroupDefinition GetMenuGroupDefinition(string menuName)
        {
            return MenuGroups.Find(G => G.Name == menuName);
        }

        /// <summary>
        /// The first menu item of that name in any menu group, at any depth.
        /// </summary>
        public MenuItemDefinition GetMenuItemDefinition(string menuName)
        {
            foreach (MenuGroupDefinition group in MenuGroups)
            {
                MenuItemDefinition item = FindMenuItem(group.Elements, menuName);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        public WidgetDefinition GetWidgetDefinition(string widgetName)
        {
            return Widgets.Find(W => W.Name == widgetName);
        }

        /// <summary>
        /// The string of that key in the given language, or null when the package lacks it.
        /// </summary>
        public string GetString(string language, string key)
        {
            PackageStrings strings = Strings.Find(S => S.Language == language);
            PackageString value = strings == null ? null : strings.Strings.Find(S => S.Name == key);
            return value == null ? null : value.Value;
        }

        /// <summary>
        /// The content of the package file of that name (UTF-8), or null when the package lacks it.
        /// </summary>
        public Stream GetFileStream(string fileName)
        {
            PackageFile file = Files.Find(F => F.Name == fileName);
            return file == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(file.Content ?? string.Empty));
        }

        private static MenuItemDefinition FindMenuItem(IEnumerable<ConfigurationElement> elements, string menuName)
        {
            foreach (ConfigurationElement element in elements)
            {
                MenuItemDefinition item = element as MenuItemDefinition;
                if (item == null)
                {
                    continue;
                }
                if (item.Name == menuName && !(item is MenuDefinition))
                {
                    return item;
                }
                MenuItemDefinition child = FindMenuItem(item.Elements, menuName);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
