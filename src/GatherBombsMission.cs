/*
 * Counted mission adding each level run's TotalWaterGainCount to the slot's stored total, with the
 * info text's target placeholder filled from the configured Target.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Gather Bombs", order = 500)]
public class GatherBombsMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-gather-bombs-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-gather-bombs-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.TotalWaterGainCount;
    }
}
