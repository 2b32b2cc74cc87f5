/*
 * Shows one level pack as a pooled, clickable card whose look follows the pack's unlock, airstrip
 * and medal progress. InstantiatePooled takes a retired widget from a static pool shared by every
 * instance, or instantiates one from a prefab loaded on demand, then calls Initialize. Initialize
 * binds the pack, reward entries and one miniature per level, and ends by calling
 * SetLevelMiniaturesVisible and UpdateVisuals. DestroyPooled hides the card, parents it under the
 * detach canvas and returns it to the pool for the next InstantiatePooled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelPackWidget : MonoBehaviour
{
    #region Public Events

    public event Action<LevelPackWidget> OnPackClicked;

    #endregion

    #region Public Properties

    public NewRewardWidget NewRewardWidget
    {
        get { return newReward; }
    }

    public LevelPack LevelPack { get; private set; }

    #endregion

    #region Editor Fields

    [Header("Resources")]
    [SerializeField]
    private LevelPackLevelMiniature levelMiniaturePrefab = null;

    [Header("References")]
    [SerializeField]
    private AnimatedButton button = null;
    [SerializeField]
    private Image thumbnail = null;
    [SerializeField]
    private RawImage lockedThumbnail = null;
    [SerializeField]
    private List<GameObject> lockedVisuals = null;
    [SerializeField]
    private List<GameObject> constructableVisuals = null;
    [SerializeField]
    private List<GameObject> unlockedVisuals = null;
    [SerializeField]
    private NewRewardWidget newReward = null;
    [SerializeField]
    private Transform levelMiniaturesContainer = null;
    [SerializeField]
    private AnimatedWidget medalsContainer = null;
    [SerializeField, Space]
    private VisualStateMachine visualStateMachine = null;

    #endregion

    #region Private Static Fields

    private static LevelPackWidget prefab = null;

    #endregion

    #region Private Static Fields

    /// <summary>
    /// Pool of inactive widgets, filled by DestroyPooled and emptied from the front by
    /// InstantiatePooled.
    /// </summary>
    private static readonly List<LevelPackWidget> retiredInstances = new List<LevelPackWidget>();

    #endregion

    #region Private Fields

    [Space, SerializeField]
    private List<LevelPackLevelMiniature> levelMiniatures = new List<LevelPackLevelMiniature>();

    #endregion

    #region Public Methods

    public static LevelPackWidget InstantiatePooled(LevelPack levelPack, Transform parent)
    {
        // An empty pool gets exactly one fresh instance, so the pop below always succeeds.
        if (retiredInstances.Count == 0)
        {
            if (prefab == null)
                prefab = Resources.Load<LevelPackWidget>("UI/Pooled/LevelPackWidget");
            
            retiredInstances.Add(Instantiate(prefab, parent));
        }

        var pooled = retiredInstances[0];
        retiredInstances.RemoveAt(0);

        pooled.transform.SetParent(parent);
        pooled.transform.Reset();
        pooled.gameObject.SetActive(true);
        pooled.Initialize(levelPack);

        return pooled;
    }

    /// <summary>
    /// Any handler on OnPackClicked stays attached through pooling, because the event is never
    /// cleared here or in Initialize.
    /// </summary>
    public void DestroyPooled(bool unloadTexture = true)
    {
        gameObject.SetActive(false);
        transform.SetParent(DetachCanvas.Instance.transform);

        // Both image fields are cleared, yet Initialize reassigns them before its same-pack early
        // return, so a reused card still gets its thumbnail back.
        if (unloadTexture && thumbnail.sprite != null)
        {
            var oldSprite = thumbnail.sprite;
            Resources.UnloadAsset(oldSprite.texture);

            lockedThumbnail.texture = null;
            thumbnail.sprite = null;
        }

        retiredInstances.AddDistinct(this);
    }

    public void UpdateVisuals(bool instant = true)
    {
        bool unlocked = LevelPack.IsUnlocked();
        // A pack counts as constructed until the PlaySurvival quest is completed, even without an
        // airstrip.
        bool constructed = LevelPack.IsAirstripConstructed() || !Persistence.IsQuestCompleted(Quest.PlaySurvival);
        bool completed = Persistence.IsLevelPackMedalsRewardVisited(LevelPack);

        // Example: an unlocked pack with no airstrip after PlaySurvival is done gives
        // "Constructable"; with the airstrip built and the medals reward visited it gives "Gold".
        if (!unlocked)
        {
            visualStateMachine.SetState("Locked", instant);
        }
        else if (!constructed)
        {
            visualStateMachine.SetState("Constructable", instant);
        }
        else
        {
            if (!completed)
                visualStateMachine.SetState("Constructed", instant);
            else
                visualStateMachine.SetState("Gold", instant);
        }

        newReward.UpdateVisibility();

        if (constructed)
        {
            // Time trials need both the pack's own unlock and the completed PlaySurvival quest.
            var timeTrialsUnlocked = LevelPack.IsTimeTrialsUnlocked() && Persistence.IsQuestCompleted(Quest.PlaySurvival);
            levelMiniatures.ForEach(x => x.UpdateStatus(timeTrialsUnlocked));
        }
    }

    public void SetLevelMiniaturesVisible(bool visible, bool instant)
    {
        // Without an airstrip the medals are hidden instantly whatever the arguments say.
        if (!LevelPack.IsAirstripConstructed())
        {
            medalsContainer.Hide(true);
            return;
        }

        if (visible)
            medalsContainer.Show(instant);
        else
            medalsContainer.Hide(instant);
    }

    #endregion

    #region Private Methods

    private void Awake()
    {
        // Subscribed once per instance, which covers every later reuse of that instance from the
        // pool.
        button.OnClick += OnClicked;
    }

    private void Initialize(LevelPack levelPack)
    {
        thumbnail.sprite = levelPack.Thumbnail;
        // Thumbnail refresh comes before the same-pack check so it still runs when the pack is
        // unchanged.
        lockedThumbnail.texture = levelPack.Thumbnail == null ? null : levelPack.Thumbnail.texture;

        // Rebinding the same pack keeps its current rewards and miniatures and skips the visual
        // refresh.
        if (LevelPack == levelPack)
            return;

        // Remove any rewards that may be here from our last pack.
        if (LevelPack != null && newReward != null)
            newReward.ClearRewards();

        LevelPack = levelPack;

        if (newReward != null)
        {
            newReward.AddReward(levelPack);

            if (Persistence.IsQuestCompleted(Quest.PlaySurvival))
                newReward.AddReward(levelPack.TimeTrialsReward);
        }

        // Loops to the larger of the two counts. Example: 5 miniatures and 3 levels shows 0-2 and
        // hides 3-4; 7 levels instead reuses all five and instantiates two more.
        for (var i = 0; i < Mathf.Max(levelPack.Levels.Count, levelMiniatures.Count); i++)
        {
            LevelPackLevelMiniature levelMiniature;
            if (i < levelMiniatures.Count)
                levelMiniature = levelMiniatures[i];
            else
            {
                levelMiniature = Instantiate(levelMiniaturePrefab, levelMiniaturesContainer);
                levelMiniatures.Add(levelMiniature);
            }

            if (i < levelPack.Levels.Count)
            {
                levelMiniature.Initialize(levelPack.Levels[i]);
                levelMiniature.gameObject.SetActive(true);
            }
            else
                levelMiniature.gameObject.SetActive(false);
        }

        SetLevelMiniaturesVisible(true, true);
        UpdateVisuals();
    }

    private void OnClicked()
    {
        if (OnPackClicked != null)
            OnPackClicked(this);
    }

    #endregion
}
