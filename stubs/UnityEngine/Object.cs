// Stand-in for the Unity engine (not Unity's code): Object with fake null, GameObject, Component, Behaviour, MonoBehaviour, Transform, attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        /// <summary>
        /// This is reference equality only, so a destroyed object does not Equals null here.
        /// Unity's Object.Equals goes through its null-aware comparison, under which a destroyed
        /// object does equal null.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => id;

        // A destroyed object compares equal to null and is false in a condition.
        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        internal virtual Object CloneObject()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++nextId;
            return o;
        }

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // This marks the root of the target's hierarchy, so passing a child keeps its whole
            // tree. Unity applies DontDestroyOnLoad only to root objects and warns when it is
            // given a child.
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, true, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Engine.SceneObjects<T>()) return o;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, asset, keep;
        Transform t;
        public int layer;
        /// <summary>
        /// Any string is accepted here, and CompareTag simply compares strings; Unity throws when
        /// an undefined tag is assigned. Likewise, layer takes any int, whereas Unity rejects
        /// values outside 0 to 31.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            t = new Transform { go = this };
            comps.Add(t);
            Engine.gos.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var c in components) AddComponent(c);
        }

        public Transform transform => t;
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (t.p is null || t.p.go.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            Engine.ActiveChanged(this, was);
        }

        // AddComponent<RectTransform>() turns the object's Transform into a RectTransform.
        internal void ReplaceTransform(Transform n)
        {
            var o = t;
            n.go = this; n.lp = o.lp; n.lr = o.lr; n.ls = o.ls; n.p = o.p;
            if (o.p is object) o.p.kids[o.p.kids.IndexOf(o)] = n;
            n.kids.AddRange(o.kids);
            foreach (var k in n.kids) k.p = n;
            comps[comps.IndexOf(o)] = n;
            t = n;
            o.destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T x && !c.destroyed) return x;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in comps) if (c is T x && !c.destroyed) l.Add(x);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(t, includeInactive, l, true);
            return l.Count > 0 ? l[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(t, includeInactive, l, false);
            return l.ToArray();
        }

        static void Collect<T>(Transform tr, bool inactive, List<T> l, bool first)
        {
            if (!inactive && !tr.go.activeInHierarchy) return;
            foreach (var c in tr.go.comps)
                if (c is T x && !c.destroyed) { l.Add(x); if (first) return; }
            foreach (var k in tr.kids)
            {
                Collect(k, inactive, l, first);
                if (first && l.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>()
        {
            // This walks up through inactive ancestors as well. In Unity, the parameterless
            // GetComponentInParent skips components on inactive objects.
            for (var x = t; x is object; x = x.p)
            {
                var c = x.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // A name, or a path "a/b/c" from a scene root; active objects only.
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var go = Engine.Find(name.TrimStart('/'));
                return go != null && go.activeInHierarchy ? go : null;
            }
            foreach (var go in Engine.gos)
                if (!go.destroyed && !go.asset && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        // Called on a clone made by Instantiate once all its fields are copied.
        internal virtual void Cloned() { }
    }

    public class Behaviour : Component
    {
        internal bool on = true;

        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; Engine.EnabledChanged(this); }
        }

        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableSent;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
        // Stops only coroutines started by name, and none is: every one here starts from an IEnumerator.
        public void StopCoroutine(string methodName) { }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;
        internal Transform p;
        internal readonly List<Transform> kids = new List<Transform>();

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => p is null ? lp : p.TransformPoint(lp);
            set => lp = p is null ? value : p.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => p is null ? lr : p.rotation * lr;
            set => lr = Quaternion.Normalize(p is null ? value : Quaternion.Inverse(p.rotation) * value);
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => p is null ? ls : Vector3.Scale(p.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Transform parent { get => p; set => SetParent(value, true); }
        public Transform root { get { var r = this; while (r.p is object) r = r.p; return r; } }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        // Each path segment names a direct child; inactive children are found too.
        public Transform Find(string path)
        {
            var cur = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var k in cur.kids) if (k.go.name == part) { next = k; break; }
                if (next is null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (parent == null) parent = null;
            if (ReferenceEquals(parent, p)) return;
            for (var x = parent; x is object; x = x.p) if (ReferenceEquals(x, this)) return;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            p?.kids.Remove(this);
            p = parent;
            parent?.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = parent is null ? Vector3.one : parent.lossyScale;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (parent is object && parent.go.asset) Engine.MarkAsset(go);
            Engine.ActiveChanged(go, was);
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? 0 : a / b;

        public Vector3 TransformPoint(Vector3 v)
        {
            Vector3 w = lp + lr * Vector3.Scale(ls, v);
            return p is null ? w : p.TransformPoint(w);
        }

        public Vector3 InverseTransformPoint(Vector3 v)
        {
            if (p is object) v = p.InverseTransformPoint(v);
            v = Quaternion.Inverse(lr) * (v - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The stub holds only one required type. Unity's attribute also has m_Type1 and m_Type2,
        /// with constructors that take two or three types.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
