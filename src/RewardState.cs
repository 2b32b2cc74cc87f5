/// <summary>
/// Shows any pending rewards and advances the state queue once the reward screen reports done; the
/// handler is removed again on deactivation.
/// </summary>
public class RewardState : AbstractState
{
	protected override void OnActivate()
	{
		AbstractScreen<RewardScreen>.Instance.OnDone += OnScreenDone;
		RewardScreen.ShowRewardsIfNeeded();
	}

	protected override void OnDeactivate()
	{
		AbstractScreen<RewardScreen>.Instance.OnDone -= OnScreenDone;
		AbstractScreen<RewardScreen>.Instance.Hide(false);
	}

	protected override void OnActiveUpdate()
	{
	}

	private void OnScreenDone()
	{
		fsm.ContinueQueue();
	}
}
