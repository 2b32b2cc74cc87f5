/*
 * Defines one survival stage as an asset: its theme, title, part prefabs, stage behaviours and the
 * stage that follows. At runtime ConstructPool builds part pools from the start and content
 * prefabs. ConstructBehaviours instantiates the behaviours, listens to their OnCanContinue, and
 * raises OnStageContinueRequest once every instantiated behaviour reports CanContinue. Static
 * loaders fetch stage assets from Resources and cache them, and AddConnectedStagesToList walks the
 * stages reachable through cave openings and next-stage links.
 */
using System;
using System.Collections.Generic;
using UnityToolbag;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Survival Stage", order = 400)]
public class SurvivalStage : ScriptableObject
{
    #region Events

    /// <summary>
    /// A public delegate field; assigning with = replaces any listener already set.
    /// </summary>
    public Action OnStageContinueRequest;

    #endregion Events

    #region Constants

    /// <summary>
    /// Default number of fill rounds for the content pool; each round instantiates one copy of
    /// every content prefab.
    /// </summary>
    private const int POOL_MAX = 2;

    #endregion Constants

    #region Serialized Variables

    [SerializeField]
    private LocalizedText title;

    [SerializeField]
    [AssetDropdown("Creation/Themes", typeof(Theme), true)]
    private Theme theme;

    [SerializeField]
    private SurvivalStage nextStage;

    [SerializeField]
    private string continueBehaviourTypeName;

    [SerializeField]
    private int fireCount = 3;

    [SerializeField]
    [Tooltip("The max amount of parts that have no fire or water that will be spawned sequentially. Use 0 for no max.")]
    private int sequentialEmptyPartsMax = 2;

    [SerializeField]
    private bool hasCheckpoint;

    [SerializeField]
    private float scoreMultiplier = 1;

    [SerializeField]
    [Reorderable]
    private List<SurvivalStageBehaviour> behaviours;

    [SerializeField]
    private SurvivalPart startPart;

    [SerializeField]
    [Reorderable]
    private List<SurvivalPart> content;

    #endregion Serialized Variables

    #region Internal Variables

    /// <summary>
    /// Runtime list of the behaviour components created by ConstructBehaviours; it drives the
    /// continue check and is emptied by ClearBehaviours.
    /// </summary>
    private readonly List<SurvivalStageBehaviour> instantiatedBehaviours = new List<SurvivalStageBehaviour>();

    /// <summary>
    /// Kept out of serialization, so the flag is never written into the asset and only tracks pools
    /// built at runtime.
    /// </summary>
    [NonSerialized]
    private bool isConstructed;

    private static List<SurvivalStage> loadedResources;
    private static List<SurvivalStage> loadedThemeSwitchStageResources;
    private static SurvivalStage loadedCheckpointLandingStageResource;
    private static SurvivalStage loadedCheckpointTakeOffStageResource;

    private Transform parent;

    #endregion Internal Variables

    #region Properties

    public Type ContinueBehaviourType
    {
        // Resolved through Type.GetType on every read; a null or empty name yields null, in which
        // case ConstructBehaviours builds no continue behaviour.
        get { return string.IsNullOrEmpty(continueBehaviourTypeName) ? null : Type.GetType(continueBehaviourTypeName); }
        set { continueBehaviourTypeName = value == null ? null : value.Name; }
    }

    public LocalizedText Title { get { return title; } }

    public bool HasTitle { get { return !string.IsNullOrEmpty(Title.Translation); } }

    public string Key { get { return name; } }

    public Theme Theme { get { return theme ? theme : Theme.GetDefault(); } }

    public SurvivalPartPool StartPool { get; private set; }

    public SurvivalPartPool ContentPool { get; private set; }

    public SurvivalPart StartPartPrefab { get { return startPart; } }

    public IEnumerable<SurvivalPart> ContentPrefabs { get { return content; } }

    public IEnumerable<SurvivalStageBehaviour> Behaviours { get { return behaviours; } }

    public SurvivalStage NextStage
    {
        get { return nextStage; }
        set { nextStage = value; }
    }

    public int FireCount { get { return fireCount; } }

