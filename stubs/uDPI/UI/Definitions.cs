// Stand-in for the device package runtime (uDPI), UI part: the UI definition elements (menus,
// widgets, controls) the package's PackageUI.xml holds and the controls read; each element kind
// is named in the XML after its class without "Definition". WPF-free.
using System.Collections.Generic;
using System.Xml.Serialization;
using uDPI.Configuration;
using uDPI.Relation;

namespace uDPI.Common
{
    /// <summary>
    /// A control of a widget layout. Type is the class the control factory creates.
    /// </summary>
    public class ControlDefinition : ConfigurationElement
    {
        [XmlAttribute] public string Type { get; set; }
        [XmlAttribute] public string DataItem { get; set; }
        [XmlAttribute] public bool Enabled { get; set; } = true;
        [XmlAttribute] public bool Visible { get; set; } = true;
        [XmlAttribute] public bool IsDefault { get; set; }
        [XmlAttribute] public bool IsDynamic { get; set; }
        [XmlAttribute] public bool LazyLoad { get; set; }
        [XmlAttribute] public int ElementIndex { get; set; } = -1;
        [XmlAttribute] public double Width { get; set; } = -1;
        [XmlAttribute] public double Height { get; set; } = -1;
        [XmlAttribute] public double MinWidth { get; set; }
        [XmlAttribute] public double MinHeight { get; set; }
        [XmlAttribute] public double MaxWidth { get; set; }
        [XmlAttribute] public string Margin { get; set; }
        [XmlAttribute] public string HorizontalAlignment { get; set; }
        [XmlAttribute] public string VerticalAlignment { get; set; }
        [XmlAttribute] public string EnableIf { get; set; }
    }

    public class ButtonDefinition : ControlDefinition
    {
        [XmlAttribute] public string Action { get; set; }
        [XmlAttribute] public string Tag { get; set; }
    }

    public class CheckBoxDefinition : ControlDefinition
    {
        [XmlAttribute] public bool AutoWrite { get; set; }
        [XmlAttribute] public string DefaultValue { get; set; }
    }

    public class RadioButtonDefinition : ControlDefinition
    {
        [XmlAttribute] public string GroupName { get; set; }
    }

    public class LayoutDefinition : ControlDefinition
    {
    }

    public class TabControlDefinition : ControlDefinition
    {
    }

    public class TabItemDefinition : ControlDefinition
    {
    }

    public class TabHeaderDefinition : ControlDefinition
    {
    }

    public class TabBodyDefinition : ControlDefinition
    {
    }

    public class ImageDefinition : ControlDefinition
    {
        [XmlAttribute] public string ImageSource { get; set; }
        [XmlAttribute] public string NavigationEvent { get; set; }
    }

    public class ImageStateDefinition : ControlDefinition
    {
        [XmlAttribute] public string DefaultState { get; set; }
    }

    /// <summary>
    /// A navigation entry; Widgets names the widgets (one tab each) it launches.
    /// </summary>
    public class MenuItemDefinition : ConfigurationElement
    {
        [XmlAttribute] public string SmallIconPath { get; set; }
        [XmlAttribute] public bool IsLauncher { get; set; }
        [XmlAttribute] public bool IsFirstInGroup { get; set; }
        [XmlAttribute] public string[] Widgets { get; set; }
    }

    /// <summary>
    /// A navigation node holding further menus and menu items.
    /// </summary>
    public class MenuDefinition : MenuItemDefinition
    {
    }

    /// <summary>
    /// The menus of one DTM function; Name is the menu name the BO hands the UI.
    /// </summary>
    public class MenuGroupDefinition : ConfigurationElement
    {
        [XmlAttribute] public string Mode { get; set; }
    }

    /// <summary>
    /// A widget: its layout (child elements), its mediators and its local items.
    /// </summary>
    public class WidgetDefinition : ConfigurationElement
    {
        [XmlElement("Mediator")] public List<MediatorDefinition> Mediators { get; set; } = new List<MediatorDefinition>();
        [XmlElement("Item")] public List<WidgetItemDefinition> Items { get; set; } = new List<WidgetItemDefinition>();
    }

    /// <summary>
    /// A page of a method widget: Type is the MethodPage class name in the package assembly.
    /// </summary>
    public class MethodPageDefinition : ConfigurationElement
    {
        [XmlAttribute] public string Type { get; set; }
    }

    /// <summary>
    /// A method (wizard) widget: its pages, the first one in FirstPage.
    /// </summary>
    public class MethodWidgetDefinition : WidgetDefinition
    {
        [XmlAttribute] public string FirstPage { get; set; }
        [XmlElement("Page")] public List<MethodPageDefinition> Pages { get; set; } = new List<MethodPageDefinition>();
    }
}

namespace uDPI.Relation
{
    /// <summary>
    /// A mediator of a widget: Type is the class name in the package assembly.
    /// </summary>
    public class MediatorDefinition
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Type { get; set; }
    }

    /// <summary>
    /// A data item local to a widget (not a device parameter).
    /// </summary>
    public class WidgetItemDefinition
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string DataType { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }
}
