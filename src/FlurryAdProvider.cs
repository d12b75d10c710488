/*
 * Presents interstitials through an Android Java proxy class, and only on Google Play builds.
 * Start hands the proxy this object's name and the response method's name.
 * ReceiveFlurryAdProviderResponse then moves adStatus out of Presenting.
 */
using UnityEngine;

public class FlurryAdProvider : AdProvider
{
	public string adSpace;
	
	private void Start()
	{
		// Other platforms return before any Java class is created.
		if(Globals.buildPlatformTarget != BuildPlatformTarget.GooglePlayGT)
		{
			return;
		}
		
		using(AndroidJavaClass cls = new AndroidJavaClass("com.alvozo.flurry.FlurryAdsProxy"))
		{
			cls.CallStatic("prepSDK", new object[]{ adSpace, name, "ReceiveFlurryAdProviderResponse" } );
		}
		
		Debug.Log("prepSDK called");
	}
	
	public override bool PresentInterstitial ()
	{
		if(Globals.buildPlatformTarget != BuildPlatformTarget.GooglePlayGT)
		{
			return false;
		}
		
		// Set before showAd so AdManager keeps polling until a response replaces it.
		adStatus = AdStatus.Presenting;
		
				
		using(AndroidJavaClass cls = new AndroidJavaClass("com.alvozo.flurry.FlurryAdsProxy"))
		{
			cls.CallStatic("showAd", new object[]{  } );
		}
		
		return true;
	}
	
	public void  ReceiveFlurryAdProviderResponse(string response)
	{
		if(SUCCESSFUL_RESPONSE == response)
		{
			adStatus = AdStatus.Successful;	
		}
		else
		{
			adStatus = AdStatus.Unsuccessful;	
		}
	}
}
