// Stand-in for Unity's Instantiate: clones a hierarchy with new component instances, copies serialised fields
// (deep copies of plain serialisable classes, lists and arrays), remaps references into the clone, then awakens it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Marks a stand-in assembly whose types are cloned field by field (their own serialisation).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class EngineAssemblyAttribute : Attribute { }

    internal static class Cloner
    {
        sealed class Map : Dictionary<object, object> { public Map() : base(ReferenceEqualityComparer.Instance) { } }
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
                return (Object)CloneHierarchy(comp.gameObject, parent, worldStays, place)[comp];
            if (original is GameObject go)
                return (Object)CloneHierarchy(go, parent, worldStays, place)[go];
            var map = new Map();
            var copy = New(original.GetType());
            map[original] = copy;
            CopyFields(original, copy, map);
            ((Object)copy).name = original.name + "(Clone)";
            return (Object)copy;
        }

        static Map CloneHierarchy(GameObject src, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place)
        {
            var map = new Map();
            var root = CloneObject(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            var rt = root.transform;
            if (parent != null)
            {
                rt.m_parent = parent;
                parent.m_children.Add(rt);
                if (worldStays) { rt.position = src.transform.position; rt.rotation = src.transform.rotation; }
            }
            else
            {
                rt.m_localPosition = src.transform.position;
                rt.m_localRotation = src.transform.rotation;
                root.m_scene = SceneManager.s_building ?? SceneManager.GetActiveScene();
            }
            if (place.HasValue) { rt.position = place.Value.pos; rt.rotation = place.Value.rot; }
            if (root.activeInHierarchy && !root.IsAsset) Host.ActivationChanged(root, true);
            return map;
        }

        static GameObject CloneObject(GameObject src, Map map)
        {
            var dst = new GameObject(src.name, false, src.transform is RectTransform);
            dst.layer = src.layer; dst.tag = src.tag;
            if (!src.activeSelf) dst.SetActive(false);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)New(c.GetType());
                nc.m_gameObject = dst;
                dst.m_components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
            {
                var cc = CloneObject(child.gameObject, map);
                cc.transform.m_parent = dst.transform;
                dst.transform.m_children.Add(cc.transform);
            }
            return dst;
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static bool IsEngine(Type t) => t.Assembly.IsDefined(typeof(EngineAssemblyAttribute));

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsInitOnly || fi.IsLiteral || fi.IsNotSerialized) continue;
                    if (IsEngine(t) || ((fi.IsPublic || fi.IsDefined(typeof(SerializeField))) && Serialisable(fi.FieldType)))
                        list.Add(fi);
                }
            return s_fields[type] = list.ToArray();
        }

        static bool Serialisable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // A jagged array or a list of lists passes this check, since only the innermost
            // element type is tested; Unity's serialiser copies neither.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialisable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialisable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System")) || IsEngine(t);
        }

        static void CopyFields(object src, object dst, Map map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        /// <summary>A listener on a cloned object, or a lambda over cloned objects, is bound to the clone's.</summary>
        static Delegate Rebind(Delegate x, Map map)
        {
            if (x.Target == null) return x;
            if (map.TryGetValue(x.Target, out var t)) return Delegate.CreateDelegate(x.GetType(), t, x.Method);
            if (!x.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) return x;
            return Delegate.CreateDelegate(x.GetType(), Copy(x.Target, map), x.Method);
        }

        static object Copy(object v, Map map)
        {
            switch (v)
            {
                // A null stays null here, whereas Unity's serialiser gives a null field of a
                // serialisable plain class a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                // Delegates are copied and rebound to the clone here, while Unity's serialisation
                // copies no plain delegates and drops listeners added at runtime.
                case Delegate d:
                    return Delegate.Combine(d.GetInvocationList().Select(x => Rebind(x, map)).ToArray());
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            // One plain object reached through several fields is copied once and stays shared in
            // the clone through the map; Unity's serialiser writes plain classes by value, so each
            // field gets its own copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(Copy(arr.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && type.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(type);
                map[v] = nl;
                foreach (var e in list) nl.Add(Copy(e, map));
                return nl;
            }
            if (v is IDictionary dict)
            {
                var nd = (IDictionary)Activator.CreateInstance(type);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[Copy(e.Key, map)] = Copy(e.Value, map);
                return nd;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System")) return v;
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly && type.Namespace == "UnityEngine") return v;
            var copy = New(type);
            if (!type.IsValueType) map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
