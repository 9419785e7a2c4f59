// Stand-in for the Unity engine's serializer as Instantiate uses it: copies the serialized fields of a copied
// hierarchy, with references to objects inside the copy pointing at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializable(f.FieldType, 0)) continue;
                    list.Add(f);
                }
            }
            return _fields[type] = list.ToArray();
        }

        private static bool IsSerializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (depth > 1) return false;
            // Arrays and lists of a primitive, enum, string or Object type are accepted one level
            // deeper, so int[][] and List<int[]> count as serializable here, while Unity
            // serializes no jagged arrays or nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], depth + 1);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
            if (t.IsGenericTypeDefinition) return false;
            return t.IsSerializable && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        /// <summary>Gives null serialized arrays, lists and serializable classes an empty value, as loading does.</summary>
        internal static void Normalize(object obj, int depth = 0)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                object v = f.GetValue(obj);
                if (v != null || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string)) continue;
                object created = CreateEmpty(f.FieldType);
                if (created == null) continue;
                if (!f.FieldType.IsArray && !(created is IList)) Normalize(created, depth + 1);
                f.SetValue(obj, created);
            }
        }

        private static object CreateEmpty(Type t)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsValueType) return null;
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Copies the serialized fields of src into dst, remapping references through map.</summary>
        internal static void CopyFields(object src, object dst, IDictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
            }
        }

        private static object CopyValue(object v, Type declared, IDictionary<Object, Object> map, int depth)
        {
            // A null field of a serializable class type stays null in the copy here, while Unity's
            // copy gets a new instance, since its serializer cannot store null for such classes.
            if (v == null) return declared.IsArray || (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>)) ? CreateEmpty(declared) : null;
            Type t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > MaxDepth) return null;
            if (v is Array arr)
            {
                Type et = t.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), et, map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, et, map, depth + 1));
                return copy;
            }
            if (t.Namespace == "UnityEngine" && t.IsValueType) return v;
            object clone = t.IsValueType ? Activator.CreateInstance(t) : CreateEmpty(t);
            CopyFields(v, clone, map, depth + 1);
            return clone;
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serializer.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateShell(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component c) Serializer.CopyFields(c, pair.Value, map);
            }
            root.name = source.name + "(Clone)";

            Transform t = root.transform;
            Vector3 worldPos = source.transform.position;
            Quaternion worldRot = source.transform.rotation;
            Runtime.RegisterClone(root, parent);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent == null || worldPositionStays)
            {
                t.position = worldPos;
                t.rotation = worldRot;
            }
            if (root.IsLive && root.activeInHierarchy) Runtime.Activate(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CreateShell(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true)
            {
                tag = source.tag,
                layer = source.layer,
                _activeSelf = source._activeSelf
            };
            map[source] = copy;
            foreach (Component c in source._components)
            {
                if (c._destroyed) continue;
                if (c is Transform)
                {
                    if (c is RectTransform) copy.ReplaceTransform(new RectTransform());
                    map[c] = copy.transform;
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachComponent(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject childCopy = CreateShell(child.gameObject, map);
                childCopy.transform._parent = copy.transform;
                copy.transform._children.Add(childCopy.transform);
            }
            return copy;
        }
    }
}
