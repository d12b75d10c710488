/// <summary>
/// Sixteen target kinds, from handles and monsters to doors, Water and Sandy.
/// </summary>
public enum TargetType
{
	SphynxHandles,
	CaseyHandles,
	Corpse,
	CaseyMonster,
	SphynxMonster,
	Door,
	JammedDoor,
	Combustable,
	Shockable,
	LightSensitive,
	Greaseable,
	ToolTip,
	Water,
	Steam,
	GhostRepellant,
	Sandy
}
