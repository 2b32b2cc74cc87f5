using UnityEngine;

/// <summary>
/// One run through a level. The level waits frozen until the first throttle press, then the timer
/// runs and the run is recorded, with the level's best run as a ghost. A finish submits the score
/// and shows the level score screen; a crash goes through CrashingState to CrashedState.
/// </summary>
public class LevelGameplayState : GameplayState<LevelGameplayState.StateData>
{
	/// <summary>
	/// ShowLoadingScreen is false when the player starts from the level info or the crashed screen,
	/// right after paying the fuel: the run follows at once, so the level is built behind a plain
	/// black screen instead of the full loading screen. Other entries (pause retry, debug) load
	/// with the full screen. IsContinued is set only by the data queued behind the pause state:
	/// that activation continues the paused run, while a retry comes with new data and starts over.
	/// </summary>
	public class StateData : AbstractStateData
	{
		public Level LevelPrefab { get; private set; }
		public bool ShowLoadingScreen { get; private set; }
		public bool IsContinued { get; private set; }

		public StateData(Level levelPrefab, bool showLoadingScreen = true, bool isContinued = false)
		{
			LevelPrefab = levelPrefab;
			ShowLoadingScreen = showLoadingScreen;
			IsContinued = isContinued;
		}
	}

	private Level levelInstance;
	private PlaneRunRecorder planeRunRecorder;
	private PlaneRunGhost timeGhost;

	private bool isWaitingForThrottle;
	private bool isRunning;
	private bool isFinished;
	private bool isShopListenerAdded;

	private bool isStateContinued
	{
		get { return stateData.IsContinued; }
	}

	protected override void OnActivate()
	{
		if (isStateContinued)
		{
			ContinueRun();
		}
		else
		{
			StartRun();
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();

		if (levelInstance != null)
		{
			levelInstance.FiresInInstance.ForEach(x => x.OnFlushed -= OnPriteTixed);
		}

		if (planeRunRecorder != null)
		{
			planeRunRecorder.Pause();
		}
		if (timeGhost != null)
		{
			timeGhost.Pause();
		}

		AbstractScreen<PlaneInputScreen>.Instance.OnThrottleDown -= OnThrottleDownStart;
		AbstractScreen<PauseButtonScreen>.Instance.OnClick -= OnPauseButtonClicked;

		WaterFillHintTrigger.Deactivate();

		AbstractScreen<FireMapScreen>.Instance.Hide(false);
		AbstractScreen<TimerScreen>.Instance.Hide(false);
		AbstractScreen<PauseButtonScreen>.Instance.Hide();
		AbstractScreen<HintScreen>.Instance.HideHints(false, true);

		AbstractScreen<LevelScoreScreen>.Instance.OnCloseUpTap -= OnScoreScreenCloseUpTap;
		AbstractScreen<LevelScoreScreen>.Instance.OnRetry -= OnScoreScreenRetry;
		AbstractScreen<LevelScoreScreen>.Instance.OnContinue -= OnScoreScreenContinue;
		if (isShopListenerAdded)
		{
			isShopListenerAdded = false;
			AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShop);
		}
		if (AbstractScreen<LevelScoreScreen>.Instance.IsShowing)
		{
			AbstractScreen<LevelScoreScreen>.Instance.Hide(false);
		}
	}

	/// <summary>
	/// The run's time only counts between the first throttle press and the finish or crash.
	/// </summary>
	protected override void OnActiveUpdate()
	{
		if (isRunning)
		{
			base.OnActiveUpdate();
		}
	}

	protected override Theme GetLevelTheme()
	{
		return stateData.LevelPrefab.GetTheme();
	}

	protected override bool IsReinstantiationOfPlaneDisabled()
	{
		return isStateContinued;
	}

	protected override Vector2 GetPlaneSpawnPosition()
	{
		return levelInstance.GetSpawnPosition();
	}

	protected override float GetPlaneSpawnAngle()
	{
		return levelInstance.Spawnpoint == null ? 0.0f : levelInstance.Spawnpoint.Angle;
	}

