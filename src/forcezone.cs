/*
 * Drives non-kinematic rigidbodies in the trigger toward DirectionTarget at a fixed speed. It also
 * puts Casey actors into throw mode and, when ExtinguishFire is set, puts out fires as objects
 * enter.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ForceZone : MonoBehaviour {

  private const float SCALE = .1f;
  public float Force;
  public Transform DirectionTarget;
  private Vector3 direction
  {
    get
    {
      // DirectionTarget must be assigned and must sit away from the zone's position for this to
      // give a usable direction.
      return (DirectionTarget.position - transform.position).normalized;   
    }
  }
  public bool ExtinguishFire = true;

  private void OnTriggerEnter(Collider col)
  {
    if (!ExtinguishFire)
    {
      return;
    }
    Combustable combustable = col.GetComponentInChildren<Combustable>();
    if (combustable != null)
    {
      combustable.Extinguish();
    }
  }

	private void OnTriggerStay (Collider col) 
  {
    if (col.rigidbody == null || col.rigidbody.isKinematic)
    {
      return;
    }
    col.gameObject.IfComponent<ActorCasey>(c => c.ThrowMode = true);
    // The velocity is replaced rather than added to, so gravity and earlier motion are discarded
    // each step. Force 50 gives a steady 50 × 0.1 = 5 units per second.
    col.rigidbody.velocity = Force * direction * SCALE;
	}

  private void OnDrawGizmos()
  {
    if (DirectionTarget == null)
    {
      return;
    }
    Vector3 end = 3 * direction + transform.position;
    Gizmos.color = Color.red;
    Gizmos.DrawLine(transform.position, end);
    Gizmos.DrawWireCube(end, .2f * Vector3.one);
  }
}
