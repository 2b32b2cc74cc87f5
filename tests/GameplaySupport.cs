using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Stands in for the scene and its prefabs in the gameplay tests: builds scene objects
/// through the engine stand-in, which fills their unset references as a scene file would (their
/// serialized fields are set by name with Serialized.Set).</summary>
public static class GameplaySupport
{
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

/// <summary>A gameplay test: StartGame writes its assets into the test's own folder (GameDataTest).</summary>
public abstract class GameplayTest : GameDataTest
{
    /// <summary>What the splash and init scenes set up before play: services over fresh saves and
    /// the given Resources assets (path, JSON of serialized fields), and the FSM.</summary>
    protected GameFSM StartGame(params (string path, string json)[] assets) => StartGame(null, assets);

    /// <summary>As above; prefabs is called once the assets are in place, before the services load them.</summary>
    protected GameFSM StartGame(Action prefabs, params (string path, string json)[] assets)
    {
        var common = new[] {
            ("Other/LevelRunData", "{\"visitedThemes\":[],\"visitedStages\":[],\"discoveredLandmarks\":[],\"logs\":[]}"), ("Other/Monetization", "{}"), ("Other/Game", "{}"), ("Other/BuildVersion.txt", "1.0"),
            ("Other/Experience", "{\"requiredExperiencePerLevel\":100,\"requiredExperienceIncrementFactorPerLevel\":1}"),
            ("Content/Levels/Production/LevelPackLibrary", "{\"packs\":[]}"),
            ("Content/Planes/Production/PlaneBundleLibrary", "{\"bundles\":[]}"),
            ("Creation/Themes/Forest/Forest", "{\"themes\":[\"Creation/Themes/Forest/Day\"],\"dynamicMaterials\":[],\"sceneryMusic\":\"Forest\"}"),
            ("Creation/Themes/Forest/Day", "{\"m_Script\":\"Theme\",\"themeGroup\":\"Creation/Themes/Forest/Forest\",\"isDefault\":true}") };
        foreach (var (path, json) in common.Concat(assets))
            Asset(Path.HasExtension(path) ? path : path + ".asset", json);
        prefabs?.Invoke();
        // A fresh save, as a cloud load brings it (this also drops the saves' in-memory cache).
        Persistence.LoadSaveObject(new SaveObject(null, null, new System.Collections.Generic.List<StoredString>(),
            new System.Collections.Generic.List<StoredInt>(), new System.Collections.Generic.List<StoredFloat>()));
        TaskManager.Clear();
        typeof(TaskManager).Set("OnDone", null);
        Time.timeScale = 1f;
        Analytics.Initialize();
        Monetization.Initialize();
        Experience.Initialize();
        Persistence.Initialize();
        LevelRunData.Initialize();
        PlaneControllerSettings.Initialize();
        Reward.LoadRewards();
        var camera = GameplaySupport.Build<Camera>("Main Camera").gameObject;
        camera.tag = "MainCamera";
        camera.AddComponent<ShakeEffect>();
        camera.AddComponent<CameraShaker>();
        GameplaySupport.Build<CameraPositioner>();
        return GameplaySupport.Build<GameFSM>();
    }
}
