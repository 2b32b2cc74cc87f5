/*
 * Stage condition that lets the stage continue once the parts spawned during this stage reach
 * minPartsSpawned.
 */
using UnityEngine;

public class SpawnPartsStageCondition : SurvivalStageBehaviour
{
    [SerializeField] protected int minPartsSpawned;

    protected override void Initialize()
    {
        LevelRunData.Instance.OnPartSpawn += OnPartSpawn;
    }

    protected override void Deinitialize()
    {
        LevelRunData.Instance.OnPartSpawn -= OnPartSpawn;
    }

    private void OnPartSpawn()
    {
        // Checked only when a part spawns, so even with minPartsSpawned at zero the stage waits
        // for one spawn.
        if (LevelRunData.Instance.StagePartSpawnCount >= minPartsSpawned)
        {
            NotifyCanContinue();
        }
    }
}
