// Stand-in for UnityEngine.Resources and TextAsset. It reads the game's own data from the
// Resources folder at the repository root (beside src/), or from Resources.rootPath when the
// player program or a test sets it. The files there, by a path P given without extension:
//   P.asset  a ScriptableObject: a JSON object of its serialized fields (Unity's field rules, as
//            JsonUtility), with "m_Script" naming its C# class (optional when Load<T> asks for that
//            class itself). A field that refers to another asset holds that asset's Resources path.
//   P.prefab a prefab whose root holds one of the game's components: a JSON object of that
//            component's serialized fields, with "m_Script" naming its class. A reference to a
//            part of the prefab is written inline, as an object with its own "m_Script" and fields
//            (a child object with that component); "m_Children" lists more parts the same way;
//            "m_IsActive": false in a part holds it inactive, "m_LocalPosition" places it;
//            "m_Components" lists more components of the same object, "m_Layer" names its layer,
//            "m_Name" names its object, a reference written "." is the object itself (its
//            component of the field's type), and one written "./a/b" is the part named b inside
//            the part named a, written before it (the parts under "m_Children" are made before the
//            fields are read).
//            A reference not written is None, as in an asset. It is in no scene and wakes only
//            when instantiated.
//   P.txt, P.json, P.xml, P.csv, P.bytes, ...  a TextAsset whose text is the file's contents.
// A test may put a prefab of its own at a path with Resources.prefabs. Load of a GameObject or a
// component type at a path with nothing there gives a blank prefab of that type (SceneObjects.cs),
// in no scene; Load of a sound, sprite, texture, material or other art with nothing there gives a
// blank one of that type. Text and ScriptableObjects with nothing there answer as the engine does
// (null), and LoadAll gives only what is there. A loaded asset stays loaded (Load gives the same
// object again) until UnloadAsset or Engine.Reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }

        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".csv", ".bytes", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> scripts = new Dictionary<string, Type>();
        static string root;

        static Resources()
        {
            Engine.WorldReset += loaded.Clear;
            Engine.WorldReset += prefabs.Clear;
        }

        /// <summary>Set by a caller: the prefab (an object kept out of play, e.g. under an inactive one) that Load gives for a path.</summary>
        public static Dictionary<string, Object> prefabs { get; } = new Dictionary<string, Object>();

        /// <summary>The folder the assets are read from.</summary>
        public static string rootPath
        {
            get { return root ?? (root = FindRoot()); }
            set
            {
                root = value;
                loaded.Clear();
            }
        }

        static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src")) && Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    return Path.Combine(dir.FullName, "Resources");
            return Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path != null && prefabs.TryGetValue(path, out var prefab) && prefab)
                return systemTypeInstance.IsInstanceOfType(prefab) ? prefab : (prefab as GameObject)?.GetComponent(systemTypeInstance) ?? (prefab as Component)?.GetComponent(systemTypeInstance);
            string full = Path.Combine(rootPath, path ?? "");
            string folder = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, name + ".*").OrderBy(f => f, StringComparer.Ordinal))
                    if (Path.GetFileNameWithoutExtension(file) == name && LoadFile(file, systemTypeInstance) is Object asset)
                        return asset;
            return MissingPrefab(path, systemTypeInstance);
        }

        // Prefabs are not written: a prefab asked for by its type is a blank one (SceneObjects.cs),
        // the same object each time it is loaded.
        static Object MissingPrefab(string path, Type type)
        {
            bool prefabType = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (!prefabType && !IsArt(type))
                return null;
            string key = "missing:" + path + ":" + type.FullName;
            if (!loaded.TryGetValue(key, out var prefab) || !prefab)
                loaded[key] = prefab = prefabType ? Blanks.Prefab(path, type) : Blanks.Asset(Path.GetFileName(path ?? ""), type);
            return prefab;
        }

        // Art (a sound, sprite, texture, material, ...) missing is a blank placeholder; the game's
        // data (text, ScriptableObjects) missing is missing.
        static bool IsArt(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && type != typeof(Object) && !type.IsAbstract
                && !typeof(TextAsset).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string full = Path.Combine(rootPath, path ?? "");
            var files = new List<string>();
            if (Directory.Exists(full))
                files.AddRange(Directory.GetFiles(full, "*", SearchOption.AllDirectories));
            string folder = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(path) && Directory.Exists(folder))
                files.AddRange(Directory.GetFiles(folder, Path.GetFileName(full) + ".*")
                    .Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)));
            return files.OrderBy(f => f, StringComparer.Ordinal).Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
                loaded.Remove(key);
        }

        // What the game still refers to stays loaded, and an asset loaded again reads the same
        // files, so nothing needs to be dropped here.
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        static Object LoadFile(string file, Type wanted)
        {
            if (loaded.TryGetValue(file, out var cached) && cached)
            {
                if ((wanted == typeof(GameObject) || wanted == typeof(Object)) && cached is Component c)
                    return c.gameObject;
                return wanted.IsInstanceOfType(cached) ? cached : null;
            }
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset = null;
            if (TextExtensions.Contains(extension))
            {
                if (wanted.IsAssignableFrom(typeof(TextAsset)))
                    asset = new TextAsset(File.ReadAllText(file)) { name = name };
            }
            else if (extension == ".asset")
            {
                string json = File.ReadAllText(file);
                var type = ScriptType((string)JObject.Parse(json)["m_Script"]);
                if (type == null && typeof(ScriptableObject).IsAssignableFrom(wanted) && !wanted.IsAbstract)
                    type = wanted;
                if (type == null || !wanted.IsAssignableFrom(type) || !typeof(ScriptableObject).IsAssignableFrom(type))
                    return null;
                var so = (ScriptableObject)UnitySerialization.New(type);
                so.name = name;
                // Registered before its fields are read, so assets that refer to each other resolve.
                loaded[file] = so;
                UnitySerialization.Populate(json, so, true);
                // As the engine reads an asset: no null string, array, list or [Serializable] class.
                Blanks.Fill(so, null, null, 0, false);
                Engine.WakeAsset(so);
                return so;
            }
            else if (extension == ".prefab")
            {
                string json = File.ReadAllText(file);
                var parsed = JObject.Parse(json);
                var type = ScriptType((string)parsed["m_Script"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type) || !(wanted == typeof(Object) || wanted == typeof(GameObject) || wanted.IsAssignableFrom(type)))
                    return null;
                var component = (Component)Blanks.Prefab(name, type, prefab =>
                {
                    loaded[file] = prefab;
                    Blanks.AddChildren(parsed);
                    UnitySerialization.Populate(json, prefab, true);
                });
                return wanted == typeof(GameObject) || wanted == typeof(Object) ? component.gameObject : component;
            }
            if (asset != null)
                loaded[file] = asset;
            return asset;
        }

        internal static Type ScriptType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (!scripts.TryGetValue(name, out var type))
            {
                type = Engine.Assemblies
                    .Select(a => a.GetType(name, false))
                    .FirstOrDefault(t => t != null);
                scripts[name] = type;
            }
            return type;
        }
    }
}
