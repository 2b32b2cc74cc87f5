/*
 * Keeps track of one current level in static state, along with the key it was spawned under, so
 * that asking again for the same key reuses that level. SpawnOrGetLevel either reactivates the
 * cached level after resetting shared gameplay elements, or destroys it and creates a new one. A
 * null prefab produces a SurvivalLevel on a fresh GameObject. DestructLevel either hides the level
 * for later reuse or destroys it outright.
 */
using UnityEngine;

public abstract class AbstractLevel : PrefabSpawnerContainer
{
    public enum DestructAction
    {
        SurvivalOnly,
        LevelOnly,
        Any
    }

    private static AbstractLevel instance;
    private static string spawnedKey;

    public static bool IsLoaded(string spawnKey)
    {
        return spawnedKey == spawnKey;
    }

    public static T SpawnOrGetLevel<T>(T prefab, string overrideSpawnKey = null)
        where T : AbstractLevel
    {
        // A null prefab maps to the "Survival" key. A non-empty override key replaces whichever
        // key applies, so two spawns of one prefab can be cached apart.
        string spawnKey = prefab == null ? "Survival" : prefab.GetSpawnKey();
        string key = string.IsNullOrEmpty(overrideSpawnKey) ? spawnKey : overrideSpawnKey;

        if (instance != null)
        {
            // Same key: the hidden instance is reactivated instead of instantiated, with fires
            // relit and the plane removed as on a fresh load.
            if (key == spawnedKey)
            {
                ResetElements(resetFires: true, resetPlane: true);
                instance.gameObject.SetActive(true);

                return instance as T;
            }

            // Different key: the old level is torn down before spawnedKey is replaced.
            instance.Destruct();
        }

        spawnedKey = key;

        if (prefab == null)
        {
            instance = new GameObject(key).AddComponent<SurvivalLevel>();
        }
        else
        {
            instance = Instantiate(prefab);
        }

        instance.transform.position = Vector3.zero;

        return instance as T;
    }

    public static void DestructLevel(bool waitForPotentialReuse = true, bool resetFires = true, bool resetPlane = true)
    {
        if (instance == null)
        {
            return;
        }

        // Hiding keeps both the object and spawnedKey, so a later SpawnOrGetLevel with the same
        // key reactivates it.
        if (waitForPotentialReuse)
        {
            ResetElements(resetFires, resetPlane);
            instance.gameObject.SetActive(false);
        }
        else
        {
            instance.Destruct();
        }
    }

    public static void ResetElements(bool resetFires, bool resetPlane)
    {
        BubblesParticleSystem.Clear();
        EngineTrail.Clear();
        LevelElement.DestroyAll();
        MotionObject.ResetAll();
        PooledEffect.ClearAll();

        // Fires are relit and the plane destroyed only on request; the pooled and global effects
        // above are cleared on every call.
        if (resetFires)
        {
            foreach (var fire in Fire.Instances)
            {
                fire.SetActive(true);
            }
        }

        if(resetPlane && SingletonMonoBehaviour<PlaneController>.Instance != null)
        {
            Destroy(SingletonMonoBehaviour<PlaneController>.Instance.gameObject);
        }
    }

    protected virtual void Awake()
    {
        instance = this;
    }

    public bool IsLoaded()
    {
        return spawnedKey == GetSpawnKey();
    }

    public virtual void Destruct()
    {
        // Unlike the reuse path, fires are left in their current state here.
        ResetElements(resetFires: false, resetPlane: true);

        DestroyImmediate(gameObject);
        // Runs after the immediate destroy, so the level's assets are no longer referenced when
        // unused ones are released.
        Resources.UnloadUnusedAssets();
    }

    public virtual float GetAltitudeAtWorldX(float worldX)
    {
        return 0.0f;
    }

    public abstract Vector2 GetSpawnPosition();

    public abstract string GetSpawnKey();
}
