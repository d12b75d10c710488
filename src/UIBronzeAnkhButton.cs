/*
 * Shop button for the bronze ankh: a successful purchase returns to the normal scene and has Casey
 * use the ankh, while a failed one offers to open the shop's currency tab.
 */
using UnityEngine; using System.Collections;
public class UIBronzeAnkhButton : UIShopButton { public ShopInventoryItem shopBronzeAnkh;
private void Start () { SetItem (shopBronzeAnkh); }
/// <summary>
/// Handlers are attached only while enabled and removed in OnDisable, so a disabled button does not
/// react to purchase results.
/// </summary>
private void OnEnable () { shopBronzeAnkh.OnPurchaseSuccessful += OnPurchaseSuccessful; shopBronzeAnkh.OnPurchaseUnsuccessful += OnPurchaseUnsuccessful; }
private void OnDisable () { shopBronzeAnkh.OnPurchaseSuccessful -= OnPurchaseSuccessful; shopBronzeAnkh.OnPurchaseUnsuccessful -= OnPurchaseUnsuccessful; }
private void OnPurchaseSuccessful () { Singleton<PanelManager>.GetInstance.OpenSceneRootPanel (SceneType.Normal); ActorCasey.currInstance.UseBronzeAnkh (); }
/// <summary>
/// Declining runs an empty callback.
/// </summary>
private void OnPurchaseUnsuccessful () { Singleton<PanelManager>.GetInstance.OpenDialog ("Purchase Failure", "You cannot afford the ankh. Purchase More?", ClickYes, () => {}, null); }
private void ClickYes () { ShopPanelController shopPanelController = Singleton<PanelManager>.GetInstance.shopPanelController; shopPanelController.currentShopTab = ShopTab.Currency; Singleton<PanelManager>.GetInstance.currentPanelController = shopPanelController; } }
