/*
 * Injures a sphynx actor that enters, and puts out any Combustable on the object.
 */
using UnityEngine;


public class Steam : VALVAVELBehaviour
{
	void OnTriggerEnter(Collider other) {
    other.gameObject.IfComponent<ActorSphynx>(x => x.Injure());
    other.gameObject.IfComponent<Combustable>(x => x.Extinguish());
  }
}
