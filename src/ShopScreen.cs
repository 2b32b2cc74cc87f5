/*
 * Builds a paged shop UI and turns its button clicks into public events, so whoever subscribes
 * handles the actual purchases, ads and visits. On initialization it instantiates five pages under
 * this screen's transform and fills them with buttons. On show, a fresh HorizontalScrollSnap is
 * instantiated, its pagination items are cloned from a template inside it, and the pages are
 * reparented into it. On hide, the pages are moved back and the scroll snap is destroyed. Each
 * page change updates analytics, which page's buttons accept input, and the pagination highlight.
 */
using System;
using System.Collections.Generic;
using static ABTesting;
using ScreenCategory = Analytics.ScreenCategory;
using DG.Tweening;
using static Monetization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ShopScreen : AbstractScreen<ShopScreen>
{
	/// <summary>
	/// Names a page by its content; enum order is not scroll order, which ConstructButtons decides.
	/// </summary>
	public enum PageIndex
	{
		Perks, Subscription, Coins, FreeStuf, Starter
	}

	[Header("Resources")]
	[SerializeField]
	private HorizontalScrollSnap scrollSnapPrefab;
	[SerializeField]
	private ShopPage pagePrefab;
	[SerializeField]
	private ShopButton buttonPrefabSmall;
	[SerializeField]
	private ShopButton buttonPrefabStarterPack;
	[SerializeField]
	private ShopButton buttonPrefabSubscribe;
	[SerializeField]
	private ShopButton buttonPrefabAdWatch;
	[Space]
	[SerializeField]
	private GameObject doubleCoinsIcon;
	[SerializeField]
	private GameObject unlimitedFuelIcon;
	[SerializeField]
	private GameObject firstReviveFreeIcon;
	[Space]
	[SerializeField]
	private GameObject adwatchCoinsIcon;
	[SerializeField]
	private GameObject adwatchFuelIcon;
	[SerializeField]
	private GameObject visitFacebookIcon;

	[Header("References")]
	[SerializeField]
	private Transform scrollSnapContainer;

	private readonly List<ShopPage> pages = new List<ShopPage>();
	private readonly List<ShopButton> buttons = new List<ShopButton>();
	private readonly List<ShopPageButton> pagination = new List<ShopPageButton>();

	private HorizontalScrollSnap scrollSnap;

	private int startPageIndex;

	private ShopButton visitFacebookButton;

	/// <summary>
	/// Raised from the button callbacks built in ConstructButtons; each callback checks for a null
	/// subscriber list first, so unsubscribed clicks do nothing.
	/// </summary>
	public event Action OnBuyStarterPack;
	public event Action OnBuyDoubleCoins;
	public event Action OnBuyUnlimitedFuel;
	public event Action OnBuyFirstReviveFree;
	public event Action OnSubscribe;
	public event Action<Monetization.ShopCoinAmount, Transform> OnBuyCoins;
	public event Action<Transform> OnFreeCoins;
	public event Action OnFreeRefuel;
	public event Action<Transform> OnVisitFacebook;

	public void SetStartPage(PageIndex pageIndex)
	{
		// The stored index is a position in pages, which depends on the A/B order chosen in
		// ConstructButtons. A page not found, including any lookup before OnInitialize has filled
		// the list, falls back to 0. The value is read only when ReinstantiateScrollSnap builds a
		// new scroll snap.
		ShopPage pageByIndex = pages.Find(x => x.PageIndex == pageIndex);
		startPageIndex = pageByIndex == null ? 0 : pages.IndexOf(pageByIndex);
	}

	public void UpdateButtonsStatus()
	{
		buttons.ForEach(x => x.UpdateStatus());

		UpdateVisitFacebookButtonInfo();
	}

	/// <summary>
	/// The number is the scroll position, not the PageIndex value. Position 2 gives "SHOP_PAGE_2",
	/// which is Perks in one ordering and Subscription in the other.
	/// </summary>
	public string GetScreenName(int shopPageIndex = 0)
	{
		return "SHOP_PAGE_" + shopPageIndex;
	}

	protected override void OnInitialize()
	{
		ConstructButtons();
	}

	protected override void OnShow()
	{
		gameObject.SetActive(true);

		// Has no effect if a scroll snap still exists from an earlier show.
		ReinstantiateScrollSnap();
	}

	protected override void OnHide()
	{
		gameObject.SetActive(false);

		DestroyScrollSnap();
	}

	private void OnScrollSnapPageChanged(int pageIndex)
	{
		DispatchScreenOpenedAnalytics();

		for(int i = 0; i < pages.Count; ++i)
		{
			// Only the visible page's buttons are interactable, so buttons on neighbouring pages
			// cannot be pressed while they slide past.
			bool isCurrentPage = (i == pageIndex);
			pages[i].SetButtonsInteractable(isCurrentPage);
		}

		UpdatePagination();
	}

	private void OnPageButtonClicked(ShopPageButton pageButton)
	{
		// Works because pages were added to the scroll snap in list order, so a list index equals
		// a scroll position.
		int pageIndex = pages.IndexOf(pageButton.Page);
		scrollSnap.GoToScreen(pageIndex);
	}

#region Buttons

	/// <summary>
	/// Population of the pages with the appropriate buttons.
	/// </summary>
	private void ConstructButtons()
	{
		// The variables are named by content, not position; the add order below sets the scroll
		// order. With subscription first the order is Subscription, Starter, Perks, Coins,
		// FreeStuf. Otherwise it is Starter, Perks, Subscription, Coins, FreeStuf.
		ShopPage page1 = null, page2 = null, page3 = null;

		if(Service.IsShopSubscriptionOnFirstPage)
		{
			page1 = AddPage("shop-page-subscription", PageIndex.Subscription);
			page2 = AddPage("shop-page-starter", PageIndex.Starter);
			page3 = AddPage("shop-page-perks", PageIndex.Perks);
		}
		else
		{
			page2 = AddPage("shop-page-starter", PageIndex.Starter);
			page3 = AddPage("shop-page-perks", PageIndex.Perks);
			page1 = AddPage("shop-page-subscription", PageIndex.Subscription);
		}

		var page4 = AddPage("shop-page-coins", PageIndex.Coins);
		var page5 = AddPage("shop-page-free-stuff", PageIndex.FreeStuf);


		// Starter page

		AddButton(page2, buttonPrefabStarterPack).Initialize(InAppPurchases.ProductID.starter_pack, Quest.BuyStarterPack, ShopButton.ButtonType.Pay, () => { if(OnBuyStarterPack != null) OnBuyStarterPack(); });


		// Perks page
		
		AddButton(page3, buttonPrefabSmall).Initialize(unlimitedFuelIcon, "product-unlimited-fuel-title", "product-unlimited-fuel-info", InAppPurchases.ProductID.unlimited_fuel_permanent, Quest.BuyUnlimitedFuel, ShopButton.ButtonType.Pay, () => { if(OnBuyUnlimitedFuel != null) OnBuyUnlimitedFuel(); });
		AddButton(page3, buttonPrefabSmall).Initialize(doubleCoinsIcon, "product-double-coins-title", "product-double-coins-info", InAppPurchases.ProductID.double_coins, Quest.BuyDoubleCoins, ShopButton.ButtonType.Pay, () => { if(OnBuyDoubleCoins != null) OnBuyDoubleCoins(); });
		AddButton(page3, buttonPrefabSmall).Initialize(firstReviveFreeIcon, "product-first-revive-free-title", "product-first-revive-free-info", InAppPurchases.ProductID.first_revive_free, Quest.BuyFirstReviveFree, ShopButton.ButtonType.Pay, () => { if(OnBuyFirstReviveFree != null) OnBuyFirstReviveFree(); });


		// Subscription page

		AddButton(page1, buttonPrefabSubscribe).Initialize(InAppPurchases.ProductID.subscription_2, Quest.None, ShopButton.ButtonType.Pay, () => { if(OnSubscribe != null) OnSubscribe(); });


		// Page 4

		Monetization.ShopCoinAmount baseAmount = Monetization.Instance.ShopCoinAmounts[0];
		// The first ShopCoinAmounts entry is the baseline for savings, as coins per price unit.
		// For example, 1000 coins at 1.0 gives 1000. A pack of 5000 at 4.0 gives 1250, so savings
		// = (1250-1000)/1000 = 0.25, shown as "25%". A zero base price gives baseValue 0, and the
		// savings block below is skipped.
		float basePrice = InAppPurchases.GetPrice(baseAmount.ProductID);
		float baseValue = (basePrice != 0f) ? baseAmount.Coins/basePrice : 0f;

		List<Monetization.ShopCoinAmount> coinAmounts = Monetization.Instance.ShopCoinAmounts;

		// Reverses a copy so the shared list in Monetization keeps its order. The baseline above
		// is still taken from the original first entry.
		if(Service.IsShopCoinsOrderDecending)
		{
			coinAmounts = new List<Monetization.ShopCoinAmount>(Monetization.Instance.ShopCoinAmounts);
			coinAmounts.Reverse();
		}

		foreach(var coinAmount in coinAmounts)
		{
			ShopButton coinButton = AddButton (page4, buttonPrefabSmall);
			// Each foreach iteration has its own coinAmount and coinButton, so every click handler
			// reports its own pack and reward locator.
			coinButton.Initialize(coinAmount.Icon, coinAmount.Title.Keyword, "product-coins-info", coinAmount.ProductID, Quest.None, ShopButton.ButtonType.Pay, () => { if(OnBuyCoins != null) OnBuyCoins(coinAmount, coinButton.CoinRewardLocator); });
			coinButton.GetInfoText().LocalizedText.SetDynamicTranslation(() => {
				string coinsString = StringHelper.AbbreviateInt(coinAmount.Coins, 4);
				return Localization.GetTranslation("product-coins-info", "coins", coinsString);
			});

			if(basePrice != 0f)
			{
				float price = InAppPurchases.GetPrice(coinAmount.ProductID);
				float value = coinAmount.Coins/price;
				float priceSavings = (value - baseValue)/baseValue;

				// The baseline pack has zero savings, and packs with worse value than it get no
				// tooltip.
				if(priceSavings > 0f)
				{
					coinButton.SetTooltip(() => {
						string savingsString = Mathf.RoundToInt(priceSavings*100f) + "%";
						return Localization.GetTranslation("product-coins-tooltip", "amount", savingsString);
					});
				}
			}
		}


		// Page 5

		ShopButton adwatchCoinsButton = AddButton(page5, buttonPrefabSmall);
		// Ad-watch and visit buttons pass an empty product ID, since nothing is bought.
		adwatchCoinsButton.Initialize(adwatchCoinsIcon, "shop-free-coins-title", string.Empty, string.Empty, Quest.None, ShopButton.ButtonType.Adwatch, () => { if(OnFreeCoins != null) OnFreeCoins(adwatchCoinsButton.CoinRewardLocator); });
		adwatchCoinsButton.GetInfoText().LocalizedText.SetDynamicTranslation(() => {
			string coinsString = StringHelper.AbbreviateInt(Monetization.Instance.ShopAdwatchCoinReward, 4);
			return Localization.GetTranslation("product-coins-info", "coins", coinsString);
		});

		AddButton(page5, buttonPrefabSmall).Initialize(adwatchFuelIcon, "shop-free-refuel-title", "shop-free-refuel-info", string.Empty, Quest.None, ShopButton.ButtonType.Adwatch, () => { if(OnFreeRefuel != null) OnFreeRefuel(); });
		// Kept in a field because UpdateVisitFacebookButtonInfo replaces its info text, both here
		// and on every UpdateButtonsStatus call.
		visitFacebookButton = AddButton(page5, buttonPrefabSmall);
		visitFacebookButton.Initialize(visitFacebookIcon, "shop-visit-facebook-title", string.Empty, string.Empty, Quest.None, ShopButton.ButtonType.Visit, () => { if(OnVisitFacebook != null) OnVisitFacebook(visitFacebookButton.CoinRewardLocator); });

		UpdateVisitFacebookButtonInfo();
	}

	private void UpdateVisitFacebookButtonInfo()
	{
		// Before the VisitedFacebook quest is completed, the text advertises the coin reward;
		// afterwards it shows the plain visit text.
		visitFacebookButton.GetInfoText().LocalizedText.SetDynamicTranslation(() => {
			if(Persistence.IsQuestCompleted(Quest.VisitedFacebook))
			{
				return Localization.GetTranslation("visit-facebook-info");
			}
			else
			{
				string coinsString = StringHelper.AbbreviateInt(Monetization.Instance.ShopVisitFacebookCoinReward, 4);
				return Localization.GetTranslation("product-coins-info", "coins", coinsString);
			}
		});
	}

	private ShopPage AddPage(string pageKey, PageIndex pageIndex)
	{
		// Pages are parented to the screen, not the scroll snap, because the scroll snap exists
		// only while the screen is shown.
		var shopPage = Instantiate(pagePrefab, transform);
		shopPage.Initialize(pageKey, pageIndex);
		pages.Add(shopPage);
		
		return shopPage;
	}

	private ShopButton AddButton(ShopPage page, ShopButton buttonPrefab)
	{
		// Tracked in buttons as well as in its page, so UpdateButtonsStatus can refresh every
		// button across pages.
		var shopButton = Instantiate(buttonPrefab, transform);
		page.AddButton(shopButton);
		buttons.Add(shopButton);
		
		return shopButton;
	} 

#endregion

#region Scroll Snap and Pagination

	private void ReinstantiateScrollSnap()
	{
		// Is already instantiated?
		if(scrollSnap != null)
		{
			return;
		}

		scrollSnap = Instantiate(scrollSnapPrefab, scrollSnapContainer);
		scrollSnap.transform.Reset();

		// The old pagination items lived inside the destroyed scroll snap, so the list is rebuilt
		// here.
		pagination.Clear();

		// Instantiate pagination items
		var pageButtonTemplate = scrollSnap.gameObject.GetComponentInChildren<ShopPageButton>();
		// With no template, no pagination is built and UpdatePagination loops over nothing.
		if(pageButtonTemplate == null)
		{
			Debug.LogError("Can't instantiate pagination because the template could not be found.");
		}
		else
		{
			foreach(var page in pages)
			{
				var pageButton = Instantiate(pageButtonTemplate, pageButtonTemplate.transform.parent);
				pageButton.Initialize(page);
				pageButton.OnClick += OnPageButtonClicked;
				pagination.Add(pageButton);
			}

			// Removed immediately rather than at the end of the frame, so only the per-page copies
			// remain as siblings.
			DestroyImmediate(pageButtonTemplate.gameObject);
		}

		UpdatePagination();

		// Reinsert pages in the scroll snap
		pages.ForEach(x => scrollSnap.AddChild(x.gameObject));

		// NOTE: Careful, initialization order is crucial here since StartingScreen and JumpOnEnable overrides CurrentPage after Init has been called. At the same time, calling
		// OnScrollSnapPageChanged right in Init is way too early as before init it doesn't know the actual page that is shown.

		scrollSnap.StartingScreen = startPageIndex;
		scrollSnap.JumpOnEnable = true;

		// Setting the page directly and calling the handler by hand makes analytics,
		// interactability and pagination match the start page at once.
		scrollSnap.CurrentPage = startPageIndex;
		OnScrollSnapPageChanged(startPageIndex);

		// Registered after the manual call; later swipes and GoToScreen calls arrive through this
		// listener.
		scrollSnap.OnSelectionPageChangedEvent.AddListener(OnScrollSnapPageChanged);
	}

	private void DestroyScrollSnap()
	{
		if(scrollSnap == null)
		{
			return;
		}

		// NOTE: Restoring pages into our transform so they are not destroyed together with the scroll snap.
		pages.ForEach(x => x.transform.SetParent(transform));

		// Once the scroll snap is destroyed, Unity's null comparison treats the field as null, so
		// the next show builds a new one.
		Destroy(scrollSnap.gameObject);
	}

	// Report analytics
	private void DispatchScreenOpenedAnalytics()
	{
		// Reads scrollSnap.CurrentPage rather than the index passed to the page-change handler.
		string screenName = GetScreenName(scrollSnap.CurrentPage);
		ScreenShowRecorder.DispatchScreenShow(this, ScreenCategory.SHOP, screenName, null);		
	}

	private void UpdatePagination()
	{
		for(int i = 0; i < pagination.Count; i++)
		{
			// Exactly one item is active at a time, and its index aligns with the page index
			// because pagination was built in pages order.
			pagination[i].SetActive(i == scrollSnap.CurrentPage);
		}
	}

#endregion
}
