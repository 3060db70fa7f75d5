// Stand-in for the Unity engine's player loop: the main thread and its TaskScheduler, the frame loop, the
// script lifecycle by reflection, coroutines, Invoke, deferred Destroy, Instantiate's deep copy, and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // ---- main thread -------------------------------------------------------------------------------
        public sealed class MainThreadScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool queued)
            {
                return Thread.CurrentThread.ManagedThreadId == mainThreadId && TryExecuteTask(task);
            }
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
            internal int Count { get { lock (queue) return queue.Count; } }
            internal void Drop() { lock (queue) queue.Clear(); }
            internal void RunQueued()
            {
                for (int n = Count; n > 0; n--)
                {
                    Task t;
                    lock (queue) t = queue.Dequeue();
                    TryExecuteTask(t);
                }
            }
        }
        public static readonly MainThreadScheduler Scheduler = new MainThreadScheduler();
        // Unity's UnitySynchronizationContext: work posted to it from any thread runs on the main thread in a later frame.
        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { new Task(() => d(state)).Start(Scheduler); }
        }
        static readonly MainThreadContext context = new MainThreadContext();
        static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
        public static readonly List<string> Errors = new List<string>();
        // Other stand-ins report work in flight here (network, tweens, ...); frames run while any says busy.
        public static readonly List<Func<bool>> BusyChecks = new List<Func<bool>>();
        public static event Action BeforeFrame, FixedStep, AfterFrame;

        // Runs code as the main thread does: inside a task on the main scheduler, so that
        // Task.ContinueWith without a scheduler comes back to this thread in a later frame.
        public static void RunOnMain(Action action)
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            var task = new Task(() => Guard(action, "command"));
            task.RunSynchronously(Scheduler);
        }
        internal static void Guard(Action action, string where)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                string text = e.GetType().Name + ": " + e.Message + " (in " + where + ")\n" + e.StackTrace;
                Errors.Add(text);
                Console.WriteLine("Exception " + text);
            }
        }

        // Stand-ins with state of their own (databases, sign-in, caches) forget it here on Reset.
        public static readonly List<Action> ResetActions = new List<Action>();
        // Ends the running game: every object goes, nothing stays pending (a new start of the player).
        public static void Reset()
        {
            RunOnMain(() =>
            {
                foreach (var s in loaded.ToArray()) Unload(s);
                foreach (var root in persistent.roots.ToArray()) DestroyNow(root);
            });
            routines.Clear(); invokes.Clear(); destroys.Clear(); pendingLoads.Clear(); asyncLoads.Clear();
            behaviours.Clear(); Errors.Clear(); BusyChecks.Clear();
            Scheduler.Drop();
            SceneManager.sceneLoaded = null;
            PlayerPrefs.Reload();
            Input.Clear();
            foreach (var a in ResetActions) a();
        }

        // ---- the frame loop ------------------------------------------------------------------------------
        public static void Step() { RunOnMain(Frame); }
        static void Frame()
        {
            Time.Advance();
            Input.NextFrame();
            BeforeFrame?.Invoke();
            RunStarts(); // as in Unity, scripts made last frame (and those they make) start before the queued continuations run
            Scheduler.RunQueued();
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times a
            // frame, as its fixed timestep requires.
            ForEachLive("FixedUpdate");
            FixedStep?.Invoke();
            RunStarts();
            ForEachLive("Update");
            ResumeCoroutines(false);
            RunInvokes();
            ForEachLive("LateUpdate");
            ResumeCoroutines(true);
            RunDestroys();
            RunSceneLoads();
            AfterFrame?.Invoke();
        }

        // Work that will finish by itself: queued continuations, scene loads, timed waits, one-shot Invokes, ...
        public static bool Busy
        {
            get
            {
                return Scheduler.Count > 0 || pendingLoads.Count > 0 || asyncLoads.Count > 0 || destroys.Count > 0
                    || behaviours.Any(b => b.awoken && !b.started && b.isActiveAndEnabled)
                    || routines.Any(r => r.busy) || invokes.Any(i => i.repeat < 0)
                    || Input.Pending || Net.Busy || BusyChecks.Any(c => c());
            }
        }
        // Runs frames until nothing is pending (at least minFrames, at most maxSeconds of game time).
        public static void RunUntilIdle(float maxSeconds = 10f, int minFrames = 2)
        {
            float end = Time.time + maxSeconds;
            for (int i = 0; i < minFrames || (Busy && Time.time < end); i++) Step();
        }
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end) Step();
        }

        // ---- lifecycle -------------------------------------------------------------------------------------
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int building;
        static SceneData buildTarget;

        internal static MethodInfo Method(Type type, string name)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name), out m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
            methods[(type, name)] = m;
            return m;
        }
        internal static object Call(Behaviour b, string name)
        {
            var m = Method(b.GetType(), name);
            object result = null;
            if (m != null) Guard(() => result = m.Invoke(b, null), b.GetType().Name + "." + name);
            return result;
        }
        static void ForEachLive(string name)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled && Method(b.GetType(), name) != null) Call(b, name);
        }
        // Scripts made while others start (in Start) start in the same call.
        static void RunStarts()
        {
            bool again = false;
            foreach (var b in behaviours.ToArray())
                if (b.awoken && !b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = again = true;
                    var r = Call(b, "Start") as IEnumerator;
                    if (r != null && b is MonoBehaviour mb) StartCoroutine(mb, r);
                }
            if (again) RunStarts();
        }

        internal static SceneData SceneForNewObjects() { return building > 0 ? buildTarget : SceneManager.active; }

        // Creates objects as a scene file or prefab would hold them: no Awake/OnEnable until the build ends.
        // target null makes assets (prefabs) that live outside every scene.
        public static T Build<T>(SceneData target, Func<T> make)
        {
            var saved = buildTarget; building++; buildTarget = target;
            try { return make(); }
            finally { building--; buildTarget = saved; }
        }
        public static GameObject Asset(Func<GameObject> make) { return Build(null, make); }

        internal static void ComponentAdded(Component c)
        {
            var b = c as Behaviour;
            if (b == null) return;
            behaviours.Add(b);
            if (building > 0 || !c.gameObject.activeInHierarchy) return;
            Wake(b);
        }
        static void Wake(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnableCalled = true; Call(b, "OnEnable"); }
        }
        public static void Activate(GameObject go)
        {
            if (building > 0 || !go.activeSelf || go.destroyed) return;
            foreach (var c in go.components.ToArray()) if (c is Behaviour b && go.activeInHierarchy) Wake(b);
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.onEnableCalled) { b.onEnableCalled = false; Call(b, "OnDisable"); }
            routines.RemoveAll(r => r.owner.gameObject == go);
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) Wake(b);
            else if (b.onEnableCalled) { b.onEnableCalled = false; Call(b, "OnDisable"); }
        }
        // Sent to every live script when the player quits.
        public static void Quit()
        {
            RunOnMain(() => { foreach (var b in behaviours.ToArray()) if (b.awoken && !b.destroyed) Call(b, "OnApplicationQuit"); });
        }

        // ---- destroy ----------------------------------------------------------------------------------------
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static void QueueDestroy(Object obj, float delay) { destroys.Add((obj, Time.time + delay)); }
        static void RunDestroys()
        {
            var due = destroys.Where(d => d.time <= Time.time + 1e-4f).ToList();
            destroys.RemoveAll(d => due.Contains(d));
            foreach (var d in due) if (d.obj) DestroyNow(d.obj);
        }
        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var t = go.transform;
                if (t.parent != null) t.parent.children.Remove(t);
                else if (go.sceneData != null) go.sceneData.roots.Remove(go);
                MarkDestroyed(go);
                return;
            }
            var c = obj as Component;
            if (c != null)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                var b = c as Behaviour;
                if (b != null && b.onEnableCalled) { b.onEnableCalled = false; Call(b, "OnDisable"); }
                c.gameObject.components.Remove(c);
                Forget(c);
                return;
            }
            obj.destroyed = true;
        }
        static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
            foreach (var c in go.components.ToArray()) Forget(c);
            go.destroyed = true;
        }
        static void Forget(Component c)
        {
            var b = c as Behaviour;
            if (b != null)
            {
                if (b.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
                routines.RemoveAll(r => r.owner == b);
                invokes.RemoveAll(i => i.owner == b);
            }
            c.destroyed = true;
        }

        // ---- coroutines -------------------------------------------------------------------------------------
        public sealed class Routine
        {
            internal MonoBehaviour owner;
            internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            internal object waitingOn;
            internal float resumeAt;
            internal bool finished;
            internal int nullFrames;   // frames in a row the routine has waited on a plain `yield return null`
            internal Coroutine handle;
            // waiting on something that ends by itself (not on every frame or a condition)
            internal bool busy
            {
                get
                {
                    return (waitingOn == null && nullFrames < 30) || waitingOn is WaitForSeconds || waitingOn is AsyncOperation
                        || (waitingOn is Coroutine c && !c.routine.finished && c.routine.busy)
                        || (waitingOn is CustomYieldInstruction cy && !cy.keepWaiting);
                }
            }
        }
        static readonly List<Routine> routines = new List<Routine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, handle = new Coroutine() };
            r.handle.routine = r;
            r.stack.Push(body);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                r.finished = true;
                return r.handle;
            }
            routines.Add(r);
            Advance(r);
            return r.handle;
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in routines.Where(r => r.owner == owner)) r.finished = true;
            routines.RemoveAll(r => r.owner == owner);
        }
        // Runs the routine until its next wait.
        static void Advance(Routine r)
        {
            while (r.stack.Count > 0 && !r.finished)
            {
                var top = r.stack.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext(), r.owner.GetType().Name + " coroutine");
                if (r.finished) return;
                if (!more) { r.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { r.stack.Push(nested); continue; }
                r.nullFrames = y == null && r.waitingOn == null ? r.nullFrames + 1 : 0;
                r.waitingOn = y;
                if (y is WaitForSeconds w) r.resumeAt = Time.time + w.seconds;
                return;
            }
            r.finished = true;
            routines.Remove(r);
        }
        static bool Ready(Routine r, bool endOfFrame)
        {
            var w = r.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= r.resumeAt - 1e-4f;
            if (w is Coroutine c) return c.routine.finished;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction cy) { bool wait = true; Guard(() => wait = cy.keepWaiting, "yield"); return !wait; }
            // Any other yielded object resumes in the next Update pass, so a WaitForFixedUpdate
            // would too; Unity resumes that after the fixed step.
            return true;
        }
        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var r in routines.ToArray())
                if (!r.finished && !r.owner.destroyed && Ready(r, endOfFrame)) Advance(r);
        }

        // ---- Invoke ---------------------------------------------------------------------------------------------
        class Pending { public MonoBehaviour owner; public string method; public float time, repeat; }
        static readonly List<Pending> invokes = new List<Pending>();
        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new Pending { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.time > Time.time + 1e-4f || !invokes.Contains(i)) continue;
                if (i.repeat < 0) invokes.Remove(i); else i.time += Math.Max(i.repeat, Time.deltaTime);
                if (i.owner && i.owner.gameObject.activeInHierarchy) Call(i.owner, i.method);
            }
        }

        // ---- Instantiate ------------------------------------------------------------------------------------------
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            var copy = Build(null, () => CopyTree(srcGo, map));
            copy.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            var t = copy.transform;
            var target = parent != null ? parent.gameObject.sceneData : SceneForNewObjects();
            SetScene(copy, target);
            if (target != null && parent == null) target.roots.Add(copy);
            if (parent != null)
            {
                t.parentValue = parent;
                parent.children.Add(t);
                if (worldPositionStays && position == null)
                {
                    t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation;
                }
            }
            if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
            if (building == 0 && copy.activeInHierarchy) Activate(copy);
            return map[original];
        }
        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            map[src] = go;
            map[src.transform] = go.transform;
            go.tag = src.tag; go.layer = src.layer;
            if (!src.activeSelf) go.SetActive(false);
            go.transform.CopyFrom(src.transform);
            if (src.transform is RectTransform srt) ((RectTransform)go.transform).CopyRect(srt);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.owner = go;
                go.components.Add(nc);
                if (nc is Behaviour b) { behaviours.Add(b); b.SetEnabledSilently(((Behaviour)c).enabled); }
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
        static readonly Assembly stubsAssembly = typeof(Engine).Assembly;
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = type.Assembly == stubsAssembly
                        || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
                    if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (IsEvent(f.FieldType))
                    {
                        var fromEvent = f.GetValue(from) as UnityEngine.Events.UnityEventBase;
                        var toEvent = f.GetValue(to) as UnityEngine.Events.UnityEventBase;
                        if (fromEvent != null && toEvent != null) fromEvent.CopyPersistentTo(toEvent, o => Remap(o, map));
                        continue;
                    }
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }
        static bool IsEvent(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.Namespace == "UnityEngine.Events") return true;
            return false;
        }
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            var type = value.GetType();
            if (type.IsArray)
            {
                var a = (Array)value; var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            if (type.IsClass && type != typeof(string) && type.IsSerializable && type.Assembly != stubsAssembly && !type.FullName.StartsWith("System."))
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        // ---- scenes --------------------------------------------------------------------------------------------------
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, string> SceneAliases = new Dictionary<string, string>();
        public static readonly SceneData persistent = new SceneData { name = "DontDestroyOnLoad" };
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        static readonly List<(string name, AsyncOperation op, float progress)> asyncLoads = new List<(string, AsyncOperation, float)>();

        public static IEnumerable<SceneData> LoadedScenes { get { return loaded; } }
        internal static void RequestLoad(string name, LoadSceneMode mode, AsyncOperation op) { pendingLoads.Add((name, mode, op)); }
        internal static AsyncOperation RequestAsyncLoad(string name)
        {
            var op = new AsyncOperation();
            asyncLoads.Add((name, op, 0f));
            op.progressSource = () => { var e = asyncLoads.FirstOrDefault(x => x.op == op); return e.op == null ? 0.9f : e.progress; };
            return op;
        }
        static void RunSceneLoads()
        {
            var now = pendingLoads.ToList();
            pendingLoads.Clear();
            foreach (var p in now) LoadNow(p.name, p.mode, p.op);
            // an async load activates in the frame after it is allowed to
            for (int i = 0; i < asyncLoads.Count; i++)
            {
                var e = asyncLoads[i];
                // Progress is made up here: 0.45, then 0.9 in the following frame, whatever the
                // scene holds; Unity reports real loading progress.
                if (e.progress < 0.9f) asyncLoads[i] = (e.name, e.op, e.progress >= 0.45f ? 0.9f : 0.45f);
                else if (e.op.allowSceneActivation) { asyncLoads.RemoveAt(i--); pendingLoads.Add((e.name, LoadSceneMode.Single, e.op)); }
            }
        }
        // Loads a scene at once: builds its objects, then wakes them, then tells sceneLoaded.
        public static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op = null)
        {
            string canonical;
            if (!SceneAliases.TryGetValue(name ?? "", out canonical)) canonical = name ?? "";
            Action builder;
            if (!Scenes.TryGetValue(canonical, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToArray()) Unload(s);
            var scene = new SceneData { name = canonical };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || SceneManager.active == null) SceneManager.active = scene;
            Build<object>(scene, () => { builder(); return null; });
            foreach (var root in scene.roots.ToArray()) Activate(root);
            SceneManager.sceneLoaded?.Invoke(new Scene(scene), mode);
            op?.Complete();
        }
        internal static void Unload(SceneData s)
        {
            foreach (var root in s.roots.ToArray()) DestroyNow(root);
            loaded.Remove(s);
            if (SceneManager.active == s) SceneManager.active = loaded.FirstOrDefault();
        }
        internal static void MoveToPersistent(GameObject root)
        {
            if (root.sceneData == persistent || root.sceneData == null) return;
            root.sceneData.roots.Remove(root);
            SetScene(root, persistent);
            persistent.roots.Add(root);
        }
        internal static void SetScene(GameObject go, SceneData s)
        {
            go.sceneData = s;
            foreach (var c in go.transform.children) SetScene(c.gameObject, s);
        }
        public static IEnumerable<GameObject> AllSceneObjects()
        {
            var result = new List<GameObject>();
            foreach (var s in loaded.Concat(new[] { persistent }))
                foreach (var root in s.roots.ToArray()) Walk(root, result);
            return result;
        }
        static void Walk(GameObject go, List<GameObject> into)
        {
            if (go.destroyed) return;
            into.Add(go);
            foreach (var c in go.transform.children) Walk(c.gameObject, into);
        }
        public static string PathOf(GameObject go)
        {
            var t = go.transform; string path = go.name;
            while (t.parent != null) { t = t.parent; path = t.gameObject.name + "/" + path; }
            return path;
        }
        internal static bool PathMatches(GameObject go, string path)
        {
            string full = PathOf(go);
            if (path.StartsWith("/")) return full == path.Substring(1);
            return full == path || full.EndsWith("/" + path);
        }
    }
}
