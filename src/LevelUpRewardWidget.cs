/*
 * Shows the level-up reward, adding a percentage for the coin bonus that comes with the current
 * experience level. The percentage is revealed after a short delay and then briefly punched in
 * scale.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class LevelUpRewardWidget : RewardWidget
{
    //-----
    // Fields

    // References
    [SerializeField] private AnimatedIntText coinBonusText = null;

    //-----
    // Methods

    public override void Initialize(IReward reward)
    {
        base.Initialize(reward);

        float factor = Monetization.Instance.GetExperienceLevelCoinRewardBonusFactor();
        // Turns the bonus factor into a whole percentage, rounded down; for example, a factor of
        // 1.25 gives 0.25 × 100 = 25.
        int newPercentage = Mathf.FloorToInt((factor - 1) * 100);

        this.coinBonusText.Prefix = Localization.GetTranslation("lvl-up-coin-reward-bonus-prefix");
        this.coinBonusText.Postfix = Localization.GetTranslation("lvl-up-coin-reward-bonus-postfix");

        // The counter starts at zero, is set to the percentage after 0.3 seconds, and gets a scale
        // punch half a second after that.
        this.coinBonusText.HardSetValue(0);
        CoroutineHelper.Delay(0.3f, () =>
        {
            this.coinBonusText.Value = newPercentage;
            CoroutineHelper.Delay(0.5f, () =>
            {
                this.coinBonusText.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 6, 0.5f);
            }, true, true);
        }, true, true);
    }
}
