/*
 * Describes one unlockable profile title, which is a localized text with a display color. It
 * caches every title under Content/Profile/Titles in a static list sorted once by AssetOrderIndex.
 * Load finds a title by keyword; if none matches, it falls back to the first title whose
 * requirement type is None and returns null only when neither exists. GetShowable keeps a title
 * hidden until every title in requiredTitlesToShow is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a profile title that has a text and a color associated with it. 
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Profile Title", order = 200)]
public class ProfileTitle : ScriptableObject, IReward, IOrderedAsset
{
    [Header("Resources")]
    [SerializeField]
    [AssetDropdown("Audio/SFX/UI/Animation/Rewards", typeof(AudioSource), true)]
    private AudioSource rewardSoundOverride;

    /// <summary>
    /// Defaults to white when it is not set in the inspector.
    /// </summary>
    [SerializeField]
    private Color color = Color.white;
    
    [Header("Settings")]
    [SerializeField]
    private LocalizedText title;

    [SerializeField]
    private RewardRequirement requirement;

    [Space]
    [SerializeField]
    private List<ProfileTitle> requiredTitlesToShow;

    private static List<ProfileTitle> loadedResources;

    [HideInInspector]
    [SerializeField]
    private int assetOrderIndex;

    /// <summary>
    /// Gets the text rendering property for this title.
    /// </summary>
    public LocalizedText Title
    {
        get => title;
    }

    /// <summary>
    /// The title keyword is the key that Load compares against.
    /// </summary>
    public string Key { get => title.Keyword; }

    /// <summary>
    /// Gets the color this title is supposed to use.
    /// </summary>
    public Color Color
    {
        get => color;
    }

    public RewardStatus RewardStatus { get; set; }

    public LocalizedText RewardTitle
    {
        get => title;
    }
    public Sprite RewardSprite
    {
        // Titles have no sprite, so RewardSprite is null for every title.
        get => null;
    }
    

    public RewardRequirement RewardRequirement
    {
        get => requirement;
        set => requirement = value;
    }
    

    public RewardWidget RewardWidgetPrefab
    {
        get => RewardWidget.Load("ProfileTitle");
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

    public static IEnumerable<ProfileTitle> LoadAll()
    {
        if (loadedResources == null)
        {
            loadedResources = new List<ProfileTitle>(Resources.LoadAll<ProfileTitle>("Content/Profile/Titles"));
            // The sort makes Load's fallback predictable: with free titles at indexes 4 and 2,
            // Load returns the one at index 2.
            loadedResources.Sort((x,y) => x.AssetOrderIndex.CompareTo(y.AssetOrderIndex));
        }

        return loadedResources;
    }
    
    /// <summary>
    /// Loads the Profile title with the specified key or returns the default free one.
    /// </summary>
    public static ProfileTitle Load(string avatarKey)
    {
        // LoadAll must run first so that loadedResources is filled before Find runs on it.
        LoadAll();
        ProfileTitle title = loadedResources.Find(x => x.Key == avatarKey);
        
        if (title == null)
        {
            title = loadedResources.Find(x => x.requirement.RequirementType == RewardRequirement.Type.None);
            if (title == null)
            {
                // There is no free title, exit
                return null;
            }
        }

        return title;
    }

    /// <summary>
    /// Returns true when the list is empty. With two listed titles where only the first is
    /// unlocked, it returns false on the second.
    /// </summary>
    public bool GetShowable()
    {
        foreach (ProfileTitle title in requiredTitlesToShow)
        {
            if (!RewardHelper.IsUnlocked(title))
            {
                return false;
            }
        }

        return true;
    }
}
