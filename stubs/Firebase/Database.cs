// Replacement for Firebase Realtime Database: an in-memory JSON tree with references, push ids, queries, transactions and listeners; the setting FIREBASE_DB_FILE keeps it in a JSON file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiniJSON;

namespace Firebase.Database
{
    // The store. A node is null (absent), a leaf (string, long, double, bool) or a Dictionary<string, object> that is never
    // empty. All access goes under Sync. Snapshots get their own copies.
    internal static class Db
    {
        internal static readonly object Sync = new object();
        static object root;
        static Dictionary<string, object> accounts = new Dictionary<string, object>();
        static string file; // the FIREBASE_DB_FILE the tree was loaded from
        static bool loaded;
        static readonly List<Listener> listeners = new List<Listener>();
        static readonly char[] Bad = { '.', '#', '$', '[', ']', '/' };
        const string AuthSection = ".auth"; // a key the database itself can never hold ('.' is not allowed)

        // A new start of the player (Engine.Reset): listeners go, the tree is read again from the file (or starts empty).
        static Db()
        {
            UnityEngine.Engine.ResetActions.Add(() =>
            {
                lock (Sync)
                {
                    foreach (Listener l in listeners) l.active = false;
                    listeners.Clear();
                    loaded = false;
                }
            });
        }

        // Loads the tree at first use, and again whenever the setting names another file.
        static void Load()
        {
            string f = Environment.GetEnvironmentVariable("FIREBASE_DB_FILE");
            if (f == "") f = null;
            if (loaded && f == file) return;
            loaded = true;
            file = f;
            root = null;
            accounts = new Dictionary<string, object>();
            if (f == null || !File.Exists(f)) return;
            var all = JsonText.Parse(File.ReadAllText(f)) as Dictionary<string, object>;
            if (all == null) return;
            object a;
            if (all.TryGetValue(AuthSection, out a) && a is Dictionary<string, object>) accounts = (Dictionary<string, object>)a;
            all.Remove(AuthSection);
            root = Normalize(all);
        }

        static void Save()
        {
            if (file == null) return;
            var all = root is Dictionary<string, object> ? new Dictionary<string, object>((Dictionary<string, object>)root) : new Dictionary<string, object>();
            if (accounts.Count > 0) all[AuthSection] = accounts;
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonText.Write(all));
            File.Move(tmp, file, true);
        }

        internal static object Get(string[] path) { lock (Sync) { Load(); return Get(root, path); } }

        internal static object Get(object node, string[] path, int from = 0)
        {
            for (int i = from; i < path.Length && node != null; i++)
            {
                object c = null;
                var d = node as Dictionary<string, object>;
                if (d != null) d.TryGetValue(path[i], out c);
                node = c;
            }
            return node;
        }

        // Writes several (path, normalized value) pairs as one change, then saves and tells the listeners.
        internal static void Write(IEnumerable<KeyValuePair<string[], object>> writes)
        {
            lock (Sync)
            {
                Load();
                foreach (var w in writes) root = SetIn(root, w.Key, 0, w.Value);
                Save();
                Notify();
            }
        }

        internal static void Write(string[] path, object value) { Write(new[] { new KeyValuePair<string[], object>(path, value) }); }

        // Sets value at path below node; empty objects vanish, so removing the last child removes the parent.
        internal static object SetIn(object node, string[] p, int i, object v)
        {
            if (i == p.Length) return v;
            var d = node as Dictionary<string, object>;
            if (d == null)
            {
                if (v == null) return node;
                d = new Dictionary<string, object>();
            }
            object c;
            d.TryGetValue(p[i], out c);
            object n = SetIn(c, p, i + 1, v);
            if (n == null) d.Remove(p[i]); else d[p[i]] = n;
            return d.Count == 0 ? null : d;
        }

        // Auth's accounts: uid -> { email, password (hash), facebookId, displayName }.
        internal static T WithAccounts<T>(Func<Dictionary<string, object>, T> f, bool save = true)
        {
            lock (Sync)
            {
                Load();
                T r = f(accounts);
                if (save) Save();
                return r;
            }
        }

