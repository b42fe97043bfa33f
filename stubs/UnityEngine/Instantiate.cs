// Stand-in for Unity 4's Instantiate: deep copy of a GameObject tree and its components' serialized
// fields, with references inside the copied tree pointed at the copies. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Vector3? position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null))
            {
                throw new ArgumentException("Instantiate: the original is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return original.CloneObject();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> created = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyTree(source, null, map, created);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position ?? source.transform.position;
            copy.transform.localRotation = position.HasValue ? rotation : source.transform.rotation;
            foreach (KeyValuePair<Component, Component> pair in created)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            foreach (KeyValuePair<Component, Component> pair in created)
            {
                Engine.Added(pair.Value);
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> created)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelf;
            Transform t = copy.transform;
            if (parent != null)
            {
                t.Attach(parent);
            }
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = copy;
                copy.components.Add(d);
                map[c] = d;
                created.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, t, map, created);
            }
            return copy;
        }

        // Game scripts copy what Unity serializes (public or [SerializeField] fields of serializable types);
        // stand-in types of this assembly copy every field of a serializable type, whatever its access.
        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b)
            {
                ((Behaviour)target).isEnabled = b.isEnabled;
            }
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == StubAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly))
                        && !f.IsDefined(typeof(NonSerializedAttribute)) && Serialized(f.FieldType))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), map));
                    }
                }
            }
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray)
            {
                // Arrays of arrays and lists of lists pass this check and are copied in this stub,
                // unlike Unity, which does not serialize jagged arrays or nested lists and so
                // leaves them out of a clone.
                return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serialized(t.GetGenericArguments()[0]);
            }
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            Type type = value.GetType();
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            for (Type t = type; t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && Serialized(f.FieldType))
                    {
                        f.SetValue(clone, CopyValue(f.GetValue(value), map));
                    }
                }
            }
            return clone;
        }
    }
}
