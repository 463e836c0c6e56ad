using System;
using UnityEngine;

// Importing necessary Unity Scripts for In-app Purchase feature
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

/// <summary>
/// Sells one non-consumable (no ads) and three consumable coin packs through Unity IAP, and grants
/// each one when the store calls ProcessPurchase.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
    public static string PRODUCT_NOADS = "switch_6_remove_ads";
    public static string PRODUCT_COIN_PACK_1 = "switch_6_coin_pack_1";
    public static string PRODUCT_COIN_PACK_2 = "switch_6_coin_pack_2";
    public static string PRODUCT_COIN_PACK_3 = "switch_6_coin_pack_3";

    /// <summary>
    /// Static, so these outlive this component and are shared by every Purchaser instance; a later
    /// instance skips initialization once m_StoreController is set.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    private FirebaseManager firebaseManager;
    private NoAdsUnlockManager noAdsUnlockManager;

    [SerializeField] private GameObject restorePurchaseButton;
    
    // Start is called before the first frame update
    private void Start()
    {
        firebaseManager = (FirebaseManager) FindObjectOfType(typeof(FirebaseManager));
        if (!firebaseManager) {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }

        noAdsUnlockManager = (NoAdsUnlockManager) FindObjectOfType(typeof(NoAdsUnlockManager));
        if (!noAdsUnlockManager) {
            Debug.LogWarning(gameObject + " couldn't find NoAdsUnlockManager");
        }
        
        // Toggle restore purchase button for iOS and macOS platforms
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
            // This button is only ever enabled, never disabled, so its default state in the scene
            // decides what other platforms show.
            restorePurchaseButton.SetActive(true);
        }
        
        // If I haven't set up the Unity Purchasing reference
        if (m_StoreController == null) {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    // Set up In App Purchasing
    public void InitializePurchasing() 
    {
        // If we've already set up Unity Purchasing, don't do it again!
        if (IsInitialized())
        {
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        //Add your consumables, non-consumables and subscriptions to the builder
        builder.AddProduct(PRODUCT_NOADS, ProductType.NonConsumable);
        // Consumables can be bought again and again. NoAds is NonConsumable, so the store tracks
        // ownership and it can be restored.
        builder.AddProduct(PRODUCT_COIN_PACK_1, ProductType.Consumable);
        builder.AddProduct(PRODUCT_COIN_PACK_2, ProductType.Consumable);
        builder.AddProduct(PRODUCT_COIN_PACK_3, ProductType.Consumable);
        
        // And finally, continue with the initialization of Unity Purchasing
        UnityPurchasing.Initialize(this, builder);
    }

    // Check if our In App Purchase is already initialized
    private bool IsInitialized()
    {
        // OnInitialized sets both fields together. Before it runs, or after OnInitializeFailed,
        // every buy and restore call only logs and returns.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    // Purchase functions for our individual products
    // Note: Because all of the purchasing modules are enabled, these purchases should still work across all of our platforms assuming that the products exist on all of the associated platform.
    public void BuyNoAds()
    {
        BuyProductID(PRODUCT_NOADS);
    }   

    public void BuyCoinPack1()
    {
        BuyProductID(PRODUCT_COIN_PACK_1);
    }

    public void BuyCoinPack2()
    {
        BuyProductID(PRODUCT_COIN_PACK_2);
    }

    public void BuyCoinPack3()
    {
        BuyProductID(PRODUCT_COIN_PACK_3);
    }

    // Logic for how to handle our product purchase
    void BuyProductID(string productId)
    {
        // If Unity Purchasing has been initialized
        if (IsInitialized())
        {
            // Try to find the product we're trying to buy
            Product product = m_StoreController.products.WithID(productId);

            // If the product is actually in our game's store and dashboard
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product
                m_StoreController.InitiatePurchase(product);
            } else {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        } else {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }

    }

    /// <summary>
    /// Restoring is supported only on iOS and macOS. Restored items come back through
    /// ProcessPurchase, which runs the no-ads grant again.
    /// </summary>
    public void RestorePurchases()
    {
        // If Unity Purchasing hasn't been initialized yet, shame on you
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Begin the restoration process
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // And ask for a restore of previously purchased products
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result.ToString() +
                    ". If no further messages, no purchases available to restore.");
            });
        } else {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    // IStoreListener interface implementation

    // Invoked when initialized
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    // Invoked when unable to initialize
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    // Invoked when we try to purchase a product
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // If the product is NOADS
        if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_NOADS, StringComparison.Ordinal))
        {
            Debug.LogError("You purchased the Remove Ads Option. Nice buy");

            // Update the database so they don't get ads
            firebaseManager.UpdateRemovedAds();

            Debug.LogError("noAdsUnlockManager 1: " + noAdsUnlockManager);

            // Change the UI so they know they don't get ads
            noAdsUnlockManager = (NoAdsUnlockManager) FindObjectOfType(typeof(NoAdsUnlockManager));
            if (!noAdsUnlockManager) {
                Debug.LogWarning(gameObject + " couldn't find NoAdsUnlockManager");
            }

            Debug.LogError("noAdsUnlockManager 2: " + noAdsUnlockManager);

            if (noAdsUnlockManager) {
                noAdsUnlockManager.PurchaseNoAds();
            }
        }
        // If the product is a coin pack
        else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_COIN_PACK_1, StringComparison.Ordinal))
        {
            Debug.LogError("You purchased the Small Coin Pack. Nice buy");

            // Update the database so they have some money
            firebaseManager.UpdateCoinsBalance(500);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_COIN_PACK_2, StringComparison.Ordinal))
        {
            Debug.LogError("You purchased the Medium Coin Pack. Nice buy");

            // Update the database so they have some money
            firebaseManager.UpdateCoinsBalance(3000);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_COIN_PACK_3, StringComparison.Ordinal))
        {
            Debug.LogError("You purchased the Large Coin Pack. Nice buy");

            // Update the database so they have some money
            firebaseManager.UpdateCoinsBalance(7000);
        }

        // Otherwise
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Complete tells the store the purchase is finished, so it is not delivered again. It is
        // returned for unrecognized IDs too.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // The store-specific ID is logged, which can differ from the product ID used in code.
        Debug.Log (string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }
}
