// Stand-in for the Unity engine's Ping: the address goes where the setting UNITY_HOSTS maps it
// ("8.8.8.8=127.0.0.1:PORT") and the ping is done when a TCP connection there is accepted; an unmapped
// address, or one where nothing answers, is never done (no network). No ICMP is sent.
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        readonly Task<bool> answer;
        public Ping(string address)
        {
            var target = Net.Resolve("http://" + address + "/");
            if (target == null) { answer = Task.FromResult(false); return; }
            var uri = new System.Uri(target);
            answer = Task.Run(async () =>
            {
                try { using (var tcp = new TcpClient()) { await tcp.ConnectAsync(uri.Host, uri.Port).WaitAsync(System.TimeSpan.FromSeconds(5)); return true; } }
                catch (System.Exception) { return false; }
            });
        }
        public bool isDone { get { return answer.IsCompleted && answer.Result; } }
    }
}
