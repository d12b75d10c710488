/*
 * Slides a rigidbody at Speed toward TargetPosition while switched on, and back to its start
 * position while off.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SwitchableSlider : Switchable
{
	public Transform TargetPosition;
	public float Speed = 5;

	private Vector3 _initPosition;
	private Vector3 _curTarget;

	protected override void Start()
	{
		base.Start();

		_initPosition = transform.position;
		_curTarget = _initPosition;
	}

	private void FixedUpdate()
	{
		// This compares squared lengths, so no square root is needed; for example, Speed 5 and a
		// 0.02 step give a threshold of 0.01.
		float dist = Speed * Time.fixedDeltaTime;
		dist *= dist;
		Vector3 diff = _curTarget - transform.position;
		if (diff.sqrMagnitude > dist)
		{
			rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
			rigidbody.velocity = diff.normalized*Speed;
		}
		else
		{
			// Within one step of the target, the body freezes in place rather than snapping onto
			// it.
			rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
			rigidbody.velocity = Vector3.zero;
		}
	}

	protected override void onSwitchedStateChange()
	{
		_curTarget = SwitchedOn ? TargetPosition.position : _initPosition;
	}
}
