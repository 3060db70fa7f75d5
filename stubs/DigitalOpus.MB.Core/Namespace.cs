// Stand-in for Mesh Baker (DigitalOpus.MB.Core): src imports the namespace but uses no type from it.
namespace DigitalOpus.MB.Core { internal static class NamespaceMarker { } }
