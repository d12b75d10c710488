using UnityEngine;

/// <summary>
/// An elevator car that travels between Stops, called by NewElevatorButtons. A Disabled car
/// ignores its buttons until a switch calls it with CallToDisabledPointAndEnable.
/// </summary>
public class NewElevator : VALVAVELBehaviour {
	public Transform[] Stops;
	public float Speed = 3f;
	public bool Disabled;

	private Transform _target;

	/// <summary>
	/// Null while the car stands still.
	/// </summary>
	public Vector3? MovementDirection {
		get {
			if (_target == null) {
				return null;
			}
			return (_target.position - transform.position).normalized;
		}
	}

	/// <summary>
	/// The button in the car sends it from the stop it stands at to the next one in Stops. It does
	/// nothing while the car moves.
	/// </summary>
	public void MainButtonPress() {
		if (Disabled || _target != null || Stops == null || Stops.Length == 0) {
			return;
		}
		_target = Stops[(UnityTool.NearestIndex(Stops, transform.position) + 1) % Stops.Length];
	}

	public void CallToPoint(Transform point) {
		if (!Disabled) {
			_target = point;
		}
	}

	public void CallToDisabledPointAndEnable(Transform point) {
		Disabled = false;
		_target = point;
	}

	private void FixedUpdate() {
		if (_target == null) {
			return;
		}
		if (this.StepTowards(_target.position, Speed)) {
			_target = null;
		}
	}
}
