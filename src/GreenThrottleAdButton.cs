/*
 * Destroys this button unless the build target is Developer or GooglePlayGT, and also when any
 * connection state entry is true. Clicking the button opens a fixed web address.
 */
using UnityEngine;

public class GreenThrottleAdButton : VALVAVELBehaviour {
	// Use this for initialization
	void Start () {
        if (Globals.buildPlatformTarget != BuildPlatformTarget.Developer && Globals.buildPlatformTarget != BuildPlatformTarget.GooglePlayGT)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        foreach (bool b in GreenThrottle.Instance.connectedState)
        {
            if (b)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
	}

	private void OnClick() {
		Application.OpenURL("http://store.greenthrottle.com/?Click=299");
	}
}
