/*
 * Shows the introduction's crash screen and routes its buttons: quit goes to the menu, retry goes
 * through the controls switch back into introduction gameplay, and settings goes to settings and
 * then back to this state.
 */
using UnityEngine;

public class IntroductionCrashedState : AbstractState {
	protected override void OnActivate() {
		IntroductionCrashedScreen.Instance.Show(Analytics.ScreenCategory.TUTORIAL, Analytics.ScreenName.CRASHED);
		// Quit is enabled only once the introduction quest is complete.
		IntroductionCrashedScreen.Instance.SetQuitEnabled(Persistence.IsQuestCompleted(Quest.CompleteIntroduction));
		IntroductionCrashedScreen.Instance.OnQuit += OnScreenQuit;
		IntroductionCrashedScreen.Instance.OnRetry += OnScreenRetry;
		IntroductionCrashedScreen.Instance.OnSettings += OnScreenSettings;
	}

	protected override void OnDeactivate() {
		IntroductionCrashedScreen.Instance.Hide(false);
		IntroductionCrashedScreen.Instance.OnQuit -= OnScreenQuit;
		IntroductionCrashedScreen.Instance.OnRetry -= OnScreenRetry;
		IntroductionCrashedScreen.Instance.OnSettings -= OnScreenSettings;
	}

	protected override void OnActiveUpdate() {
		
	}

	private void OnScreenQuit() {
		// The callback destructs the level, resets the camera and restores the default theme.
		fsm.GotoState<MenuState>(true, QueueMode.None, false, () => {
			AbstractLevel.DestructLevel();
            SingletonMonoBehaviour<CameraPositioner>.Instance.ResetPosition();
			Theme.SetTheme(Theme.GetDefault(), true);
		});
	}

	private void OnScreenRetry() {
		fsm.ClearQueue();

		// Retry shows SwitchControlsState first, then restarts introduction gameplay with the
		// cinematic marked as shown and isRetry true.
		fsm.GotoState<SwitchControlsState>(queueMode: QueueMode. After);
		fsm.GotoState<IntroductionGameplayState, IntroductionGameplayState.StateData>(new IntroductionGameplayState.StateData(isCinematicShowed: true, isRetry : true), true, QueueMode.After);

        fsm.ContinueQueue();
	}

	private void OnScreenSettings() {
		fsm.ClearQueue();

		// After settings the queue returns to this state, whose OnActivate shows the screen and
		// subscribes its handlers again.
		fsm.GotoState<SettingsState>(queueMode: QueueMode. After);
		fsm.GotoState<IntroductionCrashedState>(queueMode: QueueMode.After);

        fsm.ContinueQueue();
	}
}
