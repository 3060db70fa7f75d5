// Stand-in for the Unity engine's WWW: file:// URLs read from disk, http(s) through HttpClient. A host that
// the code names is sent where the setting UNITY_HOSTS maps it ("api.example=127.0.0.1:PORT,..."); an
// unmapped host fails as it would with no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public static class Net
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static int inFlight;
        static readonly Dictionary<string, Task> lastToHost = new Dictionary<string, Task>();
        public static bool Busy { get { return Volatile.Read(ref inFlight) > 0; } }
        // While a request is in flight, frames keep to real time (at most 1/60 s each), as the network answers in real time.
        static Net() { Engine.BeforeFrame += () => { if (Busy) SpinWait.SpinUntil(() => !Busy, 16); }; }

        // The URL as it is sent here, or null when its host is not reachable (no network).
        public static string Resolve(string url)
        {
            var uri = new Uri(url);
            if (uri.IsLoopback) return url;
            foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                if (parts.Length == 2 && parts[0].Trim() == uri.Host)
                    return parts[1].Trim() == "" ? null : new UriBuilder(uri) { Scheme = "http", Host = parts[1].Split(':')[0], Port = parts[1].Contains(":") ? int.Parse(parts[1].Split(':')[1]) : 80 }.Uri.ToString();
            }
            return null;
        }

        // Sends a request; the result comes back as (status code, body, error) on a task.
        public static Task<(long code, byte[] body, string error)> Send(string url, IEnumerable<KeyValuePair<string, string>> form)
        {
            if (!url.Contains("://")) url = "http://" + url;   // as Unity, a URL without a scheme is http
            if (url.StartsWith("file://"))
            {
                var path = Uri.UnescapeDataString(new Uri(url).AbsolutePath);
                return Task.FromResult(File.Exists(path) ? (200L, File.ReadAllBytes(path), null) : (0L, new byte[0], "Couldn't open file " + path));
            }
            var target = Resolve(url);
            if (target == null) return Task.FromResult((0L, new byte[0], "Cannot resolve destination host"));
            Interlocked.Increment(ref inFlight);
            // Requests to one host go out one after another in the order sent, as over one connection.
            Task<(long code, byte[] body, string error)> task;
            string host = new Uri(target).Authority;
            lock (lastToHost)
            {
                Task before;
                lastToHost.TryGetValue(host, out before);
                lastToHost[host] = task = Task.Run(async () =>
            {
                try
                {
                    if (before != null) await before;
                    var response = form == null ? await client.GetAsync(target) : await client.PostAsync(target, new FormUrlEncodedContent(form));
                    var body = await response.Content.ReadAsByteArrayAsync();
                    return ((long)response.StatusCode, body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
                catch (Exception e) { return (0L, new byte[0], e.Message); }
            });
            }
            // Busy until the result is there to read.
            task.ContinueWith(_ => Interlocked.Decrement(ref inFlight), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return task;
        }
    }

    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<(long code, byte[] body, string error)> request;
        public readonly string url;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            request = Net.Send(url, form?.fields);
        }
        public bool isDone { get { return request.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// Progress stays fixed at 0.5 until the request completes in this stub, whereas Unity
        /// reports the download's real progress.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0.5f; } }
        public string error { get { return isDone ? request.Result.error : null; } }
        public byte[] bytes { get { return isDone ? request.Result.body : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        // As in Unity, what is not an image gives a small placeholder texture.
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (!t.LoadImage(bytes)) t = new Texture2D(8, 8);
                return t;
            }
        }
        /// <summary>
        /// Dispose does nothing in this stub and leaves the request running, whereas Unity's
        /// Dispose aborts a download still in progress.
        /// </summary>
        public void Dispose() { }
    }
}
