/*
 * Serializable choice between the two actors, Casey (0) and Sphynx (1).
 */
using System;

[Serializable]
public enum QuipActor
{
	Casey,
	Sphynx
}
