/*
 * Raises the static onElectricDoorOpen event with true the first time an object named exactly
 * Casey or Sphynx enters this trigger. bDone then blocks any later entries.
 */
using UnityEngine;

public class LvlTwoElecDoorTrig : MonoBehaviour
{
		public delegate void OpenElectricDoorHandler (bool bTriggered);
		public static event OpenElectricDoorHandler onElectricDoorOpen; 
		
		bool bDone =  false;
	
	void OnTriggerEnter(Collider col)
	{
		print ("OnCollisionEnter");
		
		if(col.gameObject.name.Equals("Casey") || col.gameObject.name.Equals("Sphynx"))
		{
		if(!bDone){
		print ("Triggering Doors");
		if (onElectricDoorOpen != null)
		onElectricDoorOpen(true);
		
		bDone = true;
		}
		
		}
		
		
	}
	
}
