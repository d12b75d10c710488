/*
 * Weapon behaviour for both characters. Equipping chooses the death type from the actor and the
 * inventory. In the special version, using the weapon strikes one attackable target or plays a
 * miss sound; otherwise ProgressItem's own use logic runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponItem : ProgressItem
{
	public int damage = 1;
	/// <summary>
	/// Not saved, and set on each EquipItem call, so an upgrade gained later takes effect at the
	/// next equip.
	/// </summary>
	[System.NonSerialized] public DeathType deathType;

#region "On Set Target (ToolTip) Overrides"
    /// <summary>
    /// Also true whenever UpgradedBaton is held, whatever the base check returns.
    /// </summary>
    public override bool isAvailable
    {
        get
        {
			//go ahead and have the items available for use if it's the old save game
            return base.isAvailable || Singleton<InventoryManager>.GetInstance.HaveInventory(InventoryCode.UpgradedBaton);
        }
    }
#endregion

	protected override void EquipItem()
	{
		base.EquipItem();

		var caseyActor = actor as ActorCasey;
		if (null != caseyActor)
		{
			deathType = 
				Singleton<InventoryManager>.GetInstance.HaveInventory(InventoryCode.UpgradedBaton) 
					? DeathType.CaseyUpgradedBaton : DeathType.CaseyBaton;
			caseyActor.ShowBaton();
		}
		else
		{
			deathType = DeathType.SphynxClaws;			
		}
	}
	
	protected override bool UseItem(List<Target> targets)
	{
        // a "special" weapon for special circumstances.
        if (usableOnlyVersion)
        {
            // Casey cannot swing while the weapon is unavailable; Sphynx skips this check.
            if (actor.quipActor == QuipActor.Casey && !isAvailable)
            {
                return false;
            }

            actor.PlayAttackAnimation();
            // Only the first target with an Attackable on itself or its children is hit, pushed
            // along the direction from this item to that target.
            foreach (Target target in targets)
            {
                if (target == null)
                    continue;

                var attackable = target.GetComponentInChildren<Attackable>();
                if(null == attackable)
                    continue;

                attackable.Attack(new Attackable.AttackInfo
                {
                    Damage = damage,
                    VectorFromEnemy = target.transform.position - this.transform.position,
                    DeathTypeFromAttack = deathType
                });
                return true;
            }

            // The miss sound plays only for Casey, though both characters still get the attack
            // animation.
            if (actor is ActorCasey)
            {
                Singleton<SoundSystem>.GetInstance.Play("BatonMiss");
            }

			return false;
        }

		return base.UseItem(targets);
	}
}
