/*
 * Shows a word bubble with TalkLine over whatever entered the trigger, if it fits TriggeredBy.
 * With TriggerOnce set, only the first matching entry does this.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TriggerTalk : MonoBehaviour
{
	/// <summary>
	/// Who may fire the line: Any_Creature accepts any Actor, and Anything accepts every collider,
	/// even one with no actor.
	/// </summary>
	public enum cr
	{
		Sphynx,
		Casey,
		Monster,
		Any_Creature,
		Anything
	};
	
	public string TalkLine;
	
	bool bTriggered = false;
	
	public cr TriggeredBy = cr.Sphynx;
	
	/// <summary>
	/// Display-time bounds handed to WordBubble.Create along with the line.
	/// </summary>
	public float minSeconds = 2.75f;
	public float maxSeconds = 5.0f;

	public bool TriggerOnce = true;
	
    public void OnTriggerEnter(Collider col)
	{
		if (bTriggered && TriggerOnce)
			return;
		
		bool bSatisfiedCondition = false;
		
		if (col.GetComponent<ActorSphynx>() != null && TriggeredBy == cr.Sphynx)
		{
			bSatisfiedCondition = true;
		}
		
		if (col.GetComponent<ActorCasey>() != null && TriggeredBy == cr.Casey)
		{
			bSatisfiedCondition = true;
		}
		
		if (col.GetComponent<ActorMummy>() != null && TriggeredBy == cr.Monster)
		{
			bSatisfiedCondition = true;
		}
		
		if (col.GetComponent<Actor>() != null && TriggeredBy == cr.Any_Creature)
		{
			bSatisfiedCondition = true;
		}
		
		if (TriggeredBy == cr.Anything)
		{
			bSatisfiedCondition = true;
		}
		
		if (bSatisfiedCondition)
		{
			WordBubble.Create(TalkLine, col.gameObject, minSeconds, maxSeconds);
			bTriggered = true;
		}
	}
}
