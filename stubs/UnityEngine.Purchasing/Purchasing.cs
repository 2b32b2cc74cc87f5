// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service, which is not rebuilt.
// The store answers unpaid: UnityPurchasing.Initialize builds the products the ConfigurationBuilder
// was given (no receipt, no price) and calls OnInitialized; InitiatePurchase ends in
// OnPurchaseFailed; restoring finds nothing; no subscription is active. Only a test's own call,
// StandardPurchasingModule.Instance().useFakeStoreAlways = true, makes the store pay: then the
// purchase gets a receipt signed by this stand-in and goes to ProcessPurchase.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum Result
    {
        True,
        False,
        Unsupported
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class MacAppStore
    {
        public const string Name = "MacAppStore";
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
                ids[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal string For(string store, string fallback) => ids.TryGetValue(store, out var id) ? id : fallback;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        /// <summary>False: the store refuses every purchase. Only a test sets it, to make the store pay.</summary>
        public bool useFakeStoreAlways { get; set; }

        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        internal readonly StandardPurchasingModule module;

        ConfigurationBuilder(IPurchasingModule module)
        {
            this.module = module as StandardPurchasingModule ?? StandardPurchasingModule.Instance();
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Unity IAP uses every module it is given, but this stub keeps only the first and
            // ignores the rest.
            return new ConfigurationBuilder(first);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.RemoveAll(p => p.id == id);
            // Only the Google Play ID is looked up, whatever the platform, and the product ID is
            // the fallback. Unity IAP picks the ID for the store in use instead.
            products.Add(new ProductDefinition(id, storeIDs == null ? id : storeIDs.For(GooglePlay.Name, id), type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // No store answered, so there is no price to show.
            metadata = new ProductMetadata("", definition.id, "", "", 0m);
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true in this stub; in Unity IAP the store decides.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Product[] products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            this.products = products.ToArray();
        }

        public Product[] all => products;

        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder);
            Debug.Log("UnityPurchasing: initialized with " + store.products.all.Length + " products; the store answers unpaid.");
            // Unity IAP answers later, but here the listener is called before Initialize returns,
            // and OnInitializeFailed is never called.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The controller and the extensions that Initialize hands to the listener.</summary>
    sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        readonly StandardPurchasingModule module;

        internal StandInStore(IStoreListener listener, ConfigurationBuilder builder)
        {
            this.listener = listener;
            module = builder.module;
            products = new ProductCollection(builder.products.Select(d => new Product(d)));
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            if (product == null)
            {
                Debug.LogWarning("UnityPurchasing: unknown product " + productId);
                listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!module.useFakeStoreAlways)
            {
                Debug.Log("UnityPurchasing: no billing service; purchase of " + productId + " refused.");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = Receipts.Issue(product, Application.identifier);
            // The returned PurchaseProcessingResult is ignored, so a Pending result leaves nothing
            // open here. Unity IAP keeps such a purchase pending until it is confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // No store to restore from: nothing is restored and the attempt fails.
            callback?.Invoke(false);
        }
    }

    /// <summary>Receipts in Unity's unified form ({Store, TransactionID, Payload}), signed with a key
    /// that only this process holds, so that the validator can tell them from any other string.</summary>
    static class Receipts
    {
        /// <summary>
        /// A fresh random key is made for each process, so a receipt issued in an earlier run fails
        /// the signature check in Read and reads as not issued.
        /// </summary>
        static readonly byte[] key = RandomNumberGenerator.GetBytes(32);

        internal static string Issue(Product product, string packageName)
        {
            var purchase = new JObject
            {
                ["orderId"] = product.transactionID,
                ["packageName"] = packageName,
                ["productId"] = product.definition.storeSpecificId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = product.transactionID
            }.ToString(Newtonsoft.Json.Formatting.None);
            var payload = new JObject { ["json"] = purchase, ["signature"] = Sign(purchase) }.ToString(Newtonsoft.Json.Formatting.None);
            return new JObject
            {
                ["Store"] = GooglePlay.Name,
                ["TransactionID"] = product.transactionID,
                ["Payload"] = payload
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        static string Sign(string json)
        {
            using (var hmac = new HMACSHA256(key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(json)));
        }

        /// <summary>The signed purchase of a receipt this stand-in issued, or null for any other string.</summary>
        internal static JObject Read(string receipt)
        {
            if (string.IsNullOrEmpty(receipt))
                return null;
            try
            {
                var unified = JObject.Parse(receipt);
                if ((string)unified["Store"] != GooglePlay.Name)
                    return null;
                var payload = JObject.Parse((string)unified["Payload"]);
                string json = (string)payload["json"];
                string signature = (string)payload["signature"];
                if (json == null || signature == null)
                    return null;
                if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(json)), Encoding.ASCII.GetBytes(signature)))
                    return null;
                var purchase = JObject.Parse(json);
                return (string)purchase["orderId"] == (string)unified["TransactionID"] ? purchase : null;
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is InvalidCastException || e is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>When the purchase Read returned was made.</summary>
        internal static DateTime PurchaseTime(JObject purchase)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds((long)purchase["purchaseTime"]).UtcDateTime;
        }
    }

    public class SubscriptionManager
    {
        readonly Product product;

        public SubscriptionManager(Product product, string intro_json)
        {
            // intro_json is ignored in this stub.
            this.product = product;
        }

        /// <summary>A subscription is active only on a receipt this store issued for a subscription
        /// (a test made it pay), for one month from the purchase. Any other receipt reads as not
        /// subscribed and expired.</summary>
        public SubscriptionInfo getSubscriptionInfo()
        {
            var purchase = product == null || product.definition.type != ProductType.Subscription ? null : Receipts.Read(product.receipt);
            if (purchase == null)
                return new SubscriptionInfo(product?.definition.storeSpecificId, DateTime.MinValue, DateTime.MinValue);
            var bought = Receipts.PurchaseTime(purchase);
            // The expiry is fixed at one month from the purchase, while Unity IAP reads it from
            // the store's receipt.
            return new SubscriptionInfo((string)purchase["productId"], bought, bought.AddMonths(1));
        }
    }

    public class SubscriptionInfo
    {
        readonly string productId;
        readonly DateTime purchaseDate;
        readonly DateTime expireDate;

        internal SubscriptionInfo(string productId, DateTime purchaseDate, DateTime expireDate)
        {
            this.productId = productId;
            this.purchaseDate = purchaseDate;
            this.expireDate = expireDate;
        }

        bool Active => DateTime.UtcNow < expireDate;

        public string getProductId() => productId;
        public DateTime getPurchaseDate() => purchaseDate;
        public DateTime getExpireDate() => expireDate;
        public Result isSubscribed() => Active ? Result.True : Result.False;
        public Result isExpired() => Active ? Result.False : Result.True;
        /// <summary>
        /// Cancellation and free trials are always False in this stub, whatever the receipt holds.
        /// </summary>
        public Result isCancelled() => Result.False;
        public Result isFreeTrial() => Result.False;
        public Result isAutoRenewing() => Active ? Result.True : Result.False;
        public TimeSpan getRemainingTime() => Active ? expireDate - DateTime.UtcNow : TimeSpan.Zero;
        public Result isIntroductoryPricePeriod() => Result.False;
        public string getIntroductoryPrice() => "not available";
        public TimeSpan getIntroductoryPricePeriod() => TimeSpan.Zero;
        public long getIntroductoryPricePeriodCycles() => 0;
    }
}
