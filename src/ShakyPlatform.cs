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

	private void OnCollisionEnter(Collision col)
	{
		if (col.gameObject.GetComponent<ActorPlayerChar>() != null)
		{
			// Each new contact starts another coroutine, so repeated landings overlap their
			// timers.
			StartCoroutine("Destabilize");
		}
	}

	private IEnumerator Destabilize()
	{
		yield return new WaitForSeconds(StableForXSeconds);

		// Switched on after the stable delay and back off RespawnAfterXSeconds later.
		gameObject.IfComponent<SwitchableAnimation>(sa => sa.Switch(gameObject, true));

		yield return new WaitForSeconds(RespawnAfterXSeconds);

		gameObject.IfComponent<SwitchableAnimation>(sa => sa.Switch(gameObject, false));

	}
}
