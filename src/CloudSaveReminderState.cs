/*
 * Prompts the player to connect for cloud saving when cloud save is off, the survival quest is
 * completed and the reminder quest is not. In any other case it hands control straight back to the
 * state queue.
 */
#pragma warning disable 649

public class CloudSaveReminderState : AbstractState
{
	public CloudSaveReminderState()
	{
	}


	protected override void OnActivate()
	{
		if (!Authentication.Service.IsCloudSaveEnabled && !Persistence.IsQuestCompleted(Quest.SeenCloudSaveReminder) && Persistence.IsQuestCompleted(Quest.PlaySurvival))
		{
			CloudSaveReminderScreen.Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.CLOUD_SAVE_REMINDER);
			CloudSaveReminderScreen.Instance.OnConnect += OnConnectClicked;
			CloudSaveReminderScreen.Instance.OnSkip += OnSkipClicked;
		}
		else
		{
			fsm.ContinueQueue();
		}
	}


	protected override void OnDeactivate()
	{
		CloudSaveReminderScreen.Instance.Hide();
		CloudSaveReminderScreen.Instance.OnConnect -= OnConnectClicked;
		CloudSaveReminderScreen.Instance.OnSkip -= OnSkipClicked;
	}


	protected override void OnActiveUpdate()
	{
	}


	private void OnSkipClicked()
	{
		fsm.ContinueQueue();
	}


	private void OnConnectClicked()
	{
		CloudSaveReminderScreen.Instance.Hide();
		// The queue resumes only from the callback given to StateHelper.ConnectToFacebook, so the
		// next queued state waits for the connect flow.
		StateHelper.ConnectToFacebook(() => fsm.ContinueQueue());
	}
}
