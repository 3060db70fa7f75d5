// Stand-in for the Unity engine's UnityWebRequest: sent through the same network stand-in as WWW
// (file:// from disk, hosts mapped by UNITY_HOSTS, an unmapped host fails as with no network).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        readonly List<KeyValuePair<string, string>> form;
        long code;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return code >= 400; } }

        UnityWebRequest(string url, List<KeyValuePair<string, string>> form) { this.url = url; this.form = form; }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData.fields); }

        public AsyncOperation Send()
        {
            var op = new AsyncOperation();
            Net.Send(url, form).ContinueWith(t =>
            {
                code = t.Result.code;
                error = t.Result.error;
                isNetworkError = code == 0;
                downloadHandler.data = t.Result.body;
                op.Complete();
            }, System.Threading.Tasks.TaskScheduler.Current);
            return op;
        }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which frees the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }
}
