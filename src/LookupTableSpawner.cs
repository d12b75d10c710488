/*
 * A Spawner that picks its prefab from a weighted LookupTable before each attempt, then hands off
 * to the base spawn logic.
 */
using UnityEngine;

public class LookupTableSpawner : Spawner {
	public LookupTable SpawnChanceTable;

    protected override bool attemptSpawn() {
    	if(SpawnChanceTable != null) {
    		PrefabToSpawn = SpawnChanceTable.GetRandomGameObjectByProbability;
    	} else {
    		UnityTool.Fail("If you're using a LookupTableSpawner, give the spawner a LookupTable reference.", null);
    	}
        return base.attemptSpawn();
    }
}
