using System;
using UnityEngine;

/// <summary>
/// The pause button shown over gameplay; the gameplay state listens to OnClick and opens the pause
/// menu (PauseScreen).
/// </summary>
public class PauseButtonScreen : AbstractScreen<PauseButtonScreen>
{
    public event Action OnClick;

    [Header("References")]
    [SerializeField] private AnimatedButton pauseButton;

    #region AbstractScreen

    protected override void OnInitialize()
    {
        pauseButton.OnClick += OnPauseButtonClicked;
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        DeactivateAfterAnimatedHide();
    }

    #endregion

    private void OnPauseButtonClicked()
    {
        OnClick?.Invoke();
    }
}
