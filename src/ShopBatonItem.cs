/*
 * After a successful purchase, gives the current Casey the upgraded-baton death type and shows the
 * baton, if a Casey exists.
 */
using UnityEngine;

/// <summary>
/// Baton item.
/// </summary>
public class ShopBatonItem : ShopInventoryItem
{ 
    protected override void OnSuccess()
    {
        base.OnSuccess();

        ActorCasey activeInstance = ActorCasey.currInstance;
        if (null != activeInstance)
        {
            activeInstance.currentWeapon.deathType = DeathType.CaseyUpgradedBaton;
            activeInstance.ShowBaton();
        }
    }
}
