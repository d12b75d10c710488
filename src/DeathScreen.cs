/*
 * Draws a centered half-screen box and closes the screen once one second of real time has passed
 * since Start, regardless of timeScale.
 */
using UnityEngine;

public class DeathScreen : GUIScreen {
    private const float ALIVE_TIME = 1;
	private float _killTime;
	
	void Start () {
		_killTime = Time.realtimeSinceStartup + ALIVE_TIME;
	}
	
	void OnGUI () {
		GUI.Box(new Rect(Screen.width / 4, Screen.height / 4, Screen.width / 2, Screen.height / 2), "Dead :(");
		if (Time.realtimeSinceStartup > _killTime)
			CloseScreen();
	}
}
