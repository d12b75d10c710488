/*
 * Sells and equips costumes for gems. BeginCostumePurchase charges gemValue only when the costume
 * is not yet unlocked, records the unlock in PlayerPrefs, and otherwise switches the shop to the
 * currency tab and fails. Once unlocked, the costume is set active on Casey or Sphynx according to
 * Actor.
 */
using UnityEngine;

/// <summary>
/// Shop costume item.
/// </summary>
public class ShopCostumeItem : ShopItem
{
    public QuipActor Actor;
    public Costume CostumeCode;

    /// <summary>
    /// Returns true if the player has purchased this costume.
    /// </summary>
    /// <value><c>true</c> if has already unlocked costume; otherwise, <c>false</c>.</value>
    public bool HasAlreadyUnlockedCostume
    {
        get
        {
            // The two standard costumes always count as unlocked; any other costume does only when
            // its PlayerPrefs value is above 0.
            return (CostumeCode == Costume.StandardCasey || 
				(CostumeCode == Costume.StandardSphynx)) ||
                PlayerPrefs.GetInt(PrefKey(CostumeCode), 0) > 0;
        }
    }




    public void BeginCostumePurchase(UIShopCostumeButton costumeButton)
    {
        base.BeginPurchase();

        if (!HasAlreadyUnlockedCostume)
        {
            // Having exactly gemValue gems is enough: 50 gems at a cost of 50 leaves 0.
            if (Singleton<InventoryManager>.GetInstance.GetCount(InventoryCode.Gems) >= gemValue)
            {
                PlayerPrefs.SetInt(PrefKey(CostumeCode), 1);
                Singleton<InventoryManager>.GetInstance.AddCount(InventoryCode.Gems, -gemValue);
                OnSuccess();
				Debug.Log("Costume success!");
            }
            else
            {
                //show the gem panel.
                Singleton<PanelManager>.GetInstance.shopPanelController.currentShopTab = ShopTab.Currency;
                // Returns early, so a costume that could not be paid for is not equipped.
                OnFailure();
                Debug.Log("Costume failure :(");
                return;
            }
        }     

        // Costumes that are already unlocked skip payment and are equipped directly.
        if (this.Actor == QuipActor.Casey)
        {
            ActorCasey.SetActiveCostume(CostumeCode, null);
        }
        else if (this.Actor == QuipActor.Sphynx)
        {
            ActorSphynx.SetActiveCostume(CostumeCode);
        }
    }

    public override bool MayPurchase()
    {
        // Always allowed here; the gem check happens in BeginCostumePurchase.
        return true;
    }

    private string PrefKey(Costume code)
    {
        return "Costume." + code + ".unlocked";
    }
}
