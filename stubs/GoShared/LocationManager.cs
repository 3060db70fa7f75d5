// Stand-in for GoMap's LocationManager (the device's GPS): it reports the location that the player's
// `location LAT LNG` command sets; the first location a manager gets is the map's origin.
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace GoShared
{
    public class GOLocationEvent : UnityEvent<Coordinates> { }

    public class LocationManager : MonoBehaviour
    {
        // The device's last fix (null before the first), kept across scenes as the GPS keeps it.
        static Coordinates device;
        public Coordinates currentLocation;
        public GOLocationEvent onOriginSet = new GOLocationEvent();
        public GOLocationEvent onLocationChanged = new GOLocationEvent();
        bool originSet;

        static LocationManager() { Engine.ResetActions.Add(() => { device = null; Input.location.status = LocationServiceStatus.Stopped; }); }

        // The GPS reports its fix once the scene's scripts have started.
        IEnumerator Start()
        {
            yield return null;
            if (device != null) Report(device);
        }

        public static void SetDeviceLocation(Coordinates location)
        {
            device = location;
            Input.location.status = LocationServiceStatus.Running;
            foreach (var m in FindObjectsOfType<LocationManager>()) if (m.isActiveAndEnabled) m.Report(location);
        }

        void Report(Coordinates location)
        {
            currentLocation = location;
            if (!originSet)
            {
                originSet = true;
                Coordinates.worldOrigin = location;
                onOriginSet.Invoke(location);
            }
            onLocationChanged.Invoke(location);
        }
    }
}
