// Stand-in for the game engine's GameObject (UnityEngine): a named node holding a Transform and components, active or not.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_active = true, dying;
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            var t = (Transform)Activator.CreateInstance(typeof(Transform), true);
            t.go = this;
            this.components.Add(t);
            transform = t;
            EngineHost.objects.Add(this);
            foreach (Type c in components) AddComponent(c);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.m_parent)
                    if (!t.go.m_active) return false;
                return true;
            }
        }

        public void SetActive(bool value) { EngineHost.SetActive(this, value); }

        public T AddComponent<T>() where T : Component { return (T)EngineHost.AddComponent(this, typeof(T)); }
        public Component AddComponent(Type type) { return EngineHost.AddComponent(this, type); }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) { return components.Find(type.IsInstanceOfType); }
        public T[] GetComponents<T>()
        {
            var res = new List<T>();
            foreach (Component c in components)
                if (c is T t) res.Add(t);
            return res.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = Collect<T>(includeInactive, true);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(includeInactive, false); }

        T[] Collect<T>(bool includeInactive, bool firstOnly)
        {
            var res = new List<T>();
            var stack = new Stack<Transform>();
            stack.Push(transform);
            if (!includeInactive && !activeInHierarchy) return res.ToArray();
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!includeInactive && !t.go.m_active) continue;
                foreach (Component c in t.go.components)
                    if (c is T x) { res.Add(x); if (firstOnly) return res.ToArray(); }
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Only an exact name match is found, unlike Unity, which reads a name containing slashes
        /// as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.objects)
                if (!go.destroyed && go.m_name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
