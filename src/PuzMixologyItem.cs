/*
 * A key item for the mixology puzzle that, when used on a door target it can open, hands itself to
 * the linked cauldron as an ingredient.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzMixologyItem : KeyItem
{
	public PuzMixologyCauldron Cauldron;

	protected override bool UseItem(List<Target> targets)
	{
		// The drop result is ignored, so using the item always reports success.
		this.UseDroppableItem(targets);
		return true;
	}

	protected override bool UseDroppableItem(List<Target> targets)
	{
		foreach (Target target in targets)
		{
			DoorTarget component = target.GetComponent<DoorTarget>();
			if (!(null == component))
			{
				// Stops at the first door that accepts the item, so at most one ingredient is
				// added per use.
				if (this.HandleDoor(component))
				{
					this.Cauldron.AcceptIngredient(this);
					return true;
				}
			}
		}
		return false;
	}
}
