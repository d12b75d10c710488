/*
 * A singleton that keeps a count for each InventoryCode, saved in PlayerPrefs, and the item prefab
 * for each code, loaded from the Items resources folder. Every change to a count goes through
 * SetCount, which saves it and notifies the OnInventoryUpdate listeners.
 */
using System;
using UnityEngine;

public class InventoryManager : Singleton<InventoryManager>
{
	public delegate void InventoryUpdate (InventoryCode inventoryCode, int currNumber);
	public InventoryUpdate OnInventoryUpdate;

	/// <summary>
	/// Both arrays are indexed by the enum's int value, so every code must fall between 0 and the
	/// number of codes minus one.
	/// </summary>
	private int[] inventoryCounts = new int[Enum.GetValues(typeof(InventoryCode)).Length];
	private InventoryItem[] items = new InventoryItem[Enum.GetValues(typeof(InventoryCode)).Length];

	void Awake ()
	{
		if (SingletonFailure())
		{ return; }
		
		foreach (InventoryCode code in Enum.GetValues(typeof(InventoryCode)))
		{
			// A missing key reads as 0, so a code never saved starts with no items.
			inventoryCounts[(int)code] = PlayerPrefs.GetInt(PrefKey(code));
		}

		UnityEngine.Object[] invs = Resources.LoadAll("Items", typeof(InventoryItem));

		if (invs == null)
		{ Debug.LogError("null objects"); }

		foreach (InventoryItem obj in invs)
		{
			// If two prefabs share a code, the one loaded later replaces the earlier one.
			items[(int)obj.code] = obj;
		}
	}
	
	public InventoryItem GetInventoryItem (InventoryCode invCode)
	{
		return items[(int)invCode];
	}

	public InventoryItem InstantiateInventoryItem (InventoryCode code)
	{
		if (null == items[(int)code])
		{
			Debug.LogError("Requested instantiation of " + code + " with no matching prefab");
			return null;
		}

		return GameObject.Instantiate(items[(int)code]) as InventoryItem;
	}

	public bool HaveInventory (InventoryCode code)
	{
		return inventoryCounts[(int)code] > 0;
	}

	public void SetCount (InventoryCode code, int count)
	{
		inventoryCounts[(int)code] = count;
		PlayerPrefs.SetInt(PrefKey(code), inventoryCounts[(int)code]);

		if (OnInventoryUpdate != null)
		{ OnInventoryUpdate(code, count); }
	}

	public void AddCount (InventoryCode code, int toAdd)
	{
		// No clamping: adding -1 to 0 stores -1, which HaveInventory treats as having none.
		SetCount(code, inventoryCounts[(int)code] + toAdd);
	}

	public int GetCount (InventoryCode code)
	{
		return inventoryCounts[(int)code];
	}
	
	private string PrefKey (Enum code)
	{
		return "InventoryManager." + code + ".count`";
	}
}
