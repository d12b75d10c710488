/*
 * Spawns one prefab under the scene's SceneLevelRoot at this position whenever the switch changes
 * to on, up to MaxSpawn times in total.
 */
using UnityEngine;

public class SwitchBasedSpawner : Switchable {
	public GameObject PrefabToSpawn;
	public GameObject[] RandomlyChosen;
	public int MaxSpawn = int.MaxValue;
	
	private int _spawnCount;
	
	protected override void onSwitchedStateChange() {
		GameObject prefab;
		if (RandomlyChosen != null && RandomlyChosen.Length > 0) {
			prefab = RandomlyChosen.SelectRandom();
		} else {
			prefab = PrefabToSpawn;
		}
		
		
		// Turning off spawns nothing and does not count.
		if (SwitchedOn && _spawnCount < MaxSpawn) {
			_spawnCount++;
			UnityTool.InstantiateUnderComponent<SceneLevelRoot>(prefab, transform.position, Quaternion.identity);
		}
	}

	protected override void OnDrawGizmos() {
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.position, 0.25f);
	}
}
