/*
 * Wraps a leaderboard widget for one level and reports an analytics screen-open event when the
 * widget finishes loading. It reports DAILY for the Day filter, ALL_TIME for any other filter and
 * NO_INTERNET on failure. The widget events are hooked in OnShow and unhooked in OnHide, and each
 * event carries the level last given to SetLevel.
 */
using UnityEngine;

public class LevelLeaderboardScreen : AbstractScreen<LevelLeaderboardScreen>
{
	[Header("References")]
	[SerializeField]
	private LeaderboardWidget leaderboardWidget = null;

	private Level levelPrefab;

	public void SetLevel(Level levelPrefab)
	{
		this.levelPrefab = levelPrefab;
		leaderboardWidget.SetLevel(levelPrefab);
	}

	protected override void OnInitialize()
	{
	}
	protected override void OnShow()
	{
		gameObject.SetActive(true);

		leaderboardWidget.onLeaderboardLoadSuccess += OnWidgetLeaderboardLoadSuccess;
		leaderboardWidget.onLeaderboardLoadFailed += OnWidgetLeaderboardLoadFail;
	}
	protected override void OnHide()
	{
		leaderboardWidget.onLeaderboardLoadSuccess -= OnWidgetLeaderboardLoadSuccess;
		leaderboardWidget.onLeaderboardLoadFailed -= OnWidgetLeaderboardLoadFail;

		DeactivateAfterAnimatedHide();
	}
	private void OnWidgetLeaderboardLoadSuccess(LevelLeaderboard.FilterMode filterMode)
	{
		// Any filter mode other than Day is reported as all-time.
		Analytics.ScreenName screenName = filterMode == LevelLeaderboard.FilterMode.Day ? Analytics.ScreenName.DAILY : Analytics.ScreenName.ALL_TIME;
		Analytics.Service.DispatchUIScreenOpenedLeaderboard(screenName, levelPrefab);
	}
	private void OnWidgetLeaderboardLoadFail()
	{
		Analytics.Service.DispatchUIScreenOpenedLeaderboard(Analytics.ScreenName.NO_INTERNET, levelPrefab);
	}
}
