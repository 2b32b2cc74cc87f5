/*
 * Runs a survival run as a game state that is entered in two ways: a fresh start built from a
 * start stage, or a continuation of an existing level after a pause, a checkpoint landing or a
 * revive, told apart by whether the state data carries a level. Activation queues setup work on
 * TaskManager, subscribes plane and level events, and shows the gameplay screens once a loading
 * path finishes. Each frame it records the plane's path for revives and advances the fire meter,
 * which crashes the plane when full unless god mode is on. Crashes, landings and pauses clear the
 * state machine queue and enqueue follow-up states, often re-entering this state with the same
 * level.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SurvivalGameplayState : GameplayState<SurvivalGameplayState.StateData>
{
	/// <summary>
	/// The two constructors pick the mode: the stage constructor is for a fresh run and leaves
	/// SurvivalLevel null, while the level constructor continues an existing level, optionally as a
	/// revive.
	/// </summary>
	public class StateData : AbstractStateData
	{
		public SurvivalStage StartStage { get; private set; }
		public bool StartsFlying { get; private set; }
		public SurvivalLevel SurvivalLevel { get; private set; }
		public bool IsRevived { get; private set; }
		public bool IsCheckpointUsed { get; private set; }

		public StateData(SurvivalStage startStage, bool startsFlying, bool isCheckpointUsed)
		{
			StartStage = startStage;
			StartsFlying = startsFlying;
			IsCheckpointUsed = isCheckpointUsed;
			SurvivalLevel = null;
		}

		public StateData(SurvivalLevel survivalLevel, bool isRevived)
		{
			SurvivalLevel = survivalLevel;
			StartStage = null;
			StartsFlying = false;
			IsRevived = isRevived;
			IsCheckpointUsed = false;
		}
	}

	[Header("Resources")]
	[SerializeField] private PooledEffect indicatorExplosionEffectPrefab;
	[SerializeField] private AudioSource fireMissedSound;
	[SerializeField] private Reward survivalReward;

	/// <summary>
	/// Added to a missed fire's position to place its explosion effect.
	/// </summary>
	[SerializeField] private Vector3 missedFireEffectOffset;
	[Header("Settings")]
	[SerializeField] private int hideFireMeterHintOnSurvivalPlayCount = 5;

	private readonly FireMeterLogic fireMeterLogic = new FireMeterLogic();
	/// <summary>
	/// Upgrades already applied in this run, so re-entering the state after a pause or checkpoint
	/// does not grant bombs, revives or fire meter resets twice; cleared only on a fresh start.
	/// </summary>
	private readonly List<Upgrade> processedUpgrades = new List<Upgrade>();
	/// <summary>
	/// Records the plane while it flies; it supplies the spawn pose for a revive and decides in
	/// CanRevive whether one is possible.
	/// </summary>
	private readonly RevivalRecorder revivalRecorder = new RevivalRecorder();

	private SurvivalStage startStage;
	private SurvivalLevel survivalLevel;
	/// <summary>
	/// True while time is frozen waiting for the first throttle after a revive or cave transition;
	/// GotoPauseState is ignored meanwhile.
	/// </summary>
	private bool isWaitingForThrottle;
	private WaterFillHintTrigger waterFillHintTrigger;

	public SurvivalGameplayState()
	{
	}

	/// <summary>
	/// True for the level constructor (pause, checkpoint or revive re-entry), false only for a
	/// fresh run.
	/// </summary>
	private bool isStateContinued
	{
		get
		{
			return stateData.SurvivalLevel != null;
		}
	}

	protected override void OnActivate()
	{
		if (!isStateContinued)
		{
			Audio.StopMusic();
		}

		// A plain continuation resumes time and music at once; a revive leaves this to
		// OnThrottleDownStart, after onScreenLoaded has frozen time.
		if (isStateContinued && (!stateData.IsRevived))
		{
			Time.timeScale = 1.0f;
			ContinueAudio();
		}

		if (!isStateContinued)
		{
			Persistence.AddSurvivalStartCount();
		}

		// A revive builds a new plane controller and spawns it at the left-most revive point if
		// that point lies left of the crashed part's right anchor, or if no part was recorded;
		// otherwise it uses the recorder's last position and angle.
		if (isStateContinued && stateData.IsRevived)
		{
			Instantiate(planeControllerPrefab);

			Vector3 spawnPosition;
			float spawnAngle;
			SurvivalRevivePoint revivePoint = SurvivalRevivePoint.GetLeftMostInstance(
			                                  stateData.SurvivalLevel.GetLeftMostAnchor());
			// Example: a revive point at x 40 with the crash part's right anchor at x 55 spawns at
			// the point; with the point at x 60 the recorded frame is used.
			bool spawnBeforeCrash = revivePoint != null && 
									(LevelRunData.Instance.SurvivalCrashPart == null ||
									 revivePoint.transform.position.x < LevelRunData.Instance.SurvivalCrashPart.AnchorRight.x);
			if (spawnBeforeCrash)
			{
				spawnPosition = revivePoint.transform.position;
				// The point's z rotation is in degrees, while the controller is given radians.
				spawnAngle = revivePoint.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
			}
			else
			{
				RevivalRecorder.Frame status = revivalRecorder.GetRevivalStatus();
				spawnPosition = status.Position;
				spawnAngle = status.Angle;
			}

			SingletonMonoBehaviour<PlaneController>.Instance.Initialize(
				Persistence.SelectedPlane,
				Persistence.SelectedPlaneSkinKey,
				true,
				spawnPosition,
				GetRetryFuelAmount(),
				spawnAngle);

			// Recording restarts from the new spawn so a later revive uses frames from this life
			// only.
			revivalRecorder.ResetRecording();

			DestroyRemainingWaterBombs();

			AbstractLevel.ResetElements(false, false);

			fireMeterLogic.Reset();

			SingletonMonoBehaviour<CameraPositioner>.Instance.Activate(true);

			AbstractScreen<PlaneInputScreen>.Instance.Initialize();

			LevelRunData.Instance.NotifyRevive();
		}

		if (!isStateContinued)
		{
			startStage = stateData.StartStage;
		}

		// A continuation reuses the passed level and re-enables the cave entrance that
		// OnPlaneCrash turned off.
		if (isStateContinued)
		{
			survivalLevel = stateData.SurvivalLevel;
			survivalLevel.IsCaveEntranceEnabled = true;
			AddPlaneListeners();
		}
		else
		{
			// A fresh run resets camera, upgrades, points and recorder; the level itself is built
			// by tasks queued in InstantiateSurvivalLevel.
			SingletonMonoBehaviour<CameraPositioner>.Instance.ResetPosition();
			processedUpgrades.Clear();

			InstantiateSurvivalLevel();

			AbstractScreen<FireBarScreen>.Instance.SetFireFactor(0.0f);
			AbstractScreen<PointsScreen>.Instance.ResetPoints();
			SingletonMonoBehaviour<SurvivalPointsManager>.Instance.ResetPoints();
			revivalRecorder.ResetRecording();
		}

		base.OnActivate();

		// Scenery altitudes are retargeted only for a new level or a revive, not after a pause or
		// checkpoint.
		if (!isStateContinued || stateData.IsRevived)
		{
			TaskManager.AddTask(delegate() 
			{
				LevelScenery.SetAltitudesTarget(survivalLevel);
			});
		}

		SingletonMonoBehaviour<SurvivalPointsManager>.Instance.StartTracking();

		// The delegate reads the survivalLevel field when the task runs, so on a fresh run it sees
		// the level assigned by the construction task queued before it.
		TaskManager.AddTask(delegate()
		{
			SingletonMonoBehaviour<PlaneController>.Instance.Settings.SetUpgradeInventory(LevelRunData.Instance.UpgradeInventory);
			SingletonMonoBehaviour<PlaneController>.Instance.OnWaterTouch += OnWaterTouched;
			SingletonMonoBehaviour<PlaneController>.Instance.OnLanded += OnLanded;
			SingletonMonoBehaviour<PlaneController>.Instance.OnTakeOff += OnTakeOff;

			survivalLevel.OnNewStageEntered += OnStageEntered;
			survivalLevel.OnPriteTixed += OnPriteTixed;
			survivalLevel.OnFireOutOfScreen += OnFireOutOfScreen;
			survivalLevel.OnCaveOpeningEntered += OnCaveOpeningEntered;

		}, false);

		// Fresh-run setup: start streaming the level, clear the meter, enable discoveries and
		// report a checkpoint start when one was used.
		if (!isStateContinued)
		{
			TaskManager.AddTask(delegate()
			{
				survivalLevel.UpdateLevelStream();
				fireMeterLogic.Reset();
				LevelRunData.Instance.SetDiscoveriesEnabled(true);
				if (stateData.IsCheckpointUsed)
				{
					LevelRunData.Instance.NotifyCheckpointStart();
				}
			}, false);
		}

		// Runs on every activation but applies only upgrades not yet in processedUpgrades.
		TaskManager.AddTask(delegate ()
		{
			ProcessNewUpgrades();
		}, false);

		TaskManager.AddTask(delegate ()
		{
			// A revive refills the tank and calls the recorder once here, outside the Flying check
			// in OnActiveUpdate.
			if (stateData.IsRevived)
			{
				SingletonMonoBehaviour<PlaneController>.Instance.WaterTank.FillToMax();
				revivalRecorder.Update();
			}
		}, false);

		TaskManager.AddTask(delegate ()
		{
			WaterFillHintTrigger.Activate();
            GoDownHintTrigger.Activate();
		}, false);

		TaskManager.AddTask(delegate ()
		{
			LevelFinish.HideFinish(true);
		}, false);

		// Called once the chosen loading path finishes; each activation adds the pause and fire
		// meter handlers that OnDeactivate removes, keeping them balanced.
		System.Action onScreenLoaded = delegate ()
		{
			AbstractScreen<SurvivalGameplayScreen>.Instance.Show();
			AbstractScreen<UpgradeStatusScreen>.Instance.Show();
			AbstractScreen<FireBarScreen>.Instance.Show();
			AbstractScreen<PointsScreen>.Instance.Show();

			survivalReward.RewardStatus.Visit();
			AbstractScreen<PauseButtonScreen>.Instance.OnClick += OnPauseButtonClicked;

			fireMeterLogic.OnFull += OnFireMeterFull;

			if (!isStateContinued && Persistence.GetSurvivalStartCount() < hideFireMeterHintOnSurvivalPlayCount)
			{
				AbstractScreen<HintScreen>.Instance.ShowHint("FireBarHint");
			}

			Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.GAMEPLAY);
			Persistence.CompleteQuest(Quest.PlaySurvival);

			// A revive freezes time and shows the input overlay until the first throttle;
			// OnThrottleDownStart undoes all of this.
			if (stateData.IsRevived)
			{
				RunPerformanceRecorder.Instance.Continue();
				Time.timeScale = 0.0f;
				AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(true, true);
				isWaitingForThrottle = true;
				AbstractScreen<HintScreen>.Instance.ShowHint("AccelerateHint");
				AbstractScreen<PlaneInputScreen>.Instance.OnThrottleDown += OnThrottleDownStart;
			}
			else
			{
				// Only a fresh run starts performance recording and sends the run-start analytics;
				// pause and checkpoint re-entries just restore controls and audio.
				if (!isStateContinued)
				{
					RunPerformanceRecorder.Instance.StartRecording();
					Analytics.Service.DispatchSurvivalRunStarted(processedUpgrades, stateData.IsCheckpointUsed);
				}

				isWaitingForThrottle = false;
				AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(false, false);
				AbstractScreen<PauseButtonScreen>.Instance.Show();
				SingletonMonoBehaviour<PlaneController>.Instance.StartEngineSound();
				ContinueAudio();
			}

			// A plane still in Landed state, for example after a checkpoint, is put into take-off.
			if (SingletonMonoBehaviour<PlaneController>.Instance.CurrentFlyState == PlaneController.FlyState.Landed)
			{
				SingletonMonoBehaviour<PlaneController>.Instance.SetFlyState(PlaneController.FlyState.TakingOff);
			}
		};

		// Revives load behind a black loading screen; other continuations run every queued task
		// immediately and call the callback synchronously; fresh runs record the start theme and
		// load the map screen.
		if (stateData.IsRevived)
		{
			LoadingScreen.Load(LoadingScreen.ScreenType.Black, onScreenLoaded);
		}
		else if (isStateContinued)
		{
			TaskManager.ProcessInstant();
			onScreenLoaded();
		}
		else
		{
			LevelRunData.Instance.NotifyThemeVisit(stateData.StartStage.Theme);
			SurvivalMapScreen.Load(onScreenLoaded);
		}
	}

	protected override void OnDeactivate()
	{
		// Points are copied into run data before tracking stops so the score state can read them.
		base.OnDeactivate();

		LevelRunData.Instance.SurvivalPoints = SingletonMonoBehaviour<SurvivalPointsManager>.Instance.Points;
		SingletonMonoBehaviour<SurvivalPointsManager>.Instance.StopTracking();

		// A fresh run with no start stage never builds a level, so the level may be null here.
		if (survivalLevel != null)
		{
			survivalLevel.OnNewStageEntered -= OnStageEntered;
			survivalLevel.OnPriteTixed -= OnPriteTixed;
			survivalLevel.OnFireOutOfScreen -= OnFireOutOfScreen;
			survivalLevel.OnCaveOpeningEntered -= OnCaveOpeningEntered;
		}

		if (SingletonMonoBehaviour<PlaneController>.Instance != null)
		{
			SingletonMonoBehaviour<PlaneController>.Instance.OnWaterTouch -= OnWaterTouched;
			SingletonMonoBehaviour<PlaneController>.Instance.OnLanded -= OnLanded;
			SingletonMonoBehaviour<PlaneController>.Instance.OnTakeOff -= OnTakeOff;
		}

		fireMeterLogic.OnFull -= OnFireMeterFull;

		AbstractScreen<PauseButtonScreen>.Instance.OnClick -= OnPauseButtonClicked;

		WaterFillHintTrigger.Deactivate();
		GoDownHintTrigger.Deactivate();

		AbstractScreen<SurvivalGameplayScreen>.Instance.Hide();
		AbstractScreen<UpgradeStatusScreen>.Instance.Hide();
		AbstractScreen<PauseButtonScreen>.Instance.Hide();
		AbstractScreen<FireBarScreen>.Instance.Hide();
		AbstractScreen<PointsScreen>.Instance.Hide();
		AbstractScreen<HintScreen>.Instance.Hide();
	}

	protected override void OnActiveUpdate()
	{
		base.OnActiveUpdate();

		// The recorder only samples while flying, so landed or taking-off frames are never used as
		// revive spawns.
		if (SingletonMonoBehaviour<PlaneController>.Instance != null)
		{
			if (SingletonMonoBehaviour<PlaneController>.Instance.CurrentFlyState == PlaneController.FlyState.Flying)
			{
				revivalRecorder.Update();
			}
			
			// The meter advances with the plane's settings each frame, and the bar shows the new
			// value.
			fireMeterLogic.Update(SingletonMonoBehaviour<PlaneController>.Instance.Settings.FireMeterAutoIncrease,
			                      SingletonMonoBehaviour<PlaneController>.Instance.Settings.FireMeterFullDurationMax);
							      
			AbstractScreen<FireBarScreen>.Instance.SetFireFactor(fireMeterLogic.FireValue);
		}
	}

	protected override Theme GetLevelTheme()
	{
		return survivalLevel.CurrentStage.Theme;
	}

	/// <summary>
	/// Continued entries keep the existing plane; the revive path instantiates its own controller
	/// in OnActivate.
	/// </summary>
	protected override bool IsReinstantiationOfPlaneDisabled()
	{
		return isStateContinued;
	}

	protected override void OnPlaneCrash(Collider2D collider = null)
	{
		base.OnPlaneCrash(collider);

		RunPerformanceRecorder.Instance.Pause();
		SingletonMonoBehaviour<CameraPositioner>.Instance.Deactivate();
		Audio.StopMusic();
		survivalLevel.IsCaveEntranceEnabled = false;

		survivalLevel.NotifyCrash();

		// A null collider is recorded as BURN, otherwise CRASH, and the hit part is stored for the
		// revive-point checks.
		if (collider != null)
		{
			LevelRunData.Instance.SurvivalCrashPart = collider.GetComponentInParent<SurvivalPart>();
		}

		LevelRunData.Instance.SurvivalCrashResult = collider == null 
													? Analytics.RunResult.BURN
													: Analytics.RunResult.CRASH;

		// Revive wins over out-of-fuel: with one revive left and a usable recording, the wait is
		// Revive even with no fuel.
		bool hasEnoughFuelForRetry = Persistence.GetFuel() >= Monetization.Instance.SurvivalFuelCost;
		bool canBeRevivedByRevive = LevelRunData.Instance.RevivesLeft > 0 &&
									revivalRecorder.CanRevive();
		
		CrashingState.WaitDuration crashWaitDuration = CrashingState.WaitDuration.Normal;

		if (canBeRevivedByRevive)
		{
			crashWaitDuration = CrashingState.WaitDuration.Revive;
		}
		else if (!hasEnoughFuelForRetry)
		{
		    crashWaitDuration = CrashingState.WaitDuration.OutOfFuel;
		}

		// The queue is cleared so only this crash sequence follows: crashing, then revive, ad
		// offer or score.
		fsm.ClearQueue();

		fsm.GotoState<CrashingState, CrashingState.StateData>(
			stateData: new CrashingState.StateData(crashWaitDuration), queueMode: QueueMode.After);

		// An upgrade revive re-enters this state with the same level, flagged as revived.
		if (canBeRevivedByRevive)
		{
			Analytics.Service.DispatchRevived(Analytics.ReviveMethod.UPGRADE, LevelRunData.Instance.GetCurrentStage(),
								LevelRunData.Instance.SurvivalCrashPart);

			fsm.GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(
				stateData: new SurvivalGameplayState.StateData(survivalLevel, isRevived: true), queueMode: QueueMode.After);
		}
		else
		{
			// The ad revive offer needs no revives left, enough fires flushed, a usable recording
			// or a passed first revive point, and points of at least highscore times the factor;
			// with highscore 1000 and factor 0.5, 500 points are needed.
			bool hasEnoughFiresFlushed = LevelRunData.Instance.TotalPriteTixCount >= Monetization.Instance.AdReviveMinFiresFlushed;
			bool isLongEnough = SingletonMonoBehaviour<SurvivalPointsManager>.Instance.Points >= 
								Persistence.GetSurvivalHighscore() * Monetization.Instance.AdReviveMinHighscoreFactor;

			SurvivalRevivePoint firstRevivePoint = SurvivalRevivePoint.GetLeftMostInstance(
				survivalLevel.GetLeftMostAnchor());
			bool passedFirstRevivePoint = firstRevivePoint != null && 
									(LevelRunData.Instance.SurvivalCrashPart == null ||
									 firstRevivePoint.transform.position.x < LevelRunData.Instance.SurvivalCrashPart.AnchorRight.x);
			
			// The lambda is evaluated once, right below.
			System.Func<bool> conditionsCheck = (() =>
			{
				return (revivalRecorder.CanRevive() || passedFirstRevivePoint) &&
									LevelRunData.Instance.RevivesLeft == 0 &&
									hasEnoughFiresFlushed &&
									isLongEnough;
			});

			if (conditionsCheck())
			{
				fsm.GotoState<SurvivalReviveOfferState, SurvivalReviveOfferState.StateData>(
				stateData: new SurvivalReviveOfferState.StateData(survivalLevel), queueMode: QueueMode.After);
			}
			else
			{
				fsm.GotoState<SurvivalScoreState>(queueMode: QueueMode.After);
			}
		}

		fsm.ContinueQueue();
	}

	protected override Vector2 GetPlaneSpawnPosition()
	{
		return survivalLevel.GetSpawnPosition();
	}

	protected override void GotoPauseState()
	{
		// While time is frozen waiting for throttle, pausing is ignored.
		if (isWaitingForThrottle)
		{
			return;
		}

		RunPerformanceRecorder.Instance.Pause();
		
		fsm.ClearQueue();

		// Pause is queued before re-entering this state with the same level as a non-revive
		// continuation.
		fsm.GotoState<PauseState, PauseState.StateData>(
			stateData: new PauseState.StateData(null), queueMode: QueueMode.After);
		fsm.GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(
			stateData: new SurvivalGameplayState.StateData(survivalLevel, false), queueMode: QueueMode.After);
		fsm.ContinueQueue();
	}

	protected override bool StartsFlying()
	{
		return stateData.StartsFlying;
	}

	/// <summary>
	/// Also used as the starting fuel of a revived plane.
	/// </summary>
	protected override int GetRetryFuelAmount()
	{
		return Monetization.Instance.SurvivalFuelCost;
	}

	private void InstantiateSurvivalLevel()
	{
		// Without a start stage nothing is built and survivalLevel stays null.
		if (startStage == null)
		{
			Debug.LogError("Can't start survival gameplay as no start stage is defined.");
			return;
		}

		// Construction and start are separate tasks, so the level is fully constructed before
		// StartSurvival runs.
		TaskManager.AddTask(delegate ()
		{
			survivalLevel = AbstractLevel.SpawnOrGetLevel<SurvivalLevel>(null);
			survivalLevel.Construct(startStage);
			
		}, false);

		TaskManager.AddTask(delegate ()
		{
			survivalLevel.StartSurvival(startStage);
		}, false);
	}

	private void ProcessNewUpgrades()
	{
		foreach (var upgrade in LevelRunData.Instance.UpgradeInventory.Upgrades)
		{
			if (processedUpgrades.Contains(upgrade))
			{
				continue;
			}

			ProcessUpgrade(upgrade);
		}
	}

	/// <summary>
	/// StartAmmoBonus is rounded to whole bombs: 2.6 gives 3 bombs, while 0 or less adds none.
	/// Revives from every upgrade are added to the run.
	/// </summary>
	private void ProcessUpgrade(Upgrade upgrade)
	{
		processedUpgrades.Add(upgrade);

		if (upgrade.Actions.Contains(UpgradeAction.ResetFireMeter))
		{
			fireMeterLogic.Reset();
		}

		int bombAmount = Mathf.RoundToInt(upgrade.Stats.GetValue(PlaneStatistic.StartAmmoBonus));

		if (bombAmount > 0)
		{
			SingletonMonoBehaviour<PlaneController>.Instance.WaterTank.AddBombs(bombAmount);
		}

		LevelRunData.Instance.AddRevives(upgrade.Revives);
	}

	/// <summary>
	/// Plays the current theme's scenery music and unmutes the plane.
	/// </summary>
	private void ContinueAudio()
	{
		Audio.PlayMusic(Theme.CurrentTheme.ThemeGroup.SceneryMusic);
		SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(false);
	}

	/// <summary>
	/// One-shot handler: it unsubscribes itself and clears the waiting flag so pausing works again.
	/// </summary>
	private void OnThrottleDownStart()
	{
		AbstractScreen<PlaneInputScreen>.Instance.OnThrottleDown -= OnThrottleDownStart;
		isWaitingForThrottle = false;

		Time.timeScale = 1.0f;
		AbstractScreen<HintScreen>.Instance.HideHints(hideAll: false);
		AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(false, false);
		AbstractScreen<PauseButtonScreen>.Instance.Show();
		SingletonMonoBehaviour<PlaneController>.Instance.StartEngineSound();

		// Stops the cave transition tween and teleports physics to where the tween left the
		// transform, so physics and visuals agree before flight resumes; Teleport is given degrees
		// here.
		SingletonMonoBehaviour<PlaneController>.Instance.transform.DOKill();
		SingletonMonoBehaviour<PlaneController>.Instance.PlanePhysics.Teleport((Vector2)SingletonMonoBehaviour<PlaneController>.Instance.transform.position,
																			   SingletonMonoBehaviour<PlaneController>.Instance.Angle * Mathf.Rad2Deg);
		SingletonMonoBehaviour<PlaneController>.Instance.PlanePhysics.ResetCollisions();
		SingletonMonoBehaviour<PlaneController>.Instance.SetFlyState(PlaneController.FlyState.Flying);

		ContinueAudio();
	}

	private void OnStageEntered(SurvivalStage enteredStage)
	{
		LevelRunData.Instance.NotifyStageEntered(enteredStage);

		// Every stage entry is reported; only stages with a title show it.
		if (!enteredStage.HasTitle)
		{
			return;
		}

		AbstractScreen<SurvivalGameplayScreen>.Instance.StageTitle.ShowTitle(enteredStage.Title);
	}

	private void OnPriteTixed(Fire flushedFire, bool isAcrobatic)
	{
		// A flushed fire adds an effector of the negated flush effect, lowering the meter.
		fireMeterLogic.AddEffector(new FireMeterEffector(-SingletonMonoBehaviour<PlaneController>.Instance.Settings.FireMeterFlushEffect, 0.6f, 
														 EasingType.EaseOutSine, 0.0f));
	}

	private void OnFireOutOfScreen(Fire fire)
	{
		// The explosion is parented to the camera and given a random z rotation.
		Vector3 explosionPos = fire.transform.position + missedFireEffectOffset;
		PooledEffect explosion = PooledEffect.Play(indicatorExplosionEffectPrefab, explosionPos,
		                                           SingletonMonoBehaviour<CameraPositioner>.Instance.transform);

		explosion.transform.eulerAngles = (Vector3.forward * Random.Range(0.0f, 360.0f));

		CameraShaker.Effect.Shake(0.4f, false, true);
		Audio.PlaySound(fireMissedSound);

		AbstractScreen<FireBarScreen>.Instance.ShowBurst(fire);

		// A missed fire adds the plane's miss effect to the meter, which can lead to
		// OnFireMeterFull.
		fireMeterLogic.AddEffector(new FireMeterEffector(SingletonMonoBehaviour<PlaneController>.Instance.Settings.FireMeterMissEffect, 1.0f,
														 EasingType.EaseOutSine, 0.9f));
	}

	private void OnCaveOpeningEntered(SurvivalStage nextStage)
	{
		// The handler removes itself so the cave cannot trigger again during the transition; it is
		// re-added when the map screen finishes loading.
		survivalLevel.OnCaveOpeningEntered -= OnCaveOpeningEntered;

		// Recorded frames from the previous area are dropped so a revive cannot send the plane
		// back there.
		revivalRecorder.ResetRecording();

		Audio.StopMusic();
		SingletonMonoBehaviour<PlaneController>.Instance.Finish(true, false);

		LevelRunData.Instance.NotifyThemeVisit(nextStage.Theme);

		TaskManager.AddTask(delegate ()
		{
			Time.timeScale = 0.0f;
		}, true);

		TaskManager.AddTask(delegate ()
		{
			SingletonMonoBehaviour<CameraPositioner>.Instance.ResetPosition();
		}, true);

		// Filled in by the task below and read later by the tween, which relies on that task
		// running before the map screen callback.
		Vector2 startPosition = Vector2.zero;
		TaskManager.AddTask(delegate ()
		{
			SurvivalRevivePoint revivePoint = SurvivalRevivePoint.GetLeftMostInstance(Vector2.left * 100000.0f);

			startPosition = revivePoint.transform.position;
			float angle = revivePoint.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;

			// The plane starts 10 units behind the point along its right axis: a point at (50, 0)
			// facing right gives (40, 0).
			Vector2 teleportPosition = startPosition - (Vector2)(revivePoint.transform.right) * 10.0f;
			SingletonMonoBehaviour<PlaneController>.Instance.SetTransform(teleportPosition, angle, resetCollisions: false, resetEngineSpeed: false);

			SingletonMonoBehaviour<CameraPositioner>.Instance.Activate(true);

			TaskManager.AddTask(delegate ()
			{
				Theme.SetTheme(survivalLevel.CurrentStage.Theme, false, false);
			}, false);
		}, false);

		SingletonMonoBehaviour<Transition>.Instance.Play(delegate ()
		{
			SurvivalMapScreen.Load(delegate ()
			{
				SingletonMonoBehaviour<Transition>.Instance.Play(null, true);
				Time.timeScale = 0.0f;
				SingletonMonoBehaviour<PlaneController>.Instance.SetFlyState(PlaneController.FlyState.Flying);
				SingletonMonoBehaviour<PlaneController>.Instance.Speed = Vector2.zero;
				RunPerformanceRecorder.Instance.Continue();

				AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(true, true);

				isWaitingForThrottle = true;
				AbstractScreen<HintScreen>.Instance.ShowHint("AccelerateHint");
				AbstractScreen<PlaneInputScreen>.Instance.OnThrottleDown += OnThrottleDownStart;
				survivalLevel.OnCaveOpeningEntered += OnCaveOpeningEntered;

				SingletonMonoBehaviour<PlaneController>.Instance.Plane.Wiggler.ResetWiggle();
				SingletonMonoBehaviour<PlaneController>.Instance.transform.DOKill();
				// SetUpdate(true) lets the glide to the revive point run while timeScale is 0.
				SingletonMonoBehaviour<PlaneController>.Instance.transform.DOMove(startPosition, 0.7f)
							  				.SetEase(Ease.OutSine)
							  				.SetUpdate(true);
			});
		});
	}

	private void OnFireMeterFull()
	{
		// God mode keeps the full meter from crashing the plane.
		if (Persistence.GodModeEnabled)
		{
			return;
		}

		AbstractScreen<FireBarScreen>.Instance.Explode();

		SingletonMonoBehaviour<PlaneController>.Instance.Crash();
	}

	private void OnWaterTouched()
	{
		LevelRunData.Instance.NotifyWaterTouch();
	}

	private void OnLanded(LandingStrip landingStrip)
	{
		Analytics.Service.DispatchCheckpointActivation(landingStrip);
		// The landed strip's stage is saved as the survival checkpoint.
		Persistence.SetSurvivalCheckpoint(landingStrip.Stage);

		SingletonMonoBehaviour<PlaneController>.Instance.SetFlyState(PlaneController.FlyState.TakingOff);

		// The queue is replaced with the checkpoint screen and then a non-revive re-entry of this
		// state with the same level.
		fsm.ClearQueue();
		fsm.GotoState<SurvivalCheckpointState, SurvivalCheckpointState.StateData>(
		        stateData: new SurvivalCheckpointState.StateData(landingStrip), queueMode: QueueMode.After);
		fsm.GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(
		        stateData: new SurvivalGameplayState.StateData(survivalLevel, false), queueMode: QueueMode.After);
		fsm.ContinueQueue();
	}

	private void OnTakeOff()
	{
		LevelRunData.Instance.NotifyTakeOff();

		AbstractScreen<HintScreen>.Instance.HideHints(hideAll: false);
	}

	private void OnPauseButtonClicked()
	{
		GotoPauseState();
	}
}
