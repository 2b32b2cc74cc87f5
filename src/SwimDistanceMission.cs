/*
 * Counted mission adding each level run's swim distance, rounded up to a whole number, to the
 * stored total; for example, 7.2 adds 8 and 0 adds 0.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Swim Distance", order = 500)]
public class SwimDistanceMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-swim-distance-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-swim-distance-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return Mathf.CeilToInt(runData.SwimDistance);
    }
}
