using UnityEngine;

/// <summary>
/// A shop button: shows its item's sprite, price and quantity, and starts the purchase on click.
/// Subclasses pass their item to SetItem from their own Start and listen to its purchase events.
/// </summary>
public class UIShopButton : VALVAVELBehaviour
{
    public UISprite itemSprite;
    public UILabel priceLabel;
    public UILabel quantityLabel;

    // Set in the inspector for a plain item button; the subclasses set theirs in Start.
    public ShopItem item;

    public void SetItem(ShopItem shopItem)
    {
        item = shopItem;
        Refresh();
    }

    // Refreshed every frame: the item may set its sprite in its own Start, after SetItem, and
    // counts change through purchases made elsewhere.
    private void Update()
    {
        Refresh();
    }

    private void OnClick()
    {
        if (null != item && item.MayPurchase())
        {
            Purchase();
            Refresh();
        }
    }

    protected virtual void Purchase()
    {
        item.BeginPurchase();
    }

    private void Refresh()
    {
        if (null == item)
        {
            return;
        }
        if (null != itemSprite)
        {
            itemSprite.spriteName = item.spriteName;
        }
        if (null != priceLabel)
        {
            priceLabel.text = item.GetPrice();
        }
        if (null != quantityLabel)
        {
            quantityLabel.text = item.GetQuantity();
        }
    }
}
