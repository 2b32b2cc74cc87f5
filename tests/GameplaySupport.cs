using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Stands in for the scene and its prefabs in the gameplay tests: sets serialized fields
/// by name, and builds scene objects through the engine stand-in, which fills their unset
/// references as a scene file would.</summary>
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

    /// <summary>A scene object with T on it, awoken after its empty references are filled.</summary>
    public static T Build<T>(string name = null, Transform parent = null) where T : Component
    {
        return (T)Engine.CreateSceneObjects(new[] { typeof(T) }, c =>
        {
            c.name = name ?? typeof(T).Name;
            c.transform.SetParent(parent, false);
        })[0];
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
}
