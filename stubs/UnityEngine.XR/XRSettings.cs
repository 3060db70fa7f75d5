// Stand-in for the engine's XR settings: the device name and the enabled flag are kept; nothing renders.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static string loadedDeviceName { get; private set; } = "";
        public static bool enabled { get; set; }
        public static void LoadDeviceByName(string deviceName) { loadedDeviceName = deviceName; }
    }
}
