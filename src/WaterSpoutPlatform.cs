/*
 * A switchable water spout. Its height springs up as a damped oscillation timed from the moment it
 * is switched on, and shrinks by a tenth each physics step while off. The TopPlatform rigidbody is
 * moved to the top center of the spout's collider, and particle emission follows the switch state.
 */
using UnityEngine;

public class WaterSpoutPlatform : Switchable
{
	private const float OSC_FREQUENCY = 4f;
	private const float OSC_DAMPING = 1.5f;
	private const float OFF_DECAY = 10f;

	private float _switchOnTime;

	public Rigidbody TopPlatform;
	public GameObject ParticleEffectParent;
	private ParticleSystem[] particleSystems;
	
	protected override void Start()
	{
		particleSystems = (ParticleEffectParent != null) ? ParticleEffectParent.GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[0];
		base.Start();
		foreach (var mr in this.GetComponentsInChildren<MeshRenderer>()) {
			// Removes every child mesh renderer once, after the base setup.
			Destroy(mr);
		}
	}

	protected override void onSwitchedStateChange ()
	{
		if (SwitchedOn)
		{ _switchOnTime = Time.realtimeSinceStartup; }

		foreach (var psc in particleSystems)
		{
			psc.enableEmission = SwitchedOn;
		}
	}

	private void FixedUpdate ()
	{
		float currY;

		if (SwitchedOn)
		{
			// Uses real time since startup, so time scaling does not affect the oscillation.
			currY = VALVAVELMath.DampedHarmonicOscillator(OSC_FREQUENCY, OSC_DAMPING, Time.realtimeSinceStartup - _switchOnTime);
		}
		else
		{
			// Example: a height of 2 becomes 1.8, then 1.62, shrinking toward 0 without reaching
			// it.
			currY = transform.localScale.y - transform.localScale.y / OFF_DECAY;
		}

		transform.localScale = new Vector3(1, currY, 1);

		var box = GetComponentInChildren<BoxCollider>();

		var centerX = (box.bounds.min.x + box.bounds.max.x) / 2;
		var maxY = box.bounds.max.y;

		if (TopPlatform != null)
		{ TopPlatform.MovePosition(new Vector3(centerX, maxY, TopPlatform.position.z)); }
	}
}
