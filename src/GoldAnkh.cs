/*
 * Resurrects every CaseyCorpse among the targets and has the current Casey resurrect from it. It
 * succeeds if any corpse was found.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoldAnkh : InventoryItem
{
	protected override bool UseInventoryItem (List<Target> targets)
	{
		bool firstReturn = false;
		
		foreach (var target in targets)
		{
			var corpse = target.GetComponent<CaseyCorpse>();
			
			if (null == corpse)
			{ continue; }
			
			firstReturn = true;
			corpse.Resurrect();
			ActorCasey.currInstance.ResurrectFrom(corpse.gameObject);
		}
		
		return firstReturn;
	}
}
