using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Stands in for the scene and its prefabs in the gameplay tests: sets serialized fields
/// by name, and builds scene objects whose unset object references get plain new objects.</summary>
public static class GameplaySupport
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>Sets a field (or auto-property) of the object or its base classes, by name; given a
    /// Type, a static field of that type.</summary>
    public static T Set<T>(this T o, string name, object value)
    {
        if (o is Type type)
        {
            type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
            return o;
        }
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Members) ?? t.GetField("<" + name + ">k__BackingField", Members);
            if (f != null) { f.SetValue(o, value); return o; }
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    public static object Get(this object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, Members) is FieldInfo f) return f.GetValue(o);
        throw new MissingFieldException(o.GetType().Name, name);
    }

    /// <summary>A scene object with T on it, awoken after its empty references are filled, as a
    /// scene built in the editor would have them.</summary>
    public static T Build<T>(string name = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var c = go.AddComponent<T>();
        Fill(c);
        go.SetActive(true);
        return c;
    }

    static GameObject prefabs;

    /// <summary>A prefab: built as Build does, but kept out of play (under an inactive object), so
    /// only its copies wake up.</summary>
    public static T Prefab<T>(string name = null) where T : Component
    {
        if (!prefabs)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
        }
        return Build<T>(name, prefabs.transform);
    }

    /// <summary>What the splash and init scenes set up before play: services over fresh saves and
    /// the given Resources assets (path, JSON of serialized fields), and the FSM.</summary>
    public static GameFSM StartGame(params (string path, string json)[] assets) => StartGame(null, assets);

    /// <summary>As above; prefabs is called once the assets are in place, before the services load them.</summary>
    public static GameFSM StartGame(Action prefabs, params (string path, string json)[] assets)
    {
        var root = Path.Combine(Path.GetTempPath(), "gameplay-" + Guid.NewGuid().ToString("N"));
        var common = new[] {
            ("Other/LevelRunData", "{\"visitedThemes\":[],\"visitedStages\":[],\"discoveredLandmarks\":[],\"logs\":[]}"), ("Other/Monetization", "{}"), ("Other/Game", "{}"), ("Other/BuildVersion.txt", "1.0"),
            ("Other/Experience", "{\"requiredExperiencePerLevel\":100,\"requiredExperienceIncrementFactorPerLevel\":1}"),
            ("Content/Levels/Production/LevelPackLibrary", "{\"packs\":[]}"),
            ("Content/Planes/Production/PlaneBundleLibrary", "{\"bundles\":[]}"),
            ("Creation/Themes/Forest/Forest", "{\"themes\":[\"Creation/Themes/Forest/Day\"],\"dynamicMaterials\":[],\"sceneryMusic\":\"Forest\"}"),
            ("Creation/Themes/Forest/Day", "{\"m_Script\":\"Theme\",\"themeGroup\":\"Creation/Themes/Forest/Forest\",\"isDefault\":true}") };
        foreach (var (path, json) in common.Concat(assets))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
            File.WriteAllText(Path.Combine(root, Path.HasExtension(path) ? path : path + ".asset"), json);
        }
        Directory.CreateDirectory(root);
        Resources.rootPath = root;
        Application.persistentDataPath = root;
        prefabs?.Invoke();
        // A fresh save, as a cloud load brings it (this also drops the saves' in-memory cache).
        Persistence.LoadSaveObject(new SaveObject(null, null, new System.Collections.Generic.List<StoredString>(),
            new System.Collections.Generic.List<StoredInt>(), new System.Collections.Generic.List<StoredFloat>()));
        TaskManager.Clear();
        typeof(TaskManager).GetField("OnDone", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Time.timeScale = 1f;
        Analytics.Initialize();
        Monetization.Initialize();
        Experience.Initialize();
        Persistence.Initialize();
        LevelRunData.Initialize();
        PlaneControllerSettings.Initialize();
        Reward.LoadRewards();
        var camera = Build<Camera>("Main Camera").gameObject;
        camera.tag = "MainCamera";
        camera.AddComponent<ShakeEffect>();
        camera.AddComponent<CameraShaker>();
        Build<CameraPositioner>();
        return Build<GameFSM>();
    }

    /// <summary>The plane's prefabs: the selected plane (with its body collider), the WaterTank
    /// that Initialize loads from Resources, and the controller prefab that the states spawn.</summary>
    public static PlaneController PlanePrefabs()
    {
        Resources.prefabs["Other/Components/WaterTank"] = Prefab<WaterTank>().Set("waterBombAmmoVisualPrefab", Prefab<WaterBombAmmoVisual>());
        var plane = Prefab<Plane>("Plane");
        plane.WaterBombVisualPrefab = Prefab<WaterBombVisual>();
        new GameObject("body collider").AddComponent<PolygonCollider2D>().transform.SetParent(plane.transform, false);
        Persistence.SelectedPlane = plane;
        return Prefab<PlaneController>();
    }

    public static void Fill(object o, int depth = 3, Component owner = null)
    {
        owner = o as Component ?? owner;
        if (depth == 0) return;
        for (var t = o.GetType(); t != typeof(MonoBehaviour) && t != typeof(object) && t != null; t = t.BaseType)
            foreach (var f in t.GetFields(Members).Where(f => f.GetValue(o) == null && !f.Name.EndsWith("Prefab") && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
            {
                var ft = f.FieldType;
                object value = null;
                if (ft == typeof(GameObject))
                    value = Child(owner, f.Name);
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    value = Child(owner, f.Name).AddComponent(ft);
                else if (ft.IsArray)
                    value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (typeof(IList).IsAssignableFrom(ft) && !ft.IsAbstract)
                    value = Activator.CreateInstance(ft);
                else if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract)
                    value = ScriptableObject.CreateInstance(ft);
                else if (ft == typeof(string))
                    value = "";
                else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
                    value = Activator.CreateInstance(ft);
                if (value == null) continue;
                f.SetValue(o, value);
                if (!(value is IList || value is string || value is GameObject))
                    Fill(value, depth - 1, owner);
            }
    }

    static GameObject Child(Component c, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(c.transform, false);
        return go;
    }
}
