/*
 * Marks an object that items can act on and lists the target kinds it counts as.
 */
using System;
using UnityEngine;

public class Target : VALVAVELBehaviour
{
	public TargetType[] targetTypes = new TargetType[1];

	[NonSerialized]
	public float currDistance2;

	private void Awake() {
	}
}
