// Stand-in for Unity IAP (billing): initialises with the products the builder adds, listed at the stand-in
// store's prices (0.99, 1.99, ... USD in the order added), and answers every purchase unpaid
// (OnPurchaseFailed). Only a test's own call to UnityPurchasing.PayNextPurchaseInTest makes one purchase go through.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
    public abstract class AbstractPurchasingModule : IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelledPurchase, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get { return id; } }
    }
    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        /// <summary>
        /// Always USD in this stub, whereas Unity IAP reports the store's currency for the product.
        /// </summary>
        public string isoCurrencyCode { get { return "USD"; } }
    }
    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Always true in this stub, whereas Unity IAP reflects whether the store offers the
        /// product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }
    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }
    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule : AbstractPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();
        /// <summary>
        /// The modules are ignored here, whereas in Unity IAP they choose the store that the
        /// builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        /// <summary>
        /// This stub drops the product type, unlike Unity IAP, which keeps it in the product's
        /// definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.all.Add(new Product { definition = new ProductDefinition { id = id }, metadata = new ProductMetadata { localizedPrice = 0.99m + products.all.Count } });
            return this;
        }
    }

    public abstract class UnityPurchasing
    {
        static int paidPurchases;
        static UnityPurchasing() { Engine.ResetActions.Add(() => { paidPurchases = 0; Pending.Clear(); }); }
        // Lets the next purchase go through as paid: for a test's own use only.
        public static void PayNextPurchaseInTest() { paidPurchases = 1; }
        // The purchases the store still waits to see confirmed.
        public static readonly List<Product> Pending = new List<Product>();

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            internal IStoreListener listener;
            public ProductCollection products { get; internal set; }
            public void InitiatePurchase(Product product)
            {
                Later(() =>
                {
                    if (Interlocked.Exchange(ref paidPurchases, 0) == 0) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                    if (listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }) == PurchaseProcessingResult.Pending) Pending.Add(product);
                });
            }
            public void ConfirmPendingPurchase(Product product) { Pending.Remove(product); }
            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
            /// <summary>
            /// Reports success without replaying any purchase, whereas Apple's restore sends each
            /// restored purchase to ProcessPurchase.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { Later(() => callback(true)); }
        }

        static void Later(Action action)
        {
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener, products = builder.products };
            Later(() => listener.OnInitialized(store, store));
        }
    }
}
