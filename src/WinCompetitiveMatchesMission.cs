/*
 * Counted mission that adds nothing for level runs and adds one for each competitive run that is
 * complete and ended in a win; unfinished matches and losses add zero.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Win Competitive Matches", order = 500)]
public class WinCompetitiveMatchesMission : IntMissionType
{
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-competitive-wins-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-competitive-wins-progress-title");
    }


    protected override int GetCompetitiveRunDataValue(CompetitiveRunData runData)
    {
        return runData.IsComplete && runData.MatchResult == CompetitiveRunData.Result.Win ? 1 : 0;
    }
}
