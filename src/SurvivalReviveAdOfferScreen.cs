using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Offers a revive in return for watching a rewarded ad, or lets the player continue without it.
/// </summary>
public class SurvivalReviveAdOfferScreen : AbstractScreen<SurvivalReviveAdOfferScreen>
{
  #region Exposed Fields

  [Header("References")]
  [SerializeField]
  private AnimatedButton continueButton;

  [SerializeField]
  private AnimatedButton adReviveButton;

  [Space]
  [SerializeField]
  private VisualStateMachine visualStateMachine;

  #endregion

  #region Public Events

  public Action OnContinue;
  public Action OnRevive;

  #endregion

  #region High Level Interface

  protected override void OnInitialize()
  {
  }

  protected override void OnShow()
  {
    gameObject.SetActive(true);

    // Handlers are added on show and removed on hide, so repeated shows do not stack them.
    adReviveButton.OnClick += OnAdReviveButtonClicked;
    continueButton.OnClick += OnContinueButtonClicked;

    visualStateMachine.SetState("idle");
  }

  protected override void OnHide()
  {
    adReviveButton.OnClick -= OnAdReviveButtonClicked;
    continueButton.OnClick -= OnContinueButtonClicked;

    gameObject.SetActive(false);
  }

  #endregion

  #region Utilities

  private void OnAdReviveButtonClicked()
  {
    visualStateMachine.SetState("loading");

    // We artificially delay showing of the ads for 0.5 seconds
    // We tried to detect game pause events from ad networks
    // but we encountered a problem on iOS:
    // Pause is dispatched a bit after ad is shown
    // we had found no way to show a loading indicator only for
    // the duration while we are not sure if ad is shown or loading 

    CoroutineHelper.Delay(0.5f, () =>
    {
      Advertisement.PlayAd(
        AdType.Rewarded,
        AdPlacement.REVIVE,
        () =>
        {
          OnRevive?.Invoke();
        },
        (Advertisement.FailReason failReason) =>
        {
          // Every failure, cancelled ones included, is recorded as a screen show; only the visual
          // state tells them apart.
          ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.REVIVE_AD_FAILED);
          if (failReason == Advertisement.FailReason.Cancelled)
          {
            visualStateMachine.SetState("cancelled");
          }
          else
          {
            visualStateMachine.SetState("failed");
          }
        }
      );
    }, true, false);
  }

  private void OnContinueButtonClicked()
  {
    OnContinue?.Invoke();
  }

  #endregion
}
