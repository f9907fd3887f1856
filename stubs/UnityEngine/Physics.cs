// Stand-in for the engine's physics. Each frame, before FixedUpdate, rigidbodies that are not kinematic move by their
// velocity under gravity and drag; then colliders of rigidbodies that start or stop overlapping another collider's world
// bounds get OnTriggerEnter/Exit (when one is a trigger) or OnCollisionEnter/Exit (when a moving body is involved).
// There is no collision response. Ray, capsule and overlap queries test the enabled colliders' world bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { Interpolate }
    /// <summary>
    /// The engine's enum also has Average as 0, its default, so bounceCombine and frictionCombine
    /// here start at an unnamed 0.
    /// </summary>
    public enum PhysicMaterialCombine { Multiply = 1, Minimum = 2, Maximum = 3 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class PhysicMaterial : Object
    {
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public PhysicMaterialCombine bounceCombine { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
    }

    public class Rigidbody : Component
    {
        static Rigidbody() { Engine.OnPhysicsStep += Physics.Step; }

        Vector3 v;
        bool sleeping;

        public Vector3 velocity { get { return v; } set { v = value; sleeping = false; } }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        /// <summary>
        /// Defaults to Interpolate, the only member of this enum; in the engine the default is
        /// None.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { velocity += force / mass * Time.fixedDeltaTime; }
        public void Sleep() { sleeping = true; }

        internal void Integrate(float dt)
        {
            if (isKinematic || sleeping) return;
            if (useGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            transform.position += v * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; } = new PhysicMaterial();
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        // A box given in local space, as the world bounds of its eight corners.
        internal Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
            }
            return b;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return enabled && Physics.Hit(this, ray, maxDistance, 0f, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds() { return BoxBounds(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * r);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Bounds WorldBounds()
        {
            var size = Vector3.one * 2f * radius;
            size[direction] = Mathf.Max(height, 2f * radius);
            return BoxBounds(center, size);
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds WorldBounds() { return BoxBounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius)); }

        // Moves until the first collider in the way (a sphere cast of the controller's radius), and tells of the hit.
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            float length = motion.magnitude;
            // The engine's Move slides along what it hits and climbs steps. Here the motion stops
            // at the first hit and the rest is dropped. For example, motion (3, 0, 0) toward a
            // wall whose face is 1 beyond the controller's side moves it only 1.
            if (enabled && length > 0f && Physics.Sweep(this, motion / length, length, out var hit))
            {
                motion = motion / length * hit.distance;
                flags = hit.normal.y > 0.7f ? CollisionFlags.Below : hit.normal.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
                Engine.Send(gameObject, "OnControllerColliderHit", new ControllerColliderHit { collider = hit.collider });
            }
            transform.position += motion;
            return flags;
        }
    }

    public class ControllerColliderHit
    {
        /// <summary>
        /// Only collider is set here. The engine's class also reports the contact point, normal,
        /// move direction and move length.
        /// </summary>
        public Collider collider { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        internal Collision(Collider self, Collider other)
        {
            collider = other;
            var a = self.bounds;
            var p = other.bounds.ClosestPoint(a.center);
            var n = (a.center - p).normalized;
            contacts = new[] { new ContactPoint { point = p, normal = n == Vector3.zero ? Vector3.up : n } };
        }

        public Collider collider { get; private set; }
        public ContactPoint[] contacts { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        const float Far = float.PositiveInfinity;

        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static (Collider, Collider) Pair(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore) ignored.Add(Pair(collider1, collider2)); else ignored.Remove(Pair(collider1, collider2));
        }

        static List<Collider> Colliders(int layerMask)
        {
            return Engine.FindAll(typeof(Collider)).Cast<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
        }

        // The ray against the collider's world bounds grown by radius; the normal is that of the face it enters by.
        internal static bool Hit(Collider c, Ray ray, float maxDistance, float radius, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            // Bounds are axis-aligned boxes, so a sphere is hit as the cube around it and a
            // rotated box as the larger box enclosing it. The engine tests the real shapes.
            var b = c.bounds;
            b.extents += Vector3.one * radius;
            if (!b.IntersectRay(ray, out float d) || d > maxDistance) return false;
            var p = ray.GetPoint(d);
            var normal = -ray.direction;
            if (d > 0f)
            {
                int axis = 0;
                float best = -1f;
                for (int i = 0; i < 3; i++)
                {
                    float e = b.extents[i] > 0f ? Mathf.Abs(p[i] - b.center[i]) / b.extents[i] : 1f;
                    if (e > best) { best = e; axis = i; }
                }
                normal = Vector3.zero;
                normal[axis] = p[axis] < b.center[axis] ? -1f : 1f;
            }
            hit = new RaycastHit { point = p - normal * radius, normal = normal, distance = d, collider = c };
            return true;
        }

        static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask)) if (Hit(c, ray, maxDistance, radius, out var h)) hits.Add(h);
            return hits.ToArray();
        }

        static bool Closest(RaycastHit[] hits, out RaycastHit hit)
        {
            hit = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Far, int layerMask = DefaultRaycastLayers) { return Cast(ray, 0f, maxDistance, layerMask); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Far, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new Ray(origin, direction), 0f, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Far, int layerMask = DefaultRaycastLayers)
        {
            return Closest(Cast(ray, 0f, maxDistance, layerMask), out hitInfo);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Far, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
        {
            // The engine tests the capsule's volume against collider shapes. Here a ray from start
            // to end is tested against bounds grown by radius.
            return Cast(new Ray(start, end - start), radius, (end - start).magnitude, layerMask).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Colliders(layerMask).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        // A character controller's sweep: the nearest solid collider ahead, not its own, not ignored, not one it starts inside.
        internal static bool Sweep(CharacterController controller, Vector3 direction, float distance, out RaycastHit hit)
        {
            var from = controller.bounds;
            var ray = new Ray(from.center, direction);
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(AllLayers))
                if (c.gameObject != controller.gameObject && !c.isTrigger && !ignored.Contains(Pair(controller, c))
                    && Hit(c, ray, distance, from.extents.x, out var h) && h.distance > 0f) hits.Add(h);
            return Closest(hits.ToArray(), out hit);
        }

        // The engine's physics step, run once a frame before FixedUpdate.
        internal static void Step()
        {
            // Bodies move once a frame by Time.deltaTime. The engine steps physics at
            // fixedDeltaTime, possibly several times in a frame or not at all.
            foreach (Rigidbody body in Engine.FindAll(typeof(Rigidbody))) body.Integrate(Time.deltaTime);
            var all = Colliders(AllLayers);
            var bodies = all.ToDictionary(c => c, c => c.attachedRigidbody);
            var boxes = all.ToDictionary(c => c, c => c.bounds);
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in all)
            {
                var ra = bodies[a];
                if (ra == null || !ra.detectCollisions) continue;
                foreach (var b in all)
                {
                    var rb = bodies[b];
                    if (rb == ra || (rb != null && !rb.detectCollisions) || ignored.Contains(Pair(a, b)) || !boxes[a].Intersects(boxes[b])) continue;
                    bool moving = !ra.isKinematic || (rb != null && !rb.isKinematic);
                    if (a.isTrigger || b.isTrigger || moving) now.Add(Pair(a, b));
                }
            }
            // Only Enter and Exit are sent. The engine also sends OnTriggerStay and
            // OnCollisionStay while a pair keeps touching.
            foreach (var p in now.Where(p => !touching.Contains(p)).ToList()) Tell(p.Item1, p.Item2, "Enter");
            var live = new HashSet<Collider>(all);
            foreach (var p in touching.Where(p => !now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)).ToList()) Tell(p.Item1, p.Item2, "Exit");
            touching = now;
        }

        static void Tell(Collider a, Collider b, string phase)
        {
            if (!a || !b) return;
            bool trigger = a.isTrigger || b.isTrigger;
            Send(a, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)b : new Collision(a, b));
            if (a && b) Send(b, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)a : new Collision(b, a));
        }

        // To the collider's object, and to its rigidbody's object when that is another.
        static void Send(Collider c, string message, object arg)
        {
            var body = c.attachedRigidbody;
            Engine.Send(c.gameObject, message, arg);
            if (body != null && body.gameObject != c.gameObject) Engine.Send(body.gameObject, message, arg);
        }
    }
}
