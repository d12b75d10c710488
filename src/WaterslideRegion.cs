/*
 * Turns waterslide mode on for any Actor entering this trigger and off when it leaves.
 */
using UnityEngine;

public class WaterslideRegion : VALVAVELBehaviour
{
	void OnTriggerEnter (Collider col)
	{
		col.gameObject.IfComponent<Actor>(a => { a.WaterslideMode = true; });
	}

	void OnTriggerExit (Collider col)
	{
		col.gameObject.IfComponent<Actor>(a => { a.WaterslideMode = false; });
	}
}
