// Replacement for the item map server (api.example/api/1.0/illuminate): initialize scatters the items of its
// catalogue (catalogue.txt: name, probability) around a point and keeps them; nearby answers the kept items
// within a radius; free answers one catalogue item (name and probability only).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Servers
{
    public static class ItemMapServer
    {
        public class Item { public string name; public double lat, lng; public int probability; }
        const double EarthRadius = 6378137.0;
        // Items lie 10 to 45 m from the point; an area with items within 45 m is already initialised.
        const double Near = 10, Far = 45;
        static readonly List<Item> items = new List<Item>();
        static readonly Random pick = new Random(1);
        static List<(string name, int probability)> catalogue;
        static string address;

        public static string Start()
        {
            lock (items)
            {
                if (address != null) return address;
                using (var reader = new StreamReader(typeof(ItemMapServer).Assembly.GetManifestResourceStream("Servers.catalogue.txt")))
                    catalogue = reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                        .Select(l => l.Split(',')).Select(p => (p[0].Trim(), int.Parse(p[1]))).ToList();
                return address = LoopbackHttp.Start(Answer);
            }
        }

        static double Number(NameValueCollection form, string name)
        {
            return double.Parse(form[name] ?? throw new ArgumentException(name), CultureInfo.InvariantCulture);
        }
        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
        static string Json(IEnumerable<Item> list, bool located)
        {
            return "{\"data\":{\"items\":[" + string.Join(",", list.Select(i => "{\"name\":\"" + i.name + "\"," + (located
                ? string.Format(CultureInfo.InvariantCulture, "\"lat\":{0:R},\"lng\":{1:R},", i.lat, i.lng) : "") + "\"probability\":" + i.probability + "}")) + "]}}";
        }

        static (int, string) Answer(string path, NameValueCollection form)
        {
            if (string.IsNullOrEmpty(form["key"])) return (401, "{\"error\":\"an API key is required\"}");
            lock (items)
            {
                switch (path.Substring(path.LastIndexOf('/') + 1))
                {
                    case "initialize":
                        double lat = Number(form, "lat"), lng = Number(form, "lng");
                        if (!items.Any(i => Distance(lat, lng, i.lat, i.lng) <= Far)) Scatter(lat, lng);
                        return (200, Json(items.Where(i => Distance(lat, lng, i.lat, i.lng) <= Far), true));
                    case "nearby":
                        double latitude = Number(form, "lat"), longitude = Number(form, "lng"), radius = Number(form, "radius");
                        return (200, Json(items.Where(i => Distance(latitude, longitude, i.lat, i.lng) <= radius), true));
                    case "free":
                        var c = catalogue[pick.Next(catalogue.Count)];
                        return (200, Json(new[] { new Item { name = c.name, probability = c.probability } }, false));
                }
            }
            return (404, "{\"error\":\"not found\"}");
        }

        // The same point gives the same places (a generator seeded by the point).
        static void Scatter(double lat, double lng)
        {
            var random = new Random(BitConverter.DoubleToInt64Bits(lat).GetHashCode() ^ BitConverter.DoubleToInt64Bits(lng).GetHashCode());
            var log = new StringBuilder("item map server: initialised around " + Format(lat, lng) + ":");
            foreach (var (name, probability) in catalogue)
            {
                double bearing = random.NextDouble() * 2 * Math.PI, metres = Near + random.NextDouble() * (Far - Near);
                double iLat = lat + metres * Math.Cos(bearing) / EarthRadius * 180 / Math.PI;
                double iLng = lng + metres * Math.Sin(bearing) / (EarthRadius * Math.Cos(lat * Math.PI / 180)) * 180 / Math.PI;
                items.Add(new Item { name = name, lat = iLat, lng = iLng, probability = probability });
                log.Append(" " + name + " " + Format(iLat, iLng) + " (" + metres.ToString("0") + " m)");
            }
            Console.WriteLine(log);
        }
        static string Format(double lat, double lng) { return lat.ToString("0.000000", CultureInfo.InvariantCulture) + " " + lng.ToString("0.000000", CultureInfo.InvariantCulture); }
    }
}