        internal static string[] Path(string s)
        {
            if (s == null) throw new ArgumentNullException("pathString");
            string[] p = s.Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (string k in p) CheckKey(k);
            return p;
        }

        static string CheckKey(string k)
        {
            if (k.Length == 0 || k.IndexOfAny(Bad) >= 0 || k.Any(c => c < 32 || c == 127))
                throw new FirebaseException("Invalid Firebase Database path: " + k + ". Firebase Database paths must not contain '.', '#', '$', '[', or ']'");
            return k;
        }

        // The game's value as a tree node: numbers become long (whole) or double, lists become objects keyed "0","1",...
        internal static object Normalize(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case float f: return Number(double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                case double d: return Number(d);
                case decimal m: return Number((double)m);
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: return Convert.ToInt64(v);
                case IDictionary dict:
                {
                    var n = new Dictionary<string, object>();
                    foreach (DictionaryEntry e in dict)
                    {
                        object c = Normalize(e.Value);
                        if (c != null) n[CheckKey(Convert.ToString(e.Key, CultureInfo.InvariantCulture))] = c;
                    }
                    return n.Count == 0 ? null : n;
                }
                case IEnumerable list:
                {
                    var n = new Dictionary<string, object>();
                    int i = 0;
                    foreach (object e in list)
                    {
                        object c = Normalize(e);
                        if (c != null) n[i.ToString(CultureInfo.InvariantCulture)] = c;
                        i++;
                    }
                    return n.Count == 0 ? null : n;
                }
            }
            throw new FirebaseException("Invalid type " + v.GetType().Name + " for a Firebase Database value");
        }

        static object Number(double d)
        {
            if (Math.Floor(d) == d && Math.Abs(d) < 9007199254740992.0) return (long)d;
            return d;
        }

        internal static object Clone(object n)
        {
            var d = n as Dictionary<string, object>;
            if (d == null) return n;
            var c = new Dictionary<string, object>(d.Count);
            foreach (var kv in d) c[kv.Key] = Clone(kv.Value);
            return c;
        }

        // What the game reads: a leaf as is, an object as a new Dictionary in key order (or in the given order),
        // or as a List when its keys are array indexes (Firebase's rule: all keys are integers and max < 2 * count).
        internal static object ToPublic(object n, List<string> order = null)
        {
            var d = n as Dictionary<string, object>;
            if (d == null) return n;
            int max = -1;
            bool array = true;
            foreach (string k in d.Keys)
            {
                int i;
                if (!IntKey(k, out i) || i < 0) { array = false; break; }
                if (i > max) max = i;
            }
            if (array && max < 2 * d.Count)
            {
                var l = new List<object>(new object[max + 1]);
                foreach (var kv in d) l[int.Parse(kv.Key, CultureInfo.InvariantCulture)] = ToPublic(kv.Value);
                return l;
            }
            var r = new Dictionary<string, object>();
            foreach (string k in order ?? SortedKeys(d)) r[k] = ToPublic(d[k]);
            return r;
        }

        internal static List<string> SortedKeys(Dictionary<string, object> d)
        {
            var keys = d.Keys.ToList();
            keys.Sort(KeyCompare);
            return keys;
        }

        static bool IntKey(string k, out int v)
        {
            return int.TryParse(k, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v) && v.ToString(CultureInfo.InvariantCulture) == k;
        }

        // Firebase key order: keys that are 32-bit integers first, numerically; then the rest as strings.
        internal static int KeyCompare(string a, string b)
        {
            int x, y;
            bool ia = IntKey(a, out x), ib = IntKey(b, out y);
            if (ia && ib) return x.CompareTo(y);
            if (ia != ib) return ia ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }

        // Firebase value order: null, false, true, numbers, strings, objects.
        static int Rank(object v)
        {
            if (v == null) return 0;
            if (v is bool) return (bool)v ? 2 : 1;
            if (v is long || v is double) return 3;
            return v is string ? 4 : 5;
        }

