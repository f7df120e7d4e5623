// Stand-in for the Unity engine: UnityEngine.Object, its lifetime, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        /// <summary>
        /// IDs start at 1 and only grow, whereas Unity gives objects created at run time negative
        /// IDs.
        /// </summary>
        private readonly int m_instanceId = ++s_nextId;
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && m_destroyed;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a);
            bool bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            StandIn.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            obj.DestroyNow();
        }

        /// <summary>
        /// The empty body does nothing, while Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent, false, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, (position, rotation));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, false, (position, rotation));
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, (position, rotation));
        }

        private static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? place)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original is Component c ? c.gameObject : original as GameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                // A constructor that takes the object's own type is preferred for copying, whereas
                // Unity copies non-GameObject objects through serialization and calls no such
                // constructor.
                ConstructorInfo ctor = original.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { original.GetType() }, null);
                if (ctor != null)
                {
                    copy = (Object)ctor.Invoke(new object[] { original });
                }
                else
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
                }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyHierarchy(sourceGo, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Serialization.CopyFields(from, pair.Value, map);
                }
            }
            root.name = sourceGo.name + "(Clone)";
            Transform t = root.transform;
            if (place.HasValue)
            {
                t.SetParentRaw(parent);
                t.position = place.Value.Item1;
                t.rotation = place.Value.Item2;
            }
            else if (parent != null)
            {
                Transform st = sourceGo.transform;
                if (worldStays)
                {
                    t.SetParentRaw(parent);
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
                else
                {
                    t.SetParentRaw(parent);
                }
            }
            else
            {
                t.SetParentRaw(null);
                t.localPosition = sourceGo.transform.position;
                t.localRotation = sourceGo.transform.rotation;
            }
            root.WakeTree();
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.activeSelf, true);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            Transform st = source.transform;
            Transform ct = copy.transform;
            map[st] = ct;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            foreach (Component comp in source.ComponentList)
            {
                if (comp is Transform)
                {
                    continue;
                }
                map[comp] = copy.AddComponentRaw(comp.GetType());
            }
            foreach (Transform child in st)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentRaw(ct);
            }
            return copy;
        }
    }

    internal static class Serialization
    {
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        private static List<FieldInfo> Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out List<FieldInfo> list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized)
                    {
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            s_fields[type] = list;
            return list;
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Nested lists and arrays of lists pass this check, which Unity's serializer
                // skips.
                return Serializable(t.GetGenericArguments()[0]);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType || t.IsPointer)
            {
                return false;
            }
            return t.IsSerializable || t.Assembly == typeof(Object).Assembly;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the copy, unlike Unity, whose serializer gives null
            // strings, arrays, lists and serializable-class fields an empty value.
            if (value == null)
            {
                return null;
            }
            Type t = value.GetType();
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            if (depth > 10)
            {
                return null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (!Serializable(t))
            {
                return value;
            }
            object result = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t)
                : Activator.CreateInstance(t, true);
            if (t.IsValueType)
            {
                result = value;
            }
            foreach (FieldInfo f in Fields(t))
            {
                f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
