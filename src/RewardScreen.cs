/*
 * Shows pending rewards one at a time, advancing on each continue click: first the level-up
 * reward, then the level-up refuel, then any unshown rewards. Persistence flags mark each level-up
 * step as shown as soon as it is chosen, and other rewards are marked through their status. Each
 * step destroys the previous reward copies and widget, creates the new reward's widget and plays
 * its sound. When nothing is left, the screen hides and raises OnDone.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class RewardScreen : AbstractScreen<RewardScreen>
{
    //-----
    // Events
    public event System.Action OnDone;

    //-----
    // Fields

    // References
    [SerializeField] private AnimatedButton continueButton = null;
    [SerializeField] private Transform rewardContainer = null;
    [SerializeField] private List<AnimatedWidget> rewardWidgets = null;
    [SerializeField] private AudioSource defaultRewardSound = null;

    /// <summary>
    /// Reward copies made from resources for the level-up steps; they are destroyed at the start of
    /// the next step.
    /// </summary>
    private readonly List<Reward> instantiatedRewards = new List<Reward>();

    // State
    private RewardWidget rewardWidget = null;

    //-----
    // Methods

    public static void ShowRewardsIfNeeded()
	{
        Reward.UpdateRewardAchievements();

        // If both level-up steps are done and no unshown reward exists, OnDone is raised without
        // showing the screen; otherwise the screen shows and ShowNextReward picks the first item.
        if (Persistence.IsLevelUpShown &&
            Persistence.IsLevelUpRefuelShown)
        {
            IReward reward = Reward.GetFirstUnshownReward();
            if (reward == null)
            {
                if (AbstractScreen<RewardScreen>.Instance.OnDone != null)
                {
                    AbstractScreen<RewardScreen>.Instance.OnDone();
                }

                return;
            }
        }

        Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.REWARD);
    }

    public override bool IsPopup()
    {
        return true;
    }

    // Protected
    protected override void OnInitialize()
    {
        // Intentionally left empty.
    }

    protected override void OnShow()
	{
        gameObject.SetActive(true);

        this.continueButton.OnClick += this.OnContinueButtonClicked;

        this.ShowNextReward();
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        this.continueButton.OnClick -= this.OnContinueButtonClicked;
    }

    // Private
    private void OnContinueButtonClicked()
	{
        this.ShowNextReward();
    }

    private void ShowNextReward()
	{
        this.instantiatedRewards.ForEach(x => Destroy(x));
        this.instantiatedRewards.Clear();

        // With unlimited fuel, the refuel step is marked shown and skipped.
        if (!Persistence.IsLevelUpRefuelShown &&
            Monetization.Instance.HasUnlimitedFuel())
        {
            Persistence.IsLevelUpRefuelShown = true;
        }

        IReward currentReward;
        if (!Persistence.IsLevelUpShown)
		{
            Persistence.IsLevelUpShown = true;

            // Instantiate makes a copy, so setting the title and widget prefab leaves the loaded
            // asset untouched.
            Reward levelUpReward = Instantiate(Resources.Load<Reward>("Other/Rewards/Other/LevelUpReward"));
            levelUpReward.RewardTitle.SetDynamicTranslation(() =>
            {
                return Localization.GetTranslation("level-up-reward", "level", Persistence.ExperienceLevel);
            });
            levelUpReward.RewardWidgetPrefab = Resources.Load<RewardWidget>("UI/RewardWidgets/LevelUp");
            currentReward = levelUpReward;
            instantiatedRewards.Add(levelUpReward);
        }
        else if (!Persistence.IsLevelUpRefuelShown)
		{
            Persistence.IsLevelUpRefuelShown = true;

            Reward levelUpRefuelReward = Instantiate(Resources.Load<Reward>("Other/Rewards/Other/RefuelReward"));
            levelUpRefuelReward.RewardTitle.Keyword = "refuel-reward";
            levelUpRefuelReward.RewardWidgetPrefab = Resources.Load<RewardWidget>("UI/RewardWidgets/Refuel");
            currentReward = levelUpRefuelReward;
            instantiatedRewards.Add(levelUpRefuelReward);

            Persistence.TakeFuel(-Monetization.Instance.LvlUpRefuelAmount);

            Analytics.Service.DispatchFuelRefilled(Analytics.FuelRefillReason.LEVEL_UP);
        }
        else
		{
            currentReward = Reward.GetFirstUnshownReward();
        }

        // With no reward left, the screen hides and raises OnDone, which ends the continue-click
        // loop.
        if (currentReward == null)
        {
            Hide();

            if (this.OnDone != null)
			{
                this.OnDone();
            }
            
            return;
		}

		// Only one widget exists at a time; the previous one is destroyed before the next is
		// created under the container.
		if (rewardWidget != null)
		{
            Destroy(rewardWidget.gameObject);
        }

        rewardWidget = Instantiate(currentReward.RewardWidgetPrefab, rewardContainer);
        rewardWidget.Initialize(currentReward);

        if (currentReward.RewardSoundOverride != null)
		{
            Audio.PlaySound(currentReward.RewardSoundOverride);
        }
		else
		{
            Audio.PlaySound(defaultRewardSound);
        }

        // Each animated widget is hidden and then shown again for every reward.
        this.rewardWidgets.ForEach(x => x.Hide(true));
        this.rewardWidgets.ForEach(x => x.Show());

        // Only rewards with a status are marked shown here; the level-up copies are tracked by the
        // persistence flags instead.
        if (currentReward.RewardStatus != null)
		{
			currentReward.RewardStatus.IsShown = true;
		}
	}
}
