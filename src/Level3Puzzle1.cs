/*
 * Runs a staged switch puzzle: five switch regions must match a fixed on/off pattern per stage,
 * and each match advances the state, drops a box or turns a set of six waterfall targets on or
 * off. Turning on more than one switch in a pattern that is neither the current target nor the
 * previous stage's pattern sends the puzzle into Fail. Fail is only left when a crate breaks,
 * which returns to Default with all waterfalls off. Every state change starts a short countdown
 * during which the switches are not read.
 */
using System;
using UnityEngine;

public class Level3Puzzle1 : WaterPuzzle
{
	public SwitchRegion[] Switches;

	public Switchable[] TargetProxies;

	public Switchable BoxDropper;

	private Level3Puzzle1.PuzzleState _pstate;

	private int _resetCountdown;

	/// <summary>
	/// One pattern per stage, indexed by stage order; entry i is compared against Switches[i], with
	/// 1 meaning that switch must be on.
	/// </summary>
	private readonly int[][] PATTERNS = new int[][]
	{
		new int[]
		{
			0,
			1,
			0,
			1,
			0
		},
		new int[]
		{
			1,
			0,
			0,
			1,
			0
		},
		new int[]
		{
			1,
			0,
			0,
			0,
			1
		},
		new int[]
		{
			0,
			0,
			1,
			0,
			1
		}
	};

	private bool inState(params Level3Puzzle1.PuzzleState[] list)
	{
		return Array.IndexOf<Level3Puzzle1.PuzzleState>(list, this._pstate) >= 0;
	}

	public override void NotifyCrateWasBroken()
	{
		if (this.inState(new Level3Puzzle1.PuzzleState[]
		{
			Level3Puzzle1.PuzzleState.Fail
		}))
		{
			this.changeState(Level3Puzzle1.PuzzleState.Default);
			// An all-zero array of six turns every waterfall target off.
			this.setWaterfalls(new int[6]);
		}
	}

	private void Start()
	{
		// Missing or null entries are only logged; the puzzle still runs and would index into the
		// bad arrays later.
		if (this.arrFail(this.Switches, 5))
		{
			Debug.LogError("There must be 5 Switches attached to Level3Puzzle1 controller object");
		}
		if (this.arrFail(this.TargetProxies, 6))
		{
			Debug.LogError("There must be 6 TargetProxies attached to Level3Puzzle1 controller object");
		}
	}

	private bool arrFail(object[] arr, int len)
	{
		// True when the array is null, shorter than len, or holds any null entry.
		return arr == null || arr.Length < len || Array.IndexOf<object>(arr, null) >= 0;
	}

	private void resetSwitches()
	{
		// FixedUpdate skips nine ticks and reads the switches again on the tenth: 10 becomes 9 and
		// returns, and so on until 1 becomes 0 and evaluation goes ahead.
		this._resetCountdown = 10;
	}

	private void changeState(Level3Puzzle1.PuzzleState state)
	{
		Debug.Log("Puzzle changed state to " + state);
		this.resetSwitches();
		this._pstate = state;
	}

	private bool swCheck(int[] eyes)
	{
		for (int i = 0; i < eyes.Length; i++)
		{
			// Only the first eyes.Length switches are compared; a switch beyond that is ignored.
			if (this.Switches[i].On != (eyes[i] != 0))
			{
				return false;
			}
		}
		return true;
	}

	private int swCountOn
	{
		get
		{
			int num = 0;
			foreach (SwitchRegion switchRegion in this.Switches)
			{
				if (switchRegion.On)
				{
					num++;
				}
			}
			return num;
		}
	}

	private void setWaterfalls(params int[] a)
	{
		for (int i = 0; i < a.Length; i++)
		{
			// Target i is switched on for a nonzero entry and off for zero; a shorter array leaves
			// the remaining targets unchanged.
			this.TargetProxies[i].Switch(base.gameObject, a[i] != 0);
		}
	}

	private void FixedUpdate()
	{
		// The decrement only runs while the countdown is positive, so once it reaches 0 every tick
		// goes on to the state switch.
		if (this._resetCountdown > 0 && --this._resetCountdown > 0)
		{
			return;
		}
		switch (this._pstate)
		{
		case Level3Puzzle1.PuzzleState.Default:
			if (this.swCheck(this.PATTERNS[0]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.BoxDropped);
				// Switching on and then straight off sends a single pulse to the dropper.
				this.BoxDropper.Switch(base.gameObject, true);
				this.BoxDropper.Switch(base.gameObject, false);
			}
			break;
		case Level3Puzzle1.PuzzleState.BoxDropped:
			if (this.swCheck(this.PATTERNS[1]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.Gate2Success);
				this.setWaterfalls(new int[]
				{
					0,
					1,
					0,
					0,
					0,
					0
				});
			}
			else if (this.swCountOn > 1 && !this.swCheck(this.PATTERNS[0]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.Fail);
				this.setWaterfalls(new int[]
				{
					1,
					0,
					0,
					0,
					0,
					0
				});
			}
			break;
		case Level3Puzzle1.PuzzleState.Gate2Success:
			if (this.swCheck(this.PATTERNS[2]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.Gate3Success);
				this.setWaterfalls(new int[]
				{
					0,
					1,
					0,
					1,
					0,
					0
				});
			}
			else if (this.swCountOn > 1 && !this.swCheck(this.PATTERNS[1]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.Fail);
				this.setWaterfalls(new int[]
				{
					0,
					1,
					1,
					0,
					0,
					0
				});
			}
			break;
		case Level3Puzzle1.PuzzleState.Gate3Success:
			if (this.swCheck(this.PATTERNS[3]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.WinLock);
				this.setWaterfalls(new int[]
				{
					0,
					1,
					0,
					1,
					1,
					0
				});
			}
			else if (this.swCountOn > 1 && !this.swCheck(this.PATTERNS[2]))
			{
				this.changeState(Level3Puzzle1.PuzzleState.Fail);
				this.setWaterfalls(new int[]
				{
					0,
					1,
					0,
					1,
					0,
					1
				});
			}
			break;
		case Level3Puzzle1.PuzzleState.WinLock:
			// Fail has no case here, so nothing happens until NotifyCrateWasBroken resets it.
			break;
		}
	}

	protected override void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(base.transform.position + new Vector3(-1.5f, 2f, 0f), 0.25f);
		Gizmos.DrawSphere(base.transform.position + new Vector3(1.5f, 2f, 0f), 0.25f);
		Gizmos.color = Color.white;
		// Draws white spheres along the lower half of a circle of radius 2.5 around the object,
		// from angle minus pi up to 0.
		for (float num = -3.14159274f; num < 0f; num += 0.0981747656f)
		{
			Gizmos.DrawSphere(base.transform.position + new Vector3(2.5f * Mathf.Cos(num), 2.5f * Mathf.Sin(num), 0f), 0.25f);
		}
	}

	private enum PuzzleState
	{
		Default,
		BoxDropped,
		Fail,
		Gate2Success,
		Gate3Success,
		WinLock
	}
}
