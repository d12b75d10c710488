/// <summary>
/// Eight ghost states, from Ambivalent and Homesick to Frozen and Fleeing.
/// </summary>
public enum GhostState
{
	Ambivalent,
	Homesick,
	CorpseFocused,
	SphynxFocused,
	CaseyFocused,
	CaseyAggressive,
	Frozen,
	Fleeing
}
