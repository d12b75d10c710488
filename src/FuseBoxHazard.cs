/*
 * A DoorTarget that needs an AudioSource, Switchable and Collider; unlocking is left to the base
 * class.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Switchable))]
[RequireComponent(typeof(Collider))]
public class FuseBoxHazard : DoorTarget
{
	public override void Unlock()
	{
		base.Unlock();
	}
}
