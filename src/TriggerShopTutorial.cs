/*
 * Opens the shop the first time Sphynx enters, unless the Hanging inventory code is already held.
 */
using UnityEngine;

public class TriggerShopTutorial : VALVAVELBehaviour
{
	bool used = false;
	
	public bool TriggerTutorial = true;
	
	public void OnTriggerEnter(Collider col)
	{
		if (col.GetComponent<ActorSphynx>() == null)
			return;
		
		// We don't fire this if we've been there already
		if (Singleton<InventoryManager>.GetInstance.HaveInventory(InventoryCode.Hanging))
			return;
		
		if (used)
			return;
		used = true;
		TriggerShop();
	}
	
	public void TriggerShop()
	{
		// When TriggerTutorial is set, the shop tutorial controller is assigned last, so it ends
		// up as the current panel controller.
		Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.shopPanelController;
		
		if (TriggerTutorial)
		{
			Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.shopTutorialPanelController;
		}
	}
}
