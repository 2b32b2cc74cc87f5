using System;
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable
public class DummyAnalyticsService : IAnalyticsService
{
    // constructors
    public DummyAnalyticsService() {}

    // IAnalyticsService methods
    public void Initialize() { }
    /// <summary>
    /// Prewarm does nothing, so code that calls it before dispatching needs no setup from this
    /// class.
    /// </summary>
    public void Prewarm() { }
    /// <summary>
    /// The payload string is discarded whether it is null, empty or malformed.
    /// </summary>
    public void DispatchBrokenEvent(string payload) { }
    public void DispatchGameInitialized() { }

    /// <summary>
    /// The four ad calls share placement, provider, details and type parameters, and all four
    /// ignore them.
    /// </summary>
    public void DispatchAdRequested(string placement, string provider, string details, string type) { }
    public void DispatchAdImpression(string placement, string provider, string details, string type) { }
    public void DispatchAdClicked(string placement, string provider, string details, string type) { }
    /// <summary>
    /// The end reason is discarded like the other ad arguments.
    /// </summary>
    public void DispatchAdEnded(string placement, string provider, string details, string type, Analytics.AdEndReason adEndReason) { }

    public void DispatchFuelNeeded() { }
    public void DispatchFuelRefilled(Analytics.FuelRefillReason refillReason) { }

    public void DispatchLevelPackDiscovery(LevelPack levelPack) { }
    /// <summary>
    /// The isTimed default of false only applies to calls made through this class type. C# takes
    /// default values from the static type at the call site, so calls through the interface use the
    /// interface's default.
    /// </summary>
    public void DispatchLevelRunEnded(Analytics.RunResult result, Level levelInstance, LevelRunData levelRun, RunPerformanceRecorder performanceRecording, int runDistancePercentage, bool isTimed = false) { }
    public void DispatchLevelRunStarted(Level level) { }
    public void DispatchLevelUnlocked(Level level) { }

    public void DispatchExperienceLevelUp() { }
    public void DispatchPlaneUnlocked(Plane plane) { }
    public void DispatchPlaneBundleUnlocked(PlaneBundle planeBundle) { }

    /// <summary>
    /// Revive method, stage and part are accepted and ignored.
    /// </summary>
    public void DispatchRevived(Analytics.ReviveMethod reviveMethod, SurvivalStage reviveStage, SurvivalPart revivePart) { }
    public void DispatchCheckpointActivation(LandingStrip landingStrip) { }
    /// <summary>
    /// As with isTimed, the null default for level is chosen by the call site's static type.
    /// </summary>
    public void DispatchRunRestarted(Analytics.PlayMode playMode, Level level = null) { }
    public void DispatchSkinUnlocked(PlaneSkin skin) { }
    public void DispatchProfileAvatarUnlocked(ProfileAvatar avatar) { }
    public void DispatchProfileTitleUnlocked(ProfileTitle title) { }
    public void DispatchSurvivalRunEnded(LevelRunData survivalRun, RunPerformanceRecorder performanceRecording) { }
    public void DispatchSurvivalRunStarted(List<Upgrade> activeUpgrades, bool isCheckpointUsed) { }

    /// <summary>
    /// Transactions are dropped without inspecting the transaction or its type.
    /// </summary>
    public void DispatchTransaction(Transaction transaction, TransactionType transactionType) { }

    public void DispatchTutorialRunEnded(Analytics.RunResult result, RunPerformanceRecorder performanceRecording, float duration, int flushCount) { }
    /// <summary>
    /// The flushHintIndex default of 0 follows the same call-site rule as the other optional
    /// parameters.
    /// </summary>
    public void DispatchTutorialNextStep(Analytics.TutorialStep phaseName, int flushHintIndex = 0) { }
    public void DispatchTutorialRunStarted() { }

    /// <summary>
    /// The competitive run, season and match calls below record nothing, whatever round index or
    /// run data they receive.
    /// </summary>
    public void DispatchCompetitiveRunStarted(Level level, int roundIndex) { }
    public void DispatchCompetitiveRunEnded(Analytics.RunResult result, Level level, LevelRunData levelRun, RunPerformanceRecorder performanceRecording, int runDistancePercentage, int roundIndex) { }
    public void DispatchCompetitiveSeasonEnded(string leagueKey) { }
    public void DispatchMatchStarted(CompetitiveRunData runData) { }
    public void DispatchMatchEnded(CompetitiveRunData runData) { }
    public void DispatchMatchForfeit(CompetitiveRunData runData) { }

    public void DispatchUICinematicSkip() { }
    /// <summary>
    /// Screen names arrive as IConvertible, so any enum or primitive can be passed; none is
    /// converted or read.
    /// </summary>
    public void DispatchUIClicked(Analytics.ScreenCategory targetScreenCategory, IConvertible targetScreenName, IConvertible currentScreenName) { }
    public void DispatchUIClickedOutOfGame(Analytics.ScreenName currentScreenName, string targetLocation) { }
    public void DispatchUIScreenOpened(Analytics.ScreenCategory screenCategory, IConvertible screenName) { }
    public void DispatchUIScreenOpenedLockedPlane(PlaneSkin planeSkin) { }
    public void DispatchUIScreenOpenedLeaderboard(Analytics.ScreenName screenName, Level levelPrefab) { }
    /// <summary>
    /// The new setting value is ignored, so any IConvertible, including null, is accepted.
    /// </summary>
    public void DispatchUISettingChanged(Analytics.SettingName settingName, IConvertible newValue) { }

    public void DispatchUIScreenOpenedUpgradeInfo(Upgrade upgrade, bool isActive) { }
    public void DispatchUpgradeActivated(Upgrade upgrade) { }
    public void DispatchUpgradeDeactivated(Upgrade upgrade) { }
    public void DispatchUpgradeUnlocked(Upgrade upgrade) { }
    public void DispatchUIScreenOpenedUpgradesFull(Upgrade upgrade) { }

    public void DispatchMissionRespawn(MissionSlot missionSlot) { }
    public void DispatchMissionComplete(MissionSlot missionSlot) { }
    public void DispatchMissionCollect(MissionSlot missionSlot) { }

    public void DispatchProfileAvatarChanged() { }
    public void DispatchProfileTitleChanged() { }
    /// <summary>
    /// The success flag of the Facebook cloud connect is discarded.
    /// </summary>
    public void DispatchConnectCloudFacebook(bool isSuccess) { }

    /// <summary>
    /// GameEventListener calls this on quit and DispatchGameFocusChanged on focus changes. With
    /// this service both calls return without effect.
    /// </summary>
    public void DispatchGameEnded() { }
    public void DispatchGameFocusChanged(bool focus) { }
}
