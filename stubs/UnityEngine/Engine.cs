// The engine's own part of the stand-in: the scene's objects, the MonoBehaviour messages called by reflection,
// coroutines, Invoke, end-of-frame destruction, level loads, and the frame loop that advances Time by a fixed step.
// The start program and the tests drive it through Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool quitAtEndOfFrame;
        static AsyncOperation pendingLoad;
        static string pendingLevel;
        static int pendingIndex;

        // The physics stand-in's step, run once a frame before FixedUpdate.
        internal static event Action OnPhysicsStep;

        class Invocation { public MonoBehaviour owner; public string method; public float at; }

        internal static IEnumerable<GameObject> Objects { get { return objects.Where(g => !g.isDestroyed).ToList(); } }

        public static void Reset()
        {
            foreach (var g in objects.ToList()) if (!g.isDestroyed && g.transform.parent == null) DestroyNow(g);
            objects.Clear(); kept.Clear(); behaviours.Clear(); coroutines.Clear(); doomed.Clear(); invocations.Clear();
            pendingLoad = null; pendingLevel = null;
            quitAtEndOfFrame = false; HasQuit = false;
            Time.Reset();
            Random.seed = Random.DefaultSeed;
            Application.ResetLevel();
        }

        // ---- registration and lifecycle ----
        internal static void Register(GameObject g) { g.inScene = true; objects.Add(g); }

        internal static void ComponentAdded(Component c)
        {
            if (c is Animation a && c.gameObject.inScene && c.gameObject.activeInHierarchy) a.PlayAutomatically();
            if (!c.gameObject.inScene || !(c is MonoBehaviour b)) return;
            behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.isDestroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject g)
        {
            if (!g.inScene) return;
            bool active = g.activeInHierarchy;
            foreach (var o in SelfAndChildren(g))
            {
                if (active) foreach (var a in o.components.OfType<Animation>().ToList()) a.PlayAutomatically();
                foreach (var b in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (b.isDestroyed) continue;
                    if (active) Wake(b);
                    else if (b.awoken)
                    {
                        if (b.enabled) Call(b, "OnDisable");
                        StopCoroutines(b);
                    }
                }
            }
        }

        static IEnumerable<GameObject> SelfAndChildren(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToList())
                if (c.gameObject.activeSelf) foreach (var o in SelfAndChildren(c.gameObject)) yield return o;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour m) || !m.awoken || !b.gameObject.inScene || !b.gameObject.activeInHierarchy) return;
            Call(m, b.enabled ? "OnEnable" : "OnDisable");
        }

        internal static void Keep(Object obj)
        {
            var g = obj as GameObject ?? (obj as Component)?.gameObject;
            if (g != null) kept.Add(g.transform.root.gameObject);
        }

        // ---- messages ----
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour b, string name) { Call(b, name, null, out _); }

        internal static object Call(MonoBehaviour b, string name, object arg, out bool found)
        {
            var m = Find(b.GetType(), name);
            found = m != null;
            if (m == null) return null;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) { found = false; return null; }
            object result = null;
            try { result = m.Invoke(b, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            if (result is IEnumerator routine && name != "StartCoroutine") StartCoroutine(b, routine);
            return result;
        }

        // Calls a message on every behaviour of an active GameObject, as SendMessage does; true where one had it.
        internal static bool Send(GameObject g, string method, object value)
        {
            if (!g.activeInHierarchy) return false;
            bool any = false;
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.isDestroyed) continue;
                Call(b, method, value, out bool found);
                any |= found;
            }
            return any;
        }

        /// <summary>Sends a message to every live behaviour of the scene, as the engine does for OnApplicationPause/Quit.</summary>
        public static void SendToAll(string method, object value = null)
        {
            foreach (var b in behaviours.ToList()) if (!b.isDestroyed && b.gameObject.activeInHierarchy) Call(b, method, value, out _);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            if (routine == null) { c.done = true; return c; }
            c.stack.Push(routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner).ToList()) { c.done = true; c.stack.Clear(); }
            coroutines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine c)
        {
            c.waitingOn = null;
            while (c.stack.Count > 0)
            {
                bool more;
                try { more = c.stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.stack.Clear(); break; }
                if (c.done) return; // stopped by its own step (its object switched off)
                if (!more) { c.stack.Pop(); continue; }
                var y = c.stack.Peek().Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y ?? "frame";
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.done || c.owner.isDestroyed) return false;
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= c.resumeAt;
                case Coroutine other: return !endOfFrame && other.done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList()) if (Ready(c, endOfFrame)) Step(c);
            coroutines.RemoveAll(c => c.done || c.owner.isDestroyed);
        }

        // ---- Invoke ----
        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            invocations.Add(new Invocation { owner = owner, method = method, at = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner)
        {
            invocations.RemoveAll(i => i.owner == owner);
        }

        static void RunInvokes()
        {
            foreach (var i in invocations.Where(i => Time.time >= i.at).ToList())
            {
                invocations.Remove(i);
                if (!i.owner.isDestroyed && i.owner.isActiveAndEnabled) Call(i.owner, i.method);
            }
        }

        // ---- destruction ----
        internal static void Destroy(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null) && !obj.isDestroyed) doomed.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.isDestroyed) return;
            if (obj is GameObject g) DestroyGameObject(g);
            else if (obj is Transform t) DestroyGameObject(t.gameObject);
            else if (obj is Component c)
            {
                Retire(c);
                c.gameObject.components.Remove(c);
            }
            else obj.isDestroyed = true;
        }

        static void Retire(Component c)
        {
            if (c is MonoBehaviour b && b.awoken && c.gameObject.inScene)
            {
                if (b.enabled && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Call(b, "OnDestroy");
                StopCoroutines(b);
                CancelInvoke(b);
            }
            c.isDestroyed = true;
            if (c is MonoBehaviour m) behaviours.Remove(m);
        }

        static void DestroyGameObject(GameObject g)
        {
            if (g.isDestroyed) return;
            foreach (var child in g.transform.children.ToList()) DestroyGameObject(child.gameObject);
            foreach (var c in g.components.ToList()) if (!(c is Transform)) Retire(c);
            g.transform.isDestroyed = true;
            g.isDestroyed = true;
            g.transform.parent?.children.Remove(g.transform);
            objects.Remove(g);
            kept.Remove(g);
        }

        static void RunDestroys(bool all)
        {
            var due = doomed.Where(d => all || d.at <= Time.time).ToList();
            foreach (var d in due) { doomed.Remove(d); DestroyNow(d.obj); }
        }

        // ---- cloning ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(sourceGo, map);
            root.name = sourceGo.name + "(Clone)";
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map);
            foreach (var g in map.Values.OfType<GameObject>().ToList())
                foreach (var c in g.components.ToList()) ComponentAdded(c);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, true) { layer = src.layer, tag = src.tag };
            if (!src.activeSelf) g.SetActive(false);
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.isDestroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = g;
                g.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children.Where(c => !c.isDestroyed))
                CloneTree(child.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        /// <summary>
        /// Copies every instance field, private ones included, unlike Unity, whose Instantiate
        /// copies only serialized fields; arrays and generic lists get a one-level copy, and other
        /// references, serializable class instances too, are shared rather than deep-copied.
        /// </summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) && t.Assembly == typeof(Engine).Assembly) continue; // a stand-in's runtime state stays the copy's own
                    var v = f.GetValue(from);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                    else if (v is Array a) v = a.Clone();
                    else if (v is IList list && v.GetType().IsGenericType)
                    {
                        var l = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var x in list) l.Add(x is Object xo && map.TryGetValue(xo, out var xm) ? xm : x);
                        v = l;
                    }
                    f.SetValue(to, v);
                }
        }

        // As the engine's serializer does, a script's serialized field of a [Serializable] class, an array or a list
        // is never null.
        internal static void FillSerializedFields(Component c)
        {
            for (var t = c.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.IsInitOnly || f.GetValue(c) != null) continue;
                    if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft != typeof(string)
                        && !ft.IsGenericType && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        // ---- queries ----
        internal static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                var rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var r in Objects.Where(g => g.transform.parent == null && g.name == rootName && g.activeInHierarchy))
                {
                    var t = slash < 0 ? r.transform : r.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            var live = Objects.Where(g => g.activeInHierarchy).ToList();
            if (type == typeof(GameObject)) return live;
            return live.SelectMany(g => g.Live).Where(type.IsInstanceOfType).Cast<Object>().ToList();
        }

        /// <summary>The root objects of the scene, for the start's "show".</summary>
        public static IEnumerable<GameObject> Roots { get { return Objects.Where(g => g.transform.parent == null); } }

        // ---- levels ----
        internal static AsyncOperation LoadLevel(string name, int index)
        {
            pendingLevel = name;
            pendingIndex = index;
            return pendingLoad = new AsyncOperation();
        }

        static void FinishLoad()
        {
            if (pendingLevel == null) return;
            var op = pendingLoad;
            string name = pendingLevel;
            pendingLevel = null;
            foreach (var g in Roots.Where(g => !kept.Contains(g)).ToList()) DestroyNow(g);
            doomed.RemoveAll(d => d.obj.isDestroyed);
            Application.SetLevel(name);
            Time.LevelLoaded();
            op.isDone = true;
            SendToAll("OnLevelWasLoaded", pendingIndex);
        }

        // ---- the frame ----

        static IEnumerable<MonoBehaviour> Running()
        {
            return behaviours.ToList().Where(b => !b.isDestroyed && b.started && b.enabled && b.gameObject.activeInHierarchy);
        }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines and Invoke, LateUpdate, end of frame, destruction, level load.</summary>
        public static void Frame()
        {
            if (HasQuit) return;
            Time.Advance();
            foreach (var b in behaviours.ToList())
                if (!b.isDestroyed && !b.started && b.awoken && b.enabled && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            // Physics and FixedUpdate run exactly once every frame here, unlike Unity, which runs
            // them zero or more times a frame by its fixed timestep.
            OnPhysicsStep?.Invoke();
            foreach (var b in Running()) Call(b, "FixedUpdate");
            foreach (var b in Running()) Call(b, "Update");
            RunCoroutines(false);
            RunInvokes();
            foreach (var b in Running()) Call(b, "LateUpdate");
            RunCoroutines(true);
            RunDestroys(false);
            Input.EndFrame();
            FinishLoad();
            if (quitAtEndOfFrame) Quit();
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>True once the game has ended; no frame runs after.</summary>
        public static bool HasQuit { get; private set; }

        internal static void QuitAtEndOfFrame() { quitAtEndOfFrame = true; }

        /// <summary>Ends the game as the engine does: OnApplicationQuit to every behaviour, then PlayerPrefs saved.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }
    }
}
