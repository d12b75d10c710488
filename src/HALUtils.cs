using UnityEngine;

/// <summary>
/// Platform helpers.
/// </summary>
public static class HALUtils
{
    /// <summary>
    /// The game's version; CloudSettings takes the part before the last '.' as the release.
    /// </summary>
    public const string REVISION_NO = "1.0.16";

    public static string GetRevisionNo()
    {
        return REVISION_NO;
    }

    /// <summary>
    /// Sends the app to the background, as the home button would.
    /// </summary>
    public static void BackgroundApp()
    {
        using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            player.GetStatic<AndroidJavaObject>("currentActivity").Call<bool>("moveTaskToBack", true);
        }
    }
}
