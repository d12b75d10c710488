/*
 * Serializable kinds of death, from impaling to hits from Casey's batons.
 */
using System;

[Serializable]
public enum DeathType
{
	Impaled,
	Eaten,
	Haunted,
	Falling,
	Drowning,
	ToxicPool,
	GasCloud,
	Incinerated,
	Crushed,
	Explosion,
	Generic,
	SphynxClaws,
	CaseyBaton,
	CaseyUpgradedBaton
}
