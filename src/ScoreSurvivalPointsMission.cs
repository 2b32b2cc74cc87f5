/*
 * Counted mission adding each level run's SurvivalPoints to the slot's stored total, with the info
 * text's target placeholder filled from the configured Target value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Score Survival Points", order = 500)]
public class ScoreSurvivalPointsMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-score-survival-points-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-score-survival-points-progress-title");
    }


    protected override int GetRunDataValue(LevelRunData runData)
    {
        return runData.SurvivalPoints;
    }
}
