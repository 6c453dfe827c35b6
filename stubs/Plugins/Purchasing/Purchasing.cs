// Stand-in for Unity IAP (namespace UnityEngine.Purchasing), written from its callers (src/Purchaser.cs)
// and Unity's docs. A billing stand-in with no store behind it: Initialize hands the listener, on the
// next frame, the products the builder names with plain metadata (the product id as title, "-" as price,
// no currency, price 0); every InitiatePurchase ends, on the next frame, in OnPurchaseFailed with
// PaymentDeclined. Nothing here completes a purchase: a test builds a PurchaseEventArgs itself and calls
// the listener's ProcessPurchase.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class GooglePlay { public const string Name = "GooglePlay"; }

    public class AppleAppStore { public const string Name = "AppleAppStore"; }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule s_Instance;

        public static StandardPurchasingModule Instance()
        {
            if (s_Instance == null) s_Instance = new StandardPurchasingModule();
            return s_Instance;
        }
    }

    /// <summary>A product's ids per store: each entry maps a store name to that store's id.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> m_Dic = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) m_Dic[store] = id;
        }

        internal string SpecificIDForStore(string store, string defaultValue)
        {
            string id;
            return m_Dic.TryGetValue(store, out id) ? id : defaultValue;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_Dic.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }

        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>True once the store has listed the product; a product a test builds stays false.</summary>
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }

        /// <summary>Public here (internal in Unity IAP) so that a test can build the product of a purchase.</summary>
        public Product(ProductDefinition definition, ProductMetadata metadata, string receipt)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.receipt = receipt;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_Products;

        internal ProductCollection(List<Product> products) { m_Products = products; }

        public Product WithID(string id)
        {
            foreach (Product p in m_Products)
            {
                if (p.definition.id == id) return p;
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        /// <summary>Public here (internal in Unity IAP) so that a test can hand a purchase to ProcessPurchase.</summary>
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        /// <summary>The store-specific id is the one storeIDs gives for the store of this platform.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string store = Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name;
            string specificId = storeIDs == null ? id : storeIDs.SpecificIDForStore(store, id);
            m_Products.RemoveAll(d => d.id == id);
            m_Products.Add(new ProductDefinition(id, specificId, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition d in builder.m_Products)
            {
                products.Add(new Product(d, new ProductMetadata("-", d.id, string.Empty, string.Empty, 0m), null) { availableToPurchase = true });
            }
            StoreController controller = new StoreController(listener, new ProductCollection(products));
            PurchasingLoop.Later(() =>
            {
                if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(controller, controller);
            });
        }
    }

    /// <summary>The store: it lists the products and declines every payment.</summary>
    internal class StoreController : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener m_Listener;

        public ProductCollection products { get; private set; }

        internal StoreController(IStoreListener listener, ProductCollection products)
        {
            m_Listener = listener;
            this.products = products;
        }

        public void InitiatePurchase(Product product)
        {
            PurchasingLoop.Later(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
        }
    }

    /// <summary>Hands the store's answers to the listener on the next frame of the player loop.</summary>
    internal class PurchasingLoop : MonoBehaviour
    {
        private static PurchasingLoop s_Instance;

        internal static void Later(Action action)
        {
            if (s_Instance == null)
            {
                GameObject go = new GameObject("UnityPurchasing");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<PurchasingLoop>();
            }
            s_Instance.StartCoroutine(Run(action));
        }

        private static IEnumerator Run(Action action)
        {
            yield return null;
            action();
        }
    }
}
