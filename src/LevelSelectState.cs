/*
 * Drives the level list of one level pack. Activation marks the pack visited, constructs it for
 * free when its price is zero and switches the scenery to the theme of its first level. It then
 * tweens the pack widget into place on the level select screen, along with the visual of a level
 * being returned from, if there is one. Screen and widget events are hooked only once the pack
 * tween completes, and OnDeactivate unhooks them. The levelPackWidget field holds the widget this
 * state owns; handing the widget to another state clears the field, so OnDeactivate leaves that
 * widget alive.
 */
using DG.Tweening;
using UnityEngine;

public class LevelSelectState : AbstractStateWithData<LevelSelectState.StateData>
{
    #region Inner: StateData

    /// <summary>
    /// Carries the pack to show and, optionally, a widget already on screen from the previous
    /// state; no constructor sets both LevelPackWidget and LevelVisualWidget, so at least one of
    /// them is always null.
    /// </summary>
    public class StateData : AbstractStateData
    {
        public StateData(LevelPack levelPack)
        {
            LevelPack = levelPack;
        }

        /// <summary>
        /// A pack widget passed here is reused instead of spawning a pooled one, and it slides in
        /// from wherever it already is.
        /// </summary>
        public StateData(LevelPack levelPack, LevelPackWidget existingLevelPackWidget)
        {
            LevelPack = levelPack;
            LevelPackWidget = existingLevelPackWidget;
        }

        /// <summary>
        /// Used when coming back from a level: OnActivate finds the slot index by looking up the
        /// visual's LevelPrefab in the pack's Levels and flies the visual back into that slot.
        /// </summary>
        public StateData(LevelPack levelPack, LevelVisualWidget existingLevelVisualWidget)
        {
            LevelPack = levelPack;
            LevelVisualWidget = existingLevelVisualWidget;
        }

        public LevelPack LevelPack
        {
            get;
            private set;
        }

        public LevelPackWidget LevelPackWidget
        {
            get;
            private set;
        }

        public LevelVisualWidget LevelVisualWidget
        {
            get;
            private set;
        }
    }

    #endregion

    [SerializeField]
    private LevelPackWidget levelPackWidgetPrefab;
    /// <summary>
    /// Checked first in OnScreenRewardClicked; while it is locked, the reward alert explains the
    /// survival lock instead of pack progress.
    /// </summary>
    [SerializeField]
    private Reward survivalReward;

    /// <summary>
    /// Cleared to null whenever the widget is handed to LevelInfoState or LevelPackSelectState, so
    /// that OnDeactivate only destroys a widget this state still owns.
    /// </summary>
    private LevelPackWidget levelPackWidget;

