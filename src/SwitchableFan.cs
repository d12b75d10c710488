/*
 * While switched on, adds a constant push toward negative x to each rigidbody in the trigger on
 * every physics step. Switching on plays the set sound, and switching off plays nothing.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class SwitchableFan : Switchable
{
  [SoundName]
  public string SwitchOnSound;
  public int Force = 1;

	protected override void onSwitchedStateChange () {
    if (SwitchedOn) {
      SoundSystem.GetInstance.Play(SwitchOnSound);
    }
	}

  void OnTriggerStay(Collider col) {
    if (!SwitchedOn) { return; }
    var rb = col.gameObject.GetComponent<Rigidbody>();
    if (rb != null) {
      rb.AddForce(Vector3.left * Force);
    }
  }
}
