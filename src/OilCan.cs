/*
 * Greases the first MetalCrate whose Grease call succeeds, then unequips and destroys the can;
 * crates that refuse are passed over.
 */
using UnityEngine;

public class OilCan : DroppableItem
{
	protected override bool UseDroppableItem(System.Collections.Generic.List<Target> targets)
	{
		foreach (var target in targets)
		{
			var crate = target.GetComponent<MetalCrate>();

			if (crate == null)
			{ continue; }

			if (crate.Grease())
			{
				actor.SetUnequipped();
				Destroy(this.gameObject);
				return true;
			}
		}
		
		return false;
	}
}
