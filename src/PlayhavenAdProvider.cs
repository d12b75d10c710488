/// <summary>
/// Adds no members, so it declines through the base PresentInterstitial.
/// </summary>
public class PlayhavenAdProvider : AdProvider
{
}
