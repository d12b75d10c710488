/*
 * When Sphynx enters, its injury reset position becomes this trigger's position.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TriggerSphynxMiniCheckpt : VALVAVELBehaviour
{
	void OnTriggerEnter(Collider col)
	{
		col.gameObject.IfComponent<ActorSphynx>(s => s.InjuryResetPosition = transform.position);
	}
}
