using System.Collections.Generic;
using UnityEngine;
using OpenObjectModel;
using OpenObjectModel.TypeCoercion;

public class UsableItem : TargetDetector
{

    [SoundName]
    public string OnEquipSound;
    public string spriteName; //  the name of the sprite to use for this item in the HUD.
    public string textKey; //  the key identifier for local message to display for this item.
    public Transform useCenter; //  if not set, the object transform will be used to detect targets.


    protected ActorPlayerChar actor;


    /// <summary>
    /// Stores the actor before EquipItem runs so subclasses can use it. The sound plays and
    /// EquipItem runs even when no HUD panel exists.
    /// </summary>
    public void Equip(ActorPlayerChar equippedActor)
    {
        actor = equippedActor;

        //  set the icon to display for this object.
        if (null != HUDPanel.GetInstance)
        {
            HUDPanel.GetInstance.SetPlayerUsing(this, equippedActor.quipActor);
        }


        SoundSystem.GetInstance.Play(OnEquipSound);

        EquipItem();
    }


    //  all subclasses must override this function instead of Equip to do custom logic for this item's equip.
    protected virtual void EquipItem()
    {
    }


    //  call to process interact for un-equipped item, like a lever.
    public bool TryInteractUseButtonTarget()
    {
        bool interactTarget = false;

        // Without a useCenter the object's transform is used, as in Use.
        List<Target> targets = DetectTargets(null == useCenter ? transform : useCenter);
        // Every target with a UseButtonTarget is notified, not just the first. The result is true
        // if any was.
        foreach (Target target in targets)
        {
            target.gameObject.IfComponent<UseButtonTarget>(ubt =>
            {
                ubt.NotifyInteract(actor);
                interactTarget = true;
            });
        }

        return interactTarget;
    }


    //  call to process use for this item based on its place in the world.
    public bool Use()
    {
        // The fallback is written back to useCenter.
        if (null == useCenter)
        {
            useCenter = transform;
        }

        // The base UseItem returns false, so a plain UsableItem never reports a use.
        return UseItem(DetectTargets(useCenter));
    }


    //  all subclasses must override this function instead of Use to do custom logic for targets detected while using this item.
    protected virtual bool UseItem(List<Target> targets)
    {
        return false;
    }


    //  put away the item when done in the world, for example when actor goes from "ready to climb" to walking around, the fishing pole is sheathed.
    public virtual void Sheath()
    {
        SheathItem();
    }


    public virtual void SheathItem()
    {
    }

} //  end UsableItem
