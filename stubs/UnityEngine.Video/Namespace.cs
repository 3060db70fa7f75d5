// Stand-in for the engine's Video module: src imports the namespace (UIManager.cs) without naming a type from it.
namespace UnityEngine.Video { internal static class NamespaceMarker { } }
