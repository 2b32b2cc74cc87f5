/// <summary>
/// Shows a shop offer when one is due, then advances the state queue.
/// </summary>
public class ShopOfferState : AbstractState
{
	protected override void OnActivate()
	{
		ShopOfferScreen.ShowIfNeeded(() =>
		{
			fsm.ContinueQueue();
		});
	}

	protected override void OnActiveUpdate()
	{
	}

	protected override void OnDeactivate()
	{
	}
}
