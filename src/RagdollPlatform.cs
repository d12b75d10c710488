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
		// Follows the bone's position each physics step but keeps a fixed upright rotation.
		transform.position = TargetBone.transform.position;
		transform.rotation = Quaternion.identity;
	}
}
