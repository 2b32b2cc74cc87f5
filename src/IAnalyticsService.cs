/// <summary>
/// Contract for an analytics backend, with Initialize and Prewarm setup calls and one Dispatch
/// method per game event. The events cover ads, fuel, level, competitive, survival and tutorial
/// runs, unlocks, transactions, UI navigation, settings, missions and focus changes. Every member
/// returns void, so no result flows back to the caller.
/// </summary>
public interface IAnalyticsService {
  void Initialize();
  void Prewarm();
  void DispatchBrokenEvent(string payload);
  void DispatchGameInitialized();
  void DispatchAdRequested(string placement, string provider, string details, string type);
  void DispatchAdImpression(string placement, string provider, string details, string type);
  void DispatchAdClicked(string placement, string provider, string details, string type);
  void DispatchAdEnded(string placement, string provider, string details, string type, Analytics.AdEndReason adEndReason);
  void DispatchFuelNeeded();
  void DispatchFuelRefilled(Analytics.FuelRefillReason refillReason);
  void DispatchLevelPackDiscovery(LevelPack levelPack);
  void DispatchLevelRunStarted(Level level);
  /// <summary>
  /// Optional defaults such as isTimed = false are taken from the declared type at compile time. A
  /// call made through this interface therefore uses these defaults even if an implementation
  /// declares different ones.
  /// </summary>
  void DispatchLevelRunEnded(Analytics.RunResult result, Level levelInstance, LevelRunData levelRun, RunPerformanceRecorder performanceRecording, int runDistancePercentage, bool isTimed = false);
  void DispatchLevelUnlocked(Level level);
  void DispatchCompetitiveRunStarted(Level level, int roundIndex);
  void DispatchCompetitiveRunEnded(Analytics.RunResult result, Level level, LevelRunData levelRun, RunPerformanceRecorder performanceRecording, int runDistancePercentage, int roundIndex);
  void DispatchCompetitiveSeasonEnded(string leagueKey);
  void DispatchMatchStarted(CompetitiveRunData runData);
  void DispatchMatchEnded(CompetitiveRunData runData);
  void DispatchMatchForfeit(CompetitiveRunData runData);
  void DispatchPlaneBundleUnlocked(PlaneBundle planeBundle);
  void DispatchPlaneUnlocked(Plane plane);
  void DispatchSkinUnlocked(PlaneSkin skin);
  void DispatchProfileAvatarUnlocked(ProfileAvatar avatar);
  void DispatchProfileTitleUnlocked(ProfileTitle title);
  void DispatchRevived(Analytics.ReviveMethod reviveMethod, SurvivalStage reviveStage, SurvivalPart revivePart);
  void DispatchCheckpointActivation(LandingStrip landingStrip);
  void DispatchExperienceLevelUp();
  void DispatchSurvivalRunEnded(LevelRunData survivalRun, RunPerformanceRecorder performanceRecording);
  /// <summary>
  /// The List type is fully qualified, so no using directive for System.Collections.Generic is
  /// needed here.
  /// </summary>
  void DispatchSurvivalRunStarted(System.Collections.Generic.List<Upgrade> activeUpgrades, bool isCheckpointUsed);
  /// <summary>
  /// level defaults to null, so a restart can be reported with only a play mode, as in
  /// DispatchRunRestarted(mode).
  /// </summary>
  void DispatchRunRestarted(Analytics.PlayMode playMode, Level level = null);
  void DispatchTransaction(Transaction transaction, TransactionType transactionType);
  void DispatchTutorialRunEnded(Analytics.RunResult result, RunPerformanceRecorder performanceRecording, float duration, int flushCount);
  void DispatchTutorialRunStarted();
  /// <summary>
  /// flushNumber defaults to 0 when a step is reported without a flush count.
  /// </summary>
  void DispatchTutorialNextStep(Analytics.TutorialStep stepName, int flushNumber = 0);
  void DispatchUICinematicSkip();
  /// <summary>
  /// Screen names are typed as IConvertible, which both enums and string implement. An
  /// Analytics.ScreenName value and a plain string therefore both fit.
  /// </summary>
  void DispatchUIClicked(Analytics.ScreenCategory targetScreenCategory, System.IConvertible targetScreenName, System.IConvertible currentScreenName);
  void DispatchUIClickedOutOfGame(Analytics.ScreenName currentScreenName, string targetLocation);
  void DispatchUIScreenOpened(Analytics.ScreenCategory screenCategory, System.IConvertible screenName);
  void DispatchUIScreenOpenedLockedPlane(PlaneSkin planeSkin);
  void DispatchUIScreenOpenedLeaderboard(Analytics.ScreenName screenName, Level levelPrefab);
  void DispatchUIScreenOpenedUpgradeInfo(Upgrade upgrade, bool isActive);
  void DispatchUIScreenOpenedUpgradesFull(Upgrade upgrade);
  /// <summary>
  /// newValue is also IConvertible, so bool, int, float, string and enum setting values can all
  /// share this one method.
  /// </summary>
  void DispatchUISettingChanged(Analytics.SettingName settingName, System.IConvertible newValue);
  void DispatchUpgradeActivated(Upgrade upgrade);
  void DispatchUpgradeDeactivated(Upgrade upgrade);
  void DispatchUpgradeUnlocked(Upgrade upgrade);
  void DispatchMissionRespawn(MissionSlot missionSlot);
  void DispatchMissionComplete(MissionSlot missionSlot);
  void DispatchMissionCollect(MissionSlot missionSlot);
  void DispatchProfileAvatarChanged();
  void DispatchProfileTitleChanged();
  void DispatchConnectCloudFacebook(bool isSuccess);
  void DispatchGameEnded();
  void DispatchGameFocusChanged(bool focus);
}
