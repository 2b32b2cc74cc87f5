/// <summary>
/// Stage condition titled Fires that lets the stage continue once the fires spawned during this
/// stage reach the stage's FireCount, checked on each spawn event.
/// </summary>
[GenericStageBehaviour("Fires")]
public class SpawnFiresCondition : SurvivalStageBehaviour
{
    protected override void Initialize()
    {
        LevelRunData.Instance.OnFireSpawn += OnFireSpawn;
    }

    protected override void Deinitialize()
    {
        LevelRunData.Instance.OnFireSpawn -= OnFireSpawn;
    }

    private void OnFireSpawn()
    {
        if (LevelRunData.Instance.StageFireSpawnCount >= stage.FireCount)
        {
            NotifyCanContinue();
        }
    }
}
