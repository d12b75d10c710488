/*
 * Classifies a character's contacts into floor, wall and ceiling on each physics step.
 * OnCollisionStay collects every contact, negating normals reported from colliders outside the
 * character. FixedUpdate resets all results, drops contacts whose target was destroyed, classifies
 * the batch and clears it. The results therefore come only from contacts reported since the
 * previous step, and all stay reset when there were none. OnCollisionEnter separately raises
 * OnLand for a new floor-like contact.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

[RequireComponent(typeof(CapsuleCollider))]
public sealed class WalkingCollider : VALVAVELBehaviour
{
	/// <summary>
	/// Slopes are judged by the normal's x component against a sine: |x| below sin 10° (about
	/// 0.174) is standing, below sin 60° (about 0.866) is sloping, and anything beyond is a wall.
	/// </summary>
	const float SlopeThreshold = 10;
	const float WallThreshold = 60;

    public bool DebugShowCollisionState;
    public bool DebugShowNormals;
	/// <summary>
	/// Contacts from these colliders are treated like contacts from this object's own collider when
	/// deciding whether to negate the normal.
	/// </summary>
	public Collider[] AdditionalSourceColliders = null;

    public class CollisionData
    {
        public Vector3 Normal;
        public GameObject Target;
    }

	/// <summary>
	/// Raised with null event args, so handlers cannot read data from them.
	/// </summary>
	public event System.EventHandler OnLand;

	public bool Standing { get; private set; }
	public bool Sloping { get; private set; }

    public CollisionData WallCollision { get; private set; }
    public CollisionData FloorCollision { get; private set; }
    public CollisionData CeilingCollision { get; private set; }
    public bool Underwater { get; set; }

    /// <summary>
    /// Filled by OnCollisionStay and consumed in FixedUpdate. It is null before Start, which
    /// FixedUpdate checks.
    /// </summary>
    List<CollisionData> _activeCollisionContacts;

	void Start()
	{
	    _activeCollisionContacts = new List<CollisionData>();
	}

    void FixedUpdate()
    {
	    Standing = false;
	    Sloping = false;
	    WallCollision = null;
	    FloorCollision = null;
	    CeilingCollision = null;

        if (_activeCollisionContacts == null)
        {
            return;
        }

        // Destroyed targets compare equal to null under Unity's object equality, so their stale
        // contacts are dropped here.
        _activeCollisionContacts.RemoveAll(x => x.Target == null);

        if (_activeCollisionContacts.Count > 0)
        {
            processFloorCollision();
            processWallCollision();
            processCeilingCollision();

            _activeCollisionContacts.Clear();
        }
    }

	void OnCollisionEnter(Collision col)
	{
        foreach(ContactPoint contact in col.contacts)
        {

			Vector3 normal = (contact.thisCollider.gameObject == gameObject ||
								AdditionalSourceColliders.Any( x => x.gameObject == contact.thisCollider.gameObject ))?
								contact.normal:
								-contact.normal;

			// Fires on the first upward normal with |x| under sin 60°, then stops, so OnLand is
			// raised at most once per collision enter.
			if(normal.y > 0 && Mathf.Abs(normal.x) < Mathf.Sin(Mathf.Deg2Rad * WallThreshold))
			{
				if(OnLand != null)
				{
					OnLand( this, null );
				}
				break;
			}
       }
	}

    void OnCollisionStay(Collision col)
    {
        foreach(ContactPoint contact in col.contacts)
        {
            if(contact.thisCollider == null || contact.thisCollider.gameObject == null)
            {
                continue;
            }

            // Contacts from an outside collider are negated, and their target becomes that
            // collider's own object.
            CollisionData data = (contact.thisCollider.gameObject == gameObject ||
                                AdditionalSourceColliders.Any( x => x.gameObject == contact.thisCollider.gameObject ) ) ? 
                                new CollisionData{ Normal = contact.normal, Target = contact.otherCollider.gameObject }:
                                new CollisionData{ Normal = -contact.normal, Target = contact.thisCollider.gameObject };

            _activeCollisionContacts.Add(data);
       }
    }

    void processFloorCollision()
    {
        // The most upward normal decides. For example, (0.1, 0.99) gives |x| 0.1 < 0.174, so
        // Standing; (0.5, 0.87) gives Sloping; (0.9, 0.44) sets neither and leaves FloorCollision
        // null.
        if (_activeCollisionContacts.Count < 1 || !_activeCollisionContacts.Any(x => x.Normal.y > 0)){ return; }

        var collidingContact = _activeCollisionContacts[0];
        foreach (var contact in _activeCollisionContacts)
        {
            if (contact.Normal.y > collidingContact.Normal.y)
            {
                collidingContact = contact;
            }
        }

        if (Mathf.Abs(collidingContact.Normal.x) < Mathf.Sin(Mathf.Deg2Rad * SlopeThreshold))
        {
            Standing = true;
        }
        else if (Mathf.Abs(collidingContact.Normal.x) < Mathf.Sin(Mathf.Deg2Rad * WallThreshold))
        {
            Sloping = true;
        }

        if (Standing || Sloping)
        {
            FloorCollision = collidingContact;
        }
    }

    void processWallCollision()
    {
        // The contact with the largest |x| is the wall candidate, and it counts only when |x|
        // reaches sin 60°. A 45° slope (|x| about 0.707) is therefore not a wall.
        var collidingContact = _activeCollisionContacts[0];
        foreach (var contact in _activeCollisionContacts)
        {
            if (Mathf.Abs(contact.Normal.x) > Mathf.Abs(collidingContact.Normal.x))
            {
                collidingContact = contact;
            }
        }

        if (Mathf.Abs(collidingContact.Normal.x) < Mathf.Sin(Mathf.Deg2Rad * WallThreshold))
        {   
            return;
        }

        WallCollision = collidingContact;
    }

    void processCeilingCollision()
    {
        var collidingContact = _activeCollisionContacts[0];
        foreach (var contact in _activeCollisionContacts)
        {
            if (contact.Normal.y < collidingContact.Normal.y)
            {
                collidingContact = contact;
            }
        }

        // The most downward normal is rejected if it points up at all or is steep enough to be a
        // wall.
        if (collidingContact.Normal.y > 0 || 
            Mathf.Abs(collidingContact.Normal.x) > Mathf.Sin(Mathf.Deg2Rad * WallThreshold))
        {
            return;
        }

        CeilingCollision = collidingContact;
    }

    /// <summary>
    /// Green lines mark ceiling, floor and wall contacts that are set, and red lines mark those
    /// that are not. Each line lasts half a second.
    /// </summary>
    void debugRenderCollisionState()
    {
        Vector3 playerPosition = transform.position + Vector3.up;
        Debug.DrawLine(playerPosition - Vector3.right, playerPosition + Vector3.up, CeilingCollision != null ? Color.green : Color.red, 0.5f);
        Debug.DrawLine(playerPosition, playerPosition + Vector3.right + Vector3.up, FloorCollision != null ? Color.green : Color.red, 0.5f);
        Debug.DrawLine(playerPosition + Vector3.right, playerPosition + 2 * Vector3.right + Vector3.up, WallCollision != null ? Color.green : Color.red, 0.5f);
    }

    void debugRenderNormal(Vector3 point, Vector3 normal)
    {
        Debug.DrawRay(point, normal, new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value), 1);
    }
}
