// Stand-in for the Prime31 Facebook plug-in (Facebook, FacebookCombo, FacebookManager): signed out; the login never
// opens a session unless a test sets FacebookCombo.testLoginAnswer; every graph request (printed) and image fetch
// fails, unless a test sets Facebook.testGraphAnswer, which answers a request's path with its parsed result.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public enum HTTPVerb { GET, POST }

    public static class FacebookManager
    {
        public static event Action sessionOpenedEvent;

        internal static void SessionOpened()
        {
            if (sessionOpenedEvent != null) sessionOpenedEvent();
        }
    }

    public static class FacebookCombo
    {
        public static bool testLoginAnswer;
        public static bool testSessionValid;

        public static void init() { }

        public static bool isSessionValid() { return testSessionValid; }

        public static void loginWithReadPermissions(string[] permissions)
        {
            if (!testLoginAnswer) return;
            testSessionValid = true;
            FacebookManager.SessionOpened();
        }
    }

    public class Facebook
    {
        public static Facebook instance { get; } = new Facebook();

        public string accessToken { get { return null; } }

        public static Func<string, object> testGraphAnswer;

        public void graphRequest(string graphPath, Action<string, object> completionHandler)
        {
            graphRequest(graphPath, HTTPVerb.GET, null, completionHandler);
        }

        public void graphRequest(string graphPath, HTTPVerb verb, Action<string, object> completionHandler)
        {
            graphRequest(graphPath, verb, null, completionHandler);
        }

        public void graphRequest(string graphPath, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler)
        {
            Debug.Log("Facebook graph " + verb + " " + graphPath);
            object answer = testGraphAnswer != null ? testGraphAnswer(graphPath) : null;
            if (completionHandler != null) completionHandler(answer == null ? "not signed in to Facebook" : null, answer);
        }

        // No network and no session: the handler gets no texture.
        public IEnumerator fetchImageAtUrl(string url, Action<Texture2D> completionHandler)
        {
            if (completionHandler != null) completionHandler(null);
            yield break;
        }
    }
}
