// Stand-in for the Amazon IAP plug-in (AmazonIAP, AmazonIAPManager, AmazonItem, AmazonReceipt): no Amazon SDK comes up
// and no user is signed in; item data lists no items (every sku comes back unavailable) and a purchase fails, unpaid.
using System;
using System.Collections.Generic;

public class AmazonItem
{
    public string sku;
    public string price;
}

public class AmazonReceipt
{
    public string sku;
}

public static class AmazonIAPManager
{
#pragma warning disable 67
    public static event Action itemDataRequestFailedEvent;
    public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
    public static event Action purchaseUpdatesRequestFailedEvent;
    public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
    public static event Action<bool> onSdkAvailableEvent;
    public static event Action<string> onGetUserIdResponseEvent;
#pragma warning restore 67

    internal static void ItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> items)
    {
        if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailableSkus, items);
    }

    internal static void PurchaseFailed(string sku)
    {
        if (purchaseFailedEvent != null) purchaseFailedEvent("purchase of " + sku + " failed: not paid");
    }
}

public static class AmazonIAP
{
    public static void initiateGetUserIdRequest() { }

    public static void initiateItemDataRequest(string[] skus)
    {
        AmazonIAPManager.ItemDataRequestFinished(new List<string>(skus), new List<AmazonItem>());
    }

    public static void initiatePurchaseRequest(string sku)
    {
        AmazonIAPManager.PurchaseFailed(sku);
    }
}
