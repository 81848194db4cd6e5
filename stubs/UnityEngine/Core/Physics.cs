// Stand-in for Unity's physics: colliders as axis-aligned boxes, Rigidbody motion with push-out, SphereCast, OverlapCapsule, contacts and triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { ContinuousDynamic }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        /// <summary>
        /// Only "Default" resolves, to layer 0; any other name gives -1, while Unity also resolves
        /// its other built-in layers, such as Water and UI, and any user-defined ones.
        /// </summary>
        public static int NameToLayer(string name) => name == "Default" ? 0 : -1;
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool Live => enabled && !destroyed && gameObject.Live;
        internal abstract Vector3 HalfExtents(Vector3 scale);
        /// <summary>
        /// Rotation is ignored: each collider is treated as an axis-aligned box around its scaled
        /// center, so spheres, capsules and rotated boxes touch and are hit as boxes, unlike
        /// Unity's exact shapes.
        /// </summary>
        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = transform.lossyScale, c = transform.position + Vector3.Scale(center, scale);
            Vector3 half = HalfExtents(new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            min = c - half; max = c + half;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfExtents(Vector3 s) => Vector3.Scale(size, s) * .5f;
    }

    public sealed class SphereCollider : Collider
    {
        public float radius = .5f;
        internal override Vector3 HalfExtents(Vector3 s) => Vector3.one * radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
    }

    public sealed class CapsuleCollider : Collider
    {
        public float radius = .5f, height = 2f;
        internal override Vector3 HalfExtents(Vector3 s)
        {
            float r = radius * Mathf.Max(s.x, s.z);
            return new Vector3(r, Mathf.Max(r, height * s.y * .5f), r);
        }
    }

    public sealed class Rigidbody : Component
    {
        /// <summary>
        /// Only isKinematic, useGravity, linearVelocity and MovePosition act in the physics step
        /// here; mass, damping, constraints, freezeRotation and interpolation are stored but have
        /// no effect, unlike Unity.
        /// </summary>
        public bool isKinematic, useGravity = true, freezeRotation;
        public float mass = 1f, linearDamping, angularDamping;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 linearVelocity;
        internal Vector3? target, lastPosition;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// The target is applied only to kinematic bodies and dropped for dynamic ones, while Unity
        /// moves a non-kinematic body as well.
        /// </summary>
        public void MovePosition(Vector3 position) => target = position;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint { public Vector3 normal; }

    public sealed class Collision
    {
        internal readonly List<ContactPoint> list = new List<ContactPoint>();
        public ContactPoint[] contacts => list.ToArray();
    }

    public static class Physics
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static int defaultSolverIterations = 6, defaultSolverVelocityIterations = 1;
        static Dictionary<(Rigidbody, Object), Collision> touching = new Dictionary<(Rigidbody, Object), Collision>();
        static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>();

        public static void SyncTransforms() { }
        internal static void Clear() { touching.Clear(); overlapping.Clear(); }

        static List<Collider> Colliders(int mask = ~0, QueryTriggerInteraction query = QueryTriggerInteraction.Collide) =>
            Host.LiveComponents<Collider>().Where(c => c.Live && (mask & 1 << c.gameObject.layer) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore)).ToList();

        static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) =>
            aMin.x < bMax.x && bMin.x < aMax.x && aMin.y < bMax.y && bMin.y < aMax.y && aMin.z < bMax.z && bMin.z < aMax.z;

        static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) =>
            new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                c.Bounds(out Vector3 min, out Vector3 max);
                if ((Clamp(origin, min, max) - origin).sqrMagnitude < radius * radius) continue;
                // The box grown by the radius on every side stands in for the swept sphere, so
                // near edges and corners it reports a hit sooner than Unity's exact sphere cast.
                Vector3 eMin = min - Vector3.one * radius, eMax = max + Vector3.one * radius;
                float enter = 0f, exit = float.MaxValue; int axis = -1;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-6f) { if (origin[i] < eMin[i] || origin[i] > eMax[i]) exit = -1f; continue; }
                    float t1 = (eMin[i] - origin[i]) / dir[i], t2 = (eMax[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; axis = i; }
                    exit = Mathf.Min(exit, t2);
                }
                if (axis < 0 || enter > exit || enter > best) continue;
                best = enter;
                Vector3 normal = Vector3.zero; normal[axis] = -Mathf.Sign(dir[axis]);
                Vector3 at = origin + dir * enter;
                hitInfo = new RaycastHit { point = Clamp(at, min, max), normal = normal, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 r = Vector3.one * radius;
            Vector3 min = new Vector3(Mathf.Min(point0.x, point1.x), Mathf.Min(point0.y, point1.y), Mathf.Min(point0.z, point1.z)) - r;
            Vector3 max = new Vector3(Mathf.Max(point0.x, point1.x), Mathf.Max(point0.y, point1.y), Mathf.Max(point0.z, point1.z)) + r;
            return Colliders(layerMask, queryTriggerInteraction).Where(c => { c.Bounds(out Vector3 a, out Vector3 b); return Overlap(min, max, a, b); }).ToArray();
        }

        /// <summary>One physics step: kinematic moves, dynamic motion with push-out and contacts, then trigger and collision messages.</summary>
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            List<Collider> colliders = Colliders();
            var contacts = new Dictionary<(Rigidbody, Object), Collision>();
            foreach (Rigidbody body in Host.LiveComponents<Rigidbody>().ToList())
            {
                if (body.isKinematic)
                {
                    if (body.target.HasValue) body.position = body.target.Value;
                    body.linearVelocity = body.lastPosition.HasValue ? (body.position - body.lastPosition.Value) / dt : Vector3.zero;
                }
                else
                {
                    if (body.useGravity) body.linearVelocity += gravity * dt;
                    body.position += body.linearVelocity * dt;
                    PushOut(body, colliders, contacts);
                }
                body.target = null;
                body.lastPosition = body.position;
            }
            foreach (var pair in contacts)
                Send(pair.Key.Item1.gameObject, touching.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter", pair.Value);
            foreach (var pair in touching)
                if (!contacts.ContainsKey(pair.Key) && pair.Key.Item1) Send(pair.Key.Item1.gameObject, "OnCollisionExit", pair.Value);
            touching = contacts;
            Triggers(colliders);
        }

        static void PushOut(Rigidbody body, List<Collider> colliders, Dictionary<(Rigidbody, Object), Collision> contacts)
        {
            List<Collider> own = colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body).ToList();
            foreach (Collider mine in own)
                foreach (Collider other in colliders)
                {
                    if (other.isTrigger || other.attachedRigidbody == body) continue;
                    mine.Bounds(out Vector3 aMin, out Vector3 aMax);
                    other.Bounds(out Vector3 bMin, out Vector3 bMax);
                    if (!Overlap(aMin, aMax, bMin, bMax)) continue;
                    int axis = 0; float depth = float.MaxValue, sign = 1f;
                    for (int i = 0; i < 3; i++)
                    {
                        float up = bMax[i] - aMin[i], down = aMax[i] - bMin[i];
                        if (up < depth) { depth = up; axis = i; sign = 1f; }
                        if (down < depth) { depth = down; axis = i; sign = -1f; }
                    }
                    Vector3 normal = Vector3.zero; normal[axis] = sign;
                    body.position += normal * depth;
                    Vector3 v = body.linearVelocity;
                    if (v[axis] * sign < 0f) { v[axis] = 0f; body.linearVelocity = v; }
                    Object key = (Object)other.attachedRigidbody ?? other;
                    if (!contacts.TryGetValue((body, key), out Collision collision)) contacts[(body, key)] = collision = new Collision();
                    collision.list.Add(new ContactPoint { normal = normal });
                }
        }

        static void Triggers(List<Collider> colliders)
        {
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Trigger pairs count whether or not either collider has a Rigidbody, while
                    // Unity sends trigger messages only when one of them does.
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject || a.attachedRigidbody is Rigidbody body && body == b.attachedRigidbody) continue;
                    a.Bounds(out Vector3 aMin, out Vector3 aMax);
                    b.Bounds(out Vector3 bMin, out Vector3 bMax);
                    if (Overlap(aMin, aMax, bMin, bMax)) now.Add((a, b));
                }
            foreach (var (a, b) in now) TriggerMessage(overlapping.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter", a, b);
            foreach (var (a, b) in overlapping) if (!now.Contains((a, b)) && a.Live && b.Live) TriggerMessage("OnTriggerExit", a, b);
            overlapping = now;
        }

        static void TriggerMessage(string message, Collider a, Collider b)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                if (!self.Live || !other.Live) continue;
                Send(self.gameObject, message, other);
                Rigidbody body = self.attachedRigidbody;
                if (body && body.gameObject != self.gameObject) Send(body.gameObject, message, other);
            }
        }

        static void Send(GameObject go, string message, object argument)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (mb.awoken && mb.gameObject.Live) Host.Send(mb, message, argument);
        }
    }
}
