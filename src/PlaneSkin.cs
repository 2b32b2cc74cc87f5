/*
 * Describes one unlockable look for a plane: its title, color gradient, thumbnail, id, stat
 * modifiers, and the scene objects and materials it changes. Initialize binds the skin to a Plane
 * and merges the skin's stats with the plane's into CumulativeStats, which PlaneControllerSettings
 * reads. Activate and Deactivate show or hide its visuals. The IReward members present it as a
 * reward whose display requires its plane's reward to be shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

#pragma warning disable 0649   // Disable "this variable is never assigned to" warning because it's set by Unity's Editor.

/// <summary>
/// Data-class for a plane's color/texture skin.
/// </summary>
[Serializable]
public class PlaneSkin : IReward, IUniqueID {

    [Serializable]
    public class SkinnedVisual {
        public enum BehaviourType
        {
            AlwaysShow = 0,
            /// <summary>
            /// Only these visuals are hidden by Deactivate. AlwaysShow visuals stay active after
            /// being shown.
            /// </summary>
            OnlyShowOnThisSkin = 10,
        }

        [UnityEngine.Serialization.FormerlySerializedAs("Target")]
        public GameObject Visual;

        public Material[] Materials;

        public BehaviourType Behaviour;
    }

    [SerializeField] public LocalizedText Title;

    [SerializeField] public Gradient Color;
    [SerializeField] RewardRequirement rewardRequirement;

    [SerializeField] public Sprite Thumbnail;
    [SerializeField] int id;

    [SerializeField] List<SkinnedVisual> skinnedVisuals;

    [SerializeField] private PlaneStatsList stats;

    public RewardStatus RewardStatus {
        get;
        set;
    }

    public LocalizedText RewardTitle {
        get { return Title; }
    }

    public Sprite RewardSprite {
        get { return Thumbnail; }
    }

    public RewardRequirement RewardRequirement {
        get { return rewardRequirement; }
        set { rewardRequirement = value; }
    }

    public RewardWidget RewardWidgetPrefab
    {
        get { return RewardWidget.Load("Skin");  }
    }

    public IEnumerable<IReward> Prerequisites
    {
        get { return null; }
    }

    public IEnumerable<IReward> RequiredRewardShows
    {
        // The skin's plane reward must be shown before this skin's reward.
        get { return new IReward[] { Plane }; }
    }

    public Plane Plane { get; private set; }

    public int ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public PlaneStatsList CumulativeStats { get; private set; }

    public AudioSource RewardSoundOverride
    {
        // Loads from Resources on every access, not once.
        get { return Resources.Load<AudioSource>("Audio/SFX/UI/Animation/Rewards/RewardPlaneGain"); }
    }

    // This method should be called by every plane in the Hangar at the start so they can resolve their stats.
    // It wouldn't work well if the planeskins are shared, so each HangarPlane has its own planeskin.
    public void Initialize(Plane plane)
    {
        // CumulativeStats stays null until this runs, so the skin must be initialized before
        // PlaneControllerSettings reads it.
        Plane = plane;
        CumulativeStats = new PlaneStatsList();
        CumulativeStats.AddStats(stats);
        CumulativeStats.AddStats(plane.Stats);
    }

    public void Activate()
    {
        foreach (SkinnedVisual skinnedVisual in skinnedVisuals)
        {
            // Materials are replaced only when the skin lists some. Otherwise the visual keeps its
            // current materials and is just shown.
            if (skinnedVisual.Materials != null && skinnedVisual.Materials.Length > 0)
            {
                skinnedVisual.Visual.GetComponent<Renderer>().materials = skinnedVisual.Materials;
            }
            skinnedVisual.Visual.SetActive(true);
        }
    }

    public void Deactivate()
    {
        foreach (SkinnedVisual skinnedVisual in skinnedVisuals)
        {
            if (skinnedVisual.Behaviour == SkinnedVisual.BehaviourType.OnlyShowOnThisSkin)
            {
                skinnedVisual.Visual.SetActive(false);
            }
        }
    }
}
