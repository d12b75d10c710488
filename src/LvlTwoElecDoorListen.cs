using UnityEngine;

public class LvlTwoElecDoorListen : MonoBehaviour
{
	
	void OnEnable()
	{
		LvlTwoElecDoorTrig.onElectricDoorOpen += ListenElectricDoorOpen;
	}
	
	void ListenElectricDoorOpen(bool bTriggered)
	{
		if(!bTriggered) return;

		gameObject.SetActive(false);

		// Unsubscribed after the first open, so the static event drops this listener.
		LvlTwoElecDoorTrig.onElectricDoorOpen -= ListenElectricDoorOpen;
	}
	
}
