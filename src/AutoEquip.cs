/*
 * Equips the attached UsableItem on a player character that enters this trigger, if that
 * character's flag is set. Start caches the UsableItem that OnTriggerEnter uses.
 */
using UnityEngine;

public class AutoEquip : VALVAVELBehaviour
{
	public bool ForCasey;
	public bool ForSphynx;

	private UsableItem _usableItemComponent;

	void Start ()
	{
		_usableItemComponent = GetComponent<UsableItem>();

		if (_usableItemComponent == null)
		{
			UnityTool.Fail("Item '" + this.name + "' has AutoEquip component but no UsableItem", null);
		}
	}

	void OnTriggerEnter (Collider c)
	{
		// Returns unless both current actors exist, even when only one flag is set.
		if (ActorCasey.currInstance == null || ActorSphynx.currInstance == null)
		{ return; }
		
		if ((c.gameObject == ActorCasey.currInstance.gameObject && ForCasey) ||
		    (c.gameObject == ActorSphynx.currInstance.gameObject && ForSphynx))
		{
			_usableItemComponent.Equip(c.gameObject.GetComponent<ActorPlayerChar>());
		}
	}
}
