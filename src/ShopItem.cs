using System;
using UnityEngine;

/// <summary>
/// Base of the things the shop sells. Subclasses do the purchase in BeginPurchase and end it with
/// OnSuccess or OnFailure, which tell the listening buttons.
/// </summary>
public class ShopItem : VALVAVELBehaviour
{
    public string spriteName;
    public int gemValue;

    public event Action OnPurchaseSuccessful;
    public event Action OnPurchaseUnsuccessful;

    public virtual void BeginPurchase()
    {
        Debug.Log("Purchasing " + name);
    }

    protected virtual void OnSuccess()
    {
        if (OnPurchaseSuccessful != null)
        {
            OnPurchaseSuccessful();
        }
    }

    protected virtual void OnFailure()
    {
        if (OnPurchaseUnsuccessful != null)
        {
            OnPurchaseUnsuccessful();
        }
    }

    public virtual bool MayPurchase()
    {
        return true;
    }

    public virtual string GetQuantity()
    {
        return "";
    }

    public virtual string GetPrice()
    {
        return Globals.CURRENCY_SYMBOL + " " + gemValue;
    }
}
