/*
 * Drives the animated logo character. Showing it hooks animator state callbacks and the screen's
 * nose and helmet buttons; hiding it unhooks the buttons and deactivates the object. Each frame,
 * idle variation layers count down and fire random animator triggers, and the buttons' pressed
 * states are passed to the animator. Nose taps or a long nose hold make the character angry and a
 * long helmet hold makes it happy, while animator state entries play matching sounds through one
 * tracked source.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;

public class Logo : SingletonMonoBehaviour<Logo>
{
    private const string PETTING_LOOP_ID = "logoPetting";
    [Header("Resources")]
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource noseInteractionStartSound;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource shakeHeadSound;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource pettingStartSound;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource pettingLoopSound;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource pettingBlinkEyes;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource sniffingSound;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Logo", typeof(AudioSource), true)] private AudioSource pantingSound;
    
    [Header("References")]
    [SerializeField] private Transform logoContainer;
    [SerializeField] private Transform centerLocator;
    [SerializeField] private Transform highLocator;
    [Space]
    [SerializeField] private Camera logoCamera;
    [SerializeField] private SkeletonAnimator scruffyAnimator;
    [SerializeField] private Transform noseInteractionLocator;
    [SerializeField] private Transform helmetInteractionLocator;
    
    [Header("Settings")]
    [SerializeField] private List<IdleVariationLayer> idleVariationLayers;
    [SerializeField] private float happyHoldDuration;
    [SerializeField] private float angryHoldDuration;
    [SerializeField] private int angryNoseTaps;

    public Vector2 NoseInteractionScreenPoint
    {
        get { return logoCamera.WorldToScreenPoint(noseInteractionLocator.position); }
    }

    public Vector2 HelmetInteractionScreenPoint
    {
        get { return logoCamera.WorldToScreenPoint(helmetInteractionLocator.position); }
    }

    /// <summary>
    /// The isShowing guard keeps repeated calls from adding the button handlers twice; idle timers
    /// restart so no variation fires as soon as the logo appears.
    /// </summary>
    public void Show()
    {
        if (isShowing)
        {
            return;
        }

        isShowing = true;
        gameObject.SetActive(true);
        idleVariationLayers.ForEach(x => x.Reset());
        LogoAnimationState[] behaviors = scruffyAnimator.Translator.Animator.GetBehaviours<LogoAnimationState>();
        foreach (LogoAnimationState behavior in behaviors)
        {
            behavior.OnStateEnteredAction += OnStateEntered;
            behavior.OnStateExitedAction += OnStateExited;
        }

        AbstractScreen<LogoScreen>.Instance.Show();
        AbstractScreen<LogoScreen>.Instance.NoseButton.OnDown += OnNoseButtonDown;
        AbstractScreen<LogoScreen>.Instance.NoseButton.OnUp += OnNoseButtonUp;
        AbstractScreen<LogoScreen>.Instance.HelmetButton.OnDown += OnHelmetButtonDown;
        AbstractScreen<LogoScreen>.Instance.HelmetButton.OnUp += OnHelmetButtonUp;
    }

    public void Hide()
    {
        if (!isShowing)
        {
            return;
        }

        isShowing = false;
        gameObject.SetActive(false);
        AbstractScreen<LogoScreen>.Instance.Hide(false);
        AbstractScreen<LogoScreen>.Instance.NoseButton.OnDown -= OnNoseButtonDown;
        AbstractScreen<LogoScreen>.Instance.NoseButton.OnUp -= OnNoseButtonUp;
        AbstractScreen<LogoScreen>.Instance.HelmetButton.OnDown -= OnHelmetButtonDown;
        AbstractScreen<LogoScreen>.Instance.HelmetButton.OnUp -= OnHelmetButtonUp;
    }

    /// <summary>
    /// Any location other than Center uses highLocator. Running tweens are killed before
    /// reparenting; an inactive logo is reset in place, otherwise it tweens to the new parent's
    /// origin at scale 1 over 0.2 seconds.
    /// </summary>
    public void Move(Location location)
    {
        Transform parent = highLocator;
        switch (location)
        {
            case Location.Center: parent = centerLocator;
                break;
            case Location.High: parent = highLocator;
                break;
        }

        logoContainer.DOKill();
        logoContainer.SetParent(parent);
        if (!gameObject.activeInHierarchy)
        {
            GameObjectHelper.Reset(logoContainer);
            return;
        }

        logoContainer.DOLocalMove(Vector3.zero, 0.2f).SetEase(Ease.InOutSine);
        logoContainer.DOScale(1f, 0.2f).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// Overrides only the countdown of the named layer, and the variation already chosen by its
    /// last Reset stays; an unknown name logs an error and changes nothing.
    /// </summary>
    public void PlanAnimationVariation(string layerName, float delay)
    {
        IdleVariationLayer layer = idleVariationLayers.Find(x => x.Name == layerName);
        if (layer == null)
        {
            Debug.LogError("Can't find animation layer '" + layerName + "'.", this);
            return;
        }

        layer.TimeTillNext = delay;
    }
    
    protected override void Awake()
    {
        base.Awake();
        // Layers are seeded before the object is hidden, so Update has valid timers and variations
        // once the logo is shown.
        idleVariationLayers.ForEach(x => x.Reset());
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Scaled deltaTime drives the countdown, so variations pause with the time scale; when one
        // expires, its preselected trigger fires and Reset picks a new interval and variation.
        for (int i = 0; i < idleVariationLayers.Count; i++)
        {
            IdleVariationLayer layer = idleVariationLayers[i];
            layer.TimeTillNext -= Time.deltaTime;
            if (layer.TimeTillNext <= 0f)
            {
                scruffyAnimator.Translator.Animator.SetTrigger(layer.NextVariation.TriggerName);
                layer.Reset();
            }
        }

        scruffyAnimator.Translator.Animator.SetBool("IsNosePressed", AbstractScreen<LogoScreen>.Instance.NoseButton.IsDown);
        scruffyAnimator.Translator.Animator.SetBool("IsHelmetPressed", AbstractScreen<LogoScreen>.Instance.HelmetButton.IsDown);
    }

    /// <summary>
    /// A press clears both moods and restarts idle timers so no variation interrupts it; press time
    /// uses realtimeSinceStartup, so hold lengths ignore the time scale.
    /// </summary>
    private void OnNoseButtonDown()
    {
        scruffyAnimator.Translator.Animator.SetTrigger("NosePress");
        SetHappy(false);
        SetAngry(false);
        idleVariationLayers.ForEach(x => x.Reset());
        noseButtonDownTime = Time.realtimeSinceStartup;
        noseTapsSinceLastAngry++;
    }

    /// <summary>
    /// The character turns angry when the taps since the last reset reach angryNoseTaps or the hold
    /// lasted angryHoldDuration; with angryNoseTaps at 3 the third short tap turns it angry, and
    /// later taps stay angry because only a long hold or becoming happy clears the count.
    /// </summary>
    private void OnNoseButtonUp()
    {
        bool angryTapsReached = noseTapsSinceLastAngry >= angryNoseTaps;
        float noseDownDuration = Time.realtimeSinceStartup - noseButtonDownTime;
        bool angryDurationReached = noseDownDuration >= angryHoldDuration;
        if (angryDurationReached)
        {
            noseTapsSinceLastAngry = 0;
        }

        SetAngry(angryTapsReached || angryDurationReached);
    }
    
    private void OnHelmetButtonDown()
    {
        scruffyAnimator.Translator.Animator.SetTrigger("HelmetPress");
        SetHappy(false);
        SetAngry(false);
        idleVariationLayers.ForEach(x => x.Reset());
        helmetButtonDownTime = Time.realtimeSinceStartup;
    }
    
    /// <summary>
    /// Happy only when the helmet was held at least happyHoldDuration; a shorter press leaves both
    /// moods as the press cleared them.
    /// </summary>
    private void OnHelmetButtonUp()
    {
        float buttonDownDuration = Time.realtimeSinceStartup - helmetButtonDownTime;
        SetHappy(buttonDownDuration >= happyHoldDuration);
    }

    /// <summary>
    /// Becoming happy also restarts the nose tap count toward anger.
    /// </summary>
    private void SetHappy(bool isHappy)
    {
        scruffyAnimator.Translator.Animator.SetBool("IsHappy", isHappy);
        if (isHappy)
        {
            noseTapsSinceLastAngry = 0;
        }
    }

    private void SetAngry(bool isAngry)
    {
        scruffyAnimator.Translator.Animator.SetBool("IsAngry", isAngry);
    }

    /// <summary>
    /// Stops the previous tracked sound if it is still playing, so the tracked source is one at a
    /// time; PetPanting starts an ID-keyed loop that OnStateExited stops by the same ID.
    /// </summary>
    private void OnStateEntered(LogoAnimationState.LogoBehaviour interaction)
    {
        if (currentSource != null && currentSource.isPlaying)
        {
            currentSource.Stop();
        }

        switch (interaction)
        {
            case LogoAnimationState.LogoBehaviour.NoseTouch: currentSource = Audio.PlaySound(noseInteractionStartSound); break;
            case LogoAnimationState.LogoBehaviour.ShakeHead: currentSource = Audio.PlaySound(shakeHeadSound); break;
            case LogoAnimationState.LogoBehaviour.PetStart: currentSource = Audio.PlaySound(pettingStartSound); break;
            case LogoAnimationState.LogoBehaviour.PetBlinkEyes: currentSource = Audio.PlaySound(pettingBlinkEyes); break;
            case LogoAnimationState.LogoBehaviour.PetPanting: currentSource = Audio.PlayLoop(pettingLoopSound, PETTING_LOOP_ID).Source; break;
            case LogoAnimationState.LogoBehaviour.Sniffing: currentSource = Audio.PlaySound(sniffingSound); break;
            case LogoAnimationState.LogoBehaviour.Panting: currentSource = Audio.PlaySound(pantingSound); break;
        }
    }
    
    private void OnStateExited(LogoAnimationState.LogoBehaviour interaction)
    {
        switch (interaction)
        {
            case LogoAnimationState.LogoBehaviour.PetPanting: Audio.StopLoop(PETTING_LOOP_ID, false); break;
        }
    }
    
    [Serializable]
    private class IdleVariationLayer
    {
        [SerializeField] private string name;
        [SerializeField] private float intervalMin;
        [SerializeField] private float intervalMax;
        [SerializeField] private List<IdleVariation> variations;

        public float TimeTillNext { get; set; }
        public IdleVariation NextVariation { get; private set; }
        public string Name { get { return name; } }

        /// <summary>
        /// Picks a random interval in intervalMin..intervalMax and a weighted random variation:
        /// with chances 1 and 3, a draw of 2.5 out of 4 exceeds the first, leaves 1.5 and selects
        /// the second. The first variation is the fallback when rounding leaves the draw above
        /// every chance, and the list must not be empty.
        /// </summary>
        public void Reset()
        {
            TimeTillNext = UnityEngine.Random.Range(intervalMin, intervalMax);
            float totalChance = 0f;
            variations.ForEach(x => totalChance += x.ChanceFactor);
            float randomInRange = UnityEngine.Random.value * totalChance;
            foreach (IdleVariation variation in variations)
            {
                if (randomInRange <= variation.ChanceFactor)
                {
                    NextVariation = variation;
                    return;
                }

                randomInRange -= variation.ChanceFactor;
            }

            NextVariation = variations[0];
        }
    }

    [Serializable]
    private class IdleVariation
    {
        [SerializeField] public string TriggerName;
        [SerializeField] public float ChanceFactor;
    }

    private float timeTillNextBlink;
    
    private float helmetButtonDownTime;
    private float noseButtonDownTime;
    /// <summary>
    /// Counts nose presses; cleared by an angry long hold or by becoming happy.
    /// </summary>
    private int noseTapsSinceLastAngry;

    private bool isShowing;

    private AudioSource currentSource;

    public enum Location
    {
        Center,
        High
    }
}
