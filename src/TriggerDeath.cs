using UnityEngine;
using System.Collections.Generic;

public class TriggerDeath : MonoBehaviour
{
	const float FLOAT_SURFACE_OFFSET = 0.65f;
	const float FLOAT_DAMPING_COEFF = 2f;
	const float FLOAT_BUOYANCY_COEFF = 7f;

	// To be set in the editor - This is the type of death that the trigger will produce on impact
	public DeathType deathType;

	// This bool is used to control whether his deathType should, upon impact,
	// cause the gaurd to stay and wait to be cut down
	public bool wallSpikes = false;

    private List<Collider> _activeColliders;

    void Awake()
    {
        _activeColliders = new List<Collider>();
    }

	void OnTriggerEnter(Collider col)
    {
		Actor a = col.GetComponent<Actor>();
		if (a != null)
        {
			// Kill the actor that entered the trigger
			GameObject corpse = a.DieAndGetCorpse(deathType);

			if (wallSpikes && corpse != null)
            {
				SpikeableObject spikeable = corpse.GetComponentInChildren<SpikeableObject>();
				if (spikeable != null)
                {
					//  freeze the corpse for a while to let player heap up some spiked bodies.
					spikeable.Freeze(1f);
				}
			}
		}

        // Colliders are tracked even without an Actor, so water and gas also move loose
        // rigidbodies.
        if (!_activeColliders.Contains(col))
        {
            _activeColliders.Add(col);
        }
	}

    void OnTriggerExit(Collider col)
    {
        if (_activeColliders.Contains(col))
        {
            _activeColliders.Remove(col);
        }
    }

    void FixedUpdate()
    {
        // A destroyed collider gets no OnTriggerExit, and Unity's null comparison drops it here.
        _activeColliders.RemoveAll(x => x == null);
        if (deathType == DeathType.Drowning)
        {
            _activeColliders.ForEach(waterColliderUpdate);
        }
        else if (deathType == DeathType.GasCloud)
        {
            _activeColliders.ForEach(gasCloudColliderUpdate);
        }
    }

	void waterColliderUpdate(Collider col)
    {
		// Needs a BoxCollider on this object. The float line sits 0.65 above its top.
		float surfyY = GetComponent<BoxCollider>().bounds.max.y + FLOAT_SURFACE_OFFSET;

		// Apply to all colliding rigidbodies
		Rigidbody[] bodies = col.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody body in bodies)
        {
			//damping
			float d = FLOAT_DAMPING_COEFF * body.velocity.y;

			//buoyancy
			float b = FLOAT_BUOYANCY_COEFF * body.mass * (surfyY - body.position.y);

			// counteract gravity
			float netUpwardForce = (b > 0 ? b : 0) - (d > 0 ? d : 0);

			// Buoyancy pushes only below the float line, and damping brakes only rising bodies.
			// Example: mass 2, 0.5 below the line, rising at 1 gives 7 - 2 = 5 upward.
			body.AddForce(new Vector3{ y = netUpwardForce });
		}
	}

	void gasCloudColliderUpdate(Collider col) {
		Rigidbody[] bodies = col.GetComponentsInChildren<Rigidbody>();
		// A fixed upward force is applied at the collider's position, so bodies away from that
		// point also spin.
		System.Array.ForEach(bodies, body => body.AddForceAtPosition(new Vector3 { y = 20f }, col.transform.position));
	}

} //  end class TriggerDeath
