/*
 * Shows a coin reward count and offers a one-time doubling, either by ad through the multiply
 * button or automatically when auto-double is owned. Reset must run first, because it stores the
 * reward and screen category that doubling uses. Doubling grants the reward again as a reward
 * transaction, disables the ad option, raises OnAdAvailabilityChange and later shows the doubled
 * total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoinRewardWidget : MonoBehaviour
{
    #region Fields
    [Header("References")]
    [SerializeField]
    private AnimatedIntText coinsText;
    [SerializeField]
    private AnimatedButton multiplyCoinsButton;
    [SerializeField]
    private List<GameObject> adEnabledVisuals;
    [SerializeField]
    private List<GameObject> adDisabledVisuals;
    [SerializeField]
    private List<GameObject> notAutoDoubleVisuals;
    [SerializeField]
    private List<GameObject> autoDoubleVisuals;
    [SerializeField]
    private Transform coinTweenLocator;

    private int originalReward;
    private Analytics.ScreenCategory screenCategory;
    #endregion //Fields
    #region Properties

    public bool IsAdAvailable { get; private set; }
    #endregion //Properties
    #region Events

    public event Action OnAdAvailabilityChange;
    #endregion //Events

    #region Methods

    public void Reset(int coins, Analytics.ScreenCategory screenCategory)
    {
        originalReward = coins;
        this.screenCategory = screenCategory;
        // Hard-setting zero before assigning the reward makes the count start from zero, with no
        // delta text on this first display.
        coinsText.HardSetValue(0);
        coinsText.DeltaTextEnabled = false;
        coinsText.Value = originalReward;
        TweenCoins();

        // A zero reward has nothing to double, so the ad option shows as unavailable.
        SetAdEnabled(originalReward > 0);

        bool doubleCoinsBought = Monetization.Instance.HasAutoDoubleCoins();
        notAutoDoubleVisuals.ForEach(x => x.SetActive(!doubleCoinsBought));
        autoDoubleVisuals.ForEach(x => x.SetActive(doubleCoinsBought));
    }

    public void AutoDoubleIfNeeded()
    {
        if(Monetization.Instance.HasAutoDoubleCoins())
        {
            DoubleCoins(TransactionName.DOUBLER_BOOST);
        }
    }

    private void OnEnable()
    {
        multiplyCoinsButton.OnClick += OnMultiplyCoinsButtonClicked;
    }

    private void OnDisable()
    {
        multiplyCoinsButton.OnClick -= OnMultiplyCoinsButtonClicked;
    }

    private void OnMultiplyCoinsButtonClicked()
    {
        StateHelper.DoubleCoins(screenCategory, () => DoubleCoins(TransactionName.DOUBLER_AD), null);
    }

    /// <summary>
    /// Waits the text's tween duration, so coins fly from coinTweenLocator to the top bar after the
    /// counter has had its time.
    /// </summary>
    private void TweenCoins()
    {
        //Yes, it's safe. It doesn't matter if the screens are hidden. It sets the appropriate anchors after hiding/showing.
        CoroutineHelper.Delay(coinsText.TweenDuration, () => AbstractScreen<TopBarScreen>.Instance.TweenCoins(coinTweenLocator.position), true, false);
    }

    private void SetAdEnabled(bool enabled)
    {
        IsAdAvailable = enabled;
        adEnabledVisuals.ForEach(x => x.SetActive(enabled));
        adDisabledVisuals.ForEach(x => x.SetActive(!enabled));
    }

    /// <summary>
    /// Grants originalReward once more, while the counter shows twice it after 0.5 s. A reward of
    /// 50 processes a 50-coin transaction and then displays 100 with delta text on.
    /// </summary>
    private void DoubleCoins(TransactionName transactionName)
    {
        Transaction transaction = new Transaction(transactionName, 0, originalReward);
        transaction.Process(TransactionType.REWARD);

        SetAdEnabled(false);

        if(OnAdAvailabilityChange != null)
        {
            OnAdAvailabilityChange();
        }

        CoroutineHelper.Delay(0.5f, () =>
        {
            coinsText.DeltaTextEnabled = true;
            coinsText.Value = originalReward * 2;
            TweenCoins();
        }, true, true);
    }
    #endregion //Methods
}
