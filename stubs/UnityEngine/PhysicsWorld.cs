// Stand-in for the Unity engine's physics simulation, plain: each fixed step the bodies that joints tie together move as
// one group. A group that holds a kinematic body (or a joint with no connected body, which holds to the world) stays
// put; the others take gravity and their forces, move, and stop against the colliders they run into (world boxes,
// pushed out along the shallowest axis, with friction). No turning, bounce or breaking. OnCollisionEnter reaches both sides
// when they meet; OnTriggerEnter/Exit a trigger and a collider (one of them with a body) that start or stop overlapping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class PhysicsWorld
    {
        const float Touch = 1e-4f, Friction = 0.6f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(), overlapping = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> handlers = new Dictionary<(Type, string), MethodInfo>();

        internal static void Hook() { }
        static PhysicsWorld()
        {
            Engine.FixedStep += Step;
            Engine.ResetActions.Add(() => { touching.Clear(); overlapping.Clear(); });
        }

        static void Collect(GameObject go, List<Component> into)
        {
            if (!go.activeSelf || go.destroyed) return;
            into.AddRange(go.components.Where(c => !c.destroyed && (c is Rigidbody || c is Joint || (c is Collider col && col.enabled))));
            foreach (var t in go.transform.children.ToArray()) Collect(t.gameObject, into);
        }

        static void Step()
        {
            var all = new List<Component>();
            foreach (var s in Engine.LoadedScenes.Concat(new[] { Engine.persistent }))
                foreach (var root in s.roots.ToArray()) Collect(root, all);
            var bodies = all.OfType<Rigidbody>().ToList();   // parents before children
            if (bodies.Count == 0) { touching.Clear(); overlapping.Clear(); return; }
            var colliders = all.OfType<Collider>().ToList();

            // groups: bodies tied by joints; held when one is kinematic or a joint holds to the world
            var index = new Dictionary<Rigidbody, int>();
            for (int i = 0; i < bodies.Count; i++) index[bodies[i]] = i;
            var up = Enumerable.Range(0, bodies.Count).ToArray();
            Func<int, int> find = null;
            find = i => up[i] == i ? i : (up[i] = find(up[i]));
            var held = bodies.Select(b => b.isKinematic).ToArray();
            foreach (var j in all.OfType<Joint>())
            {
                var own = j.GetComponent<Rigidbody>(); int a, b;
                if (own == null || !index.TryGetValue(own, out a)) continue;
                if (j.connectedBody == null) held[a] = true;
                else if (index.TryGetValue(j.connectedBody, out b)) up[find(a)] = find(b);
            }
            var groups = Enumerable.Range(0, bodies.Count).GroupBy(find).Select(g => g.Select(i => bodies[i]).ToList()).ToList();
            var groupOf = new Dictionary<Rigidbody, List<Rigidbody>>();
            foreach (var g in groups) foreach (var b in g) groupOf[b] = g;
            var free = groups.Where(g => !g.Any(b => held[index[b]])).ToList();

            float dt = Time.deltaTime;
            foreach (var g in groups)
            {
                var v = Vector3.zero;
                foreach (var b in g) { v += b.velocity + ((b.useGravity ? Physics.gravity : Vector3.zero) + b.force) * dt; b.force = Vector3.zero; }
                v = free.Contains(g) ? v / g.Count : Vector3.zero;
                foreach (var b in g) b.velocity = v;
            }
            var start = bodies.Select(b => b.transform.position).ToList();
            for (int i = 0; i < bodies.Count; i++)
            {
                var target = start[i] + (free.Contains(groupOf[bodies[i]]) ? bodies[i].velocity * dt : Vector3.zero);
                if (bodies[i].transform.position != target) bodies[i].transform.position = target;
            }

            // collisions of the moving groups
            var attached = colliders.ToDictionary(c => c, c => c.GetComponentInParent<Rigidbody>());
            Func<Collider, List<Rigidbody>> groupOfCollider = c => attached[c] != null && groupOf.ContainsKey(attached[c]) ? groupOf[attached[c]] : null;
            // against moving colliders first, so that the fixed ones have the last word
            var others = colliders.Where(c => !c.isTrigger).OrderBy(c => free.Contains(groupOfCollider(c)) ? 0 : 1).ToList();
            var now = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider, Collider, Vector3)>();
            foreach (var g in free)
                foreach (var c in colliders.Where(c => !c.isTrigger && groupOfCollider(c) == g).ToList())
                    foreach (var o in others)
                    {
                        if (groupOfCollider(o) == g || Related(c.transform, o.transform)) continue;
                        Vector3 push;
                        if (!Penetration(c.bounds, o.bounds, out push)) continue;
                        var key = Key(c, o);
                        var other = attached[o] != null ? attached[o].velocity : Vector3.zero;
                        if (now.Add(key) && !touching.Contains(key)) enters.Add((c, o, g[0].velocity - other));
                        var p = g.Select(b => b.transform.position).ToList();
                        for (int i = 0; i < g.Count; i++) g[i].transform.position = p[i] + push;
                        var n = push.normalized; float into = Vector3.Dot(g[0].velocity, n);
                        if (into >= 0) continue;
                        var slide = g[0].velocity - n * into;   // what is left slows by friction (0.6 of the stop)
                        slide = slide.magnitude > -Friction * into ? slide - slide.normalized * -Friction * into : Vector3.zero;
                        foreach (var b in g) b.velocity = slide;
                    }
            touching = now;
            foreach (var e in enters)
            {
                Send(e.Item1.gameObject, "OnCollisionEnter", new Collision { gameObject = e.Item2.gameObject, relativeVelocity = -e.Item3 });
                Send(e.Item2.gameObject, "OnCollisionEnter", new Collision { gameObject = e.Item1.gameObject, relativeVelocity = e.Item3 });
            }

            // triggers
            var live = new HashSet<Collider>(colliders);
            var inside = new HashSet<(Collider, Collider)>();
            foreach (var t in colliders.Where(c => c.isTrigger))
                foreach (var o in colliders)
                    if (!o.isTrigger && o.gameObject != t.gameObject && (attached[t] != null || attached[o] != null) && Overlap(t, o))
                    {
                        inside.Add((t, o));
                        if (!overlapping.Contains((t, o))) { Send(t.gameObject, "OnTriggerEnter", o); Send(o.gameObject, "OnTriggerEnter", t); }
                    }
            foreach (var pair in overlapping)
                if (!inside.Contains(pair) && live.Contains(pair.Item1) && live.Contains(pair.Item2))
                { Send(pair.Item1.gameObject, "OnTriggerExit", pair.Item2); Send(pair.Item2.gameObject, "OnTriggerExit", pair.Item1); }
            overlapping = inside;
        }

        static (Collider, Collider) Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }
        static bool Related(Transform a, Transform b)
        {
            for (var t = a.parent; t != null; t = t.parent) if (t == b) return true;
            for (var t = b.parent; t != null; t = t.parent) if (t == a) return true;
            return false;
        }
        // The shortest move that takes box a out of box b, when they overlap.
        static bool Penetration(Bounds a, Bounds b, out Vector3 push)
        {
            push = Vector3.zero; float best = float.MaxValue;
            for (int k = 0; k < 3; k++)
            {
                float plus = b.max[k] - a.min[k], minus = a.max[k] - b.min[k];
                if (plus <= Touch || minus <= Touch) return false;
                if (plus < best) { best = plus; push = Vector3.zero; push[k] = plus; }
                if (minus < best) { best = minus; push = Vector3.zero; push[k] = -minus; }
            }
            return true;
        }
        static bool Overlap(Collider trigger, Collider other)
        {
            var s = trigger as SphereCollider;
            return s != null ? other.Overlaps(s.transform.TransformPoint(s.center), s.WorldRadius) : trigger.bounds.Intersects(other.bounds);
        }

        // Calls the handler (with one argument) of every script on the object, enabled or not, as Unity does.
        static void Send(GameObject go, string name, object arg)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo m;
                var key = (b.GetType(), name);
                if (!handlers.TryGetValue(key, out m))
                    for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = handlers[key] = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { arg is Collision ? typeof(Collision) : typeof(Collider) }, null);
                if (m != null && !b.destroyed) Engine.Guard(() => m.Invoke(b, new[] { arg }), b.GetType().Name + "." + name);
            }
        }
    }
}
