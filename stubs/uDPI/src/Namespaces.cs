// Stand-in for the device package runtime (uDPI): namespaces that package files import but whose types no project code uses.
// A namespace exists for the compiler only through a type in it, so each holds one internal marker.
namespace uDPI.BoilerPlate { internal static class NamespaceMarker { } }
namespace uDPI.Diagnostics { internal static class NamespaceMarker { } }
namespace uDPI.Converters { internal static class NamespaceMarker { } }
namespace uDPI.ISA100.Controls { internal static class NamespaceMarker { } }
namespace uDPI.ISA100.Formatters { internal static class NamespaceMarker { } }
namespace uDPI.ISA100.Mediators { internal static class NamespaceMarker { } }
namespace uDPI.ISA100.Widgets { internal static class NamespaceMarker { } }
namespace uDPI.DataTypes.DataParsers { internal static class NamespaceMarker { } }
