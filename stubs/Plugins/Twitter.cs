// Stand-in for the Prime31 Twitter plug-in (TwitterCombo, TwitterManager): always signed out; the login dialog never signs in and posts go nowhere.
using System;

namespace Prime31
{
    public static class TwitterManager
    {
#pragma warning disable 67
        public static event Action<string> loginSucceededEvent;
#pragma warning restore 67
    }

    public static class TwitterCombo
    {
        public static void init(string consumerKey, string consumerSecret) { }

        public static bool isLoggedIn() { return false; }

        public static void showLoginDialog() { }

        public static void postStatusUpdate(string status) { }
    }
}
