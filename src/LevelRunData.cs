/*
 * Holds the counters and lists of one play session in a single shared asset, which Initialize
 * loads into the static Instance and ResetRun clears at each start. Gameplay code reports events
 * through the Notify methods, which update run-wide and per-stage counters before raising the
 * matching event, so listeners read values that already include the event. NotifyNewStage zeroes
 * only the stage counters, so run totals carry across stages. Discovery reports are ignored until
 * SetDiscoveriesEnabled(true) is called, and ResetRun turns them off again. At the end of a run,
 * LogPlaneStatisticToPersistence adds the run totals to the selected plane's saved statistics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Run data that resets on every level start.
/// Stores information that shows up in score reports
/// and in level attempts after an in-level crash.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Level Run Data", order = 400)]
public class LevelRunData : ScriptableObject
{
	#region Nested Types
	/// <summary>
	/// Marked serializable so the logs list is stored and shown with the asset; AddLog and
	/// GetLogCount find entries by Name with a linear search.
	/// </summary>
	[System.Serializable]
	private class LogCounter
	{
		public string Name;
		public int Count;
	}
	#endregion

	#region Exposed to inspector
	[Header("Level")]
	[SerializeField]
	private int fireCountInLevel;

	[Header("Total")]
	[SerializeField]
	private int revivesLeft;
	[SerializeField]
	private int totalWaterGainCount;
	[SerializeField]
	private int totalPriteTixCount;
	[SerializeField]
	private int normalPriteTixCount;
	[SerializeField]
	private int acrobaticPriteTixCount;
	[SerializeField]
	private int dribbleCount;
	[SerializeField]
	private int visitedStagesCount;
	[SerializeField]
	private float flyDistance;
	[SerializeField]
	private float swimDistance;
	[SerializeField]
	private List<Theme> visitedThemes;
	[SerializeField]
	private List<SurvivalStage> visitedStages;
	[SerializeField]
	private List<Landmark> discoveredLandmarks;
	[SerializeField]
	private List<LogCounter> logs;
	[SerializeField]
	private float runDuration;
	[SerializeField]
	private int reviveCount;
	[SerializeField]
	private bool isCheckpointUsed;
	[SerializeField]
	private int survivalPoints;
	[SerializeField]
	private bool isCrashed;

	[Header("Stage")]
	[SerializeField]
	private int stageWaterGainCount;
	[SerializeField]
	private int stagePriteTixCount;
	[SerializeField]
	private int stageFireSpawnCount;
	[SerializeField]
	private int stagePartSpawnCount;

	/// <summary>
	/// ResetRun leaves these two fields untouched, so they keep the previous run's values until
	/// something assigns them again.
	/// </summary>
	public Analytics.RunResult SurvivalCrashResult;
	public SurvivalPart SurvivalCrashPart;
	#endregion

	#region Fields
	/// <summary>
	/// Not serialized; it gates NotifyDiscovery and is switched off by ResetRun.
	/// </summary>
	private bool isDiscoveriesEnabled;
	#endregion

	#region Events
	public event System.Action OnWaterGain;
	public event System.Action<Fire, bool> OnPriteTix;
	public event System.Action OnLatePriteTix;
	public event System.Action OnDribble;
	public event System.Action<Theme> OnThemeVisit;
	public event System.Action<Landmark> OnDiscovery;
	public event System.Action<SurvivalStage> OnStageEntered;
	public event System.Action OnFireSpawn;
	public event System.Action OnPartSpawn;
	public event System.Action OnWaterTouch;
	public event System.Action OnTakeOff;
	#endregion

	#region Properties
	/// <summary>
	/// Null until Initialize has run.
	/// </summary>
	public static LevelRunData Instance { get; private set; }

	/// <summary>
	/// Includes upgrades
	/// </summary>
	public int FireCountInLevel { get { return fireCountInLevel; } }

	public int RevivesLeft { get { return revivesLeft; } }
	public int ReviveCount { get { return reviveCount; } }
	public int TotalWaterGainCount { get { return totalWaterGainCount; } }
	public int TotalPriteTixCount { get { return totalPriteTixCount; } }
	public bool IsCheckpointUsed { get { return isCheckpointUsed; } }
	public int NormalPriteTixCount { get { return normalPriteTixCount; } }
	public int AcrobaticPriteTixCount { get { return acrobaticPriteTixCount; } }
	public int DribbleCount { get { return dribbleCount; } }
	public int VisitedStagesCount { get { return visitedStagesCount; } }
	public int StageWaterGainCount { get { return stageWaterGainCount; } }
	public int StagePriteTixCount { get { return stagePriteTixCount; } }
	public int StageFireSpawnCount { get { return stageFireSpawnCount; } }
	public int StagePartSpawnCount { get { return stagePartSpawnCount; } }
	public int VisitedThemesCount { get { return visitedThemes.Count; } }
	public int DiscoveryCount { get { return discoveredLandmarks.Count; } }
	public float TotalDistance { get { return flyDistance + swimDistance; } }
	public float FlyDistance { get { return flyDistance; } }
	public float SwimDistance { get { return swimDistance; } }
	public float RunDuration { get { return runDuration; } }
	public IEnumerable<Theme> VisitedThemes { get { return visitedThemes; } }
	public IEnumerable<Landmark> DiscoveredLandmarks { get { return discoveredLandmarks; } }
	public UpgradeInventory UpgradeInventory { get; private set; }

	public int SurvivalPoints { get { return survivalPoints; } set { survivalPoints = value; } }
	public bool IsCrashed { get { return isCrashed; } set { isCrashed = value; } }
	/// <summary>
	/// Unlike GetCurrentStage, this neither checks for an empty list nor logs a warning.
	/// </summary>
	public SurvivalStage CurrentStage { get { return visitedStages.GetLast(); } }
	#endregion

	#region Initialization
	public static void Initialize()
	{
		// Must run before any code reads Instance.
		Instance = Resources.Load<LevelRunData>("Other/LevelRunData");
	}

	public void ResetRun(int fireCountInLevel = 0)
	{
		this.fireCountInLevel = fireCountInLevel;
		runDuration = 0f;
		revivesLeft = 0;
		totalWaterGainCount = 0;
		totalPriteTixCount = 0;
		normalPriteTixCount = 0;
		acrobaticPriteTixCount = 0;
		dribbleCount = 0;
		flyDistance = 0f;
		swimDistance = 0f;
		reviveCount = 0;
		isCheckpointUsed = false;
		survivalPoints = 0;
		isCrashed = false;

		// Set-up the inventory.
		if (UpgradeInventory == null)
		{
			// Created on the first reset only and reused by later runs; the Reset call below
			// clears it for every run.
			UpgradeInventory = ScriptableObject.CreateInstance<UpgradeInventory>();
		}
		UpgradeInventory.Reset();

		// Reset stage counters here, because they are also incremented here.
		NotifyNewStage();
		// Overrides the increment that NotifyNewStage just made, so a fresh run always starts
		// counting at stage 1 instead of one past the previous run's count.
		visitedStagesCount = 1;

		visitedThemes.Clear();
		visitedStages.Clear();
		SetDiscoveriesEnabled(false);
		discoveredLandmarks.Clear();
		logs.Clear();
	}
	#endregion

	#region Public
	public void UpdateTime(float deltaTime)
	{
		runDuration += deltaTime;
	}

	public void AddRevives(int revives)
	{
		revivesLeft += revives;
	}

	public void LogPlaneStatisticToPersistence()
	{
		// Each call adds the current totals again, so calling this twice for one run counts that
		// run twice.
		Persistence.AddFlyDistance(Persistence.SelectedPlane, FlyDistance);
		Persistence.AddSwimDistance(Persistence.SelectedPlane, SwimDistance);
		Persistence.AddFlushCount(Persistence.SelectedPlane, TotalPriteTixCount);
		Persistence.AddBombGains(Persistence.SelectedPlane, TotalWaterGainCount);
		Persistence.AddAcrobaticFlushCount(Persistence.SelectedPlane, AcrobaticPriteTixCount);
		Persistence.AddDribbleCount(Persistence.SelectedPlane, DribbleCount);
		Persistence.AddSurvivalCumulativeScore(Persistence.SelectedPlane, SurvivalPoints);
		Persistence.AddRevive(Persistence.SelectedPlane, ReviveCount);
		
		LocalNotificationManager.Reschedule();
	}

	/// <summary>
	/// Start accepting discoveries
	/// </summary>
	public void SetDiscoveriesEnabled(bool enabled)
	{
		isDiscoveriesEnabled = enabled;
	}

	public void NotifyCheckpointStart()
	{
		isCheckpointUsed = true;
	}

	public void NotifyNewStage()
	{
		stageWaterGainCount = 0;
		stagePriteTixCount = 0;
		stageFireSpawnCount = 0;
		stagePartSpawnCount = 0;
		// ResetRun replaces this increment with 1 right after calling this method.
		visitedStagesCount++;
	}

	public void NotifyFlyOverNewStage(SurvivalStage stage)
	{
		// Only a repeat of the most recent stage is skipped; going back to an earlier stage
		// appends it again.
		var lastStage = visitedStages.GetLast();
		if (stage == lastStage)
		{
			return;
		}

		visitedStages.Add(stage);
	}

	public void NotifyThemeVisit(Theme theme)
	{
		// As with stages, only a consecutive repeat is skipped, so a theme can appear in the list
		// more than once.
		var lastTheme = visitedThemes.GetLast();
		if (lastTheme == theme)
		{
			return;
		}

		visitedThemes.Add(theme);

		if (OnThemeVisit != null)
		{
			OnThemeVisit(theme);
		}
	}

	public void NotifyDiscovery(Landmark landmarkPrefab, Landmark landmarkInstance)
	{
		if (!isDiscoveriesEnabled)
		{
			// Probably, an echo from an earlier stage.
			return;
		}
		// A landmark already found this run, or saved as discovered in an earlier session, gets no
		// highlight, no save and no event.
		if (discoveredLandmarks.Contains(landmarkPrefab))
		{
			return;
		}
		if (Persistence.GetLandmarkDiscovered(landmarkPrefab))
		{
			return;
		}

		landmarkInstance.Highlight();
		Persistence.DiscoverLandmark(landmarkPrefab);
		discoveredLandmarks.Add(landmarkPrefab);

		if (OnDiscovery != null)
		{
			// Listeners receive the scene instance, whereas the prefab is what gets saved and
			// added to discoveredLandmarks.
			OnDiscovery(landmarkInstance);
		}
	}

	public void NotifyStageEntered(SurvivalStage enteredStage)
	{
		if (OnStageEntered != null)
		{
			OnStageEntered(enteredStage);
		}
	}

	public void NotifyRevive()
	{
		// Clamped at zero while reviveCount still rises, so ReviveCount can exceed the revives
		// that were granted.
		revivesLeft = Mathf.Max(revivesLeft - 1, 0);
		reviveCount++;
	}

	public void NotifyWaterGain()
	{
		totalWaterGainCount++;
		stageWaterGainCount++;

		if (OnWaterGain != null)
		{
			OnWaterGain();
		}
	}

	public void NotifyPriteTix(Fire fire, bool isAcrobatic)
	{
		// Fires put out while the plane is crashed are not counted and raise no events.
		if (PlaneController.IsCrashed)
		{
			return;
		}

		totalPriteTixCount++;
		stagePriteTixCount++;
		if (isAcrobatic)
		{
			acrobaticPriteTixCount++;
		}
		else
		{
			normalPriteTixCount++;
		}

		if (OnPriteTix != null)
		{
			OnPriteTix(fire, isAcrobatic);
		}
		// Raised after OnPriteTix, so its listeners see counters that OnPriteTix handlers have
		// already reacted to.
		if (OnLatePriteTix != null)
		{
			OnLatePriteTix();
		}
	}

	public void NotifyDribble()
	{
		dribbleCount++;

		if (OnDribble != null)
		{
			OnDribble();
		}
	}

	public void NotifyFireSpawns(int spawnCount)
	{
		// Adds the whole batch to the counter but raises OnFireSpawn once per call, not once per
		// fire.
		stageFireSpawnCount += spawnCount;

		if (OnFireSpawn != null)
		{
			OnFireSpawn();
		}
	}

	public void NotifyPartSpawn()
	{
		stagePartSpawnCount++;

		if (OnPartSpawn != null)
		{
			OnPartSpawn();
		}
	}

	public void NotifyWaterTouch()
	{
		if (OnWaterTouch != null)
		{
			OnWaterTouch();
		}
	}

	public void NotifyTakeOff()
	{
		if (OnTakeOff != null)
		{
			OnTakeOff();
		}
	}

	public void NotifyFlyDistance(float distance)
	{
		flyDistance += distance;
	}

	public void NotifySwimDistance(float distance)
	{
		swimDistance += distance;
	}

	public void AddLog(string logName)
	{
		// A name seen for the first time gets a new counter at 0, so after the increment below its
		// count is 1.
		var log = logs.Find(x => x.Name == logName);
		if (log == null)
		{
			log = new LogCounter() { Name = logName, Count = 0 };
			logs.Add(log);
		}

		log.Count++;
	}

	public int GetLogCount(string logName)
	{
		var log = logs.Find(x => x.Name == logName);
		if (log == null)
		{
			return 0;
		}
		return log.Count;
	}

	public Theme GetVisitedThemeAtIndex(int i)
	{
		if (visitedThemes.Count == 0)
		{
			return null;
		}

		// Only the empty case is guarded; any other index must lie within the visited list.
		return visitedThemes[i];
	}

	public int GetLevelStarCount()
	{
		// Scales the share of fires put out to a three-star range and rounds down: 7 of 10 fires
		// gives 0.7 × 3 = 2.1, so 2 stars.
		return Mathf.FloorToInt(totalPriteTixCount / (float)fireCountInLevel * 3f);
	}

	public SurvivalStage GetCurrentStage()
	{
		// Logs a warning and returns null when no stage has been visited yet.
		if (visitedStages == null || visitedStages.Count == 0)
		{
			Debug.LogWarning("No SurvivalStage available");
			return null;
		}

		return visitedStages.GetLast();
	}
	#endregion
}
