using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
/// <summary>
/// Explodes only when the rigidbody hits something above a certain velocity
/// </summary>
public class ExplodeOnImpact : Explodes
{
    /// <summary>
    /// Compared against the impact speed (the two bodies' relative speed), in units per second.
    /// </summary>
    public float minExplodeVelocity;

    void OnCollisionEnter(Collision col)
    {
        if (col.relativeVelocity.magnitude >= minExplodeVelocity) Explode();
    }
}
