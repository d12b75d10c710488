/*
 * Sells an inventory item for gems and reports the outcome through OnSuccess or OnFailure.
 */
using UnityEngine; using System.Collections;
public class ShopInventoryItem : ShopItem { public InventoryItem inventoryItem; public int quantity = 1;
private void Start () { spriteName = inventoryItem.spriteName; }
public override void BeginPurchase () { base.BeginPurchase();
// Gems are deducted before the item is granted; with 10 gems and a gemValue of 12, nothing changes
// and the shop switches to its Currency tab.
InventoryManager inventoryManager = Singleton<InventoryManager>.GetInstance; if (inventoryManager.GetCount (InventoryCode.Gems) >= gemValue) { inventoryManager.AddCount (InventoryCode.Gems, -gemValue); inventoryManager.AddCount (inventoryItem.code, quantity); OnSuccess (); } else { ShopPanelController shopPanelController = Singleton<PanelManager>.GetInstance.shopPanelController; shopPanelController.currentShopTab = ShopTab.Currency; OnFailure (); } }
/// <summary>
/// Allowed only while the held count is below maxCount.
/// </summary>
public override bool MayPurchase () { return Singleton<InventoryManager>.GetInstance.GetCount (inventoryItem.code) < inventoryItem.maxCount; }
public override string GetQuantity () { return inventoryItem.QuantityString (); } }
