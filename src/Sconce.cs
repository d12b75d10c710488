/*
 * Shows the particles while the child Combustable burns, copying its state at Start and then
 * following ignite and extinguish events.
 */
using UnityEngine;

/// <summary>
/// Meh lame component & code.
/// </summary>
public class Sconce : VALVAVELBehaviour
{
	public GameObject particles;

	private void Start()
	{
		var comb = GetComponentInChildren<Combustable>();
		comb.onIgnite += OnIgnite;
		comb.onExtinguish += OnExtinguish;
		NGUITools.SetActive(particles, comb.isBurning);
	}

	private void OnIgnite()
	{
		NGUITools.SetActive(particles, true);
	}

	private void OnExtinguish()
	{
		NGUITools.SetActive(particles, false);
	}
}
