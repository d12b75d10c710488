// Stand-in for the Prime31 Google IAB plug-in (GoogleIAB, GoogleIABManager): billing is reported supported on init;
// purchases go through the IAP combo stand-in.
using System;

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;

    internal static void BillingSupported()
    {
        if (billingSupportedEvent != null) billingSupportedEvent();
    }
}

public static class GoogleIAB
{
    public static void init(string publicKey)
    {
        GoogleIABManager.BillingSupported();
    }
}