	protected override bool StartsFlying()
	{
		return levelInstance.StartFlying;
	}

	/// <summary>
	/// Used by the plane to tell whether a crash leaves enough fuel to retry.
	/// </summary>
	protected override int GetRetryFuelAmount()
	{
		return Monetization.Instance.LevelFuelCost;
	}

	/// <summary>
	/// Queues the pause state and, behind it, this state continuing the same run. Ignored while the
	/// run waits for the throttle or is over.
	/// </summary>
	protected override void GotoPauseState()
	{
		if (isWaitingForThrottle || !isRunning)
		{
			return;
		}

		RunPerformanceRecorder.Instance.Pause();

		fsm.ClearQueue();
		fsm.GotoState<PauseState, PauseState.StateData>(new PauseState.StateData(stateData.LevelPrefab), false, QueueMode.After);
		fsm.GotoState<LevelGameplayState, StateData>(new StateData(stateData.LevelPrefab, stateData.ShowLoadingScreen, true), false, QueueMode.After);
		fsm.ContinueQueue();
	}

	protected override void OnPlaneCrash(Collider2D collider)
	{
		base.OnPlaneCrash(collider);

		if (isFinished)
		{
			return;
		}
		isRunning = false;

		SingletonMonoBehaviour<CameraPositioner>.Instance.Deactivate();
		planeRunRecorder.NotifyCrash();
		LevelRunData.Instance.LogPlaneStatisticToPersistence();
		LevelRunData.Instance.IsCrashed = true;

		Analytics.Service.DispatchLevelRunEnded(Analytics.RunResult.CRASH, stateData.LevelPrefab, LevelRunData.Instance, RunPerformanceRecorder.Instance,
		                                        GetRunDistancePercentage(), stateData.LevelPrefab.IsTimeTrialsUnlocked());

		LevelFinish.HideFinish(false);

		// Without fuel for a retry the crash is shown longer, as in survival.
		CrashingState.WaitDuration crashWaitDuration = CrashingState.WaitDuration.Normal;
		if (Persistence.GetFuel() < Monetization.Instance.LevelFuelCost && !Monetization.Instance.HasUnlimitedFuel())
		{
			crashWaitDuration = CrashingState.WaitDuration.OutOfFuel;
		}

		fsm.ClearQueue();
		fsm.GotoState<CrashingState, CrashingState.StateData>(new CrashingState.StateData(crashWaitDuration), false, QueueMode.After);
		fsm.GotoState<CrashedState, CrashedState.StateData>(new CrashedState.StateData(stateData.LevelPrefab), false, QueueMode.After);
		fsm.ContinueQueue();
	}

