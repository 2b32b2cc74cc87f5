/*
 * Counted mission: after each level run IntMissionType adds the run's AcrobaticPriteTixCount to
 * the slot's stored total, and the info text fills its target placeholder from Target.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Acrobatic Flush", order = 500)]
public class AcrobaticFlushMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-acrobatic-flush-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-acrobatic-flush-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.AcrobaticPriteTixCount;
    }
}