    public int SequentialEmptyPartsMax { get { return sequentialEmptyPartsMax; } }

    public bool HasCheckpoint { get { return hasCheckpoint; } }

    public float ScoreMultiplier { get { return scoreMultiplier; } }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Walks the stages depth-first, and the Contains check at the start visits each stage only
    /// once, so cycles between stages end. With addTransitionedStaged true, cave openings on the
    /// start and content prefabs are followed to their target stages. With it false, only nextStage
    /// links are followed, and the walk stops at the first next stage whose theme differs.
    /// </summary>
    public void AddConnectedStagesToList(ref List<SurvivalStage> connectedStages, bool addTransitionedStaged = true)
    {
        if (connectedStages.Contains(this))
            return;

        connectedStages.AddDistinct(this);

        if (addTransitionedStaged)
        {
            List<SurvivalPart> parts = new List<SurvivalPart>();

            if (StartPartPrefab != null)
                parts.Add(StartPartPrefab);

            parts.AddRange(ContentPrefabs);

            // Also add all stages blocked by the doors.
            foreach (SurvivalPart part in parts)
            {
                // Null prefab entries are reported and skipped instead of ending the walk.
                if (part == null)
                {
                    Debug.LogError("Stage '" + name + "' has parts that are null.");
                    continue;
                }

                CaveOpening caveOpening = part.GetComponent<CaveOpening>();
                if (caveOpening == null)
                    continue;

                if (caveOpening.TargetStage == null)
                    continue;

                if (connectedStages.Contains(caveOpening.TargetStage))
                    continue;

                caveOpening.TargetStage.AddConnectedStagesToList(ref connectedStages, addTransitionedStaged);
            }
        }

        if (nextStage != null
            && !connectedStages.Contains(nextStage))
        {
            // This return only stops following nextStage; stages already added stay in the list.
            if (!addTransitionedStaged && nextStage.Theme != Theme)
                return;

            nextStage.AddConnectedStagesToList(ref connectedStages, addTransitionedStaged);
        }
    }

    public static IEnumerable<SurvivalStage> LoadAll()
    {
        if (loadedResources == null)
        {
            loadedResources = new List<SurvivalStage>(Resources.LoadAll<SurvivalStage>("Content/Endless"));
        }

        return loadedResources;
    }

    public static IEnumerable<SurvivalStage> LoadThemeSwitchStages()
    {
        if(loadedThemeSwitchStageResources == null)
        {
            loadedThemeSwitchStageResources = new List<SurvivalStage>(Resources.LoadAll<SurvivalStage>("Content/Endless/ThemeSwitchParts"));
        }

        return loadedThemeSwitchStageResources;
    }

    public static SurvivalStage LoadCheckpointLandingStage()
    {
        if(loadedCheckpointLandingStageResource == null)
        {
            // If the asset is missing the cache stays null, so every later call tries
            // Resources.Load again.
            loadedCheckpointLandingStageResource = Resources.Load<SurvivalStage>("Content/Endless/Checkpoints/Landing/Landing");
        }

        return loadedCheckpointLandingStageResource;
    }

    public static SurvivalStage LoadCheckpointTakeOffStage()
    {
        if(loadedCheckpointTakeOffStageResource == null)
        {
            loadedCheckpointTakeOffStageResource = Resources.Load<SurvivalStage>("Content/Endless/Checkpoints/TakeOff/TakeOff");
        }

        return loadedCheckpointTakeOffStageResource;
    }

