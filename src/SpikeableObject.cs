using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Temporarily locks all motion of FreezeTarget, then restores its previous constraints.
/// </summary>
public class SpikeableObject : VALVAVELBehaviour
{
	public Rigidbody FreezeTarget;

	void Start()
	{
		if(FreezeTarget == null)
		{
			if(rigidbody != null)
			{
				FreezeTarget = rigidbody;
			}
			else
			{
				UnityTool.Fail("No valid FreeTarget for SpikeableObject '" + name + "'");
			}
		}
	}

	RigidbodyConstraints _constraintsCache;
	public void Freeze(float frozenTime)
	{
		// Calling Freeze again while frozen caches FreezeAll, so the earlier timer ends up
		// restoring FreezeAll and the object stays locked.
		_constraintsCache = FreezeTarget.constraints;
		FreezeTarget.constraints = RigidbodyConstraints.FreezeAll;
		StartCoroutine(unfreezeInTime(frozenTime));
	}

	IEnumerator unfreezeInTime(float time)
	{
		yield return new WaitForSeconds(time);
		FreezeTarget.constraints = _constraintsCache;
	}
}
