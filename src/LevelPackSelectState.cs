/*
 * Runs the level-pack selection screen as a state of the fsm. Without an incoming pack widget, it
 * calls GotoPage(null) and listens for selections at once. With one, it opens that pack's page and
 * swaps the widget into its slot. It then flies the widget to its locator and attaches the
 * selection listener only after that animation. Choosing a pack detaches its widget and hands it
 * to LevelSelectState.
 */
using System;
using UnityEngine;

public class LevelPackSelectState : AbstractStateWithData<LevelPackSelectState.StateData>
{
    public class StateData : AbstractStateData
    {
        public LevelPackWidget LevelPackWidget;

        /// <summary>
        /// Defaults to null, which takes the path without animation.
        /// </summary>
        public StateData(LevelPackWidget existingLevelPackWidget = null)
        {
            LevelPackWidget = existingLevelPackWidget;
        }
    }

    #region AbstractState

	protected override void OnActivate()
    {
        BackScreen.Instance.AddListener(OnScreenBack);
        TopBarScreen.Instance.AddShopListener(OnTopBarShop);

        LevelPackSelectScreen.Instance.Show(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.SELECT_PACK);

        // Deferred so that OnLevelPackSelected is not subscribed while the incoming widget is
        // still flying in.
        System.Action assignListeners = delegate
        {
            LevelPackSelectScreen.Instance.OnLevelPackSelected += OnLevelPackSelected;
        };

        if (stateData.LevelPackWidget == null)
        {
            assignListeners();
            LevelPackSelectScreen.Instance.GotoPage(null);
        }
        else
        {
            // This key is paired with RemoveAnimating in the final tween callback.
            AnimatedWidget.AddAnimating("LevelPackSelect");

            stateData.LevelPackWidget.SetLevelMiniaturesVisible(true, false);
            LevelPackSelectScreen.Instance.GotoPage(stateData.LevelPackWidget.LevelPack);

            LevelPacksPageWidget.LevelPackLocator packLocator = LevelPackSelectScreen.Instance.ActivePageWidget.ReplaceLevelPackWidget(stateData.LevelPackWidget);
            packLocator.PopInAnimatedWidget.Show(true);

            // The follow-move starts two frames after the page switch. When the 0.3 s ease ends,
            // the widget is parented under the locator and reset, and only then are listeners
            // attached and the animating flag cleared.
            CoroutineHelper.DelayFrame(delegate
            {
                CoroutineHelper.DelayFrame(delegate
                {
                    stateData.LevelPackWidget.transform.DOFollowMove(packLocator.Locator, 0.3f, EasingType.EaseInOutSine, delegate
                    {
                        stateData.LevelPackWidget.transform.SetParent(packLocator.Locator);
                        stateData.LevelPackWidget.transform.Reset();

                        assignListeners();

                        AnimatedWidget.RemoveAnimating("LevelPackSelect");
                    });
                });
            });
        }
    }

    protected override void OnDeactivate()
    {
        LevelPackSelectScreen.Instance.Hide(false);
        // Removing a handler that was never added leaves the event unchanged, so this also holds
        // if the fly-in has not finished.
        LevelPackSelectScreen.Instance.OnLevelPackSelected -= OnLevelPackSelected;

        BackScreen.Instance.RemoveListener(OnScreenBack);
        TopBarScreen.Instance.RemoveShopListener(OnTopBarShop);
    }

    protected override void OnActiveUpdate()
    {
    }

	#endregion

	#region Screen Events

	private void OnLevelPackSelected(LevelPack levelPack)
    {
        // Detached from the page and placed on the detach canvas, so hiding the screen leaves the
        // widget intact for the next state to animate.
        LevelPackWidget levelPackWidget = LevelPackSelectScreen.Instance.ActivePageWidget.DetachLevelPackWidget(levelPack);
        levelPackWidget.transform.SetParent(DetachCanvas.Instance.transform);

        fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new LevelSelectState.StateData(levelPackWidget.LevelPack, levelPackWidget), false);
    }

    private void OnScreenBack()
    {
        // Tears the level down, restores the default theme and returns to the menu.
        AbstractLevel.DestructLevel(true, true, true);
        Theme.SetTheme(Theme.GetDefault());
        fsm.GotoState<MenuState>();
    }

    /// <summary>
    /// Hides the screen, then queues the shop, whose callback restores the default theme, and after
    /// it a fresh pack-select state without a widget.
    /// </summary>
    private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
    {
        LevelPackSelectScreen.Instance.Hide(false);
        fsm.ClearQueue();

        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), true, QueueMode.After, false, delegate {

            Theme.SetTheme(Theme.GetDefault());
        });

        fsm.GotoState<LevelPackSelectState, LevelPackSelectState.StateData>(new LevelPackSelectState.StateData(), true, QueueMode.After);
        fsm.ContinueQueue();
    }

	#endregion
}
