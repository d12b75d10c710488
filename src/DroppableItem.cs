/*
 * A world pickup that spins until it is equipped, then is parented to the actor's item mount with
 * gravity off and its collider turned into a trigger. Sheathing re-parents it to the room
 * containing it, or to the level root, and drops it just above the actor with its layer, scale and
 * physics restored. Using it with no targets sheathes it; otherwise subclasses act through
 * UseDroppableItem. The OnFirstPickupSwitch switchables fire only on the first equip.
 */
using System.Collections.Generic;
using UnityEngine;

public class DroppableItem : UsableItem
{
	public bool rotating = true;
	
	private int originalLayer;
	
	private RoomChild roomChild;
	
	private bool _pickedUpOnce;
	public Switchable[] OnFirstPickupSwitch;
	
	/// <summary>
	/// Saved at equip and restored after sheathing, so re-parenting doesn't leave the item at a
	/// changed scale.
	/// </summary>
	private Vector3 _scaleCache;

	protected void Start ()
	{
		originalLayer = gameObject.layer;
		_scaleCache = transform.localScale;
		roomChild = GetComponent<RoomChild>();
		
		if (roomChild == null)
		{
			Debug.LogWarning("DroppableItem '" + this.name + "' has no RoomChild component and may fall through the world at room boundaries.");
		}
	}

	protected virtual bool MayAnimate ()
	{
		return true;
	}

	protected virtual void Update ()
	{
		if (rotating && MayAnimate())
		{ transform.Rotate(0, -1f, 0);	}
	}

	protected override bool UseItem (List<Target> targets)
	{
		if (targets.Count == 0)
		{ Sheath(); return true; }

		return UseDroppableItem(targets);
	}

	protected virtual bool UseDroppableItem(List<Target> targets)
	{ 
		return false;
	}

	protected override void EquipItem ()
	{
		if (roomChild != null)
		{ roomChild.enabled = false; }
		
		_scaleCache = transform.localScale;
		transform.parent = actor.itemMount;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		// Held items sit on the target detector layer; originalLayer restores the layer on sheath.
		gameObject.layer = LayerMask.NameToLayer(TARGET_DETECTOR_LAYER);
		rigidbody.useGravity = false;
		rigidbody.isKinematic = true;
		collider.isTrigger = true;

		rotating = false;
		
		if (!_pickedUpOnce)
		{
			_pickedUpOnce = true;
			if (OnFirstPickupSwitch != null && OnFirstPickupSwitch.Length > 0)
			{
				foreach (var s in OnFirstPickupSwitch)
				{
					s.Switch(gameObject, true);
				}
			}
		}
	}

	public override void SheathItem ()
	{
		collider.isTrigger = false;
		
		Room currRoom = SceneLevelRoot.Instance.GetRoomAtPoint(transform.position);
		// Falls back to the level root when no room contains the item's position.
		transform.parent = (currRoom != null) ? currRoom.transform : SceneLevelRoot.Instance.transform;

		transform.localRotation = Quaternion.identity;
		transform.localScale = _scaleCache;
		transform.position = actor.transform.position + Vector3.up;

		if (roomChild != null)
		{ roomChild.enabled = true; }
		
		gameObject.layer = originalLayer;
		rigidbody.useGravity = true;
		rigidbody.isKinematic = false;
		
		rotating = true;

		// Clears the actor's equipped state only if this item is still the one it holds.
		if (actor != null && this == actor.currentlyUsing)
		{
			actor.SetUnequipped();
		}
	}
}
