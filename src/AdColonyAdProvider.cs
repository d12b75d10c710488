/// <summary>
/// Presents AdColony video ads as interstitials and tracks their status. Start registers a finish
/// handler and configures AdColony for one zone, and OnDestroy unregisters it. PresentInterstitial
/// returns false when the zone has no video; otherwise the status stays Presenting until the finish
/// callback sets Successful.
/// </summary>
public class AdColonyAdProvider : AdProvider
{
    private string AppId        = "YOUR_ADCOLONY_APP_ID";
    private string SecretKey    = "YOUR_ADCOLONY_SECRET_KEY";
    private string Zone         = "YOUR_ADCOLONY_ZONE_ID";

	// Initialize AdColony
	void Start ()
    {
        AdColony.OnVideoFinished += ReceiveAdColonyResponse;
        AdColony.Configure(HALUtils.GetRevisionNo(), AppId, new[] {Zone});
	}

    void OnDestroy()
    {
        AdColony.OnVideoFinished -= ReceiveAdColonyResponse;
    }
	
    override public bool PresentInterstitial()
    {
        // Check if there is a video available in the specified zone.
        if (AdColony.IsVideoAvailable(Zone) == false)
            return false;

        adStatus = AdStatus.Presenting;
        return AdColony.ShowVideoAd();
    }

    public void ReceiveAdColonyResponse()
    {
        adStatus = AdStatus.Successful;
    }
}
