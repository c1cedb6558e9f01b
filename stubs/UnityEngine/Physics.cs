// Stand-in for the Unity engine (not Unity's code): plain physics on world boxes: Rigidbody, colliders, resting contact, triggers, Raycast, LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float mass = 1;
        public bool isKinematic, useGravity = true;

        /// <summary>
        /// Velocity changes at once, and a mass of 0 or less counts as 1; Unity instead adds the
        /// force to the body during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force)
        {
            if (!isKinematic) velocity += force / (mass > 0 ? mass : 1) * Time.fixedDeltaTime;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t is object; t = t.p)
                {
                    var r = t.go.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }

        // World AABB of a local box.
        internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f, min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                min = i == 0 ? p : Vector3.Min(min, p);
                max = i == 0 ? p : Vector3.Max(max, p);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => Box(transform, center, size);
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Road", "Vehicle", "Flash", "Prop" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        static Dictionary<long, (Collider a, Collider b)> touching = new Dictionary<long, (Collider, Collider)>();

        internal static void Clear() => touching.Clear();

        static bool Live(Collider c) => !c.destroyed && c.enabled && !c.go.asset && c.go.activeInHierarchy;
        static bool Dynamic(Rigidbody r) => r is object && !r.destroyed && !r.isKinematic && !r.go.asset && r.go.activeInHierarchy;

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x && amax.x > bmin.x && amin.y < bmax.y && amax.y > bmin.y && amin.z < bmax.z && amax.z > bmin.z;
        }

        // An enabled non-trigger collider box on the mask within maxDistance; boxes that contain the origin are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            // Triggers are always skipped, and the default mask includes the Ignore Raycast layer,
            // while Unity's defaults hit triggers and leave that layer out; every collider is
            // tested as its world box, not its real shape.
            if (direction.sqrMagnitude < 1e-12f) return false;
            Vector3 d = direction.normalized;
            foreach (var c in colliderSnapshot())
            {
                if (c.isTrigger || (layerMask & (1 << c.go.layer)) == 0) continue;
                Bounds b = c.bounds;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f) { miss = origin[i] < b.min[i] || origin[i] > b.max[i]; continue; }
                    float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (!miss && enter >= 0 && enter <= exit && enter <= maxDistance) return true;
            }
            return false;
        }

        static Collider[] colliderSnapshot() => Engine.colliders.Where(Live).ToArray();

        // One fixed step: integrate, push dynamic bodies out of static boxes, then trigger enter/exit.
        internal static void Simulate(float dt)
        {
            // Only dynamic bodies against static boxes are pushed apart, and only enter and exit
            // messages are sent; Unity also separates two dynamic bodies from each other and sends
            // OnTriggerStay.
            foreach (var rb in Engine.bodies.ToArray())
            {
                if (!Dynamic(rb)) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                var t = rb.transform;
                t.position += rb.velocity * dt;
                float w = rb.angularVelocity.magnitude;
                if (w > 1e-6f) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, rb.angularVelocity / w) * t.rotation;
            }

            var live = colliderSnapshot();
            var att = live.Select(c => c.attachedRigidbody).ToArray();
            var statics = new List<Bounds>();
            for (int i = 0; i < live.Length; i++) if (!live[i].isTrigger && att[i] is null) statics.Add(live[i].bounds);
            for (int i = 0; i < live.Length; i++)
            {
                var rb = att[i];
                if (live[i].isTrigger || !Dynamic(rb)) continue;
                Bounds a = live[i].bounds;
                foreach (var s in statics)
                {
                    if (!Overlap(a, s)) continue;
                    int axis = 0;
                    float pen = float.MaxValue, dir = 1;
                    for (int k = 0; k < 3; k++)
                    {
                        float up = s.max[k] - a.min[k], down = a.max[k] - s.min[k];
                        if (Math.Min(up, down) < pen) { pen = Math.Min(up, down); axis = k; dir = up < down ? 1 : -1; }
                    }
                    var n = Vector3.zero;
                    n[axis] = dir;
                    rb.transform.position += n * pen;
                    a.center += n * pen;
                    float vn = Vector3.Dot(rb.velocity, n);
                    if (vn < 0) rb.velocity -= n * vn;
                    // A body resting on a static top face settles flat on it, keeping its heading.
                    if (axis == 1 && dir > 0) rb.transform.rotation = Quaternion.FromToRotation(rb.transform.up, Vector3.up) * rb.transform.rotation;
                }
            }

            var now = new Dictionary<long, (Collider, Collider)>();
            var bounds = live.Select(c => c.bounds).ToArray();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    if (!live[i].isTrigger && !live[j].isTrigger || att[i] is null && att[j] is null || ReferenceEquals(att[i], att[j])) continue;
                    if (!Overlap(bounds[i], bounds[j])) continue;
                    Collider a = live[i], b = live[j];
                    if (a.id > b.id) (a, b) = (b, a);
                    now[((long)a.id << 32) | (uint)b.id] = (a, b);
                }
            foreach (var kv in now.ToArray())
            {
                if (touching.ContainsKey(kv.Key)) continue;
                if (Live(kv.Value.Item1) && Live(kv.Value.Item2)) Notify(kv.Value.Item1, kv.Value.Item2, "OnTriggerEnter");
                else now.Remove(kv.Key);
            }
            foreach (var kv in touching)
                if (!now.ContainsKey(kv.Key) && Live(kv.Value.a) && Live(kv.Value.b)) Notify(kv.Value.a, kv.Value.b, "OnTriggerExit");
            touching = now;
        }

        // To every script on each collider's object, and on its rigidbody's object if that is another one.
        static void Notify(Collider a, Collider b, string msg)
        {
            Send(a.gameObject, msg, b);
            var ra = a.attachedRigidbody;
            if (ra is object && ra.go != a.go) Send(ra.go, msg, b);
            Send(b.gameObject, msg, a);
            var rb = b.attachedRigidbody;
            if (rb is object && rb.go != b.go) Send(rb.go, msg, a);
        }

        static void Send(GameObject go, string msg, Collider other)
        {
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) Engine.Send(mb, msg, other);
        }
    }
}
