/*
 * Reward widget for the level-up refuel, with info text that names the refuel amount.
 */
using UnityEngine;
using TMPro;

public class RefuelRewardWidget : RewardWidget
{
    //-----
    // Fields

    // References
    [SerializeField] private LocalizedTextProUI infoText = null;

    //-----
    // Methods

    public override void Initialize(IReward reward)
    {
        base.Initialize(reward);

        // A delegate is passed instead of a fixed string, so the amount is read when the text is
        // translated.
        this.infoText.LocalizedText.SetDynamicTranslation(() => 
        {
            return Localization.GetTranslation("reward-show-refuel-item", "amount", Monetization.Instance.LvlUpRefuelAmount);
        });
    }
}
