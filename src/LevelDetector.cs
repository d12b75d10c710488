/*
 * Tracks whether this trigger collider overlaps anything. Start forces the collider into a
 * trigger, enter and exit events keep a list of touching objects, and FixedUpdate turns that list
 * into IsCollision.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class LevelDetector : VALVAVELBehaviour
{
    public bool IsCollision { get; private set; }

    void Start()
    {
        IsCollision = true;
        Debug.Log("Setting attached Collider to isTrigger = true", gameObject);
        gameObject.IfComponent<Collider>(x => x.isTrigger = true);
    }

    readonly List<GameObject> levelMesh = new List<GameObject>();

    void OnTriggerEnter(Collider other)
    {
        levelMesh.Add(other.gameObject);
    }

    void OnTriggerExit(Collider other)
    {
        // List.Remove drops one entry, so an object that entered twice must exit twice.
        levelMesh.Remove(other.gameObject);
    }

    void FixedUpdate()
    {
        if (levelMesh.Count == 0)
        {
            IsCollision = false;
        }
        else
        {
            IsCollision = true;
        }
    }
}
