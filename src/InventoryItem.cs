/*
 * An item backed by an InventoryManager count. Equipping mounts it on the actor. Using it first
 * checks that a count remains, then lets subclasses act through UseInventoryItem, and on success
 * spends one if the item is consumable. Sheathing destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryItem : UsableItem
{
	public QuipActor usedBy;
	public InventoryCode code;
	public int maxCount;
	public bool isConsumable;
	public bool isPassive;
	public bool isOnlyCounted;

	protected override void EquipItem()
	{
		base.EquipItem();
		transform.parent = actor.itemMount;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	protected override bool UseItem(List<Target> targets)
	{
		if (!InventoryManager.GetInstance.HaveInventory(code))
		{
			Sheath();
			actor.SetUnequipped();
			return false;
		}
		
		if (!UseInventoryItem(targets))
        { return false; }

		if (isConsumable)
		{
			InventoryManager.GetInstance.AddCount(code, -1);

			// Flares and crowbars stay in hand after use; other consumables are sheathed, which
			// destroys them.
			if (!(this is Flare || this is Crowbar)) {
				Sheath();
			}
			actor.SetUnequipped();
		}

		return true;
	}

	protected virtual bool UseInventoryItem (List<Target> targets)
	{
		return false;
	}

	public override void SheathItem ()
	{
		Destroy(this.gameObject);
	}
	
	public string QuantityString()
	{
		return InventoryManager.GetInstance.GetCount(code).ToString();
	}
}
