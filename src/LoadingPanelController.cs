/*
 * Shows a loading message, or a sponsor message when an ad has been requested. On its first
 * opening it plays the intro movie in GreenThrottle builds; on later openings it destroys the
 * third-party mask. Closing runs the interstitial ad if one was requested, then clears the
 * request.
 */
using UnityEngine;

public class LoadingPanelController : PanelController
{
    public const string IntroMovieForGT = "GreenThrottleGamesLogo-720p.m4v";

    private const string LOADING_MESSAGE_KEY = "loading_label";
    private const string SPONSOR_MESSAGE_KEY = "sponsor_label";
    
    public GameObject thirdPartyMask;
    public UILocalize localizeMessage;

    private bool runAd;
    /// <summary>
    /// True only until the first EnablePanel, which plays the third-party screens and clears it.
    /// </summary>
    private bool startup = true;
    
    public void RunAdWhenFinished()
    {
        runAd = true;
    }

    public override bool EnablePanel()
    {
        if (startup)
        {
            PlayThirdPartyScreens();
        }
        else if(null != thirdPartyMask)
        {
            // On later openings the mask is destroyed if still present, so the intro screens are
            // not shown again.
            Destroy(thirdPartyMask);
        }

        if (runAd)
        {
            localizeMessage.key = SPONSOR_MESSAGE_KEY;
        }
        else
        {
            localizeMessage.key = LOADING_MESSAGE_KEY;
        }
        localizeMessage.Localize();

        return base.EnablePanel();
    }
    
    public override void DisablePanel()
    {
        base.DisablePanel();

        if (runAd)
        {
            Singleton<AdManager>.GetInstance.RunInterstital();
        }
        // Cleared on every close, so one request yields at most one ad.
        runAd = false;
    }

    private void PlayThirdPartyScreens()
    {
        if (Globals.useGT)
        {
            Handheld.PlayFullScreenMovie(IntroMovieForGT, Color.black, FullScreenMovieControlMode.Hidden);
        }
        startup = false;
    }
}
