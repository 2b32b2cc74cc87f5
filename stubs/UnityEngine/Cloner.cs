// Part of the engine stand-in: Object.Instantiate. It copies an object with its children and
// components, copying the serialized fields as the engine does, and points references inside the
// copied hierarchy at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly object NotSerialized = new object();

        internal static Transform TransformOf(Object o)
        {
            return o is GameObject g ? g.transform : o is Component c ? c.transform : null;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is GameObject || original is Component)
            {
                var source = original is GameObject g ? g : ((Component)original).gameObject;
                var copy = Shell(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component)
                        CopyFields(pair.Key, pair.Value, map);
                if (parent != null)
                {
                    copy.transform.SetParent(parent, false);
                    if (worldSpace)
                    {
                        copy.transform.position = source.transform.position;
                        copy.transform.rotation = source.transform.rotation;
                    }
                }
                Engine.ActivateClone(copy);
                return map[original];
            }
            var clone = (Object)UnitySerialization.New(original.GetType());
            clone.name = original.name + "(Clone)";
            map[original] = clone;
            CopyFields(original, clone, map);
            Engine.WakeAsset(clone);
            return clone;
        }

        static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var t = (Transform)UnitySerialization.New(source.transform.GetType());
            var copy = new GameObject(source.name, t);
            map[source] = copy;
            map[source.transform] = t;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.activeSelfValue = source.activeSelf;
            foreach (var c in source.components.Skip(1))
                map[c] = copy.AddClonedComponent((Component)UnitySerialization.New(c.GetType()));
            foreach (var child in source.transform.children)
            {
                var childCopy = Shell(child.gameObject, map);
                childCopy.transform.parentInternal = t;
                t.children.Add(childCopy.transform);
            }
            return copy;
        }

        // An engine type's own state is copied whole; a game type's fields as the engine
        // serializes them (UnitySerialization.IsSerializedField).
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                return false;
            return !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(GameObject))
                    continue;
                if (t == typeof(Behaviour))
                {
                    ((Behaviour)to).SetEnabledSilently(((Behaviour)from).enabled);
                    continue;
                }
                if (t == typeof(Transform))
                {
                    var a = (Transform)from;
                    var b = (Transform)to;
                    b.localPosition = a.localPosition;
                    b.localRotation = a.localRotation;
                    b.localScale = a.localScale;
                    continue;
                }
                bool engineType = t.Assembly == stubs;
                foreach (var f in t.GetFields(Fields))
                {
                    if (!(engineType ? IsSerialized(f) : UnitySerialization.IsSerializedField(f)))
                        continue;
                    var value = CopyValue(f.GetValue(from), map, engineType);
                    if (value != NotSerialized)
                        f.SetValue(to, value);
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool engineType)
        {
            switch (value)
            {
                // A null value is copied as null here, whereas Unity cannot store null for a field
                // whose type is a plain [Serializable] class, so its copy gets a new instance in
                // such a field.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(CopyValue(array.GetValue(i), map, engineType), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        copy.Add(CopyValue(item, map, engineType));
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
                return value;
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !(value is IDictionary))
            {
                var copy = type.IsValueType ? value : UnitySerialization.New(type);
                if (!type.IsValueType)
                    CopyFields(value, copy, map);
                return copy;
            }
            return engineType ? value : NotSerialized;
        }
    }
}
