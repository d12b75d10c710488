/*
 * A droppable tied to a ProgressCode. The collectible version spins and, when equipped, sets its
 * progress value to 1 and destroys itself. The usable-only version stays still and returns from
 * equip without doing anything.
 */
using UnityEngine;

public class ProgressItem : DroppableItem
{
	public ProgressCode code;
	
	public bool usableOnlyVersion = true;

	public virtual bool isAvailable
	{
		get { return null != ProgressManager.GetInstance && ProgressManager.GetInstance.HasCollected(code); }
	}

	protected override void EquipItem()
	{
		if (usableOnlyVersion)
		{ return; }

		ProgressManager.GetInstance.SetProgressValue(code, 1);
		actor.SetUnequipped();
		GameObject.Destroy(this.gameObject);
	}
	
	protected override bool MayAnimate ()
	{
		return !usableOnlyVersion;
	}
}
