/*
 * When DigThis is called, plays the dig sound and starts a coroutine that removes objectToDig one
 * second later if it is still assigned.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Collider))]
public class SphynxDigRegion : Target
{
	public GameObject objectToDig;

	public void DigThis()
	{
		Singleton<SoundSystem>.GetInstance.Play("CatDig");
		StartCoroutine(destroySand());
	}
	
	IEnumerator destroySand()
	{
		yield return new WaitForSeconds(1.0f);
		
		if (objectToDig != null)
			Destroy(objectToDig);
	}
}
