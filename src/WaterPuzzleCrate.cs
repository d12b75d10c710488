/*
 * Marks a crate and holds an optional prefab spawned when it breaks.
 */
using UnityEngine;

public class WaterPuzzleCrate : VALVAVELBehaviour
{
	public GameObject DestructionPrefab;
}
