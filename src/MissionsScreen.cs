/*
 * Runs the missions screen. On each show, it builds one MissionSlotWidget per mission slot, and on
 * each hide it destroys them all. It handles their collect, double-reward and skip events by
 * granting coins, running ad-gated actions and then resetting or refreshing the slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionsScreen : AbstractScreen<MissionsScreen>
{
    [SerializeField] private MissionSlotWidget slotTemplate;

    private readonly List<MissionSlotWidget> slotWidgets = new List<MissionSlotWidget>();

    #region GameFrameWork

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        // The template is turned on only while it is being cloned. Clones therefore start active,
        // and the template itself is hidden again afterward.
        slotTemplate.gameObject.SetActive(true);

        foreach (MissionSlot slot in MissionSlot.Slots)
        {
            MissionSlotWidget slotWidget = Instantiate(slotTemplate, slotTemplate.transform.parent);
            slotWidget.Initialize(slot);
            slotWidgets.Add(slotWidget);

            slotWidget.UpdateState();
            slotWidget.OnCollect += OnSlotCollect;
            slotWidget.OnDoubleReward += OnSlotDoubleReward;
            slotWidget.OnSkip += OnSlotSkip;
        }

        slotTemplate.gameObject.SetActive(false);
        gameObject.SetActive(true); 
    }

    /// <summary>
    /// Unsubscribes and destroys every widget, then clears the list. Without this, the next OnShow
    /// would add a second set of widgets.
    /// </summary>
    protected override void OnHide()
    {
        gameObject.SetActive(false);
        
        foreach (MissionSlotWidget slotWidget in slotWidgets)
        {
            slotWidget.OnCollect -= OnSlotCollect;
            slotWidget.OnDoubleReward -= OnSlotDoubleReward;
            slotWidget.OnSkip -= OnSlotSkip;
            Destroy(slotWidget.gameObject);
        }
        slotWidgets.Clear();
    }

    #endregion

    /// <summary>
    /// Collecting pays the mission's reward, doubled if the player chose that (50 becomes 100). The
    /// steps run in this order: count the mission, send analytics, process the transaction, fly
    /// coins from the widget, then reset the slot and redraw it.
    /// </summary>
    private void OnSlotCollect(MissionSlotWidget slotWidget)
    {
        Persistence.CompletedMissionsCount++;

        int coinReward = slotWidget.Slot.MissionType.CoinReward;
        if (slotWidget.Slot.IsRewardDoubled)
        {
            coinReward *= 2;
        }
        
        Analytics.Service.DispatchMissionCollect(slotWidget.Slot);

        Transaction transaction = new Transaction(TransactionName.FINISH_MISSION, 0, coinReward);
        transaction.Process(TransactionType.REWARD);

        AbstractScreen<TopBarScreen>.Instance.TweenCoins(slotWidget.CoinCollectLocation);

        // Analytics is sent before the reset, while the slot still holds the mission that was
        // collected.
        slotWidget.Slot.Reset(false);
        slotWidget.UpdateState();
    }

    private void OnSlotDoubleReward(MissionSlotWidget slotWidget)
    {
        // The slot is marked doubled only in the success callback. The placement string combines
        // the ad placement with the mission's key.
        StateHelper.DoubleCoins(Analytics.ScreenCategory.MISSIONS, () =>
        {
            slotWidget.Slot.IsRewardDoubled = true;
            slotWidget.UpdateState();
        }, $"{AdPlacement.DOUBLE_COINS}_MISSION_{slotWidget.Slot.MissionType.Key}");
    }

    private void OnSlotSkip(MissionSlotWidget slotWidget)
    {
        // The pending screen stays up for the whole ad. On success, the slot is reset, a new
        // mission is started, and the widget is redrawn. On failure, the pending screen is closed
        // and the slot is left as it was.
        PendingScreen.ShowPending("mission-skip", () =>
        {
            AdType adType = AdType.Rewarded;
            string placement = $"{AdPlacement.SKIP_MISSION}_{slotWidget.Slot.MissionType.Key}";

            Advertisement.PlayAd(adType, placement, () =>
            {
                PendingScreen.FinishPending(true, () =>
                {
                    slotWidget.Slot.Reset(false);
                    slotWidget.Slot.StartIfNeeded(true, true);
                    slotWidget.UpdateState();
                });
            }, failReason => { PendingScreen.FinishPending(false); });
        });
    }
}
