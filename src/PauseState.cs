/*
 * Freezes gameplay and shows the pause menu over either a level run or a survival run, telling
 * them apart by whether StateData carries a level prefab. OnActivate stops music and plane sound,
 * sets Time.timeScale to 0 and subscribes to the pause screen's four buttons. OnDeactivate hides
 * the screen and removes the same four handlers, so the two lists must stay matched. Each button
 * handler queues follow-up states on the shared fsm and then advances it with ContinueQueue.
 * Within this class, only the back path sets the time scale back to 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PauseState : AbstractStateWithData<PauseState.StateData>
{
	public class StateData : AbstractStateData
	{
		/// <summary>
		/// Null means the pause came from survival; IsInLevel and the analytics screen category
		/// both read this.
		/// </summary>
		public Level LevelPrefab { get; private set; }

		public StateData(Level levelPrefab)
		{
			LevelPrefab = levelPrefab;
		}
	}

	protected override void OnActivate()
	{
		Audio.StopMusic();

		SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(true);

		// Restart is offered only inside a level; OnScreenRetry checks the same condition again.
		AbstractScreen<PauseScreen>.Instance.SetRestartable(IsInLevel());
		AbstractScreen<PauseScreen>.Instance.Show(stateData.LevelPrefab == null ? Analytics.ScreenCategory.SURVIVAL : Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.PAUSE);

		AbstractScreen<PauseScreen>.Instance.OnRetry += OnScreenRetry;
		AbstractScreen<PauseScreen>.Instance.OnBack += OnScreenBack;
		AbstractScreen<PauseScreen>.Instance.OnContinue += OnScreenContinue;
		AbstractScreen<PauseScreen>.Instance.OnSettings += OnScreenSettings;

		AbstractScreen<TopBarScreen>.Instance.Show();

		Time.timeScale = 0.0f;

		RunPerformanceRecorder.Instance.Pause();
	}

	protected override void OnDeactivate()
	{
		AbstractScreen<PauseScreen>.Instance.Hide(false);
		AbstractScreen<PauseScreen>.Instance.OnRetry -= OnScreenRetry;
		AbstractScreen<PauseScreen>.Instance.OnBack -= OnScreenBack;
		AbstractScreen<PauseScreen>.Instance.OnContinue -= OnScreenContinue;
		AbstractScreen<PauseScreen>.Instance.OnSettings -= OnScreenSettings;
	}

	protected override void OnActiveUpdate()
	{
	}

	private void OnScreenRetry()
	{
		// Repeats the SetRestartable check, so a retry event from a survival pause only logs an
		// error and starts nothing.
		if (!IsInLevel())
		{
			Debug.LogError("Can't restart survival from pause.");
			return;
		}

		Analytics.Service.DispatchRunRestarted(Analytics.PlayMode.LEVEL, stateData.LevelPrefab);

		RunStartParameters startParams = new RunStartParameters()
		{
			FuelPrice = Monetization.Instance.LevelFuelCost,
			SelectedSkin = Persistence.SelectedPlaneSkin,
			OutOfFuelScreenCategory = Analytics.ScreenCategory.LEVELS,
			ShopClickOrigin = Analytics.ScreenName.OUT_OF_FUEL_LEVEL_PAUSE,
			OnTransition = () =>
			{
				AbstractScreen<PauseScreen>.Instance.Hide(true);
			},

			ShopTransition = true,

			GotoStateAfterSuccess = () =>
			{
				// On a successful start, the run's plane statistics are saved and the queue is
				// emptied. RewardState and then a fresh LevelGameplayState for the same prefab are
				// queued before the queue advances.
				LevelRunData.Instance.LogPlaneStatisticToPersistence();
				fsm.ClearQueue();

				AbstractScreen<TopBarScreen>.Instance.Hide(false);
				fsm.GotoState<RewardState>(false);
				fsm.GotoState<LevelGameplayState, LevelGameplayState.StateData>(new LevelGameplayState.StateData(stateData.LevelPrefab));
				fsm.ContinueQueue();
			},

			QueueStateAfterPlaneSelect = () =>
			{
				// After plane selection the level info reopens with the newly selected skin; the
				// after-shop path below passes no skin.
				fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, Persistence.SelectedPlaneSkin));
			},

			QueueStateAfterShop = () =>
			{
				fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null));
			}
		};

		StateHelper.TryRunStart(this, startParams);
	}

	private void OnScreenBack()
	{
		LevelRunData.Instance.LogPlaneStatisticToPersistence();
		fsm.ClearQueue();

		fsm.GotoState<RewardState>(false);

		// Level teardown and restoring the time scale wait until the transition has finished
		// instead of running immediately.
		System.Action onTransitionFinished = () =>
		{
			AbstractLevel.DestructLevel();
			Time.timeScale = 1.0f;
		};

		// A level with no pack returns to pack selection, a level in a pack returns to that pack's
		// level list, and survival returns to the survival start.
		if (IsInLevel())
        {
            if (stateData.LevelPrefab.Pack == null)
            {
                fsm.GotoState<LevelPackSelectState, LevelPackSelectState.StateData>(new LevelPackSelectState.StateData(null), true, QueueMode.After, false, onTransitionFinished);
            }
            else
            {
                fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new LevelSelectState.StateData(stateData.LevelPrefab.Pack), true, QueueMode.After, false, onTransitionFinished);
            }
        }
        else
        {
            fsm.GotoState<SurvivalStartState, SurvivalStartState.StateData>(new SurvivalStartState.StateData(), true, QueueMode.After, false, onTransitionFinished);
        }

		fsm.ContinueQueue();
	}

	private void OnScreenContinue()
	{
		// Only hides the top bar shown in OnActivate and advances the queue; Time.timeScale stays
		// at 0 within this method.
		AbstractScreen<TopBarScreen>.Instance.Hide(false);
		fsm.ContinueQueue();
	}

	private void OnScreenSettings()
	{
		//back on the queue when settings are closed
		fsm.GotoState<PauseState, PauseState.StateData>(new PauseState.StateData(stateData.LevelPrefab), false, QueueMode.Before);

		// Settings is queued after the pause entry, both with QueueMode.Before. Closing settings
		// continues the queue into a new PauseState built for the same level prefab.
		fsm.GotoState<SettingsState>(false, QueueMode.Before);
		fsm.ContinueQueue();
	}

	private bool IsInLevel()
	{
		return stateData.LevelPrefab != null;
	}
}
