/// <summary>
/// Keys naming progress entries, such as Gems, Deaths and TouchSeen.
/// </summary>
public enum ProgressCode
{
	Gems,
	CaseyFlashLight,
	CaseyBaton,
	CompletedPuzzles,
	SmashedSmashables,
	IlluminatedGhosts,
	QuashedScarabs,
	UndoneMummies,
	Deaths,
	AtlasSeen,
	TouchSeen
}
