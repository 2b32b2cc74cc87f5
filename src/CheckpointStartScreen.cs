/*
 * Popup that offers to start a run from the saved survival checkpoint, either for free or after a
 * rewarded ad. OnShow shows the checkpoint theme's title, subscribes the two buttons and picks the
 * idle visual state and icon from Monetization's free check. On accept, a free start raises
 * OnAccept at once. Otherwise the popup shows a loading state, waits half a second, plays a
 * rewarded ad, and raises OnAccept on success or shows a cancelled or failed state. OnHide clears
 * both events, so callers must subscribe again for each showing.
 */
using System;
using TMPro;
using UnityEngine;

public class CheckpointStartScreen : AbstractPopup<CheckpointStartScreen>
{
   public event Action OnAccept;
   public event Action OnDecline;

   [Header("Resources")]
   [SerializeField]
   [AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
   private AudioSource adStartSound;
   [SerializeField]
   [AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
   private AudioSource freeStartSound;

   [Header("References")]
   [SerializeField]
   private TextMeshProUGUI checkpointText;
   [SerializeField]
   private AnimatedButton acceptButton;
   [SerializeField]
   private AnimatedButton declineButton;
   [SerializeField]
   private GameObject freeStartIcon;
   [SerializeField]
   private GameObject adStartIcon;
   [Space]
   [SerializeField]
   private VisualStateMachine visualStateMachine;

   protected override void OnInitialize()
   {
      // Empty
   }

   protected override void OnShow()
   {
      base.OnShow();

      gameObject.SetActive(true);

      SurvivalStage stage = Persistence.GetSurvivalCheckpoint();
      TextMeshProHelper.SetLocalizedText(checkpointText, stage.Theme.Title.Translation);

      acceptButton.OnClick += OnAcceptButtonClicked;
      declineButton.OnClick += OnDeclineButtonClicked;

      RunStartScreen.Instance.SuppressIconAnimation(GetType().Name);

      bool isFree = Monetization.Instance.IsCheckpointStartFree();

      // The state name is built from the free check: "IdleFree" or "IdleAd". Both must exist as
      // states in visualStateMachine.
      string state = "Idle" + (isFree ? "Free" : "Ad");
      visualStateMachine.SetState(state, true);

      freeStartIcon.SetActive(isFree);
      adStartIcon.SetActive(!isFree);
   }

   protected override void OnHide()
   {
      base.OnHide();
      DeactivateAfterAnimatedHide();

      acceptButton.OnClick -= OnAcceptButtonClicked;
      declineButton.OnClick -= OnDeclineButtonClicked;

      OnAccept = null;
      OnDecline = null;

      RunStartScreen.Instance.UnsuppressIconAnimation(GetType().Name);
   }

   private void OnAcceptButtonClicked()
   {
      // The free check runs again at click time instead of reusing the value from OnShow.
      if (Monetization.Instance.IsCheckpointStartFree())
      {
         if (OnAccept != null)
            OnAccept();

         Audio.PlaySound(freeStartSound);
      }
      else
      {
         Audio.PlaySound(adStartSound);

         // The popup stays open during the ad. Only OnAccept subscribers can close it.
         visualStateMachine.SetState("Loading", false);

         CoroutineHelper.Delay(0.5f, () => {
            Advertisement.PlayAd(AdType.Rewarded, AdPlacement.CHECKPOINT_START, () => {
                  if (OnAccept != null)
                     OnAccept();
               }, failReason => {
                  // Cancelled has its own state. Every other fail reason shows "Failed".
                  if (failReason == Advertisement.FailReason.Cancelled)
                     visualStateMachine.SetState("Cancelled", false);
                  else
                     visualStateMachine.SetState("Failed", false);
               });
         });
      }
   }

   private void OnDeclineButtonClicked()
   {
      if (OnDecline != null)
         OnDecline();
   }
}
