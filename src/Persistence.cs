/*
 * Keeps the game's saved player state behind one static facade. Most members build a string key
 * from a fixed prefix plus an identifier, such as a level key, a plane keyword, a mission slot
 * index or a season, and read or write it through the single service field. Initialize must run
 * first, so the migrator can update the stored data before the star and gold-medal totals are
 * recounted from the per-level entries. Fuel is stored as the time at which the tank will be full
 * again, not as an amount; GetFuel, TakeFuel and FillFuel derive that amount and move that time. A
 * few values exist only in static fields for the current run: the selected plane and skin, the
 * cached fuel with its last update time, and whether a plane offer was shown. Changing any key
 * prefix orphans data that is already saved under it.
 */
using DeltaDNA;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Persistence
{
	/// <summary>
	/// Raised after either audio property is assigned, once per assignment and with no arguments,
	/// so listeners must re-read both properties to learn what changed.
	/// </summary>
	public static event Action OnAudioSettingChanged;

	public static void Initialize()
	{
		// Migration runs on the raw store before anything reads it, so the recount below sums the
		// per-level scores in their migrated form.
		PersistenceMigrator.Migrate(service);
		// Overwrites the stored star and gold-medal totals with values rebuilt from every level in
		// every pack.
		CalculateTotalAchievedStarsAndMedalsCount();
	}

	public static void DeleteAll()
	{
		// While playing, the analytics user ID is read before the wipe and written back under its
		// key; outside play mode the DDNA singleton is never touched.
		if (Application.isPlaying)
		{
			// Delete all and restore the analytics user ID
			string userId = Singleton<DDNA>.Instance.UserID;
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetString("DDSDK_USER_ID", userId);
		}
		else
		{
			PlayerPrefs.DeleteAll();
		}
	}

	// PlayerPrefs methods
	#region PlayerPrefs methods

	public static SaveObject GenerateSaveObject()
	{
		// The save-object calls pass straight through to the service, so the contents of a
		// SaveObject are decided there.
		return service.GenerateSaveObject();
	}

	public static SaveObject.Meta GenerateSaveObjectMetadata()
	{
		return service.GenerateSaveObjectMetadata();
	}

	public static void LoadSaveObject(SaveObject saveObject)
	{
		service.LoadSaveObject(saveObject);
	}

	#endregion

	// Store types
	#region Store types

	public static bool MusicEnabled
	{
		// Both audio setters write the value before raising OnAudioSettingChanged, so a listener
		// that reads the property sees the new value.
		get { return service.GetBool("MusicEnabled", defaultValue: true); }
		set
		{
			service.SetBool("MusicEnabled", value);
			if (OnAudioSettingChanged != null) OnAudioSettingChanged();
		}
	}

	public static bool SFXEnabled
	{
		get { return service.GetBool("SFXEnabled", defaultValue: true); }
		set
		{
			service.SetBool("SFXEnabled", value);
			if (OnAudioSettingChanged != null) OnAudioSettingChanged();
		}
	}

	public static DateTime Timestamp
	{
		// A default of zero ticks is DateTime.MinValue, which is what a store that has never been
		// written reads as.
		get { return service.GetDateTime("Timestamp", new DateTime(default(long))); }
		set { service.SetDateTime("Timestamp", value); }
	}

	public static int PersistenceVersionNumber
	{
		get { return service.GetInt("PersistenceVersionNumber", defaultValue: 0); }
		set { service.SetInt("PersistenceVersionNumber", value); }
	}

	// Settings

	public static int GameButtonSize
	{
		// Each default in this region is returned only while its key is absent; once anything
		// writes the key, the stored value wins.
		get { return service.GetInt("GameButtonSize", defaultValue: 225); }
		set { service.SetInt("GameButtonSize", value); }
	}

	public static int GameButtonSpacing
	{
		get { return service.GetInt("GameButtonSpacing", defaultValue: 30); }
		set { service.SetInt("GameButtonSpacing", value); }
	}

	public static int GameButtonOffset
	{
		get { return service.GetInt("GameButtonOffset", defaultValue: 33); }
		set { service.SetInt("GameButtonOffset", value); }
	}

	public static int GameButtonPosition
	{
		get { return service.GetInt("GameButtonPosition", defaultValue: 30); }
		set { service.SetInt("GameButtonPosition", value); }
	}

	public static int GameButtonTransparency
	{
		get { return service.GetInt("GameButtonTransparency", defaultValue: 100); }
		set { service.SetInt("GameButtonTransparency", value); }
	}

	public static bool GhostsEnabled
	{
		get { return service.GetBool("GhostsEnabled", defaultValue: true); }
		set { service.SetBool("GhostsEnabled", value); }
	}

	public static bool InverseSteeringEnabled
	{
		get { return service.GetBool("InverseSteeringEnabled", defaultValue: false); }
		set { service.SetBool("InverseSteeringEnabled", value); }
	}

	public static bool IsCheating
	{
		get { return service.GetBool("IsCheating", defaultValue: false); }
		set { service.SetBool("IsCheating", value); }
	}

	public static int InAppPurchasesCount
	{
		get { return service.GetInt("InAppPurchasesCount", defaultValue: 0); }
		set { service.SetInt("InAppPurchasesCount", value); }
	}

	public static int ShopOfferIndex
	{
		get { return service.GetInt("ShopOfferIndex", defaultValue: 0); }
		set { service.SetInt("ShopOfferIndex", value); }
	}

	#endregion

	// Coins
	#region Coins

	public static DateTime TimeTillFullFuel
	{
		// There is no setter; only TakeFuel and FillFuel write this key. When the key is missing,
		// the default is the current time, which GetFuel reads as a full tank.
		get { return service.GetDateTime("TimeTillFullFuel", DateTime.Now); }
	}

	public static int Coins
	{
		get
		{
			// In god mode the getter reports a fixed 1,000,000 without reading the store, and the
			// setter drops writes, so the real balance stays intact and shows again once god mode
			// is off.
			if (GodModeEnabled)
				return 1000000;
			return service.GetInt("Coins", 0);
		}
		set
		{
			// The comparison goes through the getter, so assigning the current balance does no
			// write; in god mode the value compared is the fixed one.
			if (value == Coins)
				return;
			if (GodModeEnabled)
				return;
			service.SetInt("Coins", value);
		}
	}

	#endregion

	// CheatCodeItems
	#region CheatCodeItems

	public static bool GodModeEnabled
	{
		get { return service.GetBool("GodModeEnabled", defaultValue: false); }
		set { service.SetBool("GodModeEnabled", value); }
	}

	public static bool IsRegisteredUser
	{
		get { return service.GetBool("IsRegisteredUser", defaultValue: false); }
		set { service.SetBool("IsRegisteredUser", value); }
	}

	#endregion

	// Levels
	#region Levels

	public static int TotalAchievedStarCount
	{
		get { return service.GetInt("TotalAchievedStarCount", defaultValue: 0); }
		// The setter is private, so only SetLevelAchievedStarCount, which adds differences, and
		// the start-up recount change this total.
		private set { service.SetInt("TotalAchievedStarCount", value); }
	}

	public static int TotalGoldMedalCount
	{
		get { return service.GetInt("TotalGoldMedalCount", defaultValue: 0); }
		set { service.SetInt("TotalGoldMedalCount", value); }
	}

	public static bool IsFacebookCloudSaveEnabled
	{
		get { return service.GetBool("IsFacebookCloudSaveEnabled", false); }
		set { service.SetBool("IsFacebookCloudSaveEnabled", value); }
	}

	public static bool DebugLogEnabled
	{
		get
		{
			var logEnabled = false;
			return service.GetBool("DebugLogEnabled", defaultValue: logEnabled);
		}
		set
		{
			// The setter also switches Unity's global logger, but the getter only reports the
			// stored flag, so Unity logging follows the stored value only after something assigns
			// it.
			service.SetBool("DebugLogEnabled", value);
			Debug.unityLogger.logEnabled = value;
		}
	}

	public static float DebugDateTimeSecondsOffset
	{
		// The stored key differs from the property name; keep it as written so offsets that were
		// saved earlier still load.
		get { return service.GetFloat("DebugTimeSecondsOffset", 0); }
		set { service.SetFloat("DebugTimeSecondsOffset", value); }
	}

	#endregion

	// Equipment
	#region Equipment

	public static Plane SelectedPlane
	{
		get
		{
			// The plane is resolved from the stored name on the first read and kept in
			// selectedPlane for the rest of the run; later reads do not look at the store.
			if (selectedPlane == null)
			{
				selectedPlane = FindSelectedPlane();
			}
			return selectedPlane;
		}
		set
		{
			selectedPlane = value;
			// Persists the object's name, which FindSelectedPlane matches against when it resolves
			// the plane again after a restart.
			service.SetString("SelectedPlaneName", value.name);
		}
	}

	private static Plane selectedPlane;

	public static PlaneSkin SelectedPlaneSkin
	{
		get
		{
			// Resolved on the first read by asking the selected plane for the skin with the stored
			// keyword; after that, the cached skin is returned until the setter replaces it.
			if (selectedPlaneSkin == null)
			{
				var selectedPlane = SelectedPlane;
				var key = service.GetString("SelectedPlaneSkin");
				selectedPlaneSkin = selectedPlane.GetSkin(key);
			}
			return selectedPlaneSkin;
		}
		set
		{
			selectedPlaneSkin = value;
			// A null skin stores a null key, and the next resolve after a restart passes that key
			// to GetSkin.
			var key = value == null ? null : value.Title.Keyword;
			service.SetString("SelectedPlaneSkin", key);
		}
	}

	private static PlaneSkin selectedPlaneSkin;

	/// <summary>
	/// Both keys read through the cached getters, so using either one may trigger the first plane
	/// or skin resolve.
	/// </summary>
	public static string SelectedPlaneKey { get { return SelectedPlane.Title.Keyword; } }
	public static string SelectedPlaneSkinKey { get { return SelectedPlaneSkin == null ? null : SelectedPlaneSkin.Title.Keyword; } }

	public static string ProfileAvatarKey
	{
		get { return service.GetString("ProfileAvatar", null); }
		set { service.SetString("ProfileAvatar", value); }
	}

	public static string ProfileTitleKey
	{
		get { return service.GetString("ProfileTitle", null); }
		set { service.SetString("ProfileTitle", value); }
	}

	#endregion

	// Levels
	#region Levels

	public static bool SetLevelAchievedStarCount(string key, int achievedStarCount)
	{
		// Only an improvement is stored. With 1 star saved, a call with 3 adds 2 to
		// TotalAchievedStarCount, saves 3 and returns true; a later call with 2 returns false and
		// changes nothing.
		var currentScore = GetLevelAchievedStarCount(key);
		if (achievedStarCount <= currentScore)
			return false;
		TotalAchievedStarCount += achievedStarCount - currentScore;
		service.SetInt("Level " + key + " Score", achievedStarCount);
		return true;
	}

	public static int GetLevelAchievedStarCount(string key)
	{
		return service.GetInt("Level " + key + " Score", 0);
	}

	/// <summary>
	/// Derives the current amount from how far TimeTillFullFuel lies in the future, refilling at
	/// FuelRefillPerHour up to GetMaxFuel.
	/// </summary>
	public static float GetFuel(bool forceUpdate = false)
	{
		if (forceUpdate == false)
		{
			// Within FUEL_UPDATE_INTERVAL seconds of the last computation, the cached value is
			// returned without reading the store unless forceUpdate is set; TakeFuel and FillFuel
			// force it so the cache matches the time they just wrote.
			if (DateTime.Now.Subtract(lastFuelUpdateTime).TotalSeconds < FUEL_UPDATE_INTERVAL) // Prevent too many calculations
				return Mathf.Max(0, cachedFuel);
		}

		// The timestamp is taken before any branch, so the god-mode and full-tank paths also
		// restart the interval.
		lastFuelUpdateTime = DateTime.Now;

		var maxFuel = Monetization.Instance.GetMaxFuel();

		// God mode ignores the stored time and reports a full tank.
		if (GodModeEnabled == true) // Cheats, infinite fuel
		{
			cachedFuel = maxFuel;
			return cachedFuel;
		}

		var fuelRefillRate = Monetization.Instance.FuelRefillPerHour;
		var timeTillFullFuel = TimeTillFullFuel.Subtract(DateTime.Now);
		var hoursTillFullFuel = (float) timeTillFullFuel.TotalHours;

		// A missing key defaults to the current time read just before this DateTime.Now, which
		// gives zero or slightly negative hours and therefore a full tank either way.
		if (hoursTillFullFuel < 0)
		{
			cachedFuel = maxFuel;
			return maxFuel;
		}

		// Example: max 10, a refill rate of 2 per hour and a full-tank time 1.5 hours ahead give
		// 10 − 1.5 × 2 = 7.
		var fuelRechargeAmountPlusBuffer = hoursTillFullFuel * fuelRefillRate;
		var currentFuelAmount = maxFuel - fuelRechargeAmountPlusBuffer;

		// The cache keeps the unclamped value and the early-return path clamps it, so a full-tank
		// time further out than a whole refill reads as 0 on both paths.
		cachedFuel = currentFuelAmount;
		return Mathf.Max(0, currentFuelAmount);
	}

	/// <summary>
	/// Returns true without changing anything in god mode or with unlimited fuel. Otherwise it uses
	/// a freshly computed amount and returns false, leaving the store untouched, when that amount
	/// is below the request.
	/// </summary>
	public static bool TakeFuel(int amount)
	{
		// Fully payed iAP means unlimited fuel =)
		if (Persistence.GodModeEnabled == true || Monetization.Instance.HasUnlimitedFuel() == true)
			return true;

		// Check resources - non integer fuel values can cause failure
		var fuelAvailable = GetFuel(true);
		if (fuelAvailable - amount < 0)
		{
			return false;
		}

		var maxFuel = Monetization.Instance.GetMaxFuel();

		// Calculate target fuel amount
		var newAvailableFuel = Mathf.Min(maxFuel, fuelAvailable - amount);
		// The missing amount after the spend is turned into hours of refill. With max 10, 2 per
		// hour and 7 available, taking 3 leaves 4, so 6 is missing and the full time becomes now
		// plus 3 hours; the forced GetFuel then reads 10 − 3 × 2 = 4.
		var fuelObtained = maxFuel - newAvailableFuel;

		// Set time till full fuel again
		var hoursBeforeFullFuel = fuelObtained / Monetization.Instance.FuelRefillPerHour;
		var newTimeTillFullFuel = DateTime.Now.AddHours(hoursBeforeFullFuel);
		service.SetDateTime("TimeTillFullFuel", newTimeTillFullFuel);

		// Update cached fuel amount
		GetFuel(forceUpdate: true);

		return true;
	}

	public static void FillFuel()
	{
		// Setting the full-tank time to now makes GetFuel see no remaining hours, which means a
		// full tank; the forced call refreshes the cache at once.
		service.SetDateTime("TimeTillFullFuel", DateTime.Now);

		// Update cached fuel amount
		GetFuel(forceUpdate: true);
	}

	public static bool AddExperience(int experience)
	{
		var levelUp = false;
		ExperienceInLevel += experience;

		var experienceToNextLevel = GetLevelUpExperienceNeeded(ExperienceLevel);
		// Leftover experience carries into the next level, so one call can pass several levels;
		// the comparison is strict, so sitting exactly at the requirement does not level up. With
		// the requirements from GetLevelUpExperienceNeeded's example, 30 plus 400 at level 1
		// becomes 330 at level 2, then 48 at level 3.
		while (ExperienceInLevel > experienceToNextLevel)
		{
			ExperienceInLevel -= experienceToNextLevel;
			ExperienceLevel++;
			experienceToNextLevel = GetLevelUpExperienceNeeded(ExperienceLevel);

			// Report that the player leveled up
			levelUp = true;

			// Reset level up refuel handling
			IsLevelUpShown = false;
			IsLevelUpRefuelShown = false;

			// Runs once per level gained, so a call that passes three levels sends three level-up
			// events.
			Analytics.Service.DispatchExperienceLevelUp();
		}

		return levelUp;
	}

	public static void SetLevelTime(string key, float duration)
	{
		service.SetFloat("Level " + key + " Time", duration);
	}

	public static float GetLevelTime(string key)
	{
		string levelTimeKey = "Level " + key + " Time";
		// This checks PlayerPrefs directly. A level with no time entry gets float.MaxValue
		// written, so it reads as that value instead of the 0 default below.
		if (PlayerPrefs.HasKey(levelTimeKey) == false)
			SetLevelTime(key, float.MaxValue);

		return service.GetFloat(levelTimeKey, 0);
	}

	public static void SetLevelCompetitiveScore(string key, float score)
	{
		service.SetFloat("Level Competitive Score: " + key, score);
	}

	public static float GetLevelCompetitiveScore(string key)
	{
		return service.GetFloat("Level Competitive Score: " + key, -1000);
	}

	public static void SetLevelRunRecording(string key, string recording)
	{
		service.SetString("Level Run Recording: " + key, recording);
	}

	public static string GetLevelRunRecording(string key)
	{
		// With no stored run, null is returned.
		return service.GetString("Level Run Recording: " + key, null);
	}

	public static int GetLevelTimedFlushCount(string key)
	{
		// Timed and untimed flush counts for the same level live under separate keys.
		return service.GetInt("Level " + key + " Timed Flush Count", 0);
	}

	public static void SetLevelTimedFlushCount(string key, int flushCount)
	{
		service.SetInt("Level " + key + " Timed Flush Count", flushCount);
	}

	public static void SetLevelFlushCount(string levelKey, int flushCount)
	{
		service.SetInt("Level " + levelKey + " Flush Count", flushCount);
	}

	public static int GetLevelFlushCount(string levelKey)
	{
		return service.GetInt("Level " + levelKey + " Flush Count", 0);
	}

	#endregion

	// Experience
	#region Experience

	public static int ExperienceLevel
	{
		get { return service.GetInt("ExperienceLevel", 1); }
		set { service.SetInt("ExperienceLevel", value); }
	}

	public static int ExperienceInLevel
	{
		get { return service.GetInt("ExperienceInLevel", 0); }
		set { service.SetInt("ExperienceInLevel", value); }
	}

	public static float ExperienceLevelProgress
	{
		// No clamping is applied. The value reaches 1.0 when experience sits exactly at the
		// requirement, since AddExperience levels up only above it.
		get { return ExperienceInLevel / (float)GetLevelUpExperienceNeeded(ExperienceLevel); }
	}

	public static bool IsLevelUpShown
	{
		// Both flags default to true on a fresh store. AddExperience sets them to false on each
		// level-up, and only these setters set them back.
		get { return service.GetBool("IsLevelUpShown", true); }
		set { service.SetBool("IsLevelUpShown", value); }
	}

	public static bool IsLevelUpRefuelShown
	{
		get { return service.GetBool("IsLevelUpRefuelShown", true); }
		set { service.SetBool("IsLevelUpRefuelShown", value); }
	}

	#endregion

	// Competitive
	#region Competitive

	public static int CompetitiveLeagueStars
	{
		get { return service.GetInt("Competitive Stars", 0); }
		set { service.SetInt("Competitive Stars", value); }
	}

	public static DateTime CompetitiveServerDate
	{
		get { return service.GetDateTime("Competitive Server Date", default(DateTime)); }
		set { service.SetDateTime("Competitive Server Date", value); }
	}

	public static DateTime CompetitiveLastPlayedSeasonDate
	{
		get { return service.GetDateTime("Competitive Last Played Season", default(DateTime)); }
		set { service.SetDateTime("Competitive Last Played Season", value); }
	}

	public static bool CompetitiveSeasonEnded
	{
		get { return service.GetBool("Competitive Season Ended", false); }
		set { service.SetBool("Competitive Season Ended", value); }
	}

	public static bool CompetitiveSeasonNewPending
	{
		get { return service.GetBool("Competitive Is New Season Pending", false); }
		set { service.SetBool("Competitive Is New Season Pending", value); }
	}

	public static string LastPlayedCompetitiveLevelKey
	{
		get { return service.GetString("LastPlayedCompetitiveLevel", null); }
		set { service.SetString("LastPlayedCompetitiveLevel", value); }
	}

	public static int CompetitiveHighestStarsAllTime
	{
		// A default of −1 means no season has been recorded, so any stored season value of 0 or
		// more replaces it through SetCompetitiveSeasonHighestStars.
		get { return service.GetInt("Competitive Highest Stars All Time", -1); }
		private set { service.SetInt("Competitive Highest Stars All Time", value); }
	}

	public static int GetCompetitiveSeasonHighestStars(DateTime seasonDate)
	{
		// Season keys use GetCompetitiveSeasonKey's "<month>, <year>" form, and a season with no
		// entry reads −1.
		return service.GetInt("Competitive Highest Stars: " + GetCompetitiveSeasonKey(seasonDate), -1);
	}

	public static void SetCompetitiveSeasonHighestStars(DateTime seasonDate, int stars)
	{
		// The season value is written unconditionally, even when it is lower, but the all-time
		// value only ever rises.
		service.SetInt("Competitive Highest Stars: " + GetCompetitiveSeasonKey(seasonDate), stars);
		if (stars > CompetitiveHighestStarsAllTime)
			CompetitiveHighestStarsAllTime = stars;
	}

	#endregion

	// Leaderboards
	#region Leaderboards

	public static LevelLeaderboard.FilterMode LevelLeaderboardFilterMode
	{
		// Stored as the enum's integer value, so reordering FilterMode members changes what saved
		// settings mean.
		get { return (LevelLeaderboard.FilterMode)service.GetInt("LevelLeaderboardFilterMode", 0); }
		set { service.SetInt("LevelLeaderboardFilterMode", (int)value); }
	}

	#endregion

	// Upgrades
	#region Upgrades

	public static void SetUpgradeTimeout(Upgrade upgrade, int seconds)
	{
		string upgradeKey = "Upgrade Timeout: " + upgrade.Title.Keyword;
		// Stores an absolute expiry time, not a duration.
		var value = DateTime.Now.AddSeconds(seconds);
		service.SetDateTime(upgradeKey, value);
	}

	public static float GetUpgradeTimeout(Upgrade upgrade)
	{
		string upgradeKey = "Upgrade Timeout: " + upgrade.Title.Keyword;
		// Returns the seconds left, which are negative once the expiry has passed. An upgrade that
		// was never timed defaults to now and reads about zero.
		return (float)service.GetDateTime(upgradeKey, DateTime.Now).Subtract(DateTime.Now).TotalSeconds;
	}

	#endregion

	// Statistics
	#region Statistics

	public static void SetSurvivalCheckpoint(SurvivalStage stage)
	{
		// A null stage stores a null key, which the getter treats as no checkpoint.
		service.SetString("Survival Checkpoint", stage == null ? null : stage.Key);
	}

	public static SurvivalStage GetSurvivalCheckpoint()
	{
		var key = service.GetString("Survival Checkpoint");
		if (string.IsNullOrEmpty(key))
			return null;

		// Linear search by key over every stage; a saved key that matches no stage yields null.
		foreach (var stage in SurvivalStage.LoadAll())
			if (stage.Key == key)
				return stage;
		return null;
	}

	public static bool SubmitSurvivalHighscore(int score)
	{
		// Only a strictly higher score is saved; an equal score returns false.
		if (score <= GetSurvivalHighscore())
			return false;
		service.SetInt("Survival Highscore", score);
		return true;
	}

	public static int GetSurvivalHighscore()
	{
		return service.GetInt("Survival Highscore", 0);
	}

	public static void AddFlushCount(Plane plane, int flushCount)
	{
		// Flushes also accumulate in ReportRewardFiresFlushed, which ResetReportReward sets back
		// to zero.
		ReportRewardFiresFlushed += flushCount;
		AddPlaneStatistic("Flush Count", plane, flushCount);
	}

	public static int GetFlushCount(Plane plane = null)
	{
		return GetPlaneStatistic("Flush Count", plane);
	}

	public static void AddSurvivalCumulativeScore(Plane plane, int score)
	{
		AddPlaneStatistic("Survival Cumulative Score", plane, score);
	}

	public static int GetSurvivalCumulativeScore(Plane plane = null)
	{
		return GetPlaneStatistic("Survival Cumulative Score", plane);
	}

	public static void AddRevive(Plane plane, int revives)
	{
		AddPlaneStatistic("Revives", plane, revives);
	}

	public static int GetRevives(Plane plane = null)
	{
		return GetPlaneStatistic("Revives", plane);
	}

	public static void AddCompetitiveWin(Plane plane)
	{
		AddPlaneStatistic("CompetitiveWins", plane, 1);
	}

	public static int GetCompetitiveWins(Plane plane = null)
	{
		return GetPlaneStatistic("CompetitiveWins", plane);
	}

	public static void AddFlyDistance(Plane plane, float distance)
	{
		// Distances arrive as floats, but AddPlaneStatistic rounds each addition up, so five
		// additions of 0.2 add 5, not 1.
		AddPlaneStatistic("Fly Distance", plane, distance);
	}

	public static int GetFlyDistance(Plane plane = null)
	{
		return GetPlaneStatistic("Fly Distance", plane);
	}

	public static void AddBombGains(Plane plane, int gainCount)
	{
		AddPlaneStatistic("Bomb Gains", plane, gainCount);
	}

	public static int GetBombGains(Plane plane = null)
	{
		return GetPlaneStatistic("Bomb Gains", plane);
	}

	public static void AddSwimDistance(Plane plane, float distance)
	{
		AddPlaneStatistic("Swim Distance", plane, distance);
	}

	public static int GetSwimDistance(Plane plane = null)
	{
		return GetPlaneStatistic("Swim Distance", plane);
	}

	public static void AddAcrobaticFlushCount(Plane plane, int flushCount)
	{
		AddPlaneStatistic("Acrobatic Flush Count", plane, flushCount);
	}

	public static int GetAcrobaticFlushCount(Plane plane = null)
	{
		return GetPlaneStatistic("Acrobatic Flush Count", plane);
	}

	public static void AddDribbleCount(Plane plane, int dribbleCount)
	{
		AddPlaneStatistic("Dribble Count", plane, dribbleCount);
	}

	public static int GetDribbleCount(Plane plane = null)
	{
		return GetPlaneStatistic("Dribble Count", plane);
	}

	#endregion

	// Achievements
	#region Achievements

	public static void ConstructLevelPack(LevelPack pack)
	{
		service.SetBool("LevelPack Constructed: " + pack.Title.Keyword, true);
	}

	public static bool IsLevelPackConstructed(LevelPack pack)
	{
		return service.GetBool("LevelPack Constructed: " + pack.Title.Keyword, false);
	}

	#endregion

	// Rewards
	#region Rewards

	public static void BuyReward(IReward reward)
	{
		// Reduces to the keyword overload; IsRewardBought reads the same "Reward Bought: " prefix.
		BuyReward(reward.RewardTitle.Keyword);
	}

	public static void BuyReward(string rewardKey)
	{
		service.SetBool("Reward Bought: " + rewardKey, true);
	}

	public static bool IsRewardBought(IReward reward)
	{
		// A null reward counts as not bought instead of being looked up.
		if (reward == null)
			return false;

		return service.GetBool("Reward Bought: " + reward.RewardTitle.Keyword, false);
	}

	#endregion

	// Landmarks
	#region Landmarks

	public static void DiscoverLandmark(Landmark landmark)
	{
		service.SetBool("Landmark: " + landmark.Title.Keyword, true);
	}

	public static bool GetLandmarkDiscovered(Landmark landmark)
	{
		return service.GetBool("Landmark: " + landmark.Title.Keyword, false);
	}

	#endregion

	// Quests
	#region Quests

	public static void CompleteQuest(Quest quest)
	{
		SetQuestCompleted(quest, true);
	}

	public static void SetQuestCompleted(Quest quest, bool value)
	{
		// The key uses quest.ToString(), so any change to that text orphans stored completions.
		service.SetBool("Quest: " + quest.ToString(), value);
	}

	public static bool IsQuestCompleted(Quest quest)
	{
		return service.GetBool("Quest: " + quest.ToString(), false);
	}

	#endregion

	// Time
	#region Time

	public static void SetIntroductionCompletionTime(DateTime dateTime)
	{
		service.SetDateTime("Introduction Completed Time", dateTime);
	}

	public static float GetMinutesSinceIntroductionComplete()
	{
		// Without a stored completion time, the default is now and the result is about zero
		// minutes.
		var introCompletedTime = service.GetDateTime("Introduction Completed Time", DateTime.Now);
		var timeSinceIntro = DateTime.Now.Subtract(introCompletedTime);
		return (float)timeSinceIntro.TotalMinutes;
	}

	#endregion

	// Performance count
	#region Performance count

	public static void SetRewardAchievement(string name, bool value)
	{
		// The "Reward: " prefix is distinct from the "Reward Bought: " keys used by BuyReward, so
		// these flags are tracked separately.
		service.SetBool("Reward: " + name, value);
	}

	public static bool GetRewardAchievement(string name)
	{
		return service.GetBool("Reward: " + name, false);
	}

	public static void SetRewardShown(string name, bool value)
	{
		service.SetBool("Reward Shown: " + name, value);
	}

	public static bool GetRewardShown(string name)
	{
		return service.GetBool("Reward Shown: " + name, false);
	}

	public static void SetRewardVisited(string name, bool value)
	{
		service.SetBool("Reward Visited: " + name, value);
	}

	public static bool GetRewardVisited(string name)
	{
		return service.GetBool("Reward Visited: " + name, false);
	}

	public static void SetSurvivalThemeVisited(Theme visitedTheme, bool value)
	{
		// Keyed by the theme's name, so renaming a theme loses its visited flag.
		service.SetBool("Survival Theme Visited: " + visitedTheme.name, value);
	}

	public static bool GetSurvivalThemeVisited(Theme theme)
	{
		return service.GetBool("Survival Theme Visited: " + theme.name, false);
	}

	public static void VisitLevel(Level levelPrefab)
	{
		service.SetBool("Level " + levelPrefab.Key + " Visited", true);
	}

	public static bool IsLevelVisited(Level levelPrefab)
	{
		return service.GetBool("Level " + levelPrefab.Key + " Visited", false);
	}

	public static void VisitLevelPackStarsReward(LevelPack levelPack)
	{
		service.SetBool("LevelPack Reward " + levelPack.Title.Keyword + " Visited", true);
		// Visiting either the stars or the medals pack reward also completes the
		// VisitAnyPackReward quest.
		CompleteQuest(Quest.VisitAnyPackReward);
	}

	public static bool IsLevelPackStarsRewardVisited(LevelPack levelPack)
	{
		return service.GetBool("LevelPack Reward " + levelPack.Title.Keyword + " Visited", false);
	}

	public static void VisitLevelPackMedalsReward(LevelPack levelPack)
	{
		service.SetBool("LevelPack Medals Reward " + levelPack.Title.Keyword + " Visited", true);
		CompleteQuest(Quest.VisitAnyPackReward);
	}

	public static bool IsLevelPackMedalsRewardVisited(LevelPack levelPack)
	{
		return service.GetBool("LevelPack Medals Reward " + levelPack.Title.Keyword + " Visited", false);
	}

	public static void AddSurvivalStartCount()
	{
		// Read, increment and write; the starting value comes from the service's default for an
		// absent key.
		service.SetInt("Survival Start Count", GetSurvivalStartCount() + 1);
	}

	public static int GetSurvivalStartCount()
	{
		return service.GetInt("Survival Start Count");
	}

	public static int ReportRewardFiresFlushed
	{
		get { return service.GetInt("Report Reward Fires Flushed", 0); }
		set { service.SetInt("Report Reward Fires Flushed", value); }
	}

	public static bool IsReportRewardPlanned()
	{
		// DateTime.MinValue is the stored marker for no planned report reward.
		return GetReportRewardNotificationTime() != DateTime.MinValue;
	}

	public static DateTime GetReportRewardNotificationTime()
	{
		return service.GetDateTime("ReportRewardNotificationTime", DateTime.MinValue);
	}

	public static void SetReportRewardNotificationTime(DateTime dateTime)
	{
		service.SetDateTime("ReportRewardNotificationTime", dateTime);
	}

	public static void ResetReportReward()
	{
		// Zeroes the flush count and writes the MinValue marker so IsReportRewardPlanned turns
		// false, then has LocalNotificationManager reschedule.
		ReportRewardFiresFlushed = 0;
		service.SetDateTime("ReportRewardNotificationTime", DateTime.MinValue);
		LocalNotificationManager.Reschedule();
	}

	public static bool CanCollectReportReward()
	{
		if (IsReportRewardPlanned() == false)
			return false;

		if (ReportRewardFiresFlushed < 0)
			return false;

		// The reward becomes collectable relative to the notification time. With a notification at
		// time T, a notification offset of 2 and a collectable offset of 1, it opens once now
		// passes T − 1 hour.
		var time = GetReportRewardNotificationTime()
				.AddHours(-Monetization.Instance.ReportRewardNotificationTimeOffset)
				.AddHours(Monetization.Instance.ReportRewardCollectableTimeOffset);
		return time.Subtract(DateTime.Now).TotalHours < 0;
	}

	#endregion

	public static int GetLevelUpExperienceNeeded(int level)
	{
		// Floor of base × level^factor. With a base of 100 and a factor of 1.5, levels 1, 2 and 3
		// need 100, 282 and 519.
		return Mathf.FloorToInt(Experience.Instance.RequiredExperiencePerLevel
			* Mathf.Pow(level, Experience.Instance.RequiredExperienceIncrementFactorPerLevel));
	}

	#region Missions

	public static bool IsMissionsInitialized
	{
		get { return service.GetBool("IsMissionsInitialized", defaultValue: false); }
		set { service.SetBool("IsMissionsInitialized", value); }
	}

	public static List<MissionType> MissionQueue
	{
		get
		{
			// Each read builds a new list, so edits to it are not saved until the list is assigned
			// back.
			var queue = new List<MissionType>();
			var keys = service.GetString("MissionQueue").Split(new char[] { ',' });
			foreach (var key in keys)
			{
				// Entries that MissionType.Find cannot resolve are dropped, so stale keys
				// disappear from the queue on the next write.
				var missionType = MissionType.Find(key);
				if (missionType != null)
					queue.Add(missionType);
			}
			return queue;
		}
		set
		{
			// Joins keys with commas and no trailing separator, so keys a, b and c become "a,b,c".
			string text = string.Empty;
			for (int i = 0; i < value.Count; i++)
			{
				text += value[i].Key;
				if (i < value.Count - 1)
					text += ",";
			}
			service.SetString("MissionQueue", text);
		}
	}

	/// <summary>
	/// The number of missions that have been started in game.
	/// </summary>
	/// <value>Missions Started Count</value>
	public static int MissionsStartedCount
	{
		get { return service.GetInt("MissionsStartedCount", defaultValue: 0); }
		set { service.SetInt("MissionsStartedCount", value); }
	}

	public static bool IsMissionSlotActive(int slotIndex)
	{
		// Mission slot data is keyed by appending the slot index to each prefix.
		return service.GetBool("MissionSlot Active: " + slotIndex, defaultValue: false);
	}

	public static void SetMissionSlotActive(int slotIndex, bool value)
	{
		service.SetBool("MissionSlot Active: " + slotIndex, value);
	}

	public static MissionType GetMissionType(int slotIndex)
	{
		var key = service.GetString("MissionSlot Mission: " + slotIndex, null);
		// A null or empty stored key returns null without a lookup.
		if (string.IsNullOrEmpty(key))
			return null;
		return MissionType.Find(key);
	}

	public static void SetMissionType(int slotIndex, MissionType missionType)
	{
		var key = missionType == null ? null : missionType.Key;
		service.SetString("MissionSlot Mission: " + slotIndex, key);
	}

	public static string GetMissionProgressData(int slotIndex)
	{
		return service.GetString("Mission ProgressData: " + slotIndex, null);
	}

	public static void SetMissionProgressData(int slotIndex, string progressData)
	{
		service.SetString("Mission ProgressData: " + slotIndex, progressData);
	}

	public static bool IsMissionRewardDoubled(int slotIndex)
	{
		return service.GetBool("Mission Reward Doubled: " + slotIndex, false);
	}

	public static void SetMissionRewardDoubled(int slotIndex, bool isDoubled)
	{
		service.SetBool("Mission Reward Doubled: " + slotIndex, isDoubled);
	}

	public static void SetMissionRespawnTime(int slotIndex, DateTime respawnTime)
	{
		service.SetDateTime("Mission Respawn: " + slotIndex, respawnTime);
	}

	public static DateTime GetMissionRespawnTime(int slotIndex)
	{
		// A slot that was never given a respawn time reads DateTime.MinValue.
		return service.GetDateTime("Mission Respawn: " + slotIndex, DateTime.MinValue);
	}

	public static bool IsMissionVisited(int slotIndex)
	{
		return service.GetBool("Mission Visited: " + slotIndex, false);
	}

	public static void SetMissionVisited(int slotIndex, bool isVisited)
	{
		service.SetBool("Mission Visited: " + slotIndex, isVisited);
	}

	public static int CompletedMissionsCount
	{
		get { return service.GetInt("Completed Missions", 0); }
		set { service.SetInt("Completed Missions", value); }
	}

	#endregion

	#region NPC Chat

	public static string   DisplayName
	{
		get { return service.GetString("DisplayName", null); }
		set { service.SetString("DisplayName", value); }
	}

	#endregion

	#region Suggesting another plane

	public static void AddLevelFailLog(Level levelPrefab, bool isCrash)
	{
		// Overwritten on every fail, so only the kind of the latest fail is kept.
		service.SetBool("Level Fail Log IsCrash", isCrash);

		var logCount = 0;
		// Counts consecutive fails on one level. Failing A twice gives 2; a fail on B switches the
		// key, clears hasShownPlaneOffer and restarts the count at 1.
		if (service.GetString("Level Fail Log Key") != levelPrefab.Key)
		{
			service.SetString("Level Fail Log Key", levelPrefab.Key);
			ResetPlaneOfferShown();
		}
		else
		{
			logCount = service.GetInt("Level Fail Log Count");
		}

		service.SetInt("Level Fail Log Count", logCount + 1);
	}

	public static void ResetLevelFailLog()
	{
		service.SetInt("Level Fail Log Count", 0);
	}

	public static void ResetPlaneOfferShown()
	{
		hasShownPlaneOffer = false;
	}

	/// <summary>
	/// Held only in memory, so it also resets whenever the game starts again.
	/// </summary>
	private static bool hasShownPlaneOffer;

	public static Plane GetLevelFailLogPlaneSuggestion(Level levelPrefab)
	{
		// Each gate returns null: a different level, too few consecutive fails, the PlaySurvival
		// quest not completed, or an offer already shown since the last reset.
		if (service.GetString("Level Fail Log Key") != levelPrefab.Key)
			return null;
		if (service.GetInt("Level Fail Log Count") < Monetization.Instance.LevelFailsBeforeShowingPlaneOffer)
			return null;
		if (IsQuestCompleted(Quest.PlaySurvival) == false)
			return null;
		if (hasShownPlaneOffer == true)
			return null;

		// Fewer than 3 stars counts as unfinished; a finished level still qualifies while its time
		// trials are unlocked.
		var hasNotFinishedLevel = GetLevelAchievedStarCount(levelPrefab.Key) < 3;
		var isTimeTrial = levelPrefab.IsTimeTrialsUnlocked(true);
		var crash = service.GetBool("Level Fail Log IsCrash");
		var isCaveTheme = false;
		if (levelPrefab.Theme != null && levelPrefab.Theme.ThemeGroup != null)
			isCaveTheme = levelPrefab.Theme.ThemeGroup.IsCave;

		if (hasNotFinishedLevel == false && isTimeTrial == false)
			return null;

		// Decide plane group and metric to look at
		var groupToSearchFor = PlaneType.TypeGroup.None;
		var metricToComparePlanesBy = PlaneStatisticMetric.Speed;
		// A crash picks Agile and Agility in cave themes, or Allround and Speed elsewhere; an
		// unfinished level picks Filler and Fill; otherwise Speedy and Speed.
		if (crash == true)// Allround or agile plane
		{
			if (isCaveTheme == true)
			{
				groupToSearchFor = PlaneType.TypeGroup.Agile;
				metricToComparePlanesBy = PlaneStatisticMetric.Agility;
			}
			else
			{
				groupToSearchFor = PlaneType.TypeGroup.Allround;
				metricToComparePlanesBy = PlaneStatisticMetric.Speed;
			}
		}
		else if (hasNotFinishedLevel == true) // Best filler plane
		{
			groupToSearchFor = PlaneType.TypeGroup.Filler;
			metricToComparePlanesBy = PlaneStatisticMetric.Fill;
		}
		else // Time-trial - best speedy plane
		{
			groupToSearchFor = PlaneType.TypeGroup.Speedy;
			metricToComparePlanesBy = PlaneStatisticMetric.Speed;
		}

		// Find best plane from metric
		var maxPlaneMetricValue = 0f;
		// The first pass finds the best value of the chosen metric among unlocked planes in every
		// bundle, starting from 0.
		foreach (var bundle in PlaneBundleLibrary.Instance.Bundles)
		{
			foreach (var plane in bundle.Planes)
			{
				if (RewardHelper.IsUnlocked(plane) == false)
					continue;
				maxPlaneMetricValue = Mathf.Max(plane.Stats.GetMetricValue(metricToComparePlanesBy), maxPlaneMetricValue);
			}
		}

		// Identify best, locked plane
		Plane bestLockedPlane = null;
		// The second pass covers only unlocked bundles and keeps a plane that is unlocked or
		// buyable and matches or beats that best value. Later matches replace earlier ones, so the
		// last qualifying plane in bundle order wins.
		foreach (var bundle in PlaneBundleLibrary.Instance.Bundles)
		{
			if (RewardHelper.IsUnlocked(bundle) == false)
				continue;

			foreach (var plane in bundle.Planes)
			{
				var isWorseThanExistingLockedPlane = bestLockedPlane != null && RewardHelper.IsUnlocked(bestLockedPlane) == false;
				// When searching Allround, Agile planes also qualify, but only until a locked
				// plane has been chosen.
				var isAlternativeToAllround = isWorseThanExistingLockedPlane == false && groupToSearchFor == PlaneType.TypeGroup.Allround && plane.PlaneType.Group == PlaneType.TypeGroup.Agile;
				if (plane.PlaneType.Group != groupToSearchFor && isAlternativeToAllround == false)
					continue; // Not matching group search

				var isUnlocked = RewardHelper.IsUnlocked(plane) || RewardHelper.IsBuyable(plane);
				var isBestPlaneToSuggest = plane.Stats.GetMetricValue(metricToComparePlanesBy) >= maxPlaneMetricValue;
				if (isUnlocked == true && isBestPlaneToSuggest == true)
					bestLockedPlane = plane;
			}
		}

		// A plane the player already owns is not offered; otherwise the offer is marked shown
		// before the plane is returned.
		if (RewardHelper.IsUnlocked(bestLockedPlane) == true)
			return null;

		hasShownPlaneOffer = true;
		return bestLockedPlane;
	}

	#endregion

	#region In-App Purchases

	public static string GetCachedLocalizedPrice(InAppPurchases.ProductID productID, bool showQuestionmarksOnFail = false)
	{
		// Used only while no price has been cached for the product.
		var fallbackText = showQuestionmarksOnFail == true ? "???" : Localization.GetTranslation("iap-unavailable");
		return service.GetString("IAP Localized Price: " + productID.ToString(), fallbackText);
	}

	public static void SetCachedLocalizedPrice(InAppPurchases.ProductID productID, string localizedPrice)
	{
		service.SetString("IAP Localized Price: " + productID.ToString(), localizedPrice);
	}

	#endregion

	#region Private Methods

	static void AddPlaneStatistic(string name, Plane plane, float value)
	{
		// Rounds up before adding, so 2.1 adds 3.
		var intValue = Mathf.CeilToInt(value);

		// The global total always grows, and the per-plane total grows too when a plane is given,
		// so the global figure includes additions made with a null plane.
		var total = GetPlaneStatistic(name, null);
		service.SetInt(name, total + intValue);
		if (plane != null)
		{
			var planeTotal = GetPlaneStatistic(name, plane);
			service.SetInt(name + " Plane: " + plane.Title.Keyword, planeTotal + intValue);
		}
	}

	static int GetPlaneStatistic(string name, Plane plane)
	{
		if (plane == null)
			return service.GetInt(name, 0);
		return service.GetInt(name + " Plane: " + plane.Title.Keyword, 0);
	}

	static Plane FindSelectedPlane()
	{
		// If no plane found, return the default plane
		var savedPlaneName = service.GetString("SelectedPlaneName", string.Empty);
		// With no saved name, the default plane wins. If there is none, an error is logged and the
		// loop below takes the first unlocked plane and saves it through SelectedPlane.
		if (string.IsNullOrEmpty(savedPlaneName))
		{
			var defaultPlane = Plane.GetDefault();
			if (defaultPlane != null)
				return defaultPlane;
			Debug.LogError("Can't find default plane! Assign one plane as default.");
		}

		// The fallback is the first plane in LoadAll order, whether it is unlocked or not, and it
		// is not written back.
		var lastUnlockedPlane = new List<Plane>(Plane.LoadAll())[0];

		// Only unlocked planes can match, so a saved plane that is locked ends in the warning and
		// the fallback.
		foreach (var tmpPlane in Plane.LoadAll())
		{
			if (RewardHelper.IsUnlocked(tmpPlane) == false)
				continue;

			// Return saved plane if found
			if (tmpPlane.name == savedPlaneName)
				return tmpPlane;

			// If no plane has been selected, take this plane as selected
			if (string.IsNullOrEmpty(savedPlaneName))
			{
				SelectedPlane = tmpPlane;
				return tmpPlane;
			}
		}

		// If saved plane not found, don't save to PlayerPrefs - the plane might become un-hidden later
		Debug.LogWarning("Could not find unlocked plane. Name of selected plane: '" + savedPlaneName + "'");
		return lastUnlockedPlane;
	}

	static void CalculateTotalAchievedStarsAndMedalsCount()
	{
		var totalAchievedStarCount = 0;
		var totalGoldMedalCount = 0;
		foreach (var pack in LevelPack.LoadAll())
		{
			foreach (var level in pack.Levels)
			{
				totalAchievedStarCount += GetLevelAchievedStarCount(level.Key);
				// Each level whose persisted time medal is gold adds one.
				if (level.GetPersistenceTimeMedal() == TimeMedal.Gold)
					totalGoldMedalCount++;
			}
		}
		TotalAchievedStarCount = totalAchievedStarCount;
		TotalGoldMedalCount = totalGoldMedalCount;
	}

	public static IEnumerable<CompetitiveCareerHistory> GetCompetitiveCareerHistory()
	{
		var competitiveCareerHistories = new List<CompetitiveCareerHistory>();

		// History starts at the first possible season
		var date = new DateTime(2018, 1, 1);
		// Visits the first of each month from a fixed first season while it is earlier than
		// ServerDate minus one month. Months with no entry are skipped, and Reverse puts the
		// newest first.
		var endDate = Competitive.ServerDate.AddMonths(-1); // Current season doesn't count as *history*

		// Load all the stats and construct keys
		while (date < endDate)
		{
			var history = GetCompetitiveCareerHistory(date.Month, date.Year);
			if (history != null)
				competitiveCareerHistories.Add(history);
			date = date.AddMonths(1);
		}
		competitiveCareerHistories.Reverse();

		return competitiveCareerHistories;
		
	}

	static CompetitiveCareerHistory GetCompetitiveCareerHistory(int month, int year)
	{
		// The "<month>/<year>" form here is separate from the "<month>, <year>" keys of
		// GetCompetitiveSeasonKey.
		var key = "Competitive History " + month + "/" + year;
		var stars = service.GetInt(key, -999);
		// −999 marks a month with no stored history.
		if (stars == -999)
			return null;
		return new CompetitiveCareerHistory(month, year, stars);
	}

	static string GetCompetitiveSeasonKey(DateTime seasonDate)
	{
		return seasonDate.Month.ToString() + ", " + seasonDate.Year.ToString();
	}

	public static void SetCompetitiveCareerHistory(CompetitiveCareerHistory history)
	{
		service.SetInt("Competitive History " + history.Month + "/" + history.Year, history.Stars);
	}

	public static bool GetNotificationEnabled(LocalNotificationManager.Notification notification)
	{
		// Notifications count as enabled until they are explicitly turned off; the key uses
		// notification.ToString().
		return service.GetBool("NotificationEnabled: " + notification.ToString(), true);
	}

	public static void SetNotificationEnabled(LocalNotificationManager.Notification notification, bool enabled)
	{
		service.SetBool("NotificationEnabled: " + notification.ToString(), enabled);
	}

	#endregion

	/// <summary>
	/// The single backing store for this class; only DeleteAll and GetLevelTime's key check go to
	/// PlayerPrefs directly.
	/// </summary>
	private static readonly IPersistenceService service = new PlayerPrefsPersistenceService();
	/// <summary>
	/// Last fuel computed by GetFuel, kept unclamped; readers get it clamped at zero.
	/// </summary>
	private static float cachedFuel;
	/// <summary>
	/// Measured in seconds, since GetFuel compares it with TotalSeconds.
	/// </summary>
	private const float FUEL_UPDATE_INTERVAL = 5;
	/// <summary>
	/// Starting at MinValue makes the first GetFuel call compute instead of returning the unset
	/// cache.
	/// </summary>
	private static DateTime lastFuelUpdateTime = DateTime.MinValue;
}
