/*
 * Turns game happenings into DeltaDNA analytics events behind the IAnalyticsService interface.
 * Initialize has to run first: it loads the SDK configuration from a resource, picks the
 * environment from the build type and starts the SDK. Each Dispatch method builds a GameEvent or
 * Transaction, adds its own parameters, and passes it to SendEvent. SendEvent appends a shared
 * block of player progress values read from Persistence, logs the JSON in debug builds, and
 * records the event. DispatchUIScreenOpened stores the current screen for later focus events, and
 * DispatchGameInitialized stores the advertising identifier; run, ad and survival events share
 * small builder helpers.
 */
using UnityEngine;

public class DeltaDNAAnalyticsService : IAnalyticsService
{
	private const bool DEBUG_LOG_DEFAULT = true;

	/// <summary>
	/// Last screen category passed to DispatchUIScreenOpened. Until a screen opens it holds the
	/// enum's default value, and DispatchGameFocusChanged reports that value.
	/// </summary>
	private Analytics.ScreenCategory currentScreenCategory;

	/// <summary>
	/// Last screen name passed to DispatchUIScreenOpened and reported by focus events. It starts as
	/// ScreenName.NONE.
	/// </summary>
	private System.IConvertible currentScreenName;

	/// <summary>
	/// Sent with gameInitialized. It stays "UNKNOWN" until DispatchGameInitialized gets a callback,
	/// or becomes "UNSUPPORTED" when the platform refuses the request.
	/// </summary>
	private string advertisingIdentifier;

	public DeltaDNAAnalyticsService()
	{
		// Seeded so that DispatchGameFocusChanged can call ToString on it before any screen has
		// opened; a null here would throw there.
		currentScreenName = Analytics.ScreenName.NONE;
		advertisingIdentifier = "UNKNOWN";
	}

