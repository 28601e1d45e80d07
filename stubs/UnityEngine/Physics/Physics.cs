// Stand-in for the Unity engine: the physics the game asks of it. Rigidbodies fall and take impulses; colliders are
// axis-aligned boxes (sphere and box alike); solid contacts push a body out and raise OnCollisionEnter/Exit; trigger
// overlaps raise OnTriggerEnter/Exit when a rigidbody takes part; raycasts and overlap queries test the boxes.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public class Collider : Component
    {
        bool isEnabled = true;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        /// <summary>
        /// Every collider is treated as an axis-aligned box in world space, and a rotated object
        /// gets the larger box that holds it. Unity's colliders keep their own shape and
        /// orientation.
        /// </summary>
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        internal bool Live => isEnabled && !destroyed && gameObject.activeInHierarchy;
        public Collider() { Physics.colliders.Add(this); }
        internal override void DestroyedWithObject() { base.DestroyedWithObject(); Physics.colliders.Remove(this); }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// A sphere is treated as the cube that holds it, so a point near a corner but outside the
        /// radius still counts as inside. Unity tests the true sphere.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f);
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 linearVelocity { get; set; }
        [NonSerialized] internal Vector3 force;
        [NonSerialized] internal Vector3? move;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 position) => move = position;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: this.force += force / Mathf.Max(1e-4f, mass); break;
                case ForceMode.Acceleration: this.force += force; break;
                case ForceMode.Impulse: linearVelocity += force / Mathf.Max(1e-4f, mass); break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
            }
        }
        public Rigidbody() { Physics.bodies.Add(this); }
        internal override void DestroyedWithObject() { base.DestroyedWithObject(); Physics.bodies.Remove(this); }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>
    /// Only the other collider is given here. Unity's Collision also reports contact points,
    /// relative velocity and impulse.
    /// </summary>
    public sealed class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public static class Physics
    {
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(), inside = new HashSet<(Collider, Collider)>();
        const float Skin = 0.01f;

        internal static void Reset() { colliders.Clear(); bodies.Clear(); touching.Clear(); inside.Clear(); gravity = new Vector3(0f, -9.81f, 0f); }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in bodies.ToArray())
            {
                if (rb.destroyed || !rb.gameObject.activeInHierarchy) continue;
                Vector3 start = rb.transform.position;
                Vector3 p = rb.move ?? start;
                rb.move = null;
                if (!rb.isKinematic)
                {
                    // Only position moves: there is no angular velocity or torque, so bodies never
                    // turn and the FreezeRotation flags do nothing. Unity simulates rotation.
                    Vector3 v = rb.linearVelocity + ((rb.useGravity ? gravity : Vector3.zero) + rb.force) * dt;
                    v *= 1f / (1f + dt * rb.linearDamping);
                    RigidbodyConstraints c = rb.constraints;
                    if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                    if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                    if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                    rb.linearVelocity = v;
                    p += v * dt;
                }
                rb.force = Vector3.zero;
                rb.transform.position = p;
                if (!rb.isKinematic && rb.detectCollisions) PushOut(rb);
            }
            Contacts();
        }

        // A dynamic body leaves the solid colliders it went into by the shortest way, and loses its speed into them.
        static void PushOut(Rigidbody rb)
        {
            foreach (Collider own in rb.GetComponentsInChildren<Collider>())
            {
                if (!own.Live || own.isTrigger) continue;
                foreach (Collider other in colliders.ToArray())
                {
                    if (!other.Live || other.isTrigger || other.attachedRigidbody == rb) continue;
                    Bounds a = own.bounds, b = other.bounds;
                    if (!a.Intersects(b)) continue;
                    float[] depth = { b.max.x - a.min.x, a.max.x - b.min.x, b.max.y - a.min.y, a.max.y - b.min.y, b.max.z - a.min.z, a.max.z - b.min.z };
                    int axis = 0;
                    for (int i = 1; i < 6; i++) if (depth[i] < depth[axis]) axis = i;
                    if (depth[axis] <= 0f) continue;
                    Vector3 dir = Vector3.zero;
                    dir[axis / 2] = axis % 2 == 0 ? 1f : -1f;
                    rb.transform.position += dir * depth[axis];
                    Vector3 v = rb.linearVelocity;
                    // Speed into the surface is simply dropped, with no bounce or friction; in
                    // Unity those come from the colliders' physic materials. Only this body is
                    // moved, even when the other collider belongs to another dynamic body, whereas
                    // Unity moves both.
                    if (Vector3.Dot(v, dir) < 0f) v[axis / 2] = 0f;
                    rb.linearVelocity = v;
                }
            }
        }

        // Enter/exit messages for pairs that begin or stop touching (solid) or overlapping (trigger).
        static void Contacts()
        {
            var nowTouching = new HashSet<(Collider, Collider)>();
            var nowInside = new HashSet<(Collider, Collider)>();
            Collider[] live = colliders.FindAll(c => c.Live).ToArray();
            foreach (Rigidbody rb in bodies)
            {
                if (rb.destroyed || !rb.detectCollisions || !rb.gameObject.activeInHierarchy) continue;
                foreach (Collider own in rb.GetComponentsInChildren<Collider>())
                {
                    if (!own.Live) continue;
                    Bounds a = own.bounds;
                    foreach (Collider other in live)
                    {
                        if (other.attachedRigidbody == rb) continue;
                        Rigidbody otherBody = other.attachedRigidbody;
                        var pair = own.GetInstanceID() < other.GetInstanceID() ? (own, other) : (other, own);
                        // A kinematic body still gets solid contacts with static and kinematic
                        // colliders here. In Unity, pairs with no dynamic body raise no collision
                        // messages.
                        if (own.isTrigger || other.isTrigger) { if (a.Intersects(other.bounds)) nowInside.Add(pair); }
                        else if ((otherBody == null || otherBody.isKinematic || !rb.isKinematic))
                        { Bounds grown = a; grown.Expand(Skin * 2f); if (grown.Intersects(other.bounds)) nowTouching.Add(pair); }
                    }
                }
            }
            // Only enter and exit messages are raised. Unity also sends OnCollisionStay and
            // OnTriggerStay every step while a pair stays in contact.
            Raise(touching, nowTouching, "OnCollisionEnter", "OnCollisionExit", true);
            Raise(inside, nowInside, "OnTriggerEnter", "OnTriggerExit", false);
        }

        static void Raise(HashSet<(Collider, Collider)> before, HashSet<(Collider, Collider)> now, string enter, string exit, bool collision)
        {
            foreach (var pair in now) if (!before.Contains(pair)) { Send(pair.Item1, pair.Item2, enter, collision); Send(pair.Item2, pair.Item1, enter, collision); }
            foreach (var pair in before) if (!now.Contains(pair)) { Send(pair.Item1, pair.Item2, exit, collision); Send(pair.Item2, pair.Item1, exit, collision); }
            before.Clear();
            before.UnionWith(now);
        }

        static void Send(Collider to, Collider other, string message, bool collision)
        {
            if (to.destroyed || other.destroyed) return;
            object arg = collision ? new Collision { collider = other } : (object)other;
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
                    if (!b.destroyed && go.activeInHierarchy) Messages.Send(b, message, arg);
        }

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q) =>
            c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in colliders.ToArray())
            {
                if (!Accepts(c, layerMask, queryTriggerInteraction)) continue;
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float near = 0f, far = maxDistance; int hitAxis = -1;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Mathf.Abs(d[i]) < 1e-8f) { if (origin[i] < b.min[i] || origin[i] > b.max[i]) near = far + 1f; continue; }
                    float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; hitAxis = i; }
                    far = Mathf.Min(far, t2);
                }
                if (near > far || hitAxis < 0) continue;
                Vector3 normal = Vector3.zero;
                normal[hitAxis] = d[hitAxis] > 0f ? -1f : 1f;
                hits.Add(new RaycastHit { collider = c, distance = near, point = origin + d * near, normal = normal });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        /// <summary>
        /// The orientation is ignored, so the box is always axis-aligned. Unity rotates the box.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(new Bounds(center, halfExtents * 2f), results, mask, queryTriggerInteraction);
        /// <summary>
        /// The sphere is tested as the cube that holds it, as with SphereCollider, while Unity
        /// tests a true sphere.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(new Bounds(position, Vector3.one * radius * 2f), results, layerMask, queryTriggerInteraction);
        static int Overlap(Bounds box, Collider[] results, int mask, QueryTriggerInteraction q)
            => Fill(colliders.FindAll(c => Accepts(c, mask, q) && c.bounds.Intersects(box)).ToArray(), results);
        static int Fill<T>(T[] found, T[] results) { int n = Mathf.Min(found.Length, results.Length); Array.Copy(found, results, n); return n; }
    }
}
