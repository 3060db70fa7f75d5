// Stand-in for the Unity engine's Ping: the address goes where the setting UNITY_HOSTS maps it
// ("8.8.8.8=127.0.0.1:PORT") and the ping is done when a TCP connection there is accepted within a second
// (waited for at once, since game time runs faster than real time); an unmapped address, or one where
// nothing answers, is never done (no network). No ICMP is sent.
using System.Net.Sockets;

namespace UnityEngine
{
    public sealed class Ping
    {
        public bool isDone { get; private set; }
        public Ping(string address)
        {
            var target = Net.Resolve("http://" + address + "/");
            if (target == null) return;
            var uri = new System.Uri(target);
            try { using (var tcp = new TcpClient()) isDone = tcp.ConnectAsync(uri.Host, uri.Port).Wait(1000); }
            catch (System.AggregateException) { }
        }
    }
}
