/*
 * Wraps in-app purchasing for Amazon and Google Play builds behind one singleton. On Awake it
 * subscribes to the store plugin events for the current build target, then loads every
 * ShopCurrencyItem under the "UI/Shop" resources into a dictionary keyed by product id and asks
 * the store for their prices, which come back through onProductData or
 * ItemDataRequestFinishedEvent and are written onto the items with SetPrice. BeginPurchase stores
 * one success and one cancel callback and starts the store purchase, and the store's result events
 * then invoke whichever callbacks are stored. Store availability events set sdkOnline, which gates
 * purchases and restores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages In App Products Online and Offline.
/// </summary>
public class InappManager : Singleton<InappManager>
{
    private const string GOOGLE_STORE_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

    /// <summary>
    /// Set to true by billingSupportedEvent on Google Play or OnSdkAvailableEvent on Amazon;
    /// nothing in this class sets it back to false.
    /// </summary>
    protected bool sdkOnline;     						// If the user is connected to the network to make purchases.
    /// <summary>
    /// Overwritten with the Amazon SDK's test-mode flag once the SDK reports it is available.
    /// </summary>
    protected bool isSandboxed = true;					// Are we running with a fake store.

    /// <summary>
    /// Filled by OnGetUserIdResponseEvent, which answers the user id request made in
    /// OnSdkAvailableEvent.
    /// </summary>
    protected string amazonUser;

    /// <summary>
    /// Keyed by ProductId, so a later resource with the same id replaces the earlier one. The store
    /// handlers index it directly, and the Dictionary indexer throws KeyNotFoundException for an id
    /// that was never loaded.
    /// </summary>
    private Dictionary<string, ShopCurrencyItem> products = new Dictionary<string, ShopCurrencyItem>();
    

    public delegate void CallOnSuccess();

    public delegate void CallOnCancelled();

    public delegate void CallOnPricesUpdated();

    /// <summary>
    /// Single slots: each BeginPurchase replaces the previous purchase's callbacks, and they stay
    /// stored after the purchase ends.
    /// </summary>
    private CallOnSuccess onSuccess;
    private CallOnCancelled onCancelled;
    private CallOnPricesUpdated onPricesUpdated;
    
    #region MonoBehaviour
    void Awake()
    {
        // Returns before any store setup when SingletonFailure() is true.
        if (SingletonFailure())
            return;
        
        //Register for Platform Specific Callback
        if (Globals.buildPlatformTarget == BuildPlatformTarget.Amazon)
        {

            // Handlers are attached before LoadProductList requests item data, so the response
            // event already has a handler to reach.
            AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
            AmazonIAPManager.itemDataRequestFinishedEvent +=ItemDataRequestFinishedEvent;
            AmazonIAPManager.purchaseUpdatesRequestFailedEvent += PurchaseUpdatesRequestFailedEvent;
            AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent += PurchaseUpdatesRequestSuccessfulEvent;
            AmazonIAPManager.purchaseFailedEvent += PurchaseFailedEvent;
            AmazonIAPManager.purchaseSuccessfulEvent += PurchaseSuccessfulEvent;
            AmazonIAPManager.onSdkAvailableEvent += OnSdkAvailableEvent;
            AmazonIAPManager.onGetUserIdResponseEvent += OnGetUserIdResponseEvent;
            LoadProductList(null);
        }
        else if (Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayGT || Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayTHD)
        {
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            // Billing is initialised with the license key before LoadProductList requests product
            // data.
            GoogleIAB.init(GOOGLE_STORE_KEY);
            LoadProductList(null);
        }
    }

    /// <summary>
    /// Detaches the same handlers chosen by the same platform test as Awake, since the store events
    /// are static and would otherwise keep referencing this destroyed instance.
    /// </summary>
    void OnDestroy()
    {
        if (Globals.buildPlatformTarget == BuildPlatformTarget.Amazon)
        {
            AmazonIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
            AmazonIAPManager.itemDataRequestFinishedEvent -=ItemDataRequestFinishedEvent;
            AmazonIAPManager.purchaseUpdatesRequestFailedEvent -= PurchaseUpdatesRequestFailedEvent;
            AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent -= PurchaseUpdatesRequestSuccessfulEvent;
            AmazonIAPManager.purchaseFailedEvent -= PurchaseFailedEvent;
            AmazonIAPManager.purchaseSuccessfulEvent -= PurchaseSuccessfulEvent;
            AmazonIAPManager.onSdkAvailableEvent -= OnSdkAvailableEvent;
            AmazonIAPManager.onGetUserIdResponseEvent -= OnGetUserIdResponseEvent;
        }
        else if (Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayGT || Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayTHD)
        {
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        }
    }
    #endregion

    #region GooglePlayMethods
    void billingSupportedEvent()
    {
        sdkOnline = true;
    }
    
    /// <summary>
    /// Google Play price callback passed to IAP.requestProductData; writes each returned price onto
    /// its item, then notifies the stored price listener if there is one.
    /// </summary>
    void onProductData(List<IAPProduct> iapProducts)
    {
        foreach (IAPProduct product in iapProducts)
        {
            string price = product.price;
            this.products[product.productId].SetPrice(price);
        }

        if (null != onPricesUpdated)
        {
            onPricesUpdated();
        }
    }
    
    /// <summary>
    /// Maps the Google Play purchase result onto the stored callbacks: true calls onSuccess, false
    /// calls onCancelled.
    /// </summary>
    void onPurchaseProduct(bool successful)
    {
        if (successful)
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
            
        } else
        {
            if (onCancelled != null)
            {
                onCancelled();
            }    
        }
	}

    #endregion

    #region AmazonEvents
    void itemDataRequestFailedEvent()
    {
    }

    /// <summary>
    /// Unavailable SKUs are ignored, so those items keep whatever price they already had.
    /// </summary>
    void ItemDataRequestFinishedEvent(List<string> unavailableSkus, List<AmazonItem> availableItems)
    {
        foreach (AmazonItem item in availableItems)
        {
            string price = item.price;
            this.products[item.sku].SetPrice(price);
        }

        if (null != onPricesUpdated)
        {
            onPricesUpdated();
        }
    }

    void PurchaseUpdatesRequestFailedEvent()
    {
    }

    /// <summary>
    /// Each receipt's SKU is restored via OnRestore; the revoked SKU list is not processed.
    /// </summary>
    void PurchaseUpdatesRequestSuccessfulEvent(List<string> revokedSKUs, List<AmazonReceipt> receipts)
    {
        foreach (AmazonReceipt item in receipts)
        {
            this.products[item.sku].OnRestore();
        }
    }
    
    /// <summary>
    /// A failed Amazon purchase is logged and reported to the caller through the cancel callback,
    /// the same path as a user cancel.
    /// </summary>
    void PurchaseFailedEvent(string reason)
    {
        Debug.LogError(reason);
        if (onCancelled != null)
        {
            onCancelled();
        }
    }

    void PurchaseSuccessfulEvent(AmazonReceipt receipt)
    {
        if (onSuccess != null)
        {
            onSuccess();
        }
    }

    /// <summary>
    /// Marks the store online, then asks for the Amazon user id, which arrives in
    /// OnGetUserIdResponseEvent.
    /// </summary>
    void OnSdkAvailableEvent(bool isTestMode = false)
    {
        sdkOnline = true;
        isSandboxed = isTestMode;
        AmazonIAP.initiateGetUserIdRequest();
    }

    void OnGetUserIdResponseEvent(string userId)
    {
        amazonUser = userId;
    }
    #endregion
    
    void LoadProductList(CallOnPricesUpdated onPricesUpdate)
    {
        // Replaces the stored price listener; Awake passes null, so no listener is called for the
        // startup request.
        this.onPricesUpdated = onPricesUpdate;

        // The type filter makes LoadAll return only ShopCurrencyItem objects, so the cast in the
        // foreach succeeds.
        UnityEngine.Object[] oList = Resources.LoadAll("UI/Shop", typeof(ShopCurrencyItem));
        List<string> productIds = new List<string>();
        foreach (ShopCurrencyItem item in oList)
        {
            products[item.ProductId] = item;
            productIds.Add(item.ProductId);
        }

        if (Globals.buildPlatformTarget == BuildPlatformTarget.Amazon)
        {
			AmazonIAP.initiateItemDataRequest(productIds.ToArray());
        }
        else if (Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayGT || Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayTHD)
        {
            IAP.requestProductData(null, productIds.ToArray(), this.onProductData);
        }
    }

    /// <summary>
    /// Copies the dictionary values into a fresh array, in the dictionary's enumeration order.
    /// </summary>
    public UnityEngine.Object[] GetProductList()
    {
        List<UnityEngine.Object> objectList = new List<UnityEngine.Object>();
        foreach (ShopCurrencyItem item in products.Values)
        {
            objectList.Add(item);
        }
        return objectList.ToArray();
    }

    public void BeginPurchase(string productId, CallOnSuccess onSuccess, CallOnCancelled onCancelled)
    {
        // The callbacks are stored before the online check, so when offline they replace the old
        // ones but neither is invoked.
        this.onSuccess = onSuccess;
        this.onCancelled = onCancelled;

        if (!sdkOnline)
        {
            Debug.LogError("Store is not Online");
            
            return;
        }

        if (Globals.buildPlatformTarget == BuildPlatformTarget.Amazon)
        {
			AmazonIAP.initiatePurchaseRequest(productId);
        }
        else if (Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayGT || Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayTHD)
        {
			// Google Play products are bought as consumables; the result arrives in
			// onPurchaseProduct.
			IAP.purchaseConsumableProduct(productId, this.onPurchaseProduct);
        }
    }

    /// <summary>
    /// Checks for purchases that do not yet belong to the user.
    /// </summary>
    public void RestorePurchases()
    {
        // Only Google Play and iOS targets restore here, each restored id going through OnRestore;
        // Amazon builds do nothing in this method.
        if (sdkOnline)
        {
			if (Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayGT || Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlayTHD || Globals.buildPlatformTarget == BuildPlatformTarget.iOS)
            {
				IAP.restoreCompletedTransactions(
				productId => {
					products[productId].OnRestore();
				});
            }
        }
    }
}
