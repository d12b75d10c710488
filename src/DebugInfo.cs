using System;
using UnityEngine;

public class DebugInfo : MonoBehaviour
{
	public float FPSUpdateInterval = 0.5f;
	private GUIStyle _style;

	private float _fpsAccum = 0;
	private int _fpsFrames = 0;
	private float _fpsTimeLeft;
	private float _fpsCurrent;

	void Start ()
	{
		_fpsTimeLeft = FPSUpdateInterval;
	    _style = (Resources.Load("MainGUISkin") as GUISkin).FindStyle("DebugText");
	}

	void Update ()
	{
		_fpsTimeLeft -= Time.deltaTime;
		// Averages per-frame rates scaled by timeScale. For example, frames of 0.02 s at scale 1
		// average 50. Frames with no scaled time (time stopped) are not counted.
		if( Time.deltaTime > 0 )
		{
			_fpsAccum += Time.timeScale / Time.deltaTime;
			++_fpsFrames;
		}
		
		// Interval ended - update GUI text and start new interval
		if( _fpsTimeLeft <= 0.0 )
		{
			_fpsCurrent = _fpsAccum / _fpsFrames;
			_fpsTimeLeft = FPSUpdateInterval;
			_fpsAccum = 0;
			_fpsFrames = 0;
		}
	}

	void OnGUI ()
	{
		string text = String.Format("  FPS: {0:F2}", _fpsCurrent);
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), text, _style);
	}
}
