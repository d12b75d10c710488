/*
 * Does nothing except log an error at Start naming itself whenever it is present in a level.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TriggerPuzzleSummary : VALVAVELBehaviour
{
	void Start()
	{
		Debug.LogError("DEPRECATED OBJECT " + typeof(TriggerPuzzleSummary).Name + " PRESENT IN LEVEL");
	}
}
