using UnityEngine;

/// <summary>
/// A lever or button: each use flips On and sends the new state to every target. Setting On
/// from code moves the lever only; the targets are not told.
/// </summary>
public class SwitchToggle : UseButtonTarget {
	public Switchable[] Targets;
	public bool On;
	// While false the use button does nothing.
	public bool Enabled = true;

	public override void NotifyInteract(Actor sourceActor) {
		if (!Enabled) {
			return;
		}
		On = !On;
		if (Targets != null) {
			foreach (Switchable s in Targets) {
				if (s != null) {
					s.Switch(this.gameObject, On);
				}
			}
		}
	}
}
