// Stand-in for UnityEngine.Assertions: src imports the namespace but uses no type from it.
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
