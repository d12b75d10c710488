/*
 * Moves a platform up from its start position along a cosine curve, either by rigidbody velocity
 * or by direct translation.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
/// <summary>
/// Procedurally animates a platform in a sine curve.
/// </summary>
public class Platform_Sine : MonoBehaviour
{
	public float DeltaHeight = 10f;
	public float PeriodSeconds = 5f;
	public float Offset = 2.5f;

	private Vector3 _origPos;
	private Rigidbody _rb;

	private void Start()
	{
		_origPos = transform.position;
		_rb = GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		// The factor 1 - cos runs from 0 to 2, so with DeltaHeight 10 the platform peaks 20 units
		// up, half a period after the phase Offset.
		Vector3 newPos = _origPos + Vector3.up*DeltaHeight*(1 - Mathf.Cos(Mathf.PI*2*((Time.time + Offset)/PeriodSeconds)));

		// This velocity change reaches newPos in exactly one fixed step.
		if (_rb != null)
			_rb.AddForce((newPos - transform.position)/Time.fixedDeltaTime - _rb.velocity, ForceMode.VelocityChange);
		else
			transform.Translate(newPos - transform.position);
	}
}
