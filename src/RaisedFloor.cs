/*
 * Raises the drawn position of a player character in the trigger to the collider's top, so a top
 * of 2 and feet at 0.5 give an offset of 1.5, and clears it on exit.
 */
using UnityEngine;


[RequireComponent(typeof(BoxCollider))]
public class RaisedFloor : VALVAVELBehaviour
{
	void OnTriggerStay(Collider c) {
    c.gameObject.IfComponent<ActorPlayerChar>(pc => {
    float height = (this.collider as BoxCollider).bounds.max.y;
    pc.RenderOffset = new Vector3(0, height - c.gameObject.transform.position.y, 0);
    });
  }

  private void OnTriggerExit(Collider c) {
    c.gameObject.IfComponent<ActorPlayerChar>(pc => {
      pc.RenderOffset = Vector3.zero;
    });
  }
}
