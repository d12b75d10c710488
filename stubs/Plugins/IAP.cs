// Stand-in for the Prime31 IAP combo plug-in (IAP, IAPProduct): the store answers unpaid. A purchase fails, a restore
// finds nothing and product data lists no products, unless a test sets the static test* answers.
using System;
using System.Collections.Generic;

public class IAPProduct
{
    public string productId;
    public string price;
}

public static class IAP
{
    public static List<IAPProduct> testProducts = new List<IAPProduct>();
    public static bool testPurchaseAnswer;
    public static List<string> testRestoredProductIds = new List<string>();

    public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
    {
        List<string> ids = new List<string>(androidSkus ?? iosProductIdentifiers ?? new string[0]);
        completionHandler(testProducts.FindAll(p => ids.Contains(p.productId)));
    }

    public static void purchaseConsumableProduct(string productId, Action<bool> completionHandler)
    {
        completionHandler(testPurchaseAnswer);
    }

    // The handler is called once per restored product id.
    public static void restoreCompletedTransactions(Action<string> completionHandler)
    {
        foreach (string id in testRestoredProductIds.ToArray()) completionHandler(id);
    }
}
