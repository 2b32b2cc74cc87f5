// Part of the engine stand-in: what a scene file or a prefab would have set. There are no scene
// files here: the player program says which objects a scene holds (Engine.CreateSceneObjects),
// and the stand-in fills their serialized fields as the engine's serializer leaves them: a string,
// array or list is never null, a [Serializable] class is always there, and an object reference
// that the scene file would have set points at the object of that type the scene holds, else at a
// blank object of its type (a child GameObject with that component, or a blank prefab when the
// field's name says it holds a prefab; a blank Sprite, Material, ScriptableObject, ...), whose own
// references are filled the same way down to a few levels.
// A prefab that Resources can't find is such a blank, and one written in Resources (P.prefab) is
// read into the same kind of object; both are kept out of the scene: nothing in them wakes or
// updates until they are instantiated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Creates the objects of the current scene, one root object per type, as the
        /// scene file would: setUp may set each component's own values (the scene's settings), then
        /// the serialized fields left unset are filled (see above), then the objects wake.</summary>
        public static Component[] CreateSceneObjects(IEnumerable<Type> types, Action<Component> setUp = null)
        {
            return CreateSceneObjects(types.Select(t => new[] { t }), setUp);
        }

        /// <summary>As above, with several components on one root object: each array lists the
        /// components of one object; the first is the one the object is named after.</summary>
        public static Component[] CreateSceneObjects(IEnumerable<Type[]> objects, Action<Component> setUp = null)
        {
            var made = new List<Component>();
            foreach (var types in objects)
            {
                var go = new GameObject(types[0].Name);
                go.activeSelfValue = false;
                foreach (var type in types)
                    made.Add(go.AddComponent(type));
            }
            foreach (var c in made)
                setUp?.Invoke(c);
            // Only the game's own objects that the scene holds are looked up; engine parts (transforms,
            // images, ...) referred to are each the owner's own.
            var held = RootObjects(CurrentScene).SelectMany(g => g.GetComponents<Component>()).Where(c => c.GetType().Assembly != typeof(Object).Assembly).ToList();
            Func<Type, Object> inScene = type => held.FirstOrDefault(type.IsInstanceOfType);
            var roots = made.Select(c => c.gameObject).Distinct().ToList();
            foreach (var go in roots)
                foreach (var component in go.GetComponents<Component>())
                    Blanks.Fill(component, go, inScene, 0);
            foreach (var go in roots)
                go.SetActive(true);
            return made.ToArray();
        }

        /// <summary>The assemblies loaded beside the stand-in: the game's scripts are looked up
        /// there (a test may load the game, the stand-in and the player anew, beside another copy).</summary>
        internal static IEnumerable<Assembly> Assemblies => System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Object).Assembly).Assemblies;

        /// <summary>Sets a scene object's values as its scene file holds them, written as a prefab
        /// file is (Resources.cs): its fields, a reference to an asset as its Resources path, and its
        /// parts inline (more under "m_Children") as children of the object. What the values leave
        /// unset, in the object and in its parts, is filled as for any scene object.</summary>
        public static void SetSceneValues(Component component, string json)
        {
            Blanks.ReadParts(component.gameObject, true, () =>
            {
                Blanks.AddChildren(Newtonsoft.Json.Linq.JObject.Parse(json));
                UnitySerialization.Populate(json, component, true);
            });
        }
    }

    static class Blanks
    {
        // How deep blanks get blanks of their own; deeper references stay null.
        const int MaxDepth = 4;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();

        /// <summary>A prefab: a root object in no scene with the asked component. For a path
        /// Resources has nothing at, its references are blanks; for a prefab file, read sets what
        /// the file says and the references it leaves out stay None.</summary>
        internal static Object Prefab(string path, Type type, Action<Component> read = null, int depth = 0)
        {
            var root = new GameObject(System.IO.Path.GetFileName(path ?? "")) { isPrefab = true };
            Engine.RemoveFromScene(root);
            root.AddComponent<RectTransform>();
            if (type == typeof(GameObject))
                return root;
            var component = AddComponent(root, type);
            if (read != null)
                ReadParts(root, false, () => read(component));
            // A prefab written in a file holds what the file says; a missing one is all blank.
            foreach (var c in root.GetComponents<Component>())
                Fill(c, root, null, depth + 1, read == null);
            return component;
        }

        // The prefab object whose file is being read: a part written inline in it becomes its child.
        [ThreadStatic] static GameObject prefabOwner;
        // Whether that object is in a scene, whose parts get blanks for the references left unset.
        [ThreadStatic] static bool sceneParts;

        /// <summary>Reads a file's values into owner: the parts written inline become its children.</summary>
        internal static void ReadParts(GameObject owner, bool inScene, Action read)
        {
            var outer = (prefabOwner, sceneParts);
            (prefabOwner, sceneParts) = (owner, inScene);
            try
            {
                read();
            }
            finally
            {
                (prefabOwner, sceneParts) = outer;
            }
        }

        /// <summary>A part written inline in a prefab file ({"m_Script": ..., fields}): a child of
        /// the object being read, with that component and those fields.</summary>
        internal static Object InlinePart(Newtonsoft.Json.Linq.JObject json, Type wanted, Type type)
        {
            if (prefabOwner == null || type == null || !typeof(Component).IsAssignableFrom(type))
                return null;
            // "m_Name" names the part's object, so that a reference may find it (Part).
            var child = new GameObject((string)json["m_Name"] ?? type.Name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(prefabOwner.transform, false);
            // "m_IsActive": false holds the part inactive, as a scene or prefab holds a template.
            if ((bool?)json["m_IsActive"] == false)
                child.activeSelfValue = false;
            // "m_LocalPosition" places it in its parent, as the prefab saved it.
            if (json["m_LocalPosition"] is Newtonsoft.Json.Linq.JObject at)
                child.transform.localPosition = new Vector3((float?)at["x"] ?? 0, (float?)at["y"] ?? 0, (float?)at["z"] ?? 0);
            var component = AddComponent(child, type);
            ReadParts(child, sceneParts, () =>
            {
                AddChildren(json);
                UnitySerialization.Populate(json.ToString(), component, true);
                foreach (var c in child.GetComponents<Component>())
                    Fill(c, child, null, 1, sceneParts);
            });
            if (wanted == typeof(GameObject))
                return child;
            return wanted.IsInstanceOfType(component) ? component : child.GetComponent(wanted);
        }

        /// <summary>The object being read, or its component of the type (added if it has none).</summary>
        internal static Object Own(Type type)
        {
            if (prefabOwner == null)
                return null;
            if (type == typeof(GameObject))
                return prefabOwner;
            return prefabOwner.GetComponent(type) ?? AddComponent(prefabOwner, type);
        }

        /// <summary>A part of the object being read at the path of names ("a/b": the part b in the
        /// part a), written before the reference: its object, or its component of the type.</summary>
        internal static Object Part(string path, Type type)
        {
            var found = prefabOwner?.transform.Find(path);
            if (found == null)
                return null;
            return type == typeof(GameObject) ? found.gameObject : found.GetComponent(type);
        }

        /// <summary>The parts listed under "m_Children" in a prefab file (each {"m_Script": ...,
        /// fields}), made children of the object being read; "m_Layer" names the object's layer and
        /// "m_Components" lists more components of the object itself, written the same way.</summary>
        internal static void AddChildren(Newtonsoft.Json.Linq.JObject json)
        {
            if (json["m_Layer"] != null)
                prefabOwner.layer = LayerMask.NameToLayer((string)json["m_Layer"]);
            if (json["m_Components"] is Newtonsoft.Json.Linq.JArray components)
                foreach (var part in components.OfType<Newtonsoft.Json.Linq.JObject>())
                {
                    var component = (Component)Own(Resources.ScriptType((string)part["m_Script"]));
                    UnitySerialization.Populate(part.ToString(), component, true);
                    Fill(component, prefabOwner, null, 1, sceneParts);
                }
            if (json["m_Children"] is Newtonsoft.Json.Linq.JArray children)
                foreach (var child in children.OfType<Newtonsoft.Json.Linq.JObject>())
                    InlinePart(child, typeof(GameObject), Resources.ScriptType((string)child["m_Script"]));
        }

        internal static void Fill(object target, GameObject owner, Func<Type, Object> inScene, int depth, bool references = true)
        {
            foreach (var f in UnitySerialization.SerializedFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == stubs)
                    continue;
                var type = f.FieldType;
                var value = f.GetValue(target);
                if (type == typeof(string) || UnitySerialization.ElementType(type) != null)
                {
                    if (value == null)
                        f.SetValue(target, UnitySerialization.Empty(type));
                    // The elements of a list of [Serializable] classes are read as whole as a field of one.
                    else if (UnitySerialization.IsCustomSerializable(UnitySerialization.ElementType(type) ?? type) && depth < MaxDepth)
                        foreach (var element in (System.Collections.IList)value)
                            if (element != null)
                                Fill(element, owner, inScene, depth + 1, references);
                }
                else if (typeof(Object).IsAssignableFrom(type))
                {
                    if (references && ReferenceEquals(value, null))
                        f.SetValue(target, Reference(type, f.Name, owner, inScene, depth));
                }
                else if (UnitySerialization.IsCustomSerializable(type) && depth < MaxDepth)
                {
                    value = value ?? UnitySerialization.New(type);
                    Fill(value, owner, inScene, depth + 1, references);
                    f.SetValue(target, value);
                }
            }
        }

        static Object Reference(Type type, string name, GameObject owner, Func<Type, Object> inScene, int depth)
        {
            var held = inScene?.Invoke(type);
            if (held != null)
                return held;
            if (depth >= MaxDepth)
                return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // A field named for a prefab refers to a prefab asset (not live), others to a part
                // of the owner's own hierarchy.
                if (owner == null || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
                    return Prefab(name, type, null, depth);
                if (Concrete(type) == null)
                    return null;
                var child = new GameObject(name);
                // A RectTransform serves wherever a Transform does, and UI code asks for one.
                child.AddComponent<RectTransform>();
                child.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject))
                    return child;
                var component = AddComponent(child, type);
                foreach (var c in child.GetComponents<Component>())
                    Fill(c, child, inScene, depth + 1);
                return component;
            }
            return Asset(name, type, depth);
        }

        /// <summary>A blank asset of a type that is not a component: a ScriptableObject, a Sprite,
        /// a Material, a sound, ...</summary>
        internal static Object Asset(string name, Type type, int depth = 0)
        {
            var asset = Concrete(type);
            if (asset == null)
                return null;
            var blank = (Object)New(asset);
            blank.name = name;
            Fill(blank, null, null, depth + 1);
            Engine.WakeAsset(blank);
            return blank;
        }

        static Component AddComponent(GameObject go, Type type)
        {
            // A Transform (or RectTransform) asked for is the object's own.
            if (type.IsInstanceOfType(go.transform))
                return go.transform;
            return go.AddComponent(Concrete(type) ?? type);
        }

        // The type itself, or for an abstract one the first concrete type made from it (the
        // scene would hold one of them).
        static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters)
                return type;
            if (!concrete.TryGetValue(type, out var found))
            {
                found = Engine.Assemblies
                    .OrderBy(a => a == type.Assembly ? 0 : 1)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters)
                    .OrderBy(t => t.Assembly == type.Assembly ? 0 : 1).ThenBy(t => t.FullName, StringComparer.Ordinal)
                    .FirstOrDefault();
                concrete[type] = found;
            }
            return found;
        }

        // A blank engine object: its parameterless constructor, else its shortest one with
        // default arguments (new Material(null), ...).
        static object New(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            foreach (var ctor in type.GetConstructors().OrderBy(c => c.GetParameters().Length))
            {
                try
                {
                    return ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                }
                catch (TargetInvocationException)
                {
                }
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
