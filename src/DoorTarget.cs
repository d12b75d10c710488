/*
 * Doors unlock by calling Switch on each linked Switchable and playing a sound, optionally
 * switching themselves off after the first unlock. The sphinx's empty-handed use tries the base
 * action first, then opens the shop tutorial when no digging item is owned, and otherwise uses a
 * Digging component, marking the actor as digging when that succeeds. A trigger detector keeps the
 * Targets that share a type with it and returns them sorted nearest-first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class DoorTarget : Target
{
	public Switchable[] switchable;
	[SoundName]
	public string UnlockSound;
	public KeyItem[] keys = new KeyItem[0];
	public bool UnlockOnce = true;

	public virtual void Unlock()
	{
		// Each Switchable gets this door's GameObject as the source, with true as the switch
		// value.
		Array.ForEach(switchable, (x) => x.Switch(gameObject, true));
		Singleton<SoundSystem>.GetInstance.Play(UnlockSound);
		if (UnlockOnce)
		{
			// With UnlockOnce false, the component stays enabled and keeps its tooltip.
			this.enabled = false;
			gameObject.IfComponent<ToolTipMount>(x => Destroy(x));
		}
	}
}

/*-------------------End of DoorTarget.cs------------------------*/

/*-------------------Beginning of SphynxUnequipped.cs------------------------*/

public class SphynxUnequipped : Unequipped
{

	protected override bool UseItem(List<Target> targets)
	{
		// 准备使用Unequipped物品
		bool b = base.UseItem(targets);
		if (b) { return true; }

		// 没有挖掘物品，显示教程框
		if (!Singleton<InventoryManager>.GetInstance.HaveInventory(InventoryCode.Digging))
		{
			gameObject.IfComponent<TriggerShopTutorial>(x => x.TriggerShop());
			return false;
		}

		// 使用挖掘物品
		Digging d = GetComponent<Digging>();
		if (null != d)
		{
			b = d.Use();
			if (b)
			{
				// ActorSphynx is looked up on the grandparent, so this object must sit two levels
				// below it.
				transform.parent.parent.gameObject.IfComponent<ActorSphynx>(x => x.IsDigging = true);
			}
			return b;
		}
		return false;
	}
}

/*-------------------End of SphynxUnequipped.cs------------------------*/

/*-------------------Beginning of TargetDetector.cs------------------------*/

public class TargetDetector : VALVAVELBehaviour
{
    public const string TARGET_DETECTOR_LAYER = "TargetDetector";
    public TargetType[] targetTypes = new TargetType[1];
    List<Target> targets = new List<Target>();

    void Awake()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        Target t = other.GetComponent<Target>();
        if (null == t) { return; }
        bool flag = false;
        // The flag stops once one type pair matches, so a Target is added at most once per enter,
        // even if several of its types match.
        foreach (var i in t.targetTypes)
        {
            foreach (var j in targetTypes)
            {
                if (flag) { break; }
                if (i == j)
                {
                    targets.Add(t);
                    flag = true;
                    break;
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        Target[] ts = other.GetComponents<Target>();

        foreach (var i in ts)
        {
            // Only the first of the object's Targets found in the list is removed.
            if (targets.Remove(i)) break;
        }
    }

    public List<Target> DetectTargets(Transform nearTo)
    {
        if (null == nearTo) { return new List<Target>(); }

        // Drops entries whose objects were destroyed without an exit event.
        targets = targets.Where(x => null != x && null != x.gameObject).ToList();
        foreach (var t in targets)
        {
            // Squared distance keeps the same order as true distance: 3 and 4 become 9 and 16.
            t.currDistance2 = (nearTo.position - t.transform.position).sqrMagnitude;
        }
        targets.Sort((x, y) => x.currDistance2.CompareTo(y.currDistance2));
        // The detector's own list is returned, not a copy, so later trigger events change it.
        return targets;
    }
}

/*-------------------End of TargetDetector.cs------------------------*/
