/*
 * A shop button for a level item: it shows the item at Start and, while enabled, reacts to the
 * item's purchase events, closing the panel on success or showing a failure dialog.
 */
using UnityEngine;

public class UIShopLevelButton : UIShopButton {
	
	public ShopLevelItem levelItem;
	
	void Start () {
		SetItem(levelItem);
	}
	
	/// <summary>
	/// Pairing this with the unsubscribe in OnDisable means a disabled button ignores purchases and
	/// the handlers are never added twice.
	/// </summary>
	void OnEnable() {
        levelItem.OnPurchaseSuccessful += OnPurchaseSuccessful;
        levelItem.OnPurchaseUnsuccessful += OnPurchaseUnsuccessful;
    }

    void OnDisable() {
        levelItem.OnPurchaseSuccessful -= OnPurchaseSuccessful;
        levelItem.OnPurchaseUnsuccessful -= OnPurchaseUnsuccessful;
    }

    void OnPurchaseSuccessful()
    {
        Singleton<PanelManager>.GetInstance.ClosePanel(false);
    }

    void OnPurchaseUnsuccessful()
    {
        Singleton<PanelManager>.GetInstance.OpenDialog("Purchase Failure", "Your purchase was unsuccessful.", ClickOK, null, null);
    }

    private void ClickOK()
    {
    }

} // -- class
