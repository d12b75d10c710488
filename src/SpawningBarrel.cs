/*
 * Smashes when its Attackable reports an attack. It counts the smash toward progress, spawns the
 * optional prefab under the SceneLevelRoot and then destroys itself or its parent object.
 */
using UnityEngine;


[RequireComponent(typeof(Attackable))]
public class SpawningBarrel : VALVAVELBehaviour
{
  public bool DestroyContainerOnAttack;
  public GameObject PrefabToSpawn;

	void Start () {
    GetComponent<Attackable>().OnAttack += OnAttack;
	}

  public virtual void OnAttack(Attackable.AttackInfo attackInfo) {
    // Destroy takes effect at frame end, so the barrel stops listening first.
    GetComponent<Attackable>().OnAttack -= OnAttack;
    ProgressManager.GetInstance.AddProgressValue(ProgressCode.SmashedSmashables, 1);
    if (PrefabToSpawn != null) {
      var o = UnityTool.InstantiateUnderComponent<SceneLevelRoot>(PrefabToSpawn, transform.position, Quaternion.identity);
      // Only an incinerating attack sets fire to the spawned object's combustables.
      if (attackInfo.DeathTypeFromAttack == DeathType.Incinerated) {
        o.IfComponentInChildren<Combustable>(x => x.Ignite(false, true));
      }
    }
    if (DestroyContainerOnAttack) {
      // With this flag set, the barrel needs a parent, because the whole parent object is
      // destroyed.
      Destroy(transform.parent.gameObject);
    }
    else {
      Destroy(gameObject);
    }
  }
}
