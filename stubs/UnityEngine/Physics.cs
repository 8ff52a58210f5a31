// Stand-in for the Unity engine (not Unity): rigidbodies moved each fixed step, box colliders,
// sphere overlaps, raycasts and trigger entries. Boxes are axis-aligned; bodies do not push each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public enum ForceMode { Impulse }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyConstraints constraints;

        // An impulse on a body of unit mass.
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool isTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        internal virtual (Vector3 min, Vector3 max) Box => (transform.position, transform.position);
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override (Vector3 min, Vector3 max) Box
        {
            get
            {
                // Rotation and scale are ignored here, so the box is size centred on position plus
                // center, along the world axes; Unity's BoxCollider is scaled by the transform and
                // turned with it.
                Vector3 c = transform.position + center, half = size * 0.5f;
                return (c - half, c + half);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        static HashSet<(Collider body, Collider trigger)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static IEnumerable<Collider> Colliders(int layerMask) =>
            Engine.Find<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) =>
            Colliders(layerMask).Where(c =>
            {
                var (min, max) = c.Box;
                var closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (var c in Colliders(layerMask))
            {
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                var (min, max) = c.Box;
                if (Inside(origin, min, max)) continue; // a ray that starts inside a collider does not hit it
                float near = 0f, far = best;
                if (!Slab(origin.x, d.x, min.x, max.x, ref near, ref far)
                    || !Slab(origin.y, d.y, min.y, max.y, ref near, ref far)
                    || !Slab(origin.z, d.z, min.z, max.z, ref near, ref far))
                    continue;
                best = near;
                hitInfo = new RaycastHit { point = origin + d * near, collider = c };
            }
            return hitInfo.collider != null;
        }

        static bool Inside(Vector3 p, Vector3 min, Vector3 max) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        static bool Slab(float origin, float dir, float min, float max, ref float near, ref float far)
        {
            if (MathF.Abs(dir) < 1e-8f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            near = MathF.Max(near, MathF.Min(t1, t2));
            far = MathF.Min(far, MathF.Max(t1, t2));
            return near <= far;
        }

        static bool Overlap(Collider a, Collider b)
        {
            var (amin, amax) = a.Box;
            var (bmin, bmax) = b.Box;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        // One fixed step: bodies move by their velocity, then triggers newly touched by a body hear of it.
        internal static void Simulate(float dt)
        {
            var bodies = Engine.Find<Rigidbody>().ToList();
            foreach (var rb in bodies.Where(b => !b.isKinematic))
            {
                // Nothing changes velocity here: no gravity or drag acts, unlike Unity's default
                // rigidbody, which falls under gravity.
                Vector3 step = rb.linearVelocity * dt;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionX) != 0) step.x = 0f;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) step.y = 0f;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionZ) != 0) step.z = 0f;
                rb.transform.position += step;
            }

            var triggers = Colliders(~0).Where(c => c.isTrigger).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var rb in bodies)
                foreach (var body in rb.GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger))
                    foreach (var trigger in triggers.Where(t => t.GetComponentInParent<Rigidbody>() != rb && Overlap(body, t)))
                    {
                        now.Add((body, trigger));
                        if (touching.Contains((body, trigger))) continue;
                        // Only OnTriggerEnter is sent; Unity also sends OnTriggerStay and
                        // OnTriggerExit, and OnCollisionEnter where solid colliders meet.
                        foreach (var mb in trigger.GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnTriggerEnter", body);
                        foreach (var mb in body.GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnTriggerEnter", trigger);
                    }
            touching = now;
        }
    }
}
