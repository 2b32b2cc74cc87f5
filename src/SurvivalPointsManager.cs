/*
 * Turns level-run events into survival points. StartTracking subscribes to the flush, theme-visit,
 * dribble and discovery events on LevelRunData. Each handler checks its point type's Enabled flag,
 * scales the base points, adds them to the total and raises OnPointsScored with a translated
 * title. Setting Points raises OnPointsChanged with the new total.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Handles the points in the Survival game mode.
/// </summary>
public class SurvivalPointsManager : SingletonMonoBehaviour<SurvivalPointsManager>
{
    #region Classes

    /// <summary>
    /// Configures one kind of scoring; Points is the base value before multipliers, and the title
    /// keyword doubles as the remote-settings prefix.
    /// </summary>
    [Serializable]
    public class PointsPartType : IRemoteTweakable
    {
        [SerializeField] public LocalizedText Title;
        [SerializeField, RemoteValue] [FormerlySerializedAs("points")] public int Points;
        [SerializeField] public LocalizedText PartTitle;
        [SerializeField] public Sprite Thumbnail;
        [SerializeField] public bool Enabled = true;

        public string RemoteSettingsPrefix { get { return Title.Keyword; } }
    }

    /// <summary>
    /// Used to track the type of points a part gave and how often it has given that type.
    /// </summary>
    public struct PointsPart
    {
        public PointsPartType Type;
        public int Count;
        public string Title;

        /// <summary>
        /// The title is translated once, here, so a later language change does not update an
        /// existing value.
        /// </summary>
        public PointsPart(PointsPartType type, int count)
        {
            Type = type;
            Count = count;
            Title = Localization.GetTranslation(type.PartTitle.Keyword);
        }
    }

    #endregion Classes

    #region Serialized Variables

    [Header("General")]
    [SerializeField] public float PointsToCoinsFactor;

    [Header("Points")]
    [SerializeField] private PointsPartType priteTix;
    [SerializeField] private PointsPartType acrobaticFlush;
    [SerializeField] private PointsPartType discovery;
    [SerializeField] private PointsPartType themeVisit;
    [SerializeField] private PointsPartType dribble;

    #endregion Serialized Variables

    #region Internal Variables

    private int points;

    #endregion Internal Variables

    #region Events

    public event Action<int> OnPointsChanged;
    public event Action<string, int> OnPointsScored;

    #endregion Events

    #region Properties

    /// <summary>
    /// Every assignment raises OnPointsChanged, including the += in the handlers and ResetPoints,
    /// even when the value does not change.
    /// </summary>
    public int Points
    {
        get { return points; }
        set
        {
            points = value;
            if (OnPointsChanged != null)
                OnPointsChanged(points);
        }
    }

    #endregion Properties

    #region Methods

    public void ResetPoints()
    {
        Points = 0;
    }

    /// <summary>
    /// Handlers are added with +=, so calling this twice without StopTracking makes each event
    /// score twice; pair each call with StopTracking.
    /// </summary>
    public void StartTracking()
    {
        LevelRunData.Instance.OnPriteTix += OnPriteTixed;
        LevelRunData.Instance.OnThemeVisit += OnThemeVisited;
        LevelRunData.Instance.OnDribble += OnDribbled;
        LevelRunData.Instance.OnDiscovery += OnDiscovery;
    }

    public void StopTracking()
    {
        LevelRunData.Instance.OnPriteTix -= OnPriteTixed;
        LevelRunData.Instance.OnThemeVisit -= OnThemeVisited;
        LevelRunData.Instance.OnDribble -= OnDribbled;
        LevelRunData.Instance.OnDiscovery -= OnDiscovery;
    }

    /// <summary>
    /// Each of the five point types, whose Points field is marked RemoteValue, is passed to
    /// RemoteSettingsHelper.UpdateRemoteValues.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Points
        RemoteSettingsHelper.UpdateRemoteValues(priteTix, this);
        RemoteSettingsHelper.UpdateRemoteValues(acrobaticFlush, this);
        RemoteSettingsHelper.UpdateRemoteValues(discovery, this);
        RemoteSettingsHelper.UpdateRemoteValues(themeVisit, this);
        RemoteSettingsHelper.UpdateRemoteValues(dribble, this);
    }

    /// <summary>
    /// A normal flush is gated only by priteTix and an acrobatic flush only by acrobaticFlush.
    /// </summary>
    private void OnPriteTixed(Fire flushedFire, bool isAcrobatic)
    {
        if (!isAcrobatic && !priteTix.Enabled)
            return;

        if (isAcrobatic && !acrobaticFlush.Enabled)
            return;

        // This handler translates the keyword itself, while the other handlers use
        // Title.Translation.
        string title = isAcrobatic ? acrobaticFlush.Title.Keyword : priteTix.Title.Keyword;
        string translatedTitle = Localization.GetTranslation(title);
        var score = AddScoreMultipliers(isAcrobatic ? acrobaticFlush.Points : priteTix.Points);

        Points += score;

        if (OnPointsScored != null)
            OnPointsScored(translatedTitle, score);
    }

    /// <summary>
    /// Scores the same amount for any theme; the theme argument is not read.
    /// </summary>
    private void OnThemeVisited(Theme theme)
    {
        if (!themeVisit.Enabled)
            return;

        int score = AddScoreMultipliers(themeVisit.Points);
        Points += score;

        if (OnPointsScored != null)
            OnPointsScored(themeVisit.Title.Translation, score);
    }

    private void OnDiscovery(Landmark discoveredLandmarkInstance)
    {
        if (!discovery.Enabled)
            return;

        var score = AddScoreMultipliers(discovery.Points);

        Points += score;

        if (OnPointsScored != null)
            OnPointsScored(discovery.Title.Translation, score);
    }

    private void OnDribbled()
    {
        if (!dribble.Enabled)
            return;

        int score = AddScoreMultipliers(dribble.Points);
        Points += score;

        if (OnPointsScored != null)
            OnPointsScored(dribble.Title.Translation, score);
    }

    /// <summary>
    /// The multiplier starts at 1. It is replaced by the plane's SurvivalScoreMultiplier when a
    /// plane exists, then multiplied by the current stage's ScoreMultiplier when a stage is set,
    /// and the product is rounded up. For example, 7 base points with a plane factor of 1.5 and a
    /// stage factor of 1 give 10.5, which returns 11.
    /// </summary>
    private int AddScoreMultipliers(int score)
    {
        var multiplier = 1f;

        // Plane score multiplier.
        if (PlaneController.Instance != null)
        {
            multiplier = PlaneController.Instance.Settings.SurvivalScoreMultiplier;
        }

        // Stage score multiplier.
        var stage = LevelRunData.Instance.CurrentStage;
        if (stage != null)
        {
            multiplier *= stage.ScoreMultiplier;
        }

        return Mathf.CeilToInt(score * multiplier);
    }

    #endregion Methods
}
