using UnityEngine;

[RequireComponent(typeof(Attackable))]
public class Barrel : VALVAVELBehaviour
{
	public GameObject PrefabToSpawn;
	
	void Start()
	{
		// The barrel reacts to the first attack only, since it is destroyed during the handler.
		GetComponent<Attackable>().OnAttack += OnAttack;
	}
	
	protected virtual void OnAttack(Attackable.AttackInfo attackInfo)
	{
		// Destroy takes effect at frame end, so the barrel stops listening first.
		GetComponent<Attackable>().OnAttack -= OnAttack;
		Singleton<ProgressManager>.GetInstance.AddProgressValue(ProgressCode.SmashedSmashables, 1);
		if(PrefabToSpawn != null)
		{
			// The drop is parented under the level root rather than the barrel, so it outlives the
			// barrel's destruction.
			UnityTool.InstantiateUnderComponent<SceneLevelRoot>(PrefabToSpawn, transform.position, Quaternion.identity);
		}
		// this should be the last statement in this function because it destroys the script
		Destroy(gameObject);
	}
}
