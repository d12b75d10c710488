using UnityEngine;

public class LvlTwoElecDoorListen : MonoBehaviour
{
	
	void OnEnable()
	{
		// Removed first, so a door enabled again (its room shown again) is subscribed once.
		LvlTwoElecDoorTrig.onElectricDoorOpen -= ListenElectricDoorOpen;
		LvlTwoElecDoorTrig.onElectricDoorOpen += ListenElectricDoorOpen;
	}
	
	// The event is static: a destroyed door (its level reloaded before the doors open) leaves it.
	void OnDestroy()
	{
		LvlTwoElecDoorTrig.onElectricDoorOpen -= ListenElectricDoorOpen;
	}
	
	void ListenElectricDoorOpen(bool bTriggered)
	{
		if(!bTriggered) return;

		gameObject.SetActive(false);

		// Unsubscribed after the first open, so the static event drops this listener.
		LvlTwoElecDoorTrig.onElectricDoorOpen -= ListenElectricDoorOpen;
	}
	
}
