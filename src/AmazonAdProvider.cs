/// <summary>
/// Ad provider holding an API key; it keeps the base PresentInterstitial, which returns false.
/// </summary>
public class AmazonAdProvider : AdProvider
{
	public string APIKey;
}
