// Replacement plumbing for the game's web servers: an HTTP server on 127.0.0.1 (a free port) that answers
// each form POST from a function, one request at a time. UNITY_HOSTS points the servers' host names here.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Servers
{
    public static class LoopbackHttp
    {
        // Starts serving; returns "127.0.0.1:PORT".
        public static string Start(Func<string, NameValueCollection, (int code, string body)> answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    string text;
                    using (var reader = new StreamReader(context.Request.InputStream)) text = reader.ReadToEnd();
                    (int code, string body) reply;
                    try { reply = answer(context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(text)); }
                    catch (Exception e) when (e is FormatException || e is ArgumentException) { reply = (400, "{\"error\":\"bad request\"}"); }
                    var bytes = Encoding.UTF8.GetBytes(reply.body);
                    context.Response.StatusCode = reply.code;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return "127.0.0.1:" + port;
        }
    }
}
