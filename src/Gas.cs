/*
 * Each gas particle in a GasCloud sizes its collider from the cloud's grid, jitters its visible
 * sprite, and forwards ignition to the cloud as an explosion request and spreading as a respawn
 * request. The parent must be set before Start runs, and must not be bouncy, or no handlers are
 * attached.
 */
using UnityEngine;

/// <summary>
/// A single gas particle that inhabits the GasCloud
/// </summary>
public class Gas : VALVAVELBehaviour
{
	public GameObject visibleGas;
	public GasCloud parent;
	Combustable combustable;

	private void Start()
	{
		this.combustable = GetComponent<Combustable>();
		if (combustable != null && parent != null && !parent.isBouncy)
		{
			combustable.onIgnite += ExplodeThis;
			combustable.onSpread += OnSpread;
		}
	}

	public void SetParent(GasCloud gasCloud)
	{
		this.parent = gasCloud;
		(this.collider as BoxCollider).size = new Vector3(parent.wide/parent.densityX*1.5f, parent.high/parent.densityY*1.5f, 1.5f);
		Vector3 newPos = visibleGas.transform.localPosition;
		newPos.x += Random.Range(-0.3f, 0.3f);
		newPos.y += Random.Range(-0.3f, 0.3f);
		newPos.z += Random.Range(-0.6f, 0.6f);
		visibleGas.transform.localPosition = newPos;
		visibleGas.transform.localScale *= 1+Random.Range(-0.2f, 0.2f);
	}

	private void ExplodeThis()
	{
		parent.RequestExplosion();
	}

	private void OnSpread()
	{
		parent.RequestRespawn(this);
	}
}
