/*
 * Screen that adjusts the size, spacing, offset, position and transparency of the on-screen game
 * buttons. Each slider's 0..1 value maps to an integer range stored in Persistence. Every change
 * refreshes PlaneInputScreen and plays a rate-limited tick sound. Reset buttons write the default
 * value and resync the sliders. OnShow subscribes everything, syncs the sliders from Persistence
 * and then records each setting's starting value. OnHide reports to analytics each setting that
 * changed during the showing, then unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlsSettingsScreen : AbstractScreen<ControlsSettingsScreen>
{
   [Header("Settings")]
   [SerializeField]
   private float minimalTimeBetweenTicks = 0.1f;

   [Header("Resources")]
   [SerializeField]
   [AssetDropdown("Audio/SFX/UI/Dial", typeof(AudioSource), true)]
   private AudioSource sliderTickSound;

   [Header("Sliders")]
   [SerializeField]
   private Slider sizeSlider;
   [SerializeField]
   private Slider spacingSlider;
   [SerializeField]
   private Slider offsetSlider;
   [SerializeField]
   private Slider positionSlider;
   [SerializeField]
   private Slider transparencySlider;

   [Header("Reset Buttons")]
   [SerializeField]
   private AnimatedButton sizeResetButton;
   [SerializeField]
   private AnimatedButton spacingResetButton;
   [SerializeField]
   private AnimatedButton offsetResetButton;
   [SerializeField]
   private AnimatedButton positionResetButton;
   [SerializeField]
   private AnimatedButton transparencyResetButton;

   [Header("Other")]
   [SerializeField]
   private AnimatedButton doneButton;

   public event Action OnDone;

   private List<SliderTracker> sliderTrackers;
   /// <summary>
   /// Time.time of the last tick sound. Starting at 0, it blocks ticks only in the first 0.1
   /// seconds of play.
   /// </summary>
   private float timeLastTick;

   protected override void OnInitialize()
   {
      // Empty
   }

   protected override void OnShow()
   {
      gameObject.SetActive(true);

      sizeSlider.onValueChanged.AddListener(OnSizeSliderValueChanged);
      spacingSlider.onValueChanged.AddListener(OnSpacingSliderValueChanged);
      offsetSlider.onValueChanged.AddListener(OnOffsetSliderValueChanged);
      positionSlider.onValueChanged.AddListener(OnPositionSliderValueChanged);
      transparencySlider.onValueChanged.AddListener(OnTransparencySliderValueChanged);

      sizeResetButton.OnClick += OnSizeResetButtonClicked;
      spacingResetButton.OnClick += OnSpacingResetButtonClicked;
      offsetResetButton.OnClick += OnOffsetResetButtonClicked;
      positionResetButton.OnClick += OnPositionResetButtonClicked;
      transparencyResetButton.OnClick += OnTransparencyResetButtonClicked;

      doneButton.OnClick += OnDoneButtonClicked;

      // The listeners are already attached, so setting a slider here fires its handler whenever
      // the value changes. That handler writes the round-tripped value back to Persistence. For
      // example, a stored size of 225 gives 0.375, which maps back to 225.
      UpdateSliders();

      // The trackers are built after UpdateSliders, so their starting values include any
      // write-back from the sync above.
      sliderTrackers = new List<SliderTracker>();
      // Each tracker's default matches the value its reset button writes: 225, 30, 33, 30 and 100.
      // A reset therefore reports as DEFAULT.
      sliderTrackers.Add(new SliderTracker(Analytics.SettingName.CONTROL_SLIDER_SIZE, 225, () => Persistence.GameButtonSize));
      sliderTrackers.Add(new SliderTracker(Analytics.SettingName.CONTROL_SLIDER_SPACING, 30, () => Persistence.GameButtonSpacing));
      sliderTrackers.Add(new SliderTracker(Analytics.SettingName.CONTROL_SLIDER_OFFSET, 33, () => Persistence.GameButtonOffset));
      sliderTrackers.Add(new SliderTracker(Analytics.SettingName.CONTROL_SLIDER_POSITION, 30, () => Persistence.GameButtonPosition));
      sliderTrackers.Add(new SliderTracker(Analytics.SettingName.CONTROL_SLIDER_OPACITY, 100, () => Persistence.GameButtonTransparency));
   }

   protected override void OnHide()
   {
      // Analytics are sent before unsubscribing. Only settings whose value differs from the OnShow
      // value are reported.
      sliderTrackers.ForEach(sliderTracker => sliderTracker.TrackAnalytic());

      gameObject.SetActive(false);

      sizeSlider.onValueChanged.RemoveListener(OnSizeSliderValueChanged);
      spacingSlider.onValueChanged.RemoveListener(OnSpacingSliderValueChanged);
      offsetSlider.onValueChanged.RemoveListener(OnOffsetSliderValueChanged);
      positionSlider.onValueChanged.RemoveListener(OnPositionSliderValueChanged);
      transparencySlider.onValueChanged.RemoveListener(OnTransparencySliderValueChanged);

      sizeResetButton.OnClick -= OnSizeResetButtonClicked;
      spacingResetButton.OnClick -= OnSpacingResetButtonClicked;
      offsetResetButton.OnClick -= OnOffsetResetButtonClicked;
      positionResetButton.OnClick -= OnPositionResetButtonClicked;
      transparencyResetButton.OnClick -= OnTransparencyResetButtonClicked;

      doneButton.OnClick -= OnDoneButtonClicked;
   }

   private void OnSizeSliderValueChanged(float value)
   {
      // The slider maps linearly onto 150..350 and is rounded. For example, 0.5 gives 250.
      Persistence.GameButtonSize = IntLerp(150, 350, value);
      SliderValueChangeSound();
      UpdateControlButtons();
   }

   private void OnSpacingSliderValueChanged(float value)
   {
      Persistence.GameButtonSpacing = IntLerp(10, 180, value);
      SliderValueChangeSound();
      UpdateControlButtons();
   }

   private void OnOffsetSliderValueChanged(float value)
   {
      Persistence.GameButtonOffset = IntLerp(5, 150, value);
      SliderValueChangeSound();
      UpdateControlButtons();
   }

   private void OnPositionSliderValueChanged(float value)
   {
      Persistence.GameButtonPosition = IntLerp(0, 400, value);
      SliderValueChangeSound();
      UpdateControlButtons();
   }

   private void OnTransparencySliderValueChanged(float value)
   {
      Persistence.GameButtonTransparency = IntLerp(1, 100, value);
      SliderValueChangeSound();
      UpdateControlButtons();
   }

   private void SliderValueChangeSound()
   {
      // Ticks are throttled. With the default 0.1 s gap, changes at 1.00, 1.05 and 1.12 seconds
      // play sounds at 1.00 and 1.12 only.
      if (Time.time < timeLastTick + minimalTimeBetweenTicks)
         return;

      Audio.PlaySound(sliderTickSound);

      timeLastTick = Time.time;
   }

   private void OnSizeResetButtonClicked()
   {
      Persistence.GameButtonSize = 225;

      // Setting the slider fires its change handler as well, which rewrites the same value, may
      // tick and refreshes the buttons once more.
      UpdateSliders();
      UpdateControlButtons();
   }

   private void OnSpacingResetButtonClicked()
   {
      Persistence.GameButtonSpacing = 30;

      UpdateSliders();
      UpdateControlButtons();
   }

   private void OnOffsetResetButtonClicked()
   {
      Persistence.GameButtonOffset = 33;

      UpdateSliders();
      UpdateControlButtons();
   }

   private void OnPositionResetButtonClicked()
   {
      Persistence.GameButtonPosition = 30;

      UpdateSliders();
      UpdateControlButtons();
   }

   private void OnTransparencyResetButtonClicked()
   {
      Persistence.GameButtonTransparency = 100;

      UpdateSliders();
      UpdateControlButtons();
   }

   private void OnDoneButtonClicked()
   {
      if (OnDone != null)
         OnDone();
   }

   private void UpdateSliders()
   {
      // InverseLerp clamps to 0..1, so a stored value outside a range puts that slider at its
      // nearest end. The ranges must match the IntLerp bounds in the change handlers.
      sizeSlider.value = Mathf.InverseLerp(150f, 350f, Persistence.GameButtonSize);
      spacingSlider.value = Mathf.InverseLerp(10f, 180f, Persistence.GameButtonSpacing);
      offsetSlider.value = Mathf.InverseLerp(5f, 150f, Persistence.GameButtonOffset);
      positionSlider.value = Mathf.InverseLerp(0f, 400f, Persistence.GameButtonPosition);
      transparencySlider.value = Mathf.InverseLerp(1f, 100f, Persistence.GameButtonTransparency);
   }

   private void UpdateControlButtons()
   {
      PlaneInputScreen.Instance.UpdatePositionsAndSizes();
   }

   private int IntLerp(int min, int max, float progress)
   {
      // Mathf.Lerp clamps progress to 0..1, and RoundToInt turns the result into a whole number.
      // For example, Lerp(10, 180, 0.5) is 95.
      return Mathf.RoundToInt(Mathf.Lerp(min, max, progress));
   }

   /// <summary>
   /// Reports one setting's change per showing. The start value is read when the tracker is built,
   /// and the current value is compared on hide.
   /// </summary>
   private class SliderTracker
   {
      private Func<float> getValue;
      private Analytics.SettingName settingName;
      private float defaultValue;
      private float startValue;

      public SliderTracker(Analytics.SettingName settingName, float defaultValue, Func<float> getValue)
      {
         this.settingName = settingName;
         this.defaultValue = defaultValue;
         this.getValue = getValue;
         startValue = getValue();
      }

      public void TrackAnalytic()
      {
         float currentValue = getValue();

         // Exact comparison. A value changed and then moved back within one showing is not
         // reported.
         bool changed = currentValue != startValue;

         if (!changed)
            return;

         // A final value equal to the default is sent as DEFAULT rather than as a number.
         bool is_default = currentValue == defaultValue;

         if (is_default)
            Analytics.Service.DispatchUISettingChanged(settingName, Analytics.SettingValue.DEFAULT);
         else
            Analytics.Service.DispatchUISettingChanged(settingName, currentValue);
      }

      public string GetName()
      {
         return settingName.ToString();
      }
   }
}
