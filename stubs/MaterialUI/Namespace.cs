// Stand-in for MaterialUI: src imports the namespace but uses no type from it.
namespace MaterialUI { internal static class NamespaceMarker { } }
