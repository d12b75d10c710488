using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps up to MaxAlive spawns of PrefabToSpawn in the level: the first comes on the first frame,
/// and each one gone is replaced SecondsBetweenSpawns later. Spawns go under the level root. It
/// uses no Start, because HexDoll declares its own (switch-driven spawning is SwitchBasedSpawner).
/// </summary>
public class Spawner : VALVAVELBehaviour
{
	public GameObject PrefabToSpawn;
	public int MaxAlive = 1;
	public float SecondsBetweenSpawns = 5f;

	private readonly List<GameObject> _alive = new List<GameObject>();
	private float _countdown;

	private void Update()
	{
		_alive.RemoveAll(x => x == null);
		if (_alive.Count >= MaxAlive)
			return;

		_countdown -= Time.deltaTime;
		if (_countdown > 0f)
			return;
		_countdown = SecondsBetweenSpawns;
		attemptSpawn();
	}

	protected virtual bool attemptSpawn()
	{
		if (PrefabToSpawn == null)
		{
			Debug.LogWarning("Spawner '" + name + "' has nothing to spawn");
			return false;
		}

		GameObject spawn = UnityTool.InstantiateInLevel(PrefabToSpawn, transform.position, Quaternion.identity);
		_alive.Add(spawn);
		OnSpawn(spawn);
		return true;
	}

	protected virtual void OnSpawn(GameObject spawn) { }
}
