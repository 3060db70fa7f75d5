// Stand-in for the Stores namespace: src imports the namespace but uses no type from it.
namespace Stores { internal static class NamespaceMarker { } }
