using UnityEngine;

/// <summary>
/// One directional platform to enter from
/// </summary>
[RequireComponent(typeof(Collider))]
public class OneWayPlatform : VALVAVELBehaviour
{
	public bool AffectAllActors;
	public Actor[] AffectedActors;

	private void Start()
	{
		// if affect all, find all actors
		if (AffectAllActors)
			AffectedActors = FindObjectsOfType(typeof(Actor)) as Actor[];

		// now turn off all the collisions between the affected actors and this script
		foreach (Actor actor in AffectedActors)
			Physics.IgnoreCollision(actor.collider, this.collider, true);
	}

	private void FixedUpdate()
	{
		// Collision stays off while the actor is below the platform's origin, letting it pass up
		// through it.
		foreach (Actor actor in AffectedActors)
			if (actor != null)
				Physics.IgnoreCollision(actor.collider, this.collider, actor.transform.position.y < transform.position.y);
	}
}
