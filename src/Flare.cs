/*
 * Ignites every Combustable among the targets that isn't already burning. If any Ignite call
 * succeeds, it plays the ignite sound and marks Casey as using a flare, and the true return lets
 * InventoryItem count the flare as used.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flare : InventoryItem
{
	protected override bool UseInventoryItem(List<Target> targets)
	{
		bool firstReturn = false;

		foreach (var target in targets)
		{
			var combustable = target.GetComponent<Combustable>();

			if (null == combustable)
            { continue; }

			if (combustable.isBurning)
            { continue; }

			firstReturn |= combustable.Ignite(true, false);
		}

		if (firstReturn)
		{
			SoundSystem.GetInstance.Play("FlareIgnite");
			GameObject.Find("Casey").IfComponent<ActorCasey>(x => {
				x.IsUsingFlare = true;
				x.LastUsedInventoryItem = this;
			});
		}

		return firstReturn;
	}
}