	public void Initialize()
	{
		// Only warnings and errors from the SDK reach the log.
		DeltaDNA.DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.WARNING);
		DeltaDNA.DDNA.Instance.ClientVersion = "1.0.0";
		string urlPostfix = null;
		DeltaDNA.Configuration dDNAConfiguration = GetDeltaDNAConfiguration();
		// Overrides any environmentKey read from the resource file: debug builds use 0 and all
		// other builds use 1.
		dDNAConfiguration.environmentKey = ((!PriteTixBuildParameters.DEBUG_BUILD) ? 1 : 0);
		// The configuration has to be fully built before this call, because the SDK starts with it
		// here.
		DeltaDNA.DDNA.Instance.StartSDK(dDNAConfiguration, urlPostfix);
		// The user ID is read after StartSDK, so it shows the ID of the running SDK instance.
		string message = FFLogger.Get("DDNA initialized with userID: " + DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID, FFLogType.Analytics);
		Debug.Log(message);
	}

	private DeltaDNA.Configuration GetDeltaDNAConfiguration()
	{
		// Looks for a TextAsset named ddna_configuration under a Resources folder and deserializes
		// it as XML with a root element named "configuration". When the asset is absent, a default
		// Configuration is returned. Malformed XML makes XmlSerializer throw, and the exception
		// leaves Initialize before StartSDK runs.
		Object @object = Resources.Load("ddna_configuration", typeof(TextAsset));
		DeltaDNA.Configuration result;
		if (@object != null)
		{
			using (System.IO.StringReader textReader = new System.IO.StringReader((@object as TextAsset).text))
			{
				using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(textReader))
				{
					result = (new System.Xml.Serialization.XmlSerializer(typeof(DeltaDNA.Configuration), new System.Xml.Serialization.XmlRootAttribute("configuration")).Deserialize(xmlReader) as DeltaDNA.Configuration);
				}
			}
		}
		else
		{
			result = new DeltaDNA.Configuration();
		}
		return result;
	}

	public void Prewarm()
	{
		// Creates a Product and throws it away at once. Its only effect is whatever constructing
		// the first Product does.
		new DeltaDNA.Product();
	}

	public void DispatchBrokenEvent(string payload)
	{
		// Goes through SendEvent like every other event, so it also carries the progress
		// parameters from AddProgress.
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("brokenEvent");
		gameEvent.AddParam("info", "This event is broken on purpose to check if it pops up in the DeltaDNA debug panel.");
		gameEvent.AddParam("payload", payload);
		SendEvent(gameEvent);
	}

	public void DispatchGameInitialized()
	{
		// The send is wrapped in a delegate so that the async callback path and the unsupported
		// path both send the same event after setting advertisingIdentifier.
		System.Action sendGameInitializedEvent = delegate
		{
			DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("gameInitialized");
			gameEvent.AddParam("advertisingID", advertisingIdentifier);
			SendEvent(gameEvent);
		};
		// Unity returns false when the platform cannot supply an advertising identifier. Otherwise
		// the callback runs later, so gameInitialized is sent after this method has returned. Only
		// the identifier is stored; trackingEnabled and error are not used.
		bool flag = UnityEngine.Application.RequestAdvertisingIdentifierAsync(delegate(string advertisingId, bool trackingEnabled, string error)
		{
			advertisingIdentifier = advertisingId;
			sendGameInitializedEvent();
		});
		if (!flag)
		{
			advertisingIdentifier = "UNSUPPORTED";
			sendGameInitializedEvent();
		}
	}

	public void DispatchUIScreenOpened(Analytics.ScreenCategory screenCategory, System.IConvertible screenName)
	{
		// The screen is stored before sending, so later gameFocusIn/gameFocusOut events report
		// this screen until another one opens.
		currentScreenCategory = screenCategory;
		currentScreenName = screenName;
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("uiScreenShow");
		gameEvent.AddParam("screenCategory", screenCategory.ToString());
		gameEvent.AddParam("screenName", screenName.ToString());
		SendEvent(gameEvent);
	}

	public void DispatchUIScreenOpenedLockedPlane(PlaneSkin planeSkin)
	{
		// The enum concatenates by its name. For example, a skin keyword "JET" gives the screen
		// name "LOCKED_PLANE_JET", passed on as a string, which is an IConvertible.
		string screenName = Analytics.ScreenName.LOCKED_PLANE + "_" + planeSkin.Title.Keyword;
		DispatchUIScreenOpened(Analytics.ScreenCategory.RUN_START, screenName);
	}

	public void DispatchUIScreenOpenedLeaderboard(Analytics.ScreenName screen, Level levelPrefab)
	{
		// string.Concat turns the enum into its name, so the screen name has the form
		// "<screen>_<level PackRelatedKey>".
		string screenName = string.Concat(screen, "_", levelPrefab.PackRelatedKey);
		DispatchUIScreenOpened(Analytics.ScreenCategory.LEADERBOARD, screenName);
	}

	public void DispatchUIScreenOpenedUpgradeInfo(Upgrade upgrade, bool isActive)
	{
		// Active upgrades report UPGRADE_INSPECT_ACTIVE and inactive ones report UPGRADE_INSPECT,
		// each followed by "_" and the upgrade keyword.
		Analytics.ScreenName currentScreen = (!isActive) ? Analytics.ScreenName.UPGRADE_INSPECT : Analytics.ScreenName.UPGRADE_INSPECT_ACTIVE;
		string screenName = string.Concat(currentScreen, "_", upgrade.Title.Keyword);
		DispatchUIScreenOpened(Analytics.ScreenCategory.SURVIVAL, screenName);
	}

	public void DispatchUIScreenOpenedUpgradesFull(Upgrade upgrade)
	{
		Analytics.ScreenName currentScreen = Analytics.ScreenName.UPGRADES_FULL;
		string screenName = string.Concat(currentScreen, "_", upgrade.Title.Keyword);
		DispatchUIScreenOpened(Analytics.ScreenCategory.SURVIVAL, screenName);
	}

	public void DispatchUIClicked(Analytics.ScreenCategory targetScreenCategory, System.IConvertible targetScreenName, System.IConvertible currentScreenName)
	{
		// Does not change the stored current screen. The third parameter shadows the field of the
		// same name, so linkLocation comes from the caller and not from the field.
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("uiClick");
		gameEvent.AddParam("targetScreenCategory", targetScreenCategory.ToString());
		gameEvent.AddParam("targetScreenName", targetScreenName.ToString());
		gameEvent.AddParam("linkLocation", currentScreenName.ToString());
		SendEvent(gameEvent);
	}

	public void DispatchUIClickedOutOfGame(Analytics.ScreenName currentScreenName, string targetLocation)
	{
		// linkLocation is the enum name of the screen passed in, and linkTarget is the raw target
		// string.
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("uiClickOut");
		gameEvent.AddParam("linkLocation", currentScreenName.ToString());
		gameEvent.AddParam("linkTarget", targetLocation);
		SendEvent(gameEvent);
	}

	public void DispatchUISettingChanged(Analytics.SettingName settingName, System.IConvertible newValue)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("uiSettingSet");
		gameEvent.AddParam("settingName", settingName.ToString());
		gameEvent.AddParam("settingNewValue", newValue.ToString());
		SendEvent(gameEvent);
	}

	public void DispatchUICinematicSkip()
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("introSkip");
		SendEvent(gameEvent);
	}

	public void DispatchTransaction(Transaction transaction, TransactionType transactionType)
	{
		// The received side lists every received item by name, type and count.
		DeltaDNA.Product receivedItemsProduct = new DeltaDNA.Product();
		foreach (TransactionItem item in transaction.ReceivedItems)
		{
			receivedItemsProduct.AddItem(item.ItemName.ToString(), item.ItemType.ToString(), item.ItemCount);
		}
		// Coins are added when any were received, or when no items were received, so the received
		// product is never empty. For example, 0 coins and no items still adds a COINS entry of 0,
		// while 0 coins with one item adds only the item.
		if (transaction.ReceivedCoins > 0 || System.Linq.Enumerable.ToList<TransactionItem>(transaction.ReceivedItems).Count == 0)
		{
			receivedItemsProduct.AddVirtualCurrency("COINS", "SOFT", transaction.ReceivedCoins);
		}
		// The spent side can carry a real-money price, spent coins, both, or neither.
		DeltaDNA.Product realMoneyProduct = new DeltaDNA.Product();
		if (transaction.PurchasedProduct != null)
		{
			string isoCurrencyCode = transaction.PurchasedProduct.metadata.isoCurrencyCode;
			// The localized price is converted into the integer amount the SDK takes for that ISO
			// currency code before being set as real currency.
			int cost = DeltaDNA.Product<DeltaDNA.Product>.ConvertCurrency(isoCurrencyCode, transaction.PurchasedProduct.metadata.localizedPrice);
			realMoneyProduct.SetRealCurrency(isoCurrencyCode, cost);
		}
		// Spent coins are only listed when positive; a zero spend adds no virtual currency entry.
		if (transaction.SpentCoins > 0)
		{
			realMoneyProduct.AddVirtualCurrency("COINS", "SOFT", transaction.SpentCoins);
		}
		DeltaDNA.Transaction transactionEvent = new DeltaDNA.Transaction(transaction.Name.ToString(), transactionType.ToString(), receivedItemsProduct, realMoneyProduct);
		// Receipt fields are attached only for a purchased product that has a receipt; coin-only
		// transactions are sent without them.
		AddTransactionValidationAndroid(transactionEvent, transaction);

		SendEvent(transactionEvent);
	}

	public void DispatchExperienceLevelUp()
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("levelUp");
		SendEvent(gameEvent);
	}

	public void DispatchPlaneUnlocked(Plane plane)
	{
		// Unlock events name the item by its title keyword. The avatar and title unlocks below use
		// Key instead.
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockPlane");
		gameEvent.AddParam("planeName", plane.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchSkinUnlocked(PlaneSkin skin)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockSkin");
		gameEvent.AddParam("skinName", skin.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchUpgradeUnlocked(Upgrade upgrade)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockUpgrade");
		gameEvent.AddParam("upgradeName", upgrade.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchPlaneBundleUnlocked(PlaneBundle planeBundle)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockItemPack");
		gameEvent.AddParam("bundleName", planeBundle.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchProfileAvatarUnlocked(ProfileAvatar avatar)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockProfileAvatar");
		// Avatars and profile titles are identified by Key rather than a title keyword.
		gameEvent.AddParam("avatarName", avatar.Key);
		SendEvent(gameEvent);
	}

	public void DispatchProfileTitleUnlocked(ProfileTitle title)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockProfileTitle");
		gameEvent.AddParam("titleName", title.Key);
		SendEvent(gameEvent);
	}

	public void DispatchLevelPackDiscovery(LevelPack levelPack)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("discoverPack");
		gameEvent.AddParam("packName", levelPack.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchLevelUnlocked(Level level)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("unlockLevel");
		gameEvent.AddParam("levelName", level.PackRelatedKey);
		SendEvent(gameEvent);
	}

	public void DispatchFuelRefilled(Analytics.FuelRefillReason refillReason)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("fuelRefill");
		// The refill reason is sent as the enum's name.
		gameEvent.AddParam("refillReason", refillReason.ToString());
		SendEvent(gameEvent);
	}

	public void DispatchFuelNeeded()
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("fuelNeeded");
		SendEvent(gameEvent);
	}

	public void DispatchUpgradeActivated(Upgrade upgrade)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("activateUpgrade");
		gameEvent.AddParam("upgradeName", upgrade.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchUpgradeDeactivated(Upgrade upgrade)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("deactivateUpgrade");
		gameEvent.AddParam("upgradeName", upgrade.Title.Keyword);
		SendEvent(gameEvent);
	}

	public void DispatchTutorialRunStarted()
	{
		// Tutorial runs carry only the shared runStart fields from CreateRunStartedEvent.
		DeltaDNA.GameEvent gameEvent = CreateRunStartedEvent(Analytics.PlayMode.TUTORIAL);
		SendEvent(gameEvent);
	}

	public void DispatchTutorialRunEnded(Analytics.RunResult result, RunPerformanceRecorder performanceRecording, float duration, int flushCount)
	{
		DeltaDNA.GameEvent gameEvent = CreateRunEndedEvent(Analytics.PlayMode.TUTORIAL, result, performanceRecording, duration, flushCount);
		SendEvent(gameEvent);
	}

	public void DispatchLevelRunStarted(Level level)
	{
		DeltaDNA.GameEvent gameEvent = CreateRunStartedEvent(Analytics.PlayMode.LEVEL);
		// A level without a pack still gets a runStart, just without packName. The matching runEnd
		// below is not sent for such levels.
		if (level.Pack != null)
		{
			gameEvent.AddParam("packName", level.Pack.Title.Keyword);
		}
		gameEvent.AddParam("levelName", level.PackRelatedKey);
		SendEvent(gameEvent);
	}

	public void DispatchLevelRunEnded(Analytics.RunResult result, Level levelInstance, LevelRunData levelRun, RunPerformanceRecorder performanceRecording, int runDistancePercentage, bool isTimed = false)
	{
		// Returns without sending anything when the level has no pack or there is no run data.
		if (levelInstance.Pack == null)
		{
			return;
		}
		if (levelRun == null)
		{
			return;
		}
		// Duration and fire count come from the run data; CreateRunEndedEvent converts the
		// duration to resultDuration.
		DeltaDNA.GameEvent gameEvent = CreateRunEndedEvent(Analytics.PlayMode.LEVEL, result, performanceRecording, levelRun.RunDuration, levelRun.TotalPriteTixCount);
		gameEvent.AddParam("packName", levelInstance.Pack.Title.Keyword);
		gameEvent.AddParam("levelName", levelInstance.PackRelatedKey);
		gameEvent.AddParam("resultDistance", runDistancePercentage);
		// resultRating is added only for finished runs; crashes and other results carry no rating.
		if (result == Analytics.RunResult.FINISH)
		{
			string resultRating = string.Empty;
			if (isTimed)
			{
				// Timed levels are rated by the medal GetTimeMedal returns for this run's
				// duration; any value other than bronze, silver or gold reports MEDAL_NONE.
				switch (levelInstance.GetTimeMedal(levelRun.RunDuration, true))
				{
				case TimeMedal.Bronze:
					resultRating = "MEDAL_BRONZE";
					break;
				case TimeMedal.Silver:
					resultRating = "MEDAL_SILVER";
					break;
				case TimeMedal.Gold:
					resultRating = "MEDAL_GOLD";
					break;
				default:
					resultRating = "MEDAL_NONE";
					break;
				}
			}
			else
			{
				// Untimed levels are rated by star count. 1 to 3 map to STARS_1..STARS_3, and any
				// other count, such as 0, reports STARS_0.
				switch (levelRun.GetLevelStarCount())
				{
				case 1:
					resultRating = "STARS_1";
					break;
				case 2:
					resultRating = "STARS_2";
					break;
				case 3:
					resultRating = "STARS_3";
					break;
				default:
					resultRating = "STARS_0";
					break;
				}
			}
			gameEvent.AddParam("resultRating", resultRating);
		}
		SendEvent(gameEvent);
	}

	public void DispatchRunRestarted(Analytics.PlayMode playMode, Level level = null)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("runRestart");
		gameEvent.AddParam("playMode", playMode.ToString());
		// Only LEVEL mode needs a level. A null level logs a warning and sends nothing, and a
		// level without a pack is dropped without a warning. Other modes send with playMode alone.
		if (playMode == Analytics.PlayMode.LEVEL)
		{
			if (level == null)
			{
				Debug.LogWarning("We are trying to dispatch a 'runRestart' game event to DeltaDNA, but 'level' is null! Aborting method...");
				return;
			}
			if (level.Pack == null)
			{
				return;
			}
			gameEvent.AddParam("packName", level.Pack.Title.Keyword);
			gameEvent.AddParam("levelName", level.PackRelatedKey);
		}
		SendEvent(gameEvent);
	}

	public void DispatchSurvivalRunStarted(System.Collections.Generic.List<Upgrade> activeUpgrades, bool isCheckpointUsed)
	{
		DeltaDNA.GameEvent gameEvent = CreateRunStartedEvent(Analytics.PlayMode.SURVIVAL);
		// The active upgrades become one comma-separated string of keywords.
		string activeUpgradesDescription = GetActiveUpgradesDescription(activeUpgrades);
		gameEvent.AddParam("upgradesActive", activeUpgradesDescription);
		SurvivalStage survivalCheckpoint = Persistence.GetSurvivalCheckpoint();
		// The saved survival checkpoint's theme name, or an empty string when none is stored. It
		// is reported even when isCheckpointUsed is false.
		string value = (!(survivalCheckpoint == null)) ? survivalCheckpoint.Theme.name : string.Empty;
		gameEvent.AddParam("checkpointName", value);
		gameEvent.AddParam("checkpointUsed", isCheckpointUsed);
		SendEvent(gameEvent);
	}

	public void DispatchSurvivalRunEnded(LevelRunData survivalRun, RunPerformanceRecorder performanceRecording)
	{
		// The outcome comes from the run's own SurvivalCrashResult, not from a parameter as in the
		// other run-end methods.
		DeltaDNA.GameEvent gameEvent = CreateRunEndedEvent(Analytics.PlayMode.SURVIVAL, survivalRun.SurvivalCrashResult, performanceRecording, survivalRun.RunDuration, survivalRun.TotalPriteTixCount);
		gameEvent.AddParam("resultStage", survivalRun.GetCurrentStage().Key);
		gameEvent.AddParam("resultPart", GetSurvivalPartPrettyName(survivalRun.SurvivalCrashPart));
		// The run's upgrade inventory is copied into a List because GetActiveUpgradesDescription
		// indexes by position.
		gameEvent.AddParam("upgradesActive", GetActiveUpgradesDescription(System.Linq.Enumerable.ToList<Upgrade>(survivalRun.UpgradeInventory.Upgrades)));
		gameEvent.AddParam("resultRevives", survivalRun.ReviveCount);
		SendEvent(gameEvent);
	}

	public void DispatchCompetitiveRunStarted(Level level, int roundIndex)
	{
		DeltaDNA.GameEvent gameEvent = CreateRunStartedEvent(Analytics.PlayMode.COMPETITIVE);
		// The parentheses make NameIndex + 1 an integer sum before concatenation; without them "1"
		// would be appended as text. For example, keyword "K" with NameIndex 2 gives "K #3".
		gameEvent.AddParam("levelName", level.GetTheme().Title.Keyword + " #" + (level.NameIndex + 1));
		gameEvent.AddParam("matchRound", roundIndex);
		SendEvent(gameEvent);
	}

	public void DispatchCompetitiveRunEnded(Analytics.RunResult result, Level level, LevelRunData levelRun, RunPerformanceRecorder performanceRecording, int runDistancePercentage, int roundIndex)
	{
		// Nothing is sent without run data. Unlike the level variant, a missing pack does not stop
		// the event.
		if (levelRun == null)
		{
			return;
		}
		DeltaDNA.GameEvent gameEvent = CreateRunEndedEvent(Analytics.PlayMode.COMPETITIVE, result, performanceRecording, levelRun.RunDuration, levelRun.TotalPriteTixCount);
		gameEvent.AddParam("levelName", level.GetTheme().Title.Keyword + " #" + (level.NameIndex + 1));
		gameEvent.AddParam("resultDistance", runDistancePercentage);
		gameEvent.AddParam("matchRound", roundIndex);
		SendEvent(gameEvent);
	}

	public void DispatchCompetitiveSeasonEnded(string leagueKey)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("competitiveSeasonEnd");
		gameEvent.AddParam("leagueKey", leagueKey);
		SendEvent(gameEvent);
	}

	public void DispatchMatchStarted(CompetitiveRunData runData)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("matchStart");
		// Match events share playMode, the same 1-based level name as competitive runs, and the
		// solo flag.
		gameEvent.AddParam("playMode", Analytics.PlayMode.COMPETITIVE.ToString());
		gameEvent.AddParam("levelName", runData.LevelPrefab.GetTheme().Title.Keyword + " #" + (runData.LevelPrefab.NameIndex + 1));
		gameEvent.AddParam("soloMatch", runData.IsSoloRun);
		SendEvent(gameEvent);
	}

	public void DispatchMatchEnded(CompetitiveRunData runData)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("matchEnd");
		gameEvent.AddParam("playMode", Analytics.PlayMode.COMPETITIVE.ToString());
		gameEvent.AddParam("levelName", runData.LevelPrefab.GetTheme().Title.Keyword + " #" + (runData.LevelPrefab.NameIndex + 1));
		gameEvent.AddParam("soloMatch", runData.IsSoloRun);
		// Runs before BestLocalRun is read, so the result fields come from whatever state this
		// call leaves.
		runData.UpdateBestTimes(false);
		// Without a local best run, matchEnd is sent with no result fields.
		if (runData.BestLocalRun != null)
		{
			// Unlike runEnd, resultOutcome is passed as the enum value rather than its ToString.
			gameEvent.AddParam("resultOutcome", runData.BestLocalRun.RunRecording.IsCrashed ? Analytics.RunResult.CRASH : Analytics.RunResult.FINISH);
			gameEvent.AddParam("resultFires", runData.BestLocalRun.RunRecording.FlushCount);
			// True only when the flush count equals the level's total fire count.
			gameEvent.AddParam("resultAllFiresFlushed", runData.BestLocalRun.RunRecording.FlushCount == runData.LevelPrefab.GetFireCount());
			// RunTime is passed unconverted, whereas CreateRunEndedEvent multiplies its duration
			// by 1000.
			gameEvent.AddParam("resultDuration", runData.BestLocalRun.RunRecording.RunTime);
		}
		SendEvent(gameEvent);
	}

	public void DispatchMatchForfeit(CompetitiveRunData runData)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("matchForfeit");
		gameEvent.AddParam("playMode", Analytics.PlayMode.COMPETITIVE.ToString());
		gameEvent.AddParam("levelName", runData.LevelPrefab.GetTheme().Title.Keyword + " #" + (runData.LevelPrefab.NameIndex + 1));
		gameEvent.AddParam("soloMatch", runData.IsSoloRun);
		// The round index comes from the run data, not from a parameter as in the competitive run
		// events.
		gameEvent.AddParam("matchRound", runData.CurrentRoundIndex);
		SendEvent(gameEvent);
	}

	public void DispatchRevived(Analytics.ReviveMethod reviveMethod, SurvivalStage reviveStage, SurvivalPart revivePart)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("runRevive");
		gameEvent.AddParam("reviveReason", reviveMethod.ToString());
		gameEvent.AddParam("resultStage", reviveStage.Key);
		// A null part is reported as "NONE", as handled in GetSurvivalPartPrettyName.
		gameEvent.AddParam("resultPart", GetSurvivalPartPrettyName(revivePart));
		SendEvent(gameEvent);
	}

	public void DispatchCheckpointActivation(LandingStrip landingStrip)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("checkpointActivate");
		// The checkpoint is named by the theme of the landing strip's stage, the same name
		// DispatchSurvivalRunStarted reports.
		gameEvent.AddParam("checkpointName", landingStrip.Stage.Theme.name);
		SendEvent(gameEvent);
	}

	public void DispatchTutorialNextStep(Analytics.TutorialStep tutorialStep, int flushNumber = 0)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("tutorial");
		string tutorialStepString = tutorialStep.ToString();
		// FLUSH steps carry their number, so flushNumber 2 gives "FLUSH_2". A missing number (0)
		// logs a warning but still sends "FLUSH_0".
		if (tutorialStep == Analytics.TutorialStep.FLUSH)
		{
			if (flushNumber == 0)
			{
				string warning = FFLogger.Get("No flush number given for the 'FLUSH' tutorial step!", FFLogType.Analytics);
				Debug.LogWarning(warning);
			}
			tutorialStepString = "FLUSH_" + flushNumber;
		}
		gameEvent.AddParam("tutorialStep", tutorialStepString);
		SendEvent(gameEvent);
	}

	public void DispatchMissionRespawn(MissionSlot missionSlot)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("missionReceive");
		// Receive, complete and collect events all identify the mission by its type's Key.
		gameEvent.AddParam("missionName", missionSlot.MissionType.Key);
		SendEvent(gameEvent);
	}

	public void DispatchMissionComplete(MissionSlot missionSlot)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("missionComplete");
		gameEvent.AddParam("missionName", missionSlot.MissionType.Key);
		SendEvent(gameEvent);
	}

	public void DispatchMissionCollect(MissionSlot missionSlot)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("missionCollect");
		gameEvent.AddParam("missionName", missionSlot.MissionType.Key);
		SendEvent(gameEvent);
	}

	public void DispatchAdRequested(string placement, string provider, string details, string type)
	{
		// A request is recorded under the name adExposure; the four ad fields come from
		// CreateAdEvent.
		DeltaDNA.GameEvent gameEvent = CreateAdEvent("adExposure", placement, provider, details, type);
		SendEvent(gameEvent);
	}

	public void DispatchAdImpression(string placement, string provider, string details, string type)
	{
		DeltaDNA.GameEvent gameEvent = CreateAdEvent("adImpression", placement, provider, details, type);
		SendEvent(gameEvent);
	}

	public void DispatchAdClicked(string placement, string provider, string details, string type)
	{
		DeltaDNA.GameEvent gameEvent = CreateAdEvent("adClick", placement, provider, details, type);
		SendEvent(gameEvent);
	}

	public void DispatchAdEnded(string placement, string provider, string details, string type, Analytics.AdEndReason adEndReason)
	{
		DeltaDNA.GameEvent gameEvent = CreateAdEvent("adEnd", placement, provider, details, type);
		// Only adEnd adds a field beyond the shared ad fields.
		gameEvent.AddParam("adEndReason", adEndReason.ToString());
		SendEvent(gameEvent);
	}

	public void DispatchProfileAvatarChanged()
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("changeProfileAvatar");
		// Reads the avatar from LocalProfileData when called, so it reports whatever is stored at
		// that moment.
		gameEvent.AddParam("avatarName", LocalProfileData.Instance.AvatarKey);
		SendEvent(gameEvent);
	}

	public void DispatchProfileTitleChanged()
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("changeProfileTitle");
		// As with the avatar, the title key is read from LocalProfileData at call time.
		gameEvent.AddParam("titleName", LocalProfileData.Instance.TitleKey);
		SendEvent(gameEvent);
	}

	public void DispatchConnectCloudFacebook(bool isSuccess)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("connectCloudFacebook");
		gameEvent.AddParam("success", isSuccess);
		SendEvent(gameEvent);
	}

	public void DispatchGameEnded()
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("gameEnded");
		SendEvent(gameEvent);
	}

	public void DispatchGameFocusChanged(bool focus)
	{
		// true sends gameFocusIn and false sends gameFocusOut, both tagged with the screen stored
		// by DispatchUIScreenOpened.
		string name = (!focus) ? "gameFocusOut" : "gameFocusIn";
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent(name);
		gameEvent.AddParam("screenCategory", currentScreenCategory.ToString());
		gameEvent.AddParam("screenName", currentScreenName.ToString());
		SendEvent(gameEvent);
	}

	/// <summary>
	/// Does nothing outside debug builds. Otherwise it logs the event name, a newline, and the
	/// parameters serialized to JSON with MiniJSON. It is public and static, so it takes no
	/// instance state.
	/// </summary>
	public static void LogEventData<T>(T gameEvent) where T : DeltaDNA.GameEvent<T>
	{
		if (PriteTixBuildParameters.DEBUG_BUILD)
		{
			System.Collections.Generic.Dictionary<string, object> dictionary = gameEvent.parameters.AsDictionary();
			string message = gameEvent.Name + ":\n";
			string text = MiniJSON.Json.Serialize(dictionary);
			string logText = FFLogger.Get(message + text, FFLogType.Analytics);
			Debug.Log(logText);
		}
	}

	private void SendEvent<T>(T gameEvent, bool debugLog = true) where T : DeltaDNA.GameEvent<T>
	{
		// Progress is added first, so both the debug log and the recorded event include the
		// progress parameters.
		AddProgress(gameEvent);
		// Every call in this class uses the default, so each event is logged in debug builds.
		if (debugLog)
		{
			LogEventData(gameEvent);
		}
		DeltaDNA.DDNA.Instance.RecordEvent(gameEvent);
	}

	private void AddProgress<T>(T gameEvent) where T : DeltaDNA.GameEvent<T>
	{
		// A snapshot of player state taken when each event is sent, added to every event this
		// class records.
		gameEvent.AddParam("iapCount", Persistence.InAppPurchasesCount);
		gameEvent.AddParam("stars", Persistence.TotalAchievedStarCount);
		gameEvent.AddParam("highscore", Persistence.GetSurvivalHighscore());
		gameEvent.AddParam("balanceCoins", Persistence.Coins);
		// Fuel is floored to a whole number, so 3.7 is reported as 3.
		gameEvent.AddParam("balanceFuel", Mathf.FloorToInt(Persistence.GetFuel(false)));
		gameEvent.AddParam("playerLevel", Persistence.ExperienceLevel);
		// The progress value is scaled by 100 and rounded, so 0.456 becomes 45.6 and is reported
		// as 46.
		gameEvent.AddParam("playerLevelProgression", Mathf.RoundToInt(Persistence.ExperienceLevelProgress * 100f));
		gameEvent.AddParam("isCheating", Persistence.IsCheating);
		gameEvent.AddParam("remoteSettingsVersion", RemoteSettingsProvider.Version);
		gameEvent.AddParam("buildVersion", Game.Instance.BuildVersion);
		gameEvent.AddParam("cloudSaveEnabled", Persistence.IsFacebookCloudSaveEnabled);
		gameEvent.AddParam("competitiveStars", Persistence.CompetitiveLeagueStars);
	}

	private void AddTransactionValidationIOS(DeltaDNA.Transaction transactionEvent, Transaction transaction)
	{
		// Attaches Apple validation data (server, transaction ID and receipt payload) only when a
		// purchased product has a receipt; otherwise the event is left unchanged.
		if (transaction.PurchasedProduct == null)
		{
			return;
		}
		if (!transaction.PurchasedProduct.hasReceipt)
		{
			return;
		}
		transactionEvent.SetServer("APPLE");
		transactionEvent.SetTransactionId(transaction.PurchasedProduct.transactionID);
		transactionEvent.SetReceipt(transaction.PurchasedProductReceipt.Payload);
	}

	private void AddTransactionValidationAndroid(DeltaDNA.Transaction transactionEvent, Transaction transaction)
	{
		// Attaches Google validation data (server, receipt JSON and signature) under the same
		// guard as the Apple variant.
		if (transaction.PurchasedProduct == null)
		{
			return;
		}
		if (!transaction.PurchasedProduct.hasReceipt)
		{
			return;
		}
		transactionEvent.SetServer("GOOGLE");
		transactionEvent.SetReceipt(transaction.PurchasedProductReceipt.PayloadAndroid.json);
		transactionEvent.SetReceiptSignature(transaction.PurchasedProductReceipt.PayloadAndroid.signature);
	}

	private DeltaDNA.GameEvent CreateRunStartedEvent(Analytics.PlayMode playMode)
	{
		// Plane and skin come from the current selection in Persistence, not from any level passed
		// in.
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("runStart");
		gameEvent.AddParam("playMode", playMode.ToString());
		gameEvent.AddParam("planeName", Persistence.SelectedPlaneKey);
		gameEvent.AddParam("skinName", Persistence.SelectedPlaneSkinKey);
		return gameEvent;
	}

	/// <summary>
	/// Holds the fields every runEnd shares, including frame-drop counts and average FPS from the
	/// performance recorder.
	/// </summary>
	private DeltaDNA.GameEvent CreateRunEndedEvent(Analytics.PlayMode playMode, Analytics.RunResult result, RunPerformanceRecorder performanceRecording, float duration, int flushCount)
	{
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent("runEnd");
		gameEvent.AddParam("playMode", playMode.ToString());
		gameEvent.AddParam("planeName", Persistence.SelectedPlaneKey);
		gameEvent.AddParam("skinName", Persistence.SelectedPlaneSkinKey);
		gameEvent.AddParam("resultOutcome", result.ToString());
		gameEvent.AddParam("resultFires", flushCount);
		gameEvent.AddParam("fpsBelow40", performanceRecording.FPSBelow40Counter.FrameDropCount);
		gameEvent.AddParam("fpsBelow30", performanceRecording.FPSBelow30Counter.FrameDropCount);
		gameEvent.AddParam("fpsBelow20", performanceRecording.FPSBelow20Counter.FrameDropCount);
		gameEvent.AddParam("fpsAverage", performanceRecording.AverageFPS);
		// resultDuration is duration × 1000, floored, so 12.3456 gives 12345.
		int value = Mathf.FloorToInt(duration * 1000f);
		gameEvent.AddParam("resultDuration", value);
		return gameEvent;
	}

	private DeltaDNA.GameEvent CreateAdEvent(string eventName, string placement, string provider, string details, string type)
	{
		// adProvider and adDetails are added in a different order from the parameters, but each
		// goes under its own key.
		DeltaDNA.GameEvent gameEvent = new DeltaDNA.GameEvent(eventName);
		gameEvent.AddParam("adPlacement", placement);
		gameEvent.AddParam("adDetails", details);
		gameEvent.AddParam("adProvider", provider);
		gameEvent.AddParam("adType", type);
		return gameEvent;
	}

	private string GetActiveUpgradesDescription(System.Collections.Generic.List<Upgrade> upgrades)
	{
		// Joins keywords with ", " and leaves no trailing separator. For example, A, B and C give
		// "A, B, C", and an empty list gives an empty string.
		string text = string.Empty;
		for (int i = 0; i < upgrades.Count; i++)
		{
			text += upgrades[i].Title.Keyword;
			if (i < upgrades.Count - 1)
			{
				text += ", ";
			}
		}
		return text;
	}

	private string GetSurvivalPartPrettyName(SurvivalPart survivalPart)
	{
		// A null part reports "NONE". Otherwise every "(Clone)" that Unity appends to instantiated
		// object names is removed, so "Bridge(Clone)" gives "Bridge".
		if (survivalPart == null)
		{
			return "NONE";
		}
		return survivalPart.name.Replace("(Clone)", string.Empty);
	}
}
