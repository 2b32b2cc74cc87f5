using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level Prefab. Component for storing and formatting level props.
/// </summary>
public class Level : AbstractLevel, ITimeChallenge, ILevelDesigner
{
	#region Constants
	/// <summary>
	/// Maximum number of stars obtainable in a level play session.
	/// </summary>
	public const int STAR_COUNT_MAX = 3;
	#endregion

	#region Exposed to inspector
	[SerializeField]
	[AssetDropdown("Creation/Themes", typeof(Theme), true)]
	public Theme Theme;

	[SerializeField]
	public Sprite Thumbnail;

	[SerializeField]
	public float DeveloperDuration;

	[SerializeField]
	public float GoldDuration;

	[SerializeField]
	public int Version;

	[SerializeField]
	public int StartFinishDistance;

	[SerializeField]
	public int NameIndex;

	[SerializeField]
	private LevelChunkSection mainSection;

	[SerializeField]
	private LevelChunkSection boulderSection;

	[SerializeField]
	private FiresContainer firesContainer;

	[SerializeField]
	private LandmarksContainer landmarksContainer;

	[SerializeField]
	[AssetDropdown("Creation/Other/LevelSpawnpoints", null, true)]
	public LevelSpawnpoint Spawnpoint;

	[SerializeField]
	[AssetDropdown("Creation/Other/LevelFinishes", null, true)]
	public LevelFinish Finish;

	[SerializeField]
	[HideInInspector]
	private int orderInPackIndex;
	#endregion

	#region Properties
	public LevelPack Pack { get; private set; }
	public List<Fire> FiresInInstance { get; private set; }

	/// <summary>
	/// Whether the plane flies off when the level is loaded. Might be false if a spring is beneath the player at spawn.
	/// </summary>
	public bool StartFlying { get { return Spawnpoint == null || GetComponentInChildren<LevelSpawnpointOverride>() != null || Spawnpoint.StartsFlying; } }
	public LevelChunkSection MainSection { get { return mainSection; } set { mainSection = value; } }
	public LevelChunkSection BoulderSection { get { return boulderSection; } set { boulderSection = value; } }
	public FiresContainer FiresContainer { get { return firesContainer; } set { firesContainer = value; } }
	public LandmarksContainer LandmarksContainer { get { return landmarksContainer; } set { landmarksContainer = value; } }
	public string Key { get { return name; } }
	public string VersionedKey { get { return Key + "_" + Version; } }
	/// <summary>
	/// Both derived times round up. With gold at 20 s, silver is ceil(22) = 22 and bronze is
	/// ceil(28.6) = 29.
	/// </summary>
	public float SilverDuration { get { return Mathf.Ceil(GoldDuration * 1.1f); } }
	public float BronzeDuration { get { return Mathf.Ceil(SilverDuration * 1.3f); } }
	public int IndexInPack { get; private set; }
	/// <summary>
	/// One-based level number, for example "Keyword-3". It shows as 0 when the pack is missing,
	/// since the index is -1.
	/// </summary>
	public string PackRelatedKey { get { var pack = Pack == null ? "PackMissing" : Pack.Title.Keyword; return pack + "-" + (GetIndexInPack() + 1); } }
	#endregion

	#region Static
	/// <summary>
	/// Load all levels and set indices.
	/// </summary>
	public static void InitializeLevels()
	{
		var packs = LevelPack.LoadAll();
		foreach (var pack in packs)
		{
			var levels = pack.Levels;
			for (var i = 0; i < levels.Count; i++)
			{
				var level = levels[i];
				if (level == null)
				{
					// Null entries are skipped, but they still take an index, so the following
					// levels keep their list positions.
					Debug.LogError("Pack '" + pack.name + "' has null-references in its levels list.");
					continue;
				}
				level.Pack = pack;
				level.IndexInPack = i;
			}
		}
	}

	/// <summary>
	/// Loads all registered level prefabs.
	/// </summary>
	/// <returns>The level prefab or null if the key is not found.</returns>
	public static Level GetLevelByKey(string key)
	{
		// Loads every level prefab on each call, which is expensive; cache the result instead of
		// calling this per frame.
		List<Level> levels = new List<Level>(Resources.LoadAll<Level>("Content/Levels"));
		return levels.Find(x => x.Key == key);
	}
	#endregion

	#region Public
	public void UpdateTheme()
	{
		WaterDive.Reset();
		WaterGlide.Reset();

		if (!Application.isPlaying)
		{
			ShowPrefabSpawnerPreviews();
			GetTheme().ActivateMaterials();
		}

		// Reset decoration randomization.
		DecorationVariationRandomizer.Reset();

		// Polymorph chunks according to the theme.
		var chunks = GetComponentsInChildren<LevelChunk>();
		foreach (var chunk in chunks)
		{
			chunk.UpdateLevelTheme();
		}
	}

