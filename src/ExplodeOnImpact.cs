using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
/// <summary>
/// Explodes only when the rigidbody hits something above a certain velocity
/// </summary>
public class ExplodeOnImpact : Explodes
{
    /// <summary>
    /// Compared against the rigidbody speed at the moment of contact, in units per second.
    /// </summary>
    public float minExplodeVelocity;

    void OnCollisionEnter(Collision col)
    {
        if (GetComponent<Rigidbody>().velocity.magnitude >= minExplodeVelocity) Explode();
    }
}
