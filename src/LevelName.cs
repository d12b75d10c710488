/// <summary>
/// Scene names, each cutscene declared before its numbered level; MainMenu is 0.
/// </summary>
public enum LevelName
{
	MainMenu,
	Cutscene1,
	Level1,
	Cutscene2,
	Level2,
	Cutscene3,
	Level3,
	Cutscene4,
	Level4,
	CutsceneFinal,
	BBExclusive,
	Tutorial
}
