// Stand-in for Unity IAP (UnityEngine.Purchasing, UnityEngine.Purchasing.Security) and the store
// behind it. Billing is not rebuilt: every product costs $0.99 and nothing is bought, so a purchase
// fails unless a test's own call to StandInStore.Approve has approved it. An approved purchase gets a
// receipt in Unity's form, which the validator accepts because this store issued it; the validator
// checks no signature, and any receipt the store did not issue is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);

        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);

        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
    }

    public interface IPurchasingModule
    {
    }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
    }

    public class ProductMetadata
    {
        public string localizedPriceString = "$0.99";
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase = true;
        public string receipt;

        public Product(string id) => definition = new ProductDefinition { id = id, storeSpecificId = id };

        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        public Product[] all;

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;

        public PurchaseEventArgs(Product purchasedProduct) => this.purchasedProduct = purchasedProduct;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new Product(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // What was bought before comes back with its receipt, as on Google Play.
            builder.products.ForEach(p => p.receipt = StandInStore.current?.products.WithID(p.definition.id)?.receipt);
            StandInStore.current = new StandInStore(listener, builder.products.ToArray());
            listener.OnInitialized(StandInStore.current, StandInStore.current);
        }
    }

    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public static StandInStore current;

        readonly IStoreListener listener;
        readonly Dictionary<string, DateTime> approved = new Dictionary<string, DateTime>();

        /// <summary>The receipts' payloads that this store issued, each with what it holds.</summary>
        internal static readonly Dictionary<string, IPurchaseReceipt[]> issued = new Dictionary<string, IPurchaseReceipt[]>();

        internal StandInStore(IStoreListener listener, Product[] products)
        {
            this.listener = listener;
            this.products = new ProductCollection { all = products };
        }

        public ProductCollection products { get; }

        /// <summary>For tests only: the next purchase of the product is paid, bought at the given UTC time or now.</summary>
        public void Approve(string productId, DateTime? purchaseDate = null) => approved[productId] = purchaseDate ?? DateTime.UtcNow;

        public void InitiatePurchase(Product product)
        {
            if (!approved.Remove(product.definition.id, out DateTime purchaseDate))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            string transactionId = Guid.NewGuid().ToString("N");
            string json = JsonSerializer.Serialize(new { orderId = transactionId, productId = product.definition.id, purchaseTime = new DateTimeOffset(purchaseDate).ToUnixTimeMilliseconds() });
            string payload = JsonSerializer.Serialize(new { json, signature = string.Empty });
            issued[payload] = new IPurchaseReceipt[] { new GooglePlayReceipt(product.definition.id, purchaseDate) };
            product.receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = transactionId, Payload = payload });
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

        public void RestoreTransactions(Action<bool> callback) => callback(true);

        /// <summary>An app receipt of a store where nothing was bought.</summary>
        public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
        {
            string receipt = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            issued[receipt] = new IPurchaseReceipt[0];
            successCallback(receipt);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }

        DateTime purchaseDate { get; }
    }

    public record GooglePlayReceipt(string productID, DateTime purchaseDate) : IPurchaseReceipt;

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            try
            {
                string payload = JsonDocument.Parse(unityIAPReceipt).RootElement.GetProperty("Payload").GetString();
                if (StandInStore.issued.TryGetValue(payload, out IPurchaseReceipt[] receipts))
                {
                    return receipts;
                }
            }
            catch (Exception)
            {
                // Not a receipt in Unity's form: refused below.
            }
            throw new IAPSecurityException("The receipt was not issued by the store");
        }
    }

    /// <summary>Stands in for the generated class that holds Google Play's obfuscated key data; it holds none.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// <summary>Stands in for the generated class that holds Apple's obfuscated root certificate; it holds none.</summary>
    public static class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
