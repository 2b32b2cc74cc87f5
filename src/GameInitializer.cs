/*
 * Drives startup from the splash screen to the main scene. Start queues service initializations
 * with TaskManager and opens the splash loading screen. When that load's callback runs, it waits
 * for remote settings and for cloud save to have tried syncing and resolved conflicts, redeems
 * gifts and loads Main additively. After the load it waits for an authentication attempt, starts
 * GameFSM and destroys its own object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable 649

public class GameInitializer : MonoBehaviour
{
	/// <summary>
	/// These are the loading bar's shares for task processing, waiting before the scene load, and
	/// the scene load; 0.4 + 0.1 + 0.5 = 1.0.
	/// </summary>
	private const float INITIALIZATION_LOADINGBAR_COVERAGE = 0.4f;
	private const float WAIT_BEFORE_SCENE_LOADINGBAR_COVERAGE = 0.1f;
	private const float SCENE_LOAD_LOADINGBAR_COVERAGE = 0.5f;
	/// <summary>
	/// The seconds the pre-load wait is assumed to take; its bar segment fills linearly over this
	/// time, then stays full if waiting goes on.
	/// </summary>
	private const float WAIT_BEFORE_SCENE_LOAD_ESTIMATE_DURATION = 3f;

	private bool isInitialized;
	private bool isProcessingTasks;
	private AsyncOperation loadSceneOperation;
	private float waitingBeforeSceneLoadStartTime;


	private void Start()
	{
		TaskManager.AddTask(() => Resources.UnloadUnusedAssets(), false);
		TaskManager.AddTask(() => Authentication.Initialize(), false);
		// Rewards load by a direct call, not as a queued task.
		Reward.LoadRewards(true);
		TaskManager.AddTask(() => CloudSave.Initialize(), false);
		TaskManager.AddTask(() => Competitive.Initialize(), false);
		TaskManager.AddTask(() => RemoteSettingsProvider.Initialize(), false);
		TaskManager.AddTask(() => SingularManager.Initialize(), false);
		TaskManager.AddTask(() => FacebookManager.Initialize(), false);
		TaskManager.AddTask(() => Advertisement.Initialize(), false);
		TaskManager.AddTask(() => InAppPurchases.Initialize(), false);
		TaskManager.AddTask(() => LevelRunData.Initialize(), false);
		TaskManager.AddTask(() => MissionSlot.Initialize(), false);
		TaskManager.AddTask(() => Level.InitializeLevels(), false);
		TaskManager.AddTask(() => LevelScenery.Initialize(), false);
		TaskManager.AddTask(() => PlaneControllerSettings.Initialize(), false);
		TaskManager.AddTask(() => LoadHintLibrary.Initialize(), false);
		TaskManager.AddTask(() => LevelLeaderboard.Initialize(), false);
		TaskManager.AddTask(() => Support.Initialize(), false);
		TaskManager.AddTask(() => Analytics.Prewarm(), false);
		TaskManager.AddTask(() => PlaneStatsList.Initialize(), false);
		TaskManager.AddTask(() => Game.Initialize(), false);

		Audio.PreloadAudio("SFX/UI", true);
		Audio.PreloadAudio("Menu", true);

		isProcessingTasks = true;

		LoadingScreen.Load(LoadingScreen.ScreenType.Splash, () =>
		{
			Analytics.Service.DispatchGameInitialized();

			isProcessingTasks = false;
			waitingBeforeSceneLoadStartTime = Time.realtimeSinceStartup;
			StartCoroutine(WaitForInitializationsBeforeSceneLoad(() =>
			{
				loadSceneOperation = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
				loadSceneOperation.completed += OnDoneLoadingMainScene;
			}));

		}, false, false);

		// Called by hand once, so the bar is set in the same frame Start runs.
		Update();
	}


	private bool CanStartLoadingMainScene()
	{
		return RemoteSettingsProvider.Available && CloudSave.IsSynchronizeTried && CloudSave.IsConflictResolved;
	}


	private bool CanStartGameAfterSceneLoad()
	{
		return Authentication.IsInitializedTried;
	}


	private void OnGameSceneLoadStart()
	{
		Gifts.RedeemGifts();
	}


	private void OnDoneLoadingMainScene(AsyncOperation operation)
	{
		// Unsubscribing and clearing the operation makes Update stop moving the bar.
		loadSceneOperation.completed -= OnDoneLoadingMainScene;
		loadSceneOperation = null;

		StartCoroutine(WaitForInitializationsAfterSceneLoad(() =>
		{
			FindObjectOfType<GameFSM>().StartupGame();

			Destroy(gameObject);
		}));
	}


	private void Update()
	{
		// Before the introduction quest is completed every share is halved, so the bar tops out at
		// 0.5. For example, scene load at 0.6 shows 0.2 + 0.05 + 0.6 * 0.25 = 0.4.
		float introductionQuestMultiplier = Persistence.IsQuestCompleted(Quest.CompleteIntroduction) ? 1f : 0.5f;
		float initializationCoverage = INITIALIZATION_LOADINGBAR_COVERAGE * introductionQuestMultiplier;
		float waitingBeforeLoadingCoverage = WAIT_BEFORE_SCENE_LOADINGBAR_COVERAGE * introductionQuestMultiplier;
		float sceneLoadingCoverage = SCENE_LOAD_LOADINGBAR_COVERAGE * introductionQuestMultiplier;

		if (!isInitialized)
		{
			if (isProcessingTasks)
			{
				LoadingScreen.SetProgress(TaskManager.Progress * initializationCoverage);
			}
			else
			{
				// With the introduction done, 1.5 s of waiting shows 0.4 + 0.1 * 0.5 = 0.45.
				float waitBeforeLoadingTime = Time.realtimeSinceStartup - waitingBeforeSceneLoadStartTime;
				float waitBeforeLoadingProgress = Mathf.Clamp01(waitBeforeLoadingTime / WAIT_BEFORE_SCENE_LOAD_ESTIMATE_DURATION);
				LoadingScreen.SetProgress(initializationCoverage + waitingBeforeLoadingCoverage * waitBeforeLoadingProgress);
			}
		}
		else if (loadSceneOperation != null)
		{
			// Between isInitialized being set and LoadSceneAsync returning, loadSceneOperation is
			// null and the bar holds its value.
			LoadingScreen.SetProgress(initializationCoverage + waitingBeforeLoadingCoverage + loadSceneOperation.progress * sceneLoadingCoverage);
		}
	}


	private System.Collections.IEnumerator WaitForInitializationsBeforeSceneLoad(System.Action onInitialized)
	{
		while (!CanStartLoadingMainScene())
		{
			// The conditions are polled once per frame, at the end of the frame.
			yield return new WaitForEndOfFrame();
		}

		isInitialized = true;
		Update();

		OnGameSceneLoadStart();

		if (onInitialized != null)
		{
			onInitialized();
		}
	}


	private System.Collections.IEnumerator WaitForInitializationsAfterSceneLoad(System.Action onInitialized)
	{
		while (!CanStartGameAfterSceneLoad())
		{
			yield return new WaitForEndOfFrame();
		}

		if (onInitialized != null)
		{
			onInitialized();
		}
	}
}
