/*
 * When its Combustable incinerates, a coroutine spawns seven copies of ExplosionPrefab around the
 * object, then destroys it. The bursts are spaced 0.5, 0.5, 0.2, 0.2, 0.2 and 0.2 seconds apart,
 * so the finale lasts 1.8 seconds. Without a prefab, the object is destroyed at once and nothing
 * spawns.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays fireworks when destroyed.
/// </summary>
[RequireComponent(typeof(Combustable))]
public class MummyMachine : VALVAVELBehaviour
{
	public GameObject ExplosionPrefab = null;

	private void Start()
	{
		this.gameObject.IfComponent<Combustable>(x => x.onIncinerate += OnIncinerate);
	}

	private void OnIncinerate()
	{
		StartCoroutine(ExplosionFireworksFinale());
	}

	private IEnumerator ExplosionFireworksFinale()
	{
		if (ExplosionPrefab == null)
		{
			Destroy(this.gameObject);
			yield break;
		}

		// insideUnitCircle is a Vector2, so the offset lies in x and y with z zero, up to 3 units
		// from the centre.
		Vector3 randomExplosionPos = Random.insideUnitCircle*3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);
		yield return new WaitForSeconds(0.5f);

		randomExplosionPos = Random.insideUnitCircle * 3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);
		yield return new WaitForSeconds(0.5f);

		randomExplosionPos = Random.insideUnitCircle * 3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);
		yield return new WaitForSeconds(0.2f);

		randomExplosionPos = Random.insideUnitCircle * 3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);
		yield return new WaitForSeconds(0.2f);

		randomExplosionPos = Random.insideUnitCircle * 3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);
		yield return new WaitForSeconds(0.2f);

		randomExplosionPos = Random.insideUnitCircle * 3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);
		yield return new WaitForSeconds(0.2f);

		randomExplosionPos = Random.insideUnitCircle * 3;
		Instantiate(ExplosionPrefab, transform.position + randomExplosionPos, Quaternion.identity);

		// Destruction comes only after the last burst, so the coroutine is not cut short by
		// destroying its own object.
		Destroy(this.gameObject);
	}
}
