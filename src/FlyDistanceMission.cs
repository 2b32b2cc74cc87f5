/*
 * Counted mission adding each level run's fly distance, rounded up to a whole number, to the
 * stored total; for example, 12.1 adds 13 and 0 adds 0.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Fly Distance", order = 500)]
public class FlyDistanceMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-fly-distance-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-fly-distance-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return Mathf.CeilToInt(runData.FlyDistance);
    }
}
