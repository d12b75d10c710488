/*
 * Pressing P saves screencap.png at twice the screen resolution.
 */
using UnityEngine;

public class Screencap : MonoBehaviour {
	private void Update() {
		if (Input.GetKeyDown(KeyCode.P)) {
			Debug.Log("Screenshot taken");
			Application.CaptureScreenshot("screencap.png", 2);
		}
	}
}
