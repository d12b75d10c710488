/*
 * Fills an item button's name, icon and quantity from a usable item, and keeps the player
 * character it belongs to. Clicking equips that item on the character and closes the panel. An
 * inventory item the player does not own opens the shop's inventory tab instead. InitializeUsing
 * has to run before a click, since OnClick uses both stored references.
 */
using UnityEngine;

public class ItemButton : VALVAVELBehaviour
{
    #region Inspector Components
    public UILocalize     localize;
    public UISprite       sprite;
    public UILabel        quantityLabel;
    #endregion

    public UsableItem       usableItem;
    private ActorPlayerChar character;

    #region Public Methods
    public void InitializeUsing(UsableItem item, ActorPlayerChar playerChar)
    {
        usableItem  = item;
        character   = playerChar;
        localize.key    = item.textKey;
        localize.Localize();
        sprite.spriteName    = item.spriteName;

        // Only inventory items show a quantity. Other items clear the label so text from an
        // earlier item does not linger on a reused button.
        if (item is InventoryItem)
        {
            InventoryItem inventoryItem = item as InventoryItem;
            quantityLabel.text = inventoryItem.QuantityString();
        }
        else
        {
            quantityLabel.text = string.Empty;
        }
    }
    #endregion

    #region Private Methods
    void CreateItemInScene(InventoryCode code)
    {
        // Replaces the stored item with a fresh instance made by the inventory manager. A null
        // result is reported through UnityTool.Fail.
        usableItem = Singleton<InventoryManager>.GetInstance.InstantiateInventoryItem(code);
   
        if (null == usableItem)
        {
            UnityTool.Fail("Requested item for " + code + " does not exist"); 
        }
    }

    //Moves the item to panel
    void EquipItemInScene()
    {
        // The old item is sheathed before the swap, since afterwards currentlyUsing no longer
        // refers to it.
        character.currentlyUsing.Sheath();
        character.currentlyUsing = usableItem;
        usableItem.Equip(character);
    }

    #endregion
    
    #region Input Event Methods
    void OnClick()
    {
        Debug.Log("Clicking item " + usableItem.name);

        if (usableItem is InventoryItem)
        {
			InventoryCode inventoryCode = ((InventoryItem)usableItem).code;
			// An owned inventory item is instantiated before equipping; non-inventory items are
			// equipped as stored.
			if(Singleton<InventoryManager>.GetInstance.HaveInventory(inventoryCode))
			{
                CreateItemInScene(inventoryCode);
			}
			else
			{
				// take a trip to the Emporium
				ShopPanelController shopPanelController = Singleton<PanelManager>.GetInstance.shopPanelController;
				shopPanelController.currentShopTab = ShopTab.Inventory;
				// Making the shop the current panel controller switches the screen. The early
				// return skips equipping and ClosePanel.
				Singleton<PanelManager>.GetInstance.currentPanelController = shopPanelController;
				
                // otherwise bye!
                return;
			} 
        }

        // set up the new inventory for the Active Player
        EquipItemInScene();  
        // The panel is closed only after the new item is equipped.
        Singleton<PanelManager>.GetInstance.ClosePanel(true);
    }

    #endregion
}
