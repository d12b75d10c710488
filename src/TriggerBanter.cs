/*
 * Starts a scripted banter when a listed player character enters the trigger. The match only sets
 * a flag; the next Update starts the banter, switches to the quip panel and destroys this object,
 * so the banter plays once.
 */
using UnityEngine;

using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class TriggerBanter : VALVAVELBehaviour
{
	public QuipActor[] triggeredBy;
	public System.Collections.Generic.List<Quip> banter;
	bool triggered = false;

	void OnTriggerEnter(Collider other)
	{
		ActorPlayerChar player = other.GetComponent<ActorPlayerChar>();
		if (null == player)
		{
			return;
		}
		
		BeginTalk(player);
	}
	
	public void BeginTalk(ActorPlayerChar player = null)
	{
		if (player == null)
		{
			// When called with no player, the character on the scene object named Casey is
			// checked.
			player = GameObject.Find("Casey").GetComponent<ActorPlayerChar>();
		}
		foreach (QuipActor triggerer in triggeredBy)
		{
			if (triggerer == player.quipActor)
			{
				triggered = true;
				return;
			}
		}
	}
	
	void Update()
	{
		if (triggered)
		{
			// The banter marks the quip panel as pausing before it opens, so opening it pauses.
			Singleton<DeathQuipPanel>.GetInstance.StartBanter(banter);
			Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.quipPanelController;
			
			Destroy(this.gameObject);
		}
	}
}
