using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Pool for providing random <see cref="SurvivalPart"/>s for use in survival mode.
/// </summary>
public class SurvivalPartPool
{
    #region Internal Variables

    /// <summary>
    /// Number of copies of each prefab created per fill.
    /// </summary>
    private const int DEFAULT_POOL_AMOUNT = 2;

    private readonly List<SurvivalPart> retired = new List<SurvivalPart>();
    private readonly List<SurvivalPart> allParts = new List<SurvivalPart>();
    private List<SurvivalPart> prefabs;

    private Theme theme;
    private Transform parent;
    private bool isFilled;

    #endregion Internal Variables

    #region Properties

    /// <summary>
    /// Provides all instantiated <see cref="SurvivalPart"/>s which are in the pool.
    /// </summary>
    public IEnumerable<SurvivalPart> Pool { get { return retired; } }

    /// <summary>
    /// Provides all instantiated <see cref="SurvivalPart"/>s regardless whether they are in the pool or not.
    /// </summary>
    public IEnumerable<SurvivalPart> AllParts { get { return allParts; } }

    /// <summary>
    /// Provides whether the pool has any <see cref="SurvivalPart"/>s.
    /// </summary>
    public bool HasAny { get { return retired.Count > 0; } }

    /// <summary>
    /// Provides whether the pool only has <see cref="SurvivalPart"/>s with unchecked <see cref="SurvivalPartCondition"/>s.
    /// </summary>
    public bool HasOnlyPartsWithUncheckedConditions
    {
        // An empty pool returns false, so it is never counted as blocked by conditions.
        get
        {
            if (retired.Count == 0) return false;

            foreach(SurvivalPart survivalPart in retired)
            {
                if (survivalPart.CheckConditions())
                    return false;
            }

            return true;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Fills the pool with instantiations of the provided prefabs.
    /// </summary>
    /// <param name="theme">The theme all instantiated <see cref="SurvivalPart"/>s will use.</param>
    /// <param name="parent">The parent of all instantiated <see cref="SurvivalPart"/>s.</param>
    /// <param name="prefabs">The available <see cref="SurvivalPart"/> prefabs.</param>
    /// <param name="poolAmount">The amount of instances to fill the pool with. This may need to be adjusted based on the amount of <paramref name="prefabs"/>.</param>
    public void Fill(Theme theme, Transform parent, List<SurvivalPart> prefabs, int poolAmount = DEFAULT_POOL_AMOUNT)
    {
        // Theme, parent and prefabs are replaced even when already filled. Only later spawns use
        // the new values. The prefab list is copied, so the caller's list can change freely.
        this.theme = theme;
        this.parent = parent;
        this.prefabs = new List<SurvivalPart>(prefabs);

        if (isFilled)
            return;

        isFilled = true;

        // A non-positive amount falls back to the default.
        if (poolAmount <= 0)
            poolAmount = DEFAULT_POOL_AMOUNT;

        // Each pass creates one instance per prefab, so 3 prefabs with an amount of 2 give 6
        // parts.
        for (int i = 0; i < poolAmount; i++)
        {
            SpawnNewRangeOfRetired();
        }
    }

    /// <summary>
    /// Destroys all instances.
    /// </summary>
    public void Clear()
    {
        // Only retired parts are destroyed. Parts in use are dropped from allParts but stay alive.
        foreach (SurvivalPart survivalPart in retired)
        {
            if (survivalPart == null)
                continue;

            UnityEngine.Object.Destroy(survivalPart.gameObject);
        }
        retired.Clear();
        allParts.Clear();
        isFilled = false;
    }

    /// <summary>
    /// Overwrites the <see cref="Theme"/> of all parts.
    /// </summary>
    /// <param name="theme"></param>
    public void OverwriteTheme(Theme theme)
    {
        this.theme = theme;
        allParts.ForEach(x => x.OverwriteTheme(theme));
    }

    /// <summary>
    /// Activates and returns a random <see cref="SurvivalPart"/> from the pool that is not either of the provided predicates.
    /// </summary>
    /// <param name="exclusionPredicates">Predicates to determain parts to exclude from being selected.</param>
    /// <returns></returns>
    public SurvivalPart ActivateRandomPart(params Predicate<SurvivalPart>[] exclusionPredicates)
    {
        // Only logs. Selection goes on anyway.
        if(!isFilled)
        {
            Debug.Log("Can't activate random part as this pool is not filled yet.");
        }

        // Ensure enough parts are retired.
        if (retired.Count == 0)
        {
            // When every part is in use, the pool grows by a full set with one instance per
            // prefab.
            SpawnNewRangeOfRetired();
        }

        // Removes exclusions whilst ensuring at least one part that can be chosen remains.
        List<SurvivalPart> options = new List<SurvivalPart>(retired);
        var exclusionPredicateIndex = 0;
        // Predicates apply in order. A predicate that would remove every remaining option is
        // skipped, so earlier predicates take priority.
        foreach (Predicate<SurvivalPart> predicate in exclusionPredicates)
        {
            List<SurvivalPart> excluded = options.FindAll(predicate);
            if (excluded.Count == options.Count)
            {
                Debug.LogError("Can't find suitable part to continue survival level. Predicate index: " + exclusionPredicateIndex);
                continue;
            }
            options.RemoveAll(predicate);
            exclusionPredicateIndex++;
        }

        // Provide random part from valid options.
        SurvivalPart randomPart = options.Count > 0 ? options.GetRandom() : retired.GetRandom();
        retired.Remove(randomPart);

        randomPart.Reset();
        randomPart.OnRetirementRequest -= OnPartRetirementRequest;
        randomPart.OnRetirementRequest += OnPartRetirementRequest;

        return randomPart;
    }

    /// <summary>
    /// Adds <paramref name="part"/> back into the pool and deactivates it.
    /// </summary>
    /// <param name="part">The part to retire.</param>
    private void OnPartRetirementRequest(SurvivalPart part, bool instant)
    {
        Action retire = delegate
        {
            if (part == null)
                return;

            part.transform.SetParent(parent);
            part.gameObject.SetActive(false);

            // AddDistinct keeps repeated retirement requests from adding the same part twice.
            ListHelper.AddDistinct(retired, part);
        };

        // A delayed retirement moves the part far below the level and deactivates it on the next
        // frame.
        if (instant)
        {
            retire.Invoke();
        }
        else
        {
            part.transform.position = Vector3.down * 5000;
            CoroutineHelper.DelayFrame(retire);
        }
    }

    /// <summary>
    /// Instantiates a new set of <see cref="SurvivalPart"/>s from the prefabs and adds them to the pool.
    /// </summary>
    private void SpawnNewRangeOfRetired()
    {
        foreach (SurvivalPart prefab in prefabs)
        {
            SurvivalPart spawnedPart = UnityEngine.Object.Instantiate(prefab, parent);
            // Instances start with a reset transform under the pool parent, and inactive until
            // handed out.
            GameObjectHelper.Reset(spawnedPart.transform);

            spawnedPart.Initialize(prefab, theme);
            spawnedPart.gameObject.SetActive(false);
            retired.Add(spawnedPart);
            allParts.Add(spawnedPart);
        }
    }

    #endregion Methods
}
