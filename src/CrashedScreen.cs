/*
 * Shows the crash screen with Retry and Quit buttons that raise OnRetry and OnQuit. Handlers are
 * added in OnShow and removed in OnHide, so each show cycle has one subscription. The title uses a
 * separate translation term when the selected plane matches rektPlane.
 */
using System;
using TMPro;
using UnityEngine;

public class CrashedScreen : AbstractScreen<CrashedScreen>
{
    #region Properties

    public event Action OnQuit;
    public event Action OnRetry;

    #endregion

    #region Fields

    [SerializeField] AnimatedButton quitButton;
    [SerializeField] AnimatedButton retryButton;
    [SerializeField] TextMeshProUGUI crashedTitleText;
    [Space]
    [SerializeField] Plane rektPlane;

    #endregion

    #region Methods

    #region AbstractScreen
    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        retryButton.OnClick += OnRetryButtonClicked;
        quitButton.OnClick += OnQuitButtonClicked;

        // Planes are matched by their title keyword, not by object reference.
        bool selectedRektPlane = Persistence.SelectedPlane.Title.Keyword == rektPlane.Title.Keyword;
        string crashedTitleTerm = selectedRektPlane ? "level-crashed-title-rekt" : "level-crashed-title";
        crashedTitleText.SetLocalizedText(Localization.GetTranslation(crashedTitleTerm));
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        retryButton.OnClick -= OnRetryButtonClicked;
        quitButton.OnClick -= OnQuitButtonClicked;
    }

    void OnRetryButtonClicked()
    {
        if (OnRetry != null)
            OnRetry();
    }

    void OnQuitButtonClicked()
    {
        if (OnQuit != null)
            OnQuit();
    }
    #endregion

    #endregion
}
