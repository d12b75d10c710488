using UnityEngine;

/// <summary>
/// Switching on plays OnClip (the Animation's own clip when empty); switching off plays OffClip,
/// or when that is empty stops and rewinds, back to the first frame.
/// </summary>
[RequireComponent(typeof(Animation))]
public class SwitchableAnimation : Switchable {
	public string OnClip;
	public string OffClip;

	protected override void onSwitchedStateChange() {
		if (SwitchedOn) {
			if (string.IsNullOrEmpty(OnClip)) {
				animation.Play();
			} else {
				animation.Play(OnClip);
			}
		} else if (!string.IsNullOrEmpty(OffClip)) {
			animation.Play(OffClip);
		} else {
			animation.Stop();
		}
	}
}
