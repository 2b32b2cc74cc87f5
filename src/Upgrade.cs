/*
 * A reward asset that also carries timed activation state, stored in Persistence as a
 * remaining-seconds timeout. A timeout above zero means active, and -1 means deactivated. LoadAll
 * loads and caches the production upgrades sorted by orderIndex. GetActiveUpgradesAmount reads
 * that cache, so LoadAll must be called first. The editor context menu adds or removes the upgrade
 * from the level run inventory, but only in play mode.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Upgrade", order = 200)]
public class Upgrade : ScriptableObject, IReward
{
    [Header("Resources")]
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Rewards", typeof(AudioSource), true)] private AudioSource rewardSoundOverride;

	[Header("General")]
	[SerializeField]
    public LocalizedText Title;
    [SerializeField] private RewardRequirement rewardRequirement;
	[SerializeField]
    public Sprite Thumbnail;
	[SerializeField]
    public Sprite ThumbnailSmall;
	[SerializeField]
    public Sprite Icon;
	[SerializeField]
    public Sprite IconSmall;
	[SerializeField] private int orderIndex;

	[Header("Balancing")]
	[SerializeField]
    public PlaneStatsList Stats;
	[SerializeField]
	public List<UpgradeAction> Actions = new List<UpgradeAction>();
	[SerializeField]
	public int Revives;

	public RewardStatus RewardStatus { get; set; }
	public LocalizedText RewardTitle { get { return Title; } }
	public Sprite RewardSprite { get { return Thumbnail; } }
	public RewardRequirement RewardRequirement { get { return rewardRequirement; } set { rewardRequirement = value;} }
	public RewardWidget RewardWidgetPrefab { get { return RewardWidget.Load("Upgrade"); } }
	public IEnumerable<IReward> Prerequisites { get { return null; } }
	public IEnumerable<IReward> RequiredRewardShows { get { return null; } }
	/// <summary>
	/// Replaces every occurrence; for example, "upgrade-speed" becomes "upgrade-info-speed".
	/// </summary>
	public string InfoKeyword { get { return Title.Keyword.Replace("upgrade-", "upgrade-info-"); } }
	public AudioSource RewardSoundOverride { get { return rewardSoundOverride; } }

	private static List<Upgrade> loadedResources;

	public static IEnumerable<Upgrade> LoadAll()
	{
		// Loaded once per session; later calls return the same cached list.
		if(loadedResources == null)
		{
			// Load resources
			loadedResources = new List<Upgrade>(Resources.LoadAll<Upgrade>("Content/Upgrades/Production"));
			
			// Sort resources based on OrderIndex
			loadedResources.Sort((x, y) => x.orderIndex.CompareTo(y.orderIndex));
		}

		return loadedResources;
	}

	public static int GetActiveUpgradesAmount()
	{
		int amount = 0;

		// Counts only the cached upgrades, so upgrades added to Resources after the first LoadAll
		// are not included.
		for (int i = loadedResources.Count - 1; i > -1; i--)
		{
			if (loadedResources[i].IsActive())
			{
				amount++;
			}
		}

		return amount;
	}
	
	/// <summary>
	/// Extends rather than replaces the remaining time. A remaining 2.3 s rounds up to 3, so adding
	/// 60 stores 63. An expired or deactivated value of -1 is clamped to 0, so adding 60 stores 60.
	/// </summary>
	public void Activate(int seconds)
	{
		// Get old seconds value
		int oldSeconds = Mathf.Max(Mathf.CeilToInt(GetTimeoutSeconds()), 0);
		
		// Set new timeout value
		Persistence.SetUpgradeTimeout(this, oldSeconds + seconds);
	}

	public void Deactivate()
	{
		Persistence.SetUpgradeTimeout(this, -1);
	}

	public bool IsActive()
	{
		return Persistence.GetUpgradeTimeout(this) > 0;
	}

	public float GetTimeoutSeconds()
	{
		return Persistence.GetUpgradeTimeout(this);
	}

	#region Editor

	[ContextMenu("Add Upgrade")]
	private void AddUpgrade()
	{
		AddOrRemoveUpgrade(true);
	}

	[ContextMenu("Add Upgrade", true)]
	private bool AddUpgradeValidator()
	{
		return Application.isPlaying;
	}

	[ContextMenu("Remove Upgrade")]
	private void RemoveUpgrade()
	{
		AddOrRemoveUpgrade(false);
	}

	[ContextMenu("Remove Upgrade", true)]
	private bool RemoveUpgradeValidator()
	{
		return Application.isPlaying;
	}

	private void AddOrRemoveUpgrade(bool add)
	{
		// Find level run data asset
		LevelRunData levelRun = Resources.LoadAll<LevelRunData>(string.Empty)[0];

		if(levelRun.UpgradeInventory != null)
		{
			// Add upgrade to inventory
			if(add)
			{
				levelRun.UpgradeInventory.AddUpgrade(this);
			}
			else
			{
				levelRun.UpgradeInventory.RemoveUpgrade(this);
			}

			// Update upgrade status of upgrade status screen
			UpgradeStatusScreen screen = FindObjectOfType<UpgradeStatusScreen>();

			// The status screen is refreshed only when one exists in the scene.
			if(screen != null)
			{
				screen.UpdateStatus();
			}
		}
	}

    #endregion
}
