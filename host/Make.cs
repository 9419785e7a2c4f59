// Building blocks for the scene and asset builders: objects, components, and serialized fields set by
// reflection, as Unity fills them when it loads a scene or prefab.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Host
{
    internal static class Make
    {
        /// <summary>
        /// Creates a bare object. Tag and active state change only when asked for, and deactivation
        /// comes last, after the parent and tag are set. With a null parent the object stays at the
        /// root.
        /// </summary>
        public static GameObject Go(string name, Transform parent = null, string tag = null, bool active = true)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps the local transform as it is, so a fresh child sits at its
            // parent's origin and takes the parent's rotation and scale.
            if (parent != null) go.transform.SetParent(parent, false);
            if (tag != null) go.tag = tag;
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>
        /// The position is local. Go("Reward", slot, (0, 1, 0)) sits one unit above its parent, and
        /// with a null parent the position is in world space.
        /// </summary>
        public static GameObject Go(string name, Transform parent, Vector3 position)
        {
            GameObject go = Go(name, parent);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields, given as name/value pairs.</summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            // An existing T is reused only when some component on the object declares
            // RequireComponent for exactly T, which would have brought T along with it. In every
            // other case a new T is added, so calling Add<T> twice on an object with no such
            // requirer gives two Ts.
            T c = go.GetComponent<T>() is T existing && typeof(T) != typeof(Component) && RequiredBy(go, typeof(T)) ? existing : go.AddComponent<T>();
            Set(c, fields);
            return c;
        }

        /// <summary>
        /// Checks all three type slots of each RequireComponent attribute, inherited ones included.
        /// A match must be the exact type, not a subclass.
        /// </summary>
        private static bool RequiredBy(GameObject go, Type t) => go.GetComponents<Component>().Any(c => c.GetType().GetCustomAttributes<RequireComponent>(true).Any(r => r.m_Type0 == t || r.m_Type1 == t || r.m_Type2 == t));

        /// <summary>Sets fields (or properties) by name, walking up the type's bases, as the serializer does.</summary>
        public static T Set<T>(T target, params object[] fields)
        {
            // Values are read as name/value pairs: a trailing name with no value is skipped, and
            // an empty list sets nothing. A name that is not a string throws an invalid cast.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                string name = (string)fields[i];
                object value = fields[i + 1];
                // Members are looked up on the target's runtime type, not on T. A name with no
                // match at any level throws instead of being ignored.
                if (!TrySet(target, target.GetType(), name, value)) throw new MissingMemberException(target.GetType().Name, name);
            }
            return target;
        }

        private static bool TrySet(object target, Type type, string name, object value)
        {
            // DeclaredOnly, combined with the walk up BaseType, is what reaches private fields
            // that base classes declare. The first level with a match wins, so a derived member
            // hides a base member of the same name.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                // An auto-property's compiler-named backing field is tried too, so a property
                // without a setter can still be filled.
                FieldInfo f = t.GetField(name, flags) ?? t.GetField($"<{name}>k__BackingField", flags);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType));
                    return true;
                }
                PropertyInfo p = t.GetProperty(name, flags);
                // A read-only property does not stop the search; the walk moves on to the base
                // types.
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Convert(value, p.PropertyType));
                    return true;
                }
            }
            return false;
        }

        private static object Convert(object value, Type type)
        {
            // A value that already fits the member is stored as it is, not copied, and null passes
            // straight through.
            if (value == null || type.IsInstanceOfType(value)) return value;
            // An array is copied element by element into a new array of the member's element type.
            // A Component[] holding only Buttons becomes a Button[], and an element that does not
            // fit throws.
            if (type.IsArray && value is Array a)
            {
                Array arr = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(a.GetValue(i), i);
                return arr;
            }
            // For a generic member type, a new instance is built with its parameterless
            // constructor and filled in order. That type must implement IList.
            if (type.IsGenericType && value is System.Collections.IEnumerable e)
            {
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object o in e) list.Add(o);
                return list;
            }
            // Anything else goes through IConvertible: an int 1 set on a float field becomes 1f,
            // and a type with no conversion throws.
            return System.Convert.ChangeType(value, type);
        }

        public static T Get<T>(object target, string name)
        {
            // Uses the same lookup as TrySet, except that properties need not be writable. A wrong
            // T fails at the cast.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags) ?? t.GetField($"<{name}>k__BackingField", flags);
                if (f != null) return (T)f.GetValue(target);
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null) return (T)p.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        /// <summary>A ScriptableObject asset with its serialized fields set.</summary>
        public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
        {
            T so = ScriptableObject.CreateInstance<T>();
            so.name = name;
            return Set(so, fields);
        }

        /// <summary>A prefab: an object outside every scene, which gets no messages until it is instantiated.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            // The object is created and built inside the scope that Runtime.Assets() opens, and
            // that scope is disposed whether build returns or throws.
            using (Runtime.Assets())
            {
                GameObject go = new GameObject(name);
                build(go);
                return go;
            }
        }

        /// <summary>An editor-wired call: the event calls the target's method by name, with the wired argument
        /// (or, when dynamic, the event's own value).</summary>
        public static void Wire(UnityEventBase e, Object target, string method, object argument = null, bool dynamic = false)
        {
            // A matching argument type replaces the Void or Dynamic mode. Wire(e, go, "SetActive",
            // true) records a Bool call with boolArgument true. A null or unmatched argument, such
            // as a double, keeps Void or Dynamic.
            PersistentCall call = new PersistentCall { target = target, methodName = method, argumentType = dynamic ? PersistentArgument.Dynamic : PersistentArgument.Void };
            switch (argument)
            {
                case int i:
                    call.intArgument = i;
                    call.argumentType = PersistentArgument.Int;
                    break;
                case float f:
                    call.floatArgument = f;
                    call.argumentType = PersistentArgument.Float;
                    break;
                case bool b:
                    call.boolArgument = b;
                    call.argumentType = PersistentArgument.Bool;
                    break;
                case string str:
                    call.stringArgument = str;
                    call.argumentType = PersistentArgument.String;
                    break;
                case Object o:
                    call.objectArgument = o;
                    call.argumentType = PersistentArgument.Object;
                    break;
            }
            e.AddPersistentCall(call);
        }
    }
}
