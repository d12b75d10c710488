using UnityEngine;

[RequireComponent(typeof(Attackable))]
/// <summary>
/// Spawns a random item when it is smashed.
/// </summary>
public class RandomSpawningBarrel : VALVAVELBehaviour
{
	public GameObject DestroyFXPrefab;
	public LookupTable ItemLookupTable;

	/// <summary>
	/// Attach to an attack event handler to have the explosion trigger from attacks.
	/// </summary>
	private void Start()
	{
		GetComponent<Attackable>().OnAttack += OnAttack;
	}

	/// <summary>
	/// Instantiate a new object and destroy this one. I hope there are events set up so that we can be destroyed!
	/// (And compadability is a little maintained.)
	/// </summary>
	protected virtual void OnAttack(Attackable.AttackInfo attackInfo)
	{
		// Destroy takes effect at frame end, so the barrel stops listening first: later hits in the
		// same frame do nothing. Progress is counted before spawning, even when no item table is set.
		GetComponent<Attackable>().OnAttack -= OnAttack;
		Singleton<ProgressManager>.GetInstance.AddProgressValue(ProgressCode.SmashedSmashables, 1);

		if (ItemLookupTable != null)
			this.InstantiateUnderComponent<SceneLevelRoot>(
				ItemLookupTable.GetRandomGameObjectByProbability, transform.position, Quaternion.identity);
		if (DestroyFXPrefab != null)
			Instantiate(DestroyFXPrefab, transform.position, Quaternion.identity);
		// Destroyed on the first attack.
		Destroy(this.gameObject);
	}
}
