using System.Collections;
using UnityEngine;

/// <summary>
/// Represents the shaky platform structures found in Tuthmose's tomb and the pyramid.
/// </summary>
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(SwitchableAnimation))]
public class ShakyPlatform : VALVAVELBehaviour
{
	public float StableForXSeconds;
	public float RespawnAfterXSeconds;

	private bool _destabilizing;

	private void OnCollisionEnter(Collision col)
	{
		if (col.gameObject.GetComponent<ActorPlayerChar>() != null && !_destabilizing)
		{
			// Contacts while a collapse and respawn run are ignored, so their timers never overlap.
			StartCoroutine("Destabilize");
		}
	}

	private IEnumerator Destabilize()
	{
		_destabilizing = true;
		yield return new WaitForSeconds(StableForXSeconds);

		// Switched on after the stable delay and back off RespawnAfterXSeconds later.
		gameObject.IfComponent<SwitchableAnimation>(sa => sa.Switch(gameObject, true));

		yield return new WaitForSeconds(RespawnAfterXSeconds);

		gameObject.IfComponent<SwitchableAnimation>(sa => sa.Switch(gameObject, false));
		_destabilizing = false;
	}

	// Disabling stops the coroutine, so a later landing may start it again.
	private void OnDisable()
	{
		_destabilizing = false;
	}
}
