/*
 * Floats every rigidbody in the trigger that has no WaterSinker, using a spring force on its depth
 * with upward-only damping, and pulls each one toward RightwardsCurrentSpeed. Entering also marks
 * walking colliders as underwater, cushions Casey's fall and puts out fires. While switched on, it
 * is hidden and applies no forces.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Water : Switchable
{
	private const float FLOAT_SURFACE_OFFSET = .3f;
	private const float FLOAT_DAMPING_COEFF = 1.8f;
	private const float FLOAT_BUOYANCY_COEFF = 8f;
	private const float FLOAT_MULTIPLIER = 10f;
	private const float DEATH_DEPTH = .3f;
	private const float SPHYNX_DEATH_DEPTH = .5f;
	private const float VISCOSITY = 1;

	private const float CURRENT_PUSH_FORCE_SCALAR = .5f;

	public bool DeadlyDeadlyPoisonWater;
	public float RightwardsCurrentSpeed;

	private HashSet<Rigidbody> _targets;
	private float _surfacePosition;

	protected float p_surfaceOffsetHack;

	void Awake ()
	{
		_targets = new HashSet<Rigidbody>();
		
		collider.isTrigger = true;
	}
	
	protected virtual void OnTriggerEnter (Collider col)
	{
		if (col.rigidbody != null && col.gameObject.GetComponent<WaterSinker>() == null)
		{
			_targets.Add(col.rigidbody);
			
			col.gameObject.IfComponent<WalkingCollider>(wc => { wc.Underwater = true; });
			
			col.gameObject.IfComponent<ActorCasey>(casey => { casey.CushionFall(); });
			
			col.gameObject.IfComponent<CaseyCorpse>(x => { x.transform.parent.GetComponentInChildren<Combustable>().Extinguish(); });
		}
		
		col.gameObject.IfComponent<Combustable>(x => { x.Extinguish(); });
	}
	
	protected virtual void OnTriggerExit (Collider col)
	{
		_targets.RemoveWhere(x => x == col.rigidbody);
		
		col.gameObject.IfComponent<WalkingCollider>(wc => { wc.Underwater = false; });
	}
	
	protected virtual void FixedUpdate ()
	{
		if (this.SwitchedOn)
		{ return; }

		// Use collider as position reference
		_surfacePosition = (collider as BoxCollider).bounds.max.y + p_surfaceOffsetHack;
		
		foreach (var target in _targets)
		{
			if (target == null)
			{ continue; }

			updateFloatingBody(target);
		}
	}
	
	private void updateFloatingBody (Rigidbody rb)
	{
		// buoyancy is always in terms of COM physics
		float centerOfMass = rb.collider.bounds.center.y;
		
		// F = -kx (spring compression)
		float depth = _surfacePosition + FLOAT_SURFACE_OFFSET - centerOfMass;
		
		// F = -dV (damped velocity)
		float dampingComponent = FLOAT_DAMPING_COEFF * rb.velocity.y;
		
		// Example: collider top at 2, body center at 1.9 and mass 1 give a depth of 0.4 and a
		// buoyancy of 3.2. Rising at 0.5 gives a damping of 0.9, so the applied up force is 10 ×
		// 2.3 = 23.
		float buoyancyForce = FLOAT_BUOYANCY_COEFF * rb.mass * depth;
		
		float resultantForce = (buoyancyForce > 0 ? buoyancyForce : 0) - (dampingComponent > 0 ? dampingComponent : 0);
		
		// Because DEATH_DEPTH equals the surface offset, Casey dies once the body center sinks
		// below the collider top. Sphynx is injured 0.2 below it, in any water.
		if (DeadlyDeadlyPoisonWater && depth > DEATH_DEPTH)
		{
			rb.gameObject.IfComponent<ActorCasey>(a => { a.DieAndGetCorpse(DeathType.ToxicPool); });
		}
		
		rb.gameObject.IfComponent<ActorSphynx>(a => { if (depth > SPHYNX_DEATH_DEPTH) { a.Injure(); } });

		rb.AddForce(FLOAT_MULTIPLIER * resultantForce * Vector3.up);

		// The push is full strength when the body moves sideways faster than the current and half
		// strength otherwise. For example, a current of 2 and a sideways velocity of 0 give an
		// acceleration of 2 × 0.5 = 1.
		float rightwardsForceScalar = Mathf.Abs(rb.velocity.x) > Mathf.Abs(RightwardsCurrentSpeed) ? 1 : CURRENT_PUSH_FORCE_SCALAR;

		rb.AddForce((RightwardsCurrentSpeed - rb.velocity.x) * rightwardsForceScalar * Vector3.right, ForceMode.Acceleration);
	}

	protected override void onSwitchedStateChange()
	{
		if (this.renderer != null)
		{
			this.renderer.enabled = !this.SwitchedOn;
		}
	}
}
