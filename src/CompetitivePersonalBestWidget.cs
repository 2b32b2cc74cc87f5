/*
 * Shows a personal best score and marks it as above, equal to or below a rival score; the widget
 * hides itself when the score is at or below -1000.
 */
using TMPro;
using UnityEngine;

public class CompetitivePersonalBestWidget : MonoBehaviour
{
    #region Fields

    [Header("References")]
    [SerializeField] TextMeshProUGUI scoreText;
    [Space]
    [SerializeField] GameObject favouredStatus;
    [SerializeField] GameObject evenStatus;
    [SerializeField] GameObject unfavouredStatus;

    #endregion

    #region Methods

    public void Initialize(float score, float otherScore, int firesInlevel)
    {
        bool active = score > -1000f;
        gameObject.SetActive(active);
        if (!active) return;

        scoreText.text = LevelRunRecording.GetLocalizedScore(score, firesInlevel);

        // Each status object is optional and skipped when unassigned. The three comparisons
        // exclude each other, so at most one status turns on.
        if (favouredStatus) favouredStatus.SetActive(score > otherScore);
        if (evenStatus) evenStatus.SetActive(score == otherScore);
        if (unfavouredStatus) unfavouredStatus.SetActive(score < otherScore);
    }
    #endregion
}
