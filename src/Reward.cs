/*
 * Builds the game-wide sorted list of rewards and answers queries over it. LoadRewards gathers
 * reward assets from several Resources folders, collects plane skins and creates one time-trials
 * reward per level pack. It gives each one a requirement and a status, sorts them, publishes them
 * to Instances and applies remote settings now and whenever new settings arrive. Every other
 * static method walks Instances, so it must run after the final LoadRewards step. A Reward asset
 * ignores assignments to its requirement and sprite, so code that builds one writes those fields
 * directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

[CreateAssetMenu(menuName = "PriteTix/Reward", order = 200)]
public class Reward : ScriptableObject, IReward
{
    [SerializeField]
    private LocalizedText title;
    [SerializeField]
    private RewardRequirement requirement;
    [SerializeField]
    private Sprite sprite;
    [SerializeField]
    private RewardWidget rewardWidgetPrefab;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Rewards", typeof(AudioSource), true)] private AudioSource rewardSoundOverride;

    /// <summary>
    /// Null until the last LoadRewards step runs; after that, it holds the rewards in the order set
    /// by RewardHelper.CompareTo.
    /// </summary>
    public static IEnumerable<IReward> Instances { get; private set; }

    public RewardStatus RewardStatus { get; set; }
    public LocalizedText RewardTitle { get { return title; } }
    public RewardRequirement RewardRequirement { get { return requirement; } set {} }
    public Sprite RewardSprite { get { return sprite; } set {} }
    /// <summary>
    /// Falls back to the widget loaded under "Default" when the asset has none assigned.
    /// </summary>
    public RewardWidget RewardWidgetPrefab
    {
        get
        {
            if (rewardWidgetPrefab != null)
            {
                return rewardWidgetPrefab;
            }
            return RewardWidget.Load("Default");
        }
        set
        {
            rewardWidgetPrefab = value;
        }
    }
    /// <summary>
    /// Null means no prerequisites; RewardHelper checks for null before iterating.
    /// </summary>
    public IEnumerable<IReward> Prerequisites { get { return null; } }
    public IEnumerable<IReward> RequiredRewardShows { get { return null; } }
    public AudioSource RewardSoundOverride { get { return rewardSoundOverride; } }

    /// <summary>
    /// Only assets of type T under the path are loaded, and they are appended in reverse of the
    /// order Resources returns them.
    /// </summary>
    private static void AddRewards<T>(List<UnityEngine.Object> potentialRewardAssets, string resourcePath) where T : UnityEngine.Object, IReward
    {
        T[] resources = Resources.LoadAll<T>(resourcePath);

        for (int i = resources.Length - 1; i > -1; i--)
        {
            potentialRewardAssets.Add(resources[i]);
        }
    }

    /// <summary>
    /// With divideInTasks each step is queued on TaskManager instead of running at once. The steps
    /// share the local lists, so they depend on running in the order they are added: assets are
    /// loaded before they are collected, and rewards are sorted before they are published.
    /// </summary>
    public static void LoadRewards(bool divideInTasks = false)
    {
        Action<Action> addTask = (task) =>
        {
            if (divideInTasks)
            {
                TaskManager.AddTask(task);
            }
            else
            {
                task();
            }
        };

        // Load potential reward assets
        List<UnityEngine.Object> potentialRewardAssets = new List<UnityEngine.Object>();

        addTask(() =>
        {
			AddRewards<LevelPack>(potentialRewardAssets, "Content/Levels/Production");
        });
        addTask(() =>
        {
			AddRewards<Upgrade>(potentialRewardAssets, "Content/Upgrades/Production");
        });
        addTask(() =>
        {
			potentialRewardAssets.AddRange(Resources.LoadAll<UnityEngine.Object>("Content/Planes/Production"));
        });
        addTask(() =>
        {
			potentialRewardAssets.AddRange(Resources.LoadAll<UnityEngine.Object>("Other/Rewards/Generic"));
        });
        addTask(() =>
        {
			potentialRewardAssets.AddRange(Resources.LoadAll<UnityEngine.Object>("Content/Profile"));
        });

        // List of all rewards in the game
        List<IReward> rewards = new List<IReward>();
        // A requirement of Type.None gives the status from RewardStatus.FullyAchievedStatus. Any
        // other type gets a new status keyed by the title keyword. The requirement is initialized
        // only after the status is set.
        Action<IReward> addReward = (reward) =>
        {
            // Ensure Rewardrequirement is initialized
            if (reward.RewardRequirement == null)
            {
                reward.RewardRequirement = new RewardRequirement();
            }

            // Initialize RewardStatus
            if (reward.RewardRequirement.RequirementType == RewardRequirement.Type.None)
            {
                reward.RewardStatus = RewardStatus.FullyAchievedStatus;
            }
            else
            {
                reward.RewardStatus = new RewardStatus(reward.RewardTitle.Keyword);
            }

            // Intialize RewardRequirement
            reward.RewardRequirement.Initialize(reward);
            rewards.Add(reward);
        };

        // Collect individual rewards
        addTask(() =>
        {
            // An asset that implements IReward is added itself. A GameObject adds each of its
            // IReward components. Any other asset is ignored.
            foreach (UnityEngine.Object asset in potentialRewardAssets)
            {
                if (asset is IReward)
                {
                    addReward(asset as IReward);
                }
                else if (asset is GameObject)
                {
                    foreach (IReward transformReward in (asset as GameObject).GetComponents<IReward>())
                    {
                        addReward(transformReward as IReward);
                    }
                }
            }
        });

        // Collect plane skins
        addTask(() =>
        {
            foreach (Plane plane in Plane.LoadAll())
            {
                foreach (PlaneSkin planeSkin in plane.Skins)
                {
                    addReward(planeSkin);
                }
            }
        });

        // Collect LevelPack TimeTrialsRewards
        addTask(() =>
        {
            // Each pack gets a Reward built at runtime rather than loaded. For a pack keyword
            // "pack-a", its keyword is "pack-a-time-trials", and its title formats
            // "time-trials-reward" with the pack's translated title as "pack". The requirement and
            // sprite fields are set directly because their property setters discard values.
            foreach (LevelPack pack in LevelPack.LoadAll())
            {
                Reward timeTrialsReward = ScriptableObject.CreateInstance<Reward>();
                timeTrialsReward.title = new LocalizedText();
                timeTrialsReward.title.Keyword = pack.Title.Keyword + "-time-trials";
                timeTrialsReward.title.SetDynamicTranslation(() =>
                {
                    string packTitle = Localization.GetTranslation(pack.Title.Keyword);
                    return Localization.GetTranslation("time-trials-reward", "pack", packTitle);
                });
                timeTrialsReward.requirement = RewardRequirement.GetFullLevelPackScoreRequirement(pack);
                timeTrialsReward.sprite = pack.TimeTrialsRewardSprite;
                timeTrialsReward.RewardWidgetPrefab = RewardWidget.Load("LevelPackTimeTrials");
                // Links the reward back to the pack so the pack can reach it.
                pack.TimeTrialsReward = timeTrialsReward;
                addReward(timeTrialsReward);
                // The status only exists after addReward. Marking it shown keeps the
                // unshown-reward queries from returning it.
                timeTrialsReward.RewardStatus.IsShown = true;
            }
        });

        // Sort rewards
        addTask(() =>
        {
            // Level packs are ordered by their own comparison. Everything else is ordered by
            // requirement, then by title keyword.
            rewards.Sort((x, y) => RewardHelper.CompareTo(x, y));
        });

        // Save rewards to property
        addTask(() =>
        {
            Instances = rewards;

            // Handle remote settings
            HandleRemoteSettings();

            // The remote values are applied once now; the subscription reapplies them each time
            // the settings become available.
            RemoteSettingsProvider.SettingsAvailable += HandleRemoteSettings;
        });
    }

    public static void ForceUpdateRewardStatusCache()
    {
        foreach (IReward reward in Instances)
        {
            reward.RewardStatus.ForceUpdateStatusCache();
        }
    }

    /// <summary>
    /// Rewards already achieved are skipped, so a reward never goes from achieved back to not
    /// achieved here. The requirement is checked only for rewards not yet achieved.
    /// </summary>
    public static void UpdateRewardAchievements()
    {
        foreach (IReward reward in Instances)
        {
            // Check if the reward is already achivied
            if (reward.RewardStatus.IsAchieved)
            {
                continue;
            }

            // Check if the reward is achieved now
            bool isNowAchieved = reward.RewardRequirement.Check(reward);

            // Update achievement
            reward.RewardStatus.IsAchieved = isNowAchieved;

            // Analytics, quests
            if (isNowAchieved && reward.RewardRequirement.RequirementType != RewardRequirement.Type.None)
            {
                if (reward is Plane)
                {
                    Persistence.CompleteQuest(Quest.UnlockPlane);

                    Analytics.Service.DispatchPlaneUnlocked(reward as Plane);
                }
                else if (reward is PlaneSkin)
                {
                    Analytics.Service.DispatchSkinUnlocked(reward as PlaneSkin);
                }
                else if (reward is Upgrade)
                {
                    Analytics.Service.DispatchUpgradeUnlocked(reward as Upgrade);
                }
                else if (reward is LevelPack)
                {
                    Analytics.Service.DispatchLevelPackDiscovery(reward as LevelPack);
                }
                else if (reward is PlaneBundle)
                {
                    Analytics.Service.DispatchPlaneBundleUnlocked(reward as PlaneBundle);
                }
				else if (reward is ProfileAvatar)
				{
					Analytics.Service.DispatchProfileAvatarUnlocked(reward as ProfileAvatar);
				}
				else if (reward is ProfileTitle)
				{
					Analytics.Service.DispatchProfileTitleUnlocked(reward as ProfileTitle);
				}
			}
		}

		// Cheat detection
		if (Persistence.Coins > 10000 && Persistence.InAppPurchasesCount == 0 && Persistence.TotalAchievedStarCount == 0)
		{
			Persistence.IsCheating = true;
		}
	}

	/// <summary>
	/// Walks Instances in sorted order and returns the first reward that is achieved, not yet
	/// shown, and whose RequiredRewardShows are all shown. It returns null if there is none. On the
	/// way, it marks achieved rewards without a requirement as shown, so calling it changes state.
	/// </summary>
	public static IReward GetFirstUnshownReward()
    {
        foreach (IReward reward in Instances)
        {
            // Skip rewards that are not achieved yet
            if (!reward.RewardStatus.IsAchieved)
            {
                continue;
            }

            // Ignore if already shown
            if (reward.RewardStatus.IsShown)
            {
                continue;
            }

            // Auto-mark rewards without requirement as shown
            if (reward.RewardRequirement.RequirementType == RewardRequirement.Type.None)
            {
                reward.RewardStatus.IsShown = true;
                continue;
            }

            // Only show reward if all RequiredRewardShows are shown
            if (reward.RequiredRewardShows != null)
            {
                bool isOtherRewardMissing = false;

                foreach (IReward requiredReward in reward.RequiredRewardShows)
                {
                    if (!requiredReward.RewardStatus.IsShown)
                    {
                        isOtherRewardMissing = true;
                        break;
                    }
                }

                if (isOtherRewardMissing)
                {
                    continue;
                }
            }

			return reward;
        }

        return null;
    }

    /// <summary>
    /// Unlike GetFirstUnshownReward, this marks nothing as shown and ignores RequiredRewardShows;
    /// it returns every achieved, unshown reward in sorted order.
    /// </summary>
    public static List<IReward> GetUnshownRewards()
    {
        List<IReward> unshownRewards = new List<IReward>();

        foreach (IReward reward in Instances)
        {
            // Skip rewards that are not achieved yet
            if (!reward.RewardStatus.IsAchieved)
            {
                continue;
            }

            // Ignore if already shown
            if (reward.RewardStatus.IsShown)
            {
                continue;
            }

            unshownRewards.Add(reward);
        }

        return unshownRewards;
    }

    private static void HandleRemoteSettings()
    {
        foreach (IReward reward in Instances)
        {
            UnityEngine.Object rewardObject = null;

            // Rewards that are not Unity objects are passed with a null object.
            if (reward is UnityEngine.Object)
            {
                rewardObject = reward as UnityEngine.Object;
            }

            RemoteSettingsHelper.UpdateRemoteValues(reward.RewardRequirement, rewardObject);
        }
    }
}
