/*
 * Counted mission adding each level run's ReviveCount to the slot's stored total, with the info
 * text's target placeholder filled from the configured Target.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Revive", order = 500)]
public class ReviveMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-revive-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-revive-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.ReviveCount;
    }
}
