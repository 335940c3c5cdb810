// Stand-in for the Unity engine (UnityEngine): colliders, Rigidbody and Physics queries, in simulated
// fixed steps. Not Unity's code (nor PhysX); written from the scripts' calls. Shapes are world-aligned
// boxes (a rotated box takes the box around it) and spheres; the ground is the plane y = 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A shape that overlaps others; a trigger reports overlaps to the scripts.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>Takes part in physics: enabled, on a running object.</summary>
        internal bool Live => enabled && !_destroyed && gameObject.Running;

        /// <summary>World box around the shape.</summary>
        internal abstract (Vector3 min, Vector3 max) Bounds();

        internal abstract bool Overlaps(Vector3 min, Vector3 max);
        internal abstract bool Overlaps(Vector3 centre, float radius);
        internal abstract bool Overlaps(Collider other);
    }

    /// <summary>A box of size around center, in the object's space.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>World corners (min, max) of the box around the transformed box.</summary>
        internal override (Vector3 min, Vector3 max) Bounds()
        {
            var t = transform;
            var scale = t.lossyScale;
            var half = Vector3.Scale(size, scale) * 0.5f;
            var mid = t.position + t.rotation * Vector3.Scale(center, scale);
            var ext = Vector3.zero;
            foreach (var axis in new[] { new Vector3(half.x, 0, 0), new Vector3(0, half.y, 0), new Vector3(0, 0, half.z) })
            {
                var r = t.rotation * axis;
                ext += new Vector3(Math.Abs(r.x), Math.Abs(r.y), Math.Abs(r.z));
            }
            return (mid - ext, mid + ext);
        }

        internal override bool Overlaps(Vector3 min, Vector3 max)
        {
            var (a, b) = Bounds();
            return a.x <= max.x && b.x >= min.x && a.y <= max.y && b.y >= min.y && a.z <= max.z && b.z >= min.z;
        }

        internal override bool Overlaps(Vector3 centre, float radius)
        {
            var (a, b) = Bounds();
            var closest = new Vector3(Mathf.Clamp(centre.x, a.x, b.x), Mathf.Clamp(centre.y, a.y, b.y), Mathf.Clamp(centre.z, a.z, b.z));
            return (closest - centre).sqrMagnitude <= radius * radius;
        }

        internal override bool Overlaps(Collider other)
        {
            var (a, b) = Bounds();
            return other.Overlaps(a, b);
        }
    }

    /// <summary>A sphere of radius around center, in the object's space.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal Vector3 Centre => transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale);

        internal float Radius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override (Vector3 min, Vector3 max) Bounds()
        {
            var c = Centre;
            var r = new Vector3(Radius, Radius, Radius);
            return (c - r, c + r);
        }

        internal override bool Overlaps(Vector3 min, Vector3 max)
        {
            var c = Centre;
            var closest = new Vector3(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y), Mathf.Clamp(c.z, min.z, max.z));
            return (closest - c).sqrMagnitude <= Radius * Radius;
        }

        internal override bool Overlaps(Vector3 centre, float radius)
        {
            var r = Radius + radius;
            return (Centre - centre).sqrMagnitude <= r * r;
        }

        internal override bool Overlaps(Collider other) => other.Overlaps(Centre, Radius);
    }

    /// <summary>How AddForce applies.</summary>
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1
    }

    /// <summary>Axes a Rigidbody may not move or turn along.</summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotation = 112
    }

    /// <summary>A body moved by its velocity and by gravity, stopped by the ground at y = 0.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; } = Vector3.zero;
        public Vector3 angularVelocity { get; set; } = Vector3.zero;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        /// <summary>One fixed step: gravity, frozen axes, motion, ground.</summary>
        internal void Step(float dt)
        {
            if (isKinematic) return;
            var v = velocity;
            if (useGravity) v.y -= 9.81f * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            var before = transform.position;
            var after = before + v * dt;
            if (before.y >= 0f && after.y < 0f)
            {
                after.y = 0f;
                v.y = 0f;
            }
            velocity = v;
            transform.position = after;
            if ((constraints & RigidbodyConstraints.FreezeRotation) == 0 && angularVelocity != Vector3.zero)
                transform.rotation = Quaternion.Euler(angularVelocity * (dt * Mathf.Rad2Deg)) * transform.rotation;
        }
    }

    /// <summary>Overlap queries, and the fixed step that moves bodies and reports triggers.</summary>
    public static class Physics
    {
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        /// <summary>Enabled colliders of active objects touching the sphere (triggers too).</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => c.Overlaps(position, radius)).ToArray();

        /// <summary>Enabled colliders of active objects touching the world-aligned box.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) =>
            Colliders().Where(c => c.Overlaps(center - halfExtents, center + halfExtents)).ToArray();

        private static Collider[] Colliders() =>
            Engine.Live.ToArray().Where(g => g.Running).SelectMany(g => g._components.OfType<Collider>()).Where(c => c.Live).ToArray();

        internal static void Clear() => _touching = new HashSet<(Collider, Collider)>();

        /// <summary>Moves the bodies, then sends OnTriggerEnter/Stay/Exit to both objects of each pair.</summary>
        internal static void Simulate()
        {
            foreach (var body in Engine.Running<Rigidbody>()) body.Step(Time.fixedDeltaTime);

            var colliders = Colliders();
            var bounds = colliders.Select(c => c.Bounds()).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < colliders.Length; i++)
            {
                for (var j = i + 1; j < colliders.Length; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                    var (amin, amax) = bounds[i];
                    var (bmin, bmax) = bounds[j];
                    var boxesTouch = amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
                    if (boxesTouch && (a is BoxCollider && b is BoxCollider || a.Overlaps(b))) now.Add((a, b));
                }
            }
            var before = _touching;
            _touching = now;
            foreach (var (a, b) in before)
            {
                if (now.Contains((a, b)) || a._destroyed || b._destroyed) continue;
                Send(a, b, "OnTriggerExit");
            }
            foreach (var (a, b) in now)
            {
                if (a.Live && b.Live) Send(a, b, before.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
            }
        }

        /// <summary>The message to the scripts (enabled or not) of both objects, if still running.</summary>
        private static void Send(Collider a, Collider b, string message)
        {
            Send(a.gameObject, message, b);
            Send(b.gameObject, message, a);
        }

        private static void Send(GameObject target, string message, Collider other)
        {
            if (!target.Running) return;
            foreach (var script in target._components.OfType<MonoBehaviour>().ToArray())
            {
                if (script._awoken && !script._destroyed) Engine.Call(script, message, other);
            }
        }
    }
}
