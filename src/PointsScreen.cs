/*
 * Shows the running survival score and short "+points" popups. ResetPoints sets the prefix and
 * jumps the score to 0. While the screen is shown it listens to the SurvivalPointsManager
 * singleton for point changes and scored events. Popups come from a pool in which an inactive
 * entry counts as free. Three entries are made at init and more are added when all are busy; none
 * are ever removed.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PointsScreen : AbstractScreen<PointsScreen>
{
    #region Exposed

    [Header("References")]
    [SerializeField] private AnimatedIntText scoreText;
    [SerializeField] private PointsEntryWidget pointsEntryTemplate;

    #endregion

    #region Fields

    private readonly List<PointsEntryWidget> entryWidgets = new List<PointsEntryWidget>();

    #endregion

    #region Methods Public

    public void ResetPoints()
    {
        // The translated prefix is followed by a single space before the number.
        scoreText.Prefix = Localization.GetTranslation("survival-points-prefix") + " ";
        scoreText.HardSetValue(0);
    }

    #endregion

    #region Main

    protected override void OnInitialize()
    {
        // The template is deactivated before cloning, so every clone starts inactive and counts as
        // free until Play.
        pointsEntryTemplate.gameObject.SetActive(false);

        for (int i = 0; i < 3; ++i)
        {
            InstantiatePointsEntry();
        }
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);


        // Register for callbacks.
        SingletonMonoBehaviour<SurvivalPointsManager>.Instance.OnPointsChanged += OnPointsChanged;
        SingletonMonoBehaviour<SurvivalPointsManager>.Instance.OnPointsScored += OnPointsScored;
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        // Deregister callbacks.
        SingletonMonoBehaviour<SurvivalPointsManager>.Instance.OnPointsChanged -= OnPointsChanged;
        SingletonMonoBehaviour<SurvivalPointsManager>.Instance.OnPointsScored -= OnPointsScored;

        transform.DOKill();
    }

    #endregion

    #region Event Handling

    private void OnPointsChanged(int newPoints)
    {
        scoreText.Value = newPoints;
    }

    private void OnPointsScored(string translatedTitle, int points)
    {
        var entry = GetRetiredPointsEntry();
        // Example: a title "Combo" and 50 points give "Combo  +50", with two spaces.
        string text = translatedTitle + "  +" + points;
        entry.Play(text);
    }

    private PointsEntryWidget GetRetiredPointsEntry()
    {
        // Uses activeSelf: an entry deactivates itself when its shrink tween completes.
        PointsEntryWidget retiredWidget = entryWidgets.Find(x => !x.gameObject.activeSelf);
        if (retiredWidget != null)
        {
            return retiredWidget;
        }

        // Grows the pool when every entry is still playing; the new widget stays in the list for
        // reuse.
        return InstantiatePointsEntry();
    }

    private PointsEntryWidget InstantiatePointsEntry()
    {
        var widget = Instantiate(pointsEntryTemplate, pointsEntryTemplate.transform.parent);
        entryWidgets.Add(widget);
        return widget;
    }

    #endregion
}
