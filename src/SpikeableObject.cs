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
	int _freezes;
	public void Freeze(float frozenTime)
	{
		// Only the first of overlapping freezes caches the constraints, and the last timer to end
		// restores them.
		if(_freezes++ == 0)
			_constraintsCache = FreezeTarget.constraints;
		FreezeTarget.constraints = RigidbodyConstraints.FreezeAll;
		StartCoroutine(unfreezeInTime(frozenTime));
	}

	IEnumerator unfreezeInTime(float time)
	{
		yield return new WaitForSeconds(time);
		if(--_freezes == 0)
			FreezeTarget.constraints = _constraintsCache;
	}
}
