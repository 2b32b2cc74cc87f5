/*
 * Shows one scoreboard round. It sets a numbered title, a separator after every round but the
 * last, and a Past, Present or Future visual state from the round's position relative to the
 * current round. For rounds already reached, it also fills the local and optional opponent run
 * cells.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CompetitiveRoundWidget : MonoBehaviour
{
    #region Fields

    [SerializeField] List<TextMeshProUGUI> roundTitleTexts;
    [Space]
    [SerializeField] CompetitiveRoundRunWidget localRoundWidget;
    [SerializeField] CompetitiveRoundRunWidget opponentRoundWidget;
    [Space]
    [SerializeField] GameObject separatorLine;
    [Space]
    [SerializeField] VisualStateMachine visualStateMachine;

    #endregion

    #region Methods

    public void Initialize(CompetitiveRunData runData, int roundIndex, int firesInLevel, bool isNewRound)
    {
        // Titles are one-based, so roundIndex 0 shows round 1.
        roundTitleTexts.ForEach(x => x.SetLocalizedText(Localization.GetTranslation("competitive-round-end-round-title", "round", roundIndex + 1)));

        separatorLine.SetActive(roundIndex < runData.Rounds.Count - 1);

        if (roundIndex < runData.CurrentRoundIndex)
            visualStateMachine.SetState("Past", false);
        else if (roundIndex == runData.CurrentRoundIndex)
            visualStateMachine.SetState("Present", false);
        else
            visualStateMachine.SetState("Future", false);

        bool isThisRoundReached = runData.CurrentRoundIndex >= roundIndex;
        // Future rounds return here without touching their run cells, which keep whatever they
        // showed before.
        if (!isThisRoundReached) return;

        CompetitiveRunData.RoundData roundData = runData.Rounds[roundIndex];

        localRoundWidget.SetRun(roundData.LocalRun, firesInLevel, isNewRound);
        // May be unassigned for a layout with only the local column.
        if (opponentRoundWidget != null)
            opponentRoundWidget.SetRun(roundData.OpponentRun, firesInLevel, isNewRound);
    }
    #endregion
}
