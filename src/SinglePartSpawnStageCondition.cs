/// <summary>
/// Spawn-parts condition that lets the stage continue after the first part spawns.
/// </summary>
[GenericStageBehaviour("Single Part")]
public class SinglePartSpawnStageCondition : SpawnPartsStageCondition
{
    protected override void Initialize()
    {
        base.Initialize();
        // Set after base.Initialize, which overrides any Inspector value.
        minPartsSpawned = 1;
    }
}
