/*
 * Forwards each change of its switched state to every non-null target, passing its own GameObject
 * as the source.
 */
using UnityEngine;

public class SwitchProxy : Switchable {
	public Switchable[] Targets;

	protected override void onSwitchedStateChange() {
		if (Targets != null) {
			foreach (Switchable s in Targets) {
				if (s != null) {
					s.Switch(this.gameObject, SwitchedOn);
				}
			}
		}
	}

	protected override void OnDrawGizmos() {
		Gizmos.color = SwitchedOn ? Color.green : Color.yellow;
		Gizmos.DrawSphere(transform.position, 0.25f);
	}
}
