/*
 * Makes any ActorSphynx that enters this trigger cling to this transform.
 */
using UnityEngine;

public class TriggerSphynxHeadGrab : MonoBehaviour
{
	void OnTriggerEnter(Collider col)
	{
		var sphynx = col.gameObject.GetComponent<ActorSphynx>();
		if (sphynx != null)
			sphynx.ClingToTransform(transform);
	}
}
