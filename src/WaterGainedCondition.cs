/*
 * Stage condition that lets the stage continue once the water gains counted during this stage
 * reach minWaterGained, checked on each gain event.
 */
using UnityEngine;

public class WaterGainedCondition : SurvivalStageBehaviour
{
    [SerializeField] private int minWaterGained;

    protected override void Initialize()
    {
        LevelRunData.Instance.OnWaterGain += OnWaterGain;
    }

    protected override void Deinitialize()
    {
        LevelRunData.Instance.OnWaterGain -= OnWaterGain;
    }

    private void OnWaterGain()
    {
        if (LevelRunData.Instance.StageWaterGainCount >= minWaterGained)
        {
            NotifyCanContinue();
        }
    }
}
