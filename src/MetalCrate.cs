using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Attackable))]
/// <summary>
/// Represents a greasable metal crate.
/// </summary>
public class MetalCrate : Target
{
	void Start()
	{
		GetComponent<Attackable>().OnAttack += OnAttack;
	}

	/// <summary>
	/// Subscribed but empty: attacks have no effect on a metal crate.
	/// </summary>
	private void OnAttack(Attackable.AttackInfo attackInfo)
	{
	}

	/// <summary>
	/// Call script to "grease" this crate so it loses kinematic constraint.
	/// </summary>
	/// <returns>false if already does not support greasing, true if grease successful</returns>
	public bool Grease()
	{
		Rigidbody rb = GetComponent<Rigidbody>();
		// Null only if the required Rigidbody was removed at runtime.
		if (rb == null)
			return false;
		// Only a kinematic crate counts as greasable; greasing a second time returns false.
		if (!rb.isKinematic)
			return false;
		rb.isKinematic = false;
		return true;
	}
}
