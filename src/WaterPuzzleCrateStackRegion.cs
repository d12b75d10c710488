/*
 * Collects distinct crates entering this trigger, notifying each listed puzzle controller when a
 * new crate arrives and switching on the completion targets once enough crates are held.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class WaterPuzzleCrateStackRegion : VALVAVELBehaviour
{
	public int CratesNeeded = 4;

	public WaterPuzzle[] ControllersToReset;

	public Switchable[] PuzzleCompleteTargets;

	private HashSet<WaterPuzzleCrate> _stackContents;

	private void Start()
	{
		this._stackContents = new HashSet<WaterPuzzleCrate>();
	}

	private void OnTriggerEnter(Collider col)
	{
		col.gameObject.IfComponent(delegate(WaterPuzzleCrate crate)
		{
			int count = this._stackContents.Count;
			this._stackContents.Add(crate);
			// A crate already in the set does not grow the count, so re-entering does not notify
			// the controllers again.
			if (this._stackContents.Count > count)
			{
				WaterPuzzle[] controllersToReset = this.ControllersToReset;
				for (int i = 0; i < controllersToReset.Length; i++)
				{
					WaterPuzzle waterPuzzle = controllersToReset[i];
					waterPuzzle.NotifyCrateReachedGoal();
				}
			}
			// Checked on every crate entry, so after the goal is met each further entry switches
			// the targets on again.
			if (this._stackContents.Count >= this.CratesNeeded)
			{
				this.trigger();
			}
		});
	}

	private void trigger()
	{
		Switchable[] puzzleCompleteTargets = this.PuzzleCompleteTargets;
		for (int i = 0; i < puzzleCompleteTargets.Length; i++)
		{
			Switchable switchable = puzzleCompleteTargets[i];
			switchable.Switch(base.gameObject, true);
		}
	}
}
