/*
 * Interacting either presses the elevator's main button or calls it to TargetPoint. Each frame,
 * UpLight and DownLight follow the sign of the elevator's vertical movement. Both are off when
 * there is no direction.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class NewElevatorButton : UseButtonTarget {
	public NewElevator ElevatorToCall;
	public bool IsMainButton;
	public Transform TargetPoint;
	public GameObject UpLight, DownLight;
	
	public override void NotifyInteract(Actor sourceActor) {
		if (IsMainButton) {
			ElevatorToCall.MainButtonPress();
		} else {
			ElevatorToCall.CallToPoint(TargetPoint);
		}
	}

	void Update() {
		// With neither light assigned, the elevator is never queried.
		if (UpLight == null && DownLight == null)
		return;
		
		var dir = ElevatorToCall.MovementDirection;
		
		if (UpLight != null)
		UpLight.SetActive(dir.HasValue && dir.Value.y > 0);
		if (DownLight != null)
		DownLight.SetActive(dir.HasValue && dir.Value.y < 0);
	}
}
