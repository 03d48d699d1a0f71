// The engine's core in this stand-in: the live objects, Unity's life cycle (Awake, OnEnable,
// Start, Update, LateUpdate, coroutines, Invoke, OnDestroy), messages by reflection, Instantiate
// and the frame loop that the start program drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation { public string method; public float due, rate; }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> destroyLater = new List<KeyValuePair<float, Object>>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Prints a label's new text as the screen would show it.</summary>
        public static Action<string> Output = Console.WriteLine;
        internal static void Label(Component c, string text)
        {
            if (c == null || c.gameObject == null) return;
            Output("[label " + c.transform.Path + "] " + text);
        }
        /// <summary>The object a tap presses: while it is tappable, rays whose mask holds its layer hit it.</summary>
        public static GameObject TapTarget;
        /// <summary>The enabled collider of its own by which a finger reaches the object while it is active, or null.</summary>
        public static Collider Tappable(GameObject go)
        {
            if (go == null || go.destroyed || !go.activeInHierarchy) return null;
            return go.components.OfType<Collider>().FirstOrDefault(c => c.isEnabled && !c.destroyed);
        }
        /// <summary>Called by Application.LoadLevel to build the scene again.</summary>
        public static Action<string> LoadLevel;

        public static Type TypeByName(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name);
                if (t != null) return t;
            }
            return null;
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                // Where names repeat (cards in a strip), the first path that ends on an active object.
                foreach (var g in Live().Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform t = FindActive(g.transform, parts.Length == 1 ? new string[0] : parts[1].Split('/'), 0);
                    if (t != null) return t.gameObject;
                }
                return null;
            }
            // Only the object's own active flag is checked, so an object under an inactive parent
            // is still found; Unity's GameObject.Find returns only objects active in the
            // hierarchy.
            return Live().FirstOrDefault(g => g.activeSelf && g.name == name);
        }
        static Transform FindActive(Transform t, string[] parts, int i)
        {
            if (i == parts.Length) return t.gameObject.activeSelf ? t : null;
            return t.children.Where(c => !c.destroyed && c.gameObject.name == parts[i]).Select(c => FindActive(c, parts, i + 1)).FirstOrDefault(c => c != null);
        }
        public static IEnumerable<GameObject> Live() { return Objects.Where(g => !g.destroyed && !g.prefab); }
        /// <summary>Makes a tree a prefab: kept out of the scene (no life cycle, not found), only copied.</summary>
        public static void MarkPrefab(GameObject go) { foreach (var t in go.transform.Tree(true)) { t.gameObject.prefab = true; t.gameObject.keep = true; } }

        internal static Component Add(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = go;
            go.components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 }) if (t != null && go.GetComponent(t) == null) Add(go, t);
            // Awake and OnEnable run as soon as the object's own flag is set, even under an
            // inactive parent; Unity waits until the object is active in the hierarchy.
            if (go.activeSelf) Wake(c);
            return c;
        }

        /// <summary>
        /// Loads a scene object as Unity does: its active flag is set with the others first, then
        /// WakeAll wakes the components, so Awake already finds every active object.
        /// </summary>
        public static void SetActiveQuiet(GameObject go, bool value) { go.activeSelf = value; }
        public static void WakeAll(GameObject go)
        {
            if (go.activeSelf && !go.prefab) foreach (var c in go.components.ToArray()) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.isEnabled && !c.destroyed) Call(c, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeSelf;
            if (was == now || go.prefab) return;
            foreach (var c in go.components.ToArray())
            {
                if (now) Wake(c);
                else if (c is Behaviour b && b.isEnabled && c.awoken)
                {
                    if (c is MonoBehaviour m) m.coroutines.Clear();
                    Call(c, "OnDisable");
                }
            }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        static MethodInfo[] Methods(Type t, string name)
        {
            if (!methodCache.TryGetValue((t, name), out var ms))
            {
                var list = new List<MethodInfo>();
                for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
                    list.AddRange(c.GetMethods(All | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1
                        && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition() && o.GetParameters().Length == m.GetParameters().Length)));
                methodCache[(t, name)] = ms = list.ToArray();
            }
            return ms;
        }
        internal static MethodInfo FindMethod(Type t, string name, object value)
        {
            var ms = Methods(t, name);
            return ms.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                ?? ms.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? ms.FirstOrDefault(m => m.GetParameters().Length == 1 && value != null && Convertible(value, m.GetParameters()[0].ParameterType));
        }
        static bool Convertible(object v, Type t) { return v is IConvertible && (t.IsPrimitive || t.IsEnum); }

        /// <summary>Calls a method by name on a component, as the engine does; returns whether one was found.</summary>
        internal static bool Call(Component c, string name, object value = null, bool hasValue = false)
        {
            MethodInfo m = FindMethod(c.GetType(), name, value);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value != null && !ps[0].ParameterType.IsInstanceOfType(value) ? ConvertTo(value, ps[0].ParameterType) : value };
            object result;
            try { result = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return true; }
            if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, name, false);
            return true;
        }
        static object ConvertTo(object v, Type t) { return t.IsEnum ? Enum.ToObject(t, v) : Convert.ChangeType(v, t); }

        internal static void Send(GameObject go, string method, object value, SendMessageOptions options, bool broadcast)
        {
            bool found = false;
            var targets = broadcast ? go.transform.Tree(false).Select(t => t.gameObject).ToList() : new List<GameObject> { go };
            foreach (var g in targets)
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && c is MonoBehaviour)
                        found |= Call(c, method, value, true);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver! (" + go.transform.Path + ")");
        }

        /// <summary>Sends a message to every live component of every object (OnApplicationPause, OnApplicationQuit).</summary>
        public static void SendToAll(string method, object value = null)
        {
            foreach (var g in Live().Where(g => g.activeSelf).ToArray())
                foreach (var c in g.components.ToArray()) if (!c.destroyed && c is MonoBehaviour) Call(c, method, value, true);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name, bool dummy = false)
        {
            var co = new Coroutine { routine = routine, owner = mb, waitFor = name, created = Time.frameCount };
            mb.coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static string RoutineName(Coroutine c) { return c.waitFor as string; }
        static readonly Dictionary<Coroutine, object> waiting = new Dictionary<Coroutine, object>();
        static readonly Dictionary<Coroutine, float> waitUntil = new Dictionary<Coroutine, float>();
        static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.done = true; return; }
            object y = co.routine.Current;
            // Any other yielded value resumes in the next frame's coroutine pass after Update; in
            // Unity an end-of-frame or fixed-update instruction resumes at its own point in the
            // frame.
            if (y is WaitForSeconds w) waitUntil[co] = Time.time + w.seconds;
            else if (y is Coroutine other) waiting[co] = other;
            else if (y is IEnumerator nested) waiting[co] = StartCoroutine(co.owner, nested, null);
        }
        static void RunCoroutines(MonoBehaviour mb)
        {
            foreach (var co in mb.coroutines.ToArray())
            {
                if (co.done) continue;
                if (waitUntil.TryGetValue(co, out float until)) { if (Time.time < until) continue; waitUntil.Remove(co); }
                if (waiting.TryGetValue(co, out object o)) { if (!((Coroutine)o).done) continue; waiting.Remove(co); }
                if (co.created == Time.frameCount) continue;
                Step(co);
            }
            mb.coroutines.RemoveAll(c => c.done);
        }

        // ---- frames ----
        /// <summary>Runs one frame of 1/30 s game time.</summary>
        public static void Frame()
        {
            Time.Advance();
            // Objects are picked by their own active flag, so scripts under an inactive parent
            // still get Start, Update and LateUpdate; Unity runs only objects active in the
            // hierarchy.
            var behaviours = Live().Where(g => g.activeSelf).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
            foreach (var mb in behaviours)
                if (!mb.started && Running(mb)) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in behaviours) if (mb.started && Running(mb)) Call(mb, "Update");
            foreach (var mb in behaviours) if (Running(mb)) RunCoroutines(mb);
            foreach (var mb in behaviours) if (mb.started && Running(mb)) Call(mb, "LateUpdate");
            foreach (var mb in behaviours) if (Running(mb)) RunInvokes(mb);
            // Bodies move once per frame by that frame's deltaTime, after LateUpdate, and
            // FixedUpdate is never sent; Unity steps physics at a fixed time step before Update
            // and calls FixedUpdate there.
            foreach (var body in Live().Where(g => g.activeSelf).SelectMany(g => g.components).OfType<Rigidbody>().ToArray()) body.Step(Time.deltaTime);
            foreach (var anim in Live().Where(g => g.activeSelf).SelectMany(g => g.components).OfType<Animation>().ToArray()) if (anim.isEnabled) anim.Step(Time.deltaTime);
            for (int i = destroyLater.Count - 1; i >= 0; i--)
                if (destroyLater[i].Key <= Time.time) { MarkDestroy(destroyLater[i].Value); destroyLater.RemoveAt(i); }
            EndOfFrame();
            Input.EndFrame();
        }
        static bool Running(MonoBehaviour mb) { return !mb.destroyed && mb.isEnabled && mb.gameObject.activeSelf && !mb.gameObject.destroyed; }
        static void RunInvokes(MonoBehaviour mb)
        {
            foreach (var inv in mb.invokes.ToArray())
            {
                if (inv.due > Time.time || !mb.invokes.Contains(inv)) continue;
                if (inv.rate > 0) inv.due += inv.rate; else mb.invokes.Remove(inv);
                if (!Call(mb, inv.method)) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }

        // ---- destroy ----
        internal static void MarkDestroy(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }
        internal static void DestroyLater(Object o, float t) { destroyLater.Add(new KeyValuePair<float, Object>(Time.time + t, o)); }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.transform.destroyed = true;
                go.transform.SetParentLocal(null);
                go.destroyed = true;
                Objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c.awoken && c is Behaviour b && b.isEnabled && c.gameObject.activeSelf) Call(c, "OnDisable");
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }
        static void EndOfFrame()
        {
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad (a scene load).</summary>
        public static void UnloadScene()
        {
            foreach (var g in Live().Where(g => g.transform.parent == null && !g.keep).ToArray()) DestroyNow(g);
        }

        /// <summary>Forgets every object and the engine's state, as a fresh start of the program.</summary>
        public static void Reset()
        {
            foreach (var g in Objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            Objects.Clear(); toDestroy.Clear(); destroyLater.Clear(); waiting.Clear(); waitUntil.Clear();
            Resources.Prefabs.Clear();
            PlayerPrefs.Reload();
            Debug.Errors.Clear();
            Input.Touches.Clear();
            Input.SetMouse(false, Vector3.zero);
            Input.EndFrame();
            TapTarget = null;
            Application.QuitRequested = false;
            Time.timeScale = 1;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // An object that is neither a GameObject nor a Component, such as a Material, comes
            // back as the same instance; Unity's Instantiate returns a copy.
            if (src == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src, map, null);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            copy.name = src.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var t in copy.transform.Tree(true).ToArray())
                if (t.gameObject.activeSelf) foreach (var c in t.gameObject.components.ToArray()) Wake(c);
            return original is GameObject ? copy : map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, Transform parent)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.activeSelf = src.activeSelf;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            go.transform.SetParentLocal(parent);
            map[src] = go; map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.gameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).isEnabled = b.isEnabled;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children.ToArray()) if (!child.destroyed) CloneTree(child.gameObject, map, go.transform);
            return go;
        }
        static readonly HashSet<string> engineFields = new HashSet<string> { "gameObject", "awoken", "destroyed", "started", "coroutines", "invokes", "objName" };
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    if (engineFields.Contains(f.Name) || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engineType && !Serialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, engineType));
                }
        }
        static bool Serialized(FieldInfo f)
        {
            if (f.IsNotSerialized) return false;
            return f.IsPublic || f.GetCustomAttributes(typeof(SerializeField), true).Length > 0;
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, bool shallow)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (shallow || v.GetType().IsValueType && !v.GetType().GetFields(All).Any(f => !f.FieldType.IsValueType)) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, false), i);
                return na;
            }
            Type vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, false));
                return nl;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && vt.GetConstructor(Type.EmptyTypes) != null && !(v is IDictionary))
            {
                object n = Activator.CreateInstance(vt);
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && Serialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), map, false));
                return n;
            }
            // Values that are not copied above (dictionaries, delegates, other classes) are shared
            // by reference with the source; Unity does not serialize such fields, so its copy
            // keeps what its own field initializers give.
            return v;
        }
    }
}
