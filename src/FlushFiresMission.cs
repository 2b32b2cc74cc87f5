/*
 * Counted mission adding each level run's TotalPriteTixCount to the slot's stored total, with the
 * info text's target placeholder filled from the configured Target.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Flush Fires", order = 500)]
public class FlushFiresMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-flush-fires-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-flush-fires-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.TotalPriteTixCount;
    }
}
