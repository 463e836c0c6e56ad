// Stand-in for Unity IAP (UnityEngine.Purchasing), a plain billing service: the store knows the builder's products
// and answers every purchase unpaid (OnPurchaseFailed); only a test's own call may make it pay, and then it calls
// ProcessPurchase. Apple's restore reports nothing restored. Every answer comes later, on the main loop.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; storeSpecificId = id; }
        public string id { get; }
        public string storeSpecificId { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        /// <summary>
        /// Always true in this stub, whereas in Unity IAP it depends on the product data the store
        /// returns.
        /// </summary>
        public bool availableToPurchase => true;
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();
        /// <summary>
        /// The modules are ignored in this stub, which sets up no real store and only gathers the
        /// added products.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.all.Add(new Product(new ProductDefinition(id)));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Set by tests only: the store then pays for purchases instead of declining them.</summary>
        public static bool testPays;

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                // Unlike a real store, no payment is asked for: every purchase is declined unless
                // testPays was set at the time of the call.
                bool pays = testPays;
                Engine.Post(() =>
                {
                    if (pays) listener.ProcessPurchase(new PurchaseEventArgs(product));
                    else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                });
            }

            public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;
            public void RestoreTransactions(Action<bool> callback) => Engine.Post(() => callback(true));
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store { listener = listener, products = builder.products };
            // Initialization always succeeds in this stub and OnInitializeFailed is never called,
            // unlike Unity IAP, which calls it when purchasing is unavailable.
            Engine.Post(() => listener.OnInitialized(store, store));
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Receipt validation is not used by the game; the namespace is here for its using directive.</summary>
    public class IAPSecurityException : Exception { }
}
