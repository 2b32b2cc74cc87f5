/// <summary>
/// Stage condition that lets the stage continue once the stage's count of PriteTix events reaches
/// the stage's FireCount, checked on each such event.
/// </summary>
public class FlushFiresStageCondition : SurvivalStageBehaviour
{
    private const int DEFAULT_FIRE_COUNT = 3;

    protected override void Initialize()
    {
        LevelRunData.Instance.OnPriteTix += OnPriteTix;
    }

    protected override void Deinitialize()
    {
        LevelRunData.Instance.OnPriteTix -= OnPriteTix;
    }

    private void OnPriteTix(Fire fire, bool isAcrobatic)
    {
        if (LevelRunData.Instance.StagePriteTixCount >= stage.FireCount)
        {
            NotifyCanContinue();
        }
    }
}
