// Stand-in for the serial number check server (serials.example/api/1.0/serialnumber/check): a licence
// check, so it refuses every serial number, whatever the key, product or date.
namespace Servers
{
    public static class SerialServer
    {
        static string address;
        public static string Start()
        {
            lock (typeof(SerialServer))
                return address ?? (address = LoopbackHttp.Start((path, form) => path.EndsWith("/serialnumber/check")
                    ? (200, "{\"status\":false,\"message\":\"serial number not valid\"}")
                    : (404, "{\"error\":\"not found\"}")));
        }
    }
}
