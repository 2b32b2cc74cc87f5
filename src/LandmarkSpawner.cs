/*
 * Spawns a landmark prefab. When that prefab's Landmark is discoverable, the spawner puts itself
 * on the PlaneTrigger layer with a tall trigger box. A trigger entry then reports a discovery to
 * LevelRunData with both the prefab landmark and the spawned one.
 */
using UnityEngine;

[RequireComponent(typeof(ChunkAttachment))]
public class LandmarkSpawner : PrefabSpawner, IHierarchyIcon
{
    public string HierarchyIconName { get { return "Landmark"; } }

    protected override void Awake()
    {
        base.Awake();

        Landmark landmark = GetPrefab().GetComponent<Landmark>();
        if (landmark.IsDiscoverable == true)
        {
            SetupPlaneTrigger();
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        Landmark prefabLandmark = GetPrefab().GetComponent<Landmark>();
        Landmark spawnedLandmark = spawnedObject.GetComponent<Landmark>();

        LevelRunData.Instance.NotifyDiscovery(prefabLandmark, spawnedLandmark);
    }

    private void SetupPlaneTrigger()
    {
        this.gameObject.layer = LayerMask.NameToLayer("PlaneTrigger");

        BoxCollider2D col = gameObject.AddOrGetComponent<BoxCollider2D>();
        col.isTrigger = true;
        col.offset = Vector2.zero;

        // A box 20 wide and 10000 tall, centered on the spawner, forms a vertical band that
        // catches entries at almost any height.
        col.size = new Vector2(20f, 10000f);
    }
}