    /// <summary>
    /// The work is handed to TaskManager.AddTask as a delegate, and the isConstructed guard is
    /// checked inside it, so repeated calls build the pools once until ClearPool resets the flag.
    /// The parent GameObject for the pools is created once and reused.
    /// </summary>
    public void ConstructPool()
    {
        TaskManager.AddTask(delegate
            {
                if (isConstructed)
                    return;

                isConstructed = true;

                if (parent == null)
                    parent = new GameObject(name + " Pool").transform;

                if (startPart != null)
                {
                    if (StartPool == null)
                        StartPool = new SurvivalPartPool();

                    StartPool.Fill(Theme, parent, new List<SurvivalPart> { startPart }, 1);
                }

                if (ContentPool == null)
                    ContentPool = new SurvivalPartPool();

                // provide the right amount of indices
                int indexCount = POOL_MAX;

                // The number of fill rounds depends on the stage. A stage whose continue behaviour
                // is SinglePartSpawnStageCondition gets 1 round. A stage with fewer than three
                // content prefabs gets 4, so two prefabs give 8 instances. Any other stage gets
                // POOL_MAX, which is 2.
                if (continueBehaviourTypeName == typeof(SinglePartSpawnStageCondition).Name)
                    indexCount = 1;
                else if (content.Count < 3)
                    indexCount = 4; // prevent parts from constantly repeating

                ContentPool.Fill(Theme, parent, content, indexCount);
            }, false);
    }

    /// <summary>
    /// Does nothing unless the pools were constructed; the parent GameObject is kept for the next
    /// ConstructPool.
    /// </summary>
    public void ClearPool()
    {
        if (!isConstructed)
            return;

        isConstructed = false;

        ContentPool.Clear();

        if (StartPool != null)
            StartPool.Clear();
    }

    public void OverwriteTheme(Theme theme)
    {
        this.theme = theme;
        // Only the content pool is rethemed; the start pool keeps the theme it was filled with.
        ContentPool?.OverwriteTheme(theme);
    }

    /// <summary>
    /// Rebuilds from scratch by destroying the previous instances first. Every
    /// SurvivalStageBehaviour in each template copy's hierarchy, the root included, is registered,
    /// then all are initialized with this stage and subscribed. The continue check runs at once, so
    /// a stage with no behaviours raises OnStageContinueRequest during this call.
    /// </summary>
    public void ConstructBehaviours()
    {
        ClearBehaviours();

        if (ContinueBehaviourType != null)
        {
            var continueBehaviour = new GameObject(name + " Continue Behaviour").AddComponent(ContinueBehaviourType) as SurvivalStageBehaviour;
            instantiatedBehaviours.Add(continueBehaviour);
        }


        foreach (SurvivalStageBehaviour template in behaviours)
        {
            SurvivalStageBehaviour behaviour = Instantiate(template);

            var childBehaviours = behaviour.GetComponentsInChildren<SurvivalStageBehaviour>();
            foreach (var childBehaviour in childBehaviours)
            {
                instantiatedBehaviours.Add(childBehaviour);
            }
        }

        instantiatedBehaviours.ForEach(x => x.Initialize(this));

        instantiatedBehaviours.ForEach(behaviour => behaviour.OnCanContinue += OnBehaviourCanContinue);

        RequestStageContinueIfNeeded();
    }

    public void NotifyPlaneInRange()
    {
        instantiatedBehaviours.ForEach(x => x.OnPlaneFlyingOverStage());
    }

    public void NotifyPlaneCrash()
    {
        instantiatedBehaviours.ForEach(x => x.OnPlaneCrash());
    }

    /// <summary>
    /// Listeners are removed before destruction, so destroyed behaviours no longer trigger the
    /// continue check. Destroy is used in play mode and DestroyImmediate in the editor, where
    /// Destroy is not allowed. Null entries are skipped.
    /// </summary>
    public void ClearBehaviours()
    {
        foreach (SurvivalStageBehaviour behaviour in instantiatedBehaviours)
        {
            if (behaviour == null)
                continue;

            behaviour.OnCanContinue -= OnBehaviourCanContinue;

            if (Application.isPlaying)
                Destroy(behaviour.gameObject);
            else
                DestroyImmediate(behaviour.gameObject);
        }

        instantiatedBehaviours.Clear();
    }

    private void OnBehaviourCanContinue()
    {
        RequestStageContinueIfNeeded();
    }

    /// <summary>
    /// Returns at the first behaviour that cannot continue; an empty list counts as ready.
    /// </summary>
    private void RequestStageContinueIfNeeded()
    {
        foreach (SurvivalStageBehaviour behaviour in instantiatedBehaviours)
        {
            if (!behaviour.CanContinue)
                return;
        }

        if (OnStageContinueRequest != null)
            OnStageContinueRequest();
    }

    #endregion Methods
}
