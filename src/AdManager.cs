using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// This class allows Singleton<AdManager>.GetInstance.PresentInterstitial() to utilize 
/// entirely different back ends based on which AdProviders are attached. This obfuscates 
/// the counts and numbers surely used by providers, handles callbacks internally, and 
/// provides a unified interface.
[RequireComponent(typeof(CloudSettings))]
public class AdManager : Singleton<AdManager>
{	
	/// <summary>
	/// PlayerPrefs-style keys; renaming them loses the saved skip count and the disable flag
	/// already stored on devices.
	/// </summary>
	public const string SKIPPED_KEY    = "AdManager.interstitialsSkipped";
	public const string DISABLE_ADS_KEY = "AdManager.DISABLE_ADS_KEY";
	
	/// <summary>
	/// Number of requests swallowed before an ad is actually tried; with 3, the fourth request is
	/// the first to show one.
	/// </summary>
	public int skipInterstitialsThisManyTimes = 3;
	
	private int interstitialsSkipped;

	public AdStatus lastAdStatus { get; private set; }
	public bool presentingInterstitial { get; private set; }
	
	private bool disableAds;
	
	private Dictionary<string,AdProvider> adProviders;
	
	private bool hasSettings;
	
	private List<string> interstitialProviders;
	
	
	private void Awake()
	{
		if(SingletonFailure())
			return;
	}
	
	private void Start()
	{
		AdProvider[] providers = GetComponents<AdProvider>();
		adProviders = new Dictionary<string,AdProvider>();
		
		foreach(AdProvider provider in providers)
		{
			// Providers are keyed by providerName, so two components with the same name leave only
			// the last one found.
			adProviders[provider.providerName] = provider;
		}
		

		interstitialsSkipped = VALVAVELStore.GetInt(SKIPPED_KEY, 0);
		disableAds = VALVAVELStore.GetBool(DISABLE_ADS_KEY, false);
		
		// Until the callback runs, hasSettings stays false and a call without an explicit provider
		// list logs an error and shows nothing.
		GetComponent<CloudSettings>().ProcessSettings(SetValues);
	}
	
	private void SetValues(object parsedData)
	{
		Dictionary<string,object> data = (Dictionary<string,object>)parsedData;
		
		// Throws if the settings lack "interstitialProviders" or hold it as something other than a
		// JSON array; hasSettings is then left as it was.
		object[] providerKeys = (object[])data["interstitialProviders"];
		
		interstitialProviders = new List<string>();
		
		foreach(string key in providerKeys)
		{
			interstitialProviders.Add(key);
		}
		hasSettings = true;
	}
	
	
	public void RunInterstital(string[] providers=null)
	{
		Debug.Log("RunInterstital()");
		StartCoroutine(PresentInterstital(providers));
	}
	
	/// <summary>
	/// Providers are tried in list order until one reports Successful; one that declines or fails
	/// passes the turn to the next.
	/// </summary>
	private IEnumerator PresentInterstital(string[] providers)
	{
		if(disableAds)
		{
			Debug.Log("...disableAds");
			yield break;
		}
		if(presentingInterstitial)
		{
			Debug.Log("...presentingInterstitial");
			yield break;
		}
		
		// The counter is never reset after an ad is shown, so once it reaches the threshold every
		// later request tries to present.
		if(interstitialsSkipped < skipInterstitialsThisManyTimes)
		{
			interstitialsSkipped += 1;
			// Saved at once so the skip count carries over between sessions.
			VALVAVELStore.SetInt(SKIPPED_KEY, interstitialsSkipped);
			
			Debug.Log("...interstitialsSkipped = " + interstitialsSkipped);
			yield break;
		}
		
		presentingInterstitial = true;
		
		if(providers == null)
		{
			if(hasSettings)
			{
				providers = interstitialProviders.ToArray();
			}
			else
			{
				Debug.LogError("Interstitial cannot run without a list of providers");
				presentingInterstitial = false;
				yield break;
			}
		}
		
		// Stays Unsuccessful if no provider accepts the request.
		lastAdStatus = AdStatus.Unsuccessful;
		
		if(providers == null)
		{
			Debug.Log("...null providers");
			presentingInterstitial = false;
			yield break;
		}
		
		foreach(string providerName in providers)
		{
			Debug.Log(">>>>>>>>considering provider: " + providerName);
			if(!adProviders.ContainsKey(providerName))
			{
				Debug.LogError("No provider available for " + providerName);
				continue;
			}
			AdProvider provider = adProviders[providerName];
			
			if(!provider.PresentInterstitial())
			{
				continue;
			}
			
			lastAdStatus = provider.GetAdStatus();
			// Polled once per frame until the provider's callback moves the status off Presenting.
			while(lastAdStatus == AdStatus.Presenting)
			{
				yield return null;
				lastAdStatus = provider.GetAdStatus();
			}
			
			if(lastAdStatus==AdStatus.Successful)
			{
				break;
			}
			
		}
		
		presentingInterstitial = false;
	}
	
	private void OnApplicationPause(bool paused)
	{
		// A pause releases an ad still presenting; resuming leaves the flag as it is.
		presentingInterstitial &= !paused;
	}
	
	public void DisableAds()
	{
		// Stored for later launches, and in force at once.
		disableAds = true;
		VALVAVELStore.SetBool(DISABLE_ADS_KEY, true);
	}
}
