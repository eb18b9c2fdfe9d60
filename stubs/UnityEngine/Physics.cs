// Stand-in for Unity's physics: axis-aligned box and sphere colliders, rigidbodies, raycasts, overlaps and triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        VelocityChange
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform => collider.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;
        public Vector3 center;

        /// <summary>
        /// This offset and the extents below ignore rotation, so every box here stays axis-aligned,
        /// unlike Unity, where a box collider and its center offset turn with the transform.
        /// </summary>
        internal Vector3 Center => transform.position + Vector3.Scale(center, transform.lossyScale);

        internal Vector3 Scale
        {
            get { Vector3 s = transform.lossyScale; return new(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); }
        }

        internal abstract Vector3 Extents { get; }

        internal abstract Vector3 Closest(Vector3 p);

        // Distance along the unit direction to where the ray enters, or -1 (missed, or starts inside).
        internal abstract float Enter(Vector3 origin, Vector3 dir);

        public Rigidbody attachedRigidbody
        {
            get
            {
                Transform t = transform;
                while (t.parent != null && t.GetComponent<Rigidbody>() == null)
                {
                    t = t.parent;
                }
                return t.GetComponent<Rigidbody>();
            }
        }

        internal bool Overlaps(Collider o)
        {
            if (o is SphereCollider s)
            {
                return (Closest(s.Center) - s.Center).magnitude <= s.Extents.x;
            }
            if (this is SphereCollider)
            {
                return o.Overlaps(this);
            }
            Vector3 d = o.Center - Center, e = Extents + o.Extents;
            return Math.Abs(d.x) <= e.x && Math.Abs(d.y) <= e.y && Math.Abs(d.z) <= e.z;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 Extents => Vector3.Scale(size, Scale) * 0.5f;

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = Center, e = Extents;
            return new(Mathf.Clamp(p.x, c.x - e.x, c.x + e.x), Mathf.Clamp(p.y, c.y - e.y, c.y + e.y), Mathf.Clamp(p.z, c.z - e.z, c.z + e.z));
        }

        internal override float Enter(Vector3 origin, Vector3 dir)
        {
            Vector3 c = origin - Center, e = Extents;
            float[] o = { c.x, c.y, c.z }, d = { dir.x, dir.y, dir.z }, h = { e.x, e.y, e.z };
            float near = 0, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (Math.Abs(o[i]) > h[i])
                    {
                        return -1;
                    }
                    continue;
                }
                float a = (-h[i] - o[i]) / d[i], b = (h[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            return near > 0 && near <= far ? near : -1;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 Extents
        {
            get { Vector3 s = Scale; return Vector3.one * radius * Math.Max(s.x, Math.Max(s.y, s.z)); }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 d = p - Center;
            return d.magnitude <= Extents.x ? p : Center + d.normalized * Extents.x;
        }

        internal override float Enter(Vector3 origin, Vector3 dir)
        {
            Vector3 m = origin - Center;
            float b = Vector3.Dot(m, dir), c = m.sqrMagnitude - Extents.x * Extents.x, disc = b * b - c;
            return c > 0 && b < 0 && disc >= 0 ? -b - Mathf.Sqrt(disc) : -1;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public bool isKinematic;
        public bool useGravity = true;
        [NonSerialized] public Vector3 velocity;
        [NonSerialized] HashSet<(Collider, Collider)> touching = new();

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += mode == ForceMode.Force ? force / mass * Time.fixedDeltaTime : force;
        }

        /// <summary>
        /// Sets the position at once, whereas Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        /// <summary>
        /// Unlike Unity's solver, the only contact response here lifts a falling body onto the top
        /// face of solid colliders under it, so sideways and upward contacts pass through, and no
        /// OnCollision messages are sent.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Collider[] own = GetComponentsInChildren<Collider>().Where(c => c.enabled && c.attachedRigidbody == this).ToArray();
            Collider[] others = Physics.Colliders(Physics.AllLayers).Where(c => c.transform.root != transform.root).ToArray();
            if (!isKinematic)
            {
                if (useGravity)
                {
                    velocity += Physics.gravity * dt;
                }
                transform.position += velocity * dt;
                Collider[] solid = own.Where(c => !c.isTrigger).ToArray();
                if (velocity.y <= 0 && solid.Length > 0)
                {
                    float bottom = solid.Min(c => c.Center.y - c.Extents.y), top = float.NegativeInfinity;
                    foreach (Collider o in others.Where(o => !o.isTrigger && solid.Any(c => Across(c, o))))
                    {
                        float t = o.Center.y + o.Extents.y;
                        if (bottom < t && bottom - velocity.y * dt >= t - 1e-3f)
                        {
                            top = Math.Max(top, t);
                        }
                    }
                    if (top > bottom)
                    {
                        transform.position += Vector3.up * (top - bottom);
                        velocity.y = 0;
                    }
                }
            }
            HashSet<(Collider, Collider)> now = new();
            foreach (Collider mine in own)
            {
                foreach (Collider other in others.Where(o => (o.isTrigger || mine.isTrigger) && mine.Overlaps(o)))
                {
                    Rigidbody body = other.attachedRigidbody;
                    if (now.Add((mine, other)) && !touching.Contains((mine, other)) && (body == null || !body.touching.Contains((other, mine))))
                    {
                        // Only OnTriggerEnter is sent in this stub; Unity also sends OnTriggerStay
                        // and OnTriggerExit.
                        Host.SendMessage(gameObject, "OnTriggerEnter", other);
                        Host.SendMessage(other.gameObject, "OnTriggerEnter", mine);
                    }
                }
            }
            touching = now;
        }

        static bool Across(Collider a, Collider b)
        {
            Vector3 d = a.Center - b.Center, e = a.Extents + b.Extents;
            return Math.Abs(d.x) < e.x && Math.Abs(d.z) < e.z;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        /// <summary>
        /// Gravity is read-only here, while Unity lets Physics.gravity be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0, -9.81f, 0);

        internal static IEnumerable<Collider> Colliders(int layerMask) =>
            Host.SceneComponents().OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                float t = c.Enter(origin, dir);
                if (t >= 0 && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Colliders(layerMask).Where(c => (c.Closest(position) - position).magnitude <= radius).ToArray();
    }
}
