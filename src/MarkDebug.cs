/*
 * Debug keys, each acting on key release. K kills every ActorMummy and Ghost. End resurrects every
 * CaseyCorpse. Semicolon lines up six named mixology items above the Cauldron.
 */
using UnityEngine;

public class MarkDebug : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.K))
		{
			// FindObjectsOfType returns only active loaded objects, so inactive mummies and ghosts
			// survive.
			var mummies = FindObjectsOfType(typeof(ActorMummy)) as ActorMummy[];
			foreach (var mummy in mummies)
			{
				mummy.DieAndGetCorpse(DeathType.Generic);
			}
			var ghosts = FindObjectsOfType(typeof(Ghost)) as Ghost[];
			foreach (var ghost in ghosts)
			{
				ghost.Die();
			}
			print ("Kill all creatures");
		}

		if (Input.GetKeyUp(KeyCode.End))
		{
			var corpses = FindObjectsOfType(typeof(CaseyCorpse)) as CaseyCorpse[];
			foreach (var corpse in corpses)
			{
				// Resurrect destroys the whole corpse, not only this component.
				corpse.Resurrect();
			}
		}

		if (Input.GetKeyUp(KeyCode.Semicolon))
		{
			print ("Final Mixology Items Moved");
			float spacing = 1f;
			// With no object named Cauldron this returns from Update; this is the last block, so
			// nothing else is skipped.
			if (GameObject.Find("Cauldron") == null)
				return;

			Vector3 pos = GameObject.Find("Cauldron").transform.position;
			// The row sits in the z = 0 plane, two units above the cauldron.
			pos.z = 0f;
			pos.y += 2f;

			GameObject item = GameObject.Find("Crushed Scarab Juice");
			// x advances before each item, so the first item sits one unit right of the cauldron
			// and the sixth six units right. A missing item leaves its slot empty.
			pos.x += spacing;
			if (item != null)
				item.transform.position = pos;

			item = GameObject.Find("Drowned Rat");
			pos.x += spacing;
			if (item != null)
				item.transform.position = pos;

			item = GameObject.Find("Hairball");
			pos.x += spacing;
			if (item != null)
				item.transform.position = pos;

			item = GameObject.Find("Ounce of Slime");
			pos.x += spacing;
			if (item != null)
				item.transform.position = pos;

			item = GameObject.Find("Mummified Toenails");
			pos.x += spacing;
			if (item != null)
				item.transform.position = pos;

			item = GameObject.Find("OilCan");
			pos.x += spacing;
			if (item != null)
				item.transform.position = pos;
		}
	}
}