	/// <summary>
	/// Scores the run on the level prefab (its persistence keys are the prefab's), keeps a new best
	/// run for the ghost, pays the coins and shows the score screen. The score screen itself adds
	/// the experience and processes the missions.
	/// </summary>
	protected override void OnPlaneFinishHit()
	{
		base.OnPlaneFinishHit();

		if (isFinished)
		{
			return;
		}
		isFinished = true;
		isRunning = false;

		SingletonMonoBehaviour<PlaneController>.Instance.Finish(levelInstance.GetTheme().ThemeGroup.IsCave);

		Audio.StopMusic();

		LevelRunData.Instance.LogPlaneStatisticToPersistence();

		Level levelPrefab = stateData.LevelPrefab;
		bool isTimed = levelPrefab.IsTimeTrialsUnlocked();
		int flushCount = LevelRunData.Instance.TotalPriteTixCount;
		int starCount = LevelRunData.Instance.GetLevelStarCount();
		float duration = LevelRunData.Instance.RunDuration;

		LevelScoreInfo scoreInfo = levelPrefab.SubmitScore(flushCount, LevelRunData.Instance.FireCountInLevel, starCount, duration, isTimed);

		if (scoreInfo.IsNewBestTime)
		{
			levelPrefab.SetPersistenceRunRecording(planeRunRecorder.GetRecording(flushCount));
		}

		// The time goes to the level leaderboard from LevelScoreScreen, through
		// LevelScoreInfo.LoadLeaderboardRank.

		ProcessFinishQuests(levelPrefab, starCount);
		LogLevelResult(levelPrefab, scoreInfo, duration);

		Transaction transaction = new Transaction(TransactionName.PLAY_LEVEL, 0, scoreInfo.CoinReward);
		transaction.Process(TransactionType.REWARD);

		Analytics.Service.DispatchLevelRunEnded(Analytics.RunResult.FINISH, levelPrefab, LevelRunData.Instance, RunPerformanceRecorder.Instance, 100, isTimed);

		LevelFinish.HideFinish(false);

		AbstractScreen<FireMapScreen>.Instance.Hide(false);
		AbstractScreen<TimerScreen>.Instance.Hide(false);
		AbstractScreen<PauseButtonScreen>.Instance.Hide();
		AbstractScreen<HintScreen>.Instance.HideHints(false, true);

		// Initialized before showing, since showing builds the level visual from it.
		AbstractScreen<LevelScoreScreen>.Instance.Initialize(levelPrefab, scoreInfo);
		AbstractScreen<LevelScoreScreen>.Instance.Show(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.END);
		AbstractScreen<LevelScoreScreen>.Instance.OnCloseUpTap += OnScoreScreenCloseUpTap;
		AbstractScreen<LevelScoreScreen>.Instance.OnRetry += OnScoreScreenRetry;
		AbstractScreen<LevelScoreScreen>.Instance.OnContinue += OnScoreScreenContinue;
	}

	/// <summary>
	/// A fresh run: the level is spawned (or reset when already loaded), the plane placed at its
	/// spawnpoint, and the recorder and ghost created paused.
	/// </summary>
	private void StartRun()
	{
		isFinished = false;
		isRunning = false;
		isWaitingForThrottle = false;

		// A retry from the pause menu arrives with the game still frozen.
		Time.timeScale = 1.0f;

		Audio.StopMusic();

		TaskManager.AddTask(() =>
		{
			SingletonMonoBehaviour<CameraPositioner>.Instance.ResetPosition();

			levelInstance = AbstractLevel.SpawnOrGetLevel<Level>(stateData.LevelPrefab);
			LevelRunData.Instance.ResetRun(levelInstance.FiresInInstance.Count);
		});

		TaskManager.AddTask(() =>
		{
			levelInstance.FiresInInstance.ForEach(x => x.OnFlushed += OnPriteTixed);
		});

		// The plane, camera and theme tasks read the level spawned above.
		base.OnActivate();

		TaskManager.AddTask(() =>
		{
			SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(true);
			LevelScenery.SetAltitudesTarget(levelInstance);
		});

		TaskManager.AddTask(() =>
		{
			// The previous run's recorder would otherwise go on recording the new plane.
			if (planeRunRecorder != null)
			{
				Destroy(planeRunRecorder.gameObject);
			}
			planeRunRecorder = PlaneRunRecorder.StartRecording();
			planeRunRecorder.Pause();

			if (timeGhost != null)
			{
				Destroy(timeGhost.gameObject);
			}
			timeGhost = null;
			if (Persistence.GhostsEnabled)
			{
				// Null when the level has no best run yet.
				timeGhost = PlaneRunGhost.Play(stateData.LevelPrefab.GetPersistenceRunRecording(), Theme.CurrentTheme.ThemeGroup.IsCave);
				if (timeGhost != null)
				{
					timeGhost.Pause();
				}
			}
		});

		TaskManager.AddTask(() =>
		{
			RunPerformanceRecorder.Instance.StartRecording();
			RunPerformanceRecorder.Instance.Pause();
		});

		TaskManager.AddTask(() => WaterFillHintTrigger.Activate());
		TaskManager.AddTask(() => LevelFinish.ShowFinish());

		System.Action onLoaded = () =>
		{
			AbstractScreen<FireMapScreen>.Instance.Initialize(levelInstance.FiresInInstance.Count);
			AbstractScreen<FireMapScreen>.Instance.SetFireFactor(1.0f, true);
			AbstractScreen<FireMapScreen>.Instance.Show();

			// The prefab, not the instance: only the prefab knows its pack, which decides whether
			// medals count.
			AbstractScreen<TimerScreen>.Instance.Initialize(stateData.LevelPrefab, stateData.LevelPrefab.IsTimeTrialsUnlocked());
			AbstractScreen<TimerScreen>.Instance.Show();
			// A timed run shows the medal times until the first throttle press.
			if (stateData.LevelPrefab.IsTimeTrialsUnlocked())
			{
				AbstractScreen<TimerScreen>.Instance.ShowOverview(false);
			}

			Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.GAMEPLAY);
			Analytics.Service.DispatchLevelRunStarted(stateData.LevelPrefab);

			// Frozen until the first throttle press, so the timer, recorder and ghost share a
			// start.
			Time.timeScale = 0.0f;
			isWaitingForThrottle = true;
			AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(true, true);
			AbstractScreen<HintScreen>.Instance.ShowHint("AccelerateHint");
			AbstractScreen<PlaneInputScreen>.Instance.OnThrottleDown += OnThrottleDownStart;
		};

