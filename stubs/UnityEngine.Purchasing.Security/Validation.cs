// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and its generated
// GooglePlayTangle/AppleTangle key classes, which here hold no key. CrossPlatformValidator.Validate
// checks the receipt it is given: only a receipt that the store stand-in issued and signed, for this
// application's identifier, passes; anything else throws IAPSecurityException.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string productID, string transactionID, string packageName, DateTime purchaseDate)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
            this.purchaseDate = purchaseDate;
        }

        public string productID { get; }
        public string transactionID { get; }
        public string packageName { get; }
        public DateTime purchaseDate { get; }
    }

    public class CrossPlatformValidator
    {
        readonly string appBundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            this.appBundleId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            var purchase = Receipts.Read(unityIAPReceipt);
            if (purchase == null)
                throw new IAPSecurityException("Receipt is not one this store issued");
            if ((string)purchase["packageName"] != appBundleId)
                throw new IAPSecurityException("Receipt is for another application");
            var bought = Receipts.PurchaseTime(purchase);
            return new IPurchaseReceipt[]
            {
                new GooglePlayReceipt((string)purchase["productId"], (string)purchase["orderId"], appBundleId, bought)
            };
        }
    }

    /// <summary>Generated in a Unity project from the store's key; there is no key here.</summary>
    public class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// <summary>Generated in a Unity project from Apple's root certificate; there is none here.</summary>
    public class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
