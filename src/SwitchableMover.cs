using System;
using UnityEngine;

/// <summary>
/// A platform that travels through Points. Each switch, on or off, sends it on one trip to
/// NextTarget; on arrival OnArrive makes the point after that one the next target.
/// </summary>
public class SwitchableMover : Switchable {
	public Transform[] Points;
	public float Speed = 3f;

	private bool _ready;
	private bool _moving;

	public Transform NextTarget { get; set; }

	protected override void Start() {
		if (Points == null || Points.Length == 0) {
			UnityTool.Fail("SwitchableMover '" + name + "' has no Points!", this);
		} else if (NextTarget == null) {
			// The platform starts at one of its points; the first trip goes to the one after it.
			NextTarget = Points[(UnityTool.NearestIndex(Points, transform.position) + 1) % Points.Length];
		}
		base.Start();
		_ready = true;
	}

	protected override void onSwitchedStateChange() {
		// The call from Start only applies the initial state; it does not move the platform.
		if (_ready) {
			_moving = true;
		}
	}

	public virtual void OnArrive(Transform currentPos) {
		// A point that is not in Points (IndexOf gives -1) leads to Points[0].
		NextTarget = Points[(Array.IndexOf(Points, currentPos) + 1) % Points.Length];
	}

	private void FixedUpdate() {
		if (!_moving || NextTarget == null) {
			return;
		}
		Transform target = NextTarget;
		if (this.StepTowards(target.position, Speed)) {
			_moving = false;
			OnArrive(target);
		}
	}
}
