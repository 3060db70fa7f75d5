/*
 * Sells five consumable products through Unity IAP and passes purchase outcomes to a
 * PurchasingItemManager found in the scene. Awake keeps a single instance alive across scene
 * loads, and Start begins the asynchronous store initialization when no controller is set yet.
 * Purchases work only after OnInitialized has stored the controller and extension provider; a
 * missing product, an uninitialized store or a store failure shows a "Purchase failed!"
 * notification. ProcessPurchase maps each product ID to an index from 0 to 4 for the diamond data
 * update.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Null until OnInitialized assigns it; Start uses that null to decide whether to initialize.
    /// </summary>
    public IStoreController m_StoreController;
    /// <summary>
    /// Static, so the provider is shared by every instance.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider;
    /// <summary>
    /// Set to true once initialization succeeds or is found already done.
    /// </summary>
    public bool initializeProduct = false;
    /// <summary>
    /// Store product IDs; ProcessPurchase compares them ordinally, so they must match the store's
    /// IDs exactly.
    /// </summary>
    public string ProductTier1 = "com.ralveza.assemblr.tier1";
    public string ProductTier2 = "com.ralveza.assemblr.tier2";
    public string ProductTier3 = "com.ralveza.assemblr.tier3";
    public string ProductTier4 = "com.ralveza.assemblr.tier4";
    public string ProductTier5 = "com.ralveza.assemblr.tier5";

    private static IAPManager _Instance;

    public static IAPManager Instance
    {
        get
        {
            if (_Instance == null)
            {
            }

            return _Instance;
        }
    }
    /// <summary>
    /// The first instance becomes _Instance; any later one destroys its own GameObject.
    /// </summary>
    void Awake()
    {
        if (_Instance == null)
        {
            _Instance = this;
        }
        else if (_Instance != this)
        {
            Destroy(this.gameObject);
        }
        // Keeps this component across scene loads.
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        // Initialize the Unity Purchasing system
        if (m_StoreController == null)
        {
            // Initialization starts only when no store controller is set yet.
            InitializePurchasing();
        }
    }
    private static System.Action<bool> ql;

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            initializeProduct = true;
            Debug.Log("initilizeddd");
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        builder.AddProduct(ProductTier1, ProductType.Consumable);
        builder.AddProduct(ProductTier2, ProductType.Consumable);
        builder.AddProduct(ProductTier3, ProductType.Consumable);
        builder.AddProduct(ProductTier4, ProductType.Consumable);
        builder.AddProduct(ProductTier5, ProductType.Consumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// Starts a purchase for a registered ID; the result arrives later in ProcessPurchase or
    /// OnPurchaseFailed.
    /// </summary>
    public void BuyProductID(string productId)
    {

        if (IsInitialized())
        {

            // WithID returns null for an ID that wasn't registered with the builder.
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously buyproductid: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                // Needs a PurchasingItemManager in the loaded scene to show the notification.
                FindObjectOfType<PurchasingItemManager>().OpenNotif("Purchase failed!");
            }
            
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            FindObjectOfType<PurchasingItemManager>().OpenNotif("Purchase failed!");
        }
    }
    /// <summary>
    /// Restore is only attempted on iPhone and macOS players through the Apple extension; the
    /// callback only logs the result.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });


        }
        else{
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// Called by Unity IAP on success; storing both references makes IsInitialized return true.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        initializeProduct = true;
        
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    /// <summary>
    /// Only logs, so IsInitialized stays false and later BuyProductID calls show "Purchase
    /// failed!".
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    /// <summary>
    /// Purchases map to indexes in tier order: a Tier3 purchase calls UpdateDiamondDataFcn(2,
    /// ProductTier3); an unknown ID is only logged.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (String.Equals(args.purchasedProduct.definition.id, ProductTier1, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase Product_Tier1: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            FindObjectOfType<PurchasingItemManager>().UpdateDiamondDataFcn(0, ProductTier1);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, ProductTier2, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase Product_Tier2: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            FindObjectOfType<PurchasingItemManager>().UpdateDiamondDataFcn(1, ProductTier2);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, ProductTier3, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase Product_Tier3: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            FindObjectOfType<PurchasingItemManager>().UpdateDiamondDataFcn(2, ProductTier3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, ProductTier4, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase Product_Tier4: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            FindObjectOfType<PurchasingItemManager>().UpdateDiamondDataFcn(3, ProductTier4);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, ProductTier5, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase Product_Tier5: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            FindObjectOfType<PurchasingItemManager>().UpdateDiamondDataFcn(4, ProductTier5);
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }


        // Pending leaves the transaction open in Unity IAP until ConfirmPendingPurchase is called
        // for the product; open purchases are delivered to ProcessPurchase again on a later
        // initialization.
        return PurchaseProcessingResult.Pending;
    }


    /// <summary>
    /// Logs the store-specific ID and reason, then shows the failure notification.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        FindObjectOfType<PurchasingItemManager>().OpenNotif("Purchase failed!");
    }
}
