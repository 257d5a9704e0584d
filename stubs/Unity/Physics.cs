// Stand-in for Unity's physics: colliders as simple boxes and spheres, raycasts and overlaps with layer masks,
// trigger enter/exit each frame, CharacterController.Move with ground under it, Rigidbody velocity with gravity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>The collider's box in local space.</summary>
        internal virtual (Vector3 center, Vector3 size) LocalBox => (Vector3.zero, Vector3.one);
        public Bounds bounds => Bounds.Transformed(transform, LocalBox.center, LocalBox.size);
        internal bool Live => enabled && !m_destroyed && gameObject.activeInHierarchy && !gameObject.IsAsset;

        /// <summary>Ray against the collider's oriented box; distance along the ray or -1.</summary>
        internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var (c, s) = LocalBox;
            Vector3 scale = transform.lossyScale;
            Vector3 half = new Vector3(Math.Abs(s.x * scale.x), Math.Abs(s.y * scale.y), Math.Abs(s.z * scale.z)) * 0.5f;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (ray.origin - transform.TransformPoint(c)), d = inv * ray.direction;
            // As in Unity, a ray that starts inside a collider, or on its surface, does not hit it.
            if (Math.Abs(o.x) <= half.x + 1e-4f && Math.Abs(o.y) <= half.y + 1e-4f && Math.Abs(o.z) <= half.z + 1e-4f) return false;
            float tmin = 0, tmax = maxDistance; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < -half[i] || o[i] > half[i]) return false; continue; }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                float sg = -Math.Sign(d[i]);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            var n = Vector3.zero;
            if (axis >= 0) n[axis] = sign; else n = -d;
            hit = new RaycastHit { point = ray.GetPoint(tmin), distance = tmin, normal = (transform.rotation * n).normalized, collider = this };
            return true;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override (Vector3, Vector3) LocalBox => (center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override (Vector3, Vector3) LocalBox => (center, Vector3.one * radius * 2);
        internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = transform.TransformPoint(center);
            float r = radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Max(Math.Abs(transform.lossyScale.y), Math.Abs(transform.lossyScale.z)));
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (disc < 0 || q <= 1e-6f) return false; // inside or on the surface: no hit, as in Unity
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0 || t > maxDistance) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, distance = t, normal = (p - c).normalized, collider = this };
            return true;
        }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// The capsule is hit-tested and overlapped as its bounding box, so rays and triggers catch
        /// its corners, unlike Unity, which uses the rounded capsule shape.
        /// </summary>
        internal override (Vector3, Vector3) LocalBox => (center, new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2));
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        /// <summary>
        /// The mesh is stood in for by its bounds box, and convex is ignored, unlike Unity, which
        /// tests against the mesh triangles or its convex hull.
        /// </summary>
        internal override (Vector3, Vector3) LocalBox => sharedMesh == null ? (Vector3.zero, Vector3.one) : (sharedMesh.bounds.center, sharedMesh.bounds.size);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        /// <summary>
        /// Velocity changes at once, using Time.deltaTime, and kinematic bodies change too, unlike
        /// Unity, which applies the force at the next physics step over the fixed timestep and
        /// ignores AddForce on kinematic bodies.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.deltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;
        public float stepOffset = 0.3f;
        public float slopeLimit = 45f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        internal override (Vector3, Vector3) LocalBox => (center, new Vector3(radius * 2, height, radius * 2));

        /// <summary>Moves by the motion; the bottom of the capsule rests on the ground under it.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // Only the ground below is handled: the controller passes through walls and ceilings,
            // never reports Sides or Above, and ignores slopeLimit, unlike Unity, which stops or
            // slides it along colliders and limits the slopes it climbs.
            Vector3 start = transform.position, target = start + motion;
            float bottom = center.y - height * 0.5f;
            var flags = CollisionFlags.None;
            isGrounded = false;
            Vector3 probe = target + Vector3.up * (Math.Max(height, stepOffset) + Math.Max(0, -motion.y) + 0.01f - bottom);
            // Ground is what the feet can stand on: a collider whose top is above the step is a wall, not ground.
            float reach = target.y + bottom + Math.Max(stepOffset, -motion.y) + 0.01f;
            if (Physics.Raycast(new Ray(probe, Vector3.down), out var hit, float.MaxValue, ~0, c => !c.isTrigger && c.transform.root != transform.root && c.bounds.max.y <= reach))
            {
                float feet = target.y + bottom;
                if (feet <= hit.point.y + 0.001f && feet >= hit.point.y - Math.Max(stepOffset, -motion.y) - 0.01f)
                {
                    target.y = hit.point.y - bottom;
                    isGrounded = true;
                    flags |= CollisionFlags.Below;
                }
            }
            transform.position = target;
            velocity = Time.deltaTime > 0 ? (target - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> All(int mask) => Object.FindObjectsOfType<Collider>().Where(c => c.Live && (mask & (1 << c.gameObject.layer)) != 0);

        internal static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int mask, Func<Collider, bool> filter)
        {
            hit = default; bool found = false;
            foreach (var c in All(mask))
                if (filter(c) && c.Raycast(ray, maxDistance, out var h) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
            return found;
        }

        public static bool Raycast(Ray ray) => Raycast(ray, out _, Mathf.Infinity, DefaultRaycastLayers, _ => true);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, _ => true);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers, _ => true);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray, out hitInfo, maxDistance, layerMask, _ => true);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers, _ => true);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, _ => true);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in All(layerMask)) if (c.Raycast(ray, maxDistance, out var h)) hits.Add(h);
            return hits.ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1)
        {
            var probe = new GameObject("probe", true).transform;
            probe.m_localPosition = center; probe.m_localRotation = orientation;
            var box = Bounds.Transformed(probe, Vector3.zero, halfExtents * 2);
            return All(layerMask).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        /// <summary>Once a frame: rigidbodies move with their velocity and gravity, then triggers enter and exit.</summary>
        internal static void Step()
        {
            float dt = Time.deltaTime;
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                Vector3 move = rb.velocity * dt;
                if (move.sqrMagnitude < 1e-12f) continue;
                var t = rb.transform;
                // The ray starts a little behind the body, so a surface it rests on is still found.
                Vector3 back = move.normalized * 0.01f;
                if (Raycast(new Ray(t.position - back, move), out var hit, move.magnitude + 0.01f, DefaultRaycastLayers, c => !c.isTrigger && c.transform.root != t.root))
                {
                    // The body is cast as a point from its origin and stops dead at the hit with
                    // zero velocity, and no OnCollision message is sent, unlike Unity, which
                    // resolves the contact with the body's own shape and sends OnCollisionEnter.
                    t.position = hit.point;
                    rb.velocity = Vector3.zero;
                }
                else t.position += move;
            }
            var colliders = All(-1).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.transform.root == b.transform.root) continue;
                    if (!Moves(a) && !Moves(b)) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            // Only enter and exit are sent, unlike Unity, which also sends OnTriggerStay each step
            // while a pair overlaps.
            foreach (var p in now) if (!s_contacts.Contains(p)) Notify(p, "OnTriggerEnter");
            foreach (var p in s_contacts.ToList()) if (!now.Contains(p)) { if (p.Item1 && p.Item2) Notify(p, "OnTriggerExit"); }
            s_contacts.Clear();
            s_contacts.UnionWith(now);
        }
        static bool Moves(Collider c) => c is CharacterController || c.attachedRigidbody != null;
        static void Notify((Collider a, Collider b) p, string message)
        {
            foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
            {
                if (!self || !other) continue;
                foreach (var mb in self.GetComponents<MonoBehaviour>()) if (mb.enabled) Host.Send(mb, message, other);
                var rb = self.attachedRigidbody;
                if (rb != null && rb.gameObject != self.gameObject)
                    foreach (var mb in rb.GetComponents<MonoBehaviour>()) if (mb.enabled) Host.Send(mb, message, other);
            }
        }
    }
}
