// Stand-in for the Prime31 Twitter plug-in (TwitterCombo, TwitterManager): signed out; the login dialog never signs in,
// unless a test sets TwitterCombo.testLoginAnswer (the user id it then signs in as); a post is printed.
using System;
using UnityEngine;

namespace Prime31
{
    public static class TwitterManager
    {
        public static event Action<string> loginSucceededEvent;

        internal static void LoginSucceeded(string userId)
        {
            if (loginSucceededEvent != null) loginSucceededEvent(userId);
        }
    }

    public static class TwitterCombo
    {
        public static string testLoginAnswer;
        public static string testSignedInUser;

        public static void init(string consumerKey, string consumerSecret) { }

        public static bool isLoggedIn() { return testSignedInUser != null; }

        public static void showLoginDialog()
        {
            if (testLoginAnswer == null) return;
            testSignedInUser = testLoginAnswer;
            TwitterManager.LoginSucceeded(testSignedInUser);
        }

        public static void postStatusUpdate(string status)
        {
            if (isLoggedIn()) Debug.Log("Twitter post: " + status);
        }
    }
}