	public LevelScoreInfo SubmitScore(int flushCount, int fireCount, int starCount, float duration, bool isTimed)
	{
		var isRecentHighscore = false;
		var coinReward = 0;

		if (flushCount > GetPersistenceFlushCount())
		{
			// Best flush count is stored whether or not the run was timed.
			SetPersistenceFlushCount(flushCount);
			isRecentHighscore = true;
		}

		// The coin rewards overwrite each other rather than adding up: the star reward can be
		// replaced by the first-time all-stars reward, and then by the medal or first-gold reward.
		coinReward = Pack == null ? 0 : Pack.GetStarCoinReward(starCount);

		var isAllStars = starCount == STAR_COUNT_MAX;
		// Persists the star count. Its bool result is used here as the first-time signal for the
		// all-stars bonus.
		var bonusAward = Persistence.SetLevelAchievedStarCount(Key, starCount);
		if (isAllStars && bonusAward)
		{
			coinReward = Pack == null ? 0 : Pack.GetFirstTimeAllStarsInLevelCoinReward();
		}

		var isRecentHighTime = false;
		// A timed run only earns a medal and a recorded time when it got all stars.
		if (isTimed && isAllStars)
		{
			SetPersistenceTimedFlushCount(flushCount);
			var medalAchieved = GetTimeMedal(duration);
			coinReward = Pack == null ? 0 : Pack.GetMedalCoinReward(medalAchieved);

			var persistenceTime = GetPersistenceTime();
			// A stored time of 0 means no time yet, so any duration beats it.
			var newHighTime = duration < persistenceTime || persistenceTime == 0f;
			if (newHighTime)
			{
				var persistenceMedal = GetPersistenceTimeMedal();
				// The first-gold bonus and gold count only apply when this is a new best time and
				// the stored best was not already gold.
				if (medalAchieved != persistenceMedal && medalAchieved == TimeMedal.Gold)
				{
					coinReward = Pack == null ? 0 : Pack.GetFirstTimeGoldMedalCoinReward();
					Persistence.TotalGoldMedalCount++;
				}
				SetPersistenceTime(duration);
				isRecentHighTime = true;
			}
		}

		return new LevelScoreInfo(flushCount, isRecentHighscore, fireCount, starCount, isAllStars, isTimed, duration, isRecentHighTime, coinReward, this);
	}

	public int GetIndexInPack()
	{
		if (Pack == null)
		{
			return -1;
		}
		return Pack.Levels.IndexOf(this);
	}

	/// <summary>
	/// Whether time trials are unlocked for the associated pack and (therefore) the level.
	/// </summary>
	public bool IsTimeTrialsUnlocked(bool falseIfUnvisited = true)
	{
		if (Pack == null)
		{
			return true;
		}

		if (!Persistence.IsQuestCompleted(Quest.PlaySurvival))
		{
			return false;
		}

		if (!Pack.TimeTrialsReward.RewardStatus.IsVisited && falseIfUnvisited)
		{
			return false;
		}

		return RewardHelper.IsUnlocked(Pack.TimeTrialsReward);
	}

	/// <summary>
	/// Equivalent to pack.TimeTrialsReward.RewardStatus.IsVisited, or true if Pack is null.
	/// </summary>
	public bool IsTimeTrialsVisited()
	{
		if (Pack == null)
		{
			return true;
		}

		return Pack.TimeTrialsReward.RewardStatus.IsVisited;
	}

	/// <summary>
	/// Update cached references to the level prefab in all child chunk sections.
	/// </summary>
	public void UpdateChunkSections()
	{
		var chunkSections = new List<LevelChunkSection>(GetComponentsInChildren<LevelChunkSection>());
		chunkSections.ForEach(x => x.UpdateChunks(this));
	}

	/// <summary>
	/// Update the displayed position of associated chunk attachments.
	/// </summary>
	public void UpdateChunkAttachments()
	{
		var attachments = GetComponentsInChildren<ChunkAttachment>();
		foreach (var attachment in attachments)
		{
			attachment.UpdatePosition();
		}
	}

    /// <returns>
    /// The theme defined in the prefab. Returns the referenced default theme if not defined.
    /// </returns>
    public Theme GetTheme()
    {
        if (Theme != null)
        {
            return Theme;
        }
        return Theme.GetDefault();
	}

	/// <summary>
	/// Finds the x position of the trigger that causes the player to start coasting, which lets him complete the level.
	/// </summary>
	public float GetFinishPositionX()
	{
		// Requires the last chunk to have been spawned; GetRoughFinishPositionX works without it.
		return MainSection.GetLastLevelChunkSpawner().GetSpawnedLevelChunk().AnchorLeft.x;
	}

	/// <summary>
	/// Fast way to determine the x position to complete the level.
	/// </summary>
	public float GetRoughFinishPositionX()
	{
		return MainSection.GetLastLevelChunkSpawner().transform.position.x;
	}