        internal static int ValueCompare(object a, object b)
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            if (ra == 3) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (ra == 4) return string.CompareOrdinal((string)a, (string)b);
            return 0;
        }

        internal class Listener
        {
            public Query query;
            public Delegate handler;
            public bool active = true;
            public string lastJson;
            public HashSet<string> keys;
        }

        internal static void Listen(Query q, Delegate handler)
        {
            if (handler == null) return;
            lock (Sync)
            {
                Load();
                var l = new Listener { query = q, handler = handler };
                listeners.Add(l);
                Fire(l, true);
            }
        }

        internal static void Unlisten(Query q, Delegate handler)
        {
            lock (Sync)
            {
                Listener l = listeners.FirstOrDefault(x => x.query.Id == q.Id && Equals(x.handler, handler));
                if (l == null) return;
                l.active = false;
                listeners.Remove(l);
            }
        }

        static void Notify()
        {
            foreach (Listener l in listeners.ToList()) Fire(l, false);
        }

        // Posts the listener's events for the current tree: ValueChanged when the value differs from what it last saw
        // (always at first), ChildAdded for each child that was not in its result before.
        static void Fire(Listener l, bool first)
        {
            DataSnapshot snap = l.query.Snap();
            Query sender = l.query;
            var onValue = l.handler as EventHandler<ValueChangedEventArgs>;
            if (onValue != null)
            {
                string json = snap.GetRawJsonValue();
                if (!first && json == l.lastJson) return;
                l.lastJson = json;
                Later.Post(() => { if (l.active) onValue(sender, new ValueChangedEventArgs(snap)); });
                return;
            }
            var onChild = (EventHandler<ChildChangedEventArgs>)l.handler;
            var now = new HashSet<string>();
            foreach (DataSnapshot c in snap.Children)
            {
                now.Add(c.Key);
                if (l.keys != null && l.keys.Contains(c.Key)) continue;
                DataSnapshot child = c;
                Later.Post(() => { if (l.active) onChild(sender, new ChildChangedEventArgs(child)); });
            }
            l.keys = now;
        }

        // Runs a call's work now; the task comes back completed, or faulted with the error.
        internal static Task Run(Action work)
        {
            // Firebase completes these tasks after its server answers; here the write, with its
            // save and listener notification, has already happened, and the task comes back
            // complete or faulted.
            try { work(); return Task.CompletedTask; }
            catch (Exception e) { return Task.FromException(e); }
        }
    }

    // Firebase push ids: 8 characters of milliseconds then 12 random ones, in an alphabet whose ordinal order is its
    // index order, so keys sort by time; within one millisecond the random part counts up.
    internal static class PushId
    {
        const string Chars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        static long lastTime;
        static readonly int[] last = new int[12];
        static readonly Random rng = new Random();

        internal static string Next()
        {
            lock (last)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (now <= lastTime)
                {
                    now = lastTime;
                    int i = 11;
                    while (i >= 0 && last[i] == 63) last[i--] = 0;
                    if (i >= 0) last[i]++;
                }
                else
                {
                    for (int i = 0; i < 12; i++) last[i] = rng.Next(64);
                }
                lastTime = now;
                var c = new char[20];
                for (int i = 7; i >= 0; i--) { c[i] = Chars[(int)(now % 64)]; now /= 64; }
                for (int i = 0; i < 12; i++) c[8 + i] = Chars[last[i]];
                return new string(c);
            }
        }
    }

    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        public DatabaseReference RootReference { get { return new DatabaseReference(new string[0]); } }
        public DatabaseReference GetReference(string path) { return new DatabaseReference(Db.Path(path)); }
    }

    public class Query
    {
        enum Order { None, Child, Key, Value }

        internal readonly string[] path;
        Order order;
        string[] orderPath;
        object start, end;
        bool hasStart, hasEnd, fromEnd;
        int limit;

        internal Query(string[] path) { this.path = path; }

        internal string Id
        {
            get
            {
                return string.Join("/", path) + "|" + order + "|" + (orderPath == null ? "" : string.Join("/", orderPath)) + "|" + hasStart + JsonText.Write(start)
                    + "|" + hasEnd + JsonText.Write(end) + "|" + limit + fromEnd;
            }
        }

        Query With(Action<Query> change)
        {
            var q = new Query(path) { order = order, orderPath = orderPath, start = start, end = end, hasStart = hasStart, hasEnd = hasEnd, fromEnd = fromEnd, limit = limit };
            change(q);
            return q;
        }

        public Query OrderByChild(string path) { string[] p = Db.Path(path); return With(q => { q.order = Order.Child; q.orderPath = p; }); }
        public Query OrderByKey() { return With(q => q.order = Order.Key); }
        public Query OrderByValue() { return With(q => q.order = Order.Value); }
        public Query StartAt(string value) { return With(q => { q.start = value; q.hasStart = true; }); }
        public Query StartAt(double value) { return With(q => { q.start = value; q.hasStart = true; }); }
        public Query EndAt(string value) { return With(q => { q.end = value; q.hasEnd = true; }); }
        public Query EndAt(double value) { return With(q => { q.end = value; q.hasEnd = true; }); }
        public Query EqualTo(string value) { return StartAt(value).EndAt(value); }
        public Query EqualTo(double value) { return StartAt(value).EndAt(value); }
        public Query EqualTo(bool value) { return With(q => { q.start = q.end = value; q.hasStart = q.hasEnd = true; }); }
        public Query LimitToFirst(int limit) { return With(q => { q.limit = limit; q.fromEnd = false; }); }
        public Query LimitToLast(int limit) { return With(q => { q.limit = limit; q.fromEnd = true; }); }

        public Task<DataSnapshot> GetValueAsync()
        {
            // The task is complete at once here, whereas Firebase fetches the data from its server
            // and completes the task later.
            try { return Task.FromResult(Snap()); }
            catch (Exception e) { return Task.FromException<DataSnapshot>(e); }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { Db.Listen(this, value); }
            remove { Db.Unlisten(this, value); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add { Db.Listen(this, value); }
            remove { Db.Unlisten(this, value); }
        }

        // A snapshot of this query now: the node with only the selected children, listed in the query's order.
        internal DataSnapshot Snap()
        {
            lock (Db.Sync)
            {
                object node = Db.Get(path);
                string key = path.Length == 0 ? null : path[path.Length - 1];
                var d = node as Dictionary<string, object>;
                if (d == null || (order == Order.None && !hasStart && !hasEnd && limit <= 0)) return new DataSnapshot(key, Db.Clone(node), null);
                List<KeyValuePair<string, object>> items = d.ToList();
                items.Sort(Compare);
                if (hasStart) items = items.Where(kv => Bound(kv, start) >= 0).ToList();
                if (hasEnd) items = items.Where(kv => Bound(kv, end) <= 0).ToList();
                if (limit > 0 && items.Count > limit) items = fromEnd ? items.Skip(items.Count - limit).ToList() : items.Take(limit).ToList();
                var r = new Dictionary<string, object>();
                foreach (var kv in items) r[kv.Key] = Db.Clone(kv.Value);
                return new DataSnapshot(key, r.Count == 0 ? null : r, items.Select(kv => kv.Key).ToList());
            }
        }

        object SortValue(KeyValuePair<string, object> kv) { return order == Order.Child ? Db.Get(kv.Value, orderPath) : kv.Value; }

        int Compare(KeyValuePair<string, object> a, KeyValuePair<string, object> b)
        {
            if (order == Order.Child || order == Order.Value)
            {
                int c = Db.ValueCompare(SortValue(a), SortValue(b));
                if (c != 0) return c;
            }
            return Db.KeyCompare(a.Key, b.Key);
        }

        int Bound(KeyValuePair<string, object> kv, object bound)
        {
            if (order == Order.Child || order == Order.Value) return Db.ValueCompare(SortValue(kv), bound);
            return Db.KeyCompare(kv.Key, Convert.ToString(bound, CultureInfo.InvariantCulture));
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path) : base(path) { }

        public string Key { get { return path.Length == 0 ? null : path[path.Length - 1]; } }

        public DatabaseReference Child(string pathString) { return new DatabaseReference(path.Concat(Db.Path(pathString)).ToArray()); }

        public DatabaseReference Push() { return new DatabaseReference(path.Concat(new[] { PushId.Next() }).ToArray()); }

        public Task SetValueAsync(object value) { return Db.Run(() => Db.Write(path, Db.Normalize(value))); }

        public Task SetRawJsonValueAsync(string jsonValue) { return Db.Run(() => Db.Write(path, Db.Normalize(JsonText.Parse(jsonValue)))); }

        public Task RemoveValueAsync() { return Db.Run(() => Db.Write(path, null)); }

        // Keys may be paths ("a/b/c"); each one is replaced, all in one change.
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            return Db.Run(() => Db.Write(update.Select(kv => new KeyValuePair<string[], object>(path.Concat(Db.Path(kv.Key)).ToArray(), Db.Normalize(kv.Value))).ToList()));
        }

        // Runs the handler once on the current value and writes its result; an abort (or a throw) faults the task.
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            try
            {
                lock (Db.Sync)
                {
                    var data = new MutableData(new MutableData.Holder { root = Db.Clone(Db.Get(path)) }, new string[0]);
                    // Firebase may call the handler several times, first with a locally cached
                    // value that is often null and again whenever the server holds newer data;
                    // this stub calls it exactly once, under the lock, with the stored value.
                    TransactionResult result = transaction(data);
                    if (result == null || result.data == null) throw new FirebaseException("The transaction was aborted.");
                    Db.Write(path, Db.Clone(result.data.holder.root));
                    return Task.FromResult(new DataSnapshot(Key, Db.Clone(Db.Get(path)), null));
                }
            }
            catch (Exception e) { return Task.FromException<DataSnapshot>(e); }
        }
    }

    public class DataSnapshot
    {
        readonly string key;
        readonly object node;
        readonly List<string> order; // the query's order of the children; null: key order

        internal DataSnapshot(string key, object node, List<string> order) { this.key = key; this.node = node; this.order = order; }

        public string Key { get { return key; } }
        public object Value { get { return Db.ToPublic(node, order); } }
        public bool Exists { get { return node != null; } }
        public long ChildrenCount { get { var d = node as Dictionary<string, object>; return d == null ? 0 : d.Count; } }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var d = node as Dictionary<string, object>;
                if (d == null) return new DataSnapshot[0];
                return (order ?? Db.SortedKeys(d)).Select(k => new DataSnapshot(k, d[k], null)).ToList();
            }
        }

        public bool HasChild(string path) { return Db.Get(node, Db.Path(path)) != null; }

        public DataSnapshot Child(string path)
        {
            string[] p = Db.Path(path);
            return new DataSnapshot(p.Length == 0 ? key : p[p.Length - 1], Db.Get(node, p), null);
        }

        // null when there is nothing here.
        public string GetRawJsonValue() { return node == null ? null : JsonText.Write(Value); }
    }

    public class MutableData
    {
        internal class Holder { public object root; }

        internal readonly Holder holder;
        readonly string[] path;

        internal MutableData(Holder holder, string[] path) { this.holder = holder; this.path = path; }

        public object Value
        {
            get { return Db.ToPublic(Db.Get(holder.root, path)); }
            set { holder.root = Db.SetIn(holder.root, path, 0, Db.Normalize(value)); }
        }

        public bool HasChild(string path) { return Db.Get(Db.Get(holder.root, this.path), Db.Path(path)) != null; }

        public MutableData Child(string path) { return new MutableData(holder, this.path.Concat(Db.Path(path)).ToArray()); }
    }

    public class TransactionResult
    {
        internal MutableData data;

        public static TransactionResult Success(MutableData resultData) { return new TransactionResult { data = resultData }; }
        public static TransactionResult Abort() { return new TransactionResult(); }
    }

    public class DatabaseError
    {
        public string Message { get; internal set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// Always null in this stub, which never cancels a listener; in Firebase it carries the
        /// error when a listener is cancelled, for example by security rules.
        /// </summary>
        public DatabaseError DatabaseError { get; }
        internal ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
    }

    public class ChildChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// Never set here either, unlike Firebase, where a cancelled child listener reports its
        /// error through it.
        /// </summary>
        public DatabaseError DatabaseError { get; }
        internal ChildChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
    }
}
