/*
 * Counted mission that gains one point for each processed level run in which a checkpoint was
 * used, and zero for any other run.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Checkpoint Starts", order = 500)]
public class CheckpointStartsMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-checkpoint-starts-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-checkpoint-starts-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.IsCheckpointUsed ? 1 : 0;
    }
}
