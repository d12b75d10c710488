/*
 * A droppable key that unlocks the first DoorTarget among its targets that it is allowed to open,
 * then unequips and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyItem : DroppableItem
{
	public DoorTarget[] doors = new DoorTarget[0];

	protected override bool UseDroppableItem (System.Collections.Generic.List<Target> targets)
	{
		foreach (var target in targets)
		{
			var doorT = target.GetComponent<DoorTarget>();

			if (null == doorT)
            { continue; }

			if (HandleDoor(doorT))
			{ return true; }
		}

		return false;
	}

	/// <summary>
	/// Unlocks if the door is in this key's doors list or the key is in the door's keys list;
	/// otherwise only when both lists are empty or hold only nulls. For example, with doors empty
	/// and door.keys holding another key, doorsAllow is true but keysAllow is false, so the door
	/// stays locked.
	/// </summary>
	protected bool HandleDoor(DoorTarget door)
	{
		bool doorsAllow = false;
		bool keysAllow = false;
		bool entriesExist = false;

		if (doors == null || doors.Length == 0)
		{
			doorsAllow = true;
		}
		else
		{
			foreach (DoorTarget d in doors)
			{
				if (null == d)
				{ Debug.LogWarning("Doors list isn't empty, but contains null--keep an eye on it"); continue; }

				entriesExist = true;
				
				if (door == d)
				{
					Unlock(door);
					return true;
				}
			}
		}
		
		if (!entriesExist)
		{ 
			doorsAllow = true;
		} else
		{ entriesExist = false; }

		if (door.keys == null || door.keys.Length == 0)
		{
			keysAllow = true;
		}
		else
		{
			foreach (KeyItem k in door.keys)
			{
				if (null == k)
				{ continue; }

				entriesExist = true;

				if (this == k)
				{
					Unlock(door);
					return true;
				}
			}
		}

		if (!entriesExist)
		{
			keysAllow = true;
		}

		if (doorsAllow && keysAllow)
		{
			Unlock(door);
			return true;
		}

		return false;
	}
	
	void Unlock(DoorTarget door)
	{
		door.Unlock();
		actor.SetUnequipped();
		Destroy(this.gameObject);
	}
}
