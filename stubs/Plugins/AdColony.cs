// Stand-in for the AdColony video ads plug-in: no video is ever available, so none is shown and OnVideoFinished never fires.
using System;

public static class AdColony
{
#pragma warning disable 67
    public static event Action OnVideoFinished;
#pragma warning restore 67

    public static void Configure(string appVersion, string appId, params string[] zoneIds) { }

    public static bool IsVideoAvailable(string zoneId) { return false; }

    public static bool ShowVideoAd() { return false; }
}
