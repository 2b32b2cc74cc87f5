/*
 * Wraps Unity IAP for the game's shop. Initialize registers each ProductID with a purchase action
 * and starts the store, and the store's reply through OnInitialized or OnInitializeFailed sets the
 * static state that the queries read. Purchase records an intent transaction, keeps the caller's
 * callbacks and starts one store purchase at a time. The store answers through ProcessPurchase,
 * which validates the receipt, runs the product's action, records the confirmed transaction and
 * calls back, or through OnPurchaseFailed. While the store is unavailable, prices come from values
 * cached in Persistence.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class InAppPurchases : IStoreListener
{

	/// <summary>
	/// True once the store has answered either way; false before Initialize and while
	/// initialization is pending.
	/// </summary>
	public static bool IsInitializeTried
	{
		get
		{
			return IsInitialized || IsInitializationFailed;
		}
	}

	public static bool IsInitialized
	{
		get;
		private set;
	}

	public static bool IsInitializationFailed
	{
		get;
		private set;
	}

	private const string IS_SUBSCRIBED_EDITOR_CHECK_KEY = "UnityEditor.IsSubscribed";


	/// <summary>
	/// Store ids are these member names, produced with ToString, and GetProductID maps ids back by
	/// name. Renaming a member therefore changes which store product it refers to.
	/// </summary>
	public enum ProductID
	{
		/// <summary>
		/// These values must match those names stored in the Google store, Amazon store and local purchasing catalog configurations.
		/// When using Apple's app store, these must match the iTunes Connect product IDs.
		/// </summary>
		none = -1,
		coins_10k = 0,
		coins_50k = 1,
		coins_500k = 2,
		starter_pack = 3,
		double_coins = 4,
		subscription_2 = 6,
		unlimited_fuel_permanent = 7,
		first_revive_free = 8,
	}

	/// <summary>
	/// Holds one entry per registered product, filled during Initialize. ProcessPurchase treats a
	/// missing key as an unsupported product, but a null value, as used for the coin packs, counts
	/// as handled with nothing extra to run.
	/// </summary>
	private static readonly Dictionary<ProductID, System.Action> purchaseActions = new Dictionary<ProductID, System.Action>();
	private static InAppPurchases instance;
	private static IStoreController controller;
	private static IExtensionProvider extensions;
	/// <summary>
	/// Set by Purchase and cleared by ProcessPurchase or OnPurchaseFailed, so only one purchase is
	/// in flight at a time.
	/// </summary>
	private static bool isPurchasing;
	/// <summary>
	/// Purchase assigns these rather than adding to them, so only the most recent caller's
	/// callbacks fire.
	/// </summary>
	private static event System.Action onItemPurchaseSuccessfull;
	private static event System.Action onItemPurchaseFailed;
    
    public static void Initialize()
	{
		// A second run would add the products again and make Dictionary.Add throw on duplicate
		// keys, so initialization happens once.
		if (instance != null) return;

		// Create singleton instance, to be kept alive forever and be used by IAP view controllers
		instance = new InAppPurchases();

		// Setup IAP items
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

	    // Each product uses its enum name as its id on both Google Play and the Mac App Store, and
	    // its action is recorded for ProcessPurchase.
	    System.Action<ProductID, ProductType, System.Action> addProduct = delegate(ProductID productID, ProductType productType, System.Action onPurchase)
	    {
		    string productIDString = productID.ToString();
		    builder.AddProduct(productIDString, productType, new IDs { { productIDString, GooglePlay.Name }, { productIDString, MacAppStore.Name } });
		    purchaseActions.Add(productID, onPurchase);
		};

		// Products must be on the builder before UnityPurchasing.Initialize receives it.
		PopulateProducts(builder, addProduct);

		// Delegate initialization to native stores
		UnityPurchasing.Initialize(instance, builder);
	}

    public static SubscriptionInfo GetSubscriptionInfo(ProductID productID)
    {
		// Returns null, with a log line, when the store is not ready, the product has no receipt,
		// or the product is not a subscription.
		Product product = GetProduct(productID);

        if (product != null && product.receipt != null) 
		{
			if (product.definition.type == ProductType.Subscription) 
			{
				SubscriptionManager manager = new SubscriptionManager(product, null);

				return manager.getSubscriptionInfo();
			}
			Debug.Log("The product is not a subscription product");
		}           
		else 
		{
			Debug.Log("The product should have a valid receipt");
		}
			
		return null;
    }

	public static bool IsSubscription(ProductID productId)
	{
		Product product = GetProduct(productId);
		if (product == null) return false;
		return product.definition.type == ProductType.Subscription;
	}

    public static void Purchase(ProductID productID, System.Action successCallback = null, System.Action failedCallback = null)
	{
		// The intent transaction is recorded first, so it is logged even when the store is
		// unavailable or another purchase blocks this one.
		ProcessProductTransaction(productID, false);

		if (instance == null || controller == null)
		{
			if (failedCallback != null)
				failedCallback();
			return;
		}

		if (isPurchasing)
		{
			Debug.LogError("A purchase is already in progress.");
			if (failedCallback != null)
			{
				failedCallback();
			}
			return;
		}

		InAppPurchases.onItemPurchaseSuccessfull = successCallback;
		InAppPurchases.onItemPurchaseFailed = failedCallback;
		isPurchasing = true;
		controller.InitiatePurchase(productID.ToString());
	}

    public static bool IsSubscribed(ProductID productID)
    {
        Product product = GetProduct(productID);

        if (product == null || product.receipt == null) return false;
        if (product.definition.type != ProductType.Subscription) return false;

        SubscriptionManager manager = new SubscriptionManager(product, null);
        // A subscription product that has a receipt but whose info cannot be read counts as
        // subscribed.
        if (manager.getSubscriptionInfo() == null) return true;
        return manager.getSubscriptionInfo().isSubscribed() == Result.True;
    }

    public static bool IsSubscriptionEnding(ProductID productID)
    {
        Product product = GetProduct(productID);

        // Anything not currently subscribed counts as ending. A live subscription counts as ending
        // once it is cancelled or expired, so one with renewal cancelled but time still left
        // returns true.
        if (product == null || product.receipt == null) return true;
        if (!IsSubscribed(productID)) return true;

        SubscriptionManager manager = new SubscriptionManager(product, null);
        bool isCancelled = manager.getSubscriptionInfo().isCancelled() == Result.True;
        bool isExpired = manager.getSubscriptionInfo().isExpired() == Result.True;

        return (isCancelled || isExpired);
    }

	/// <summary>
	/// For iOS only.
	/// Restores Purchased items to re-enable them on a new device.
	/// <see cref="https://stackoverflow.com/questions/32477993/restore-purchased-in-app-items-unity-3d"/>
	/// </summary>
	public static void RestoreProducts(System.Action onSuccess = null, System.Action onFailure = null)
	{
		// Does nothing before Initialize. The result flag picks which callback runs, and a null
		// callback is skipped.
		if (instance == null) return;

	    extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
		{
		    if (result)
		    {
			    if (onSuccess != null)
			    {
				    onSuccess();
			    }
		    }
		    else
		    {
			    if (onFailure != null)
			    {
				    onFailure();
			    }
		    }
		});
	}

	public static string GetLocalizedPrice (ProductID productID, bool showQuestionmarksOnFail = false)
	{
		// Before Initialize, the cached price is read with question marks turned off. Once the
		// instance exists but the store is not ready, GetProduct returns null and the cache is
		// read with the caller's flag.
		if (instance == null) return Persistence.GetCachedLocalizedPrice(productID, false);

		Product product = GetProduct(productID);
		if (product == null)
		{
			Debug.LogError("Product with id '" + productID + "' not found");
			return Persistence.GetCachedLocalizedPrice(productID, showQuestionmarksOnFail);
		}
		return product.metadata.localizedPriceString;
	}

	public static float GetPrice (ProductID productID)
	{
		// Zero stands for an unknown price, both before Initialize and for products the store did
		// not return.
		if (instance == null) return 0;

		Product product = GetProduct(productID);
		if (product == null)
		{
			Debug.LogError("Product with id '" + productID + "' not found");
			return 0;
		}
		return (float)product.metadata.localizedPrice;
	}

	public static bool IsProductAvailable(ProductID productID)
	{
		if (instance == null) return false;

		Product product = GetProduct(productID);

		return product != null && product.metadata != null;
	}

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        InAppPurchases.controller = controller;
		InAppPurchases.extensions = extensions;
		IsInitialized = true;
	    // Caching the prices here lets GetLocalizedPrice show them later while the store is not
	    // initialized.
	    CacheLocalizedProductPrices();
    }

    public void OnInitializeFailed(InitializationFailureReason reason)
    {
        Debug.LogWarning("Failed InAppPurchases initialization.");
	    IsInitializationFailed = true;
    }

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs arguments)
	{
		Debug.Log("Purchase complete. Product id: " + arguments.purchasedProduct.definition.id);

		// Cleared before anything else, so a failed validation or an unknown product still allows
		// the next purchase.
		isPurchasing = false;

		ProductID productID = GetProductID(arguments.purchasedProduct);

		// An invalid receipt still returns Complete, so the store closes the transaction without
		// the product's action running.
		if (!ValidateReceiptLocally(arguments))
		{
			if (onItemPurchaseFailed != null)
			{
				onItemPurchaseFailed();
			}
			return PurchaseProcessingResult.Complete;
		}

		System.Action action;

		// An unknown store id maps to none, which has no entry and so falls into the failure
		// branch.
		if (purchaseActions.TryGetValue(productID, out action))
		{
			if (action != null)
			{
				action();
			}
		}
		else
		{
			Debug.LogError("Can't process purchase of product id '" + productID + "'.");
		    if (onItemPurchaseFailed != null)
		    {
				onItemPurchaseFailed();
			}
			return PurchaseProcessingResult.Complete;
		}

		// The purchase count and the confirmed transaction are recorded only after the product's
		// action has run.
		Persistence.InAppPurchasesCount++;

		ProcessProductTransaction(productID, true, arguments.purchasedProduct);



		if (!Application.isEditor)
		{
			SingularSDK.InAppPurchase(arguments.purchasedProduct, new Dictionary<string, object>(), false);
		}

		if (onItemPurchaseSuccessfull != null)
		{
			onItemPurchaseSuccessfull();
		}

		// Every path returns Complete, so the store is never left holding a pending purchase to
		// deliver again.
		return PurchaseProcessingResult.Complete;
	}

	private static bool ValidateReceiptLocally(PurchaseEventArgs purchase)
	{
		bool validPurchase = true;
		// Validation uses the GooglePlayTangle and AppleTangle data together with the app's
		// identifier.
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
		try{
			var result = validator.Validate(purchase.purchasedProduct.receipt);
		}
		catch(IAPSecurityException)
		{
			Debug.Log("Invalid receipt for IAP purchase");
			validPurchase = false;
		}

		return validPurchase;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.LogWarning("Failed InAppPurchase: " + reason + ". Product id: " + product.definition.id);

		isPurchasing = false;

		if (onItemPurchaseFailed != null)
		{
			onItemPurchaseFailed();
		}
	}

    #endregion

    /// <summary>
    /// Runs twice for each purchase: as an INTENT from Purchase, and as a PURCHASE from
    /// ProcessPurchase with the store's product. A null product is looked up, and it stays null
    /// before initialization.
    /// </summary>
    private static void ProcessProductTransaction(ProductID productID, bool isConfirmedPurchase, Product product = null)
	{
		Transaction transaction = null;
		product = product == null ? GetProduct(productID) : product;

		switch (productID)
		{
		    case ProductID.starter_pack:
			    transaction = new Transaction(TransactionName.BUY_STARTER_PACK);
			    // The starter pack lists each plane whose reward requirement marks it as a
			    // starter-pack reward, plus the fuel cap boost and the coin amount from
			    // Monetization.
			    foreach (Plane plane in Plane.LoadAll())
			    {
				    if (plane.RewardRequirement.IsRewardForStarterPack())
				    {
					    transaction.AddReceivedItem(ItemType.PLANE, plane.Title.Keyword, 1);
				    }
			    }
				transaction.AddReceivedItem(ItemType.BOOST, Analytics.ItemName.FUEL_CAP_INCREASE, Monetization.Instance.ShopStarterPackFuelMaxReward);
				transaction.ReceivedCoins = Monetization.Instance.ShopStarterPackCoinReward;
			    break;
		    case ProductID.double_coins:
			    transaction = new Transaction(TransactionName.BUY_DOUBLE_COINS);
			    transaction.AddReceivedItem(ItemType.BOOST, Analytics.ItemName.COINS_DOUBLED, 1);
			    break;
		    case ProductID.unlimited_fuel_permanent:
			    transaction = new Transaction(TransactionName.BUY_UNLIMITED_FUEL);
				transaction.AddReceivedItem(ItemType.BOOST, Analytics.ItemName.UNLIMITED_FUEL, 1);
				break;
		    case ProductID.first_revive_free:
				transaction = new Transaction(TransactionName.BUY_FIRST_REVIVE_FREE);
				transaction.AddReceivedItem(ItemType.BOOST, Analytics.ItemName.FIRST_REVIVE_FREE, 1);
				break;
		    case ProductID.coins_10k:
				// Coin packs take their amount from Monetization, cast to int, as received coins.
				transaction = new Transaction(TransactionName.BUY_COINS_10, 0, (int)Monetization.Instance.GetShopCoinAmount(productID));
			    break;
		    case ProductID.coins_50k:
				transaction = new Transaction(TransactionName.BUY_COINS_50, 0, (int)Monetization.Instance.GetShopCoinAmount(productID));
			    break;
		    case ProductID.coins_500k:
				transaction = new Transaction(TransactionName.BUY_COINS_500, 0, (int)Monetization.Instance.GetShopCoinAmount(productID));
			    break;
		    case ProductID.subscription_2:
				transaction = new Transaction(TransactionName.BUY_UNLIMITED_FUEL_SUBSCRIPTION);
			    break;
		    default:
				Debug.LogError("Could not dispatch transaction of '" + productID + "' as it is not supported.");
				return;
		}

		transaction.AddPurchasedProduct(product);
		TransactionType type = isConfirmedPurchase ? TransactionType.PURCHASE : TransactionType.INTENT;
		transaction.Process(type);
	}

	/// <summary>
	/// Populates the products.
	/// </summary>
	/// <seealso cref="GetProductID"/>
	private static void PopulateProducts (ConfigurationBuilder builder, System.Action< ProductID, ProductType, System.Action > addProduct)
	{
		// The starter pack completes two quests, refills fuel and refreshes the top bar's fuel
		// maximum.
		addProduct.Invoke(ProductID.starter_pack, ProductType.NonConsumable, () =>
		{
			Persistence.CompleteQuest(Quest.BuyStarterPack);
			Persistence.CompleteQuest(Quest.SeenStarterPackOffer);
			Persistence.FillFuel();
			AbstractScreen<TopBarScreen>.Instance.UpdateFuelMax();
		});
		
		addProduct.Invoke(ProductID.double_coins, ProductType.NonConsumable, () =>
		{
			Persistence.CompleteQuest(Quest.BuyDoubleCoins);
		});
		addProduct.Invoke(ProductID.unlimited_fuel_permanent, ProductType.NonConsumable, () =>
		{
			Persistence.CompleteQuest(Quest.BuyUnlimitedFuel);
		});
		addProduct.Invoke(ProductID.first_revive_free, ProductType.NonConsumable, () =>
		{
			Persistence.CompleteQuest(Quest.BuyFirstReviveFree);
		});
		
		// Coin packs register a null action. ProcessPurchase still treats them as handled, and
		// their coins appear only as the amount in the transaction.
		addProduct.Invoke(ProductID.coins_10k, ProductType.Consumable, null);
		addProduct.Invoke(ProductID.coins_50k, ProductType.Consumable, null);
		addProduct.Invoke(ProductID.coins_500k, ProductType.Consumable, null);
		
		addProduct.Invoke(ProductID.subscription_2, ProductType.Subscription, () => 
		{
			Persistence.CompleteQuest(Quest.Subscribe);
		});
	}
	
	private static ProductID GetProductID(Product product)
	{
		// Compares the store id with each enum name in turn; when nothing matches, it logs an
		// error and returns none.
		foreach (ProductID value in System.Enum.GetValues(typeof(ProductID)))
		{
			if (value.ToString() == product.definition.id)
			{
				return value;
			}
		}
		Debug.LogError("Product with id '" + product.definition.id + "' could not be found!");
		return ProductID.none;
	}

	public static Product GetProduct(ProductID productID)
	{
		// Returns null until OnInitialized has stored the controller, and also for ids the store
		// did not return.
		if (!IsInitialized)
		{
			return null;
		}
		return controller.products.all.FirstOrDefault(p => p.definition.id == productID.ToString());
	}

	private static void CacheLocalizedProductPrices ()
	{
		foreach (var product in controller.products.all)
		{
			var productId = GetProductID(product);
			Persistence.SetCachedLocalizedPrice(productId, product.metadata.localizedPriceString);
		}
	}
}
