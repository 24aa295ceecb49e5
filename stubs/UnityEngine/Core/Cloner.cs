// Stand-in for the game engine's serialization as Instantiate and AddComponent see it (UnityEngine): field copies, remapped references, empty defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> copied = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, bool> deep = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src is null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = Build(src, map);
            foreach (var kv in map)
                if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map);
            root.m_name = src.m_name + "(Clone)";
            Transform rt = root.transform, st = src.transform;
            if (parent is not null) rt.SetParent(parent, false);
            else { rt.position = st.position; rt.rotation = st.rotation; }
            if (root.activeInHierarchy) EngineHost.Activate(root);
            return map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_name) { layer = src.layer, tag = src.tag, m_active = src.m_active };
            map[src] = go;
            foreach (Component c in src.components)
            {
                Component n = c is Transform
                    ? (c.GetType() == typeof(Transform) ? go.transform : EngineHost.ReplaceTransform(go, c.GetType()))
                    : EngineHost.Create(go, c.GetType());
                map[c] = n;
            }
            Transform st = src.transform, t = go.transform;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            foreach (Transform child in st.children)
            {
                Transform ct = Build(child.go, map).transform;
                ct.m_parent = t;
                t.children.Add(ct);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), map, 0));
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
            SetDefaults(dst);
        }

        internal static void CopyAllFields(object src, object dst, Type stop)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            for (Type t = src.GetType(); t != stop; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    f.SetValue(dst, Copy(f.GetValue(src), map, 0));
        }

        // Engine-stand-in types copy every field; game types the serialized ones (public or [SerializeField]).
        static List<FieldInfo> CopiedFields(Type type)
        {
            if (copied.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (t.Assembly == engine || Serialized(f)) list.Add(f);
            return copied[type] = list;
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType);
        }

        static bool Serializable(Type t)
        {
            // Any struct counts as serialized here, while the engine's serializer keeps a custom
            // struct only when it is marked [Serializable].
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays of lists, lists of arrays and nested lists pass this check and get copied,
            // whereas the engine's serializer does not serialize such nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return PlainSerializable(t);
        }

        static bool PlainSerializable(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Whether a value of this type can hold references that a copy must follow.
        static bool Deep(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return false;
            if (!t.IsValueType) return true;
            if (deep.TryGetValue(t, out bool d)) return d;
            deep[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (Deep(f.FieldType)) d = true;
            return deep[t] = d;
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (!Deep(t) || depth > 10) return v;
            if (v is Array a)
            {
                if (a.Rank != 1 || !Deep(t.GetElementType())) return a.Clone();
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            // A [Serializable] class instance is rebuilt as its runtime type, so a derived object
            // keeps its type and its extra fields; the engine's serializer, without
            // [SerializeReference], stores it as the field's declared type.
            if (t.IsValueType || PlainSerializable(t))
            {
                object n = t.IsValueType || t.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t);
                for (Type x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
                    foreach (FieldInfo f in x.GetFields(Fields))
                        if (x.Assembly == engine || t.IsValueType || Serialized(f)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
                return n;
            }
            if (v is IList list && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object item in list) n.Add(Copy(item, map, depth + 1));
                return n;
            }
            if (v is IDictionary dict && t.IsGenericType)
            {
                var n = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) n[Copy(e.Key, map, depth + 1)] = Copy(e.Value, map, depth + 1);
                return n;
            }
            return v;
        }

        // Like the engine's serializer: null serialized arrays, lists, strings and [Serializable] classes of a script get an empty value.
        internal static void SetDefaults(object obj, int depth = 0)
        {
            for (Type t = obj.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!Serialized(f) || f.GetValue(obj) != null) continue;
                    Type ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (PlainSerializable(ft) && depth < 7 && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        v = Activator.CreateInstance(ft);
                        SetDefaults(v, depth + 1);
                    }
                    if (v != null) f.SetValue(obj, v);
                }
        }
    }
}
