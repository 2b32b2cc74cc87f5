/*
 * Counted mission that adds, per level run, the revive count plus one when IsCrashed is set; for
 * example, two revives and a crash add 3.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Crash", order = 500)]
public class CrashMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-crash-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-crash-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.ReviveCount + (runData.IsCrashed ? 1 : 0);
    }
}
