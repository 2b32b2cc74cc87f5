/*
 * A single shared alert popup that the static Show configures entirely. Show sets the texts, turns
 * on only the icon whose key matches, picks a one-button or two-button layout, stores the
 * callbacks and fills an optional progress bar before showing the instance. OnShow subscribes the
 * buttons. OnHide unsubscribes them, starts the animated deactivation and runs the back callback.
 * A button click clears the back callback before hiding, so that callback runs only when the popup
 * is closed some other way.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertScreen : AbstractPopup<AlertScreen>
{
   [Header("References")]
   [SerializeField]
   private TextMeshProUGUI titleText;
   [SerializeField]
   private TextMeshProUGUI infoText;
   [SerializeField]
   private List<AlertIcon> icons;

   [Space]
   [SerializeField]
   private GameObject singleButtonContainer;
   [SerializeField]
   private List<TextMeshProUGUI> mainButtonTexts;
   [SerializeField]
   private List<AnimatedButton> mainButtons;

   [Space]
   [SerializeField]
   private GameObject twoButtonsContainer;
   [SerializeField]
   private TextMeshProUGUI otherButtonText;
   [SerializeField]
   private AnimatedButton otherButton;

   [Space]
   [SerializeField]
   private GameObject progressContainer;
   [SerializeField]
   private Transform progressBar;
   [SerializeField]
   private TextMeshProUGUI progressText;

   private Action onMainButtonClickedCallback;
   private Action onOtherButtonClickedCallback;
   private Action onBackCallback;
   private readonly Dictionary<Image, Sprite> originalSprites = new Dictionary<Image, Sprite>();

   public static void Show(Analytics.ScreenCategory screenCategory, Analytics.ScreenName screenName,
      string title, string info, string iconKey, Action overrideDispatchAction = null, Sprite overrideSprite = null,
      string mainButton = null, Action onMainButtonClicked = null, Action onBack = null,
      string otherButton = null, Action onOtherButtonClicked = null, int progress = 0, int progressTarget = 0)
   {
      TextMeshProHelper.SetLocalizedText(Instance.titleText, title);
      TextMeshProHelper.SetLocalizedText(Instance.infoText, info);
      Instance.icons.ForEach(x => x.GameObject.SetActive(x.Key == iconKey));

      // Find returns the first match, so with duplicate keys every match is activated but only the
      // first gets its sprite set.
      AlertIcon icon = Instance.icons.Find(x => x.Key == iconKey);
      if (icon != null)
      {
         Image image = icon.GameObject.GetComponent<Image>();
         if (image != null)
         {
            // The icon's own sprite is kept on first show, so a show without an override puts it
            // back.
            if (!Instance.originalSprites.ContainsKey(image))
               Instance.originalSprites[image] = image.sprite;
            image.sprite = overrideSprite != null ? overrideSprite : Instance.originalSprites[image];
         }
      }

      // The single-button container shows only when there is a main label and no other label. The
      // two-button container shows whenever there is an other label.
      Instance.singleButtonContainer.SetActive(mainButton != null && otherButton == null);
      if (mainButton != null)
      {
         // Every main-button text gets the same label, so the texts in both layouts agree. When
         // mainButton is null, the stored main callback is left as it was.
         Instance.mainButtonTexts.ForEach(x => TextMeshProHelper.SetLocalizedText(x, mainButton));
         Instance.onMainButtonClickedCallback = onMainButtonClicked;
      }

      Instance.twoButtonsContainer.SetActive(otherButton != null);
      if (otherButton != null)
      {
         TextMeshProHelper.SetLocalizedText(Instance.otherButtonText, otherButton);
         Instance.onOtherButtonClickedCallback = onOtherButtonClicked;
      }

      // Unlike the button callbacks, the back callback is always replaced, with null when none is
      // given.
      Instance.onBackCallback = onBack;

      // A progressTarget of zero or less hides the bar, which also prevents a division by zero
      // below.
      Instance.progressContainer.SetActive(progressTarget > 0);
      if (progressTarget > 0)
      {
         // The float casts avoid integer division. For example, progress 3 of 4 gives an x scale
         // of 0.75 and the text "3/4". Progress is not clamped, so 5 of 4 scales to 1.25.
         Instance.progressBar.transform.localScale = new Vector3((float) progress / (float) progressTarget, 1, 1);
         TextMeshProHelper.SetLocalizedText(Instance.progressText, progress + "/" + progressTarget);
      }

      // If the popup is already showing, the base Show returns early. The texts and callbacks set
      // above still change, but OnShow and the dispatch do not run again.
      Instance.Show(screenCategory, screenName, overrideDispatchAction);
   }

   protected override void OnInitialize()
   {
      // Empty
   }

   protected override void OnShow()
   {
      base.OnShow();

      gameObject.SetActive(true);

      mainButtons.ForEach(x => x.OnClick += OnMainButtonClicked);
      otherButton.OnClick += OnOtherButtonClicked;

      // The type name is the key. OnHide releases the same key with UnsuppressIconAnimation.
      RunStartScreen.Instance.SuppressIconAnimation(GetType().Name);
   }

   protected override void OnHide()
   {
      base.OnHide();
      // The object stays active until the widgets' hide animations finish.
      DeactivateAfterAnimatedHide();

      mainButtons.ForEach(x => x.OnClick -= OnMainButtonClicked);
      otherButton.OnClick -= OnOtherButtonClicked;
      RunStartScreen.Instance.UnsuppressIconAnimation(GetType().Name);

      // Reached on a back or external Hide. Button clicks null this field first.
      if (onBackCallback != null)
         onBackCallback();
   }

   private void OnMainButtonClicked()
   {
      onBackCallback = null;
      // Hide runs before the callback, so IsShowing is already false, and a callback that shows
      // another alert is not blocked by the Show guard.
      Hide();

      if (onMainButtonClickedCallback != null)
         onMainButtonClickedCallback();
   }

   private void OnOtherButtonClicked()
   {
      onBackCallback = null;
      Hide();

      if (onOtherButtonClickedCallback != null)
         onOtherButtonClickedCallback();
   }

   /// <summary>
   /// Serializable so the inspector can edit the key and icon pairs in the icons list.
   /// </summary>
   [Serializable]
   private class AlertIcon
   {
      [SerializeField]
      public string Key;
      [SerializeField]
      public GameObject GameObject;
   }
}