	/// <summary>
	/// Returns the matching medal for a given duration. Can be 'None' if bronze is not met.
	/// </summary>
	public TimeMedal GetTimeMedal(float duration, bool checkForUnlocked = true)
	{
		// Unless this check is skipped, a locked time trial gives no medal at any duration.
		if (checkForUnlocked && !IsTimeTrialsUnlocked())
		{
			return TimeMedal.None;
		}

		if (duration <= 0f)
		{
			return TimeMedal.None;
		}
		// Strict comparisons, so a duration exactly equal to a threshold falls to the next lower
		// medal.
		if (duration < GoldDuration)
		{
			return TimeMedal.Gold;
		}
		if (duration < SilverDuration)
		{
			return TimeMedal.Silver;
		}
		if (duration < BronzeDuration)
		{
			return TimeMedal.Bronze;
		}
		return TimeMedal.None;
	}

	public float GetMedalDuration(TimeMedal medal)
	{
		switch (medal)
		{
			case TimeMedal.Gold:
				return GoldDuration;
			case TimeMedal.Silver:
				return SilverDuration;
			case TimeMedal.Bronze:
				return BronzeDuration;
		}

		// TimeMedal.None and any other value return 0.
		return 0f;
	}

	public TimeMedal GetPersistenceTimeMedal(bool checkForUnlocked = true)
	{
		return GetTimeMedal(GetPersistenceTime(), checkForUnlocked);
	}

	public void SetPersistenceRunRecording(LevelRunRecording data)
	{
		LevelRunRecording.Set(this, data);
	}

	public LevelRunRecording GetPersistenceRunRecording()
	{
		return LevelRunRecording.Get(this);
	}

	public void SetPersistenceFlushCount(int flushCount)
	{
		Persistence.SetLevelFlushCount(Key, flushCount);
	}

	public int GetPersistenceFlushCount()
	{
		return Persistence.GetLevelFlushCount(Key);
	}

	public void SetPersistenceTimedFlushCount(int flushCount)
	{
		Persistence.SetLevelTimedFlushCount(Key, flushCount);
	}

	public int GetPersistenceTimedFlushCount()
	{
		return Persistence.GetLevelTimedFlushCount(Key);
	}

	public void SetPersistenceTime(float duration)
	{
		Persistence.SetLevelTime(Key, duration);
	}

	public float GetPersistenceTime()
	{
		return Persistence.GetLevelTime(Key);
	}

	public void SetPersistenceCompetitiveScore(float score)
	{
		Persistence.SetLevelCompetitiveScore(VersionedKey, score);
	}

	public float GetPersistenceCompetitiveScore()
	{
		return Persistence.GetLevelCompetitiveScore(VersionedKey);
	}

	public string GetTranslatedLevelTitleInPack()
	{
		if (Pack == null)
		{
			return name;
		}

		return Localization.GetTranslation("level-title", new object[] { "pack", Pack.Title.Translation, "level-number", (GetIndexInPack() + 1).ToString() });
	}

	public string GetTranslatedLevelTitleInCompetitive()
	{
		return Localization.GetTranslation("competitive-level-title", new object[] { "theme", GetTheme().Title.Translation, "index", NameIndex });
	}

	public bool IsUnlockedInPack()
	{
		if (Pack == null)
		{
			return true;
		}
		return Pack.IsLevelUnlocked(this);
	}
	#endregion


	#region Abstract Override
	/// <summary>
	/// Relative to world-space.
	/// </summary>
	/// <param name="worldX">The x to evaluate from.</param>
	/// <returns>The y world-space value.</returns>
	public override float GetAltitudeAtWorldX(float worldX)
	{
		return mainSection.GetAltitudeAtWorldX(worldX);
	}

	public override Vector2 GetSpawnPosition()
	{
		var spawnPointOverride = GetComponentInChildren<LevelSpawnpointOverride>();
		if (spawnPointOverride != null)
		{
			// The override takes priority over the Spawnpoint asset, matching StartFlying.
			return spawnPointOverride.transform.position;
		}
		return Spawnpoint.SpawnPosition;
	}

	public override string GetSpawnKey()
	{
		return Key;
	}
	#endregion

	#region Public (Non-Interfaces)
	public int GetFireCount()
	{
		// Includes inactive spawners, so it counts fires that are hidden at load time too.
		return GetComponentsInChildren<FireSpawner>(true).Length;
	}

	public float GetLevelDistance()
	{
		var start = GetSpawnPosition().x;
		var end = GetRoughFinishPositionX();
		return end - start;
	}
	#endregion

	#region Unity
	/// <summary>
	/// Initializes members.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// Applies the theme before fires are collected, so the collection sees the themed
		// hierarchy.
		UpdateTheme();
		FiresInInstance = new List<Fire>(GetComponentsInChildren<Fire>());
		FiresInInstance.ForEach(x => x.SetActive(true));
		// Ordered left to right by world x, so consumers can walk the fires in level order.
		FiresInInstance.Sort((x, y) => x.transform.position.x.CompareTo(y.transform.position.x));
	}
	#endregion

	#region Level Designer Interface
	Transform ILevelDesigner.transform
	{
		get
		{
			return transform;
		}
	}

	GameObject ILevelDesigner.gameObject
	{
		get
		{
			return gameObject;
		}
	}
	#endregion
}
