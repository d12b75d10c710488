/*
 * Pushes each rigidbody inside the trigger upward by an amount that grows with its depth below the
 * region's top, and kills or injures actors that sink more than 2.5 units. Gravity is turned off
 * on entry and back on at exit, so this force alone sets the vertical motion.
 */
using UnityEngine;

public class BouncyDeadlyRegion : VALVAVELBehaviour
{
  public float Bounciness = 10f;
  public float Damping = .7f;
  public float SidewaysDrag = 10f;

  void OnTriggerEnter(Collider col) {
    col.gameObject.IfComponent<Rigidbody>(rb => { rb.useGravity = false; });
  }

  void OnTriggerExit(Collider col) {
    col.gameObject.IfComponent<Rigidbody>(rb => { rb.useGravity = true; });
  }

  void OnTriggerStay(Collider col) {
    if (col.GetComponent<WaterSinker>()) return;
    var rb = col.GetComponent<Rigidbody>();
    if (rb == null) return;
    float height = collider.bounds.max.y - rb.transform.position.y;
    if (height > 2.5f) {
      var a = col.GetComponent<Actor>();
      if (a is ActorSphynx) {
        (a as ActorSphynx).Injure();
      }
      else if (a != null) {
        a.DieAndGetCorpse(DeathType.GasCloud);
        return;
      }
    }
    // The push is a damped spring. With Bounciness 10, depth 1 and vertical velocity -2, the value
    // is 10 + 0.7·2 = 11.4 upward. A negative result applies nothing, and the horizontal velocity
    // is damped toward zero.
    float velocity = Bounciness * height;
    velocity -= Damping * rb.velocity.y;
    if (velocity < 0) return;
    rb.AddForce(velocity * Vector3.up + SidewaysDrag * rb.velocity.x * Vector3.left, ForceMode.Acceleration);
  }
}
