/*
 * Describes one unlockable profile avatar and keeps a static cache of every avatar under
 * Content/Profile/Avatars, sorted once by AssetOrderIndex. Load and GetOwnedAvatars call LoadAll
 * first, so neither reads an unfilled cache. Load falls back to a free avatar when no key matches.
 * GetOwnedAvatars filters the cache through RewardHelper.IsUnlocked into one shared list.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityToolbag;

/// <summary>
/// Represents a profile avatar and all its associated data.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Profile Avatar", order = 200)]
public class ProfileAvatar : ScriptableObject, IReward, IOrderedAsset
{
    [Header("Resources")]
    [SerializeField]
    [AssetDropdown("Audio/SFX/UI/Animation/Rewards", typeof(AudioSource), true)]
    private AudioSource rewardSoundOverride;

    [Header("Settings")]
    [SerializeField]
    private LocalizedText title;

    [SerializeField]
    private RewardRequirement requirement;

    [SerializeField]
    private Sprite avatar;

    /// <summary>
    /// This is null until the first LoadAll call and is never refilled after that.
    /// </summary>
    private static List<ProfileAvatar> loadedResources;

    /// <summary>
    /// Reused by every GetOwnedAvatars call and cleared at its start, so a result kept from an
    /// earlier call changes with the next call.
    /// </summary>
    private static readonly List<ProfileAvatar> ownedAvatars = new List<ProfileAvatar>();

    [HideInInspector]
    [SerializeField]
    private int assetOrderIndex;

    /// <summary>
    /// Gets the thumbnail for the reward or null if not set.
    /// </summary>
    public Sprite Thumbnail
    {
        get => avatar;
    }

    public string Key
    {
        // Load matches on this keyword; if two avatars share a keyword, Load returns the one that
        // comes first in sort order.
        get => RewardTitle.Keyword;
    }

    public RewardStatus RewardStatus { get; set; }

    public LocalizedText RewardTitle
    {
        get => title;
    }

    public Sprite RewardSprite
    {
        get => avatar;
    }

    public RewardRequirement RewardRequirement
    {
        get => requirement;
        set => requirement = value;
    }

    public RewardWidget RewardWidgetPrefab
    {
        get => RewardWidget.Load("ProfileAvatar");
    }

    public IEnumerable<IReward> RequiredRewardShows
    {
        get => null;
    }

    public IEnumerable<IReward> Prerequisites
    {
        get => null;
    }

    public AudioSource RewardSoundOverride
    {
        get => rewardSoundOverride;
    }

    public int AssetOrderIndex
    {
        get => assetOrderIndex;
        set => assetOrderIndex = value;
    }

    public static IEnumerable<ProfileAvatar> LoadAll()
    {
        if (loadedResources == null)
        {
            loadedResources = new List<ProfileAvatar>(Resources.LoadAll<ProfileAvatar>("Content/Profile/Avatars"));
            // Sorts ascending, so order indexes 3, 1, 2 become 1, 2, 3.
            loadedResources.Sort((x,y) => x.AssetOrderIndex.CompareTo(y.AssetOrderIndex));
        }

        return loadedResources;
    }
    
    /// <summary>
    /// Loads the Profile avatar with the specified avatarKey or returns the default free one.
    /// </summary>
    public static ProfileAvatar Load(string avatarKey)
    {
        LoadAll();
        ProfileAvatar avatar = loadedResources.Find(x => x.Key == avatarKey);
        
        if (avatar == null)
        {
            // Fallback for an unknown key: the first avatar in sort order whose requirement type
            // is None.
            avatar = loadedResources.Find(x => x.requirement.RequirementType == RewardRequirement.Type.None);
            if (avatar == null)
            {
                // There is no free avatar, exit
                return null;
            }
        }

        return avatar;
    }

    /// <summary>
    /// Retrieves all unlocked avatars at current instance.
    /// </summary>
    public static IEnumerable<ProfileAvatar> GetOwnedAvatars()
    {
        ownedAvatars.Clear();

        LoadAll();
        foreach (ProfileAvatar avatar in loadedResources)
        {
            if (!RewardHelper.IsUnlocked(avatar))
            {
                continue;
            }
            
            ownedAvatars.Add(avatar);
        }

        return ownedAvatars;
    }
}
