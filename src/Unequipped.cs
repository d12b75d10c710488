using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Look around for an equippable item
/// </summary>
public class Unequipped : UsableItem
{
	/// <summary>
	/// Equips the first non-null target that has a DroppableItem on itself or its children and
	/// returns true; returns false when no target has one.
	/// </summary>
	protected override bool UseItem(List<Target> targets)
	{
		foreach (Target target in targets)
		{
			if (target == null)
				continue;
		
			DroppableItem item = target.GetComponentInChildren<DroppableItem>();
			if (null != item)
			{
				HandleEquip(item);
				return true;
			}
		}
		
		return false;
	}
	
	private void HandleEquip(DroppableItem droppedItem)
	{
		// The held item is sheathed before currentlyUsing is replaced.
		Sheath();
		
		actor.currentlyUsing = droppedItem;
		droppedItem.Equip(actor);
	}
}
