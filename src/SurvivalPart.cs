/*
 * Represents one placeable section of a survival level, built from level chunk sections and
 * carrying fires, landmarks and spawn conditions. A pool instantiates it and must call Initialize,
 * which applies the theme, caches the first and last spawned chunks used by the anchor and
 * water-depth properties, and gathers the fires sorted left to right. Before each use the part is
 * reactivated through Reset, and when it is done it hands itself back by raising
 * OnRetirementRequest. CheckConditions lets the pool tell whether the part's condition components
 * currently pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Part class for Survival mode.
/// </summary>
public class SurvivalPart : PrefabSpawnerContainer, ILevelDesigner
{
    /// <summary>
    /// Raised by RequestRetirement with this part and the instant flag. It is a plain field, so
    /// assigning with = replaces every listener; subscribers remove their handler before adding it
    /// to stay registered once.
    /// </summary>
    public Action<SurvivalPart, bool> OnRetirementRequest;

    [AssetDropdown("Creation/Themes", typeof(Theme), true)]
    [SerializeField]
    private Theme theme = null;
#pragma warning disable
    [Tooltip("This is -1 for each bomb that needs to be dropped and +1 for each bomb that can be gained.")]
    [SerializeField] private float waterGain = 0;
#pragma warning restore
    [Tooltip("This is true when no fire or water is present in this part.")]
    [SerializeField] private bool isEmpty = false;

    [SerializeField]
    [HideInInspector]
    private LevelChunkSection mainSection;

    [SerializeField]
    [HideInInspector]
    private LevelChunkSection boulderSection;

    [SerializeField]
    [HideInInspector]
    private FiresContainer firesContainer;

    [SerializeField]
    [HideInInspector]
    private LandmarksContainer landmarksContainer;

    /// <summary>
    /// Built lazily from the condition components on this GameObject only, not its children, and
    /// not refreshed once built.
    /// </summary>
    private List<SurvivalPartCondition> conditions;
    private readonly List<Fire> fires = new List<Fire>();
    /// <summary>
    /// Set by Initialize; the anchor and water-depth properties dereference these, so reading them
    /// before Initialize throws a NullReferenceException.
    /// </summary>
    private LevelChunk firstLevelChunk;
    private LevelChunk lastLevelChunk;

    private SurvivalPart prefab;

    #region Properties

    public LevelChunkSection MainSection
    {
        get { return mainSection; }
        set { mainSection = value; }
    }

    public LevelChunkSection BoulderSection
    {
        get { return boulderSection; }
        set { boulderSection = value; }
    }

    public FiresContainer FiresContainer
    {
        get { return firesContainer; }
        set { firesContainer = value; }
    }

    public LandmarksContainer LandmarksContainer
    {
        get { return landmarksContainer; }
        set { landmarksContainer = value; }
    }

    /// <summary>
    /// Reads the connection type from the first chunk spawner's prefab rather than from a spawned
    /// chunk, so it does not depend on Initialize.
    /// </summary>
    public LevelChunkConnectionType ConnectionTypeLeft { get { return mainSection.GetFirstLevelChunkSpawner().GetLevelChunkPrefab().ConnectionTypeLeft; } }

    public LevelChunkConnectionType ConnectionTypeRight { get { return mainSection.GetLastLevelChunkSpawner().GetLevelChunkPrefab().ConnectionTypeRight; } }

    public IEnumerable<Fire> Fires { get { return fires; } }

    public int FireCount { get { return fires.Count; } }

    public Vector2 AnchorLeft { get { return firstLevelChunk.AnchorLeft; } }

    public Vector2 AnchorRight { get { return lastLevelChunk.AnchorRight; } }

    public float WaterDepthLeft { get { return firstLevelChunk.WaterDepthLeft; } }

    public float WaterDepthRight { get { return lastLevelChunk.WaterDepthRight; } }

    public float WaterGain { get { return waterGain; } }

    public bool IsEmpty { get { return isEmpty; } }

    public SurvivalPart Prefab { get { return prefab; } }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Stores the source prefab, applies the theme to every chunk, takes the chunk references from
    /// already spawned chunks, and caches the conditions. It then collects fires, including
    /// inactive ones, sorted by world x ascending: fires at x 12, -3 and 5 are stored as -3, 5, 12.
    /// </summary>
    public void Initialize(SurvivalPart prefab, Theme theme)
    {
        this.prefab = prefab;

        OverwriteTheme(theme);

        firstLevelChunk = mainSection.GetFirstLevelChunkSpawner().GetSpawnedLevelChunk();
        lastLevelChunk = mainSection.GetLastLevelChunkSpawner().GetSpawnedLevelChunk();

        InitializeConditionsIfNeeded();

        fires.AddRange(GetComponentsInChildren<Fire>(true));
        fires.Sort((x, y) => x.transform.position.x.CompareTo(y.transform.position.x));
    }

    public void OverwriteTheme(Theme theme)
    {
        this.theme = theme;
        LevelChunk[] levelChunks = GetComponentsInChildren<LevelChunk>(true);
        foreach(LevelChunk levelChunk in levelChunks)
        {
            levelChunk.Theme = theme;
            levelChunk.UpdateLevelTheme();
        }
    }

    /// <summary>
    /// Reactivates the whole part and every collected fire, so a reused instance starts with all of
    /// its fires active again.
    /// </summary>
    public void Reset()
    {
        gameObject.SetActive(true);

        if (Fires == null)
            return;

        foreach (Fire levelEditorFire in Fires)
        {
            levelEditorFire.SetActive(true);
        }
    }

    /// <summary>
    /// Refreshes chunk visuals with the theme each chunk already holds and assigns no new one,
    /// unlike OverwriteTheme; the WaterDive and WaterGlide resets run first.
    /// </summary>
    public void UpdateTheme()
    {
        WaterDive.Reset();
        WaterGlide.Reset();
        ShowPrefabSpawnerPreviews();
        LevelChunk[] levelChunks = GetComponentsInChildren<LevelChunk>(true);
        foreach(LevelChunk levelChunk in levelChunks)
        {
            levelChunk.UpdateLevelTheme();
        }
    }

    public void RequestRetirement(bool instant)
    {
        if (OnRetirementRequest != null)
            OnRetirementRequest(this, instant);
    }

    /// <summary>
    /// Finds only active sections, because GetComponentsInChildren is called without
    /// includeInactive; each section is updated with a null argument.
    /// </summary>
    public void UpdateChunkSections()
    {
        List<LevelChunkSection> levelChunkSections = new List<LevelChunkSection>(GetComponentsInChildren<LevelChunkSection>());
        levelChunkSections.ForEach(x => x.UpdateChunks(null));
    }

    public void UpdateChunkAttachments()
    {
        ChunkAttachment[] chunkAttachments = GetComponentsInChildren<ChunkAttachment>();
        foreach(ChunkAttachment chunkAttachment in chunkAttachments)
        {
            chunkAttachment.UpdatePosition();
        }
    }

    public Theme GetTheme()
    {
        if (theme != null)
            return theme;

        return Theme.GetDefault();
    }

    /// <summary>
    /// Every condition must pass: the first failure returns false, and a part with no condition
    /// components always passes.
    /// </summary>
    public bool CheckConditions()
    {
        InitializeConditionsIfNeeded();
        foreach (SurvivalPartCondition condition in conditions)
        {
            if (!condition.Check())
                return false;
        }
        return true;
    }

    public float GetAltitudeAtWorldX(float worldX)
    {
        return mainSection.GetAltitudeAtWorldX(worldX);
    }

    private void InitializeConditionsIfNeeded()
    {
        if (conditions != null)
            return;

        conditions = new List<SurvivalPartCondition>(GetComponents<SurvivalPartCondition>());
    }

    #endregion Methods

    #region ILevelDesigner

    Transform ILevelDesigner.transform
    {
        get { return this.transform; }
    }

    GameObject ILevelDesigner.gameObject
    {
        get { return this.gameObject; }
    }

    #endregion ILevelDesigner
}
