// Stand-in for the Assets.Scripts namespace: src imports the namespace but uses no type from it.
namespace Assets.Scripts { internal static class NamespaceMarker { } }
