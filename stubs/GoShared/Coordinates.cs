// Replacement for GoMap's Coordinates (GoShared): real latitude/longitude maths, and the conversion to and
// from world positions in metres around the map's origin (east = +x, north = +z).
using System;
using UnityEngine;

namespace GoShared
{
    [Serializable]
    public class Coordinates
    {
        const double EarthRadius = 6378137.0;
        // The world's origin: the first location the GPS reports (LocationManager sets it).
        public static Coordinates worldOrigin = new Coordinates(0, 0);
        public double latitude;
        public double longitude;

        public Coordinates(double lat, double lon) { latitude = lat; longitude = lon; }

        static double Rad(double deg) { return deg * Math.PI / 180.0; }

        // Great-circle distance in metres.
        public float DistanceFromPoint(Coordinates pt)
        {
            double dLat = Rad(pt.latitude - latitude), dLon = Rad(pt.longitude - longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(latitude)) * Math.Cos(Rad(pt.latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return (float)(2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }

        public Vector3 convertCoordinateToVector() { return convertCoordinateToVector(0); }
        public Vector3 convertCoordinateToVector(float y)
        {
            double x = Rad(longitude - worldOrigin.longitude) * EarthRadius * Math.Cos(Rad(worldOrigin.latitude));
            double z = Rad(latitude - worldOrigin.latitude) * EarthRadius;
            return new Vector3((float)x, y, (float)z);
        }
        public static Coordinates convertVectorToCoordinates(Vector3 vector)
        {
            double lat = worldOrigin.latitude + vector.z / EarthRadius * 180.0 / Math.PI;
            double lon = worldOrigin.longitude + vector.x / (EarthRadius * Math.Cos(Rad(worldOrigin.latitude))) * 180.0 / Math.PI;
            return new Coordinates(lat, lon);
        }
        public override bool Equals(object obj)
        {
            var c = obj as Coordinates;
            return c != null && c.latitude == latitude && c.longitude == longitude;
        }
        public override int GetHashCode() { return latitude.GetHashCode() ^ longitude.GetHashCode(); }
    }
}
