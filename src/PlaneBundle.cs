/*
 * Asset that groups planes under a localized title and a reward requirement, exposed to the reward
 * system as an IReward with no sprite, prerequisites or required shows. BundleIndex is not
 * serialized; PlaneBundleLibrary assigns it from the bundle's list position when the library first
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Plane Bundle", order = 200)]
public class PlaneBundle : ScriptableObject, IReward
{
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Rewards", typeof(AudioSource), true)] private AudioSource rewardSoundOverride;
    
    [SerializeField] private LocalizedText title;
    [SerializeField] private RewardRequirement rewardRequirement;
    [SerializeField] private List<Plane> planes;
    
    [SerializeField, HideInInspector] private int orderInLibraryIndex;

    public void Initialize(int bundleIndex)
    {
        BundleIndex = bundleIndex;
    }
    
    public LocalizedText Title { get { return title; } }
    public IEnumerable<Plane> Planes { get { return planes; } }
    
    public RewardStatus RewardStatus { get; set; }
    public LocalizedText RewardTitle { get { return Title; } }
    public Sprite RewardSprite { get { return null; } }
    public RewardRequirement RewardRequirement { get { return rewardRequirement; } set { rewardRequirement = value; } }
    /// <summary>
    /// Loads the widget prefab on every access rather than caching it.
    /// </summary>
    public RewardWidget RewardWidgetPrefab { get { return RewardWidget.Load("PlaneBundle"); } }
    public IEnumerable<IReward> Prerequisites { get { return null; } }
    public IEnumerable<IReward> RequiredRewardShows { get { return null; } }
    
    public int BundleIndex { get; private set; }
    public AudioSource RewardSoundOverride { get { return rewardSoundOverride; } }
}
