/// <summary>
/// Nine costumes, five named for Casey and four for Sphynx.
/// </summary>
public enum Costume
{
	StandardCasey,
	StandardSphynx,
	EgyptianCasey,
	VacationCasey,
	FootballCasey,
	PurpleCatCasey,
	EgyptianSphynx,
	CopSphynx,
	SpiritSphynx
}
