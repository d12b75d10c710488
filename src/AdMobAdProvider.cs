/// <summary>
/// Ad provider holding a unit ID; it keeps the base PresentInterstitial, which returns false.
/// </summary>
public class AdMobAdProvider : AdProvider
{
	public string UnitID;
}
