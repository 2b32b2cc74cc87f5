/*
 * Gathers debug controls as properties and methods, grouped by Category attributes and reached
 * through the single static instance Current: build info, progression cheats, language switches,
 * competitive rank setups, a subscription purchase, cloud save calls and test triggers. Most
 * members only read or write Persistence or PlayerPrefs, or forward one call to a game service.
 * The competitive actions first store a new star count and then send the scene's GameFSM into
 * CompetitivePromotionState, passing a star count equal to the new one or offset from it by one or
 * two. EndSeason reads SeasonEndMonth and SeasonEndYear, so they need valid values first.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Purchasing;

public class SROptions
{
    #region Game info

	[Category("Game Info")]
	public string Version
	{
		get
		{
			return Game.Instance.BuildVersion;
		}
	}

	[Category("Game Info")]
	public int BuildNumber
	{
		get
		{
			return 73;
		}
	}

	[Category("Game Info")]
	public string RemoteSettingsVersion
	{
		get
		{
			// Reports Development or Release from the running build's debug flag, not from
			// DebugBuild below, which reads a separate build constant.
			return (Debug.isDebugBuild ? "Development" : "Release") + " Version: " + RemoteSettingsProvider.Version + " TestGroup: " + RemoteSettingsProvider.TestGroup;
		}
	}

	[Category("Game Info")]
	public bool DebugBuild
	{
		get
		{
			return PriteTixBuildParameters.DEBUG_BUILD;
		}
	}

    [Category("Game Info")]
    public string BundleIdentifier
    {
        get
        {
            return "com.galrenix.rescuewings";
        }
    }

	#endregion

	#region Debug & Development

	[Category("Performance")]
	public bool DebugLogEnabled
	{
		get { return Persistence.DebugLogEnabled; }
		set { Persistence.DebugLogEnabled = value; }
	}

	#endregion

	#region Progression

	[Category("Progression")]
	public bool GodMode
	{
		get { return Persistence.GodModeEnabled; }
		set { Persistence.GodModeEnabled = value; }
	}

	[Category("Progression")]
	public void UnlockAll()
	{
		// Rewards are loaded first so Reward.Instances holds them; each one is then bought through
		// Persistence and has its achieved, shown and visited flags all set.
		Reward.LoadRewards(false);

		foreach (IReward reward in Reward.Instances)
		{
			Persistence.BuyReward(reward);
			reward.RewardStatus.IsAchieved = true;
			reward.RewardStatus.IsShown = true;
			reward.RewardStatus.IsVisited = true;
		}
	}

	[Category("Progression")]
	public void GainCoins()
	{
		Persistence.Coins += 1000;
	}

	[Category("Progression")]
	public void DepleteFuel()
	{
        // Takes only the whole part of the current fuel, so with 3.5 fuel 3 is taken and 0.5
        // stays.
        Persistence.TakeFuel(Mathf.FloorToInt(Persistence.GetFuel(true)));
	}

	[Category("Progression")]
	public bool DeleteSaveOnStartup
	{
		// A missing key reads as 0, and any stored value but 1 reads as false.
		get { return PlayerPrefs.GetInt("DeleteAllPlayerPrefsOnStartup", 0) == 1; }
		// Only the flag is stored; the splash scene wipes the save on the next start.
		set
		{
			PlayerPrefs.SetInt("DeleteAllPlayerPrefsOnStartup", value ? 1 : 0);
		}
	}

	[Category("Progression")]
	public void StartMission()
	{
		// Inactive slots get respawn times from midnight today, each next inactive slot one day
		// later: with slot 0 active and slots 1 and 2 inactive, slot 1 gets today and slot 2
		// tomorrow.
		DateTime newRespawnTime = DateTime.Today;
		
		// The index counts every slot, active or not, so it stays equal to the slot's position in
		// Slots.
		int index = 0;
		foreach (MissionSlot slot in MissionSlot.Slots)
		{
			if (!slot.IsActive)
			{
				Persistence.SetMissionRespawnTime(index, newRespawnTime);
				newRespawnTime = newRespawnTime.AddDays(1d);
			}

			index++;
		}

		LocalNotificationManager.Reschedule();
	}

	[Category("Progression")]
	public void ClearMissions()
	{
		foreach (MissionSlot slot in MissionSlot.Slots)
		{
			slot.Reset(true);
		}
	}

    #endregion

    #region Localization

    [Category("Localization")]
    public void SetLanguageToEnglish()
    {
        Localization.SetLanguage("English");
    }

    [Category("Localization")]
    public void SetLanguageToDutch()
    {
        Localization.SetLanguage("Dutch");
    }

    [Category("Localization")]
    public void SetLanguageToFrench()
    {
        Localization.SetLanguage("French");
    }

    [Category("Localization")]
    public void SetLanguageToItalian()
    {
        Localization.SetLanguage("Italian");
    }

    [Category("Localization")]
    public void SetLanguageToSpanish()
    {
        Localization.SetLanguage("Spanish");
    }

    [Category("Localization")]
    public void SetLanguageToGerman()
    {
        Localization.SetLanguage("German");
    }

    [Category("Localization")]
    public void SetLanguageToTurkish()
    {
        Localization.SetLanguage("Turkish");
    }

    [Category("Localization")]
    public void SetLanguageToPortuguese()
    {
        // This language is set by the name Brazilian Portuguese rather than the method's shorter
        // name.
        Localization.SetLanguage("Brazilian Portuguese");
    }

    [Category("Localization")]
    public void SetLanguageToRussian()
    {
        Localization.SetLanguage("Russian");
    }

    #endregion

    #region Competitive

	[Category("Competitive")]
	public void ResetCompetitiveRank()
	{
		Persistence.CompetitiveLeagueStars = 0;
	}

	[Category("Competitive")]
	public int CompetitiveStars
	{
		get
		{
			return Persistence.CompetitiveLeagueStars;
		}
		set
		{
			Persistence.CompetitiveLeagueStars = value;
		}
	}

	[Category("Competitive")]
	public void CompetitivePromoteLeague()
	{
		CompetitiveLeague currentLeague = Competitive.GetLeague(Persistence.CompetitiveLeagueStars);
		// GetNext supplies the league after the current one; when it gives null, Leagues[1] is
		// used instead.
		CompetitiveLeague nextLeague = ListHelper.GetNext(CompetitiveLibrary.Instance.Leagues, currentLeague);

		if (nextLeague == null)
		{
			nextLeague = CompetitiveLibrary.Instance.Leagues[1];
		}

		// Places the count one above the next league's base amount: with a base of 10, stars
		// become 11.
		Persistence.CompetitiveLeagueStars = Competitive.GetBaseStarAmountOfLeague(nextLeague) + 1;

		// The state gets the new count minus 2, one below the league's base, so with a base of 10
		// it gets 9.
		GameObject.FindObjectOfType<GameFSM>().GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(Persistence.CompetitiveLeagueStars - 2));
	}

	[Category("Competitive")]
	public void CompetitivePromoteStar()
	{
		// With a first league StarCount of 5, stars become 4 and the state below gets 3.
		Persistence.CompetitiveLeagueStars = CompetitiveLibrary.Instance.Leagues[0].StarCount - 1;
		
		GameObject.FindObjectOfType<GameFSM>().GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(Persistence.CompetitiveLeagueStars - 1));
	}

	[Category("Competitive")]
	public void CompetitiveDemoteLeague()
	{
		CompetitiveLeague currentLeague = Competitive.GetLeague(Persistence.CompetitiveLeagueStars);

		// Drops to one below the current league's base, clamped at 0: base 10 gives 9 stars and
		// the state gets 11, while base 0 gives 0 stars and the state gets 2.
		Persistence.CompetitiveLeagueStars = Mathf.Max(0, Competitive.GetBaseStarAmountOfLeague(currentLeague) - 1);
		
		GameObject.FindObjectOfType<GameFSM>().GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(Persistence.CompetitiveLeagueStars + 2));
	}

	[Category("Competitive")]
	public void CompetitiveDemoteStar()
	{
		// With a first league StarCount of 5, stars become 3 and the state gets 4, one above the
		// stored count.
		Persistence.CompetitiveLeagueStars = CompetitiveLibrary.Instance.Leagues[0].StarCount - 2;
		
		GameObject.FindObjectOfType<GameFSM>().GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(Persistence.CompetitiveLeagueStars + 1));
	}

	[Category("Competitive")]
	public void CompetitivePromoteCantLoseStar()
	{
		Persistence.CompetitiveLeagueStars = CompetitiveLibrary.Instance.Leagues[0].StarCount - 1;
		
		// Here the state gets the stored count unchanged, unlike the promote and demote actions
		// above.
		GameObject.FindObjectOfType<GameFSM>().GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(Persistence.CompetitiveLeagueStars));
	}

	[Category("Competitive")]
	public void CompetitivePromoteNoStarEarned()
	{
		// Stores two stars above the first league's StarCount and passes that same count to the
		// state; a StarCount of 5 gives 7.
		Persistence.CompetitiveLeagueStars = CompetitiveLibrary.Instance.Leagues[0].StarCount + 2;
		
		GameObject.FindObjectOfType<GameFSM>().GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(Persistence.CompetitiveLeagueStars));
	}

	[Category("Competitive")]
	public int SeasonEndMonth { get; set; }

	[Category("Competitive")]
	public int SeasonEndYear { get; set; }

	[Category("Competitive")]
	public void EndSeason()
	{
		Persistence.CompetitiveSeasonEnded = true;

		// Both properties start at 0, which the DateTime constructor rejects with an exception,
		// since months run 1 to 12 and years from 1; the season-ended flag is already stored by
		// then.
		DateTime seasonMonth = new DateTime(SeasonEndYear, SeasonEndMonth, 1);
		// The season is keyed by the first day of the chosen month, and the current star count is
		// recorded as its highest.
		Persistence.SetCompetitiveSeasonHighestStars(seasonMonth, Persistence.CompetitiveLeagueStars);
		Persistence.CompetitiveLastPlayedSeasonDate = seasonMonth;
		
		GameObject.FindObjectOfType<GameFSM>().GotoState<EnterState>(true);
	}

	#endregion

    #region In App Purchases

    [Category("IAPs")]
    public void Subscribe()
    {
        InAppPurchases.Purchase(InAppPurchases.ProductID.subscription_2, () => { UnityEngine.Debug.Log("Subscription succesfully purchased."); }, () => { UnityEngine.Debug.Log("Subscription purchase failed."); });
    }

    [Category("IAPs")]
    public void PrintSubscriptionLogs()
    {
        PrintSubscriptionInfo(InAppPurchases.ProductID.subscription_2);
    }

    #endregion

    #region Cloud Save

    [Category("Cloud Save")]
    public void GetSave()
    {
        // The success flag passed to the callback is discarded, as it is in Synchronise below.
        CloudSave.LoadFromCloud((isSucces) => { });
    }

    [Category("Cloud Save")]
    public void SetSave()
    {
        CloudSave.SaveToCloud(0f);
    }

    [Category("Cloud Save")]
    public void Synchronise()
    {
        CloudSave.Synchronise((isSucces) => { });
    }
    #endregion

    #region Tests

    [Category("Tests")]
    public void SendBrokenAnalyticEvent()
    {
        // The same GUID is used as the payload and written to the log, so the dispatched event can
        // be matched with this log line.
        Guid g = Guid.NewGuid();
        Analytics.Service.DispatchBrokenEvent(g.ToString());
        Debug.Log("Broken event sent. Payload: " + g.ToString());
    }

    [Category("Tests")]
    public void PlayAd()
    {
        Advertisement.PlayAd(AdType.Interstitial, "TEST", () => Debug.Log("Added completed"));
    }

    [Category("Tests")]
    public float TimeSecondsOffset
    {
        get { return Persistence.DebugDateTimeSecondsOffset; }
        set { Persistence.DebugDateTimeSecondsOffset = value; }
    }

    #endregion

    #region testCustom
    /// <summary>
    /// Logs the subscription details only when the product has a receipt and its definition type is
    /// Subscription; otherwise one line says which of the two checks failed.
    /// </summary>
    private static void PrintSubscriptionInfo(InAppPurchases.ProductID productID)
    {
        Product p = InAppPurchases.GetProduct(productID);

        if (p.receipt != null)
        {
            if (p.definition.type == ProductType.Subscription)
            {
                SubscriptionManager subManager = new SubscriptionManager(p, null);
                SubscriptionInfo info = subManager.getSubscriptionInfo();

                Debug.Log("product id is: " + info.getProductId());
                Debug.Log("purchase date is: " + info.getPurchaseDate());
                Debug.Log("subscription next billing date is: " + info.getExpireDate());
                Debug.Log("is subscribed? " + info.isSubscribed().ToString());
                Debug.Log("is expired? " + info.isExpired().ToString());
                Debug.Log("is cancelled? " + info.isCancelled());
                Debug.Log("product is in free trial peroid? " + info.isFreeTrial());
                Debug.Log("product is auto renewing? " + info.isAutoRenewing());
                Debug.Log("subscription remaining valid time until next billing date is: " + info.getRemainingTime());
                Debug.Log("is this product in introductory price period? " + info.isIntroductoryPricePeriod());
                Debug.Log("the product introductory localized price is: " + info.getIntroductoryPrice());
                Debug.Log("the product introductory price period is: " + info.getIntroductoryPricePeriod());
                Debug.Log("the number of product introductory price period cycles is: " + info.getIntroductoryPricePeriodCycles());
            }
            else
            {
                Debug.Log("the product is not a subscription product");
            }
        }
        else
        {
            Debug.Log("the product should have a valid receipt");
        }
    }

    #endregion

    #region Custom options

    /// <summary>
    /// Created by the static initializer; Current always returns this object, so its values and
    /// PropertyChanged subscribers are shared by all callers.
    /// </summary>
    static readonly SROptions _current = new SROptions();

    public static SROptions Current
    {
        get { return _current; }
    }

    public event SROptionsPropertyChanged PropertyChanged;
    /// <summary>
    /// Invokes PropertyChanged with this instance and the given name, and does nothing when there
    /// are no subscribers; none of the setters in this class call it.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, propertyName);
        }
    }

    #endregion

    #region Custom attributes

    /// <summary>
    /// Stores Min and Max as given; nothing here checks that Min is at most Max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute
    {
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        public readonly double Increment;

        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class SortAttribute : Attribute
    {
        public readonly int SortPriority;

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }
    }

    /// <summary>
    /// Inside SROptions this nested type is what DisplayName refers to, ahead of the
    /// System.ComponentModel attribute of the same name imported above.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public readonly string Name;

        public DisplayNameAttribute(string name)
        {
            Name = name;
        }
    }

    #endregion
}
