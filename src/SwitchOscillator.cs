/*
 * While switched on, flips all Targets between on and off every Period seconds; _targetsOn
 * remembers the last state sent to them.
 */
using UnityEngine;

public class SwitchOscillator : Switchable {
	public Switchable[] Targets;
	public float Period = 1f;

	private bool _targetsOn;
	private float _timeCounter;

	protected override void onSwitchedStateChange() {
		// Targets follow this switch at once when it changes, and nothing is sent if they already
		// match.
		if (SwitchedOn != _targetsOn) {
			switchTargets(SwitchedOn);
			_targetsOn = SwitchedOn;
		}
	}

	private void Update() {
		if (!SwitchedOn) {
			return;
		}

		_timeCounter += Time.deltaTime;

		if (_timeCounter >= Period) {
			_targetsOn = !_targetsOn;
			switchTargets(_targetsOn);

			// The counter is reset to zero rather than reduced by Period, so any overshoot is
			// dropped.
			_timeCounter = 0;
		}
	}

	private void switchTargets(bool on) {
		if (Targets == null) {
			return;
		}

		foreach (Switchable s in Targets) {
			if (s != null) {
				s.Switch(this.gameObject, on);
			}
		}
	}

	protected override void OnDrawGizmos() {
		Gizmos.color = !SwitchedOn ? Color.red : _targetsOn ? Color.green : Color.yellow;
		Gizmos.DrawSphere(transform.position, 0.25f);
	}
}