    protected override void OnActivate()
    {
        // Only unlocked packs get the visited flag.
        if (RewardHelper.IsUnlocked(stateData.LevelPack))
        {
            stateData.LevelPack.RewardStatus.IsVisited = true;
        }

        // Construct free packs
        if (RewardHelper.IsUnlocked(stateData.LevelPack) && !stateData.LevelPack.IsAirstripConstructed() && stateData.LevelPack.Price == 0)
        {
            // A zero-price transaction still goes through the INTENT and PURCHASE steps, so the
            // pack is recorded as a received WORLD item before its airstrip is built; the
            // IsAirstripConstructed check keeps this from repeating on later activations.
            Transaction transaction = new Transaction(TransactionName.CONSTRUCT_PACK, 0, 0);
            transaction.AddReceivedItem(ItemType.WORLD, stateData.LevelPack.Title.Keyword, 1);

            transaction.Process(TransactionType.INTENT);
            transaction.Process(TransactionType.PURCHASE);

            stateData.LevelPack.ConstructAirstrip();
        }

        bool themeChanged = UpdateScenery();

        // When UpdateScenery switched the theme, the level is destructed once more here, after
        // SetTheme has run.
        if (themeChanged)
        {
            AbstractLevel.DestructLevel(true, true, true);
        }

        Audio.PlayMusic("menu_music");

        AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

        LevelVisualWidget levelVisualWidget = stateData.LevelVisualWidget;

        // Without a widget from the previous state, a pooled one is spawned at the hidden locator,
        // so the move tween below slides it in from there.
        if (stateData.LevelPackWidget == null)
        {
            levelPackWidget = LevelPackWidget.InstantiatePooled(stateData.LevelPack, DetachCanvas.Instance.transform);
            levelPackWidget.transform.position = AbstractScreen<LevelSelectScreen>.Instance.LevelPackHiddenLocator.position;
            levelPackWidget.SetLevelMiniaturesVisible(false, true);
        }
        else
        {
            levelPackWidget = stateData.LevelPackWidget;
            levelPackWidget.SetLevelMiniaturesVisible(false, false);
        }

        levelPackWidget.UpdateVisuals(true);

        // Stays -1 unless a level visual was passed in; it is read only in branches guarded by
        // levelVisualWidget != null.
        int existingLevelIndex = -1;

        AbstractScreen<LevelSelectScreen>.Instance.Initialize(stateData.LevelPack, levelPackWidget);

        // The slot's own visual is removed so that the returning visual can be attached to the
        // same LevelWidget when its tween completes.
        if (levelVisualWidget != null)
        {
            Level levelPrefab = levelVisualWidget.LevelPrefab;
            existingLevelIndex = stateData.LevelPack.Levels.IndexOf(levelPrefab);
            LevelWidget levelWidget = AbstractScreen<LevelSelectScreen>.Instance.GetLevelWidget(existingLevelIndex);
            levelWidget.RemoveLevelVisual();
        }

        AbstractScreen<LevelSelectScreen>.Instance.Show(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.SELECT_LEVEL);


        // The AddAnimating call is paired with the RemoveAnimating under the same key inside
        // OnComplete, so the key stays registered for the whole 0.15 s slide.
        AnimatedWidget.AddAnimating("MovePackIntoLevelSelect");
        // Parenting to the detach canvas at unit scale lets the widget move in world space;
        // OnComplete then parents it to LevelPackLocator and resets it to the locator's local
        // origin.
        levelPackWidget.transform.SetParent(DetachCanvas.Instance.transform);
        levelPackWidget.transform.localScale = Vector3.one;
        levelPackWidget.transform.DOMove(AbstractScreen<LevelSelectScreen>.Instance.LevelPackLocator.position, 0.15f)
            .SetEase(Ease.OutSine)
            .OnComplete(()=>
            {
                levelPackWidget.transform.SetParent(AbstractScreen<LevelSelectScreen>.Instance.LevelPackLocator);
                GameObjectHelper.Reset(levelPackWidget.transform);

                // Handlers are attached only after the pack arrives, so clicks during the slide
                // are ignored; these are the same handlers OnDeactivate and the hand-off methods
                // remove.
                AbstractScreen<LevelSelectScreen>.Instance.OnLevelSelect += OnScreenLevelSelect;
                AbstractScreen<LevelSelectScreen>.Instance.OnBuy += OnScreenBuyPack;
                AbstractScreen<LevelSelectScreen>.Instance.OnRewardClick += OnScreenRewardClicked;
                levelPackWidget.OnPackClicked += OnPackClicked;

                AbstractScreen<TopBarScreen>.Instance.Show();
                AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShopClicked);

                AnimatedWidget.RemoveAnimating("MovePackIntoLevelSelect");
            });

        //Hack: sometimes the level select loses the sound because the menu one starts in the same time and it is with higher priority 
        CoroutineHelper.Delay(0.1f, () =>
        {
           Audio.PlaySound(Audio.Groups.Level_Pack_Select);
           MusicPlayer.Instance.SetLoudness(1f, 2f); //reset loudness if it was set in the gameplay
        });

        // Opens the screen once the 0.15 s pack slide is due to end. The extra 0.2 s
        // unlock-animation call runs only when no level visual is returning, because otherwise the
        // visual's final tween callback plays those animations.
        CoroutineHelper.Delay(0.15f, () =>
        {
            AbstractScreen<LevelSelectScreen>.Instance.Open(false);
            if (levelVisualWidget == null)
            {
                CoroutineHelper.Delay(0.2f, () =>
                {
                    AbstractScreen<LevelSelectScreen>.Instance.ShowUnlockAnimationsIfNeeded();
                }, true);
            }
        });

