/*
 * A corpse piece with a remaining health fraction, listed in a static registry while it exists.
 * Each physics step its platform collider is enabled only while the collider's position lies
 * inside the platform region.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaseyCorpse : Target
{
	static public List<CaseyCorpse> activeList = new List<CaseyCorpse>();

	private bool _dead;

	[SerializeField] GameObject entireCorpse;

	private Collider _ragdollPlatform;

	private float percentageLeft = 1f;

	void Start()
	{
		activeList.Add( this );
		// This needs a parent with a child named Platform that holds a Collider.
		_ragdollPlatform = transform.parent.FindChild("Platform").gameObject.GetComponent<Collider>();
	}

	void FixedUpdate()
	{
		if(_ragdollPlatform != null) { _ragdollPlatform.enabled = CorpsePlatformRegionSet.PointInside(_ragdollPlatform.transform.position); }
	}

	void OnDestroy()
	{
		activeList.Remove( this );
	}

	public bool DamageAndCheckDead( float amount )
	{
		if ( _dead ) return true;

		// Health starts at 1 and dies only below zero. For example, two hits of 0.5 leave 0 and it
		// survives, but any further damage destroys the corpse.
		percentageLeft -= amount;

		if ( percentageLeft < 0f )
		{
			Destroy(entireCorpse);
			_dead = true;
			return true;
		}
		return false;

	}

	public void Resurrect()
	{
		Destroy(entireCorpse);
	}
}
