/*
 * Start hands the inspector-set costume item to SetItem, and a click calls the costume purchase
 * with this button.
 */
using UnityEngine;

public class UIShopCostumeButton : UIShopButton
{
    public ShopCostumeItem costumeItem;

    private void Start()
    {
        SetItem(costumeItem);
    }

    protected override void Purchase()
    {
        costumeItem.BeginCostumePurchase(this);
    }
}
