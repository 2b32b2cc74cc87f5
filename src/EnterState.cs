/*
 * Shows the title screen with the default theme and menu music. On continue it either queues the
 * startup chain of states ending in the menu or, when the build version is not valid, shows a
 * forced update screen.
 */
using UnityEngine;

public class EnterState : AbstractState {
    protected override void OnActivate() {
        Theme.SetTheme(Theme.GetDefault(), false);
        Audio.PlayMusic("menu_music");

        Logo.Instance.Move(Logo.Location.Center);
        Logo.Instance.Show();

        EnterScreen.Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.TITLE);
        EnterScreen.Instance.OnContinue += OnScreenContinue;
    }

    protected override void OnDeactivate() {
        EnterScreen.Instance.Hide(false);
        EnterScreen.Instance.OnContinue -= OnScreenContinue;
    }

    protected override void OnActiveUpdate() {}

	private void OnScreenContinue() {
		if(Game.Instance.IsValidBuildVersion) {
            // Clears any queued states; ContinueQueue then starts this chain in the order given,
            // ending at MenuState.
            fsm.ClearQueue();

            fsm.GotoState<ReportRewardState>(queueMode: QueueMode. After);
            fsm.GotoState<CloudSaveReminderState>(queueMode: QueueMode. After);
            fsm.GotoState<ShopOfferState>(queueMode: QueueMode. After);
            fsm.GotoState<CompetitiveSeasonEndedState>(queueMode: QueueMode. After);
            fsm.GotoState<RewardState>(queueMode: QueueMode. After);
            fsm.GotoState<CompetitiveSeasonStartedState>(queueMode: QueueMode. After);
            fsm.GotoState<MenuState>(queueMode: QueueMode.After);

            fsm.ContinueQueue();
		}
		else {
			// Continue stays hidden while the update screen is up; the back handler shows it
			// again.
			EnterScreen.Instance.SetContinueVisible(false);
			// The update button reports the click to analytics and then opens the store URL.
			ForceUpdateScreen.Show(() => {
				string storeURL = Game.Instance.StoreURL;
				Analytics.Service. DispatchUIClickedOutOfGame(Analytics.ScreenName.FORCE_UPDATE, storeURL);
				Application.OpenURL(storeURL);
			});
			ForceUpdateScreen.Instance.OnBack += () => {
				EnterScreen.Instance.SetContinueVisible(true);
			};
		}
	}
}
