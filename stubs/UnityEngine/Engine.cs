// Stand-in for the Unity engine (not Unity's code): the host API (Engine), the frame loop, lifecycle messages, coroutines, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameStep = 0.02f;
        public static Action<string> Log = Console.WriteLine;
        public static Vector3 acceleration;

        internal static readonly List<GameObject> gos = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysNext = new HashSet<KeyCode>();
        internal static double time, unscaled;
        internal static float frameDelta = FrameStep;
        internal static int frame;
        internal static bool inFixed;
        static double fixedAcc;
        static string pendingScene;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // ---- host API ----

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void LoadScene(string name) => pendingScene = name;
        public static void PressKey(KeyCode key) => keysNext.Add(key);
        public static void AddResource(string path, Object asset) => resources[path] = asset;

        // An asset: active but outside the scene (no messages, no physics, not found, survives loads).
        public static GameObject NewPrefab(string name) => new GameObject(name) { asset = true };

        public static void Run(float seconds)
        {
            for (long i = (long)Math.Round(seconds / (double)FrameStep); i > 0; i--) Step();
        }

        public static GameObject Find(string path)
        {
            var parts = path.Split('/', 2);
            foreach (var go in gos)
            {
                if (go.destroyed || go.asset || go.transform.p is object || go.name != parts[0]) continue;
                if (parts.Length == 1) return go;
                var t = go.transform.Find(parts[1]);
                if (t is object) return t.gameObject;
            }
            return null;
        }

        public static void PointerDown(GameObject go) => Pointer<IPointerDownHandler>(go, (h, e) => h.OnPointerDown(e));
        public static void PointerUp(GameObject go) => Pointer<IPointerUpHandler>(go, (h, e) => h.OnPointerUp(e));
        public static void Click(GameObject go) => Pointer<IPointerClickHandler>(go, (h, e) => h.OnPointerClick(e));

        // Like the event system: the nearest object (itself or up the parents) with an enabled handler gets the event.
        static void Pointer<T>(GameObject go, Action<T, PointerEventData> call) where T : class
        {
            // The event goes straight to the given object and up its parents with no raycast.
            // Unity's event system reaches objects only through raycasters, so there an object
            // that is covered, has no raycast target or sits under a CanvasGroup with raycasts
            // turned off gets nothing, while here it still gets the event.
            if (go == null || go.asset || !go.activeInHierarchy) return;
            var ev = new PointerEventData(EventSystem.current);
            for (var t = go.transform; t is object; t = t.p)
            {
                var hs = t.go.comps.Where(c => c is T && !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToArray();
                if (hs.Length == 0) continue;
                foreach (var h in hs)
                {
                    try { call(h as T, ev); }
                    catch (Exception e) { LogException(e); }
                }
                return;
            }
        }

        public static void Reset()
        {
            foreach (var go in gos)
            {
                foreach (var c in go.comps) c.destroyed = true;
                go.destroyed = true;
            }
            gos.Clear(); behaviours.Clear(); colliders.Clear(); bodies.Clear();
            coroutines.Clear(); doomed.Clear(); resources.Clear();
            keysNow.Clear(); keysNext.Clear();
            pendingScene = null;
            acceleration = Vector3.zero;
            time = unscaled = fixedAcc = 0;
            frame = 0;
            frameDelta = FrameStep;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            PlayerPrefs.DeleteAll();
            Application.loadedLevelName = "";
            global::Go.Clear();
            Physics.Clear();
            Random.ResetSeed();
        }

        public static void Step()
        {
            frame++;
            unscaled += FrameStep;
            // Each frame adds exactly FrameStep of unscaled time, so the scaled frame length
            // changes only with Time.timeScale, whereas in Unity it follows the real time the
            // frame took. With a timeScale of 0.5, frameDelta is 0.01, so with a fixedDeltaTime of
            // 0.02 FixedUpdate runs on every second frame.
            frameDelta = FrameStep * Time.timeScale;
            time += frameDelta;
            keysNow = keysNext;
            keysNext = new HashSet<KeyCode>();

            RunStarts();
            fixedAcc += frameDelta;
            while (fixedAcc >= Time.fixedDeltaTime - 1e-7 && Time.fixedDeltaTime > 0)
            {
                fixedAcc -= Time.fixedDeltaTime;
                inFixed = true;
                Pass("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                RunCoroutines(true);
                inFixed = false;
            }
            RunStarts();
            Pass("Update");
            global::Go.Update(frameDelta);
            RunCoroutines(false);
            Pass("LateUpdate");

            var due = doomed.Where(d => d.due <= time + 1e-6).ToList();
            doomed.RemoveAll(d => d.due <= time + 1e-6);
            foreach (var d in due) DestroyNow(d.obj);
            if (pendingScene != null) LoadPending();
            Compact();
            keysNow.Clear();
        }

        static void LoadPending()
        {
            string name = pendingScene;
            pendingScene = null;
            if (!scenes.TryGetValue(name, out var build)) { Log("[error] Scene '" + name + "' couldn't be loaded: it is not registered."); return; }
            foreach (var go in gos.ToArray())
                if (!go.destroyed && !go.asset && go.transform.p is null && !go.keep) DestroyNow(go);
            Compact();
            Application.loadedLevelName = name;
            try { build(); }
            catch (Exception e) { LogException(e); }
        }

        static void Compact()
        {
            gos.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(o => o.destroyed);
            colliders.RemoveAll(o => o.destroyed);
            bodies.RemoveAll(o => o.destroyed);
        }

        internal static IEnumerable<T> SceneObjects<T>() where T : Object
        {
            foreach (var go in gos.ToArray())
            {
                if (go.destroyed || go.asset || !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.comps.ToArray()) if (c is T x && !c.destroyed) yield return x;
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> msgCache = new Dictionary<(Type, string), MethodInfo>();

        // Most derived declaration first, any access level; OnTrigger* take the other collider.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (msgCache.TryGetValue((type, name), out var found)) return found;
            int want = name.StartsWith("OnTrigger") ? 1 : 0;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters) continue;
                    int n = m.GetParameters().Length;
                    if (n == want) { found = m; break; }
                    if (n <= 1 && found == null) found = m;
                }
            }
            return msgCache[(type, name)] = found;
        }

        internal static object Send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null); }
            catch (Exception e) { LogException(e); return null; }
        }

        internal static void LogException(Exception e)
        {
            string at = "?";
            foreach (var f in new StackTrace(e).GetFrames())
            {
                var m = f.GetMethod();
                var asm = m?.DeclaringType?.Assembly;
                if (asm == null || asm == typeof(object).Assembly || asm.GetName().Name.StartsWith("System")) continue;
                // Iterator state machines and lambdas are named after the method they were written in.
                var t = m.DeclaringType;
                string n = m.Name;
                for (; t.Name.StartsWith("<") && t.DeclaringType != null; t = t.DeclaringType)
                    if (!t.Name.StartsWith("<>")) n = t.Name.Substring(1, t.Name.IndexOf('>') - 1);
                if (n.StartsWith("<")) n = n.Substring(1, n.IndexOf('>') - 1);
                at = t.Name + "." + n;
                break;
            }
            Log("[exception] " + e.GetType().Name + ": " + e.Message + " at " + at);
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && !mb.go.asset && mb.isActiveAndEnabled;

        static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !Live(mb)) continue;
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
            }
        }

        static void Pass(string msg)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.started && Live(mb)) Send(mb, msg);
        }

        // ---- lifecycle ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            // Only m_Type0 of each RequireComponent is added here; Unity also adds the types in
            // m_Type1 and m_Type2 when the attribute names them.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(r.m_Type0) == null) AddComponent(go, r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) go.ReplaceTransform(new RectTransform());
                return go.transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            InitSerialized(c);
            go.comps.Add(c);
            Register(c);
            if (c is MonoBehaviour mb && !go.asset && go.activeInHierarchy) Wake(mb);
            return c;
        }

        static void Register(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            else if (c is Collider col) colliders.Add(col);
            else if (c is Rigidbody rb) bodies.Add(rb);
        }

        static readonly Dictionary<Type, FieldInfo[]> serializedCache = new Dictionary<Type, FieldInfo[]>();

        // As after scene loading: serialized arrays and lists are never null, strings are "".
        static void InitSerialized(Component c)
        {
            var type = c.GetType();
            if (!serializedCache.TryGetValue(type, out var fields))
            {
                var l = new List<FieldInfo>();
                for (var t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var ft = f.FieldType;
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly &&
                            (ft == typeof(string) || ft.IsArray && ft.GetArrayRank() == 1 || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                            l.Add(f);
                    }
                serializedCache[type] = fields = l.ToArray();
            }
            foreach (var f in fields)
            {
                if (f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                f.SetValue(c, ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.on && !mb.enableSent && !mb.destroyed && mb.go.activeInHierarchy) { mb.enableSent = true; Send(mb, "OnEnable"); }
        }

        // The object just became active in the hierarchy: wake what has not woken, enable what is enabled.
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            }
            foreach (var k in go.transform.kids.ToArray())
                if (ReferenceEquals(k.p, go.transform) && k.go.self && !k.go.destroyed && go.activeInHierarchy) Activate(k.go);
        }

        // The object just stopped being active in the hierarchy.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) Sleep(c);
            foreach (var k in go.transform.kids.ToArray()) if (k.go.self) Deactivate(k.go);
        }

        static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, r => true);
                if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
            }
            else if (c is AudioSource a) a.playing = false;
            else if (c is ParticleSystem ps) ps.playing = false;
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.asset || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now && !was) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.go.asset || !b.go.activeInHierarchy || !mb.awoken) return;
            if (b.on && !mb.enableSent) { mb.enableSent = true; Send(mb, "OnEnable"); }
            else if (!b.on && mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
        }

        internal static void MarkAsset(GameObject go)
        {
            go.asset = true;
            foreach (var k in go.transform.kids) MarkAsset(k.go);
        }

        internal static void Destroy(Object o, float t)
        {
            if (!(o is null)) doomed.Add((o, time + Math.Max(0, t)));
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                if (!go.asset && go.activeInHierarchy) Deactivate(go);
                go.transform.p?.kids.Remove(go.transform);
                Kill(go);
            }
            else if (o is Transform) Log("[error] Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c)
            {
                if (!c.go.asset && c.go.activeInHierarchy) Sleep(c);
                if (c is MonoBehaviour mb) { StopCoroutines(mb, r => true); if (mb.awoken && !c.go.asset) Send(mb, "OnDestroy"); }
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (c is MonoBehaviour mb) { StopCoroutines(mb, r => true); if (mb.awoken && !go.asset) Send(mb, "OnDestroy"); }
                c.destroyed = true;
            }
            foreach (var k in go.transform.kids.ToArray()) Kill(k.go);
            go.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator e)
        {
            if (e == null) return null;
            if (mb.destroyed || mb.go.asset || !mb.go.activeInHierarchy)
            {
                Log("[error] Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb };
            c.stack.Push(e);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (ReferenceEquals(c.owner, mb) && which(c)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { LogException(ex); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y;
                c.waitFrame = frame;
                if (y is WaitForSeconds w) c.resumeAt = time + w.seconds;
                return;
            }
        }

        // Frame pass: null, WaitForSeconds and Coroutine waits; fixed pass: WaitForFixedUpdate.
        static void RunCoroutines(bool fixedStep)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                bool ready;
                // Anything yielded other than the waits tested here resumes on the next frame's
                // pass, WaitForEndOfFrame and a CustomYieldInstruction among them. Unity resumes
                // WaitForEndOfFrame at the end of the same frame and holds a
                // CustomYieldInstruction for as long as its keepWaiting is true.
                if (c.wait is WaitForFixedUpdate) ready = fixedStep;
                else if (fixedStep) ready = false;
                else if (c.wait is WaitForSeconds) ready = frame > c.waitFrame && time + 1e-5 >= c.resumeAt;
                else if (c.wait is Coroutine other) ready = other.done;
                else ready = frame > c.waitFrame;
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (parent == null) parent = null;
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var o = original.CloneObject();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var dst = CloneTree(src, map);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
            dst.name = src.name + "(Clone)";
            Transform st = src.transform, dt = dst.transform;
            Vector3 wp = pos ?? st.position;
            Quaternion wr = rot ?? st.rotation;
            if (parent is object)
            {
                dt.p = parent;
                parent.kids.Add(dt);
                if (worldStays || pos.HasValue) { dt.position = wp; dt.rotation = wr; }
                if (parent.go.asset) MarkAsset(dst);
            }
            else { dt.lp = wp; dt.lr = wr; }
            foreach (var v in map.Values) if (v is Component nc) nc.Cloned();
            if (!dst.asset && dst.activeInHierarchy) Activate(dst);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            dst.self = src.self;
            Transform st = src.transform;
            if (st is RectTransform srt)
            {
                // Besides the local position, rotation and scale, the cloned RectTransform gets
                // only sizeDelta; Unity's Instantiate also copies its anchors and pivot.
                var rt = new RectTransform { sizeDelta = srt.sizeDelta };
                dst.ReplaceTransform(rt);
            }
            Transform dt = dst.transform;
            dt.lp = st.lp; dt.lr = st.lr; dt.ls = st.ls;
            map[src] = dst;
            map[st] = dt;
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = dst;
                dst.comps.Add(n);
                map[c] = n;
                Register(n);
            }
            foreach (var k in st.kids)
            {
                var kd = CloneTree(k.go, map).transform;
                kd.p = dt;
                dt.kids.Add(kd);
            }
            return dst;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly object Keep = new object();

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) l.Add(f);
            return fieldCache[type] = l.ToArray();
        }

        static void CopyFields(object s, object d, Dictionary<object, object> map)
        {
            foreach (var f in Fields(s.GetType()))
            {
                var v = CloneValue(f.GetValue(s), map, false);
                if (v != Keep) f.SetValue(d, v);
            }
            if (s is Behaviour b) ((Behaviour)d).on = b.on;
        }

        // Objects inside the cloned hierarchy map to their copies; arrays, lists and [Serializable] game classes
        // are copied; delegates and other library objects keep the clone's own initial value.
        static object CloneValue(object v, Dictionary<object, object> map, bool inCollection)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (v is string || t.IsValueType) return v;
            if (v is Delegate) return inCollection ? v : Keep;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a && a.Rank == 1)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, true), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var e in (IList)v) n.Add(CloneValue(e, map, true));
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System"))
            {
                var n = memberwiseClone.Invoke(v, null);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return inCollection ? v : Keep;
        }
    }
}
