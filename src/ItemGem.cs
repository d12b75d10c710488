using UnityEngine;

/// <summary>
/// A gem lying in the level. A hero touching it adds it to the level's gem count (the HUD's level
/// label) and to the gem bank that the shop spends, then it disappears.
/// </summary>
public class ItemGem : VALVAVELBehaviour
{
	public int Value = 1;

	private bool _collected;

	public static ItemGem SpawnGem(GameObject prefab, Vector3 pos)
	{
		GameObject go = UnityTool.InstantiateInLevel(prefab, pos, Quaternion.identity);
		ItemGem gem = go.GetComponent<ItemGem>();
		return gem != null ? gem : go.AddComponent<ItemGem>();
	}

	void OnTriggerEnter(Collider col)
	{
		// Both heroes' colliders may touch it in one step; it counts once.
		if (_collected || col.GetComponent<ActorPlayerChar>() == null)
			return;
		_collected = true;

		if (null != Singleton<ProgressManager>.GetInstance)
			Singleton<ProgressManager>.GetInstance.AddProgressValue(ProgressCode.Gems, Value);
		if (null != Singleton<InventoryManager>.GetInstance)
			Singleton<InventoryManager>.GetInstance.AddCount(InventoryCode.Gems, Value);
		Destroy(gameObject);
	}
}
