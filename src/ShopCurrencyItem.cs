using UnityEngine;

/// <summary>
/// A gem pack bought with real money through InappManager, which loads these from Resources
/// "UI/Shop" and fills in the store's price. gemValue is the number of gems the pack gives.
/// </summary>
public class ShopCurrencyItem : ShopItem
{
    public string ProductId;

    private string price = "";

    public void SetPrice(string localizedPrice)
    {
        price = localizedPrice;
    }

    public override string GetPrice()
    {
        return price;
    }

    public override void BeginPurchase()
    {
        base.BeginPurchase();

        InappManager inappManager = Singleton<InappManager>.GetInstance;
        if (null == inappManager)
        {
            Debug.LogError("No InappManager to buy " + ProductId);
            OnFailure();
            return;
        }
        inappManager.BeginPurchase(ProductId, OnSuccess, OnFailure);
    }

    protected override void OnSuccess()
    {
        Grant();
        // Paid for with money, so it is written to disk at once.
        VALVAVELStore.Save();
        base.OnSuccess();
    }

    protected virtual void Grant()
    {
        Singleton<InventoryManager>.GetInstance.AddCount(InventoryCode.Gems, gemValue);
    }

    /// <summary>
    /// Gem packs are consumed when bought, so a restore gives nothing back.
    /// </summary>
    public virtual void OnRestore()
    {
        Debug.Log("Nothing to restore for " + ProductId);
    }
}
