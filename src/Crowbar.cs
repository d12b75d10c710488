/*
 * Pries open the first jammed door among the targets. It plays a sound, marks Casey as using the
 * crowbar and destroys the door one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crowbar : InventoryItem
{
	protected override bool UseInventoryItem (List<Target> targets)
	{
		foreach (var target in targets)
		{
			foreach (var t in target.targetTypes)
			{
				if (t == TargetType.JammedDoor)
				{
					SoundSystem.GetInstance.Play("PrybarWoodOpen");
					GameObject.Find("Casey").IfComponent<ActorCasey>(x => {
						x.IsUsingCrowbar = true;
						x.LastUsedInventoryItem = this;
					});
					// The coroutine is started on the target component, so it runs on the door's
					// object rather than on this item.
					target.StartCoroutine(destroyDoor(target.gameObject));
					return true;
				}
			}
		}

		return false;
	}

	private static IEnumerator destroyDoor(GameObject door)
	{
		yield return new WaitForSeconds(1f);
		GameObject.Destroy(door);
	}
}
