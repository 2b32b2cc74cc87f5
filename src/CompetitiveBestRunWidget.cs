/*
 * Shows one player's best run of a competitive match as a score text with win, draw, loss and
 * personal-best markers. ResetScore swaps the score for a "no score" placeholder. DimScore keeps
 * the current text but hides the markers and switches to the dimmed color. ShowScore restores the
 * active color and rewrites markers and text from a round run.
 */
using TMPro;
using UnityEngine;

public class CompetitiveBestRunWidget : MonoBehaviour
{
    #region Fields

    [SerializeField] GameObject losingVisual;
    [SerializeField] GameObject drawVisual;
    [SerializeField] GameObject winningVisual;
    [SerializeField] GameObject personalBestVisual;
    [Space]
    [SerializeField] GameObject noScoreText;
    [SerializeField] TextMeshProUGUI scoreText;
    [Space]
    [SerializeField] Color dimmedColor;
    [SerializeField] Color activeColor;

    #endregion

    #region Methods

    /// <summary>
    /// Hides and empties the score text. A later DimScore on a reset widget therefore changes
    /// nothing visible until ShowScore fills the text again.
    /// </summary>
    public void ResetScore()
    {
        HideStatusVisuals();
        scoreText.gameObject.SetActive(false);
        noScoreText.SetActive(true);
        scoreText.SetLocalizedText(string.Empty);
    }

    public void DimScore()
    {
        HideStatusVisuals();
        scoreText.color = dimmedColor;
    }

    public void ShowScore(CompetitiveRunData.RoundRunData bestRun, int firesInLevel, bool isPersonalBest)
    {
        // A null run leaves the widget as it was, including a dimmed color set by DimScore.
        if (bestRun == null) return;

        scoreText.color = activeColor;

        losingVisual.SetActive(bestRun.Status == CompetitiveRunData.RunStatus.BestButLosing);
        drawVisual.SetActive(bestRun.Status == CompetitiveRunData.RunStatus.BestButDraw);
        winningVisual.SetActive(bestRun.Status == CompetitiveRunData.RunStatus.BestAndWinning);
        personalBestVisual.SetActive(isPersonalBest);

        scoreText.gameObject.SetActive(true);
        noScoreText.SetActive(false);

        // A crash message wins over everything. Otherwise, fewer flushed fires than the level
        // holds shows a count such as 3 of 5. Only a full or higher count shows the timer text of
        // RunTime.
        if (bestRun.RunRecording.IsCrashed)
            scoreText.SetLocalizedText(Localization.GetTranslation("competitive-round-end-crashed"));
        else if (bestRun.RunRecording.FlushCount < firesInLevel)
            scoreText.SetLocalizedText(Localization.GetTranslation("competitive-round-end-fires-score", "current", bestRun.RunRecording.FlushCount, "target", firesInLevel));
        else
            scoreText.SetLocalizedText(StringHelper.GetTimerText(bestRun.RunRecording.RunTime, 3));
    }

    void HideStatusVisuals()
    {
        losingVisual.SetActive(false);
        drawVisual.SetActive(false);
        winningVisual.SetActive(false);
        personalBestVisual.SetActive(false);
    }
    #endregion
}
