/*
 * Drives one entry in a level-selection list. It owns a child LevelVisualWidget and switches
 * paired groups of locked and unlocked GameObjects according to four things: whether the pack is
 * unlocked, whether its airstrip is built, whether the level is unlocked, and whether the level
 * has been visited. Initialize must run first, because every other method reads LevelPrefab.
 * UpdateVisuals removes the button handler and adds it back only when the level can be entered.
 * AnimateUnlock holds the widget in AnimatedWidget's animating set until the lock animation's
 * callback finishes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LevelWidget : MonoBehaviour, IAnimatingWidget
{
    [Header("Resources")]
    [SerializeField]
    LevelVisualWidget levelVisualWidgetPrefab;
    [SerializeField]
    AudioSource enterSound;
    [SerializeField]
    AudioSource lockedSound;

    [Header("References")]
    [SerializeField]
    Transform levelVisualContainer;
    [SerializeField]
    AnimatedButton  button;
    [Space]
    [SerializeField]
    List<GameObject> levelPackLockedVisuals;
    [SerializeField]
    List<GameObject> levelPackUnlockedVisuals;
    [Space]
    [SerializeField]
    List<GameObject> lockedVisuals;
    [SerializeField]
    List<GameObject> unlockedVisuals;
    [Space]
    [SerializeField]
    List<GameObject> medalsLockedVisuals;
    [SerializeField]
    List<GameObject> medalsUnlockedVisuals;
    [Space]
    [SerializeField]
    AnimatedWidget levelVisualPanner;
    [SerializeField]
    AnimatedWidget levelVisualScaler;
    [SerializeField]
    AnimatedWidget lockAnimatedWidget;
    [SerializeField]
    AnimatedWidget levelHolderScaler;
    [Space]
    [SerializeField]
    LockWidget lockWidget;
    [SerializeField]
    GameObject lockContent;
    [SerializeField]
    TextMeshProUGUI starsRequiredText;
    [SerializeField]
    TextMeshProUGUI levelNumberText;

    LevelVisualWidget levelVisualWidget;

    static Action<GameObject> awm;

    /// <summary>
    /// Raised only from OnButtonClicked, and only when the level is unlocked in its pack.
    /// </summary>
    public Action<LevelWidget> OnSelect;

    public Level LevelPrefab { get; private set; }

    public void Initialize(Level levelPrefab)
    {
        gameObject.SetActive(true);

        LevelPrefab = levelPrefab;
        UpdateVisuals();

        // A visual that was detached (field set to null) or moved under another parent is not
        // reused; a fresh one is instantiated under the container instead.
        if (levelVisualWidget == null || levelVisualWidget.transform.parent != levelVisualContainer)
        {
			levelVisualWidget = Instantiate(levelVisualWidgetPrefab, levelVisualContainer);
			levelVisualWidget.transform.Reset();			
        }

        levelVisualWidget.Initialize(levelPrefab);
		levelVisualWidget.ShowLevelNumber(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void RemoveLevelVisual()
    {
        if (levelVisualWidget == null)
        {
            return;
        }

        // Tweens are killed first so none keep running on a destroyed transform.
        levelVisualWidget.transform.DOKill();
        Destroy(levelVisualWidget.gameObject);
    }

    public void AttachLevelVisual(LevelVisualWidget newLevelVisualWiget)
    {
        // Destroys any current visual so the widget never holds two.
        RemoveLevelVisual();

        levelVisualWidget = newLevelVisualWiget;
        // SetParent without a second argument keeps the visual's world position.
        levelVisualWidget.transform.SetParent(levelVisualContainer);
    }

    public LevelVisualWidget DetachLevelVisual()
    {
        if (levelVisualWidget == null)
        {
            return null;
        }

        // The visual is neither destroyed nor reparented here. Clearing the field hands ownership
        // to the caller, so a later RemoveLevelVisual will not destroy it.
        levelVisualWidget.transform.DOKill();
        
		LevelVisualWidget levelVisualWidgetToReturn = levelVisualWidget;
        levelVisualWidget = null;
        return levelVisualWidgetToReturn;
    }

    public void PopInHolder()
    {
        // Forces the locked look. The holder is then hidden and shown again with no delay, so it
        // pops in.
        UpdateVisuals(true);
        levelHolderScaler.ShowDelay = 0;
        levelHolderScaler.Hide(true);
        levelHolderScaler.Show(false);
    }

    public void UpdateVisualsAfterPackBought()
    {
        int levelIndex = LevelPrefab.GetIndexInPack();

        // The first level plays the lock animation. The others pop in staggered: index 3 gives a
        // ShowDelay of 0.3 + 3 * 0.1 = 0.6.
        if (levelIndex == 0)
        {
            AnimateUnlock();
        }
        else
        {
            UpdateVisuals();
            levelHolderScaler.ShowDelay = 0.3f + levelIndex * 0.1f;
            levelHolderScaler.Hide(true);
	        levelHolderScaler.Show(false);
        }
    }

    public void AnimateUnlockLevelIfNeeded()
    {
        // Levels without a pack skip these three checks.
        if (LevelPrefab.Pack != null)
        {
            if (!RewardHelper.IsUnlocked(LevelPrefab.Pack))
            {
                return;
            }

            if (!LevelPrefab.Pack.IsAirstripConstructed())
            {
                return;
            }

            if (!LevelPrefab.Pack.IsLevelUnlocked(LevelPrefab))
            {
                return;
            }
        }

        bool isFirstLevelInPack = LevelPrefab.GetIndexInPack() == 0;

        // VisitLevel makes the animation play only once per level. Since UpdateVisuals treats
        // unvisited non-first levels as locked, this visit is what lets them show as unlocked
        // later.
        if (!isFirstLevelInPack && !Persistence.IsLevelVisited(LevelPrefab))
        {
            AnimateUnlock();
            Persistence.VisitLevel(LevelPrefab);
        }
    }

    public float AnimateUnlockMedal()
    {
        // Needs an attached visual, and passes its return value straight through.
        return levelVisualWidget.AnimateUnlockMedal();
    }

    void AnimateUnlock()
    {
		Analytics.Service.DispatchLevelUnlocked(LevelPrefab);
		
        // The button is subscribed only inside the completion callback, so it cannot be clicked
        // while the unlock animation plays.
        AnimatedWidget.AddAnimating(this);

        lockWidget.Unlock(() =>
		{
            unlockedVisuals.ForEach(x => x.SetActive(true));

            levelVisualPanner.Hide(true);
            levelVisualPanner.Show(false);

            levelVisualScaler.Hide(true);
            levelVisualScaler.Show(false);

            button.OnClick += OnButtonClicked;

            AnimatedWidget.RemoveAnimating(this);
        });
    }

    void UpdateVisuals(bool forceLockOnLevel = false)
    {
        lockWidget.gameObject.SetActive(true);

        // Removing the handler first keeps repeated calls from stacking subscriptions.
        button.OnClick -= OnButtonClicked;

        bool isLevelPackUnlocked = LevelPrefab.Pack == null ? true : RewardHelper.IsUnlocked(LevelPrefab.Pack);
        bool isLevelPackConstructed = LevelPrefab.Pack == null ? true : LevelPrefab.Pack.IsAirstripConstructed();
        bool isLevelUnlocked = LevelPrefab.Pack == null ? true : LevelPrefab.Pack.IsLevelUnlocked(LevelPrefab);

        if (forceLockOnLevel)
        {
            isLevelUnlocked = false;
        }

        bool isFirstLevelInPack = LevelPrefab.GetIndexInPack() == 0;

        // Non-first levels stay locked until they are visited, even when the pack reports them
        // unlocked.
        if (!isFirstLevelInPack && !Persistence.IsLevelVisited(LevelPrefab))
        {
            isLevelUnlocked = false;
        }
        
        levelHolderScaler.Show(true);
        levelVisualScaler.Show(true);
        levelVisualPanner.Show(true);
        lockAnimatedWidget.Show(true);

        // When the pack is unlocked but its airstrip is not built, only level 0 shows the pack as
        // unlocked, with the level itself locked. Every other level looks as if the pack were
        // locked.
        if (isLevelPackUnlocked && !isLevelPackConstructed)
        {
            bool isFirstLevel = LevelPrefab.GetIndexInPack() == 0;

            if (!isFirstLevel)
            {
                isLevelPackUnlocked = false;
            }
            else
            {
                isLevelPackUnlocked = true;
                isLevelUnlocked = false;
                lockWidget.gameObject.SetActive(true);
            }
        }

        levelPackLockedVisuals.ForEach(x => x.SetActive(!isLevelPackUnlocked));
        levelPackUnlockedVisuals.ForEach(x => x.SetActive(isLevelPackUnlocked));
        lockedVisuals.ForEach(x => x.SetActive(!isLevelUnlocked));
        unlockedVisuals.ForEach(x => x.SetActive(isLevelUnlocked));

        bool isTimeTrialsUnlocked = LevelPrefab.IsTimeTrialsUnlocked(false);
        medalsLockedVisuals.ForEach(x => x.SetActive(!isTimeTrialsUnlocked));
        medalsUnlockedVisuals.ForEach(x => x.SetActive(isTimeTrialsUnlocked));

	    // The star requirement is shown only for locked levels that belong to a pack.
	    if (!isLevelUnlocked && LevelPrefab.Pack != null)
	    {
		    starsRequiredText.SetLocalizedText(LevelPrefab.Pack.LevelStarsRequired(LevelPrefab).ToString());
	    }

        if (isFirstLevelInPack)
        {
            lockContent.SetActive(false);
        }
        else
        {
            lockContent.SetActive(true);
        }

        // Shown as 1-based, so index 0 displays "1".
        levelNumberText.SetLocalizedText((LevelPrefab.GetIndexInPack() + 1).ToString());

        // With forceLockOnLevel set, isLevelUnlocked is false, so the button is never wired here.
        if (isLevelPackUnlocked && isLevelPackConstructed && isLevelUnlocked)
        {
            button.OnClick += OnButtonClicked;
        }
    }

    void OnButtonClicked()
    {
        // Unlock state is checked again at click time. A level that fails the check gets the
        // locked sound and raises no OnSelect.
        if (LevelPrefab.IsUnlockedInPack())
        {
            enterSound.PlaySound();

            if (OnSelect != null)
            {
                OnSelect(this);
            }
        }
        else
        {
            lockedSound.PlaySound();
        }
    }
}
