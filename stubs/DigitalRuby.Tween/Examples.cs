// Stand-in for DigitalRuby.Tween's Examples namespace: src imports it (CameraFollow.cs) but uses no type from it.
namespace DigitalRuby.Tween.Examples { internal static class NamespaceMarker { } }
