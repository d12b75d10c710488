// Stand-in for the engine's Instantiate: copies a GameObject tree with its components' serialized
// fields (engine and interface components: all their fields); references to objects inside the
// copied tree point to the copies, and serializable classes, arrays and lists are copied deeply.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        static readonly Assembly engine = typeof(ObjectCopier).Assembly;
        static readonly HashSet<string> engineState = new HashSet<string> { "instanceId", "destroyed", "owner", "awoken", "started", "objectName" };

        public static GameObject CopyTree(GameObject source, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            List<GameObject> tree = source.Subtree();
            foreach (GameObject s in tree)
            {
                var g = new GameObject(s == source ? s.name + "(Clone)" : s.name) { layer = s.layer, tag = s.tag };
                g.activeFlag = s != source && s.activeSelf;
                map[s] = g;
                map[s.transform] = g.transform;
                Transform from = s.transform, to = g.transform;
                if (s != source) to.SetParent((Transform)map[from.parent], false);
                to.localPosition = s == source ? position ?? from.position : from.localPosition;
                to.localRotation = s == source ? rotation ?? from.rotation : from.localRotation;
                to.localScale = from.localScale;
                foreach (Component c in s.components.Skip(1).Where(c => !c.destroyed))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.owner = g;
                    g.components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
            var root = (GameObject)map[source];
            root.ChangeActivation(() => root.activeFlag = source.activeSelf);
            return root;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineState.Contains(f.Name)) continue;
                    if (!engineType && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType))) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map, depth + 1));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == engine) || (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field of a [Serializable] class type stays null in the copy; Unity's
                // serializer cannot store null for such a field and gives the clone a new instance
                // of the class instead.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Copy(array.GetValue(i), map, depth), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(Copy(item, map, depth));
                    return listCopy;
                case IDictionary dictionary:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dictionary) dictionaryCopy[e.Key] = e.Value;
                    return dictionaryCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType || type.Assembly == engine || depth > 7 || !type.IsSerializable || type.GetConstructor(Type.EmptyTypes) == null) return value;
            object copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map, depth);
            return copy;
        }
    }
}
