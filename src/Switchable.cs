using UnityEngine;

public class Switchable : VALVAVELBehaviour {
	public bool InitiallyOn;

	// Null until the first Switch; until then the state is InitiallyOn.
	private bool? _state;
	private bool _started;

	public bool SwitchedOn {
		get {
			return _state ?? InitiallyOn;
		}
	}

	/// <summary>
	/// Every call runs onSwitchedStateChange, also when the state stays the same (puzzles pulse
	/// on then off, and a mover takes each call as one trip). A switch that arrives before Start,
	/// e.g. while the object sits in a room not yet shown, is kept and applied by Start.
	/// </summary>
	public void Switch(GameObject source, bool on) {
		_state = on;
		if (_started) {
			onSwitchedStateChange();
		}
	}

	/// <summary>
	/// Applies the initial (or an early switched) state through onSwitchedStateChange.
	/// </summary>
	protected virtual void Start() {
		_state = SwitchedOn;
		_started = true;
		onSwitchedStateChange();
	}

	protected virtual void onSwitchedStateChange() {
	}
}
