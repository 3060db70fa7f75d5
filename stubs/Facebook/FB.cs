// Stand-in for the Facebook SDK (sign-in and Graph API): answers from the setting FACEBOOK_USER, a JSON file {"id","name","email","friends":[{"id","name"}]}; without it login is cancelled. The login is kept on the device (persistentDataPath/facebook/login.json) from login to LogOut and restored by Init. Callbacks come on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using StbImageWriteSharp;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult { }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }

        internal AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
    }

    internal class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public AccessToken AccessToken { get; set; }

        internal Result(object body)
        {
            RawResult = JsonText.Write(body);
            ResultDictionary = body as Dictionary<string, object>;
        }
    }

    public static class FB
    {
        static Dictionary<string, object> user; // the logged-in user as read from FACEBOOK_USER
        static readonly Dictionary<string, Dictionary<string, object>> tokens = new Dictionary<string, Dictionary<string, object>>();

        // A new start of the player: not initialised; the login kept on the device comes back at Init, as the SDK's access token does.
        static FB() { UnityEngine.Engine.ResetActions.Add(() => { IsInitialized = false; user = null; AccessToken.CurrentAccessToken = null; }); }

        static string LoginFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook", "login.json"); } }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return user != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            // onHideUnity is never called in this stub; the SDK calls it when its own dialogs
            // cover the game and again when they close.
            Firebase.Later.Post(() =>
            {
                IsInitialized = true;
                var kept = File.Exists(LoginFile) ? JsonText.Parse(File.ReadAllText(LoginFile)) as Dictionary<string, object> : null;
                if (kept != null) LogIn(kept["token"].ToString(), (Dictionary<string, object>)kept["user"]);
                if (onInitComplete != null) onInitComplete();
            });
        }

        /// <summary>
        /// Does nothing in this stub; the SDK logs an app-activation event for the app here.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            List<string> granted = (permissions ?? new[] { "public_profile" }).ToList();
            Firebase.Later.Post(() =>
            {
                Result r;
                string file = Environment.GetEnvironmentVariable("FACEBOOK_USER");
                if (string.IsNullOrEmpty(file))
                {
                    r = new Result(new Dictionary<string, object> { { "cancelled", true } }) { Cancelled = true };
                }
                else
                {
                    Dictionary<string, object> u = null;
                    try { u = JsonText.Parse(File.ReadAllText(file)) as Dictionary<string, object>; } catch (Exception) { }
                    if (u == null || !u.ContainsKey("id"))
                    {
                        r = new Result(null) { Error = "FACEBOOK_USER: cannot read a user from " + file };
                    }
                    else
                    {
                        string token = "EAA" + Guid.NewGuid().ToString("N");
                        LogIn(token, u);
                        Directory.CreateDirectory(Path.GetDirectoryName(LoginFile));
                        File.WriteAllText(LoginFile, JsonText.Write(new Dictionary<string, object> { { "token", token }, { "user", u } }));
                        // Every requested permission comes back granted and none declined, whereas
                        // in the SDK the user can turn some of them down.
                        r = new Result(new Dictionary<string, object> { { "access_token", token }, { "user_id", u["id"].ToString() },
                            { "granted_permissions", granted }, { "declined_permissions", new List<object>() } }) { AccessToken = AccessToken.CurrentAccessToken };
                    }
                }
                if (callback != null) callback(r);
            });
        }

        static void LogIn(string token, Dictionary<string, object> u)
        {
            lock (tokens) tokens[token] = u;
            user = u;
            AccessToken.CurrentAccessToken = new AccessToken(token, u["id"].ToString());
        }

        public static void LogOut()
        {
            user = null;
            AccessToken.CurrentAccessToken = null;
            if (File.Exists(LoginFile)) File.Delete(LoginFile);
        }

        // The Facebook user a token was given to (what Firebase Auth asks Facebook when signing in with it).
        internal static Dictionary<string, object> UserOfToken(string token)
        {
            lock (tokens)
            {
                Dictionary<string, object> u;
                return token != null && tokens.TryGetValue(token, out u) ? u : null;
            }
        }

        // Graph API: /me?fields=..., /me/friends, /{id}/picture?type=...&redirect=false for the user and the user's friends.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // method and formData are ignored here, so every call is answered as a read of the
            // stub's user data; the SDK sends the request to the Graph API with that method and
            // form.
            Dictionary<string, object> me = user;
            Firebase.Later.Post(() =>
            {
                Result r = Graph(me, query ?? "");
                if (callback != null) callback(r);
            });
        }

        static Result Graph(Dictionary<string, object> me, string query)
        {
            if (me == null) return Fail("An active access token must be used to query information about the current user.");
            string path = query, qs = "";
            int q = query.IndexOf('?');
            if (q >= 0) { path = query.Substring(0, q); qs = query.Substring(q + 1); }
            var args = qs.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(a => a.Split('=', 2))
                .ToDictionary(a => Uri.UnescapeDataString(a[0]), a => a.Length > 1 ? Uri.UnescapeDataString(a[1]) : "");
            string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (seg.Length == 0) return Fail("(#100) Unknown path components: " + path);
            var friends = (me.TryGetValue("friends", out object f) ? f as List<object> : null) ?? new List<object>();
            string id = seg[0] == "me" ? me["id"].ToString() : seg[0];
            Dictionary<string, object> who = id == me["id"].ToString() ? me
                : friends.OfType<Dictionary<string, object>>().FirstOrDefault(x => x.ContainsKey("id") && x["id"].ToString() == id);
            if (who == null) return Fail("(#803) Some of the aliases you requested do not exist: " + seg[0]);
            if (seg.Length == 1)
            {
                string fields;
                if (!args.TryGetValue("fields", out fields)) fields = "id,name";
                var body = new Dictionary<string, object>();
                foreach (string field in fields.Split(',', StringSplitOptions.RemoveEmptyEntries))
                    if (field != "friends" && who.ContainsKey(field)) body[field] = who[field];
                return new Result(body);
            }
            if (seg.Length == 2 && seg[1] == "friends" && who == me)
            {
                var data = friends.OfType<Dictionary<string, object>>()
                    .Select(x => (object)new Dictionary<string, object> { { "id", x["id"].ToString() }, { "name", x.ContainsKey("name") ? x["name"] : "" } }).ToList();
                return new Result(new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", (long)data.Count } } } });
            }
            if (seg.Length == 2 && seg[1] == "picture")
            {
                string type;
                if (!args.TryGetValue("type", out type)) type = "normal";
                int size = type == "large" ? 200 : type == "normal" ? 100 : 50;
                // The URL points at a local grey PNG file, and redirect=false is not read, so the
                // JSON form always comes back; Facebook gives the web address of the user's
                // profile picture.
                string url = new Uri(BlankPicture(id + "_" + size, size)).ToString();
                return new Result(new Dictionary<string, object> { { "data", new Dictionary<string, object> {
                    { "height", (long)size }, { "is_silhouette", true }, { "url", url }, { "width", (long)size } } } });
            }
            return Fail("(#100) Unknown path components: /" + string.Join("/", seg.Skip(1)));
        }

        static Result Fail(string message) { return new Result(null) { Error = message }; }

        // A plain grey square PNG (the silhouette picture), written once under persistentDataPath/facebook.
        static string BlankPicture(string name, int size)
        {
            string file = Path.GetFullPath(Path.Combine(UnityEngine.Application.persistentDataPath, "facebook", name + ".png"));
            if (File.Exists(file)) return file;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] pixels = Enumerable.Repeat((byte)200, size * size * 3).ToArray();
            using (var s = File.Create(file)) new ImageWriter().WritePng(pixels, size, size, ColorComponents.RedGreenBlue, s);
            return file;
        }
    }
}
