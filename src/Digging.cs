/*
 * Calls DigThis on the first SphynxDigRegion found under a non-null target and reports success;
 * null targets are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class Digging : InventoryItem
{
	protected override bool UseItem (List<Target> targets)
	{
		foreach (var target in targets)
		{
			if (target == null)
            { continue; }

			var dig = target.GetComponentInChildren<SphynxDigRegion>();

			if (null != dig)
			{
				dig.DigThis();
				return true;
			}
		}

		return false;
	}
}
