using UnityEngine;

/// <summary>
/// Ragdoll specific bone will also move this platform.
/// </summary>
public class RagdollPlatform : VALVAVELBehaviour
{
	public GameObject TargetBone;

	public Vector3 velocity { get; private set; }

	private void FixedUpdate()
	{
		// Follows the bone's position each physics step, at the velocity of that move, but keeps a
		// fixed upright rotation.
		velocity = (TargetBone.transform.position - transform.position)/Time.fixedDeltaTime;
		transform.position = TargetBone.transform.position;
		transform.rotation = Quaternion.identity;
	}
}
