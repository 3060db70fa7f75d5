// Stand-in for the engine's location service (Input.location): running once the GPS stand-in
// (GoShared.LocationManager) has a fix from the player's `location` command.
namespace UnityEngine
{
    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public class LocationService
    {
        public LocationServiceStatus status { get; internal set; }
    }

    public static partial class Input
    {
        public static LocationService location { get; } = new LocationService();
    }
}
