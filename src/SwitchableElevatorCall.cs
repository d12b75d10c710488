using UnityEngine;

/// <summary>
/// On switching on, sends ElevatorToCall to TargetPoint through CallToDisabledPointAndEnable;
/// switching off does nothing.
/// </summary>
public class SwitchableElevatorCall : Switchable {
	public NewElevator ElevatorToCall;
	public Transform TargetPoint;
	
	protected override void onSwitchedStateChange ()
	{
		if (SwitchedOn) {
			ElevatorToCall.CallToDisabledPointAndEnable(TargetPoint);
		}
	}
}
