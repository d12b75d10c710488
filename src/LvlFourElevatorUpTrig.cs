/*
 * Whenever Casey or Sphynx enters this trigger, it hides the trap door, shows the elevator button,
 * aims the platform at TargetNode and switches it on. This repeats on every entry.
 */
using UnityEngine;

public class LvlFourElevatorUpTrig : SwitchToggle 
{
	public GameObject ElevatorButton;
	public GameObject TargetNode;
	public SwitchableMover ElevatorPlatform;
	public GameObject TrapDoor;
	
	public void OnTriggerEnter (Collider col)
	{
		if(col.GetComponent<ActorSphynx>() != null || col.GetComponent<ActorCasey>() != null){
			TrapDoor.SetActive(false);
			ElevatorButton.SetActive(true);
			ElevatorPlatform.NextTarget = TargetNode.transform;
			ElevatorPlatform.Switch(gameObject, true);
		}
	}
}
