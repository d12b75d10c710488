// Stand-in for the Amazon IAP plug-in (AmazonIAP, AmazonIAPManager, AmazonItem, AmazonReceipt): no Amazon SDK comes up
// and no user is signed in; item data lists only AmazonIAP.testItems and a purchase fails unless testPurchaseAnswer is set.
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

    internal static void PurchaseAnswered(string sku, bool paid)
    {
        if (paid) { if (purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(new AmazonReceipt { sku = sku }); }
        else if (purchaseFailedEvent != null) purchaseFailedEvent("purchase of " + sku + " failed: not paid");
    }
}

public static class AmazonIAP
{
    public static List<AmazonItem> testItems = new List<AmazonItem>();
    public static bool testPurchaseAnswer;

    public static void initiateGetUserIdRequest() { }

    public static void initiateItemDataRequest(string[] skus)
    {
        List<AmazonItem> found = testItems.FindAll(i => Array.IndexOf(skus, i.sku) >= 0);
        List<string> unavailable = new List<string>(Array.FindAll(skus, s => !found.Exists(i => i.sku == s)));
        AmazonIAPManager.ItemDataRequestFinished(unavailable, found);
    }

    public static void initiatePurchaseRequest(string sku)
    {
        AmazonIAPManager.PurchaseAnswered(sku, testPurchaseAnswer);
    }
}
