/// This abstract class represents an ad provider. A provider knows how to obtain an 
/// interstitial ad. This class marks interfaces that allow AdManager to invoke a 
/// provider to present an add, and receive success/failure responses. It's not necessary 
/// for all derrived types to override all functions, but all calls will be made the same 
/// way, which promotes unity of purpose across providers.


public abstract class AdProvider : VALVAVELBehaviour
{	
	/// <summary>
	/// String sent back by the native side; any other value is treated as a failure.
	/// </summary>
	public const string UNSUCCESSFUL_RESPONSE = "unsuccessful";
	public const string SUCCESSFUL_RESPONSE = "successful";
	
	public string providerName;
	
	/// <summary>
	/// Starts as Unsuccessful so a provider that never presents never blocks AdManager's wait loop.
	/// </summary>
	protected AdStatus adStatus = AdStatus.Unsuccessful;
	
	/// <summary>
	/// Returning true promises that adStatus is Presenting now and will later change; false makes
	/// AdManager skip this provider.
	/// </summary>
	public virtual bool PresentInterstitial()
	{
		return false;
	}
	
	public AdStatus GetAdStatus()
	{
		return adStatus;
	}
}
