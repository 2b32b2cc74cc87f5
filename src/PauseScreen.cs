/*
 * Runs the pause menu. It turns its four button clicks into retry, settings, back and continue
 * events. Handlers are attached only while the screen is shown. SetRestartable switches the
 * restart option's container on or off.
 */
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class PauseScreen : AbstractScreen<PauseScreen>
{
    /// <summary>
    /// Raised only between OnShow and OnHide, because the button handlers are attached only during
    /// that time.
    /// </summary>
    public event Action OnRetry;
    public event Action OnBack;
    public event Action OnSettings;
    public event Action OnContinue;

    [Header("References")]
    [SerializeField] private AnimatedButton retryButton;
    [SerializeField] private AnimatedButton settingsButton;
    [SerializeField] private AnimatedButton backButton;
    [SerializeField] private AnimatedButton continueButton;
    [Space]
    [SerializeField] private GameObject restartContainer;

    /// <summary>
    /// Toggles only the container's active state. The retry handler stays attached either way.
    /// </summary>
    public void SetRestartable(bool isRestartable)
    {
        restartContainer.SetActive(isRestartable);
    }

    #region AbstractScreen

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // Each subscription must be undone in OnHide. Showing the screen twice without hiding it
        // would make each click raise its event twice.
        retryButton.OnClick += OnRetryButtonClicked;
        settingsButton.OnClick += OnSettingsButtonClicked;
        backButton.OnClick += OnBackButtonClicked;
        continueButton.OnClick += OnContinueButtonClicked;
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        retryButton.OnClick -= OnRetryButtonClicked;
        settingsButton.OnClick -= OnSettingsButtonClicked;
        backButton.OnClick -= OnBackButtonClicked;
        continueButton.OnClick -= OnContinueButtonClicked;
    }

    #endregion

    private void OnRetryButtonClicked()
    {
        OnRetry?.Invoke();
    }

    private void OnSettingsButtonClicked()
    {
        OnSettings?.Invoke();
    }

    private void OnBackButtonClicked()
    {
        OnBack?.Invoke();
    }

    private void OnContinueButtonClicked()
    {
        OnContinue?.Invoke();
    }
}
