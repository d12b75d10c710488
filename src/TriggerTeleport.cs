using UnityEngine;

public class TriggerTeleport : VALVAVELBehaviour
{
	// We want to ensure that we keep track of triggered so that we
	// don't accidentally reset back to the beginning of the room
	// if the other player dies.  I don't want to rely on talkAfterMe
	// being true to prevent resets.
	bool triggerFired = false;
	
	// Point to tp to
	public Transform externalRespawnPoint = null;
	public bool FireOnlyOnce = true;

	void Awake()
	{
		// Make sure that we have defaults
		if (null == externalRespawnPoint)
		{
			externalRespawnPoint = transform;
		}
	}
	
	void OnTriggerEnter(Collider col)
	{
		TeleportOtherCharacter(col.gameObject);
	}
	
	void OnCollisionEnter(Collision col)
	{
		TeleportOtherCharacter(col.gameObject);
	}
	
	/// <summary>
	/// Moves the player who did not touch this to the respawn point, pulling them to the one who
	/// did.
	/// </summary>
	private void TeleportOtherCharacter(GameObject go)
	{
		// Only actors can fire this event
		if (go.GetComponent<ActorPlayerChar>() == null)
		{
			return;
		}
		
		// We don't want to fire this event twice!
		if (triggerFired)
		{
			return;
		}
		// With FireOnlyOnce off, the flag stays false and the teleport repeats on every contact.
		triggerFired = FireOnlyOnce;
			
		// Move the other player to the TP point
		if (go.gameObject.Equals(ActorSphynx.currInstance.gameObject))
		{
			ActorCasey.currInstance.transform.position = this.externalRespawnPoint.position;
		}
		else if (go.gameObject.Equals(ActorCasey.currInstance.gameObject))
		{
			ActorSphynx.currInstance.transform.position = this.externalRespawnPoint.position;
		}
	}
}
