/*
 * Runs a two-crate routing puzzle driven by four switch regions. A spawner toggle releases a crate
 * and opens its door; the switch pattern then sends that crate across the top or down, and for
 * some routes on to a lower level, with each route switching on one effect proxy. Once a route
 * ends the mode is End and only a crate breaking or reaching the goal resets everything. A crate
 * that finishes by the lower-right route is win-locked, so its spawner toggle stays on and
 * disabled after later resets.
 */
using UnityEngine;

public class Level3Puzzle3 : WaterPuzzle
{
	public SwitchToggle SwitchSpawner1;

	public SwitchToggle SwitchSpawner2;

	public Switchable Spawner1;

	public Switchable Spawner2;

	public Switchable Door1;

	public Switchable Door2;

	public SwitchRegion[] Switches;

	public Switchable[] EffectProxies;

	private Level3Puzzle3.PuzzleMode _pmode;

	private int _puzzleSegment;

	private bool _winLock1;

	private bool _winLock2;

	private int _incineratorCounter;

	/// <summary>
	/// Compares the first lol.Length switches with the pattern, nonzero meaning on; any mismatch
	/// gives false.
	/// </summary>
	private bool swCheck(params int[] lol)
	{
		for (int i = 0; i < lol.Length; i++)
		{
			if (this.Switches[i].On != (lol[i] != 0))
			{
				return false;
			}
		}
		return true;
	}

	private bool cond_topAcross()
	{
		return this.swCheck(new int[]
		{
			1,
			0,
			0,
			1
		});
	}

	private bool cond_topDrop()
	{
		return this.swCheck(new int[]
		{
			0,
			1,
			1,
			0
		});
	}

	private bool cond_lowerLeft()
	{
		return this.swCheck(new int[]
		{
			1,
			0,
			1,
			0
		});
	}

	private bool cond_lowerRight()
	{
		return this.swCheck(new int[]
		{
			0,
			1,
			0,
			1
		});
	}

	private void FixedUpdate()
	{
		switch (this._pmode)
		{
		case Level3Puzzle3.PuzzleMode.Default:
			// Spawner 1 is tested first, so if both toggles are on, crate 1 is released.
			if (this.SwitchSpawner1.On && !this._winLock1)
			{
				// Both toggles are disabled so no second crate can be started while this one is in
				// play.
				this.SwitchSpawner1.Enabled = (this.SwitchSpawner2.Enabled = false);
				this._pmode = Level3Puzzle3.PuzzleMode.Box1;
				this.Spawner1.Switch(base.gameObject, true);
				this.Spawner1.Switch(base.gameObject, false);
				this.Door1.Switch(base.gameObject, true);
				this._puzzleSegment = 1;
			}
			else if (this.SwitchSpawner2.On && !this._winLock2)
			{
				this.SwitchSpawner1.Enabled = (this.SwitchSpawner2.Enabled = false);
				this._pmode = Level3Puzzle3.PuzzleMode.Box2;
				this.Spawner2.Switch(base.gameObject, true);
				this.Spawner2.Switch(base.gameObject, false);
				this.Door2.Switch(base.gameObject, true);
				this._puzzleSegment = 1;
			}
			break;
		case Level3Puzzle3.PuzzleMode.Box1:
		{
			// Segment 1 is the top-level choice; segment 2 hands over to the lower-level routes.
			int puzzleSegment = this._puzzleSegment;
			if (puzzleSegment != 1)
			{
				if (puzzleSegment == 2)
				{
					this.handleLowerLevel(1);
				}
			}
			else if (this.cond_topDrop())
			{
				this.EffectProxies[0].Switch(base.gameObject, true);
				this._pmode = Level3Puzzle3.PuzzleMode.End;
			}
			else if (this.cond_topAcross())
			{
				// For crate 1, going across leads on to the lower level while dropping ends the
				// run; crate 2 uses the opposite mapping.
				this.EffectProxies[2].Switch(base.gameObject, true);
				this._puzzleSegment = 2;
			}
			break;
		}
		case Level3Puzzle3.PuzzleMode.Box2:
		{
			int puzzleSegment2 = this._puzzleSegment;
			if (puzzleSegment2 != 1)
			{
				if (puzzleSegment2 == 2)
				{
					this.handleLowerLevel(2);
				}
			}
			else if (this.cond_topDrop())
			{
				this.EffectProxies[3].Switch(base.gameObject, true);
				this._puzzleSegment = 2;
			}
			else if (this.cond_topAcross())
			{
				this.EffectProxies[1].Switch(base.gameObject, true);
				this._pmode = Level3Puzzle3.PuzzleMode.End;
			}
			break;
		}
		case Level3Puzzle3.PuzzleMode.End:
			break;
		}
	}

	private void handleLowerLevel(int crate)
	{
		if (this.cond_lowerLeft())
		{
			this.EffectProxies[4].Switch(base.gameObject, true);
			this._pmode = Level3Puzzle3.PuzzleMode.End;
		}
		else if (this.cond_lowerRight())
		{
			this.EffectProxies[5].Switch(base.gameObject, true);
			// Only the lower-right route sets a win lock, and only for the crate passed in.
			if (crate == 1)
			{
				this._winLock1 = true;
			}
			if (crate == 2)
			{
				this._winLock2 = true;
			}
			this._pmode = Level3Puzzle3.PuzzleMode.End;
		}
	}

	protected override void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(base.transform.position + new Vector3(-1.5f, 2f, 0f), 0.25f);
		Gizmos.DrawSphere(base.transform.position + new Vector3(1.5f, 2f, 0f), 0.25f);
		Gizmos.color = Color.white;
		for (float num = -3.14159274f; num < 0f; num += 0.0981747656f)
		{
			Gizmos.DrawSphere(base.transform.position + new Vector3(2.5f * Mathf.Cos(num), 2.5f * Mathf.Sin(num), 0f), 0.25f);
			// A second, flattened ring of radius 1 in height is drawn alongside the first.
			Gizmos.DrawSphere(base.transform.position + new Vector3(2.5f * Mathf.Cos(num), Mathf.Sin(num), 0f), 0.25f);
		}
	}

	private void resetEverything()
	{
		for (int i = 0; i < this.EffectProxies.Length; i++)
		{
			this.EffectProxies[i].Switch(base.gameObject, false);
		}
		// A win-locked spawner is left on and disabled, so it cannot release its crate again; the
		// other is cleared and re-enabled.
		this.SwitchSpawner1.Enabled = !this._winLock1;
		this.SwitchSpawner2.Enabled = !this._winLock2;
		this.SwitchSpawner1.On = this._winLock1;
		this.SwitchSpawner2.On = this._winLock2;
		this.Door1.Switch(base.gameObject, false);
		this.Door2.Switch(base.gameObject, false);
		this._pmode = Level3Puzzle3.PuzzleMode.Default;
		// Segment 0 matches neither branch, so the Box modes do nothing until Default sets it to
		// 1.
		this._puzzleSegment = 0;
	}

	public override void NotifyCrateWasBroken()
	{
		// Breaks before a route has finished are ignored.
		if (this._pmode == Level3Puzzle3.PuzzleMode.End)
		{
			this.resetEverything();
		}
	}

	public override void NotifyCrateReachedGoal()
	{
		if (this._pmode == Level3Puzzle3.PuzzleMode.End)
		{
			this.resetEverything();
		}
	}

	private enum PuzzleMode
	{
		Default,
		Box1,
		Box2,
		End
	}
}
