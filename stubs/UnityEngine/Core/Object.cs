// Stand-in for the game engine's Object (UnityEngine): names, ids, "destroyed equals null", Instantiate, Destroy and FindObjectsOfType.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal string m_name = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.go.m_name : m_name; }
            set { if (this is Component c) c.go.m_name = value; else m_name = value; }
        }

        public int GetInstanceID() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool Alive(Object o) { return o is not null && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            return la && lb ? ReferenceEquals(a, b) : la == lb;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent); }

        // Copies a non-scene object (material, mesh, texture): all fields, collections into new ones.
        internal Object CloneAsset()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++nextId;
            o.m_name = m_name + "(Clone)";
            Cloner.CopyAllFields(this, o, typeof(Object));
            return o;
        }

        public static void Destroy(Object obj, float t = 0f) { EngineHost.Destroy(obj, t); }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored, so an asset is destroyed like any other
        /// object. Unity refuses to destroy an asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { EngineHost.DestroyNow(obj); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var res = new List<T>();
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) res.Add(g);
                foreach (Component c in go.components)
                    if (c is T t) res.Add(t);
            }
            return res.ToArray();
        }
    }
}
