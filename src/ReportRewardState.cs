/*
 * Grants the report reward. It shows the amount on a screen, pays it out on continue and then
 * advances the queue; when nothing can be collected it advances at once.
 */
using UnityEngine;

public class ReportRewardState : AbstractState
{
	protected override void OnActivate()
	{
		if (!Persistence.CanCollectReportReward())
		{
			fsm.ContinueQueue();
			return;
		}

		AbstractScreen<TopBarScreen>.Instance.Show();

        int levelNr = Persistence.ReportRewardFiresFlushed;

		int coins = Monetization.Instance.GetReportCoinReward(levelNr);
		// The level bonus is applied and the result rounded down; for example, a base of 25 with a
		// factor of 1.1 gives 27.5, floored to 27.
		int coinRewardWithLevel = Mathf.FloorToInt(coins * Monetization.Instance.GetExperienceLevelCoinRewardBonusFactor());

		AbstractScreen<ReportRewardScreen>.Instance.Initialize(levelNr, coinRewardWithLevel);
		AbstractScreen<ReportRewardScreen>.Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.REPORT_REWARD);
		AbstractScreen<ReportRewardScreen>.Instance.OnContinue += OnScreenContinue;
	}

	protected override void OnDeactivate()
	{
        AbstractScreen<ReportRewardScreen>.Instance.OnContinue -= OnScreenContinue;
	}

	protected override void OnActiveUpdate()
	{
	}

	private void OnScreenContinue()
	{
		Transaction reportTransaction = new Transaction(TransactionName.REPORT, 0, AbstractScreen<ReportRewardScreen>.Instance.CoinReward);
		reportTransaction.Process(TransactionType.REWARD);

		Persistence.ResetReportReward();

		AbstractScreen<TopBarScreen>.Instance.TweenCoins(AbstractScreen<ReportRewardScreen>.Instance.CoinRewardPosition);
		AbstractScreen<ReportRewardScreen>.Instance.Hide(false);
        // Unsubscribed here already, so a second tap during the 0.5 s delay cannot pay twice; the
        // delay gives the coin tween time to play.
        AbstractScreen<ReportRewardScreen>.Instance.OnContinue -= OnScreenContinue;

        CoroutineHelper.Delay(0.5f, () =>
        {
            fsm.ContinueQueue();
        }, true, false);
	}
}