		LoadingScreen.Load(stateData.ShowLoadingScreen ? LoadingScreen.ScreenType.Default : LoadingScreen.ScreenType.Black, onLoaded);
	}

	/// <summary>
	/// Back from the pause menu: the level, plane, recorder and ghost go on where they stopped.
	/// </summary>
	private void ContinueRun()
	{
		Time.timeScale = 1.0f;

		base.OnActivate();

		TaskManager.AddTask(() =>
		{
			AddPlaneListeners();
			levelInstance.FiresInInstance.ForEach(x => x.OnFlushed += OnPriteTixed);
			WaterFillHintTrigger.Activate();
		});

		TaskManager.ProcessInstant();

		AbstractScreen<FireMapScreen>.Instance.Show();
		AbstractScreen<TimerScreen>.Instance.Show();
		ShowPauseButton();

		planeRunRecorder.Continue();
		if (timeGhost != null)
		{
			timeGhost.Continue();
		}
		RunPerformanceRecorder.Instance.Continue();

		StartMusic();
	}

	/// <summary>
	/// First throttle press: time runs again and the timer, music, engine, recorder and ghost start
	/// together. It unsubscribes itself, so it runs once per run.
	/// </summary>
	private void OnThrottleDownStart()
	{
		AbstractScreen<PlaneInputScreen>.Instance.OnThrottleDown -= OnThrottleDownStart;
		isWaitingForThrottle = false;
		isRunning = true;

		AbstractScreen<HintScreen>.Instance.HideHints(false, true);
		AbstractScreen<TimerScreen>.Instance.HideOverview(false);

		Time.timeScale = 1.0f;
		AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(false, false);
		ShowPauseButton();

		SingletonMonoBehaviour<PlaneController>.Instance.StartEngineSound();
		StartMusic();

		planeRunRecorder.Continue();
		RunPerformanceRecorder.Instance.Continue();
		if (timeGhost != null)
		{
			timeGhost.Continue();
		}
	}

	private void OnPriteTixed(Fire flushedFire, bool isAcrobatic)
	{
		LevelRunData.Instance.NotifyPriteTix(flushedFire, isAcrobatic);
		// The map marks fires by their position in FiresInInstance.
		int index = levelInstance.FiresInInstance.IndexOf(flushedFire);
		AbstractScreen<FireMapScreen>.Instance.FlushFireAtIndex(index);
	}

	private void OnPauseButtonClicked()
	{
		GotoPauseState();
	}

	/// <summary>
	/// First tap on the score screen: the level visual moves aside for the coin reward, and the
	/// top bar shows the experience gained, then any new rewards.
	/// </summary>
	private void OnScoreScreenCloseUpTap()
	{
		AbstractScreen<LevelScoreScreen>.Instance.ContinueToReward();

		AbstractScreen<TopBarScreen>.Instance.Show();
		AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShop);
		isShopListenerAdded = true;
		AbstractScreen<TopBarScreen>.Instance.TweenExperience(isCallbackDelayed => RewardScreen.ShowRewardsIfNeeded());

		AbstractScreen<MissionsProgressScreen>.Instance.Show();
	}

	/// <summary>
	/// Same as the crashed screen's retry: fuel is paid first, and plane select or the shop lead
	/// back to the level info.
	/// </summary>
	private void OnScoreScreenRetry()
	{
		this.TryLevelRetry(stateData.LevelPrefab, Analytics.ScreenName.OUT_OF_FUEL_LEVEL_END);
	}

	/// <summary>
	/// Back to the pack's level list, where the score screen's level visual flies back into its
	/// slot; a level without a pack goes back to the pack list. The level is destroyed during the
	/// transition.
	/// </summary>
	private void OnScoreScreenContinue()
	{
		Level levelPrefab = stateData.LevelPrefab;

		if (levelPrefab.Pack == null)
		{
			fsm.GotoState<LevelPackSelectState, LevelPackSelectState.StateData>(new LevelPackSelectState.StateData(), true, QueueMode.None, false, delegate
			{
				AbstractLevel.DestructLevel();
			});
			return;
		}

		LevelVisualWidget levelVisualWidget = AbstractScreen<LevelScoreScreen>.Instance.LevelVisualWidget;
		fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new LevelSelectState.StateData(levelPrefab.Pack, levelVisualWidget), true, QueueMode.None, false, delegate
		{
			// Moved out of the score screen before it hides, so hiding doesn't destroy it.
			levelVisualWidget.transform.SetParent(DetachCanvas.Instance.transform);
			AbstractLevel.DestructLevel();
		});
	}

	private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
	{
		this.GotoShopFromLevel(stateData.LevelPrefab, pageIndex);
	}

	/// <summary>
	/// A run with all stars, and gold where time trials count, clears the level's fail log;
	/// anything less is logged as a fail without a crash, for the plane offer.
	/// </summary>
	private void LogLevelResult(Level levelPrefab, LevelScoreInfo scoreInfo, float duration)
	{
		bool isSuccess = scoreInfo.IsMaxStars && (!scoreInfo.IsTimed || levelPrefab.GetTimeMedal(duration) == TimeMedal.Gold);
		if (isSuccess)
		{
			Persistence.ResetLevelFailLog();
		}
		else
		{
			Persistence.AddLevelFailLog(levelPrefab, false);
		}
	}

	private void ProcessFinishQuests(Level levelPrefab, int starCount)
	{
		Persistence.CompleteQuest(Quest.FinishAnyLevel);

		if (starCount >= Level.STAR_COUNT_MAX)
		{
			Persistence.CompleteQuest(Quest.AchieveMaxStarsOnAnyLevel);
		}

		if (levelPrefab.Pack != null && levelPrefab.Pack.AchievedStarCount >= levelPrefab.Pack.StarCountMax)
		{
			Persistence.CompleteQuest(Quest.AchieveMaxStarsOnAnyPack);
		}
	}

	/// <summary>
	/// Share of the spawn-to-finish distance flown, in percent.
	/// </summary>
	private int GetRunDistancePercentage()
	{
		float spawnPositionX = levelInstance.GetSpawnPosition().x;
		float distance = levelInstance.GetLevelDistance();
		if (distance <= 0.0f)
		{
			return 0;
		}

		float crashPositionX = SingletonMonoBehaviour<PlaneController>.Instance.transform.position.x;
		return Mathf.Clamp(Mathf.RoundToInt(100.0f * (crashPositionX - spawnPositionX) / distance), 0, 100);
	}

	private void ShowPauseButton()
	{
		AbstractScreen<PauseButtonScreen>.Instance.OnClick -= OnPauseButtonClicked;
		AbstractScreen<PauseButtonScreen>.Instance.OnClick += OnPauseButtonClicked;
		AbstractScreen<PauseButtonScreen>.Instance.Show();
	}

	private void StartMusic()
	{
		Audio.PlayMusic(Theme.CurrentTheme.ThemeGroup.SceneryMusic);
		SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(false);
	}
}
