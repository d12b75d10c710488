/*
 * Turns the collider into a trigger at start, counts overlapping objects through enter and exit
 * events, and reports a cliff each physics step when none overlap.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CliffDetector : VALVAVELBehaviour
{
	// true while no level geometry overlaps the attached trigger
	public bool IsCliff { get; private set; }
	/// <summary>
	/// Add and Remove pair up per event, so repeated entries stay counted until matching exits.
	/// </summary>
	private readonly List<GameObject> levelMesh = new List<GameObject>();

	private void Start()
	{
		IsCliff = false;
		Debug.Log("Setting attached Collider to isTrigger = true", gameObject);
		gameObject.IfComponent((Collider x) =>
		{
		    x.isTrigger = true;
		});
	}

	private void OnTriggerEnter(Collider other)
	{
		levelMesh.Add(other.gameObject);
	}

	private void OnTriggerExit(Collider other)
	{
		levelMesh.Remove(other.gameObject);
	}

	private void FixedUpdate()
	{
		if (levelMesh.Count == 0)
		{
			IsCliff = true;
		}
		else
		{
			IsCliff = false;
		}
	}
}
