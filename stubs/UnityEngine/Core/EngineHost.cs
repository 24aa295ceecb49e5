// Stand-in for the game engine's player loop (UnityEngine): the host runs frames, resets the world; messages, coroutines, Invoke and Destroy live here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Each Frame advances game time by this fixed step, so deltaTime only changes if this
        /// field does. In Unity it follows the real time each frame took.
        /// </summary>
        public static float step = 1f / 30f;
        public static bool quitRequested;
        public static event Action FrameStarting, Updated, WorldReset;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(double time, Object obj)> toDestroy = new List<(double, Object)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal sealed class Invocation { public MonoBehaviour owner; public MethodInfo method; public double time; }

        public static void Frame()
        {
            Time.Advance(step);
            Input.BeginFrame();
            MonoBehaviour[] list = behaviours.ToArray();
            foreach (MonoBehaviour b in list)
                if (!b.destroyed && b.awoken && !b.started && b.m_enabled && b.go.activeInHierarchy)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            Raise(FrameStarting);
            // Scripts get Update, LateUpdate and OnGUI once each per frame, and FixedUpdate is
            // never sent. Unity calls FixedUpdate on its physics step and may call OnGUI several
            // times a frame, once per GUI event.
            SendAll(list, "Update");
            RunCoroutines(false);
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.time > Time.now + 1e-6) continue;
                invokes.Remove(i);
                if (!i.owner.destroyed) Call(i.owner, i.method);
            }
            Raise(Updated);
            SendAll(list, "LateUpdate");
            SendAll(list, "OnGUI");
            RunCoroutines(true);
            for (int n = 0; n < 10 && toDestroy.Exists(d => d.time <= Time.now + 1e-6); n++)
            {
                var due = toDestroy.FindAll(d => d.time <= Time.now + 1e-6);
                toDestroy.RemoveAll(d => d.time <= Time.now + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        public static void ResetWorld()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.m_parent is null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            Raise(WorldReset);
        }

        static void Raise(Action e)
        {
            if (e == null) return;
            foreach (Action a in e.GetInvocationList())
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
        }

        static void SendAll(MonoBehaviour[] list, string message)
        {
            foreach (MonoBehaviour b in list)
                if (!b.destroyed && b.started && b.m_enabled && b.go.activeInHierarchy) Send(b, message);
        }

        // Messages are found by name on the script's own methods, public or private, as the engine does.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m != null) Call(b, m);
        }

        static void Call(MonoBehaviour b, MethodInfo m)
        {
            try
            {
                if (m.Invoke(b, null) is IEnumerator e) StartCoroutine(b, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type.IsInstanceOfType(go.transform) ? go.transform : ReplaceTransform(go, type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            Component c = Create(go, type);
            Cloner.SetDefaults(c);
            if (c is MonoBehaviour b && go.activeInHierarchy) Wake(b);
            return c;
        }

        internal static Component Create(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour b) behaviours.Add(b);
            return c;
        }

        // A Transform subclass (RectTransform) takes the place of the object's Transform, with its pose, parent and children.
        internal static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform, t = (Transform)Activator.CreateInstance(type, true);
            t.go = go;
            t.lp = old.lp; t.lr = old.lr; t.ls = old.ls;
            t.m_parent = old.m_parent;
            if (t.m_parent is not null) t.m_parent.children[t.m_parent.children.IndexOf(old)] = t;
            t.children.AddRange(old.children);
            foreach (Transform c in t.children) c.m_parent = t;
            go.components[0] = t;
            go.transform = t;
            old.destroyed = true;
            return t;
        }

        static void Wake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
            if (b.m_enabled && !b.destroyed && b.go.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_active == value || go.destroyed) return;
            bool was = go.activeInHierarchy;
            go.m_active = value;
            ActiveChanged(go, was);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now && !was) Activate(go);
            if (was && !now)
            {
                Deactivate(go);
                foreach (Coroutine c in coroutines)
                    if (!c.owner.go.activeInHierarchy) c.done = true;
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed)
                {
                    if (!b.awoken) Wake(b);
                    else if (b.m_enabled) Send(b, "OnEnable");
                }
            foreach (Transform t in go.transform.children.ToArray())
                if (t.go.activeInHierarchy) Activate(t.go);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.awoken && b.m_enabled) Send(b, "OnDisable");
            foreach (Transform t in go.transform.children.ToArray())
                if (t.go.m_active) Deactivate(t.go);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is not null) toDestroy.Add((Time.now + Math.Max(t, 0f), obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go) DestroyObject(go);
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.awoken)
                {
                    if (b.m_enabled && c.go.activeInHierarchy) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // OnDisable/OnDestroy run on the object before its children; a child moved away meanwhile survives.
        static void DestroyObject(GameObject go)
        {
            if (go.dying) return;
            go.dying = true;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                {
                    if (active && b.m_enabled) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
            Transform tr = go.transform;
            foreach (Transform child in tr.children.ToArray())
                if (ReferenceEquals(child.m_parent, tr)) DestroyObject(child.go);
            tr.m_parent?.children.Remove(tr);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                bool ready = c.wait switch
                {
                    WaitForEndOfFrame => endOfFrame,
                    WaitForSeconds => !endOfFrame && Time.now + 1e-6 >= c.until,
                    Coroutine other => !endOfFrame && other.done,
                    _ => !endOfFrame && Time.frameCount > c.frame,
                };
                if (ready) Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count > 0) continue;
                    c.done = true;
                    foreach (Coroutine waiter in coroutines.ToArray())
                        if (waiter.wait == c && !waiter.done) Step(waiter);
                    return;
                }
                if (e.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = e.Current;
                c.frame = Time.frameCount;
                if (c.wait is WaitForSeconds w) c.until = Time.now + w.seconds;
                return;
            }
        }

        internal static void Invoke(MonoBehaviour owner, string name, float delay)
        {
            MethodInfo m = FindMethod(owner.GetType(), name);
            if (m == null) Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
            else invokes.Add(new Invocation { owner = owner, method = m, time = Time.now + delay });
        }
    }
}
