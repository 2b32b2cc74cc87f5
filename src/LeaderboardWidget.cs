using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists a level's leaderboard, all time or of the day, loaded through LevelLeaderboard, with one
/// LeaderboardEntryWidget per entry. Every load ends in onLeaderboardLoadSuccess with the filter
/// shown, or in onLeaderboardLoadFailed.
/// </summary>
public class LeaderboardWidget : MonoBehaviour
{
    #region Events

    public event Action<LevelLeaderboard.FilterMode> onLeaderboardLoadSuccess;
    public event Action onLeaderboardLoadFailed;

    #endregion

    #region Inspector

    [Header("References")]
    [SerializeField] private LeaderboardEntryWidget entryTemplate;
    [Space]
    [SerializeField] private AnimatedButton allTimeButton;
    [SerializeField] private AnimatedButton dayButton;
    [SerializeField] private List<GameObject> allTimeSelectedVisuals;
    [SerializeField] private List<GameObject> daySelectedVisuals;
    [Space]
    [SerializeField] private GameObject loadingVisuals;
    [SerializeField] private GameObject failedVisuals;

    [Header("Settings")]
    [SerializeField] private int maxBestEntryCount = 3;
    [SerializeField] private int maxOtherEntryCount = 5;

    #endregion

    #region Private Fields

    private readonly List<LeaderboardEntryWidget> entryWidgets = new List<LeaderboardEntryWidget>();
    private Level levelPrefab;
    private LevelLeaderboard.FilterMode filterMode = LevelLeaderboard.FilterMode.AllTime;
    private bool isLoadPending;

    #endregion

    #region Public Methods

    /// <summary>
    /// Opens the level's all-time board. The load starts on the next Update, so a screen that sets
    /// the level before it shows has subscribed to the load events by then, even when the answer
    /// comes at once from the cache.
    /// </summary>
    public void SetLevel(Level levelPrefab)
    {
        this.levelPrefab = levelPrefab;
        filterMode = LevelLeaderboard.FilterMode.AllTime;
        isLoadPending = true;
    }

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        entryTemplate.gameObject.SetActive(false);

        allTimeButton.OnClick += OnAllTimeButtonClicked;
        dayButton.OnClick += OnDayButtonClicked;
    }

    private void Update()
    {
        if (isLoadPending)
        {
            isLoadPending = false;
            Load();
        }
    }

    #endregion

    #region Private Methods

    private void OnAllTimeButtonClicked()
    {
        SetFilterMode(LevelLeaderboard.FilterMode.AllTime);
    }

    private void OnDayButtonClicked()
    {
        SetFilterMode(LevelLeaderboard.FilterMode.Day);
    }

    private void SetFilterMode(LevelLeaderboard.FilterMode filterMode)
    {
        if (this.filterMode == filterMode)
        {
            return;
        }

        this.filterMode = filterMode;
        Load();
    }

    /// <summary>
    /// The other filter is preloaded, so switching to it is quick. An answer for a level or filter
    /// that is no longer shown is dropped.
    /// </summary>
    private void Load()
    {
        ClearEntries();

        allTimeSelectedVisuals.ForEach(x => x.SetActive(filterMode == LevelLeaderboard.FilterMode.AllTime));
        daySelectedVisuals.ForEach(x => x.SetActive(filterMode == LevelLeaderboard.FilterMode.Day));
        loadingVisuals.SetActive(true);
        failedVisuals.SetActive(false);

        ILevelLeaderboardService service = LevelLeaderboard.Service;

        if (service == null || levelPrefab == null)
        {
            OnLoadFailed();
            return;
        }

        Level targetLevelPrefab = levelPrefab;
        LevelLeaderboard.FilterMode targetFilterMode = filterMode;
        var preloadFilters = new List<LevelLeaderboard.FilterMode>
        {
            filterMode == LevelLeaderboard.FilterMode.AllTime ? LevelLeaderboard.FilterMode.Day : LevelLeaderboard.FilterMode.AllTime
        };

        service.LoadLeaderboard(levelPrefab, filterMode, maxBestEntryCount, maxOtherEntryCount, false, preloadFilters, (entries) =>
        {
            if (targetLevelPrefab != levelPrefab || targetFilterMode != filterMode)
            {
                return;
            }

            loadingVisuals.SetActive(false);
            ShowEntries(entries);

            onLeaderboardLoadSuccess?.Invoke(targetFilterMode);
        },
        () =>
        {
            if (targetLevelPrefab != levelPrefab || targetFilterMode != filterMode)
            {
                return;
            }

            OnLoadFailed();
        });
    }

    private void OnLoadFailed()
    {
        loadingVisuals.SetActive(false);
        failedVisuals.SetActive(true);

        onLeaderboardLoadFailed?.Invoke();
    }

    private void ShowEntries(List<LeaderboardEntry> entries)
    {
        foreach (var entry in entries)
        {
            var entryWidget = Instantiate(entryTemplate, entryTemplate.transform.parent);
            entryWidget.gameObject.SetActive(true);
            entryWidget.SetEntry(entry);
            entryWidgets.Add(entryWidget);
        }
    }

    private void ClearEntries()
    {
        entryWidgets.ForEach(x => Destroy(x.gameObject));
        entryWidgets.Clear();
    }

    #endregion
}
