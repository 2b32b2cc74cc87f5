/*
 * Holds the game's economy tuning (fuel, coin rewards, prices, shop coin packs, mission and report
 * settings) as a single asset, with remote settings able to override the values. Initialize loads
 * that asset into the static Instance, applies remote values at once and applies them again each
 * time RemoteSettingsProvider raises SettingsAvailable. The query methods combine these values
 * with quest progress from Persistence and subscription state from InAppPurchases. Initialize must
 * run before Instance or any method that reads it is used.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[CreateAssetMenu(menuName = "PriteTix/Monetization")]
public class Monetization : ScriptableObject, IRemoteTweakable
{
	/// <summary>
	/// One coin pack offered in the shop. Its Coins can be replaced from remote settings by list
	/// position.
	/// </summary>
	[Serializable]
	public class ShopCoinAmount
	{
		public int Coins;
		public GameObject Icon;
		public InAppPurchases.ProductID ProductID;
		public LocalizedText Title;
	}

	// Exposed Data:

	// * Fuel * //
	[Header("Fuel"), SerializeField, RemoteValue] public int InitialFuelMax;
	[SerializeField, RemoteValue] public float FuelRefillPerHour;
	[SerializeField, RemoteValue] public int LvlUpRefuelAmount;
	[SerializeField, RemoteValue] public int LevelFuelCost;
	[SerializeField, RemoteValue] public int SurvivalFuelCost;
	[SerializeField, RemoteValue] public int CompetitiveFuelCost;



	// * Coins * //
	[Header("Coins"), SerializeField, RemoteValue] public int[] LevelStarCoinRewards;
	[SerializeField, RemoteValue] public int LevelFirstTimeFullScoreCoinReward;
	[SerializeField, RemoteValue] public int LevelAllStarCoinReward;
	[SerializeField, RemoteValue] public int LevelAllMedalsCoinReward;
	/// <summary>
	/// List order matters: the remote override writes coin values by index. Lookups by medal use
	/// the first entry with that medal.
	/// </summary>
	[SerializeField, RemoteValue] private List<MedalCoinReward> levelMedalCoinRewards;
	[Serializable] private class MedalCoinReward
	{
		[SerializeField] public TimeMedal Medal = TimeMedal.None;
		[SerializeField] public int Coins;
	}
	[SerializeField, RemoteValue] public int LevelFirstTimeGoldMedalReward;
	/// <summary>
	/// Private, so it is read only by GetLevelPackBuyoutPrice, which multiplies a pack's price by
	/// it.
	/// </summary>
	[SerializeField, RemoteValue] private int LevelPackBuyoutPriceFactor;
	[SerializeField, RemoteValue] public int ShopAdwatchCoinReward;
	[SerializeField, RemoteValue] public int ShopVisitFacebookCoinReward;
	[SerializeField, RemoteValue] public int CompetitiveMatchWinCoinReward;


	// * Lvl Coin Bonus * //
	[Header("Lvl Coin Bonus"), SerializeField, RemoteValue] int experienceLevelCoinBonusStart;
	/// <summary>
	/// Experience levels between the start and end values scale the coin bonus from zero up to the
	/// max value; see GetExperienceLevelCoinRewardBonusFactor.
	/// </summary>
	[SerializeField, RemoteValue] int experienceLevelCoinBonusEnd;
	[SerializeField, RemoteValue] int experienceLevelCoinBonusMax;


	// * Upgrades * //
	[Header("Upgrades"), SerializeField, RemoteValue] public int UpgradeTimeoutDuration;
	[SerializeField, RemoteValue] public int UpgradeLimit;

	// * Ad Revive * //
	[Header("Ad Revive"), SerializeField, RemoteValue] public int AdReviveMinFiresFlushed;
	[SerializeField, RemoteValue] public float AdReviveMinHighscoreFactor;

	// * Coin Revive * //
	[Header("Coin Revive"), SerializeField, RemoteValue] public int CoinRevivePrice;

	// * Shop * //
	[Header("Shop"), SerializeField, RemoteValue] public int ShopStarterPackCoinReward;
	[SerializeField, RemoteValue] public int ShopStarterPackFuelMaxReward;
	[SerializeField, RemoteValue] public List<ShopCoinAmount> ShopCoinAmounts;

	// * Profile * //
	[Header("Profile"), SerializeField, RemoteValue] public int AvatarBundleOfferDaysDuration;

	// * Missions * //
	[Header("Missions"), SerializeField, RemoteValue] public int MissionSlotCount;
	[SerializeField, RemoteValue] public int MissionRespawnNotificationDelaySeconds;

	// * Report * //
	[Header("Report"), SerializeField, RemoteValue] public int ReportRewardCoinsPerPriteTix;
	[SerializeField, RemoteValue] public int ReportRewardMaxCoins;

	// * Competitive * //
	[Header("Competitive"), SerializeField, RemoteValue] public int CompetitiveLeaguesDroppedOnSeasonStart;
	[Tooltip("The amount of hours offset from this play session that the notification will show (for example: 23.5)"), SerializeField, RemoteValue] public float ReportRewardNotificationTimeOffset;
	[Tooltip("The amount of hours offset from this play session that the report reward will be claimable on startup (for example: 19.5)"), SerializeField, RemoteValue] public float ReportRewardCollectableTimeOffset;

	// * Other * //
	[Header("Other"), SerializeField, RemoteValue] public int LevelFailsBeforeShowingPlaneOffer;


	// Instance:
	public static Monetization Instance { get; private set; }

	/// <summary>
	/// Returns the asset's name, so the prefix changes if the asset is renamed.
	/// </summary>
	public string RemoteSettingsPrefix { get { return name; } }

	// Other:
	public ShopCoinAmount SmallestShopCoinAmount { get { return ShopCoinAmounts[0]; } }


	// Methods:
	public static void Initialize()
	{
		// If no Monetization asset exists at this Resources path, Instance stays null and the code
		// below that reads Instance will fail.
		Instance = Resources.Load<Monetization>("Other/Monetization");

		// Applies any remote values already available before subscribing, so the asset is up to
		// date even if the event does not fire again.
		HandleRemoteSettingsAvailable();
		RemoteSettingsProvider.SettingsAvailable += HandleRemoteSettingsAvailable;
	}

	public int GetMaxFuel()
	{
		// For example, with InitialFuelMax 5 and ShopStarterPackFuelMaxReward 3, a player who
		// completed the BuyStarterPack quest gets 8.
		int max = InitialFuelMax;

		if (Persistence.IsQuestCompleted(Quest.BuyStarterPack))
			max += ShopStarterPackFuelMaxReward;

		return max;
	}

	public bool HasUnlimitedFuel()
	{
		// The subscription_2 subscription grants this perk and the other perks below. Some of them
		// can also be unlocked permanently by a completed purchase quest.
		return InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2) || Persistence.IsQuestCompleted(Quest.BuyUnlimitedFuel);
	}

	public bool HasUnlimitedUpgrades()
	{
		return InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2);
	}

	public bool HasFreeUpgrades()
	{
		return InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2);
	}

	public bool ArePlaneBundlesUnlocked()
	{
		return InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2);
	}

	public bool IsFirstReviveFree()
	{
		return InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2) || Persistence.IsQuestCompleted(Quest.BuyFirstReviveFree);
	}

	public bool IsCheckpointStartFree()
	{
		return InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2);
	}

	public bool HasAutoDoubleCoins()
	{
		return Persistence.IsQuestCompleted(Quest.BuyDoubleCoins) || InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2);
	}

	public int GetShopCoinAmount(InAppPurchases.ProductID productID)
	{
		// Reads from Instance rather than this and returns the first matching pack. An unknown
		// product logs a warning and yields 0 coins.
		ShopCoinAmount amount = Instance.ShopCoinAmounts.Find(x => x.ProductID == productID);

		if (amount == null)
		{
			Debug.LogWarning("Shop coin amount could not be found for product: " + productID.ToString());
			return 0;
		}

		return amount.Coins;
	}

	public int GetMedalCoinReward(TimeMedal medal)
	{
		// A medal with no entry, such as TimeMedal.None when it is not listed, gives no reward.
		MedalCoinReward reward = levelMedalCoinRewards.Find(x => x.Medal == medal);

		if (reward == null)
			return 0;

		return reward.Coins;
	}

	public int GetReportCoinReward(int flushCount)
	{
		// For example, with 10 coins per flush and a cap of 30, 4 flushes give min(40, 30) = 30
		// coins.
		return Mathf.Min(flushCount * ReportRewardCoinsPerPriteTix, ReportRewardMaxCoins);
	}

	public int GetLevelPackBuyoutPrice(LevelPack pack)
	{
		return pack.Price * LevelPackBuyoutPriceFactor;
	}

	public float GetExperienceLevelCoinRewardBonusFactor()
	{
		// The experience level is mapped to 0..1 across the start..end range and clamped. For
		// example, with start 10, end 20 and max 1, level 15 gives 0.5 and a factor of 1.5. Levels
		// at or below the start give 1, and levels at or above the end give 1 + max.
		float experienceBonusProportion = Mathf.Clamp01(Mathf.InverseLerp(experienceLevelCoinBonusStart, experienceLevelCoinBonusEnd, Persistence.ExperienceLevel));
		float bonus = (experienceBonusProportion * experienceLevelCoinBonusMax);

		return 1f + bonus;
	}

	static void HandleRemoteSettingsAvailable()
	{
		// Each list override expects a comma-separated string with exactly one entry per existing
		// element. Otherwise it is ignored. Entries that fail to parse leave that element's
		// current value unchanged.
		if (RemoteSettingsProvider.HasKey(RemoteSettingsProvider.SHOP_COIN_AMOUNTS_KEY))
		{
			string remoteString = RemoteSettingsProvider.GetString(RemoteSettingsProvider.SHOP_COIN_AMOUNTS_KEY);
			string[] elements = remoteString.Split(',');

			if (elements.Length == Instance.ShopCoinAmounts.Count)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					int coins = Instance.ShopCoinAmounts[i].Coins;

					if (int.TryParse(elements[i], out coins))
						Instance.ShopCoinAmounts[i].Coins = coins;
				}
			}
		}
		if (RemoteSettingsProvider.HasKey(RemoteSettingsProvider.LEVEL_MEDAL_COIN_REWARDS_KEY))
		{
			string remoteString = RemoteSettingsProvider.GetString(RemoteSettingsProvider.LEVEL_MEDAL_COIN_REWARDS_KEY);
			string[] elements = remoteString.Split(',');

			if (elements.Length == Instance.levelMedalCoinRewards.Count)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					int coins = Instance.levelMedalCoinRewards[i].Coins;

					if (int.TryParse(elements[i], out coins))
						Instance.levelMedalCoinRewards[i].Coins = coins;
				}
			}
		}
		if (RemoteSettingsProvider.HasKey(RemoteSettingsProvider.LEVEL_STAR_COIN_REWARDS_KEY))
		{
			string remoteString = RemoteSettingsProvider.GetString(RemoteSettingsProvider.LEVEL_STAR_COIN_REWARDS_KEY);
			string[] elements = remoteString.Split(',');

			if (elements.Length == Instance.LevelStarCoinRewards.Length)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					int coins = Instance.LevelStarCoinRewards[i];

					if (int.TryParse(elements[i], out coins))
						Instance.LevelStarCoinRewards[i] = coins;
				}
			}
		}

		// Runs after the three list overrides and passes the instance to the helper that updates
		// the other remote values.
		RemoteSettingsHelper.UpdateRemoteValues(Instance, Instance);
	}
}
