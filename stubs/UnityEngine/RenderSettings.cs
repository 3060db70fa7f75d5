// Stand-in for the Unity engine's RenderSettings: the scene's lighting values are kept; nothing is lit.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }
    }
}
