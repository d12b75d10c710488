/// <summary>
/// Three scene kinds; Normal is 0, so it is the default.
/// </summary>
public enum SceneType
{
	Normal,
	MainMenu,
	Cutscene
}