        // The returning visual scales to its slot locator and rises to 30 units above it over 0.3
        // s after a 0.1 s delay. It is then attached to its slot and drops onto the locator over
        // 0.2 s. Only then are the level number hidden, the persistence score shown and the unlock
        // animations played.
        if (levelVisualWidget != null)
        {
            AnimatedWidget.AddAnimating("MoveLevelIntoLevelSelect");
            Transform targetLevelLocator = DetachCanvas.Instance.SelectLevelLocators[existingLevelIndex];
            levelVisualWidget.transform.DOScale(targetLevelLocator.localScale, 0.1f).SetDelay(0.1f);
            levelVisualWidget.transform.DOMove(targetLevelLocator.position + Vector3.up * 30f, 0.3f)
                .SetDelay(0.1f)
                .SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    LevelWidget levelWidget = AbstractScreen<LevelSelectScreen>.Instance.GetLevelWidget(existingLevelIndex);
                    levelWidget.AttachLevelVisual(levelVisualWidget);
                    levelVisualWidget.transform.DOMove(targetLevelLocator.position, 0.2f)
                        .SetDelay(0.1f)
                        .OnComplete(()=>
                        {
                            GameObjectHelper.Reset(levelVisualWidget.transform);
                            levelVisualWidget.ShowLevelNumber(false);
                            levelVisualWidget.ShowPersistenceScore();
                            AbstractScreen<LevelSelectScreen>.Instance.ShowUnlockAnimationsIfNeeded();
                            AnimatedWidget.RemoveAnimating("MoveLevelIntoLevelSelect");
                        });
                });
        }
    }

    /// <summary>
    /// Removes the listeners that OnActivate added and hides the screen; the pack widget is
    /// destroyed only when the field is still set, so a widget already handed to another state
    /// survives.
    /// </summary>
    protected override void OnDeactivate()
    {
        AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);

        AbstractScreen<LevelSelectScreen>.Instance.OnLevelSelect -= OnScreenLevelSelect;
        AbstractScreen<LevelSelectScreen>.Instance.OnBuy -= OnScreenBuyPack;
        AbstractScreen<LevelSelectScreen>.Instance.OnRewardClick -= OnScreenRewardClicked;
        AbstractScreen<LevelSelectScreen>.Instance.Hide(false);

        AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShopClicked);

        if (levelPackWidget != null)
        {
            levelPackWidget.OnPackClicked -= OnPackClicked;
            Destroy(levelPackWidget.gameObject);
        }
    }

    protected override void OnActiveUpdate()
    {
    }

    /// <summary>
    /// Moves the detached level visual and the pack widget onto the detach canvas so both stay
    /// alive while the screen hides, then passes them to LevelInfoState; the field is cleared
    /// first, so OnDeactivate does not destroy the pack widget.
    /// </summary>
    private void OnScreenLevelSelect(LevelWidget levelWidget)
    {
        LevelVisualWidget levelVisualWidget = levelWidget.DetachLevelVisual();
        levelVisualWidget.transform.SetParent(DetachCanvas.Instance.transform);

        levelPackWidget.transform.SetParent(DetachCanvas.Instance.transform);

        levelPackWidget.OnPackClicked -= OnPackClicked;
        var levelPack = levelPackWidget;
        levelPackWidget = null;

        fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(levelWidget.LevelPrefab, levelPack, levelVisualWidget, null));
    }

    /// <summary>
    /// An unlocked pack is constructed at its listed Price, while a locked pack is bought out at
    /// the Monetization buyout price and also gets its reward marked achieved, shown and visited.
    /// For example, a locked pack produces a BUYOUT_PACK transaction whose analytics id is
    /// BUYOUT_PACK_ followed by the pack keyword.
    /// </summary>
    private void OnScreenBuyPack()
    {
        bool isBuyout = !RewardHelper.IsUnlocked(stateData.LevelPack);

        int price = isBuyout ? Monetization.Instance.GetLevelPackBuyoutPrice(stateData.LevelPack) : stateData.LevelPack.Price;
        TransactionName transactionName = isBuyout ? TransactionName.BUYOUT_PACK : TransactionName.CONSTRUCT_PACK;

        Transaction transaction = new Transaction(transactionName, price, 0);
        transaction.AddReceivedItem(ItemType.WORLD, stateData.LevelPack.Title.Keyword, 1);

        // The first callback applies the purchase to the pack and refreshes the widget and screen;
        // the last one queues a fresh LevelSelectState for the same pack with QueueMode.Before.
        StateHelper.PayCoins(this, transaction, Analytics.ScreenCategory.LEVELS, transactionName.ToString() + "_" + stateData.LevelPack.Title.Keyword, true, () =>
        {
            if(isBuyout)
            {
                stateData.LevelPack.RewardStatus.IsAchieved = true;
                stateData.LevelPack.RewardStatus.IsShown = true;
                stateData.LevelPack.RewardStatus.IsVisited = true;
            }

            stateData.LevelPack.ConstructAirstrip();
            stateData.LevelPackWidget.UpdateVisuals(false);
            AbstractScreen<LevelSelectScreen>.Instance.UpdateUnlockAndConstructVisuals();

            if (isBuyout)
            {
                AbstractScreen<LevelSelectScreen>.Instance.UpdateVisualsAfterPackBuyout();
            }
            else
            {
                AbstractScreen<LevelSelectScreen>.Instance.UpdateVisualsAfterPackConstructed();
            }
        },
        null,
        () => { fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new StateData(stateData.LevelPack), false, QueueMode.Before); });
    }

    /// <summary>
    /// The alert describes the first locked reward in order: survival, then the pack's time-trials
    /// reward, then medals. Star counts are the default progress; only the medal case swaps in
    /// AchievedGoldMedalCount out of Levels.Count, for example 3 of 12.
    /// </summary>
    private void OnScreenRewardClicked()
    {
        string titleString;
        string infoString;
        string icon;

        int current = stateData.LevelPack.AchievedStarCount;
        int total = stateData.LevelPack.StarCountMax;

        if (!RewardHelper.IsUnlocked(survivalReward))
        {
            titleString = "alert-locked-survival-title";
            infoString = "alert-locked-survival-info-in-reward";
            icon = "lock";
        }
        else if (!RewardHelper.IsUnlocked(stateData.LevelPack.TimeTrialsReward))
        {
            titleString = "level-pack-stars-reward-locked-title";
            infoString = "level-pack-stars-reward-locked-info";
            icon = "coins";
        }
        else
        {
            titleString = "level-pack-medals-reward-locked-title";
            infoString = "level-pack-medals-reward-locked-info";
            icon = "coins";

            current = stateData.LevelPack.AchievedGoldMedalCount;
            total = stateData.LevelPack.Levels.Count;
        }

        AlertScreen.Show(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.LOCKED_PACK_REWARD, Localization.GetTranslation(titleString), Localization.GetTranslation(infoString), icon, null, null,
            null, null, null, null, null, current, total);
    }

    private void OnScreenBack()
    {
        GoBack();
    }

    private void OnPackClicked(LevelPackWidget packWidget)
    {
        GoBack();
    }

    /// <summary>
    /// Queues the shop followed by a fresh LevelSelectState for this pack, so closing the shop
    /// returns here; ContinueQueue then starts the first entry.
    /// </summary>
    private void OnTopBarShopClicked(ShopScreen.PageIndex pageIndex)
    {
        fsm.ClearQueue();
        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), true, QueueMode.After);
        fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new StateData(stateData.LevelPack), true, QueueMode.After);
        fsm.ContinueQueue();
    }

    /// <summary>
    /// Returns true when the theme of the pack's first level was applied. An activation with a
    /// transition always re-applies it; otherwise the theme is applied only when it differs from
    /// Theme.CurrentTheme. An empty pack leaves the scenery as it is.
    /// </summary>
    private bool UpdateScenery()
    {
        if (stateData.LevelPack.Levels.Count == 0)
            return false;

        Theme currentTheme = stateData.LevelPack.Levels[0].GetTheme();

        if (isActivatedWithTransition)
        {
            AbstractLevel.DestructLevel(true, true, true);
            Theme.SetTheme(currentTheme, true, true);
            return true;
        }
        else if (Theme.CurrentTheme != currentTheme)
        {
            AbstractLevel.DestructLevel(true, true, true);
            Theme.SetTheme(currentTheme, true, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shared by the back button and a click on the pack widget. The widget goes to
    /// LevelPackSelectState, so it is unhooked and the field is cleared, which keeps OnDeactivate
    /// from destroying it.
    /// </summary>
    private void GoBack()
    {
        levelPackWidget.transform.SetParent(DetachCanvas.Instance.transform);
        LevelPackSelectState.StateData levelPackSelectStateData = new LevelPackSelectState.StateData(levelPackWidget);

        levelPackWidget.OnPackClicked -= OnPackClicked;
        levelPackWidget = null;
        fsm.GotoState<LevelPackSelectState, LevelPackSelectState.StateData>(levelPackSelectStateData);
    }
}
