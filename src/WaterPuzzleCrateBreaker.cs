/*
 * Breaks any crate that enters this trigger: it may spawn a revealed item and destruction effect,
 * notifies the puzzle controller, counts breaks toward switching a target, and destroys the crate.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class WaterPuzzleCrateBreaker : VALVAVELBehaviour
{
	public GameObject ItemToReveal;

	public WaterPuzzle PuzzleHandler;

	public Switchable SwitchOnBreak;

	public int NumToBreakForSwitch = 2;

	public bool SpawnAtCrateLocation;

	private int _broken;

	private void OnTriggerEnter(Collider col)
	{
		col.gameObject.IfComponent(delegate(WaterPuzzleCrate c)
		{
			if (this.ItemToReveal != null)
			{
				// The destruction prefab is only spawned when an item to reveal is set, and at the
				// same position.
				Vector3 position = (!this.SpawnAtCrateLocation) ? base.transform.position : c.transform.position;
				UnityEngine.Object.Instantiate(this.ItemToReveal, position, Quaternion.identity);
				if (c.DestructionPrefab != null)
				{
					UnityEngine.Object.Instantiate(c.DestructionPrefab, position, Quaternion.identity);
				}
			}
			this.PuzzleHandler.NotifyCrateWasBroken();
			// The count grows only when a switch target exists, and once it reaches the threshold
			// every further break switches the target on again.
			if (this.SwitchOnBreak != null && ++this._broken >= this.NumToBreakForSwitch)
			{
				this.SwitchOnBreak.Switch(base.gameObject, true);
			}
			UnityEngine.Object.Destroy(c.gameObject);
		});
	}
}
