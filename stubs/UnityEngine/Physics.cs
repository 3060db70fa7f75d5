// Stand-in for the Unity engine's physics queries and components: colliders are boxes or spheres in the
// world (a MeshCollider is its mesh's box, the placeholder meshes being unit cubes); rays and spheres are
// tested against them exactly. Bodies and joints keep their settings; PhysicsWorld.cs moves them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // The collider as a box in its own space.
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }
        public Bounds bounds
        {
            get
            {
                var box = LocalBox; var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(box.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? box.min.x : box.max.x, (i & 2) == 0 ? box.min.y : box.max.y, (i & 4) == 0 ? box.min.z : box.max.z)));
                return b;
            }
        }
        internal virtual bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var w2l = transform.worldToLocalMatrix;
            var o = w2l.MultiplyPoint3x4(ray.origin); var d = w2l.MultiplyVector(ray.direction);
            var box = LocalBox;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity; int axis = 0; float sign = 1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < box.min[i] || o[i] > box.max[i]) return false; continue; }
                float t1 = (box.min[i] - o[i]) / d[i], t2 = (box.max[i] - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; s = 1; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                tMax = Mathf.Min(tMax, t2);
            }
            if (tMin > tMax || tMax < 0 || tMin < 0) return false;
            var local = o + d * tMin;
            var n = Vector3.zero; n[axis] = sign;
            var world = transform.TransformPoint(local);
            float dist = Vector3.Distance(ray.origin, world);
            if (dist > maxDistance) return false;
            hit = new RaycastHit { point = world, normal = ((Vector3)w2l.GetRow(axis) * sign).normalized, distance = dist, collider = this, triangleIndex = Face(axis, sign) };
            return true;
        }
        // The placeholder cube's two triangles of the face hit (MeshCollider only).
        internal virtual int Face(int axis, float sign) { return -1; }
        internal virtual bool Overlaps(Vector3 center, float radius)
        {
            var local = transform.InverseTransformPoint(center);
            var closest = transform.TransformPoint(Vector3.Max(LocalBox.min, Vector3.Min(LocalBox.max, local)));
            return (closest - center).sqrMagnitude <= radius * radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal override Bounds LocalBox { get { return new Bounds(center, Vector3.one * radius * 2); } }
        internal override bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var c = transform.TransformPoint(center); float r = WorldRadius;
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0 || t > maxDistance) return false;
            var p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = this, triangleIndex = -1 };
            return true;
        }
        internal override bool Overlaps(Vector3 point, float r)
        {
            return (transform.TransformPoint(center) - point).magnitude <= r + WorldRadius;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.one);
                var b = new Bounds(sharedMesh.vertices[0], Vector3.zero);
                foreach (var v in sharedMesh.vertices) b.Encapsulate(v);
                return b;
            }
        }
        internal override int Face(int axis, float sign) { return (axis * 2 + (sign > 0 ? 0 : 1)) * 2; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static Physics() { Engine.ResetActions.Add(() => gravity = new Vector3(0, -9.81f, 0)); }

        static IEnumerable<Collider> Colliders()
        {
            return Engine.AllSceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var c in Colliders())
            {
                RaycastHit h;
                // Trigger colliders are always skipped here, whereas Unity's Raycast hits triggers
                // by default, following Physics.queriesHitTriggers, which starts true.
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger || !c.Cast(ray, maxDistance, out h)) continue;
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            }
            return found;
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => c.Overlaps(position, radius)).ToArray();
        }
    }

    public class Rigidbody : Component
    {
        static Rigidbody() { PhysicsWorld.Hook(); }
        internal Vector3 force;   // for the next fixed step, on a mass of 1
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public void AddForce(Vector3 force) { this.force += force; }
        // Falls off with the distance; upwardsModifier lowers the point the push comes from.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            float distance = (transform.position - explosionPosition).magnitude;
            // With an explosionRadius of 0, any body away from the explosion point gets no force
            // here, whereas Unity then applies the full force whatever the distance.
            if (distance > explosionRadius) return;
            var dir = (transform.position - explosionPosition + Vector3.up * upwardsModifier).normalized;
            AddForce(dir * explosionForce * (1f - distance / explosionRadius));
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public class Joint : Component
    {
        public float breakForce { get; set; } = Mathf.Infinity;
        public float breakTorque { get; set; } = Mathf.Infinity;
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public Vector3 connectedAnchor { get; set; }
    }
    public class FixedJoint : Joint { }
    public class HingeJoint : Joint
    {
        public bool useLimits { get; set; }
        public JointLimits limits { get; set; }
    }

    public class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }
        public bool SimpleMove(Vector3 speed)
        {
            // Moves by speed times deltaTime in x and z only, with no gravity and no collision,
            // and isGrounded is then always true; Unity's SimpleMove adds gravity and sets
            // isGrounded from what the move collides with.
            transform.position += new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
            isGrounded = true;
            return isGrounded;
        }
    }

    public class WindZone : Component { }
}
